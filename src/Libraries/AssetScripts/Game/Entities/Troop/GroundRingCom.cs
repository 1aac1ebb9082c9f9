using UnityEngine;

// 兵种脚下表示阵营的光圈
public class GroundRingCom
{
	private tk2dSprite ring;

	public GroundRingCom(tk2dSprite ring)
	{
		this.ring = ring;
	}

	public void Init(bool isLeft)
	{
		ring.color = isLeft ? new Color(0f, 0.5f, 1f) : Color.red;
	}

	public void SetVisible(bool visible)
	{
		ring.gameObject.SetActive(visible);
	}
}
