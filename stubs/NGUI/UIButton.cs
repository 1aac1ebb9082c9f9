// Stand-ins for NGUI's event side: UICamera (delivers a tap), UIEventListener, UIButton and the input controls
// (UIToggle, UIProgressBar, UISlider, UIPopupList, UIInput), holding their state and raising their callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch { public Vector2 delta; }

	public static Vector3 lastWorldPosition;
	public static MouseOrTouch currentTouch;

	// For the host and tests: a touch that hits go, as NGUI delivers it: OnPress(true), OnPress(false), OnClick,
	// sent to the object's components. An inactive object, one whose collider is off or a disabled button is not hit: false.
	public static bool Tap(GameObject go)
	{
		var col = go.GetComponent<Collider>();
		var btn = go.GetComponent<UIButton>();
		if (!go.activeInHierarchy || (col != null && !col.enabled) || (btn != null && !btn.isEnabled)) return false;
		lastWorldPosition = go.transform.position;
		currentTouch = new MouseOrTouch();
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	// For tests: a touch that drags go by delta and lets it go over target, as NGUI delivers it: OnPress(true),
	// OnDragStart, OnDrag, then OnDragEnd, OnPress(false) to go and OnDrop(go) to the target.
	public static bool Drag(GameObject go, GameObject target, Vector2 delta)
	{
		if (!go.activeInHierarchy) return false;
		currentTouch = new MouseOrTouch { delta = delta };
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnDragStart", null, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnDragEnd", null, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnDrop", go, SendMessageOptions.DontRequireReceiver);
		return true;
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;
	public Action<GameObject, bool> onPress;
	public Action<GameObject, Vector2> onDrag;
	public Action<GameObject> onDragStart, onDragEnd;
	public Action<GameObject, GameObject> onDrop;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); }
	void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }
	void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }

	public static UIEventListener Get(GameObject go)
	{
		var listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

public class UIWidgetContainer : MonoBehaviour { }

public class UIButtonColor : UIWidgetContainer
{
	Color? mDefaultColor;

	// the colour of the button's widget in its normal state
	public Color defaultColor
	{
		get { var w = GetComponent<UIWidget>(); return mDefaultColor ?? (w != null ? w.color : Color.white); }
		set { mDefaultColor = value; var w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
	}
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	string mNormalSprite;

	// Off: its collider is off (or, with none, the button itself), so it takes no click.
	public bool isEnabled
	{
		get { var col = GetComponent<Collider>(); return enabled && (col == null || col.enabled); }
		set { var col = GetComponent<Collider>(); if (col != null) col.enabled = value; else enabled = value; }
	}

	public string normalSprite
	{
		get { var s = GetComponent<UISprite>(); return mNormalSprite ?? (s != null ? s.spriteName : null); }
		set { mNormalSprite = value; var s = GetComponent<UISprite>(); if (s != null) s.spriteName = value; }
	}

	void OnClick() { if (isEnabled) EventDelegate.Execute(onClick); }
}

public class UIToggle : UIWidgetContainer
{
	static List<UIToggle> mList = new List<UIToggle>();

	public int group;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool mValue;

	public bool value { get { return mValue; } set { Set(value, true); } }

	// A toggle of a group switched on switches the others of its group off; a tap can't switch one off.
	public void Set(bool state, bool notify)
	{
		if (mValue == state) return;
		mValue = state;
		if (state && group != 0)
			foreach (var t in mList.ToArray())
				if (t != this && t.group == group) t.Set(false, notify);
		if (notify) EventDelegate.Execute(onChange);
	}

	void OnEnable() { mList.Add(this); }
	void OnDisable() { mList.Remove(this); }

	void OnClick()
	{
		if (enabled && (!mValue || group == 0)) value = !mValue;
	}
}

public class UIProgressBar : UIWidgetContainer
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { float v = Mathf.Clamp(value, 0f, 1f); if (v != mValue) { mValue = v; EventDelegate.Execute(onChange); } }
	}
}

public class UISlider : UIProgressBar { }

public class UIPopupList : UIWidgetContainer
{
	public List<string> items = new List<string>();
	public List<object> itemData = new List<object>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string mValue;

	public string value
	{
		get { return mValue; }
		set { if (mValue != value) { mValue = value; EventDelegate.Execute(onChange); } }
	}

	// the data of the chosen item
	public object data { get { int i = items.IndexOf(mValue); return i < 0 ? null : itemData[i]; } }

	public void AddItem(string text, object data) { items.Add(text); itemData.Add(data); }

	public void Clear() { items.Clear(); itemData.Clear(); }
}

public class UIInput : MonoBehaviour
{
	public enum InputType { Standard, Password }
	public enum KeyboardType { Default, PhonePad, EmailAddress }

	public static UIInput selection;

	public UILabel label;
	public InputType inputType;
	public KeyboardType keyboardType;
	public int characterLimit;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string mValue = "", mDefaultText;

	public string defaultText { get { return mDefaultText; } set { mDefaultText = value; UpdateLabel(); } }

	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
			if (v == mValue) return;
			mValue = v;
			UpdateLabel();
			EventDelegate.Execute(onChange);
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set { if (value) selection = this; else RemoveFocus(); }
	}

	public void RemoveFocus() { if (selection == this) selection = null; }

	public void Start()
	{
		if (mDefaultText == null && label != null) mDefaultText = label.text;
		UpdateLabel();
	}

	// For the host and tests: the player's Enter key.
	public void Submit() { EventDelegate.Execute(onSubmit); }

	void OnClick() { isSelected = true; }

	void UpdateLabel()
	{
		if (label == null) return;
		label.text = mValue.Length == 0 ? mDefaultText ?? "" : inputType == InputType.Password ? new string('*', mValue.Length) : mValue;
	}
}
