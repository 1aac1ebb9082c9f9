using System;
using UnityEngine;
using Xunit;

// Rankings and the season's rewards, watching a live game, replaying a record.
public class LeaderboardTests
{
    [Fact]
    public void TheLeaderboardShowsEachTabsRankingsAndTheSeasonRewardsUntilTheSeasonIsOver()
    {
        LobbyPage lobby = GameScene.ToLobby();
        int mark = GameScene.server.Requests.Count;
        Singleton<ServerData>.Instance.lastTimeFetchGlobal = new DateTime(0); // rankings an earlier test fetched are old
        GameScene.Tap(lobby.leaderboard_btn);
        LeaderboardPage page = MyPage.root.currentPage.GetComponent<LeaderboardPage>();
        Assert.Equal("{\"type\":1}", ArenaTests.Sent("PLAYER_RANKING_LIST", mark));
        Assert.True(GameScene.FramesUntil(() => page.grid.childCount == 4));
        LeaderboardResult first = page.grid.GetChild(0).GetComponent<LeaderboardResult>(), self = page.grid.GetChild(1).GetComponent<LeaderboardResult>();
        Assert.True(first.rank_spr.gameObject.activeSelf); // the first three by their medal, the rest by number
        Assert.Equal("4", page.grid.GetChild(3).GetComponent<LeaderboardResult>().rank_txt.text);
        Assert.Equal("Wolves", self.info_txt.text);
        Assert.NotEqual(Color.white, self.name_txt.color);
        GameScene.server.NextReply("PLAYER_INFO", "{\"otherPlayer\": {\"id\": 2002, \"nickname\": \"Foe\"}}");
        GameScene.Tap(first);
        Assert.Equal("{\"id\":2002}", ArenaTests.Sent("PLAYER_INFO", mark));
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("StatusWin")));
        GameScene.Tap(MyPage.root.currentPopup.transform.Find("btn_exit"));

        GameScene.Tap(page.tab_group.spr_tab_array[3]); // clans: the reply brought every list, not older than 150 s
        Assert.Equal("Wolves", page.grid.GetChild(0).GetComponent<LeaderboardResult>().name_txt.text);
        Assert.Equal("tab_select", page.tab_group.spr_tab_array[3].spriteName);
        Assert.Equal(1, GameScene.server.Requests.FindAll(r => r.cmd == "PLAYER_RANKING_LIST").Count - GameScene.server.Requests.GetRange(0, mark).FindAll(r => r.cmd == "PLAYER_RANKING_LIST").Count);

        UICamera.Tap(page.btn_season);
        SeasonBonusWin season = MyPage.root.currentPopup.GetComponent<SeasonBonusWin>();
        Assert.Equal("Foe", season.top_items[0].name_txt.text);
        Assert.Equal(Localization.Format("season-rank-range", 2, 10), Array.FindLast(season.GetComponentsInChildren<SeasonBonusCell>(), c => c != season.bonus_cell).desc_txt.text);
        MyPage.RootPopClear();

        GameScene.server.Push("NOTICE_SEASON_OVER", "");
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "LobbyPage"));
        ArenaTests.Sent("PLAYER_SEASON_BONUS", mark);
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("RewardWin"))); // the season's reward
    }

    [Fact]
    public void ALiveGameIsWatchedFromItsArenaTabGivenAGiftAndLeftAtItsEnd()
    {
        LobbyPage lobby = GameScene.ToLobby();
        int mark = GameScene.server.Requests.Count;
        GameScene.server.Push("NOTICE_UPDATE", "{\"serverData\": {\"lives\": [{\"room\": \"L1\", \"id\": 3003, \"name\": \"Kai\", \"score\": 450, \"num\": 4}]}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<ServerData>.Instance.lives != null));
        GameScene.Tap(lobby.live_btn);
        LiveTabPage live = MyPage.root.currentPage.GetComponent<LiveTabPage>();
        Assert.Equal(3, live.tab_group.CrtID); // no followed player plays: the lowest arena's tab, listing arenas 1 to 3
        UIButton cell = null;
        foreach (int t in new[] { 3, 2 }) // then arena 2's own tab
        {
            GameScene.Tap(live.tab_group.spr_tab_array[t]);
            LiveArenaTab tab = (LiveArenaTab)live.tab_views[t];
            cell = Array.Find(tab.GetComponentsInChildren<UIButton>(), b => b != tab.live_cell);
            Assert.StartsWith("Kai  (score)450", cell.GetComponentInChildren<UILabel>().text);
        }
        GameScene.Tap(cell);
        Assert.Equal("{\"room\":\"L1\",\"id\":3003}", ArenaTests.Sent("PLAYER_ROOM_WATCH", mark));

        GameScene.server.Push("NOTICE_ROOM_JOIN", "{\"roomData\": {\"name\": \"L1\", \"state\": 2, \"type\": 5, \"terrain\": 1, \"master\": 3003, \"arena\": 2, \"players\": ["
            + "{\"id\": 3003, \"name\": \"Kai\", \"hero\": {\"id\": 1001}, \"troops\": [1]}, {\"id\": 2002, \"name\": \"Foe\", \"hero\": {\"id\": 1001}, \"troops\": [1]}, {}, {}]}, \"data\": {\"look_at\": 3003}}");
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "IngamePage"));
        IngamePage page = IngamePage.Instance;
        Assert.Equal("Kai", page.liveBoard.name_txt.text);
        GameScene.Tap(page.icon_gift[0]);
        Assert.Equal("{\"id\":60}", ArenaTests.Sent("PLAYER_SEND_GIFT", mark));
        GameScene.server.Push("NOTICE_BROADCAST_GIFT", "{\"data\": {\"from_name\": \"Rex\", \"target_name\": \"Kai\", \"gift\": 60}}");
        Assert.True(GameScene.FramesUntil(() => page.msgPos[0].GetComponentInChildren<GiftText>() != null));
        Assert.Equal("gift_rose", page.msgPos[0].GetComponentInChildren<GiftText>().icon_spr.spriteName);

        GameScene.server.Push("NOTICE_UPDATE", "{\"roomData\": {\"gamers\": {\"2002\": {\"hp\": 0}, \"3003\": {\"hp\": 5000}}}}");
        Assert.True(GameScene.FramesUntil(() => page.gameWinResult.gameObject.activeInHierarchy));
        Assert.Equal("result-finish", page.gameWinResult.GetComponentInChildren<UILabel>().text);
        GameScene.Tap(page.gameWinResult);
        ArenaTests.Sent("PLAYER_ROOM_LEAVE", mark);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "LobbyPage"));
    }

    [Fact]
    public void ARecordIsFetchedAndReplayedToItsEnd()
    {
        LobbyPage lobby = GameScene.ToLobby();
        int mark = GameScene.server.Requests.Count;
        UICamera.Tap(lobby.flag);
        GameScene.Tap(MyPage.root.currentPopup.GetComponentInChildren<StatusWin>().playback_btn);
        ArenaTests.Sent("PLAYER_RECORD", mark);
        RecordWin records = MyPage.root.currentPopup.GetComponentInChildren<RecordWin>();
        RecordItem item = null;
        Assert.True(GameScene.FramesUntil(() => (item = Array.Find(records.GetComponentsInChildren<RecordItem>(), r => r.recordId == 7)) != null));
        Assert.Equal(new[] { "Rex", "Foe" }, Array.ConvertAll(item.lblPlayers, l => l.text));
        Assert.Equal("result-win", item.lblResult.text);
        RecordItem pair = Array.Find(records.GetComponentsInChildren<RecordItem>(), r => r.recordId == 8); // a 2v2 won by the player, third
        Assert.Equal(new[] { "Foe", "Ann", "Rex", "Bo" }, Array.ConvertAll(pair.lblPlayers, l => l.text));
        Assert.Equal("result-win", pair.lblResult.text);

        GameScene.Tap(item);
        Assert.Equal("{\"id\":7}", ArenaTests.Sent("PLAYER_PLAYBACK", mark));
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "IngamePage"));
        IngamePage page = IngamePage.Instance;
        Assert.True(GameScene.FramesUntil(() => DFE.instance.teamB.Exists(t => t.netId == 7 && t.troopId == 3)));
        Assert.True(GameScene.FramesUntil(() => page.gameWinResult.gameObject.activeInHierarchy));
        GameScene.Tap(page.gameWinResult);
        Assert.Equal("LobbyPage", MyPage.root.currentPage.name);
        Assert.DoesNotContain(GameScene.server.Requests.GetRange(mark, GameScene.server.Requests.Count - mark), r => r.json.Contains("\"select\""));
    }
}
