/*
 * Leaderboard tab page; closing plays a sound and returns to the previous root page.
 */
using UnityEngine;

public class LeaderboardTabPage : TabPageBase
{
	protected override int RefreshTabButtonVisibility()
	{
		return -1;
	}

	protected override void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
		MyPage.RootSwitchBack();
    }
}
