using System;
using System.Collections.Generic;

// 兵种的特殊状态(技能动作、眩晕、复活...). 同时只有一个, 优先级高的可以替换低的; 结束后回收复用
public class StateBase
{
	private static Dictionary<Type, Stack<StateBase>> pool = new Dictionary<Type, Stack<StateBase>>();

	protected bool _isOver;
	protected int _priority;
	//状态期间兵种照常行动
	public bool runInBackground;

	public bool isOver
	{
		get { return _isOver; }
	}

	public int priority
	{
		get { return _priority; }
	}

	// 取回收的状态, 没有时返回null
	public static StateBase Obtain(Type type)
	{
		Stack<StateBase> stack;
		if (pool.TryGetValue(type, out stack) && stack.Count > 0)
		{
			return stack.Pop();
		}
		return null;
	}

	public virtual void Enter()
	{
		_isOver = false;
	}

	public virtual void Update(float deltaTime)
	{
	}

	public virtual void Leave()
	{
	}

	//离开并回收
	public void Quit()
	{
		Leave();
		Release();
	}

	public void Release()
	{
		Reset();
		Stack<StateBase> stack;
		if (!pool.TryGetValue(GetType(), out stack))
		{
			stack = new Stack<StateBase>();
			pool[GetType()] = stack;
		}
		stack.Push(this);
	}

	protected virtual void Reset()
	{
		_isOver = false;
		_priority = 0;
	}
}
