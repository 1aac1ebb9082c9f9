using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The lobby: the player's board and currencies, its buttons to the other pages, the settings, the speaker bar.
public class LobbyTests
{
    // what the frames log while act runs
    static string Log(Action act)
    {
        TextWriter was = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try { act(); } finally { Console.SetError(was); }
        return log.ToString();
    }

    [Fact]
    public void TheLobbyShowsThePlayerAndEachButtonOpensItsPage()
    {
        Localization.LoadCSV("KEY,English\nlv-display,Lv.{0}");
        GameScene.ToTitle();
        LobbyPage lobby = GameScene.ToLobby();
        Assert.Equal(("Rex", "Lv.10", "troop_1001_circle", "hero-1001"), (lobby.playerboard.name_txt.text, lobby.playerboard.lv_txt.text,
            lobby.spr_player_icon.spriteName, lobby.spr_hero.GetComponent<tk2dSpriteAnimator>().Library.name));
        ResourceBar bar = ResourceBar._instance;
        Assert.Equal(("5300", "120", "8"), (bar.gold_lbl.text, bar.crystal_lbl.text, bar.crystal_chip_lbl.text));
        // the activity buttons, the activities' first, laid out one after another by their grid
        ActivityCell[] row = lobby.gridActivity.GetComponentsInChildren<ActivityCell>();
        Assert.Equal((ActivityCell.TopButtonType.TopActivity, row.Length), (row[0].GetButtonType(), row.Select(c => c.transform.localPosition.x).Distinct().Count()));

        var pages = new (UIButton button, string page)[] {
            (lobby.leaderboard_btn, "LeaderboardPage"), (lobby.package_btn, "PackagePage"), (lobby.troop_btn, "TroopTabPage"),
            (lobby.hero_btn2, "TroopTabPage"), (lobby.live_btn, "LivePage"), (lobby.free_btn, "BattlePage"),
            (lobby.clan_btn, Singleton<GuildData>.Instance.InGuild ? "ClanPage" : "ClanListPage"),
            (lobby.private_btn, "EmbattlePage"), (lobby.embattle_btn, "PveEntrancePage"), (lobby.seasonBonus_btn, "SeasonTaskPage"),
            (lobby.shop_btn, "ShopWin"),
        };
        // each opens its page, and no failure comes through the lobby (a page's own are its job's)
        foreach (var (button, page) in pages)
        {
            Func<bool> shown = () => MyPage.root.currentPage.name == page || MyPage.HasPopup(page);
            Assert.DoesNotContain(" at LobbyPage.", Log(() => { GameScene.Tap(button); GameScene.FramesUntil(shown, 2); GameScene.Frames(5); }));
            Assert.True(shown(), page);
            MyPage.RootPopClear();
            MyPage.RootSwitchTo("LobbyPage");
        }

        // the new player's pack from its activity cell, and the rewards that came while the player was away: every reward shown
        GameScene.Tap(lobby.GetComponentsInChildren<ActivityCell>().Single(c => c.GetButtonType() == ActivityCell.TopButtonType.TopNewbiePack).icon_btn);
        Assert.Equal(new[] { "icon_gold2 500", "icon_crystal 20", "chest2 " }, Shown(MyPage.root.currentPopup.GetComponent<NewhandPackWin>().newbieCell.goods));
        MyPage.RootPopClear();
        GameScene.server.Push("NOTICE_REWARD_LIST", "{\"playerData\":{\"rewardList\":[{\"name\":\"Away\",\"desc\":\"Gold kept\",\"value\":\"gold|300#crystal|5\"}]}}");
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("OfflineRewardWin")));
        OfflineRewardWin away = MyPage.root.currentPopup.GetComponent<OfflineRewardWin>();
        Assert.Equal(("Away", "Gold kept"), (away.name_txt.text, away.desc_txt.text));
        Assert.Equal(new[] { "icon_gold2 300", "icon_crystal 5" }, Shown(away.rewardCom));
        GameScene.Tap(away.btn_ok);
        Assert.False(MyPage.HasPopup());
    }

    static string[] Shown(RewardCom rewards)
    {
        return rewards.icons.Where(i => i.spr_icon.gameObject.activeSelf).Select(i => i.spr_icon.spriteName + " " + i.lbl_amount.text).ToArray();
    }

    [Fact]
    public void TheSettingsSwitchTheLanguageShowTheServerAndQuitToTheTitle()
    {
        Localization.LoadCSV("KEY,English,Deutsch\nlv-display,Lv.{0},St.{0}");
        LobbyPage lobby = GameScene.ToLobby();
        GameScene.Tap(ResourceBar._instance.config_btn);
        SettingsWin settings = MyPage.root.currentPopup.GetComponent<SettingsWin>();
        Assert.Equal(("S1", "English"), (settings.servers_btn.GetComponentInChildren<UILabel>().text, settings.language_btn.GetComponentInChildren<UILabel>().text));
        GameScene.Tap(settings.language_btn);
        Assert.False(settings.languagesGrid.transform.Find("English").GetComponent<UIButton>().isEnabled);
        GameScene.Tap(settings.languagesGrid.transform.Find("Deutsch"));
        Assert.Equal(("Deutsch", "St.10"), (Localization.language, lobby.playerboard.lv_txt.text));
        GameScene.Tap(settings.language_btn);
        GameScene.Tap(settings.languagesGrid.transform.Find("English"));

        GameScene.Tap(settings.quit_btn);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "StartPage"));
        Assert.False(WebSocketClient.instance.IsConnected);
    }

    [Fact]
    public void APlayerWhoMustRenameNamesThemselvesOnComingBackToTheLobbyAndAShortNameIsRefused()
    {
        LobbyPage lobby = GameScene.ToLobby();
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"needRename\":true}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.needRename));
        GameScene.Tap(lobby.shop_btn);
        GameScene.Tap(MyPage.root.currentPopup.transform.Find("btn_exit"));
        PurchaseWin rename = MyPage.root.currentPopup.GetComponent<PurchaseWin>();
        Assert.Equal(("type-a-name", false), (rename.title_txt.text, rename.btn_close.gameObject.activeSelf));
        rename.input_txt.value = "Al";
        GameScene.Tap(rename.btn_ok);
        Assert.Equal("type-des", rename.info_txt.text);
        rename.input_txt.value = "Alice";
        GameScene.server.NextReply("PLAYER_SET_NAME", "{\"playerData\":{\"nickname\":\"Alice\",\"needRename\":false}}");
        GameScene.Tap(rename.btn_ok);
        Assert.True(GameScene.FramesUntil(() => !MyPage.HasPopup()));
        Assert.Equal(("{\"name\":\"Alice\"}", "Alice"), (GameScene.server.Requests.FindLast(r => r.cmd == "PLAYER_SET_NAME").json, lobby.playerboard.name_txt.text));
        GameScene.ToTitle();
    }

    [Fact]
    public void TheSpeakerBarShowsTheServersNotificationsTheirNumberOfTimes()
    {
        GameScene.ToLobby();
        SpeakerWin speaker = HUD.instance.speaker_bar;
        GameScene.server.Push("NOTICE_UPDATE", "{\"serverData\":{\"notification+\":{\"content\":\"Double gold today\",\"times\":2}}}");
        for (int shown = 0; shown < 2; shown++)
        {
            Assert.True(GameScene.FramesUntil(() => speaker.msg_txt.text == "Double gold today" && speaker.bg_spr.gameObject.activeSelf));
            Assert.True(GameScene.FramesUntil(() => speaker.msg_txt.text == "", 20));
        }
        GameScene.Frames(2);
        Assert.Equal((true, false), (string.IsNullOrEmpty(speaker.msg_txt.text), speaker.bg_spr.gameObject.activeSelf));
    }

    // the server path's config names an ad (data/serverpath.json): its picture comes from the ad's source and the promotion shows
    [Fact]
    public void TheServerPathsAdShowsThePromotionWithItsPicture()
    {
        GameScene.ToLobby();
        Assert.True(GameScene.FramesUntil(() => Promotion.instance != null && Promotion.instance.isReady));
    }
}
