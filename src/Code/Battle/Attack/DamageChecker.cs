using System.Collections.Generic;
using UnityEngine;

// 伤害检测: 在范围内找到目标, 造成伤害并触发阶段的额外效果
public class DamageChecker
{
	// 范围, 以攻击所在位置为中心
	public enum Type
	{
		Circle,			//参数: 半径
		CircleWrap,		//参数: 半径, 以指定目标为中心
		CircleBlowUp,	//参数: 起始半径, 结束半径, 开始时间, 结束时间
		OriginCircle,	//参数: 起始半径, 扩张速度, 圆心x, 圆心y
		Rectangle,		//参数: 宽, 高
		FullRange,		//不限范围
	}

	public enum TargetType
	{
		Specified,			//只有指定目标
		SpecifiedAndRange,	//指定目标, 以及范围内的敌人(溅射系数)
		Enemy,
		EnemyRange,
		Hero,				//敌方的兵和英雄
		TeamA,
		TeamB,
		TeamLeft = TeamA,
		TeamRight = TeamB,
	}

	private static Stack<DamageChecker> pool = new Stack<DamageChecker>();

	private TargetType targetType;
	private Troop target;
	private float damage;
	private bool force;		//可命中不可选中的目标
	private Type type;
	private List<float> ps;

	private bool loop;
	private float interval;
	private bool onEnd;
	private bool single;
	private float splashFactor;

	private float timer;
	private float elapsed;
	private bool fired;
	private int hitNum;
	private readonly List<Troop> hitList = new List<Troop>();
	private readonly List<Troop> candidates = new List<Troop>();

	public static DamageChecker Obtain(TargetType targetType, Troop target, float damage, bool force, Type type, List<float> ps = null)
	{
		DamageChecker checker = pool.Count > 0 ? pool.Pop() : new DamageChecker();
		checker.targetType = targetType;
		checker.target = target;
		checker.damage = damage;
		checker.force = force;
		checker.type = type;
		checker.ps = ps;
		checker.InitialTime(false);
		checker.single = false;
		checker.splashFactor = 1;
		return checker;
	}

	// loop: 每隔interval秒重复命中(<=0 每帧); onEnd: 只在阶段结束时命中一次; 否则每个目标命中一次
	public void InitialTime(bool loop, float interval = -1, bool onEnd = false)
	{
		this.loop = loop;
		this.interval = interval;
		this.onEnd = onEnd;
	}

	public void SetSplashFactor(float factor)
	{
		splashFactor = factor;
	}

	// 只命中一个目标
	public void SetSingleDamage(bool b)
	{
		single = b;
	}

	public void Begin()
	{
		timer = 0;
		elapsed = 0;
		fired = false;
		hitNum = 0;
		hitList.Clear();
	}

	public void Check(Attack attack, AttackStep step, float deltaTime, bool stepEnd)
	{
		elapsed += deltaTime;
		if (onEnd)
		{
			if (!stepEnd || fired) return;
			fired = true;
		}
		else if (loop)
		{
			timer -= deltaTime;
			if (timer > 0) return;
			timer = interval;
		}

		CollectCandidates(attack);
		for (int i = 0; i < candidates.Count; i++)
		{
			if (single && hitNum > 0) break;
			Troop t = candidates[i];
			if (t == null || !t.isAlive || (t.untargetable && !force)) continue;
			if (!loop && hitList.Contains(t)) continue;
			//溅射攻击必中指定目标
			if ((t != target || targetType != TargetType.SpecifiedAndRange) && !InRange(attack, t)) continue;

			if (!loop)
			{
				hitList.Add(t);
			}
			hitNum++;
			attack.AttackTroop(t, t == target ? damage : damage * splashFactor);
			if (step.handler != null && t.isAlive)
			{
				step.handler(t, step.handlerParam);
			}
		}
		candidates.Clear();
	}

	private void CollectCandidates(Attack attack)
	{
		if (target != null)
		{
			candidates.Add(target);
		}
		switch (targetType)
		{
		case TargetType.Specified:
			return;
		case TargetType.TeamA:
			candidates.AddRange(DFE.instance.teamA);
			RemoveDuplicateTarget();
			return;
		case TargetType.TeamB:
			candidates.AddRange(DFE.instance.teamB);
			RemoveDuplicateTarget();
			return;
		}
		List<Troop> enemies = attack.agent.targetList;
		for (int i = 0; i < enemies.Count; i++)
		{
			if (enemies[i] != target)
			{
				candidates.Add(enemies[i]);
			}
		}
	}

	private void RemoveDuplicateTarget()
	{
		if (target == null) return;
		int k = candidates.LastIndexOf(target);
		if (k > 0) candidates.RemoveAt(k);
	}

	private bool InRange(Attack attack, Troop t)
	{
		float cx = attack._x;
		float cy = attack._y;
		float r = 0;
		switch (type)
		{
		case Type.FullRange:
			return true;
		case Type.Rectangle:
			return Mathf.Abs(t._x - cx) <= ps[0] * 0.5f && Mathf.Abs(t._y - cy) <= ps[1] * 0.5f;
		case Type.Circle:
			r = ps[0];
			break;
		case Type.CircleWrap:
			r = ps[0];
			if (target != null)
			{
				cx = target._x;
				cy = target._y;
			}
			break;
		case Type.CircleBlowUp:
			r = Mathf.Lerp(ps[0], ps[1], ps[3] > ps[2] ? (elapsed - ps[2]) / (ps[3] - ps[2]) : 1);
			break;
		case Type.OriginCircle:
			r = ps[0] + ps[1] * elapsed;
			cx = ps[2];
			cy = ps[3];
			break;
		}
		float dx = t._x - cx;
		float dy = t._y - cy;
		return dx * dx + dy * dy <= r * r;
	}

	public void Release()
	{
		target = null;
		ps = null;
		hitList.Clear();
		pool.Push(this);
	}
}
