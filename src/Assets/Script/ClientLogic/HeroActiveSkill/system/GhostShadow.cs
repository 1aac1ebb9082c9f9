using UnityEngine;

// 攻击移动时每隔一段时间留下淡出的残影
public class GhostShadow : MonoBehaviour
{
	private Attack atk;
	private string lib;
	private string animName;
	private float interval;
	private float lifeTime;
	private float timer;
	private bool paused;

	public void Init(Attack atk, string lib, string animName, float interval, float lifeTime)
	{
		this.atk = atk;
		this.lib = lib;
		this.animName = animName;
		this.interval = interval;
		this.lifeTime = lifeTime;
		timer = interval;
		paused = false;
	}

	void Update()
	{
		if (paused || atk.alpha <= 0)
		{
			return;
		}
		timer -= Time.deltaTime;
		if (timer <= 0)
		{
			timer += interval;
			AnimObj ghost = AnimObj.Init(lib, animName, atk._x, atk._y + 0.001f, atk.z, lifeTime);
			ghost.InitGhostShadow(0.6f, atk.faceDirection, lifeTime, atk.scale);
		}
	}

	public void Pause()
	{
		paused = true;
	}

	public void Resume()
	{
		paused = false;
	}

	public void Remove()
	{
		Destroy(this);
	}

	public void OnAttackDestory()
	{
		Destroy(this);
	}
}
