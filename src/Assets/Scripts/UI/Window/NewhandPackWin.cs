using UnityEngine;

/// <summary>
/// 新手礼包弹窗: 显示时刷新礼包格子
/// </summary>
public class NewhandPackWin : MonoBehaviour
{
	public NewbiePackCell newbieCell;

	void OnEnter()
	{
		newbieCell.Initial();
	}
}
