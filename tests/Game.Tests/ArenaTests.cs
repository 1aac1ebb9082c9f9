using System;
using Xunit;

// The arena page, from the lobby's battle button.
public class ArenaTests
{
    // the JSON of the latest request of a command sent since mark, once the server has it
    public static string Sent(string cmd, int mark)
    {
        Func<int> at = () => GameScene.server.Requests.FindLastIndex(r => r.cmd == cmd);
        Assert.True(GameScene.FramesUntil(() => at() >= mark), cmd);
        return GameScene.server.Requests[at()].json;
    }

    [Fact]
    public void TheArenaClaimsTheRiseBonusTogglesLiveEnlistsAndCancelsAndListsPrivateMatches()
    {
        LobbyPage lobby = GameScene.ToLobby();
        int mark = GameScene.server.Requests.Count;
        GameScene.Tap(lobby.free_btn);
        BattlePage page = MyPage.root.currentPage.GetComponent<BattlePage>();
        SeasonBonusModule season = page.moduleSeason;
        Assert.True(season.btn_bonus.gameObject.activeSelf); // score 500 reached arena 2: the page shows its rise bonus on arena 1

        GameScene.server.NextReply("PLAYER_ARENA_BONUS", "{\"playerData\": {\"arena_activity\": {\"2\": 1}}}");
        GameScene.Tap(season.btn_bonus);
        Assert.Equal("{\"level\":2}", Sent("PLAYER_ARENA_BONUS", mark));
        Assert.True(GameScene.FramesUntil(() => !season.btn_bonus.gameObject.activeSelf));
        Assert.Equal("btn-unfinished", season.lbl_hasGot.text); // on arena 2 now; arena 3 is not reached
        GameScene.Tap(page.btnLeft);
        Assert.Equal("has-get", season.lbl_hasGot.text);
        GameScene.Tap(page.btnRight);
        GameScene.Tap(page.btnRight); // the top arena: no right arrow; back to arena 2, the arrows fade alike
        Assert.False(page.btnRight.gameObject.activeSelf);
        GameScene.Tap(page.btnLeft);
        Assert.True(page.btnRight.gameObject.activeSelf);
        Assert.Equal("btn-unfinished", season.lbl_hasGot.text);

        GameScene.server.NextReply("PLAYER_LIVE_OPEN", "{\"playerData\": {\"effect\": {\"live\": false}}}");
        GameScene.Tap(season.toggle_live);
        Assert.Equal("{\"open\":false}", Sent("PLAYER_LIVE_OPEN", mark));
        Assert.True(GameScene.FramesUntil(() => season.lbl_toggle.text == "close-live"));

        GameScene.Tap(page.moduleBattle.btn2v2);
        Assert.Equal("{\"mode\":2}", Sent("PLAYER_ENLIST", mark));
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("ReadyWin")));
        ReadyWin ready = MyPage.root.currentPopup.GetComponent<ReadyWin>();
        Assert.True(ready.flags[3].enabled);
        GameScene.Tap(ready.close_btn);
        Sent("PLAYER_UNLIST", mark);
        Assert.True(GameScene.FramesUntil(() => !MyPage.HasPopup()));

        GameScene.server.NextReply("PLAYER_ENLIST", "{\"error\": \"enlist-cooldown\"}");
        GameScene.Tap(page.moduleBattle.btn1v1);
        Assert.Equal(new[] { "enlist-cooldown" }, GameScene.AwaitAlerts());
        Assert.False(MyPage.HasPopup("ReadyWin"));

        GameScene.server.NextReply("PLAYER_MATCHING_LIST", "{\"serverData\": {\"privateMatchDic\": {\"r7\": {\"name\": \"r7\", \"master\": \"Ada\", \"num\": 1, \"max\": 2}}}}");
        GameScene.Tap(page.btnPrivate);
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("BattlePrivate")));
        BattlePrivate rooms = MyPage.root.currentPopup.GetComponent<BattlePrivate>();
        UIButton cell = rooms.grid.GetComponentInChildren<UIButton>();
        Assert.Equal("r7  Ada    normal-mode  1/2  ", cell.GetComponentInChildren<UILabel>().text);
        GameScene.server.NextReply("PLAYER_MATCHING_JOIN", "{\"error\": \"room-full\"}"); // refused: the list comes again
        GameScene.server.NextReply("PLAYER_MATCHING_LIST", "{\"serverData\": {\"privateMatchDic\": {\"r8\": {\"name\": \"r8\", \"master\": \"Bo\", "
            + "\"arena\": 2, \"mode\": 11, \"num\": 3, \"max\": 4, \"bet\": 2}, \"r9\": {\"name\": \"r9\", \"master\": \"Cy\"}}}}");
        GameScene.Tap(cell);
        Assert.Equal("{\"room\":\"r7\"}", Sent("PLAYER_MATCHING_JOIN", mark));
        Assert.Equal(new[] { "room-full" }, GameScene.AwaitAlerts());
        UILabel[] labels = rooms.grid.GetComponentsInChildren<UILabel>();
        Assert.True(GameScene.FramesUntil(() => (labels = rooms.grid.GetComponentsInChildren<UILabel>())[0].text == "r8  Bo  arena-2  manual-mode  3/4  (g)500"));
        Assert.Equal(new[] { 0f, 200f }, Array.ConvertAll(labels, l => l.transform.parent.localPosition.x));
    }
}
