using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Tasks and bonuses: the task window (daily, check-in, level and title tasks), the season's tasks, the invite bonus.
public class TaskTests
{
    static MyPage OpenFromLobby(ActivityCell.TopButtonType type)
    {
        LobbyPage lobby = GameScene.ToLobby();
        GameScene.Tap(Array.Find(lobby.activityCell.transform.parent.GetComponentsInChildren<ActivityCell>(), c => c.GetButtonType() == type).icon_btn);
        return MyPage.root.currentPopup;
    }

    // the active cells of a view's list, in the order its grid lays them out (each in its place)
    static T[] Cells<T>(Component view) where T : Component
    {
        T[] cells = view.GetComponentsInChildren<T>().OrderBy(c => c.transform.localPosition.x).ToArray();
        Assert.Equal(cells.Length, cells.Select(c => c.transform.localPosition.x).Distinct().Count());
        return cells;
    }

    static string LastRequest(string cmd)
    {
        return GameScene.server.Requests.FindLast(r => r.cmd == cmd).json;
    }

    [Fact]
    public void TheTaskWindowClaimsDailyCheckInLevelAndTitleRewards()
    {
        GameScene.ToTitle();
        DailyTaskPage page = OpenFromLobby(ActivityCell.TopButtonType.TopTask).GetComponent<DailyTaskPage>();
        // daily: a member's task first (the player is no member), 3 battles of 3 done, 1 win of 2
        DailyTaskCell[] daily = Cells<DailyTaskCell>(page.tab_views[0]);
        Assert.Equal(new[] { "3 True", "1 True", "2 False" }, daily.Select(c => c.id + " " + c.bonus_btn.isEnabled));
        GameScene.Tap(daily[1].bonus_btn);
        Assert.True(GameScene.FramesUntil(() => !daily[1].bonus_btn.gameObject.activeSelf));
        Assert.Equal(("{\"id\":\"1\"}", "5400"), (LastRequest("PLAYER_DAILY_BONUS"), ResourceBar._instance.gold_lbl.text));

        // check-in: 3 days of 3, then of 7
        GameScene.Tap(page.tab_group.spr_tab_array[1]);
        CheckinTaskCell[] checkin = Cells<CheckinTaskCell>(page.tab_views[1]);
        Assert.Equal(new[] { true, false }, Array.ConvertAll(checkin, c => c.bonus_btn.isEnabled));
        GameScene.Tap(checkin[0].bonus_btn);
        Assert.True(GameScene.FramesUntil(() => Cells<CheckinTaskCell>(page.tab_views[1]).Length == 1));
        Assert.Equal("{\"id\":\"1\"}", LastRequest("PLAYER_CHECKIN_TASK"));

        // level: level 10 reached level 5, not level 20
        GameScene.Tap(page.tab_group.spr_tab_array[2]);
        UserLevelTaskCell[] level = Cells<UserLevelTaskCell>(page.tab_views[2]);
        Assert.Equal(new[] { true, false }, Array.ConvertAll(level, c => c.bonus_btn.isEnabled));
        GameScene.server.NextReply("PLAYER_ACTIVITY", "{\"playerData\":{\"activity\":{\"15\":{\"1\":{\"ra\":1}}}}}");
        GameScene.Tap(level[0].bonus_btn);
        Assert.True(GameScene.FramesUntil(() => Cells<UserLevelTaskCell>(page.tab_views[2]).Length == 1));
        Assert.Equal("{\"id\":15,\"key\":\"1\",\"value\":0}", LastRequest("PLAYER_ACTIVITY"));

        // title: the first level at 3 check-ins, then the next at 10; listed before the charge title (its levels all reached)
        GameScene.Tap(page.tab_group.spr_tab_array[3]);
        TitleTaskCell title = Cells<TitleTaskCell>(page.tab_views[3])[0];
        GameScene.Tap(title.bonus_btn);
        Assert.True(GameScene.FramesUntil(() => title.process_txt.gameObject.activeSelf));
        Assert.Equal(("{\"id\":1}", "[F0FB31]title1_2[-]", "3/10"), (LastRequest("PLAYER_GET_TITLE"), title.title_txt.text, title.process_txt.text));
        GameScene.Tap(MyPage.root.currentPopup.transform.Find("btn_exit"));
    }

