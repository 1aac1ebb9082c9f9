using System.Collections.Generic;
using UnityEngine;

// 攻击的移动路径与结束条件
public class AttackPath
{
	public enum Type
	{
		Line,			//直线(有目标时追向目标)
		ParabolaRow,	//同一行上的抛物线, 参数: 飞行时间
		DragonFly,		//龙飞行, 参数: x范围(2), 高度范围(2), 时间, 集结点(2), 游走范围
	}

	public enum EndCondition
	{
		Immediately,
		Time,				//参数: 时间
		Distance,			//参数: 距离
		Target,				//到达目标
		TargetExtend,		//到达目标+偏移, 参数: x偏移, y偏移
		HitAndDisapper,		//到达目标
		CheckerNumOrAnimEnd,//到达目标或动画结束
		Custom,				//由路径类型决定
	}

	private static Stack<AttackPath> pool = new Stack<AttackPath>();

	public RandomIns ran;
	public EndCondition endCondition;

	private Type type;
	private Troop target;
	private Vector2 dir;
	private float speed;
	private List<float> ps;

	private bool hasDest;
	private Vector3 dest;
	private int enterMode;
	private Vector3 enterPos;

	private Vector3 start;
	private float timer;
	private float distance;
	private bool arrived;
	private bool hasWaypoint;

	public static AttackPath Obtain(Type type, Troop target, Vector2 dir, float speed, EndCondition endCondition, List<float> ps = null)
	{
		AttackPath path = pool.Count > 0 ? pool.Pop() : new AttackPath();
		path.type = type;
		path.target = target;
		path.dir = dir;
		path.speed = speed;
		path.endCondition = endCondition;
		path.ps = ps;
		path.hasDest = false;
		path.enterMode = 0;
		return path;
	}

	// 飞向一个位置, 到达时结束
	public static AttackPath Obtain(Type type, Vector3 pos, float speed, List<float> ps = null)
	{
		AttackPath path = Obtain(type, null, Vector2.zero, speed, EndCondition.Target, ps);
		path.hasDest = true;
		path.dest = pos;
		return path;
	}

	// 起点
	public void SetEnterPos(float x, float y)
	{
		enterMode = 1;
		enterPos = new Vector3(x, y);
	}

	public void SetEnterPos(float x, float y, float z)
	{
		enterMode = 2;
		enterPos = new Vector3(x, y, z);
	}

	public void Begin(Attack attack)
	{
		if (enterMode > 0)
		{
			attack.x = enterPos.x;
			attack.y = enterPos.y;
			if (enterMode == 2)
			{
				attack.z = enterPos.z;
			}
		}
		start = new Vector3(attack._x, attack._y, attack.z);
		timer = 0;
		distance = 0;
		arrived = false;
		hasWaypoint = false;
		if (target != null)
		{
			TrackTarget();
		}
	}

	//目标死后飞向最后的位置
	private void TrackTarget()
	{
		dest = new Vector3(target._x, target._y);
		if (endCondition == EndCondition.TargetExtend && ps != null)
		{
			dest.x += ps[0];
			dest.y += ps.Count > 1 ? ps[1] : 0;
		}
		hasDest = true;
	}

	// 返回true代表路径结束
	public bool Update(Attack attack, float deltaTime)
	{
		timer += deltaTime;
		switch (type)
		{
		case Type.Line:
			if (target != null && target.isAlive)
			{
				TrackTarget();
			}
			if (hasDest)
			{
				MoveTo(attack, dest, deltaTime);
			}
			else
			{
				Vector2 d = dir.normalized * speed * deltaTime;
				attack.x = attack._x + d.x;
				attack.y = attack._y + d.y;
				distance += d.magnitude;
			}
			break;
		case Type.ParabolaRow:
			MoveTo(attack, new Vector3(dest.x, start.y), deltaTime);
			//竖直上抛: 飞行时间内落回原高度
			float g = FreeFallCom.globalG;
			float t = Mathf.Min(timer, ps[0]);
			attack.z = start.z - g * ps[0] * 0.5f * t + 0.5f * g * t * t;
			break;
		case Type.DragonFly:
			if (!hasWaypoint)
			{
				MoveTo(attack, new Vector3(ps[5], ps[6], attack.z), deltaTime);
				hasWaypoint = arrived;
			}
			else
			{
				if (arrived)
				{
					dest = new Vector3(Random01() * (ps[1] - ps[0]) + ps[0], ps[6] + (Random01() - 0.5f) * ps[7], Random01() * (ps[3] - ps[2]) + ps[2]);
				}
				MoveTo(attack, dest, deltaTime);
				float s = speed * deltaTime;
				attack.z += Mathf.Max(-s, Mathf.Min(s, dest.z - attack.z));
			}
			break;
		}
		return IsEnd();
	}

	private float Random01()
	{
		return ran.Range(0, 1000) * 0.001f;
	}

	private void MoveTo(Attack attack, Vector3 pos, float deltaTime)
	{
		Vector2 d = new Vector2(pos.x - attack._x, pos.y - attack._y);
		float len = d.magnitude;
		float step = speed * deltaTime;
		arrived = len <= step;
		if (arrived)
		{
			attack.x = pos.x;
			attack.y = pos.y;
			distance += len;
		}
		else
		{
			d = d.normalized * step;
			attack.x = attack._x + d.x;
			attack.y = attack._y + d.y;
			distance += step;
		}
	}

	private bool IsEnd()
	{
		switch (endCondition)
		{
		case EndCondition.Immediately:
			return true;
		case EndCondition.Time:
			return timer >= ps[0];
		case EndCondition.Distance:
			return distance >= ps[0];
		case EndCondition.Custom:
			return timer >= ps[4];
		default:
			return arrived;
		}
	}

	public void Release()
	{
		target = null;
		ran = null;
		ps = null;
		pool.Push(this);
	}
}
