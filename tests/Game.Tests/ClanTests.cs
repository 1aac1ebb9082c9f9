using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The clan page from the lobby's clan button, against the stand-in's clan (data/login/social.json) and its
// replies (data/replies/PLAYER_GUILD_*.json); the player Rex (1001) leads "Dawn" with Ada (1002, Elite) and Bo (1003, Captain).
public class ClanTests
{
    // logged in afresh (the state as the server keeps it), in the lobby
    internal static LobbyPage FreshLobby()
    {
        GameScene.ToTitle();
        return GameScene.ToLobby();
    }

    // the requests the server got since the mark whose command starts with the prefix, as "CMD {json}"
    internal static string[] Sent(int mark, string prefix)
    {
        return GameScene.server.Requests.Skip(mark).Where(r => r.cmd.StartsWith(prefix)).Select(r => r.cmd + " " + r.json).ToArray();
    }

    static TabPageBase ClanPage()
    {
        GameScene.Tap(FreshLobby().clan_btn);
        Assert.Equal("ClanPage", MyPage.root.currentPage.name);
        return MyPage.root.currentPage.GetComponent<TabPageBase>();
    }

    static T Tab<T>(TabPageBase page, int tab) where T : TabSubviewBase
    {
        GameScene.Tap(page.tab_group.spr_tab_array[tab]);
        return (T)page.tab_views[tab];
    }

    static string[] Chat(ClanChipTab chip)
    {
        return chip.chat_box.GetComponentsInChildren<ClanChatMessage>().Where(m => m.transform.localPosition.x < 10000f)
            .OrderByDescending(m => m.transform.localPosition.y).Select(m => m.chat_txt.text).ToArray();
    }

    static ClanMemberCell Member(ClanMemberListWin list, int id)
    {
        return list.GetComponentsInChildren<ClanMemberCell>().FirstOrDefault(c => c.MemberID == id && c.transform.localPosition.x < 10000f);
    }

    [Fact]
    public void TheClanPageShowsTheClanAndItsFeedAndItsSettingsReachTheServer()
    {
        Localization.LoadCSV("KEY,English"); // texts show their keys
        TabPageBase page = ClanPage();
        int mark = GameScene.server.Requests.Count;
        var chip = (ClanChipTab)page.tab_views[0];
        Assert.Contains("Dawn", chip.clan_name_txt.text);
        Assert.Equal(new[] { "hello clan", "hi Ada" }, Chat(chip));
        // a member wrote: the server says so, and the page asks for the messages after its last one
        GameScene.server.Push("NOTICE_UPDATE", "{\"guildData\":{\"messageUpdate\":true}}");
        Assert.True(GameScene.FramesUntil(() => Chat(chip).Length == 4));
        Assert.Equal(new[] { "gg", "invite-member-to-room" }, Chat(chip).Skip(2));

        var settings = Tab<ClanSettingWin>(page, 2);
        settings.notice_input.value = "Meet at 8";
        settings.limit_txt.value = "5000";
        settings.limit_txt.Submit();
        Assert.Equal("2000", settings.limit_txt.value);
        GameScene.Tap(settings.set_name_btn);
        var rename = MyPage.root.currentPopup.GetComponent<PurchaseWin>();
        rename.input_txt.value = "Dusk";
        GameScene.Tap(rename.btn_ok);
        Assert.True(GameScene.FramesUntil(() => settings.name_txt.text == "Dusk"));
        GameScene.Tap(settings.upgrade_btn);
        Assert.Equal(new[] { "purchase-cost" }, GameScene.AwaitAlerts());
        Assert.True(GameScene.FramesUntil(() => settings.exp_txt.text == "(sig)20/300" && !settings.upgrade_btn.isEnabled));
        // leaving the settings saves the notice and the join limit
        Tab<ClanChipTab>(page, 0);
        Assert.True(GameScene.FramesUntil(() => chip.notice_txt.text.Contains("Meet at 8")));
        // Bo's invitation to his room: the player joins it
        UICamera.Tap(chip.chat_box.GetComponentsInChildren<ClanChatMessage>().Single(m => m.room == "r7").bg_spr.gameObject);
        Assert.Equal(new[] { "join-btn r7" }, GameScene.AwaitAlerts());
        Assert.True(GameScene.FramesUntil(() => Sent(mark, "PLAYER_MATCHING_").Length == 1));
        Assert.Equal(new[] { "PLAYER_GUILD_MESSAGE {\"start\":2}", "PLAYER_GUILD_RENAME {\"name\":\"Dusk\"}", "PLAYER_GUILD_LEVELUP {}",
            "PLAYER_GUILD_JOIN_LIMIT {\"limit\":2000}", "PLAYER_GUILD_NOTICE {\"notice\":\"Meet at 8\"}", "PLAYER_MATCHING_JOIN {\"room\":\"r7\"}" },
            Sent(mark, "PLAYER_GUILD_").Concat(Sent(mark, "PLAYER_MATCHING_")));
    }

