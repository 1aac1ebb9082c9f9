using System.Collections.Generic;
using UnityEngine;
using System;

public class Attack : Entity ,IUnifyComponent
{
	public float damage = 0;
	private float delay = 0;
	private bool launch = false;
	public Troop agent = null;

	public List<AttackStep> attackStep = new List<AttackStep>();

	public bool customFlag = false;
	
	private Troop target = null;
	
	private int stepID = 0;

	//镜头跟随
	private bool needCameraFocus = false;
	private float focusDelay = 0f;
	private float cameraK = 0f;

	public void SetSpecialEffectHandler(Action<Troop, object> handler, object param)
	{
		specialEffectHandler = handler;
		specialEffectParam = param;
	}
	readonly List<Troop> hurtList = new List<Troop>();
	readonly List<int> hurtNetIDList = new List<int>();
	public void SetEndHandler(Action<Attack, object> handler, object param = null)
	{
		endHandler = handler;
		endParam = param;
	}

	public void SetCameraFocus(bool b, float t = 0f, float k = 0.06f)
	{
		needCameraFocus = b;
		focusDelay = t;
		cameraK = k;
	}

	/// <summary>
	/// 是否可攻击
	/// </summary>
	public bool IsActive()
	{
		return delay < 0;
	}
	public bool needHurtEffect = false;
	
	readonly List<AnimObj> animList = new List<AnimObj>();
	
	private Action<Attack, object> endHandler = null;
	private object endParam = null;

	//额外处理的接口
	private Action<Troop, object> specialEffectHandler = null;
	private object specialEffectParam = null;
	
	//额外的销毁响应函数，获取、删除
	public Action onDestroyAttack = null;

	private bool willHpChanged = false;
	private bool isCritical;
	private string hitAnim;
	private DodgeState dodgeState;
	private Troop.DamageType damageType;
	private string wss;
	private bool isRangeAtk;

	protected override void Awake()
	{
		base.Awake ();
		anim = GetComponent<tk2dSpriteAnimator> ();
		sprite = GetComponent<tk2dSprite> ();
	}
	
	private void Init(string wss, Troop agent, Troop target, float damage, float delay, string hitAnim, bool changeWillHP)
	{
		this.wss = wss;
		this.agent = agent;
		this.target = target;
		this.damage = damage;
		this.delay = delay;
		isCritical = false;
		this.hitAnim = hitAnim;
		isRangeAtk = false;
		onDestroyAttack = null;

		gameObject.SetActive (true);
		transform.localRotation = Quaternion.Euler (Vector3.zero);
		scale = 1;
		faceDirection = agent.faceDirection;
		x = agent._x;
		y = agent._y;
		z = 0.1f;
		this.alpha = 0;

		customFlag = false;
		willHpChanged = false;
		launch = false;
		if (RoomData.isRoomMaster && target != null && changeWillHP)
		{
			willHpChanged = true;
			if (this.damageType != Troop.DamageType.Heal)
			{
				target.willHp -= damage;
			}
		}
		if (!string.IsNullOrEmpty(wss))
		{
			AnimationLibrary.LoadAnimationLibrary("VFX", LoadAnimLib);
		}
	}
	
	private void LoadAnimLib(tk2dSpriteAnimation lib)
	{
		anim.Library = lib;
		anim.PlayFrom(wss, 0.001f);
	}
	
	//攻击前清理相关的数值
	private void exit()
	{
		if (willHpChanged && target != null)
		{
			willHpChanged = false;
			if (this.damageType != Troop.DamageType.Heal)
			{
				target.willHp += damage;
			}
		}
		Release();
	}

	//解除开始时候的绑定
	public void Release()
	{
		launch = false;
		needCameraFocus = false;

		specialEffectHandler = null;
		specialEffectParam = null;
		endHandler = null;
		endParam = null;
		customFlag = false;
		isCritical = false;
		stepID = 0;
		for (int i = 0; i < attackStep.Count; i++)
		{
			attackStep[i].Release(this);
		}
		attackStep.Clear();
		for (int i = 0; i < animList.Count; i++)
		{
			animList[i].DestroyObject();
		}
		animList.Clear();

		if (onDestroyAttack != null)
		{
			onDestroyAttack();
		}
		onDestroyAttack = null;
		destroyGameObject("Prefabs/Attack");
	}

    public void Update()
    {
        UpdateUnify(Time.deltaTime);
    }
	
