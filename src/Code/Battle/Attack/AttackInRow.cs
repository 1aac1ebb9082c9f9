using UnityEngine;

// 横摆弹幕类型的辅助类，根据周期，在面积内制造点缀的弹幕效果（符合横轴运动的弹幕）
public class AttackInRow : AttackLogicBase
{
	private bool isLeft = false;
	private Troop fromHero = null;
	private string wss;

	//伤害、速度等
	private float damage;
	private float speed;
	private float range;
	private float radius;
	private float keepTime;

	private float[] area;
	
	private float timer;
	private float flash_timer;
	private float delay_timer;	// 开始延迟

	private ParticleVector vfx;		// 弹幕打出时播放的特效
	private float factorY; 		// y轴的分母
	private const float INTERVAL_MIN = 1;	//连续射击的最小间隔时间
	private const float INTERVAL_MAX = 2;	//连续射击的最大间隔时间
	private const float FLASH_INTERVAL_MIN = 2.5f;	//闪光线的最短时间
	private const float FLASH_INTERVAL_MAX = 4.5f;	//闪光线的最长时间
	private bool camera_focus = false;	// 是否开启击中敌人后的镜头聚焦

	public AttackInRow()
	{
	}
	
	public void SetCameraFocus(bool focus)
	{
		camera_focus = focus;
	}

	public override void Begin(Attack agent)
	{		
		timer = Random.Range(INTERVAL_MIN, INTERVAL_MAX) + 0.5f;
		flash_timer += Random.Range(FLASH_INTERVAL_MIN, FLASH_INTERVAL_MAX) + 0.5f;
		if(camera_focus)
		{
			timer = 0.5f + INTERVAL_MIN;
			flash_timer = 0.5f + FLASH_INTERVAL_MIN;
		}
		Flash(agent);
        GameObject go = GameObjectPool.Instantiate("Particles/ripple", agent.transform, Vector3.zero);
        vfx = go.GetComponent<ParticleVector>();
		if (!isLeft)
		{
			vfx.transform.localScale = new Vector3(-1, 1,1);
		}
		vfx.gameObject.SetActive(false);
	}

	public override bool Update(Attack agent, float deltaTime)
	{
		delay_timer -= deltaTime;	
		if( delay_timer > 0)
		{
			return false;
		}

		keepTime -= deltaTime;
		if (keepTime <= 0)
		{
			return true;
		}
		timer -= deltaTime;
		if (timer <= 0)
		{
			//特殊情况下，直接判定结束
			if (keepTime <= 0)
			{
				return true;
			}

			Flash(agent);
			Shoot(agent);

			timer += Random.Range(INTERVAL_MIN, INTERVAL_MAX);
			// 不能大于keepTime，必须在waitStep之前结束
			if (keepTime < timer)
			{
				timer = keepTime;
			}
		}
		return false;	
	}

	public override void End(Attack agent)
	{
		_endEffect();
	}

	//发射子弹，用晃动宽度 + 速度 * 时间计算lifeTime
	private void Shoot(Attack agent)
	{
		_shotEffect();
		Attack attack = Attack.InitEmpty(wss, fromHero, damage, needEffect:true);

		attack.z = 0.1f;
		attack.x = agent._x;
		attack.y = agent._y;
		//有间隔的放大缩小
		attack.scale = Random.Range(0.75f, 1.25f);

		//必须同步成功行列
		attack.SetPosition();
		// 闪光特效,放在attck这里是因为attack比较稳定
		GameObject blink = GameObjectPool.Instantiate("Particles/blink", attack.transform);
		//设置Step
		Vector3 dir = isLeft ? Vector3.right : Vector3.left;
		var checkType = isLeft ? DamageChecker.TargetType.SpecifiedAndRange : DamageChecker.TargetType.EnemyRange;
		//设置路径
		// 各个路径需要重新设置
		AttackStep atkStep = AttackStep.Obtain(string.Empty);
		atkStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, dir, 0f, AttackPath.EndCondition.Time, GlobalConfig.FloatList(0.4f));
		attack.attackStep.Add(atkStep);

		AttackStep atkStep2 = AttackStep.Obtain(wss);
		float tmp_speed = Random.Range(0.75f, 1f);
		atkStep2.path = AttackPath.Obtain(AttackPath.Type.Line, null, dir, tmp_speed * speed, AttackPath.EndCondition.Distance, GlobalConfig.FloatList(range));
		atkStep2.checker = DamageChecker.Obtain(checkType, null, damage, false, DamageChecker.Type.Circle, GlobalConfig.FloatList(radius));
		atkStep2.checker.SetSingleDamage(true);
		attack.attackStep.Add(atkStep2);

		// 光晕淡出
		AttackStep atkStep3 = AttackStep.Obtain(wss);
		float disappear_dist = 0.3f*tmp_speed;	//消失的距离
		float total_time = 0.3f/speed;	//消失总时间 
		atkStep3.path = AttackPath.Obtain(AttackPath.Type.Line, null, dir, tmp_speed* speed, AttackPath.EndCondition.Distance, GlobalConfig.FloatList(disappear_dist));
		AttackFadeOut fade_logic = new AttackFadeOut();
		atkStep3.logic = fade_logic;
		atkStep3.onFinishStep = delegate(Attack atkEntity) {
			GameObject.DestroyImmediate(blink);
		};
		fade_logic.Init(total_time, 1, 0.3f);
        attack.attackStep.Add(atkStep3);
		
		if (camera_focus)
		{
			attack.SetCameraFocus(true, 0, 0.06f);
			camera_focus = false;
		}
	}

	private void _shotEffect()
	{
		vfx.gameObject.SetActive(true);
		vfx.Play();
	}

	private void _endEffect()
	{
		if (vfx != null)
		{
			GameObject.Destroy(vfx.gameObject);
			vfx = null;
		}
	}

	//通过随机数获取闪烁的线的位置
	private void Flash(Attack agent)
	{		
		float t1 = Random.Range(0f, 1f);
		float t2 = Random.Range(0f, area[3]);
		t2 = t2 * t2 /factorY;
		t1 = t1 * area[2] * (1 - t2 * t2 / area[3] / area[3]);
		if (Random.Range(1, 1000) % 2 == 0)
			t1 = -t1;
		if (Random.Range(1, 1000) % 2 == 0)
			t2 = -t2;
		agent.x = t1 + area[0];
		agent.y = t2 + area[1];
		//特殊情况下y不是随机的，以area的值为主
		if(camera_focus)
		{
			agent.y = area[1];
		}
		agent.SetPosition();
	}
	
	public void Init(Troop hero, string wss, float damage, float speed, float range, float radius, float keepTime, float[] area, float delay)
	{
		this.isLeft = hero.isLeft;
		this.fromHero = hero;
		this.wss = wss;
		this.damage = damage;
		this.speed = speed;
		this.range = range;
		this.radius = radius;
		this.keepTime = keepTime;
		this.area = area;
		this.delay_timer = delay;
		this.factorY = area[3];
	}
}
