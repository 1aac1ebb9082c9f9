using UnityEngine;

// 拖尾: 停留 stayTime 秒后消失
public class SM_trailFadeCharp : MonoBehaviour
{
	public float stayTime;

	void Update()
	{
		if (stayTime > 0)
		{
			stayTime -= Time.deltaTime;
			if (stayTime <= 0)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
