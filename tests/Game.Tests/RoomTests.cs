using System;
using UnityEngine;
using Xunit;

// A matched 1v1 against Foe, who holds the room: reached from the arena, ended by the server.
public static class OnlineGame
{
    public const string Players = "[{\"id\": 1001, \"name\": \"Rex\", \"hero\": {\"id\": 1001}, \"troops\": [1, 2, 3], \"skill\": 1, \"skillState\": {\"silenceSecs\": 3}}, "
        + "{\"id\": 2002, \"name\": \"Foe\", \"hero\": {\"id\": 1001}, \"troops\": [1, 2, 3]}, {}, {}]";

    public static IngamePage Join()
    {
        GameScene.Tap(GameScene.ToLobby().free_btn);
        GameScene.Tap(MyPage.root.currentPage.GetComponent<BattlePage>().moduleBattle.btn1v1);
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("ReadyWin")));
        GameScene.server.Push("NOTICE_ROOM_JOIN", "{\"roomData\": {\"name\": \"m1\", \"created\": 100, \"state\": 2, \"type\": 5, \"terrain\": 1, "
            + "\"master\": 2002, \"arena\": 2, \"players\": " + Players + "}, \"data\": {}}");
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "IngamePage"));
        return IngamePage.Instance;
    }

    // Foe's hero falls (or the player's), the server sends the result, the player taps it
    public static ResultPage Finish(IngamePage page, bool win = true)
    {
        GameScene.server.Push("NOTICE_UPDATE", "{\"roomData\": {\"gamers\": {\"" + (win ? 2002 : 1001) + "\": {\"hp\": 0}}}}");
        GameScene.server.Push("NOTICE_ROOM_RESULT", "{\"roomData\": {\"gameResult\": {\"isWin\": " + (win ? "true" : "false") + ", \"gold\": 30, \"score\": 25, \"exp\": 10}}}");
        UIButton shown = win ? page.gameWinResult : page.gameLoseResult;
        Assert.True(GameScene.FramesUntil(() => shown.gameObject.activeInHierarchy));
        GameScene.Tap(shown);
        return MyPage.root.currentPage.GetComponent<ResultPage>();
    }
}

// The private room, a matched game and its result.
public class RoomTests
{
    const string Self = "{\"id\": 1001, \"name\": \"Rex\", \"hero\": {\"id\": 1001}, \"troops\": [1], \"crystal\": 120",
        Ai = "{\"id\": 9, \"name\": \"ai-1\", \"ai\": true, \"troops\": [1]}";

    static string Matching(int master, string more, params string[] players)
    {
        return "{\"matchingData\": {\"name\": \"r9\", \"type\": 6, \"mode\": 0, \"max\": 4, \"arena\": 1, \"master\": " + master + more
            + ", \"players\": [" + string.Join(", ", players) + "]}}";
    }

