// Stand-ins for 2D Toolkit: sprites (colour, scale, sprite, sorting), animation libraries of clips of frames, the
// sprite animator that plays a clip over frames and raises its frame events, tk2dCamera's settings, tile maps.
using System;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int SortingOrder;
	public string spriteName;

	public void SetSprite(string name) { spriteName = name; }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSpriteAnimationFrame
{
	public string spriteName;
	public bool triggerEvent;
	public string eventInfo = "";
	public float eventFloat;
}

public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, Once }

	public string name;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30f;
	public WrapMode wrapMode;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	// art is a blank placeholder here: a library holds a clip of blank frames, a second long, for every name asked of it
	const float PlaceholderSeconds = 1f;

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		var clip = Array.Find(clips, c => c.name == name);
		if (clip == null)
		{
			clip = new tk2dSpriteAnimationClip { name = name };
			clip.frames = Enumerable.Repeat(new tk2dSpriteAnimationFrame(), (int)(clip.fps * PlaceholderSeconds)).ToArray();
			Array.Resize(ref clips, clips.Length + 1);
			clips[clips.Length - 1] = clip;
		}
		return clip;
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	[NonSerialized] public tk2dSpriteAnimation Library; // an asset in a prefab, not a part of it: set at run time here
	public float TimeScale = 1f;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;
	tk2dSpriteAnimationClip mClip;
	float mTime;
	int mFrame;
	bool mPlaying, mPaused;

	public tk2dSpriteAnimationClip CurrentClip { get { return mClip; } }
	public float ClipFps { get { return mClip == null ? 0f : mClip.fps; } }
	public tk2dBaseSprite Sprite { get { return GetComponent<tk2dBaseSprite>(); } }

	// the current clip again, or the library's first
	public void Play() { Play(mClip != null ? mClip : Library != null && Library.clips.Length > 0 ? Library.clips[0] : null); }

	public void Play(string name) { PlayFrom(name, 0f); }

	public void PlayFrom(string name, float clipStartTime)
	{
		var clip = Library == null ? null : Library.GetClipByName(name);
		if (clip == null) Debug.LogError("Unable to find clip named '" + name + "' in library");
		else Play(clip, clipStartTime * clip.fps);
	}

	void Play(tk2dSpriteAnimationClip clip, float frameTime = 0f)
	{
		if (clip == null || clip.frames.Length == 0) return;
		mClip = clip;
		mTime = frameTime;
		mPlaying = true;
		mPaused = false;
		SetFrame(Last((int)frameTime));
	}

	public void Pause() { mPaused = true; }
	public void Resume() { mPaused = false; }

	public void StopAndResetFrame()
	{
		mPlaying = false;
		mTime = 0f;
		if (mClip != null) SetFrame(0);
	}

	// frames count on from the clip's start; a clip played once stops at its last
	int Last(int frame)
	{
		if (mClip.wrapMode != tk2dSpriteAnimationClip.WrapMode.Once || frame < mClip.frames.Length - 1) return frame;
		mPlaying = false;
		return mClip.frames.Length - 1;
	}

	void Update()
	{
		if (!mPlaying || mPaused) return;
		mTime += Time.deltaTime * mClip.fps * TimeScale;
		for (int f = mFrame + 1, to = Last((int)mTime); f <= to; ++f) SetFrame(f);
	}

	void SetFrame(int f)
	{
		mFrame = f;
		var frame = mClip.frames[f % mClip.frames.Length];
		if (frame.spriteName != null && Sprite != null) Sprite.SetSprite(frame.spriteName);
		if (frame.triggerEvent && AnimationEventTriggered != null) AnimationEventTriggered(this, mClip, f % mClip.frames.Length);
	}
}

public class tk2dCamera : MonoBehaviour
{
	public class Settings { public float orthographicPixelsPerMeter = 100f; }

	public Settings CameraSettings = new Settings();
}

public class tk2dTileMap : MonoBehaviour { }