    [Fact]
    public void TheLeaderDemotesPromotesKicksHandsOverAndLeaves()
    {
        TabPageBase page = ClanPage();
        int mark = GameScene.server.Requests.Count;
        var list = Tab<ClanMemberListWin>(page, 1);
        Assert.True(GameScene.FramesUntil(() => Member(list, 1002) != null));
        ClanMemberCell ada = Member(list, 1002), bo = Member(list, 1003);
        // a member's tap shows his profile, closed by its button
        GameScene.server.NextReply("PLAYER_INFO", "{\"otherPlayer\":{\"id\":1003,\"nickname\":\"Bo\"}}");
        GameScene.Tap(bo);
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("StatusWin")));
        var profile = (StatusWin)MyPage.root.currentPopup.GetComponent<PlayerInfoWin>().tab_views[0];
        Assert.Equal("Bo", profile.name_txt.text);
        GameScene.Tap(profile.close_btn);
        Assert.False(MyPage.HasPopup());
        GameScene.Tap(bo.expand_btn);
        Assert.Equal("demote-btn", bo.degrade_txt.text);
        GameScene.Tap(bo.degrade_btn);
        Assert.True(GameScene.FramesUntil(() => Member(list, 1003).permission_txt.text == "guild-permission-2"));
        GameScene.Tap(Member(list, 1003).upgrade_btn);
        Assert.True(GameScene.FramesUntil(() => Member(list, 1003).permission_txt.text == "guild-permission-3"));
        // a Captain's next rank is the lead: handed over after a question
        GameScene.Tap(Member(list, 1003).upgrade_btn);
        Assert.Equal(new[] { "transfer-guild-leader-pre" }, GameScene.AwaitAlerts());

        GameScene.Tap(ada.expand_btn);
        Assert.Equal("kick-btn", ada.degrade_txt.text);
        GameScene.Tap(ada.degrade_btn);
        Assert.Equal(new[] { "kick-member-hint\nguild-signet-clear" }, GameScene.AwaitAlerts());
        Assert.Equal(new[] { "kick-clan-member" }, GameScene.AwaitAlerts());
        Assert.Null(Member(list, 1002));

        GameScene.Tap(list.leave_clan_btn);
        Assert.Equal(new[] { "leave-clan-hint\nguild-signet-clear" }, GameScene.AwaitAlerts());
        Assert.True(GameScene.FramesUntil(() => !Singleton<GuildData>.Instance.InGuild && MyPage.root.currentPage.name == "LobbyPage"));
        Assert.Equal(new[] { "PLAYER_INFO {\"id\":1003}", "PLAYER_GUILD_DEMOTE {\"id\":1003}", "PLAYER_GUILD_PROMOTE {\"id\":1003}", "PLAYER_GUILD_LEADER {\"id\":1003}",
            "PLAYER_GUILD_KICK {\"id\":1002}", "PLAYER_GUILD_LEAVE {}" }, Sent(mark, "PLAYER_").Where(s => !s.Contains("REFRESH") && !s.StartsWith("PLAYER_MAIL")));
    }

    [Fact]
    public void SignetsAndChipsAreDonated()
    {
        TabPageBase page = ClanPage();
        int mark = GameScene.server.Requests.Count;
        var chip = (ClanChipTab)page.tab_views[0];
        // no signets of his own: the player buys five with crystals for the clan
        GameScene.Tap(chip.donate_btn);
        var donate = MyPage.root.currentPopup.GetComponent<DonateWin>();
        for (int i = 0; i < 4; i++) GameScene.Tap(donate.add_btn);
        Assert.Equal("(c)50 = (sig)5", donate.num2_txt.text);
        GameScene.Tap(donate.confrim_btn);
        GameScene.Tap(MyPage.root.currentPopup.GetComponent<PurchaseWin>().btn_ok);
        Assert.True(GameScene.FramesUntil(() => chip.signet_num_txt.text == "(sig)125"));
        // with three of his own he gives two, for gold
        Army.Update("{\"items\":[{\"id\":\"it-3\",\"item\":3,\"num\":3}]}", () => Singleton<PlayerData>.Instance.guildSignet == 3);
        GameScene.Tap(chip.donate_btn);
        donate = MyPage.root.currentPopup.GetComponent<DonateWin>();
        GameScene.Tap(donate.dec_btn);
        Assert.Equal("(sig)2 = (g)20", donate.num2_txt.text);
        GameScene.Tap(donate.confrim_btn);

        GameScene.Tap(chip.request_btn);
        GameScene.Tap(chip.chip_view.GetComponentsInChildren<TroopIcon>().First(i => i.GetTroopID() == 1001));
        Assert.True(GameScene.FramesUntil(() => !chip.chip_view.gameObject.activeSelf));

        // Ada asks for chips of a hero the player has chips of; he gives one
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        string ask = "{\"id\":9,\"tp\":14,\"ca\":" + now + ",\"pi\":1002,\"pn\":\"Ada\",\"si\":1001,\"sc\":3,\"num\":";
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"heros\":[{\"id\":1001,\"level\":1,\"chip\":4}]}}");
        GameScene.server.Push("NOTICE_UPDATE", "{\"guildData\":{\"message+\":" + ask + "0}}}");
        Assert.True(GameScene.FramesUntil(() => chip.chat_box.GetComponentInChildren<ClanDonateMessage>() != null));
        var request = chip.chat_box.GetComponentInChildren<ClanDonateMessage>();
        Assert.True(request.donate_btn.isEnabled);
        GameScene.server.NextReply("PLAYER_GUILD_DONATE", "{\"guildData\":{\"message\":" + ask + "1,\"donate\":{\"1001\":{\"name\":\"Rex\",\"amt\":1}}}}}");
        GameScene.Tap(request.donate_btn);
        Assert.True(GameScene.FramesUntil(() => request.donate_txt.text == "1/3" && !request.donate_btn.isEnabled));
        Assert.Equal(new[] { "PLAYER_GUILD_SIGNET {\"buy\":true,\"num\":5}", "PLAYER_GUILD_SIGNET {\"buy\":false,\"num\":2}", "PLAYER_GUILD_DONATE_REQUEST {\"heroId\":1001}",
            "PLAYER_GUILD_DONATE {\"id\":1002}" }, Sent(mark, "PLAYER_GUILD_"));
    }

    [Fact]
    public void ClanRightsAndChecksAsTheViewsApplyThem()
    {
        LobbyPage lobby = FreshLobby();
        GameScene.server.Push("NOTICE_UPDATE", "{\"serverData\":{\"guildMaintenance\":1}}");
        GameScene.FramesUntil(() => Singleton<ServerData>.Instance.guildMaintenance == 1);
        GameScene.Tap(lobby.clan_btn);
        Assert.Equal(new[] { "guild-maintenance" }, GameScene.AwaitAlerts());
        GameScene.server.Push("NOTICE_UPDATE", "{\"serverData\":{\"guildMaintenance\":0}}");
        GameScene.FramesUntil(() => Singleton<ServerData>.Instance.guildMaintenance == 0);
        GameScene.Tap(lobby.clan_btn);
        var page = MyPage.root.currentPage.GetComponent<TabPageBase>();
        int mark = GameScene.server.Requests.Count;

        // the leader renames the clan: not to its own name, not to a short one, not without the signets
        var settings = Tab<ClanSettingWin>(page, 2);
        GameScene.Tap(settings.set_name_btn);
        var rename = MyPage.root.currentPopup.GetComponent<PurchaseWin>();
        Assert.Equal("Dawn", rename.input_txt.value);
        GameScene.Tap(rename.btn_ok);
        rename.input_txt.value = "Do";
        GameScene.Tap(rename.btn_ok);
        Assert.Equal("type-des", rename.info_txt.text);
        GameScene.server.Push("NOTICE_UPDATE", "{\"guildData\":{\"signet\":40}}");
        Assert.True(GameScene.FramesUntil(() => !settings.upgrade_btn.isEnabled));
        rename.input_txt.value = "Dusk";
        GameScene.Tap(rename.btn_ok);
        Assert.Equal(new[] { "guild-signet-not-enough" }, GameScene.AwaitAlerts());
        MyPage.RootPopDown("PurchaseWin");
        settings.limit_txt.value = "many";
        settings.limit_txt.Submit();
        Assert.Equal("100", settings.limit_txt.value);

        // the leader manages the lower ranks; as a Captain (who may kick) he manages the Elite Ada but can't raise her to his
        // rank, and not Bo, his equal; he may not change the settings
        var list = Tab<ClanMemberListWin>(page, 1);
        Assert.True(GameScene.FramesUntil(() => Member(list, 1002) != null));
        Assert.Equal(new[] { false, true, true }, new[] { 1001, 1002, 1003 }.Select(id => Member(list, id).expand_btn.gameObject.activeSelf));
        GameScene.server.Push("NOTICE_UPDATE", "{\"guildData\":{\"member\":{\"id\":1001,\"name\":\"Rex\",\"pe\":3,\"online\":true}}}");
        Assert.True(GameScene.FramesUntil(() => !Member(list, 1003).expand_btn.gameObject.activeSelf));
        GameScene.Tap(Member(list, 1002).expand_btn);
        Assert.True(Member(list, 1002).degrade_btn.gameObject.activeSelf && !Member(list, 1002).upgrade_btn.gameObject.activeSelf);
        settings = Tab<ClanSettingWin>(page, 2);
        Assert.False(settings.set_name_btn.isEnabled || settings.notice_input.enabled || settings.limit_txt.GetComponent<BoxCollider>().enabled);
        Assert.Empty(Sent(mark, "PLAYER_GUILD_").Where(s => !s.Contains("REFRESH")));
    }

    [Fact]
    public void TheFeedPlacesEachOnesLinesAndTheSkillsShowTheirLevels()
    {
        Localization.LoadCSV("KEY,English\nlv-display,Lv.{0}\nguild-skill-1-desc,+{0} chest\nguild-message-3,{0} joined");
        GameScene.Tap(FreshLobby().clan_btn);
        var page = MyPage.root.currentPage.GetComponent<TabPageBase>();
        var chip = (ClanChipTab)page.tab_views[0];
        var lines = chip.chat_box.GetComponentsInChildren<ClanChatMessage>().OrderBy(m => m.chat_txt.text).ToArray();
        // Ada's line on the left under her name, the player's own on the right
        Assert.Equal(("hello clan", "Ada", true), (lines[0].chat_txt.text, lines[0].lbl_title.text, lines[0].transform.localPosition.x < 0));
        Assert.Equal(("hi Ada", "", false), (lines[1].chat_txt.text, lines[1].lbl_title.text, lines[1].transform.localPosition.x < 0));
        // the time above the first line, and Cy's joining after the chat
        GameScene.server.Push("NOTICE_UPDATE", "{\"guildData\":{\"messageList\":[{\"id\":9,\"tp\":3,\"ca\":1700000100,\"pi\":1005,\"pn\":\"Cy\"}]}}");
        ClanMessageBase[] feed = null;
        Assert.True(GameScene.FramesUntil(() => (feed = chip.chat_box.GetComponentsInChildren<ClanMessageBase>().Where(m => m.transform.localPosition.x < 10000f)
            .OrderByDescending(m => m.transform.localPosition.y).ToArray()).Length == 4));
        Assert.StartsWith("2023-11-1", ((ClanLabelMessage)feed[0]).label_txt.text);
        Assert.Equal("Cy joined", ((ClanLabelMessage)feed[3]).label_txt.text);

        var skills = Tab<ClanSkillWin>(page, 3).GetComponentsInChildren<ClanSkillCell>().OrderBy(c => c.icon_spr.spriteName).ToArray();
        Assert.Equal(("Lv.2", "+0.1 chest", Color.white), (skills[0].lv_txt.text, skills[0].desc_txt.text, skills[0].icon_spr.color));
        Assert.Equal(("Lv.0", Color.gray), (skills[1].lv_txt.text, skills[1].icon_spr.color));
        GameScene.Tap(page.transform.Find("btn_exit"));
        Assert.Equal("LobbyPage", MyPage.root.currentPage.name);
    }

    // out of any clan (the server says so), the lobby's clan button opens the list of clans to join
    static ClanListPage ClanList()
    {
        LobbyPage lobby = FreshLobby();
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"guildId\":0}}");
        Assert.True(GameScene.FramesUntil(() => !Singleton<GuildData>.Instance.InGuild));
        GameScene.Tap(lobby.clan_btn);
        return MyPage.root.currentPage.GetComponent<ClanListPage>();
    }

    static string ClanName()
    {
        return ((ClanChipTab)MyPage.root.currentPage.GetComponent<TabPageBase>().tab_views[0]).clan_name_txt.text;
    }

    [Fact]
    public void APlayerOutOfAnyClanJoinsOneFromTheListOfClans()
    {
        ClanListPage list = ClanList();
        Assert.True(GameScene.FramesUntil(() => list.grid.GetComponentsInChildren<ClanInfoCell>().Length == 3));
        ClanInfoCell[] clans = list.grid.GetComponentsInChildren<ClanInfoCell>();
        // a full clan and one above the player's score offer no button; the latter shows its limit
        Assert.Equal(new[] { true, false, false }, clans.Select(c => c.apply_btn.gameObject.activeSelf));
        Assert.Equal(("Wolves", "12/30", "(score)5000"), (clans[0].name_txt.text, clans[0].member_num_txt.text, clans[2].limit_txt.text));
        GameScene.Tap(clans[0].apply_btn);
        Assert.Equal(new[] { "join-clan-success" }, GameScene.AwaitAlerts());
        Assert.Equal("ClanPage", MyPage.root.currentPage.name);
        Assert.Contains("Wolves", ClanName());
        Assert.Equal("{\"id\":8}", GameScene.server.Requests.FindLast(r => r.cmd == "PLAYER_GUILD_JOIN").json);
    }

    [Fact]
    public void APlayerOutOfAnyClanCreatesOneForCrystalsOnceHeHasEnough()
    {
        Localization.LoadCSV("KEY,English\npurchase-cost,{0}");
        ClanListPage list = ClanList();
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"crystal\":50}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.crystal == 50));
        GameScene.Tap(list.create_btn);
        PurchaseWin create = Army.Purchase;
        Assert.Equal(("create-clan", "(c)100"), (create.title_txt.text, create.info_txt.text));
        create.input_txt.value = "Dusk";
        // 50 crystals and 8 stones are too few: the shop's charge tab instead
        GameScene.Tap(create.btn_ok);
        Assert.Equal(new[] { "not-enough-crystal" }, GameScene.AwaitAlerts());
        Assert.Equal((int)ShopTabPage.TabID.CHARGE, MyPage.root.currentPopup.GetComponent<ShopTabPage>().tab_group.CrtID);
        GameScene.Tap(MyPage.root.currentPopup.transform.Find("btn_exit"));

        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"crystal\":120}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.crystal == 120));
        GameScene.Tap(list.create_btn);
        Army.Purchase.input_txt.value = " Dusk ";
        GameScene.server.NextReply("PLAYER_GUILD_CREATE", "{\"playerData\":{\"guildId\":12},\"guildData\":{\"id\":12,\"name\":\"Dusk\"}}");
        GameScene.Tap(Army.Purchase.btn_ok);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "ClanPage"));
        Assert.Contains("Dusk", ClanName());
        Assert.Equal("{\"name\":\"Dusk\"}", GameScene.server.Requests.FindLast(r => r.cmd == "PLAYER_GUILD_CREATE").json);
    }
}
