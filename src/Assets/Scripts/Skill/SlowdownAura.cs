using UnityEngine;

// 时缓技能扩散的光环特效 (Particles/manaExplodeBase)
public class SlowdownAura : MonoBehaviour
{
	public float duration = 2f;
	private float delay;
	private float timer;

	public void SetScale(float scale)
	{
		transform.localScale = new Vector3(scale, scale, 1);
	}

	public void Play(float delay = 0)
	{
		this.delay = delay;
		timer = delay + duration;
		if (delay <= 0)
		{
			PlayParticles();
		}
	}

	private void PlayParticles()
	{
		ParticleVector pv = GetComponent<ParticleVector>();
		if (pv != null)
		{
			pv.Play();
		}
	}

	void Update()
	{
		if (delay > 0)
		{
			delay -= Time.deltaTime;
			if (delay <= 0)
			{
				PlayParticles();
			}
		}
		if (timer > 0)
		{
			timer -= Time.deltaTime;
			if (timer <= 0)
			{
				GameObjectPool.Recycle(gameObject);
			}
		}
	}
}
