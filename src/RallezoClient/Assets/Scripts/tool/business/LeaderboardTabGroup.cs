using UnityEngine;

/// <summary>
/// 标签组: 选中的标签换成选中图
/// </summary>
public class LeaderboardTabGroup : TabGroup
{
	public UILabel[] lbl_title_array;

	protected override void OnClickTab(int id)
	{
		base.OnClickTab(id);
		for (int i = 0; i < spr_tab_array.Length; i++)
		{
			spr_tab_array[i].spriteName = i == id ? "tab_select" : "tab_normal";
		}
	}
}