    [Fact]
    public void AMembersTaskSendsAPlayerWhoIsNoMemberToTheGoodyBags()
    {
        GameScene.ToTitle();
        DailyTaskPage page = OpenFromLobby(ActivityCell.TopButtonType.TopTask).GetComponent<DailyTaskPage>();
        DailyTaskCell member = Cells<DailyTaskCell>(page.tab_views[0])[0];
        Assert.Equal("btn-buy", member.button_txt.text);
        GameScene.Tap(member.bonus_btn);
        ShopTabPage shop = MyPage.root.currentPopup.GetComponent<ShopTabPage>();
        Assert.Equal((int)ShopTabPage.TabID.GOODY, shop.tab_group.CrtID);
        Assert.False(MyPage.HasPopup("DailyTaskPage"));
        // the bags by id, after the newbie pack of a player who never charged
        GoodyBagCell[] bags = Cells<GoodyBagCell>(shop.tab_views[3]);
        Assert.Equal(new[] { 1, 2 }, bags.Select(b => b.id));
        Assert.True(shop.tab_views[3].GetComponentInChildren<NewbiePackCell>().transform.localPosition.x < bags[0].transform.localPosition.x);
        GameScene.Tap(MyPage.root.currentPopup.transform.Find("btn_exit"));
    }

    [Fact]
    public void TheTaskWindowShowsTheCheckInAndLevelTabsOnlyWhileTheyHaveTasksToClaim()
    {
        GameScene.ToLobby();
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"activity\":{\"14\":{\"1\":{\"ra\":1},\"2\":{\"ra\":1}},\"15\":{\"1\":{\"ra\":1}}}}}");
        Assert.True(GameScene.FramesUntil(() => !Singleton<PlayerData>.Instance.HasCheckinTask()));
        DailyTaskPage page = OpenFromLobby(ActivityCell.TopButtonType.TopTask).GetComponent<DailyTaskPage>();
        Assert.Equal((false, true), (page.tab_group.spr_tab_array[1].gameObject.activeSelf, page.tab_group.spr_tab_array[2].gameObject.activeSelf));
        GameScene.ToTitle();
    }

    [Fact]
    public void TheSeasonPageShowsTheLevelAndTheTasksOfTheSeasonAsTheyChange()
    {
        Localization.LoadCSV("KEY,English\nlv-display,Lv.{0}");
        GameScene.ToTitle();
        GameScene.Tap(GameScene.ToLobby().seasonBonus_btn);
        SeasonTaskPage season = MyPage.root.currentPage.GetComponent<SeasonTaskPage>();
        // 250 experience at 100 a level
        Assert.Equal(("Lv.2", "50/100", "2"), (season.lv_txt.text, season.exp_txt.text, season.draw_txt.text));
        Assert.Equal(new[] { "[49B449]season-task-1[-]", "[FFFFFF]season-task-2[-]" },
            Array.ConvertAll(season.task_txt.transform.parent.GetComponentsInChildren<UILabel>(), l => l.text)[3..]);

        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"activity\":{\"20\":{\"exp\":320,\"draw\":3,\"pass\":0,\"bonus\":\"000000000000000000000000000000\",\"bonus_ex\":\"000000000000000000000000000000\",\"tasks\":[{\"id\":1,\"value\":5,\"state\":-1}]}}}}");
        Assert.True(GameScene.FramesUntil(() => season.lv_txt.text == "Lv.3"));
        Assert.Equal(("20/100", "3", "[808080]season-task-1[-]"), (season.exp_txt.text, season.draw_txt.text, season.task_txt.transform.parent.GetComponentsInChildren<UILabel>()[3].text));
        GameScene.Tap(season.btn_close);
        Assert.Equal("LobbyPage", MyPage.root.currentPage.name);
    }

    [Fact]
    public void TheRewardWindowPaysTheInviteBonus()
    {
        GameScene.ToTitle();
        FreeBonusWin bonus = OpenFromLobby(ActivityCell.TopButtonType.TopReward).GetComponent<FreeBonusWin>();
        GameScene.Tap(bonus.tab_group.spr_tab_array[1]);
        ShareWin share = (ShareWin)bonus.tab_views[1];
        Assert.Equal(("(g)300      (stone)5", "https://share.example/1001"), (share.lbl_reward_available.text, share.lbl_link.text));
        GameScene.Tap(share.btn_gain_reward);
        Assert.True(GameScene.FramesUntil(() => !share.btn_gain_reward.isEnabled));
        Assert.Equal(("(g)0      (stone)0", "5600", "13"), (share.lbl_reward_available.text, ResourceBar._instance.gold_lbl.text, ResourceBar._instance.crystal_chip_lbl.text));
        Assert.Contains(GameScene.server.Requests, r => r.cmd == "PLAYER_SHARE_REWARD");
        GameScene.Tap(share.btn_copy);
        Assert.Equal("copy-success", bonus.lbl_save_qr_info.text);
        GameScene.Tap(MyPage.root.currentPopup.transform.Find("btn_exit"));
    }
}