	public void UpdateUnify(float deltaTime)
	{	
		//如果攻击发起方已死亡，并且还未发起攻击，则中断这次攻击
		if (agent == null || !agent.isAlive)
		{
			if (delay > 0)
			{
				exit();
				return;
			}
		}
		
		if (launch == false)
		{
			if (delay > 0)
			{
				delay -= deltaTime;
				return;
			}
			else
			{
				launch = true;
				stepID = 0;
				attackStep[stepID].Begin(this);
			}
		}

		if (attackStep[stepID].Update(this, hurtList, hurtNetIDList, deltaTime))
		{
			attackStep[stepID].End(this, hurtList, hurtNetIDList);
			
			stepID ++;
			if (stepID >= attackStep.Count)
			{
				if (endHandler != null)
				{
					endHandler(this, endParam);
				}
				Release();
			}
			else
			{
				attackStep[stepID].Begin(this);
			}
		}
		
		if (needCameraFocus)
		{
			//首先检测延迟是否完成"需求：前摇延迟"
			if (focusDelay > 0f)
			{
				focusDelay -= deltaTime;
			}
			else
			{
				GameCamera.instance.SkillLookAt((int)agent.playerID, transform.localPosition, cameraK);
			}
		}
		if (autoSyncPos)
		{
			SetPosition();
		}
	}

	//检查下一个绑定的动画
	public AttackStep GetStepInNext(int indexOffset)
	{
		if (indexOffset <= 0)
		{
			return null;
		}
		int i = stepID + indexOffset;
		if (attackStep.Count <= i)
		{
			return null;
		}
		return attackStep[i];
	}

	public void AttackTroop(Troop other, float damage)
	{
		if ( damage > 0 && !other.invincible)
		{
			if (!RoomData.isRoomMaster && willHpChanged && target != null)
			{
				target.willHp += damage;
			}
			float anti = (agent != null) ? (float)agent.anti_dodge : 0f;
			bool isAlive = (float)other.hp > 0f;
			float attackDamage = damage;
			if (this.damageType == Troop.DamageType.Heal)
			{
				other.Heal(damage);
			}
			else
			{
				attackDamage = other.hurt(damage, isCritical, dodgeState, anti, this.damageType, false, needHurtEffect, isRangeAtk);
			}

			if (RoomData.isRoomMaster)
			{
				bool isKill = ((float)other.hp <= 0) && isAlive;	
				if (isKill && agent != null)
				{
					agent.AddKillNum(1);
				}
			}

			if (RoomData.isRoomMaster && willHpChanged && target != null)
			{
				if (this.damageType != Troop.DamageType.Heal && attackDamage < damage)
				{
					target.willHp += damage - attackDamage;
				}
			}
		}

		if (specialEffectHandler != null)
		{
			if (other == null || other.isAlive)
			{
				specialEffectHandler(other, specialEffectParam);
			}
		}
		if (!string.IsNullOrEmpty(hitAnim))
		{
			AnimObj animObj = AnimObj.Init("VFX", hitAnim, other._x, other._y, -0.01f, -1);
			animObj.faceDirection = faceDirection;
		}
		hurtList.Add(other);
		hurtNetIDList.Add((int)other.netId);
	}

	public void InsertHurtList(Troop target)
	{
		hurtList.Add(target);
	}

	//初始化一个空的Attack
	public static Attack _initAttack(string wss, Troop agent, Troop target, float damage, float delay, Troop.DamageType damageType, string hitAnim = null, bool changeWillHP = true)
	{
		//用Instnatiate要注意Intantiate时，攻击特效的坐标是否正确
		Attack attack = GameObjectPool.Instantiate<Attack>("Prefabs/Attack",DFE.instance.transform, new Vector3(1000,1000));
		for (int i = attack.transform.childCount - 1; i>=0; i-- )
		{
			UnityEngine.Object.DestroyImmediate(attack.transform.GetChild(i).gameObject);
		}
		
		attack.damageType = damageType;
		attack.anim.transform.localScale = Vector3.one;
		attack.Init(wss, agent, target, damage ,delay, hitAnim, changeWillHP);
		attack.hurtList.Clear ();
		attack.hurtNetIDList.Clear ();
		attack.needHurtEffect = false;
		attack.dodgeState = DodgeState.Hit;
		return attack;
	}
	//初始化一个无效的Attack，用于单纯的效果展示
	public static Attack InitEmpty(string wss, Troop agent, float damage, bool needEffect)
	{
		Attack attack = _initAttack(wss, agent, null, damage, 0, Troop.DamageType.Normal);
		attack.needHurtEffect = needEffect;
		return attack;
	}

