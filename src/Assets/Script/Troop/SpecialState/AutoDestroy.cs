using UnityEngine;

// 到时销毁所在物体
public class AutoDestroy : MonoBehaviour
{
	public float destroyTime;

	void Update()
	{
		destroyTime -= Time.deltaTime;
		if (destroyTime <= 0)
		{
			Destroy(gameObject);
		}
	}
}
