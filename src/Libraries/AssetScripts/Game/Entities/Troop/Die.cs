using UnityEngine;

// 兵种死亡后淡出, 然后回收到对象池
public class Die : MonoBehaviour
{
	private const float DIE_TIME = 1;

	private Troop troop;
	private float timer;

	public void Trigger(Troop troop)
	{
		this.troop = troop;
		timer = DIE_TIME;
		enabled = true;
	}

	void Update()
	{
		if (troop == null)
		{
			return;
		}
		timer -= Time.deltaTime;
		troop.alpha = Mathf.Max(timer / DIE_TIME, 0);
		if (timer <= 0)
		{
			Troop t = troop;
			troop = null;
			enabled = false;
			t.alpha = 1;
			t.destroyGameObject("Prefabs/Troop");
		}
	}
}
