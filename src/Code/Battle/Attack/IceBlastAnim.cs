using UnityEngine;

// 冰爆效果 (Prefabs/IceBlast_N): 播放粒子, 到时回收
public class IceBlastAnim : MonoBehaviour
{
	public float duration = 1f;
	private float timer;

	public void Play()
	{
		timer = duration;
		ParticleVector pv = GetComponent<ParticleVector>();
		if (pv != null)
		{
			pv.Play();
		}
	}

	void Update()
	{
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
