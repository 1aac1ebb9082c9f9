using UnityEngine;

// 受击闪光: 兵种颜色闪到指定颜色再恢复; 优先级高的闪光不被低的打断
public class FlashEffect : MonoBehaviour
{
	private tk2dSprite sprite;
	private Color color;
	private float inTime;
	private float outTime;
	private float timer;
	private int priority;

	public static void Init(Entity target, float inTime, float outTime, float r, float g, float b, int priority)
	{
		FlashEffect flash = target.GetComponent<FlashEffect>();
		if (flash == null)
		{
			flash = target.gameObject.AddComponent<FlashEffect>();
		}
		else if (flash.enabled && flash.priority > priority)
		{
			return;
		}
		flash.sprite = target.sprite;
		flash.color = new Color(r, g, b);
		flash.inTime = inTime;
		flash.outTime = outTime;
		flash.timer = 0;
		flash.priority = priority;
		flash.enabled = true;
	}

	void Update()
	{
		timer += Time.deltaTime;
		float k = timer < inTime ? timer / inTime : 1 - (timer - inTime) / outTime;
		if (timer >= inTime + outTime)
		{
			k = 0;
			enabled = false;
		}
		Color c = sprite.color;
		sprite.color = new Color(color.r * k, color.g * k, color.b * k, c.a);
	}
}
