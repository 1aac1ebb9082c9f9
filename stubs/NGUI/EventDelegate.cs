// Stand-in for NGUI's EventDelegate: a callback kept in a list; a list runs its callbacks in order.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call) { mCallback = call; }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		foreach (var d in list)
			if (d.mCallback == callback) return d;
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
			if (list[i].mCallback != null) list[i].mCallback();
	}
}
