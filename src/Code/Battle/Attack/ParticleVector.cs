using UnityEngine;

// 一组粒子特效的统一控制
public class ParticleVector : MonoBehaviour
{
	public ParticleSystem[] particles;

	private int _faceDirection = 1;

	// <0 朝左翻转
	public int faceDirection
	{
		get { return _faceDirection; }
		set
		{
			_faceDirection = value;
			Vector3 s = transform.localScale;
			transform.localScale = new Vector3(value < 0 ? -Mathf.Abs(s.x) : Mathf.Abs(s.x), s.y, s.z);
		}
	}

	public void Play()
	{
		for (int i = 0; i < particles.Length; i++)
		{
			if (particles[i] != null)
			{
				particles[i].Play();
			}
		}
	}

	public void Stop()
	{
		for (int i = 0; i < particles.Length; i++)
		{
			if (particles[i] != null)
			{
				particles[i].Stop();
			}
		}
	}

	public void SetParticleActive(bool active)
	{
		gameObject.SetActive(active);
		if (active)
		{
			Play();
		}
	}
}
