using UnityEngine;

/// <summary>
/// 任务弹窗: 每日任务, 签到任务, 等级任务, 称号任务
/// </summary>
public class DailyTaskPage : TabPageBase
{
	protected override int RefreshTabButtonVisibility()
	{
		tab_group.spr_tab_array[1].gameObject.SetActive(Singleton<PlayerData>.Instance.HasCheckinTask());
		tab_group.spr_tab_array[2].gameObject.SetActive(Singleton<PlayerData>.Instance.HasLevelTask());
		return -1;
	}

	protected override string GetTabById(int tabID)
	{
		if (tabID == 1)
			return "checkin";
		else if (tabID == 2)
			return "level";
		else if (tabID == 3)
			return "title";
		return "daily";
	}
}
