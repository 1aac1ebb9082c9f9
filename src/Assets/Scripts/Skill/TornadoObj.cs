using UnityEngine;

// 飓风特效 (Prefabs/TornadoObj), 挂在飓风攻击上随之移动
public class TornadoObj : MonoBehaviour
{
	public static TornadoObj Create(Attack atk)
	{
		TornadoObj obj = GameObjectPool.Instantiate<TornadoObj>("Prefabs/TornadoObj", atk.transform, Vector3.zero);
		ParticleVector pv = obj.GetComponent<ParticleVector>();
		if (pv != null)
		{
			pv.Play();
		}
		return obj;
	}

	public void DestroyObject()
	{
		Destroy(gameObject);
	}
}
