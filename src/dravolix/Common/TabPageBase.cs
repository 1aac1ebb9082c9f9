using UnityEngine;

// 带标签的页面: tab_group 的第 i 个标签对应 tab_views[i]
public class TabPageBase : MonoBehaviour
{
    public LeaderboardTabGroup tab_group;
    public TabSubviewBase[] tab_views;

    private TabSubviewBase shownView;

    protected virtual void Awake()
    {
        tab_group.SetCallback(OnClickTab, OnClickTabBanned);
    }

    // 页面进入时: 先刷新标签按钮, 再打开返回的标签(-1 则保持当前标签)
    protected virtual void OnEnter()
    {
        int tabID = RefreshTabButtonVisibility();
        if (tabID < 0)
        {
            tabID = tab_group.CrtID;
        }
        tab_group.SetDefaultValue(tabID);
        OnClickTab(tabID);
    }

    protected virtual int RefreshTabButtonVisibility()
    {
        return -1;
    }

    // 显示该标签的视图并 Refresh, 之前显示的视图 OnHide 后隐藏
    protected virtual void OnClickTab(int tabID)
    {
        if (tabID >= tab_views.Length)
        {
            return; // 标签比视图多(如 ChestBonusTabWin 各标签共用一个视图)
        }
        TabSubviewBase view = tab_views[tabID];
        if (shownView != null && shownView != view)
        {
            shownView.OnHide();
        }
        foreach (TabSubviewBase other in tab_views)
        {
            if (other != view)
            {
                other.gameObject.SetActive(false);
            }
        }
        view.gameObject.SetActive(true);
        shownView = view;
        view.Refresh();
    }

    protected virtual void OnClickTabBanned(int tabID)
    {
    }

    protected virtual string GetTabById(int tabID)
    {
        return tabID.ToString();
    }

    protected virtual void OnLocalize()
    {
    }

    // 退出按钮: 关闭弹窗(作为页面切换的子类各自覆盖)
    protected virtual void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown(string.Empty);
    }

    protected void BanTab(int tabID)
    {
        tab_group.BanTab(tabID);
    }

    protected void UnbanTab(int tabID)
    {
        tab_group.UnbanTab(tabID);
    }

    protected void ClearBanFlag()
    {
        tab_group.ClearBanFlag();
    }
}