	//初始化一个正常的攻击
	public static Attack InitAttackNormal(string wss, Troop agent, Troop target, float damage, Troop.DamageType damageType, bool isCritical = false, float delay = 0f, string hitAnim = null, bool isDodge = false)
	{
		Attack attack = null;
		Vector2 k = agent._x < target._x ? Vector2.right : Vector2.left;

		switch (agent.crtAttackType)
		{
		case Troop.AttackType.Normal:
		{
			attack = _initAttack(wss, agent, target, damage, delay, damageType, hitAnim, !isDodge);
			//下一步我们需要构造一个包含直线以及瞬间爆炸的Step
			AttackPath.EndCondition curAttackEndCondition = string.IsNullOrEmpty(wss) ? AttackPath.EndCondition.HitAndDisapper : AttackPath.EndCondition.CheckerNumOrAnimEnd;
			AttackStep step = AttackStep.Obtain(wss, "VFX");
			step.path = AttackPath.Obtain(AttackPath.Type.Line, target, k, 2.8f, curAttackEndCondition);

			if (agent.splash_factor > 0f)
			{
				attack.needHurtEffect = true;
				if (string.IsNullOrEmpty(wss))
				{
					step.path.SetEnterPos(target._x, target._y);
				}
				step.checker = DamageChecker.Obtain(DamageChecker.TargetType.SpecifiedAndRange, target, damage, 
				                                    false, DamageChecker.Type.CircleWrap, GlobalConfig.FloatList((float)Troop.splashRange));
				step.checker.SetSplashFactor(agent.splash_factor);
				step.checker.InitialTime(false, -1, true);
			}
			else
			{
				step.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, target, damage, false, DamageChecker.Type.FullRange);
				step.checker.InitialTime(false, -1, true);
			}

			attack.isRangeAtk = agent.isLongRange;
			attack.attackStep.Add(step);
			attack.dodgeState = isDodge ? DodgeState.CanNotBeDodge : DodgeState.Hit;
			break;
        }
		case Troop.AttackType.RangeArea:
			break;
		case Troop.AttackType.BrokenLine:
		{
			break;
		}
		case Troop.AttackType.IceBlast:
		{
			//炸弹人标记
			List<TS_CMD> ts = agent.EventCMD(TroopEventCMD.ON_ICE_BLAST);

			attack = _initAttack(string.Empty, agent, null, damage, delay, damageType, hitAnim:null, changeWillHP:false);
			attack.needHurtEffect = true;

			DamageChecker.TargetType ctType = agent.isLeft ? DamageChecker.TargetType.SpecifiedAndRange : DamageChecker.TargetType.EnemyRange;
			AttackStep atkStep = AttackStep.Obtain(string.Empty);
			atkStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, Vector2.down, 0f, AttackPath.EndCondition.Time, GlobalConfig.FloatList(0.2f));
			atkStep.path.SetEnterPos(target._x, target._y);

			EnetityInfo einfo = Grid.GetEnetityInfoByID((int)agent.troopId);
			HeroSkillInfo skinfo = einfo.GetTroopSkill();
			float area = skinfo.GetValue<float>("range", 0f);
			atkStep.checker = DamageChecker.Obtain(ctType, target, damage, false, DamageChecker.Type.Circle, GlobalConfig.FloatList(area));
			atkStep.checker.InitialTime(false, -1, true);
            int indexMSD = ts.IndexOf(TS_CMD.SLOW_DOWN_TARGET);
            if(indexMSD >= 0)
            {
                HeroActiveSkillHelper._slowPct = 1f - agent.GetSkillInfo("mov_spd_slow", indexMSD);
                atkStep.handler = HeroActiveSkillHelper.SlowdownMoveSpeed;
                atkStep.handlerParam = agent.GetSkillInfo("time", indexMSD);
            }
			attack.attackStep.Add(atkStep);
			attack.SetEndHandler(IceBlastEndHandler);
			attack.dodgeState = DodgeState.CanBeDodge;
			break;
		}
		case Troop.AttackType.StaticWss:
		{
			string attackWss = string.Empty;
			if (agent.IsSkillActive)
			{
				string wss_skill = agent.GetSkillStr("wss_1");
				attackWss = string.IsNullOrEmpty(wss_skill) ? agent.GetSkillStr("wss"): wss_skill;
			}
			else
			{
				attackWss = agent.GetSkillStr("wss");
			}

			attack = _initAttack(string.Empty, agent, target, damage, delay, damageType, null, !isDodge);
			AttackStep step = AttackStep.Obtain(attackWss);
			step.path = AttackPath.Obtain(AttackPath.Type.Line, target, Vector3.down, 0.0001f, AttackPath.EndCondition.Time, GlobalConfig.FloatList(0.5f));
			step.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, target, damage, false, DamageChecker.Type.FullRange);
			step.checker.InitialTime(false, -1, true);
			attack.attackStep.Add(step);
			attack.dodgeState = isDodge ? DodgeState.CanNotBeDodge : DodgeState.Hit;
			attack._x = target._x + UnityEngine.Random.Range(-0.09f, 0.09f);
			attack._y = target._y - 0.00001f;
			attack.z = 0;
			attack.SetPosition();
			break;
		}
		case Troop.AttackType.Longbow:
		{
			// 使用长弓兵
			attack = _initAttack(wss, agent, target, damage, delay, damageType, null, !isDodge);
			AttackStep step = AttackStep.Obtain(wss);
			Vector3 pos = new Vector3(target._x, agent._y, agent.z);
			float b = Mathf.Abs(target._x - agent._x) / 2.8f;
			step.path = AttackPath.Obtain(AttackPath.Type.ParabolaRow, pos, 2.8f, GlobalConfig.FloatList(b));
			step.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, target, damage, false, DamageChecker.Type.FullRange);
			step.checker.InitialTime(false, -1, true);
			attack.attackStep.Add(step);
			attack.dodgeState = isDodge ? DodgeState.CanNotBeDodge : DodgeState.Hit;
			attack.isRangeAtk = agent.isLongRange;
			break;
		}
		default: break;			
		}
		if (attack != null)
		{
			attack.isCritical = isCritical;
		}
		
		return attack;
	}

	/// <summary>
	/// 技能冰爆的结束函数，用于播放冰爆效果
	/// </summary>
	private static void IceBlastEndHandler(Attack atk, object obj)
	{
		int r = atk.agent.ran.Range(0, 3);
		string path = string.Format("Prefabs/IceBlast_{0}", r);
		Vector3 endPos = atk.transform.position;
		endPos.z -= 0.000001f;

		IceBlastAnim anim = GameObjectPool.Instantiate<IceBlastAnim>(path, DFE.instance.transform, endPos);
		anim.Play();
	}

	/// <summary>
	/// 使用电光强击对单个敌人
	/// </summary>
	public static Attack InitAttackLightning(Troop agent, Troop target, int damage, float stunTime, float stunRange)
	{
		Attack attack = _initAttack(string.Empty, agent, null, damage, 0, Troop.DamageType.Normal);
		// 以初始化目标的方式播放特效
		_initAttackLignting(attack, target, target._x, target._y, damage, stunTime, stunRange);
		return attack;
	}

	/// <summary>
	/// 以扫荡方式使用电光强击对地面目标
	/// </summary>
	public static Attack InitAttackLightning(Troop agent, float x, float y, int damage, float stunTime, float stunRange)
	{
		Attack attack = _initAttack(string.Empty, agent, null, damage, 0, Troop.DamageType.Normal);
		// 以初始化地面的方式播放特效
		_initAttackLignting(attack, null, x, y, damage, stunTime, stunRange);
		return attack;
	}

	private static void _initAttackLignting(Attack attack, Troop target, float x, float y, int damage, float stunTime, float stunRange)
	{
		attack.needHurtEffect = true;
		//创建特效 
		GameObject lightVfx = GameObjectPool.Instantiate("Particles/light");
		lightVfx.transform.position = new Vector3(x, y);
		ParticleVector vector = lightVfx.GetComponent<ParticleVector>();
		if (vector != null)
		{
			var txtAnim = vector.particles[2].textureSheetAnimation;
			txtAnim.flipU = UnityEngine.Random.Range(0,10000) % 2 == 0 ? 1f : 0f;
			txtAnim.flipV = UnityEngine.Random.Range(0,10000) % 2 == 0 ? 1f : 0f;
			vector.Play();
		}
		GameCamera.instance.InitShake(0.3f, new Vector3(0.01f, 0.01f, 0), 0.015f);

		AttackStep step = AttackStep.Obtain(string.Empty, "VFX");
		step.path = AttackPath.Obtain(AttackPath.Type.Line, null, Vector2.down, 0f, AttackPath.EndCondition.Time, GlobalConfig.FloatList(0.4f));
		if (target != null)
		{
			step.path.SetEnterPos(target._x, target._y);	// 赋值给传递进来的目标的坐标
			step.checker = DamageChecker.Obtain(DamageChecker.TargetType.SpecifiedAndRange, target, damage, false, DamageChecker.Type.Circle, GlobalConfig.FloatList(stunRange));
			step.checker.SetSplashFactor(0);
			step.handler = HeroActiveSkillHelper.SkillStun;
			step.handlerParam = stunTime;
		}
		else
		{
			step.path.SetEnterPos(x, y);
		}
		SoundManager.PlaySFX("Sounds/sfx/skill_1008_effect_1");
		attack.attackStep.Add(step);
	}

	public static Attack InitAttackMeteor(Troop agent, Troop target, int damage)
	{
		Attack attack = _initAttack(string.Empty, agent, null, damage, 0, Troop.DamageType.Normal);
		_initAttackMeteor(attack, target._x, target._y);
		return attack;
	}

	public static Attack InitAttackMeteor(Troop agent, float x, float y, int damage)
	{
		Attack attack = _initAttack(string.Empty, agent, null, damage, 0, Troop.DamageType.Normal);
		_initAttackMeteor(attack, x, y);
		return attack;
	}

	private static void _initAttackMeteor(Attack attack, float x, float y)
	{
		// 初始化好飞机的坐标转向，不需要个人旋转
		attack.transform.localRotation = attack.agent._x < x ? Quaternion.Euler(new Vector3(0, 0, 15)) : Quaternion.Euler(new Vector3(0, 0, -15));
		
		// 先把战机转向到x的左侧或者右侧
		ActiveSkillInfo activeSkill = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)attack.agent.troopId);
		attack.needHurtEffect = true;
		DamageChecker.TargetType ctType = attack.agent.isLeft ? DamageChecker.TargetType.SpecifiedAndRange : DamageChecker.TargetType.EnemyRange;
		
		AttackStep atkStep = AttackStep.Obtain(string.Empty);
		atkStep.path = AttackPath.Obtain(AttackPath.Type.Line, new Vector2(x, y), 12.98778f);
		float factor = attack.agent._x < x ? -1 : 1;
		atkStep.path.SetEnterPos(x + factor, y + 4f);
		attack.x = x + factor;
		attack.y = y;
		attack.z = 4;
		attack.transform.position = new Vector3(x + factor, y + 4f);	
		atkStep.checker = DamageChecker.Obtain(ctType, null, attack.damage, false, DamageChecker.Type.Circle, GlobalConfig.FloatList(activeSkill.area));
		atkStep.checker.InitialTime(false, -1, true);

		ParticleVector vector = null;
		atkStep.onStartStep = delegate(Attack atkEntity) {
			GameObject blink = GameObjectPool.Instantiate("Particles/metro", attack.transform);
			blink.transform.localPosition = Vector3.zero;
			vector = blink.GetComponent<ParticleVector>();
			if (vector != null)
			{
				vector.Play();
			}
		};
		attack.attackStep.Add(atkStep);

		SoundManager.PlaySFX("Sounds/sfx/skill_1006_effect_1");

		attack.SetEndHandler(delegate(Attack atk, object obj) {
			if (vector != null)
			{
				vector.Stop();
				GameObject.DestroyImmediate(vector.gameObject);
			}
			GameObject bomb = GameObjectPool.Instantiate("Particles/metro_bomb");
			attack.SetPosition();
			bomb.transform.position = attack.transform.position;
			vector = bomb.GetComponent<ParticleVector>();
			if (vector != null)
			{
				vector.Play();
				vector.faceDirection = attack.agent._x < x ? 1 : -1;
			}
			GameCamera.instance.InitShake(0.3f, new Vector3(0.02f, 0.02f, 0), 0.015f);
		}, null);

		GameCamera.instance.SkillSetPPM((int)attack.agent.playerID, 300);
		GameCamera.instance.SkillLookAt((int)attack.agent.playerID, new Vector3(x, y, 0), 0.2f);
	}
}
