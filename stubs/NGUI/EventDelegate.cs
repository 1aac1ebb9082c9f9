// Stand-in for NGUI's EventDelegate: a callback kept in a list; a list runs its callbacks in order. As in NGUI, a
// delegate to a method of a MonoBehaviour is serialized as its target and method name (a copy calls its clone's).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[NonSerialized] Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
		mTarget = call == null ? null : call.Target as MonoBehaviour;
		if (mTarget != null) mMethodName = call.Method.Name;
	}

	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	bool Is(Callback call) { return mCallback == call || mTarget != null && ReferenceEquals(mTarget, call.Target) && mMethodName == call.Method.Name; }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		foreach (var d in list)
			if (d.Is(callback)) return d;
		var ed = new EventDelegate(callback);
		list.Add(ed);
		return ed;
	}

	public static void Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		list.Add(new EventDelegate(callback));
	}

	public static void Execute(List<EventDelegate> list)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate d = list[i];
			if (d.mCallback == null && d.mTarget != null && !string.IsNullOrEmpty(d.mMethodName))
				d.mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), d.mTarget, d.mMethodName);
			if (d.mCallback != null) d.mCallback();
		}
	}
}