    [Fact]
    public void APrivateRoomIsCreatedFilledSetUpAndStarted()
    {
        LobbyPage lobby = GameScene.ToLobby();
        int mark = GameScene.server.Requests.Count;
        GameScene.Tap(lobby.free_btn);
        GameScene.Tap(MyPage.root.currentPage.GetComponent<BattlePage>().btnPrivate);
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("BattlePrivate")));
        GameScene.server.NextReply("PLAYER_MATCHING_CREATE", Matching(1001, "", Self + "}", "{}", "{}", "{}"));
        GameScene.Tap(MyPage.root.currentPopup.transform.Find("mode0").GetComponent<UIButton>());
        Assert.Equal("{\"mode\":0}", ArenaTests.Sent("PLAYER_MATCHING_CREATE", mark));
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "RoomPage"));
        RoomPage room = MyPage.root.currentPage.GetComponent<RoomPage>();
        Assert.False(room.start_btn.isEnabled); // nobody else is in

        GameScene.server.NextReply("PLAYER_MATCHING_AI_ADD", Matching(1001, "", Self + "}", Ai, "{}", "{}"));
        GameScene.Tap(room.ai_btn);
        Assert.True(GameScene.FramesUntil(() => room.playerIcon2.label.text == "ai-1"));
        Assert.True(room.start_btn.isEnabled); // a computer player is always ready
        GameScene.server.Push("NOTICE_MATCHING_INFO", Matching(1001, "", Self + "}", "{\"id\": 2002, \"name\": \"Ada\"}", "{}", "{}"));
        Assert.True(GameScene.FramesUntil(() => room.playerIcon2.label.text == "Ada"));
        Assert.True(room.start_btn.isEnabled); // a guest has no ready button in a room without a bet
        GameScene.Tap(room.playerIcon2);
        GameScene.Tap(room.kick_btn);
        Assert.Equal("{\"index\":1}", ArenaTests.Sent("PLAYER_MATCHING_KICK", mark));
        GameScene.Tap(room.playerIcon3);
        Assert.Equal("{\"side\":0}", ArenaTests.Sent("PLAYER_MATCHING_SIDE", mark));
        GameScene.Tap(room.public_btn);
        Assert.Equal(new[] { "room-public-confirm" }, GameScene.AwaitAlerts());
        Assert.Equal("{\"pub\":true}", ArenaTests.Sent("PLAYER_MATCHING_PUBLIC", mark));
        GameScene.Tap(room.toggle_max_income);
        Assert.Equal("{\"maxIncome\":true}", ArenaTests.Sent("PLAYER_MATCHING_MAX_INCOME", mark));
        room.arena_list.value = room.arena_list.items[1];
        Assert.Equal("{\"arena\":2}", ArenaTests.Sent("PLAYER_MATCHING_ARENA", mark));

        GameScene.server.NextReply("PLAYER_MATCHING_STATE", Matching(1001, ", \"state\": 1", Self + "}", Ai, "{}", "{}"));
        GameScene.Tap(room.start_btn);
        Assert.Equal("{\"state\":1}", ArenaTests.Sent("PLAYER_MATCHING_STATE", mark));
        GameScene.server.NextReply("PLAYER_MATCHING_STATE", Matching(1001, ", \"state\": 2", Self + "}", Ai, "{}", "{}"));
        Assert.True(GameScene.FramesUntil(() => ArenaTests.Sent("PLAYER_MATCHING_STATE", mark) == "{\"state\":2}")); // after the countdown
        GameScene.server.Push("NOTICE_ROOM_JOIN", "{\"roomData\": {\"name\": \"r9\", \"state\": 2, \"type\": 6, \"terrain\": 2, \"master\": 1001, \"arena\": 2, "
            + "\"players\": [" + Self + "}, " + Ai + ", {}, {}]}, \"data\": {}}");
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "IngamePage"));
        Assert.Equal("normal-mode", IngamePage.Instance.arena_txt.text);
        Assert.Equal(12, DFE.instance.incomeLimit); // arena 2's income cap
    }

    [Fact]
    public void AGuestReadiesOnATicketAndAHostStartsOnlyWhenEveryPlayerCanPayTheBet()
    {
        GameScene.ToLobby();
        int mark = GameScene.server.Requests.Count;
        const string ada = "{\"id\": 2002, \"name\": \"Ada\", \"hero\": {\"id\": 1001}, \"crystal\": 5";
        GameScene.server.Push("NOTICE_MATCHING_JOIN", Matching(2002, ", \"bet\": 1", ada + "}", Self + "}", "{}", "{}"));
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "RoomPage"));
        RoomPage room = MyPage.root.currentPage.GetComponent<RoomPage>();
        Assert.Equal("ready-btn", room.start_txt.text);
        GameScene.Tap(room.start_btn);
        Assert.Equal(new[] { Localization.Format("ticket-confirm", "(c)10") }, GameScene.AwaitAlerts());
        Assert.Equal("{\"ready\":true}", ArenaTests.Sent("PLAYER_MATCHING_READY", mark));

        GameScene.server.Push("NOTICE_MATCHING_INFO", Matching(1001, ", \"bet\": 1", Self + ", \"ready\": true}", ada + ", \"ready\": true}", "{}", "{}"));
        Assert.True(GameScene.FramesUntil(() => room.start_txt.text == "btn-start"));
        GameScene.Tap(room.start_btn);
        Assert.Equal(new[] { Localization.Format("bet-not-enough", "Ada") }, GameScene.AwaitAlerts());
        Assert.DoesNotContain(GameScene.server.Requests.GetRange(mark, GameScene.server.Requests.Count - mark), r => r.cmd == "PLAYER_MATCHING_STATE");

        GameScene.Tap(room.leave_btn);
        ArenaTests.Sent("PLAYER_MATCHING_LEAVE", mark);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "LobbyPage"));
    }

    [Fact]
    public void AMatchedGameSendsThePlayersChoicesAndPlaysTheServersTroopsToItsResult()
    {
        IngamePage page = OnlineGame.Join();
        int mark = GameScene.server.Requests.Count;
        Assert.Equal(3f, DFE.instance.GetPlayerSyncData(1001).silenceTime); // a whole-number silence from the server
        Assert.Equal("Foe", page.playerHeads[1].name_txt.text);
        Assert.False(page.liveBoard.gameObject.activeSelf); // a player's own game: no one is watched
        GameScene.Tap(page.playerHeads[1]);
        Assert.Equal("Foe", page.heroConfigPanel.name_txt.text);
        GameScene.Tap(page.btnz[1]);
        Assert.Contains("\"select\":2,", ArenaTests.Sent("PLAYER_ROOM_UPDATE", mark));
        GameScene.Tap(page.emoji_btn);
        UICamera.Tap(page.emojis[1]);
        Assert.Equal("{\"msg\":\"[emoji:1]\",\"channel\":0}", ArenaTests.Sent("PLAYER_ROOM_CHAT", mark));

        uint troop = (5u << 16) | (2u << 3) | 2u; // net id 5, troop 2, of the player at position 2 (Foe)
        GameScene.server.Push("NOTICE_UPDATE", "{\"roomData\": {\"troops\": [[" + troop + "], [], [], []], \"gamers\": {\"1001\": {\"hp\": 10000, \"m\": 77}}, "
            + "\"chats\": [{\"id\": 2002, \"msg\": \"Foe: hi\", \"channel\": 0}, {\"id\": 2002, \"msg\": \"Foe: psst\", \"channel\": 1}, {\"id\": 1001, \"msg\": \"Rex: gl\", \"channel\": 0}]}}");
        Assert.True(GameScene.FramesUntil(() => DFE.instance.teamB.Exists(t => t.netId == 5 && t.troopId == 2)));
        Assert.Equal("77", page.selfMoney.text);
        MsgText[] chats = page.msgPos[0].GetComponentsInChildren<MsgText>();
        Assert.Equal(new[] { "Foe: hi", "Rex: gl" }, Array.ConvertAll(chats, m => m.msg_txt.text)); // another side's team chat is not shown
        Assert.Equal(Color.white, chats[0].msg_txt.color);
        Assert.NotEqual(Color.white, chats[1].msg_txt.color);
        GameScene.server.Push("NOTICE_UPDATE", "{\"roomData\": {\"troops\": [[], [" + troop + "], [], []]}}");
        Assert.True(GameScene.FramesUntil(() => !DFE.instance.teamB.Exists(t => t.netId == 5)));
        // the master's revive and kill count reach Rex's game
        uint seven = (7u << 16) | (1u << 3) | 2u, eight = (8u << 16) | (6u << 3) | 2u; // troop 6 counts its kills
        GameScene.server.Push("NOTICE_UPDATE", "{\"roomData\": {\"troops\": [[" + seven + ", " + eight + "], [], [], []]}}");
        Assert.True(GameScene.FramesUntil(() => DFE.instance.teamB.Exists(t => t.netId == 8)));
        Troop revived = DFE.instance.teamB.Find(t => t.netId == 7), counter = DFE.instance.teamB.Find(t => t.netId == 8);
        GameScene.server.Push("NOTICE_UPDATE", "{\"roomData\": {\"troops\": [[], [], [" + seven + "], [" + (eight | (3u << 12)) + "]]}}");
        Assert.True(GameScene.FramesUntil(() => revived.otherState is ReviveState));
        Assert.Equal("dead", revived.anim.CurrentClip.name); // it falls first, then rises
        Assert.True(GameScene.FramesUntil(() => revived.otherState == null));
        Assert.Equal(revived.maxHp, revived.hp);
        Assert.Equal(3f, counter.GetSkillInfo("custom_expect", 0));
        Assert.DoesNotContain(GameScene.server.Requests.GetRange(mark, GameScene.server.Requests.Count - mark), r => r.json.Contains("\"troops\"") || r.json.Contains("\"hp\""));

        // Foe hands the room over: Rex's game now decides the deaths and reports them and the heroes' health
        GameScene.server.Push("NOTICE_UPDATE", "{\"roomData\": {\"master\": 1001, \"troops\": [[" + (troop + (1u << 16)) + "], [], [], []]}}");
        Assert.True(GameScene.FramesUntil(() => DFE.instance.teamB.Exists(t => t.netId == 6)));
        Func<string, bool> reported = json => GameScene.FramesUntil(() => GameScene.server.Requests.FindLastIndex(r => r.json == json) >= mark);
        Assert.True(reported("{\"hp\":[10000,10000,0,0]}"));
        Troop six = DFE.instance.teamB.Find(t => t.netId == 6);
        six.hurt(six.maxHp, false, DodgeState.Hit, 0, Troop.DamageType.Normal);
        Assert.True(reported("{\"troops\":[6]}"));
        Troop foe = DFE.instance.GetPlayerSyncData(2002).boss;
        foe.hurt(foe.maxHp, false, DodgeState.Hit, 0, Troop.DamageType.Normal);
        Assert.True(reported("{\"hp\":[10000,0,0,0]}"));

        Assert.Equal("ResultPage", OnlineGame.Finish(page).name);
    }

    [Fact]
    public void TheResultShowsRewardsAndPlayersLikesBefriendsReportsAndGoesBackToTheLobby()
    {
        ResultPage result = OnlineGame.Finish(OnlineGame.Join());
        int mark = GameScene.server.Requests.Count;
        Assert.True(result.node_win.gameObject.activeSelf);
        IconBase[] rewards = Array.FindAll(result.grid.GetComponentsInChildren<IconBase>(), i => !(i is TroopIcon)); // score, gold, exp in a row
        Assert.Equal(new[] { 0f, 200f, 400f }, Array.ConvertAll(rewards, i => i.transform.localPosition.x));
        Assert.Equal("Foe", result.player2.name_txt.text);
        Assert.False(result.player1.btn_like.isEnabled);
        Assert.False(result.btn_extra_bonus.gameObject.activeSelf); // no ad to show

        GameScene.Tap(result.player2.btn_like);
        Assert.Equal("2002", ArenaTests.Sent("PLAYER_ROOM_LIKE", mark));
        GameScene.server.Push("NOTICE_UPDATE", "{\"roomData\": {\"like\": {\"2002\": [1001]}}}");
        Assert.True(GameScene.FramesUntil(() => result.player2.like_txt.text == "+1"));
        GameScene.Tap(result.player2.btn_friend);
        Assert.Equal("{\"target\":\"2002\",\"type\":\"id\"}", ArenaTests.Sent("PLAYER_FRIEND_REQUEST", mark));

        GameScene.Tap(result.btn_report);
        ReportView report = MyPage.root.currentPopup.GetComponent<ReportView>();
        UIButton cell = Array.Find(report.GetComponentsInChildren<UIButton>(), b => b != report.close_btn);
        Assert.Equal("Foe", cell.GetComponentInChildren<UILabel>().text);
        GameScene.Tap(cell);
        Assert.Equal("{\"id\":2002}", ArenaTests.Sent("PLAYER_REPORT", mark));
        GameScene.Tap(report.close_btn);

        GameScene.Tap(result.btn_continue);
        ArenaTests.Sent("PLAYER_ROOM_LEAVE", mark);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "LobbyPage"));
    }

    [Fact]
    public void ALostGamesResultOffersStrengthenShortcutsThatLeaveTheRoomForTheTroopPage()
    {
        ResultPage result = OnlineGame.Finish(OnlineGame.Join(), false);
        int mark = GameScene.server.Requests.Count;
        Assert.True(result.node_lose.gameObject.activeSelf);
        GameScene.Tap(result.btn_strengthen);
        StrengthenWin strengthen = result.pan_strengthen.GetComponent<StrengthenWin>();
        GameScene.Tap(strengthen.btn_glyphs);
        ArenaTests.Sent("PLAYER_ROOM_LEAVE", mark);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "TroopTabPage"));
        Assert.True(MyPage.root.currentPage.GetComponent<TroopTabPage>().tab_views[1].gameObject.activeSelf); // the glyphs tab
    }
}
