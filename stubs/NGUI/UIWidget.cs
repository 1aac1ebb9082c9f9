// Stand-ins for NGUI's rectangles: UIRect, UIWidget and its kinds (sprite, label, texture), UIPanel and UIRoot.
// They hold their state (size, colour, alpha, depth, text, sprite name ...); nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRect : MonoBehaviour
{
	Transform mAnchor;
	float mAlpha = 1f;

	public virtual float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp(value, 0f, 1f); } }

	public UIRect parent { get { return transform.parent == null ? null : transform.parent.GetComponentInParent<UIRect>(); } }

	public UIRoot root { get { return GetComponentInParent<UIRoot>(); } }

	// Anchored to a target, the rectangle takes the target's place and size (all sides at offset 0); null frees it.
	public void SetAnchor(GameObject go) { mAnchor = go == null ? null : go.transform; }

	public void ResetAnchors() { }

	public void UpdateAnchors()
	{
		if (mAnchor == null) return;
		transform.position = mAnchor.position;
		var w = this as UIWidget;
		var t = mAnchor.GetComponent<UIWidget>();
		if (w != null && t != null) { w.width = t.width; w.height = t.height; }
	}

	public void ResetAndUpdateAnchors() { ResetAnchors(); UpdateAnchors(); }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public Action onChange;
	int mWidth = 100, mHeight = 100;

	public override float alpha { get { return color.a; } set { color.a = value; } }

	public int width { get { return mWidth; } set { if (mWidth != value) { mWidth = value; if (onChange != null) onChange(); } } }

	public int height { get { return mHeight; } set { if (mHeight != value) { mHeight = value; if (onChange != null) onChange(); } } }

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	public bool isVisible { get { return enabled && gameObject.activeInHierarchy && color.a > 0.001f; } }

	// colliders have no size here
	public void ResizeCollider() { }
}

public class UIBasicSprite : UIWidget
{
	public float fillAmount = 1f;
}

public class UISpriteData
{
	public string name;
	public int width, height;
}

public interface INGUIAtlas
{
	UISpriteData GetSprite(string name);
}

public class UISprite : UIBasicSprite
{
	public INGUIAtlas atlas;
	public string spriteName;

	public void MakePixelPerfect()
	{
		var sd = atlas == null ? null : atlas.GetSprite(spriteName);
		if (sd != null) { width = sd.width; height = sd.height; }
	}
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
}

public class UILabel : UIWidget
{
	public string text = "";
	public int fontSize = 16;
	public NGUIText.Alignment alignment;
	public bool applyGradient;
	public Color effectColor = Color.black, gradientTop = Color.white, gradientBottom = Color.white;
	public INGUIFont bitmapFont = UIFont.dynamic;

	// The [url=...] link under a world position, the characters laid out in one line from the left edge, fontSize apart.
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		int at = (int)((worldPos.x - transform.position.x) / fontSize), n = 0;
		string url = null;
		for (int i = 0; i < text.Length; ++i)
		{
			if (text[i] == '[')
			{
				int end = text.IndexOf(']', i);
				if (end > 0)
				{
					string tag = text.Substring(i + 1, end - i - 1);
					if (tag.StartsWith("url=")) { url = tag.Substring(4); i = end; continue; }
					if (tag == "/url") { url = null; i = end; continue; }
				}
			}
			if (n++ == at) return url;
		}
		return null;
	}
}

public class UIPanel : UIRect
{
	public int depth;
	public Vector2 clipOffset;
	public Vector4 baseClipRegion = new Vector4(0, 0, 300, 200);

	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }

	// clip region in the panel's own space: centre (x, y) moved by the offset, size (z, w)
	public Vector4 drawCallClipRange { get { return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z * 0.5f, baseClipRegion.w * 0.5f); } }

	public Vector2 GetViewSize() { return new Vector2(baseClipRegion.z, baseClipRegion.w); }

	public Vector2 GetWindowSize()
	{
		UIRoot rt = root;
		float adj = rt == null ? 1f : rt.pixelSizeAdjustment;
		return new Vector2(Screen.width * adj, Screen.height * adj);
	}

	public void Update() { }
}

public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	public int manualWidth = 1280, manualHeight = 720;

	public float pixelSizeAdjustment { get { return Screen.height > 0 ? (float)manualHeight / Screen.height : 1f; } }

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }
}
