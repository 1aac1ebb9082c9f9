using System.Collections.Generic;
using UnityEngine;

// 战场上的动画特效 (Prefabs/AnimObj): 固定位置或跟随一个实体, 到时回收
public class AnimObj : Entity
{
	private float timer;
	private Entity follow;
	private Vector3 offset;

	//透明度渐变
	private float alphaTime;
	private float alphaTimer;
	private float alphaFrom;
	private float alphaTo;

	//龙头: 上升/下降时的动画
	private string upClip;
	private string downClip;
	private float depth;
	private float lastY;
	private bool rising;

	private readonly List<UITweener> tweens = new List<UITweener>();

	protected static AnimObj Obtain(string libName, string animName, float time)
	{
		AnimObj obj = GameObjectPool.Instantiate<AnimObj>("Prefabs/AnimObj", DFE.instance.transform, new Vector3(1000, 1000));
		obj.gameObject.SetActive(true);
		obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
		obj.follow = null;
		obj.offset = Vector3.zero;
		obj.upClip = null;
		obj.alphaTime = 0;
		obj.scale = 1;
		obj.isOver = false;
		obj.isGround = false;
		obj.autoSyncPos = true;
		obj.alpha = 1;
		obj.faceDirection = 1;
		AnimationLibrary.LoadAnimationLibrary(libName, delegate(tk2dSpriteAnimation lib) {
			obj.anim.Library = lib;
		});
		obj.anim.PlayFrom(animName, 0);
		obj.timer = time < 0 ? (obj.anim.CurrentClip.frames.Length / obj.anim.CurrentClip.fps) : time;
		return obj;
	}

	// time: <0 播放一遍, 0 不自动回收
	public static AnimObj Init(string libName, string animName, float x, float y, float z, float time = -1)
	{
		AnimObj obj = Obtain(libName, animName, time);
		obj.x = x;
		obj.y = y;
		obj.z = z;
		obj.SetPosition();
		return obj;
	}

	public static AnimObj Init(string libName, string animName, Entity follow, Vector3 offset, float time)
	{
		AnimObj obj = Obtain(libName, animName, time);
		obj.follow = follow;
		obj.offset = offset;
		obj.Follow();
		return obj;
	}

	public void InitChangeAlpha(float time, float from, float to)
	{
		alphaTime = time;
		alphaTimer = 0;
		alphaFrom = from;
		alphaTo = to;
		alpha = from;
	}

	// 残影: 定格当前帧并淡出
	public void InitGhostShadow(float startAlpha, float direction, float time, float ghostScale)
	{
		scale = ghostScale;
		faceDirection = direction;
		anim.Pause();
		InitChangeAlpha(time, startAlpha, 0);
	}

	public void InitDragonBody(string upClip, string downClip, float bodyScale, float depth)
	{
		this.upClip = upClip;
		this.downClip = downClip;
		this.depth = depth;
		scale = bodyScale;
		faceDirection = faceDirection;
		lastY = _y + z;
		rising = true;
		anim.Play(upClip);
	}

	public void PushTween(UITweener tween)
	{
		tweens.Add(tween);
	}

	private void Follow()
	{
		x = follow._x + offset.x;
		y = follow._y + offset.y;
		z = follow.z + offset.z;
	}

	void Update()
	{
		if (follow != null)
		{
			Follow();
		}
		if (alphaTime > 0)
		{
			alphaTimer += Time.deltaTime;
			alpha = Mathf.Lerp(alphaFrom, alphaTo, alphaTimer / alphaTime);
		}
		if (timer > 0)
		{
			timer -= Time.deltaTime;
			if (timer <= 0)
			{
				DestroyObject();
			}
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (upClip != null)
		{
			float h = _y + z;
			if (h != lastY && (h > lastY) != rising)
			{
				rising = h > lastY;
				anim.Play(rising ? upClip : downClip);
			}
			lastY = h;
			Vector3 p = transform.position;
			transform.position = new Vector3(p.x, p.y, depth);
		}
	}

	public void DestroyObject()
	{
		for (int i = 0; i < tweens.Count; i++)
		{
			if (tweens[i] != null)
			{
				tweens[i].enabled = false;
			}
		}
		tweens.Clear();
		follow = null;
		timer = 0;
		destroyGameObject("Prefabs/AnimObj");
	}
}
