using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Friends from the resource bar's friend button, invites as the server's notices, the profile from the lobby's flag.
// The stand-in's player (data/login/social.json) has the friend Ada (1002), a request from Cy (1005), Troll (1009) blacklisted.
public class FriendTests
{
    static FriendList OpenFriends()
    {
        GameScene.Tap(ResourceBar._instance.friend_btn);
        return ResourceBar._instance.friend_list_panel;
    }

    static T Item<T>(FriendList list, System.Func<T, bool> which) where T : Component
    {
        return list.grid.GetComponentsInChildren<T>().FirstOrDefault(which);
    }

    // the server's notice from a player, as the notice bar shows it
    static NoticeWin Notice(int type, int id, string name)
    {
        GameScene.server.Push("NOTICE_MESSAGE", "{\"data\":{\"type\":\"" + type + "\",\"id\":\"" + id + "\",\"name\":\"" + name + "\",\"room\":\"r1\"}}");
        NoticeWin notice = null;
        GameScene.FramesUntil(() => (notice = Object.FindObjectsOfType(typeof(NoticeWin)).Cast<NoticeWin>()
            .FirstOrDefault(n => n.gameObject.activeInHierarchy && n.info_txt.text == name)) != null, 1);
        return notice;
    }

    [Fact]
    public void FriendsAreAcceptedRemarkedInvitedAddedAndBlacklisted()
    {
        Localization.LoadCSV("KEY,English\nlv-display,Lv.{0}");
        ClanTests.FreshLobby();
        int mark = GameScene.server.Requests.Count;
        FriendList list = OpenFriends();
        Assert.Equal("friend(1/5)", list.friendCount.text);
        FriendListItem ada = Item<FriendListItem>(list, i => i.id == 1002);
        Assert.Equal(("Ada", "friend-online", true), (ada.label_txt.text, ada.state_txt.text, ada.btn_team.gameObject.activeSelf));

        GameScene.server.NextReply("PLAYER_FRIEND_ACCEPT", "{\"playerData\":{\"friend\":{\"id\":1005,\"name\":\"Cy\",\"lv\":1},\"friendRequest\":{}}}");
        GameScene.Tap(Item<FriendListItem>(list, i => i.id == 1005 && i.is_request).btn_agree);
        Assert.True(GameScene.FramesUntil(() => list.friendCount.text == "friend(2/5)" && Item<FriendListItem>(list, i => i.is_request) == null));

        ada = Item<FriendListItem>(list, i => i.id == 1002);
        GameScene.Tap(ada.btn_cell);
        Assert.Equal(("Ada", "Lv.3  (score)420"), (list.handlerBoard.name_txt.text, list.handlerBoard.info_txt.text));
        GameScene.Tap(list.handlerBoard.btn_remark);
        var remark = MyPage.root.currentPopup.GetComponent<PurchaseWin>();
        remark.input_txt.value = "Sis";
        GameScene.server.NextReply("PLAYER_FRIEND_REMARK", "{\"playerData\":{\"friend\":{\"id\":1002,\"name\":\"Ada\",\"remark\":\"Sis\",\"lv\":3,\"score\":420,\"online\":true}}}");
        GameScene.Tap(remark.btn_ok);
        Assert.True(GameScene.FramesUntil(() => list.handlerBoard.name_txt.text == "Sis(Ada)" && ada.label_txt.text == "Sis"));
        GameScene.Tap(ada.btn_team);
        Assert.False(ada.btn_team.isEnabled);
        // she goes offline: no team button for her any more
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"friend\":{\"id\":1002,\"name\":\"Ada\",\"lv\":3,\"score\":420,\"online\":false}}}");
        Assert.True(GameScene.FramesUntil(() => ada.state_txt.text == "friend-offline"));
        Assert.False(ada.btn_team.gameObject.activeSelf || ada.btn_watch.gameObject.activeSelf || ada.btn_invite.gameObject.activeSelf);

