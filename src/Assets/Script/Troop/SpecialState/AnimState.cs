using System;
using UnityEngine;

// 依次播放一组动画, 每段播放指定时间(<0 为播放一遍), 可在某段的某帧停顿
public class AnimState : StateBase
{
	private Troop target;
	private string[] anims;
	private float[] times;
	private int index;
	private float timer;
	private float duration;

	private int pauseIndex = -1;
	private int pauseFrame;
	private float pauseTime;
	private Action onPause;
	private bool paused;

	public void Init(Troop target, string anim, float time)
	{
		Init(target, new string[] { anim });
		SetTime(time);
	}

	public void Init(Troop target, string anim)
	{
		Init(target, new string[] { anim });
	}

	public void Init(Troop target, string[] anims)
	{
		this.target = target;
		this.anims = anims;
		times = new float[0];
		_priority = 8;
	}

	public void SetTime(params float[] times)
	{
		this.times = times;
	}

	// 播到第clipIndex段的第frame帧时停顿time秒并回调
	public void SetAnimPauseAtFrame(int clipIndex, int frame, float time, Action callback)
	{
		pauseIndex = clipIndex;
		pauseFrame = frame;
		pauseTime = time;
		onPause = callback;
	}

	public override void Enter()
	{
		base.Enter();
		paused = false;
		Play(0);
	}

	private void Play(int i)
	{
		index = i;
		if (index >= anims.Length)
		{
			_isOver = true;
			return;
		}
		target.play(anims[index]);
		duration = index < times.Length && times[index] >= 0 ? times[index] : target.anim.CurrentClip.frames.Length / target.anim.ClipFps;
		timer = duration;
	}

	public override void Update(float deltaTime)
	{
		if (_isOver) return;
		if (paused)
		{
			pauseTime -= deltaTime;
			if (pauseTime <= 0)
			{
				paused = false;
				target.anim.Resume();
			}
			return;
		}
		if (index == pauseIndex && onPause != null)
		{
			if ((duration - timer) * target.anim.ClipFps >= pauseFrame)
			{
				paused = true;
				target.anim.Pause();
				Action cb = onPause;
				onPause = null;
				cb();
				return;
			}
		}
		timer -= deltaTime;
		if (timer <= 0)
		{
			Play(index + 1);
		}
	}

	public override void Leave()
	{
		if (paused)
		{
			target.anim.Resume();
		}
		target.play("idle");
	}

	protected override void Reset()
	{
		base.Reset();
		target = null;
		onPause = null;
		pauseIndex = -1;
	}
}
