// Stand-ins for NGUI's layout: UIGrid and UIWrapContent place the active children in cells; UIScrollView moves its
// panel's content (the panel's position and clip offset); SpringPanel eases a panel to a position.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public float cellWidth = 200f, cellHeight = 200f;
	public Comparison<Transform> onCustomSort;

	void Start() { Reposition(); }

	// the active children, in the order of onCustomSort where it is given, else in the hierarchy's
	public List<Transform> GetChildList()
	{
		var list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
			if (transform.GetChild(i).gameObject.activeSelf) list.Add(transform.GetChild(i));
		if (onCustomSort != null) list = list.OrderBy(t => t, Comparer<Transform>.Create(onCustomSort)).ToList();
		return list;
	}

	// cells in one line from the left
	public void Reposition()
	{
		var list = GetChildList();
		for (int i = 0; i < list.Count; ++i)
		{
			list[i].localPosition = new Vector3(cellWidth * i, 0f, list[i].localPosition.z);
		}
	}
}

public class UIWrapContent : MonoBehaviour
{
	public int itemSize = 100;

	void Start()
	{
		int n = 0;
		foreach (Transform t in transform)
			if (t.gameObject.activeSelf) t.localPosition = new Vector3(itemSize * n++, 0f, 0f);
	}
}

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	bool mPressed;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	public void Press(bool pressed)
	{
		mPressed = pressed;
		if (!pressed) RestrictWithinBounds(false);
	}

	public void Drag()
	{
		if (mPressed && UICamera.currentTouch != null) MoveRelative(UICamera.currentTouch.delta);
	}

	public void ResetPosition() { SetDragAmount(0f, 0f, false); }

	// 0: the content's left/top edge at the view's, 1: its right/bottom edge at the view's; disableDrag ends a drag going on
	public void SetDragAmount(float x, float y, bool disableDrag)
	{
		if (disableDrag) mPressed = false;
		Vector4 min, view;
		if (!Bounds(out min, out view)) return;
		float cx = Mathf.Lerp(min.x + view.z, min.z - view.z, Mathf.Clamp(x, 0f, 1f));
		float cy = Mathf.Lerp(min.w - view.w, min.y + view.w, Mathf.Clamp(y, 0f, 1f));
		MoveRelative(new Vector3(view.x - cx, view.y - cy));
	}

	// Moves the content back where it fills the view (or, smaller, sits at its top left); true when it moved.
	public bool RestrictWithinBounds(bool instant)
	{
		Vector4 b, view;
		if (!Bounds(out b, out view)) return false;
		float cx = b.z - b.x > 2 * view.z ? Mathf.Clamp(view.x, b.x + view.z, b.z - view.z) : b.x + view.z;
		float cy = b.w - b.y > 2 * view.w ? Mathf.Clamp(view.y, b.y + view.w, b.w - view.w) : b.w - view.w;
		var d = new Vector3(view.x - cx, view.y - cy);
		if (d.x == 0f && d.y == 0f) return false;
		if (instant) MoveRelative(d);
		else SpringPanel.Begin(panel.gameObject, panel.transform.localPosition + d, 13f);
		return true;
	}

	void MoveRelative(Vector3 d)
	{
		var p = panel;
		p.transform.localPosition += d;
		p.clipOffset -= new Vector2(d.x, d.y);
	}

	// the content's rectangle (left, bottom, right, top) and the view (centre x, y, half width, half height) in the panel's space
	bool Bounds(out Vector4 b, out Vector4 view)
	{
		var p = panel;
		view = p.drawCallClipRange;
		b = new Vector4();
		bool any = false;
		foreach (var w in GetComponentsInChildren<UIWidget>())
		{
			Vector3 pos = Vector3.zero;
			for (var t = w.transform; t != null && t != p.transform; t = t.parent) pos += t.localPosition;
			int pv = (int)w.pivot;
			float l = pos.x - w.width * (pv % 3) * 0.5f, t0 = pos.y + w.height * (pv / 3) * 0.5f;
			b = any ? new Vector4(Mathf.Min(b.x, l), Mathf.Min(b.y, t0 - w.height), Mathf.Max(b.z, l + w.width), Mathf.Max(b.w, t0)) : new Vector4(l, t0 - w.height, l + w.width, t0);
			any = true;
		}
		return any;
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		var sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Vector3 before = transform.localPosition, d = target - before;
		float k = 1f - (float)Math.Exp(-strength * Time.deltaTime);
		bool done = d.x * d.x + d.y * d.y + d.z * d.z < 0.01f;
		Vector3 after = done ? target : before + d * k;
		transform.localPosition = after;
		var p = GetComponent<UIPanel>();
		if (p != null) p.clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
		if (done) enabled = false;
	}
}
