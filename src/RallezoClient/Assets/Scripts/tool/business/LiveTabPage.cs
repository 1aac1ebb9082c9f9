/*
 * Tab page for live broadcasts. Tab 0 shows followed players, and tabs 1 and up each stand for an
 * arena tag, numbered from the highest arena down. The static s_liveTags list decides which arena
 * tabs are visible. RefreshTabButtonVisibility sets each tab's requestType and requestArr and
 * returns the index to open first. OnEnter fills the fans label and tab captions and starts
 * listening for LIVE_CHANGE_TAB notifications, which switch tabs through SetCurTab; OnDisable
 * stops listening.
 */
using System.Collections.Generic;
using UnityEngine;

public class LiveTabPage : TabPageBase
{
    //点赞数
    public UILabel fans_txt;

    /// <summary>
    /// Static, so the tag list is shared by every instance and outlives the page. The value
    /// KLastOrDefault returns from it is used as the lowest tag.
    /// </summary>
    public static List<int> s_liveTags = new List<int>();

    protected override string GetTabById(int tabID)
    {
        // Tab 0 is keyed "FOLLOW", and tab 3 gives "ARENA_3".
        return tabID == 0 ? "FOLLOW" : string.Format("ARENA_{0}", tabID);
    }

    protected override void OnLocalize()
    {
        base.OnLocalize();
        // Labels are updated only while the page is active; OnEnter refreshes them when it is
        // shown.
        if(gameObject.activeInHierarchy)
        {
            fans_txt.text = Localization.Format("fans-num", Singleton<PlayerData>.Instance.fanNum);
            _refreshTabLabel();
        }
    }

    protected override int RefreshTabButtonVisibility()
    {
        int minTag = s_liveTags.KLastOrDefault();
        int maxTag = Grid.GetArenaConfigs().Length;
        
        int selectIndex = 0;
        for (int i = 1; i < tab_group.spr_tab_array.Length; i++)
        {
            // Tabs map to tags in reverse order: with 5 arenas, tab 1 is tag 5 and tab 5 is tag 1.
            int tag = maxTag + 1 - i;
            if(s_liveTags.Contains(tag))
            {
                tab_group.spr_tab_array[i].gameObject.SetActive(true);
                var ltab = tab_views[i] as LiveArenaTab;
                if(ltab != null)
                {
                    ltab.requestType = tag;
                    // The tab for the lowest tag becomes the default selection and requests every
                    // tag from minTag to maxTag. For example, minTag 2 and maxTag 5 give
                    // requestArr {2,3,4,5}.
                    if (tag == minTag)
                    {
                        selectIndex = i;
                        ltab.requestArr = new int[maxTag - minTag + 1];    //申请更多的直播数据
                        for (int j = minTag; j <= maxTag; j++)
                            ltab.requestArr[j - minTag] = j;
                    }
                    else
                        ltab.requestArr = new int[] { tag };
                }
            }
            else
            {
                tab_group.spr_tab_array[i].gameObject.SetActive(false);
            }
        }

        // When the player follows anyone, the follow tab opens first and requests the same span of
        // tags. firstEnter is set for its first load.
        if(Singleton<PlayerData>.Instance.followNum > 0)
        {
            var ft = tab_views[0] as LiveFollowTab;
            if (ft != null)
            {
                ft.firstEnter = true;
                ft.requestType = minTag;
                ft.requestArr = new int[maxTag - minTag + 1];   //申请更多的直播数据
                for (int i = minTag; i <= maxTag; i++)
                    ft.requestArr[i - minTag] = i;
            }

            return 0;
        }
        // Stays 0 when no visible arena tab matched minTag.
        return selectIndex;
    }

    private void _refreshTabLabel()
    {
        int arenaNum = Grid.GetArenaConfigs().Length;
        for (int i = 1; i < tab_group.spr_tab_array.Length; i++)
        {
            int tag = arenaNum + 1 - i;
            // Skips tabs past the arena count: with 3 arenas and 5 tab sprites, tabs 4 and 5 give
            // tags 0 and -1 and keep their labels.
            if (tag > arenaNum || tag <= 0) continue;
            UILabel lb = tab_group.spr_tab_array[i].GetComponentInChildren<UILabel>();
            if (lb != null)
                lb.text = string.Format("{0}+", Localization.Get(string.Format("arena{0}", tag)));
        }
    }

    protected override void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        MyPage.RootSwitchBack();
    }

    protected override void OnEnter()
    {
        //点赞数
        fans_txt.text = Localization.Format("fans-num", Singleton<PlayerData>.Instance.fanNum);
        _refreshTabLabel();
        // Added on each OnEnter and removed in OnDisable, so there is one subscription while the
        // page is visible.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.LIVE_CHANGE_TAB, OnNotifyChangeTab);

        base.OnEnter();
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.LIVE_CHANGE_TAB, OnNotifyChangeTab);
    }

    void OnNotifyChangeTab(Notification no)
    {
        // The notification's first info value is the target tab index.
        int id = (int)no.GetInfo(0);
        SetCurTab(id);
    }

    private void SetCurTab(int id)
    {
        // Requests for the tab already selected are ignored. Otherwise the highlight moves first,
        // then the same handler as a click runs.
        if (tab_group.CrtID != id)
        {
            tab_group.SetDefaultValue(id);
            OnClickTab(id);
        }
    }
}
