using System;
using System.Collections.Generic;

// 攻击的一个阶段: 播放动画, 沿路径移动, 由伤害检测器命中目标, 路径结束时阶段结束
public class AttackStep
{
	private static Stack<AttackStep> pool = new Stack<AttackStep>();

	public AttackPath path;
	public DamageChecker checker;
	public AttackLogicBase logic;
	//命中每个目标时的额外效果
	public Action<Troop, object> handler;
	public object handlerParam;
	public Action<Attack> onStartStep;
	public Action<Attack> onFinishStep;

	private string wss;
	private string lib;
	private float animTime;

	public static AttackStep Obtain(string wss, string lib = "VFX")
	{
		AttackStep step = pool.Count > 0 ? pool.Pop() : new AttackStep();
		step.wss = wss;
		step.lib = lib;
		return step;
	}

	public void Begin(Attack attack)
	{
		animTime = -1;
		if (!string.IsNullOrEmpty(wss))
		{
			attack.alpha = 1;
			AnimationLibrary.LoadAnimationLibrary(lib, delegate(tk2dSpriteAnimation l) {
				attack.anim.Library = l;
				attack.anim.Play(wss);
				animTime = attack.anim.CurrentClip.frames.Length / attack.anim.ClipFps;
			});
		}
		path.Begin(attack);
		if (logic != null)
		{
			logic.Begin(attack);
		}
		if (checker != null)
		{
			checker.Begin();
		}
		if (onStartStep != null)
		{
			onStartStep(attack);
		}
	}

	// 返回true代表阶段结束
	public bool Update(Attack attack, List<Troop> hurtList, List<int> hurtNetIDList, float deltaTime)
	{
		bool done = path.Update(attack, deltaTime);
		if (logic != null && logic.Update(attack, deltaTime))
		{
			done = true;
		}
		if (path.endCondition == AttackPath.EndCondition.CheckerNumOrAnimEnd && animTime > 0)
		{
			animTime -= deltaTime;
			done |= animTime <= 0;
		}
		if (checker != null)
		{
			checker.Check(attack, this, deltaTime, done);
		}
		return done;
	}

	public void End(Attack attack, List<Troop> hurtList, List<int> hurtNetIDList)
	{
		if (logic != null)
		{
			logic.End(attack);
		}
		if (onFinishStep != null)
		{
			onFinishStep(attack);
		}
	}

	public void Release(Attack attack)
	{
		path.Release();
		if (checker != null)
		{
			checker.Release();
		}
		path = null;
		checker = null;
		logic = null;
		handler = null;
		handlerParam = null;
		onStartStep = null;
		onFinishStep = null;
		pool.Push(this);
	}
}