        GameScene.Tap(list.add_btn);
        MyPage.root.currentPopup.GetComponent<InputWin>().content_txt.value = "1010";
        GameScene.Tap(MyPage.root.currentPopup.GetComponent<InputWin>().btn_ok);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPopup == null));

        GameScene.Tap(list.black_btn);
        GameScene.server.NextReply("PLAYER_BLACKLIST_DELETE", "{\"playerData\":{\"blacklist-\":1009}}");
        GameScene.Tap(Item<BlackListItem>(list, i => i.nameLab.text == "Troll").delBtn);
        Assert.True(GameScene.FramesUntil(() => Item<BlackListItem>(list, i => true) == null));
        GameScene.Tap(list.add_btn);
        MyPage.root.currentPopup.GetComponent<InputWin>().content_txt.value = "1011";
        GameScene.server.NextReply("PLAYER_FRIEND_REQUEST", "{\"playerData\":{\"blacklist+\":{\"userid\":1011,\"name\":\"Mo\"}}}");
        GameScene.Tap(MyPage.root.currentPopup.GetComponent<InputWin>().btn_ok);
        Assert.True(GameScene.FramesUntil(() => Item<BlackListItem>(list, i => i.idLab.text == "1011") != null));
        GameScene.Tap(list.close_btn);
        Assert.Equal(new[] { "PLAYER_FRIEND_ACCEPT {\"id\":1005}", "PLAYER_FRIEND_REMARK {\"id\":1002,\"remark\":\"Sis\"}",
            "PLAYER_TEAM_REQUEST {\"id\":1002}", "PLAYER_FRIEND_REQUEST {\"target\":\"1010\",\"type\":\"id\"}",
            "PLAYER_BLACKLIST_DELETE {\"id\":1009}", "PLAYER_FRIEND_REQUEST {\"target\":\"1011\",\"type\":\"black\"}" },
            ClanTests.Sent(mark, "PLAYER_").Where(s => !s.StartsWith("PLAYER_MAIL")));
    }

    [Fact]
    public void InvitesAreAcceptedOrDeclinedFromTheNoticeBar()
    {
        Localization.LoadCSV("KEY,English\npurchase-cost,{0}");
        LobbyPage lobby = ClanTests.FreshLobby();
        int mark = GameScene.server.Requests.Count;
        NoticeWin dee = Notice(0, 1004, "Dee");
        UICamera.Tap(dee.btn_close);
        // the server's closing notice comes in Dee's window, back in the pool: its close declines nobody (the list below)
        GameScene.Frames(10);
        GameScene.server.Push("NOTICE_SERVER_CLOSE", "{\"data\":{\"second\":60}}");
        Assert.True(GameScene.FramesUntil(() => dee.gameObject.activeInHierarchy && dee.info_txt.text == "system"));
        UICamera.Tap(dee.btn_close);
        UICamera.Tap(Notice(0, 1006, "Eve").btn_ok);
        UICamera.Tap(Notice(5, 1007, "Fay").btn_close);
        UICamera.Tap(Notice(7, 1008, "Gus").btn_ok);
        UICamera.Tap(Notice(2, 1010, "Hal").btn_ok);
        UICamera.Tap(Notice(5, 1012, "Ivy").btn_ok);
        // nothing from a blacklisted player
        Assert.Null(Notice(0, 1009, "Troll"));
        // no room for another friend: the player is told the price of one
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"friendsLimit\":1}}");
        UICamera.Tap(Notice(0, 1013, "Jo").btn_ok);
        Assert.True(GameScene.FramesUntil(() => Object.FindObjectOfType(typeof(Alert)) != null));
        var alert = (Alert)Object.FindObjectOfType(typeof(Alert));
        Assert.Equal("friend-needmore", alert.info_str);
        // he buys one for gold, and the friend is accepted
        GameScene.Tap(alert.btn_ok);
        Assert.Equal("(g)500", Army.Purchase.info_txt.text);
        GameScene.server.NextReply("PLAYER_PURCHASE", "{\"playerData\":{\"gold\":4800,\"friendsLimit\":5}}");
        GameScene.Tap(Army.Purchase.btn_ok);
        Assert.True(GameScene.FramesUntil(() => ClanTests.Sent(mark, "PLAYER_").Length == 8));
        Assert.Equal(new[] { "PLAYER_FRIEND_DECLINE {\"id\":1004}", "PLAYER_FRIEND_ACCEPT {\"id\":1006}", "PLAYER_TEAM_DECLINE {\"id\":1007}",
            "PLAYER_GUILD_MATCH_ACCEPT {}", "PLAYER_MATCHING_JOIN {\"room\":\"r1\"}", "PLAYER_TEAM_ACCEPT {\"id\":1012}",
            "PLAYER_PURCHASE {\"id\":2,\"currency\":\"(g)\"}", "PLAYER_FRIEND_ACCEPT {\"id\":1013}" }, ClanTests.Sent(mark, "PLAYER_"));
        // on another page too, a notice slides in below the top and goes after 10 s
        GameScene.Tap(lobby.clan_btn);
        NoticeWin late = Notice(0, 1014, "Kai");
        GameScene.Frames(10);
        Assert.Equal((UIRoot.list[0].manualHeight - late.bg.height) / 2 + 2f, late.transform.localPosition.y);
        GameScene.Frames(300);
        Assert.False(late.gameObject.activeInHierarchy);
    }

    [Fact]
    public void TheProfileChangesTitleAndNameAndLeadsToTheBinding()
    {
        LobbyPage lobby = ClanTests.FreshLobby();
        int mark = GameScene.server.Requests.Count;
        string channel = BuildSettings.instance.Channel;
        BuildSettings.instance.Channel = "googleplay"; // a build of the game's own accounts, which a guest binds
        UICamera.Tap(lobby.flag);
        var info = MyPage.root.currentPopup.GetComponent<PlayerInfoWin>();
        var status = (StatusWin)info.tab_views[0];
        Assert.Equal(("Rex", "bind-account-warning", true), (status.name_txt.text, status.warning_txt.text, info.tab_group.spr_tab_array[3].gameObject.activeSelf));
        Assert.Contains("guest", status.id_txt.text);

        GameScene.Tap(status.title_btn);
        TitleCell[] titles = status.GetComponentsInChildren<TitleCell>();
        Assert.Equal(new[] { "none", "[F0FB31]title2_1[-]" }, titles.Select(t => t.title_txt.text));
        GameScene.server.NextReply("PLAYER_CHANGE_TITLE", "{\"playerData\":{\"title\":2}}");
        UICamera.Tap(titles[1].bg_spr.gameObject);
        Assert.True(GameScene.FramesUntil(() => status.name_txt.text == "[[F0FB31]title2_1[-]]Rex" && titles[1].bg_spr.spriteName == "title_bg"));

        // no rename card: the shop has them
        GameScene.Tap(status.rename_btn);
        Assert.Equal(new[] { "no-rename-card-quest" }, GameScene.AwaitAlerts());
        Assert.Equal("ShopWin", MyPage.root.currentPopup.name);
        GameScene.Tap(MyPage.root.currentPopup.transform.Find("btn_exit"));
        Assert.False(MyPage.HasPopup());
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"items\":[{\"id\":\"item-7\",\"item\":7,\"num\":1}]}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.GetItemNum(ItemID.Rename) == 1));
        UICamera.Tap(lobby.flag);
        info = MyPage.root.currentPopup.GetComponent<PlayerInfoWin>();
        status = (StatusWin)info.tab_views[0];
        GameScene.Tap(status.rename_btn);
        var rename = MyPage.root.currentPopup.GetComponent<PurchaseWin>();
        rename.input_txt.value = "Rexy";
        GameScene.server.NextReply("PLAYER_SET_NAME", "{\"playerData\":{\"nickname\":\"Rexy\",\"items\":[{\"id\":\"item-7\",\"item\":7,\"num\":0}]}}");
        GameScene.Tap(rename.btn_ok);
        Assert.True(GameScene.FramesUntil(() => status.name_txt.text.EndsWith("]Rexy")));

        GameScene.Tap(status.account_btn);
        Assert.True(info.tab_views[3].gameObject.activeSelf && !status.gameObject.activeSelf);
        GameScene.Tap(info.transform.Find("btn_exit"));
        Assert.False(MyPage.HasPopup());
        Assert.Equal(new[] { "PLAYER_CHANGE_TITLE {\"title\":2}", "PLAYER_SET_NAME {\"name\":\"Rexy\"}" },
            ClanTests.Sent(mark, "PLAYER_").Where(s => !s.StartsWith("PLAYER_MAIL")));
        BuildSettings.instance.Channel = channel;
        GameScene.ToTitle();
    }

    [Fact]
    public void TheListsChecksChatAndAnotherPlayersProfile()
    {
        ClanTests.FreshLobby();
        int mark = GameScene.server.Requests.Count;
        FriendList list = OpenFriends();
        // a player is added by number
        GameScene.Tap(list.add_btn);
        MyPage.root.currentPopup.GetComponent<InputWin>().content_txt.value = "Ada";
        GameScene.Tap(MyPage.root.currentPopup.GetComponent<InputWin>().btn_ok);
        Assert.Equal(new[] { "player-id-invalid" }, GameScene.AwaitAlerts());
        MyPage.RootPopDown();

        // the chat kept with Ada: the player's lines and hers, one under the other
        Singleton<PlayerData>.Instance.privateChat[1002] = new List<ChatInfo> {
            new ChatInfo { p = 1002, m = "hi" }, new ChatInfo { p = 1001, m = "hello" }, new ChatInfo { p = 1002, m = "play?" } };
        GameScene.Tap(Item<FriendListItem>(list, i => i.id == 1002).btn_cell);
        var lines = list.chatBox.GetComponentsInChildren<FriendChatMessage>().OrderByDescending(m => m.transform.localPosition.y).ToArray();
        Assert.Equal(new[] { "hi", "hello", "play?" }, lines.Select(m => m.chat_txt.text));
        Assert.Equal(new[] { true, false, true }, lines.Select(m => m.is_other));

        // Ada's profile: hers, without the player's own buttons and binding tab
        GameScene.server.NextReply("PLAYER_INFO", "{\"otherPlayer\":{\"id\":1002,\"nickname\":\"Ada\",\"score\":420}}");
        GameScene.Tap(list.handlerBoard.btn_info);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPopup != null));
        var info = MyPage.root.currentPopup.GetComponent<PlayerInfoWin>();
        var status = (StatusWin)info.tab_views[0];
        Assert.Equal("Ada", status.name_txt.text);
        Assert.False(status.rename_btn.gameObject.activeSelf || status.title_btn.gameObject.activeSelf || info.tab_group.spr_tab_array[3].gameObject.activeSelf);
        GameScene.Tap(status.close_btn);
        Assert.False(MyPage.HasPopup());
        Assert.Equal(new[] { "PLAYER_INFO {\"id\":1002}" }, ClanTests.Sent(mark, "PLAYER_").Where(s => !s.StartsWith("PLAYER_MAIL")));
    }
}
