/*
 * Represents one battle unit: it holds obscured combat stats, keeps float and fixed-point copies
 * of speed in step, and joins a MoveEntityNode to the shared MoveSystem when Init runs. Awake must
 * run before Init, because Init uses the groundRing that Awake builds. FixedUpdate advances the
 * behaviour and skills and records positions, and Update renders by interpolating between those
 * positions while ticking components and any override state each frame. Damage goes through hurt,
 * then die, which asks skillHandler for events that may turn death into a revive. SwitchState
 * arbitrates one override state by priority.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Game.MoveSystem;

public class Troop : Entity, System.IComparable<Troop>
{
	/// <summary>
	/// Static hook shared by every troop, fired as the last step of Init so listeners see a fully
	/// set-up unit.
	/// </summary>
	public static System.Action<Troop> onCreate;
	//unit id
	public ObscuredInt netId;
	public ObscuredInt troopId;
	
	//玩家id
    [HideInInspector]
    public ObscuredInt playerID;
	[HideInInspector]
	public ObscuredInt playerPosID;
    
    public float attackDelay;
    public static ObscuredFloat splashRange;
	public static ObscuredFloat criticalFactor = 1.75f;
	
	public bool isAutoMove;
	
    public string wss;
	public string hwss;
	
	public bool isBoss;//是否为boss
    public float range;//攻击距离
	
    public List<Troop> flagList;
    public List<Troop> targetList;
	
	 //自身方位
	public ObscuredBool isLeft;

	public int antiType;
	public ObscuredFloat anti_attack;


    private MainBehaviour behaviour;
    private EnetityInfo entityInfo;
	/// <summary>
	/// spacing2 is spacing squared (0.19 × 0.19 = 0.0361), so squared distances can be compared
	/// without a square root.
	/// </summary>
	public const float spacing = 0.19f;
	public const float spacing2 = 0.0361f;
	
	public const int spacing_i = 189;
	public const int spacing2_i = 36099;
	
	[System.NonSerialized]
	public MoveEntityNode moveNode;
	
    public StateBase otherState;
	
	[System.NonSerialized]
	public string dieSFX;
	
	public RandomIns ran;
	
	/// <summary>
	/// Each speed exists as a float and as a fixed int; the defaults differ by a factor of 1000
	/// (0.008/8, 1.0/1000). Writing through the properties keeps each pair in step, while writing
	/// the underscored fields directly does not.
	/// </summary>
	public ObscuredFloat _moveSpeed = 0.008f;
	public ObscuredFloat _weaponSpeed = 1.0f;
	
	public ObscuredInt _moveSpeedFixed = 8;
	public ObscuredInt _weaponSpeedFixed = 1000;
	
	public DynamicProperty dynamicProperty = new DynamicProperty();
	
	public ObscuredFloat damage1 = 5.0f;
	public ObscuredFloat damage2 = 4.0f;
	
	//基础伤害
	public ObscuredFloat originalDamage1 = 5.0f;
	public ObscuredFloat originalDamage2 = 4.0f;
	
	//暴击率
	public ObscuredFloat critical = 0;
	//闪避率
	public ObscuredFloat dodge = 0;
	
	public ObscuredFloat anti_dodge = 0.0f;
	
	public ObscuredFloat anti_cri = 0.0f;
	
	public ObscuredFloat anti_cri_damage = 0.0f;

    public GroundRingCom groundRing;
	
	public ObscuredFloat armor = 0;
	public ObscuredInt armorTypeID = 0;

    
    public ObscuredFloat hp = 20;
    public ObscuredFloat maxHp = 20;
    public ObscuredFloat baseHp = 20;
    public ObscuredFloat _willHp = 0.0f;
	public ObscuredInt population = 0;
    public ObscuredFloat attack_to_hero_factor = 0;
	public ObscuredFloat anti_attack_to_hero_factor = 0;
    public ObscuredFloat attack_factor = 0;
	public ObscuredFloat attack_lite_factor = 0;
	public ObscuredFloat attack_heavy_factor = 0.0f;
	public ObscuredFloat hurt_factor = 0;
	public ObscuredFloat splash_factor = 0;
	public ObscuredFloat damage_sp_hurt_factor = 0;
    public ObscuredFloat fireRangeX = 1.28f;
    public ObscuredFloat fireRangeY;
    public ObscuredFloat fireRangeMin = 0;
    public ObscuredInt skillLv;
	
	/// <summary>
	/// Integer mirrors of the fire ranges, matching the floats by the same factor of 1000
	/// (1.28/1280); Init sets fireRangeY and fireRangeYInt together to 0.4/400.
	/// </summary>
	public ObscuredInt fireRangeXInt = 1280;
	public ObscuredInt fireRangeYInt;
	public ObscuredInt fireRangeMinInt = 0;
	
	
	/// <summary>
	/// The setter converts the float to fixed and pushes it to moveNode at once, so the movement
	/// system uses the new speed; with no node (before Init or after reset) only the fields change,
	/// and Init later copies moveSpeedFixed into the new node.
	/// </summary>
	public float moveSpeed
	{
		get
		{
			return _moveSpeed;
		}
		set
		{
			_moveSpeed = value;
			_moveSpeedFixed = MyUtils.FloatToFixed(value);
			if(moveNode != null)
			{
				moveNode.speed = _moveSpeedFixed;
			}
		}
	}
	
	public float weaponSpeed
	{
		get
		{
			return _weaponSpeed;
		}
		set
		{
			_weaponSpeed = value;
			_weaponSpeedFixed = MyUtils.FloatToFixed(value);
		}
	}

	/// <summary>
	/// Inverse of moveSpeed: the fixed value is authoritative here and the float is derived from
	/// it.
	/// </summary>
	public int moveSpeedFixed
	{
		get
		{
			return _moveSpeedFixed;
		}
		set
		{
			_moveSpeedFixed = value;
			_moveSpeed = MyUtils.FixedToFloat(value);
			if(moveNode != null)
			{
				moveNode.speed = _moveSpeedFixed;
			}
		}
	}
	
	public int weaponSpeedFixed
	{
		get
		{ 
			return _weaponSpeedFixed;
		}
		set
		{
			_weaponSpeedFixed = value;
			_weaponSpeed = MyUtils.FixedToFloat(value);
		}
	}
	
    /// <summary>
    /// Predicted hp; every write re-derives _willDie, e.g. 0 or −3 sets it true and 5 clears it.
    /// </summary>
    public float willHp
    {
        get
        {
            return _willHp;
        }
        set
        {
            _willHp = value;
            if (value <= 0)
            {
                _willDie = true;
            }
            else
            {
                _willDie = false;
            }
        }
    }
 

    /// <summary>
    /// Returns null until a behaviour exists, so callers must check before use.
    /// </summary>
    public Troop target
    {
        get
        {
            if (behaviour != null)
            {
                return behaviour.target;
            }
            return null;
        }
    }
	

    public bool isPrejudge { get { return crtAttackType == AttackType.Normal; } }
    private float _lastDamagedTime;
    /// <summary>
    /// _lastDamagedTime is zeroed in Init, so right after Init this equals Time.time.
    /// </summary>
    public float SinceLastDamaged
    {
        get
        {
			return Time.time - _lastDamagedTime;
        }
    }
	
	private bool _willDie;
    public bool willDie
    {
        get
        {
            return _willDie;
        }
    }

    public int grid_x;
    public int grid_y;

	/// <summary>
	/// Write-only: goes through weaponSpeedFixed, so the float updates too, then lets the behaviour
	/// react to the new fixed rate.
	/// </summary>
	public int WeaponSpeed
	{
		set
		{
			weaponSpeedFixed = value;
			if(behaviour != null)
			{
				behaviour.OnWeaponSpeedChanged(weaponSpeedFixed);
			}
		}
	}
	
    private Die dieComponent;
 
    public bool isAlive;
	
    private IHealthNotify healthNotify;

    public void SetHealthNotify(IHealthNotify obj)
    {
        healthNotify = obj;
    }
	
	//攻击类型  
	public enum AttackType
	{
		Normal = 0,
		RangeArea = 10,
		BrokenLine = 11,
		IceBlast = 101,
		StaticWss = 102,
		Longbow = 103,
	}
	[HideInInspector]
	public AttackType crtAttackType;
	
	//伤害计算类型
	public class DamageType
	{
		public static DamageType Normal = new DamageType();
		public static DamageType Mana = new DamageType();
		public static DamageType Skill = new DamageType();
		public static DamageType Heal = new DamageType();
		public static DamageType Match(int id)
		{
			if(id == 0)
			{
				return Normal;
			}
			else if(id == 1)
			{
				return Mana;
			}
			else if(id == 2)
			{
				return Skill;
			}
			return Heal;
		}
	}
	[HideInInspector]
	public DamageType crtDamageType;
	
	/// <summary>
	/// Nesting counter: each InvincibleIn needs a matching InvincibleOut, and the unit stays
	/// invincible while any remain.
	/// </summary>
	private int _invincible;
	public bool invincible
	{
		get
		{
			return _invincible > 0;
		}
	}
	//无敌期间不会进入濒死状态
	public void InvincibleIn()
	{
		_invincible++;
	}
	
	/// <summary>
	/// When the last level ends, willHp is raised to hp if lower, e.g. hp 30 and willHp −5 become
	/// 30, which also clears willDie. An extra call at 0 leaves the counter at 0.
	/// </summary>
	public void InvincibleOut()
	{
		if(_invincible > 0)
		{
			_invincible--;
			if(_invincible == 0 && willHp < hp)//防止意外进入濒死状态
			{
				willHp = hp;
			}
		}
		else
		{
			_invincible = 0;
		}
	}
	
	
	private int _untargetable;
	public bool untargetable
	{
		get
		{
			return _untargetable > 0;
		}
	}
	public void UntargetableIn()
	{
		_untargetable++;
	}
	
	/// <summary>
	/// The clamp makes surplus Out calls harmless: a count of 0 stays at 0.
	/// </summary>
	public void UntargetableOut()
	{
		_untargetable--;
		_untargetable = _untargetable < 0 ? 0 : _untargetable;
	}
	
	/// <summary>
	/// moveNode.autoMoveFlag works as a counter: each disable subtracts one, and an enable adds one
	/// only while it is negative. Movement restarts at the current fixed position when it reaches
	/// 0, e.g. two disables give −2, one enable gives −1 (still stopped), and a second gives 0 and
	/// StartMove. isAutoMove is stored whatever the counter says.
	/// </summary>
	public void SetAutoMove(bool isAuto)
	{
		isAutoMove = isAuto;
		if(moveNode == null)
		{
			return;
		}
		if(isAuto)
		{
			if(moveNode.autoMoveFlag < 0)
			{
				moveNode.autoMoveFlag++;
				if(moveNode.autoMoveFlag >= 0 )
				{
					moveNode.StartMove(_fixedX, _fixedY);
				}
			}
		}
		else
		{
			moveNode.autoMoveFlag--;
		}
	}
	
	/// <summary>
	/// Clears both counters outright, dropping unbalanced In calls; used by Init, die and Revive.
	/// </summary>
	private void ResetFlag()
	{
		_invincible = 0;
		_untargetable = 0;
	}

    public bool isLongRange { get { return range > 1.5f; } }


    //基础，不区分单位
    private List<ITroopComponent> troopComponents = new List<ITroopComponent>(4);
	private TroopSkillGroup skillHandler = new TroopSkillGroup();

    /// <summary>
    /// groundRing is built here from the first child's sprite and is required by Init, ShowHalo,
    /// HideHalo and die.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
		if(anim==null)
		{
		    anim = GetComponent<tk2dSpriteAnimator>();
		    anim.AnimationEventTriggered += OnAnimationEventTriggered;
		}
		
        sprite = GetComponent<tk2dSprite>();
 
        Transform shadow= transform.GetChild(0); 
        if (shadow != null)
        {
            tk2dSprite shadowSprite = shadow.GetComponent<tk2dSprite>();
            groundRing = new GroundRingCom(shadowSprite);
        }	
    }
	
	
    /// <summary>
    /// Units are reused, so reset first releases the previous state, skills, components and move
    /// node; the behaviour is created only if none is held yet.
    /// </summary>
    public void Init(EnetityInfo info, PlayerSyncData syncData)
    {
        reset();
        groundRing.Init(syncData.isLeft);
        entityInfo = info;
        autoSyncPos = false;
        play("idle");
        isOver = false;
        isGround = false;
        anim.TimeScale = 1;
		
        isAlive = true;
        _willDie = false;
		isAutoMove = true;
        ResetFlag();
        willHp = maxHp;
        ClearTroopComponent();
        SetHealthNotify(null);
        fireRangeY = 0.4f;
		fireRangeYInt = 400;
        _lastDamagedTime = 0;
        dynamicProperty.Clear();
		skillHandler.Init(info, syncData, this);
        if (behaviour == null)
        {
            behaviour = TroopNormal.Obtain();
            behaviour.Init(this, info);
        }
        if (sprite != null)
        { sprite.color = Color.black; }
		
		_last_frame_pos = new Vector3(this._x,this._y,z);
		_crt_frame_pos = new Vector3(this._x,this._y,z);
        // Seed from room and ids with integer division, e.g. created 100, netId 3, troopId 2:
        // (100+9+3)/(3+2+1) = 18, then 18 × 3 = 54.
        int count = (Singleton<RoomData>.Instance.created + (int)netId * (int)netId + (int)netId) / ((int)netId + (int)troopId + 1) * ((int)troopId + 1);
        ran = new RandomIns(Mathf.CeilToInt(count));
        if (haloTrans != null)
        {
            GameObject.Destroy(haloTrans.gameObject);
            haloTrans = null;
        }
		// Only heroes with haloInfo get a halo prefab, which replaces the ground ring; every other
		// unit shows the ring.
		if(EnetityInfo.IsHero((int)troopId))
		{
			
			if(syncData.haloInfo != null)
			{
				string path = HaloConfig.GetHaloPrefabPath(syncData.haloInfo);
				haloTrans = GameObjectPool.Instantiate(path, transform, Vector3.zero).transform;
				var pv = haloTrans.GetComponent<ParticleVector>();
				if (pv != null)
				{
					pv.Play();
				}
				groundRing.SetVisible(false);
			}	
			else
			{
				groundRing.SetVisible(true);
			}				
		}
		else
		{
			groundRing.SetVisible(true);
		}
		
		// A fresh pooled node starts at the current fixed position and joins the MoveSystem on
		// this unit's side.
		moveNode = Singleton<EntityPool>.Instance.Obtain();
		moveNode.Initial(_fixedX, _fixedY);
		moveNode.selfTroop = this;
		moveNode.speed = moveSpeedFixed;
		Singleton<MoveSystem>.Instance.AddNode(moveNode, (bool)isLeft);
		
		if(onCreate != null)
		{
			onCreate(this);
		}
    }

	/// <summary>
	/// Both frame positions are set equal so Update's interpolation does not slide the sprite from
	/// an old spot.
	/// </summary>
	public void SetInitPosition(float x, float y)
	{
		this.x = x;
		this.y = y;
		_last_frame_pos = new Vector3(x, y, z);
		_crt_frame_pos = new Vector3(x, y, z);
		if(moveNode != null)
		{
			moveNode.Initial(_fixedX, _fixedY);
		}
		SetPosition();
	}
	
	public void ResetFramePos()
	{
		_crt_frame_pos = new Vector3(_x, _y, z);
		_last_frame_pos = _crt_frame_pos;
	}
	
	/// <summary>
	/// Squared distance moved during the last fixed step; 0 after ResetFramePos or SetInitPosition.
	/// </summary>
	public float sqrFrameMovement
	{
		get
		{
			return (_crt_frame_pos - _last_frame_pos).sqrMagnitude;
		}
	}

    /// <summary>
    /// Bosses get a larger z offset (0.35 vs 0.2); the icon rises 0.05 and fades over 0.4 seconds.
    /// </summary>
    void _createSpecialIcon(string name)
    {
        float layerIndex = isBoss ? 0.35f : 0.2f;
        var transFx = AnimObj.Init("VFX", name, this._x, this._y - 0.0001f, z + layerIndex, 0.4f);
        transFx.SetPosition();
        //tween
        Vector3 pos = transFx.transform.localPosition;
        pos.y = pos.y + 0.05f;
        transFx.PushTween(TweenPosition.Begin(transFx.gameObject, 0.4f, pos));
		transFx.autoSyncPos = false;
        transFx.InitChangeAlpha(0.4f, 1.0f, 0.5f);
    }
	
	private float _update_timer = 0;
	private float _fixed_update_time = 0;
  	/// <summary>
  	/// With a foreground override state the position is set directly; otherwise the sprite is
  	/// placed between the last two fixed-step positions.
  	/// </summary>
  	void Update()
	{
		if(otherState != null && !otherState.runInBackground)
		{
			SetPosition();
		}
		else
		{
			_update_timer = Time.time - _fixed_update_time;
			// Elapsed time is clamped to one fixed step, so the fraction stays within 0..1; e.g. a
			// step of 0.02 with 0.01 elapsed places the sprite halfway.
			_update_timer = _update_timer < _fixed_update_delta_time ? _update_timer : _fixed_update_delta_time;
			var fixedUpdateNum = _update_timer / _fixed_update_delta_time;
			Vector3 localPos = _last_frame_pos + (_crt_frame_pos - _last_frame_pos) * fixedUpdateNum;
			
			// Height z lifts the sprite on screen, and depth comes from ground y, so draw order
			// follows ground position.
			transform.position = new Vector3(localPos.x, localPos.y + localPos.z, localPos.y * 0.01f);
		}
		
		if(!DFE.instance.gameRunning)
		{
			return;
		}
		// Components and the override state tick with the frame's deltaTime here, not in
		// FixedUpdate.
		FixedUpdate2(Time.deltaTime);
    }
	
	/// <summary>
	/// Behaviour and skills advance only while the game runs, the unit is alive and no foreground
	/// override state is active.
	/// </summary>
	void FixedUpdate()
	{
		if(!DFE.instance.gameRunning)
		{
			return;
		}
		
		if(!isAlive)
		{
			return;
		}
		
		if(otherState != null && !otherState.runInBackground)
		{
			return;
		}
		_updateNormalState(Time.fixedDeltaTime);

	}
	
	public void FixedUpdate2(float deltaTime)
	{
		for (var i = troopComponents.Count - 1; i >= 0; i--)
		{
			troopComponents[i].UpdateUnify(deltaTime);
		}
		if (otherState != null)
		{
			otherState.Update(deltaTime);
			if (otherState.isOver)
			{
				// The field is cleared before Quit, so code inside Quit sees no active state and a
				// SwitchState made there installs directly.
				var temp = otherState;
				otherState = null;
				temp.Quit();
				ClearTarget();
			}
			if(otherState == null)
			{
				moveNode.lastState = MoveEntityNode.State.none;
			}
			
			//在running状态才继续走逻辑
			if (otherState != null && !otherState.runInBackground)
			{
				return;
			}
		}
	}

	/// <summary>
	/// Starts at 1 so Update's division has a nonzero divisor before the first fixed step.
	/// </summary>
	float _fixed_update_delta_time = 1;
	Vector3 _last_frame_pos = Vector3.one;
	Vector3 _crt_frame_pos = Vector3.one;
	/// <summary>
	/// Positions are captured before and after the behaviour moves the unit, and the timer base is
	/// reset, giving Update its interpolation endpoints.
	/// </summary>
	private void _updateNormalState(float deltaTime)
	{
		_last_frame_pos = new Vector3(_x, _y, z);
		
		_update_timer = 0;
		_fixed_update_delta_time = deltaTime;
		_fixed_update_time = Time.time;
        if (behaviour != null)
        {
            behaviour.Update(this, deltaTime);
        }
		
		// Re-arms the shared sound-cooldown tick, so LateUpdate decrements cooldowns at most once
		// per rendered frame, and only in frames where some troop ran a fixed step.
		s_has_cd_updated = false;
		
		_crt_frame_pos = new Vector3(_x, _y, z);

		skillHandler.Update(this, deltaTime);
	}
	
	private bool needFaceTarget
	{
		get
		{
			if((int)troopId == 1001)
			{
				return  false;
			}
			return true;
		}
	}
	

    /// <summary>
    /// Sets −1 when the target has a greater x and 1 otherwise, ties included; e.g. target x 5 and
    /// own x 3 give −1. Units with troopId 1001 never turn.
    /// </summary>
    public void FaceTarget()
    {
		if(needFaceTarget)
		{
			if (target != null)
			{
				float temp = target._x - _x;
				faceDirection = temp > 0 ? -1.0f : 1.0f;
			}
		}
    }
	
	public void FaceTarget(Entity other)
	{
		if(needFaceTarget)
		{
			float temp = other._x - _x;
			faceDirection = temp > 0 ? -1.0f : 1.0f;
		}			
	}
	
	
	public void ClearTarget()
	{
		if(behaviour != null)
		{
			behaviour.ClearTarget();
		}
	}
	
	//声音播放冷却 [0]:cha [1]:da
	private static float[] s_sfx_cd = new float[2];
	private static bool s_has_cd_updated = false;
	protected override void LateUpdate()
    {
        base.LateUpdate();
		
		if (!s_has_cd_updated)
		{
			for(var i = 0; i < s_sfx_cd.Length; i++)
			{
				s_sfx_cd[i] -= Time.deltaTime;
			}
			s_has_cd_updated = true;
		}
    }
	
	private enum Sound
	{
		CHA,
		DA,
	}
	
    /// <summary>
    /// Returns the computed damage; 0 means a miss, or a boss in a Preview room. force skips the
    /// dodge roll and the client-only shortcut. DodgeState.Dodge always misses, and CanBeDodge
    /// rolls only when the chance is positive.
    /// </summary>
    public float hurt(float damage, bool isCritical, DodgeState dodgeState, float antiDodge, DamageType damageType, bool force = false, bool effect = false, bool rangeAtk = false)
    {
		//闪避
		var dodgeChance = dynamicProperty.dodgeEffect.GetValue(dodge) - antiDodge;
		
		if(!force && (dodgeState == DodgeState.CanBeDodge && dodgeChance > 0 || dodgeState == DodgeState.Dodge))
		{
			var missed = dodgeState == DodgeState.Dodge || Random.Range(0f, 1f) < dodgeChance;
			if(missed)
			{
				_createSpecialIcon("miss");
				FlashEffect.Init(this, 0.25f, 0.25f, 0.29f, 0.028f, 0.98f, 10);
				return 0;
			}
			
		}
		
		//减益类防御
		//基础伤害*（1-物理减伤）*（1-魔抗）
		damage = damage * (1.0f - (float)hurt_factor) * GetResistFactor(damageType, rangeAtk);

		if(effect)
		{
			FlashEffect.Init(this, 0.25f, 0.25f, 1.0f, 1.0f, 1.0f, 10);
		}
		
		// Clients that are not room master only show effects and stamp the hit time; hp changes
		// only on the master.
		if (!RoomData.isRoomMaster && !force)
		{
			if (isCritical)
			{
				_createSpecialIcon("crit");
				FlashEffect.Init(this, 0.25f, 0.25f, 1.0f, 0.0f, 0.0f, 20);	
			}
			_lastDamagedTime = Time.time;
			return damage;
		}

		//boss设置无敌
		if (isBoss && DFE.instance.roomType == DFE.RoomType.Preview)
		{
			return 0;
		}
		//血量处理
		
        if (hp > 0)
        {
            if (isCritical)
            {
                _createSpecialIcon("crit");
                FlashEffect.Init(this, 0.25f, 0.25f, 1.0f, 0.0f, 0.0f, 20);
            }
            hp -= damage;
            _lastDamagedTime = Time.time;
			
			//受伤事件
			GlobalConfig.objParams.Clear();
			// objParams is a shared list, cleared before and after use, so no caller may keep it.
			GlobalConfig.objParams.Add(this);
			List<TS_CMD> cmdList = skillHandler.EventCMD(TroopEventCMD.ON_HURT, GlobalConfig.objParams);
			// A RESIST_HIT answer to a lethal hit leaves the unit at 1 hp and 1 willHp instead of
			// dying.
			if(cmdList.Contains(TS_CMD.RESIST_HIT) && hp <= 0.0f)
			{
				hp = 1;
				willHp = 1;
			}
			GlobalConfig.objParams.Clear();
			
			if(isBoss)
			{
				Singleton<EmbattleRecorder>.Instance.OnHurtHero(this);
			}
			
            if (healthNotify != null)
            {
                healthNotify.OnHealthChanged(hp);
            }
		
            if (hp <= 0)
            {
                die(0);
            }
        }
		return damage;
    }
	
	/// <summary>
	/// Runs only on the room master and ignores dead units; willHp gains just the applied amount,
	/// e.g. hp 18, maxHp 20, heal 5 gives hp 20 and willHp +2.
	/// </summary>
	public void Heal(float dHP)
	{
		if(!RoomData.isRoomMaster)
		{
			return;
		}
        if (hp > 0)
        {
			var oldHp = hp;
            hp += dHP;
            hp = hp > maxHp ? maxHp : hp;
			var deltaHp = hp - oldHp;
			//治疗量预估
			willHp += deltaHp;
        }
	}

    /// <summary>
    /// The move node is removed and dropped only when it still has prev; otherwise the reference is
    /// kept.
    /// </summary>
    public void reset()
    {
        if (otherState != null)
        {
            otherState.Release();
            otherState = null;
        }
		if(skillHandler != null)
		{
			skillHandler.Release();
		}

        UnbindFacade();
        ClearTroopComponent();
        if (moveNode != null && moveNode.prev != null)
        {
			Singleton<MoveSystem>.Instance.RemoveNode(moveNode);
			moveNode = null;
        }
    }
	
	/// <summary>
	/// Does not touch hp: mode 1, or a REVIVE answer in mode 0, takes the revive route; any other
	/// case hands the unit to DFE.TryTroopDie.
	/// </summary>
	public void tryDie(int mode = 0)
	{
		bool willPauseDieBehaviour = false;
		if(mode == 0)
    	{
			List<TS_CMD> cmds = skillHandler.EventCMD(TroopEventCMD.ON_DIE, null);//不带任何参数
			if(cmds.Contains(TS_CMD.REVIVE))
			{
				willPauseDieBehaviour = true;
			}
    	}
    	if((mode == 0 && willPauseDieBehaviour) || mode == 1)
    	{
			skillHandler.EventCMD(TroopEventCMD.ON_REVIVE, null);//不带任何参数
			DFE.instance.EntityRevive(this);
    	}
    	else
        {
			DFE.instance.TryTroopDie(this);
        }		
	}
	

    /// <summary>
    /// Zeroes hp and willHp first, so willDie is true during the skill events that follow. Modes
    /// other than 0 and 1 take the death branch.
    /// </summary>
    public void die(int mode = 0)
    {
        if (otherState != null)
        {
            otherState.Release();
            otherState = null;
        }
        ClearTroopComponent();
		
        willHp = 0;
        hp = 0;
        isAlive = false;
		
		ResetFlag();

		play("dead");
		
		var randomValue = Random.value;
		if(randomValue < 0.4)
		{
			SoundManager.PlaySFX(dieSFX);
		}
		
		bool willPauseDieBehaviour = false;
		if(mode == 0)
    	{
			List<TS_CMD> cmds = skillHandler.EventCMD(TroopEventCMD.ON_DIE, null);//不带任何参数
			if(cmds.Contains(TS_CMD.REVIVE))
			{
				willPauseDieBehaviour = true;
			}
    	}
    	if((mode == 0 && willPauseDieBehaviour) || mode == 1)
    	{
			// This local hides the field; SwitchState is what installs the state on the unit.
			ReviveState otherState = StateBase.Obtain(typeof(ReviveState)) as ReviveState;
			if(otherState == null)
			{
				otherState = new ReviveState();
			}
			otherState.Init(this, 1);
			SwitchState(otherState);
			
			DFE.instance.EntityRevive(this);
			skillHandler.EventCMD(TroopEventCMD.ON_REVIVE, null);//不带任何参数
    	}
    	else
        {
			List<TS_CMD> cmds = skillHandler.EventCMD(TroopEventCMD.ON_DEAD, null);//不带任何参数
			if(cmds.Contains(TS_CMD.RESIST_HIT))
			{
				Vector3 dpos = transform.position;
				dpos.z -= 0.001f;
				GameObject trans= GameObjectPool.Instantiate("Particles/immortal_fire", DFE.instance.transform, dpos);
				GameObject.Destroy(trans, 0.2f);
			}
			
			//关闭脚上光圈
			groundRing.SetVisible(false);
	
			flagList.Remove(this);
	
			//播放完死亡动画后销毁
			if (dieComponent == null)
			{
				// The Die component is added once and reused when the unit dies again.
				dieComponent = gameObject.AddComponent<Die>();
			}
			dieComponent.Trigger(this);
			DFE.instance.EntityDie(this);
			
			reset();
			
			if (haloTrans != null)
			{
				haloTrans.gameObject.SetActive(false);
			}
		
			UnbindFacade();
    	}

		
		// Both branches, including revive, clear dynamic properties and send OnDead.
		dynamicProperty.Clear();

		
		
		//死亡通知
        if (healthNotify != null)
        {
            healthNotify.OnDead();
        }
    }
	
	/// <summary>
	/// Sets hp and willHp together, e.g. maxHp 200 at 0.5 gives 100; override state and move node
	/// are left as they are.
	/// </summary>
	public void Revive(float hpPercent = 1.0f)
	{
		willHp = hp = maxHp * hpPercent;
        isAlive = true;
		ResetFlag();
        if (healthNotify != null)
        {
            healthNotify.OnHealthChanged(hp);
        }
	}

    public override void destroyGameObject(string poolName)
    {
        base.destroyGameObject(poolName);
		skillHandler.Release();
        entityInfo = null;
        if (behaviour != null)
        {
            behaviour.Release();
            behaviour = null;
        }
		// Only the reference is dropped here; MoveSystem removal is done by reset.
		moveNode = null;
    }
    public void SetLockTime(int time)
    {
        if (behaviour != null)
        {
            behaviour.SetLockTime(time);
        }
    }

    public bool isLock
    {
        get
        {
            return behaviour != null ? behaviour.isLock : false;
        }
    }
	
    /// <summary>
    /// Matches the exact runtime type, so a subclass instance is not found by its base type;
    /// returns the first match.
    /// </summary>
    public ITroopComponent FindTroopComponent(System.Type type)
    {
        for (int i = 0; i < troopComponents.Count; i++)
        {
            if (troopComponents[i].GetType() == type)
            {
                return troopComponents[i];
            }
        }
        return null;
    }
    public void PushTroopComponent(ITroopComponent component)
    {
        troopComponents.Add(component);
    }
    /// <summary>
    /// OnDie runs even if the component was not in the list.
    /// </summary>
    public void RemoveTroopComponent(ITroopComponent component)
    {
        troopComponents.Remove(component);
        component.OnDie();
    }
    public void ClearTroopComponent()
    {
        for (int i = troopComponents.Count - 1; i >= 0; i--)
        {
            troopComponents[i].OnDie();
        }
        troopComponents.Clear();
    }

    /// <summary>
    /// Reusing the same instance is a no-op that returns true. An equal or higher priority, or a
    /// finished current state, replaces it, e.g. 5 over 5. A lower one is released and false
    /// returned, so the caller must not reuse it. The field is set before Quit, so Quit sees the
    /// incoming state.
    /// </summary>
    public bool SwitchState(StateBase newState)
    {
        if (otherState != null)
        {
            if (newState == otherState)
            {
                return true;
            }
            else if (newState.priority >= otherState.priority || otherState.isOver)
            {
                var temp = otherState;
                otherState = newState;
                temp.Quit();
                otherState.Enter();

            }
            else
            {
                newState.Release();
                return false;
            }
        }
        else
        {
            otherState = newState;
            otherState.Enter();
        }
        return true;
    }

    public StateBase GetOtherState()
    {
        return otherState;
    }



    /// <summary>
    /// Orders by troopId only; a null other throws.
    /// </summary>
    public int CompareTo(Troop other)
    {
        int selfID = (int)this.troopId;
        int otherID = (int)other.troopId;
        return selfID.CompareTo(otherID);
    }


    /// <summary>
    /// Bosses with a halo show the particle; bosses without one and all other units show the ground
    /// ring instead.
    /// </summary>
    public void ShowHalo()
    {
        if (isBoss)
        {
            if (haloTrans != null)
            {
                haloTrans.gameObject.SetActive(true);
                var pv = haloTrans.GetComponent<ParticleVector>();
                if (pv != null)
                {
                    pv.Play();
                }
            }
            else
            {
                groundRing.SetVisible(true);
            }
        }
        else
        {
            groundRing.SetVisible(true);
        }
    }

    public void HideHalo()
    {
        if (haloTrans != null)
        {
            haloTrans.gameObject.SetActive(false);
        }
        groundRing.SetVisible(false);
    }

    /// <summary>
    /// The getter returns the signed sprite scale, not ±1; the setter uses only the sign. troopId
    /// 10 and 27 widen the shadow by 1.3 and raise it by 1.2.
    /// </summary>
    public override float faceDirection
    {
        get
        {
            return sprite.scale.x;
        }
        set
        {
            sprite.scale = (value < 0) ? new Vector3(-scale, scale, 1) : new Vector3(scale, scale, 1);
			if(spr_shadow != null)
			{
				if((int)troopId == 10 || (int)troopId == 27 )
				{
					spr_shadow.scale = new Vector3(sprite.scale.x * 1.3f, sprite.scale.y * 1.2f, sprite.scale.z);
				}
				else
				{
					spr_shadow.scale = sprite.scale;
				}
			}
            SetFacadeDirection(value);
        }
    }
	
    /// <summary>
    /// Routing is by substring of the frame's event string; for particles, a positive eventFloat is
    /// a lifetime in seconds, and 0 or less keeps the object.
    /// </summary>
    public override void OnAnimationEventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)
    {
        tk2dSpriteAnimationFrame f = clip.frames[frame];
        string iName = f.eventInfo;
        float iValue = f.eventFloat;

		if(iName.Contains("Sounds/sfx/"))
		{
			SoundManager.PlaySFX(iName);
		}
        else if(iName.Contains("Particles/"))
        {
            GameObject trans = _addParticle(iName);
            float time = iValue;
            if (time > 0 && trans !=null)
            {
                GameObject.Destroy(trans, time);
            }
        }
    }
	
	private GameObject _addParticle(string name)
    {
        GameObject part = GameObjectPool.Instantiate(name, transform, Vector3.zero);
		if(part == null)
		{
			return null;
		}
		// Mirrors the particle so it matches a sprite flipped by faceDirection.
		if(faceDirection < 0.0f)
		{
			part.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
		}
        ParticleVector pv = part.GetComponent<ParticleVector>();
        if (pv != null)
        {
            pv.Play();
        }
		return part;
	}
	
	
	/// <summary>
	/// Mana returns 1 − resist clamped at 0, e.g. 0.25 gives 0.75 and 1.5 gives 0; a negative
	/// resist gives more than 1. Ranged Normal hits return 0 if a skill answers RESIST_HIT; every
	/// other case returns 1.
	/// </summary>
	public float GetResistFactor(DamageType damageType, bool isRangeAtk)
	{
		if(damageType == DamageType.Mana)
		{
			var manaResist = dynamicProperty.manaResist.GetValue(0);
			return manaResist > 1 ? 0 : 1 - manaResist;
		}
		else if(damageType == DamageType.Normal && isRangeAtk)
		{
			List<TS_CMD> cmdList = skillHandler.EventCMD(TroopEventCMD.ON_NORMAL_RANGE_DAMAGE, null);
			if(cmdList.Contains(TS_CMD.RESIST_HIT))
			{
				return 0;
			}
		}
		return 1;
	}
	
	/// <summary>
	/// Dead units ignore this. The "custom_expect" value is read at the index where
	/// UPDATE_2_CUSTOM_NUM sits in the returned list, rounded, then sent to DFE and to the local
	/// skills.
	/// </summary>
	public void AddKillNum(int deltaValue = 1)
	{
		if(hp <= 0)
		{
			return ;
		}
		GlobalConfig.objParams.Clear();
		GlobalConfig.objParams.Add(GlobalConfig.Vector(deltaValue));
		List<TS_CMD> cmdList = skillHandler.EventCMD(TroopEventCMD.ON_KILL_NUM_CHANGED, GlobalConfig.objParams);
		if(cmdList.Contains(TS_CMD.UPDATE_2_CUSTOM_NUM))
		{
			int value = Mathf.RoundToInt(skillHandler.GetInfo("custom_expect", cmdList.IndexOf(TS_CMD.UPDATE_2_CUSTOM_NUM)));
			DFE.instance.EntityUpdateCustomNum(this, value);
			OnCustomNumUpdate(value);
		}
		GlobalConfig.objParams.Clear();
	}
	
	public void OnCustomNumUpdate(int value)
	{
		if(hp <= 0)
		{
			return ;
		}
		GlobalConfig.objParams.Clear();
		GlobalConfig.objParams.Add(this);
		GlobalConfig.objParams.Add(GlobalConfig.Vector(value));
		skillHandler.EventCMD(TroopEventCMD.ON_CUSTOM_NUM_CHANGED, GlobalConfig.objParams);
		GlobalConfig.objParams.Clear();
	}

    
	
	public List<TS_CMD> EventCMD(TroopEventCMD cmd, List<object> ps = null)
	{
		return skillHandler.EventCMD(cmd, ps);
	}
	
	public float GetSkillInfo(string key, int index)
	{
		return skillHandler.GetInfo(key, index);
	}
	
	public string GetSkillStr(string key, int index = 0)
	{
		return skillHandler.GetString(key, index);
	}
	
	public bool IsSkillActive
	{
		get
		{
			return skillHandler.IsActive;
		}
	}
	
	
	/// <summary>
	/// Runs only without a weapon sound in wss. One roll picks cha above 0.95 or da below 0.05,
	/// never both. The cooldown is set even with sfx off, and adding deltaTime offsets the
	/// decrement that LateUpdate may apply in the same frame.
	/// </summary>
	public void PlayAttackSfx() {
		if (string.IsNullOrEmpty(wss))
		{
			if (s_sfx_cd[(int)Sound.CHA] <= 0 || s_sfx_cd[(int)Sound.DA] <= 0)
			{
				var randomValue = Random.value;
				if (randomValue > 0.95 && s_sfx_cd[(int)Sound.CHA] <= 0)
				{
					if(SoundManager.isSfxOn)
					{
						SoundManager.PlaySFX("Sounds/sfx/cha");
					}
					s_sfx_cd[(int)Sound.CHA] = Random.Range(0.1f, 0.3f) + Time.deltaTime;
				}
				if (randomValue < 0.05 && s_sfx_cd[(int)Sound.DA] <= 0)
				{
					if(SoundManager.isSfxOn)
					{
						SoundManager.PlaySFX("Sounds/sfx/da");
					}
					s_sfx_cd[(int)Sound.DA] = Random.Range(0.1f, 0.2f) + Time.deltaTime;
				}
			}
		}
	}
	 
	public bool HasInitBehaviour
	{
		get
		{
			return behaviour != null;
		}
	}
	
	/// <summary>
	/// A null argument is ignored; the old behaviour is released before the new one is bound with
	/// the stored entityInfo, which is null after destroyGameObject.
	/// </summary>
	public void SwitchBehaviour(MainBehaviour newBehaviour)
	{
		if(newBehaviour == null)
		{
			return;
		}
		if(behaviour != null)
		{
			behaviour.Release();
		}
		behaviour = newBehaviour;
		behaviour.Init(this, entityInfo);
	}
}
