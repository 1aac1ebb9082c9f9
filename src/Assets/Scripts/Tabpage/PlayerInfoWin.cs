using UnityEngine;

/// <summary>
/// "StatusWin" 弹窗的根: 玩家信息等标签页, 第 3 页为账号绑定(只看自己时有)
/// </summary>
public class PlayerInfoWin : TabPageBase
{
	protected override int RefreshTabButtonVisibility()
	{
		bool self = !StatusWin.isOther;
		tab_group.spr_tab_array[3].gameObject.SetActive(self && !BuildSettings.instance.IsThirdPartySignOn);
		return 0;
	}

	public void SetInitTab(int tabID)
	{
		tab_group.SetDefaultValue(tabID);
		OnClickTab(tabID);
	}
}
