// Stand-ins for NGUI's tweens: UITweener moves a value from 'from' to 'to' over 'duration' seconds of frames
// (after 'delay'), then, played once, stops and runs onFinished. TweenPosition/Scale/Rotation/Alpha/Color/Fill apply it.
using System.Collections.Generic;
using UnityEngine;

public class UITweener : MonoBehaviour
{
	public enum Style { Once, PingPong }

	public Style style;
	public float delay, duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float mFactor, mDir = 1f, mWait = -1f;

	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp(value, 0f, 1f); Sample(mFactor); } }

	protected virtual void Sample(float f) { }

	void Update()
	{
		if (mWait < 0f) mWait = delay;
		if (mWait > 0f) { mWait -= Time.deltaTime; return; }
		mFactor += duration > 0f ? mDir * Time.deltaTime / duration : mDir;
		if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
			mDir = -mDir;
		}
		bool done = style == Style.Once && (mFactor >= 1f || mFactor <= 0f);
		tweenFactor = mFactor;
		if (done)
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	public void PlayForward() { Play(1f); }
	public void PlayReverse() { Play(-1f); }

	void Play(float dir)
	{
		mDir = dir;
		enabled = true;
	}

	public void ResetToBeginning()
	{
		mWait = -1f;
		tweenFactor = mDir > 0f ? 0f : 1f;
	}

	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }
	public void AddOnFinished(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }

	// Starts the tween of go anew (a new list of finished callbacks), from its current value.
	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.style = Style.Once;
		comp.duration = duration;
		comp.delay = 0f;
		comp.mWait = -1f;
		comp.mFactor = 0f;
		comp.mDir = 1f;
		comp.onFinished = new List<EventDelegate>();
		comp.enabled = true;
		return comp;
	}

	protected static T End<T>(T comp) where T : UITweener
	{
		if (comp.duration <= 0f)
		{
			comp.tweenFactor = 1f;
			comp.enabled = false;
		}
		return comp;
	}

	protected static float Lerp(float a, float b, float f) { return a + (b - a) * f; }
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void Sample(float f) { value = from + (to - from) * f; }

	public void SetEndToCurrentValue() { to = value; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		var comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		return End(comp);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void Sample(float f) { value = from + (to - from) * f; }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		var comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		return End(comp);
	}
}

// angles in degrees, as Euler angles
public class TweenRotation : UITweener
{
	public Vector3 from, to;

	protected override void Sample(float f) { transform.localRotation = Quaternion.Euler(from + (to - from) * f); }

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		var comp = Begin<TweenRotation>(go, duration);
		comp.from = go.transform.localEulerAngles;
		comp.to = rot.eulerAngles;
		return End(comp);
	}
}

// the alpha of the object's widget or panel
public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;

	public float value
	{
		get { var r = GetComponent<UIRect>(); return r != null ? r.alpha : 1f; }
		set { var r = GetComponent<UIRect>(); if (r != null) r.alpha = value; }
	}

	protected override void Sample(float f) { value = Lerp(from, to, f); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha, float delay = 0f)
	{
		var comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.delay = delay;
		return End(comp);
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;

	public Color value
	{
		get { var w = GetComponent<UIWidget>(); return w != null ? w.color : Color.white; }
		set { var w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
	}

	protected override void Sample(float f)
	{
		value = new Color(Lerp(from.r, to.r, f), Lerp(from.g, to.g, f), Lerp(from.b, to.b, f), Lerp(from.a, to.a, f));
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		var comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		return End(comp);
	}
}

// the fill amount of the object's sprite
public class TweenFill : UITweener
{
	public float from = 1f, to = 1f;

	public float value
	{
		get { var s = GetComponent<UIBasicSprite>(); return s != null ? s.fillAmount : 1f; }
		set { var s = GetComponent<UIBasicSprite>(); if (s != null) s.fillAmount = value; }
	}

	protected override void Sample(float f) { value = Lerp(from, to, f); }

	public static TweenFill Begin(GameObject go, float duration, float fill)
	{
		var comp = Begin<TweenFill>(go, duration);
		comp.from = comp.value;
		comp.to = fill;
		return End(comp);
	}
}
