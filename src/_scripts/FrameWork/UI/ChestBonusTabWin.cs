/*
 * Reports the current arena's id minus one for tab visibility, and shows chest bonuses for arena
 * tabID + 1 when a tab is clicked.
 */
using UnityEngine;

public class ChestBonusTabWin : TabPageBase
{
    public ChestBonusTabView mainView;

    protected override int RefreshTabButtonVisibility()
    {
        ArenaConfig config = Grid.GetArenaByScore(Singleton<PlayerData>.Instance.score);

        return config.id - 1;
    }

    protected override void OnClickTab(int tabID)
    {
        base.OnClickTab(tabID);

        mainView.Initial(tabID + 1);
    }
}
