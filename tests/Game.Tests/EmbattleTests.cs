using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The embattle page (buildings, enemy search and fight, morale, records) and the PvE entrance.
public class EmbattleTests
{
    static EmbattlePveModel Model { get { return Singleton<PlayerData>.Instance.embattleData; } }

    // the embattle page as the player opens it from the lobby, its manor data from the server (or the reply given)
    static Transform OpenEmbattle(string data = null)
    {
        LobbyPage lobby = GameScene.ToLobby();
        if (data != null) GameScene.server.NextReply("PLAYER_EMBATTLE_DATA", data);
        int sent = Count("PLAYER_EMBATTLE_DATA");
        GameScene.Tap(lobby.private_btn);
        Await("PLAYER_EMBATTLE_DATA", sent, () => MyPage.root.currentPage.name == "EmbattlePage");
        GameScene.Frames(1);
        return MyPage.root.currentPage.transform;
    }

    static T Open<T>(Transform page, string button) where T : Component
    {
        GameScene.Tap(page.Find(button).GetComponent<UIButton>());
        return MyPage.root.currentPopup.GetComponent<T>();
    }

    static string Last(string cmd)
    {
        var r = GameScene.server.Requests.FindLast(q => q.cmd == cmd);
        return r.cmd == null ? null : r.json;
    }

    // the request sent after count others of its command, once the page shows its reply
    static string Await(string cmd, int count, System.Func<bool> shown)
    {
        Assert.True(GameScene.FramesUntil(() => GameScene.server.Requests.Count(r => r.cmd == cmd) > count && shown()));
        return Last(cmd);
    }

    static int Count(string cmd) { return GameScene.server.Requests.Count(r => r.cmd == cmd); }

    static void Back(Transform page)
    {
        MyPage.RootPopClear();
        GameScene.Tap(page.Find("btn_back").GetComponent<UIButton>());
    }

    [Fact]
    public void TheManorShowsTheServersDataAndAMineUpgradesSpeedsUpAndIsCollected()
    {
        Localization.LoadCSV("KEY,English\nembatlle_mine_brief,Lv{0} max{1} {2} +{3}\nminute-second,{0}m{1}s\nembatlle_upgrade_lefttime,left {0}\nhour-minute,{0}h{1}m");
        Transform page = OpenEmbattle();
        ResourceBar bar = ResourceBar._instance;
        Assert.Equal(new[] { "800", "5", "100" }, new[] { bar.money_lbl.text, bar.glory_lbl.text, bar.morale_lbl.text });
        EmbattlePage manor = page.GetComponent<EmbattlePage>(); // its score, protection left and buildings' levels
        Assert.Equal(new[] { "(score)1000", "1h30m" }, new[] { manor.lblScore.text, manor.lblProtect.text });
        Assert.Equal(new[] { "Lv 2", "Lv 3", "Lv 2", "Lv 2", "Lv 2" }, manor.lblLevels.Select(l => l.text));

        EmbattleLevel level = Open<EmbattleLevel>(page, "BUILDING_TYPE_MINE");
        Assert.StartsWith("Lv2 max500 12", level.lblInfo.text);
        Assert.True(level.btnCollect.gameObject.activeSelf);
        int sent = Count("PLAYER_EMBATTLE_UPGRADE");
        GameScene.Tap(level.btn_upgrade_speedup);
        Assert.Equal("{\"glorysignet\":0,\"type\":1}", Await("PLAYER_EMBATTLE_UPGRADE", sent, () => bar.money_lbl.text == "300"));
        Assert.Equal("embatlle_upgrade_speedup", level.lblUpgrade_cost.text); // the mine is building: its button speeds it up
        Assert.StartsWith("left 10m", level.lblProgress.text);

        sent = Count("PLAYER_EMBATTLE_SPEEDUP");
        GameScene.Tap(level.btn_upgrade_speedup);
        Assert.EndsWith("(medal)3", GameScene.AwaitAlerts().Single()); // 601 s left, a signet a 300 s
        Assert.Equal("{\"num\":3,\"type\":1}", Await("PLAYER_EMBATTLE_SPEEDUP", sent, () => bar.glory_lbl.text == "0"));
        Assert.StartsWith("Lv3 max800", level.lblInfo.text);
        Assert.Equal("Lv 3", manor.lblLevels[0].text);

        sent = Count("PLAYER_EMBATTLE_COLLECT_MINE");
        GameScene.Tap(level.btnCollect);
        Assert.Equal("{}", Await("PLAYER_EMBATTLE_COLLECT_MINE", sent, () => !level.gameObject.activeSelf));
        Assert.Equal("920", bar.money_lbl.text);
        GameScene.Tap(page.Find("btn_back").GetComponent<UIButton>());
        Assert.Equal("LobbyPage", MyPage.root.currentPage.name);
    }

    [Fact]
    public void AnEnemyFoundIsLockedThenFoughtOnTheFieldAndTheResultReachesTheServer()
    {
        Transform page = OpenEmbattle();
        GameScene.FramesUntil(() => Time.realtimeSinceStartup > EmbattleSearch.SEARCH_WAIT_TIME); // a search result shows after its wait
        EmbattleSearch search = Open<EmbattleSearch>(page, "btn_search");
        int sent = Count("PLAYER_EMBATTLE_FIND_ENEMY");
        GameScene.Tap(search.btnSearch);
        Assert.Equal("{\"cost\":0}", Await("PLAYER_EMBATTLE_FIND_ENEMY", sent, () => search.btnFight.gameObject.activeSelf));
        Assert.Equal("Ivo\nOak", search.lblNickname.text);
        Assert.Equal("(score)embattle_score_level_high", search.lblScore.text); // 1300 against 1000
        Assert.Equal("(silver)embattle_silver_level_3", search.lblSilver.text); // 1500 * 0.2 against a money limit of 300
        Assert.InRange(Model.target.LeftWaitTime, 55, 60); // locked for embatlle_search_wait

        sent = Count("PLAYER_EMBATTLE_START_GAME");
        GameScene.Tap(search.btnFight);
        var start = JObject.Parse(Await("PLAYER_EMBATTLE_START_GAME", sent, () => MyPage.root.currentPage.name == "IngamePage"));
        Assert.Equal(2002, (int)start["id"]);
        Assert.Equal(2, (int)start["target_hero_level"]);
        Assert.True(DFE.instance.editMode && DFE.instance.embattleBattle);
        Assert.Equal(3, DFE.instance.teamB.Count); // the enemy's hero and its formation's two troops
        Assert.Equal(300, PlayerSyncData.self.money);

        IngamePage ingame = IngamePage.Instance;
        GameScene.Tap(ingame.playerHeads[1]);
        Assert.Equal("[[F0FB31]title2[-]]Ivo", ingame.heroConfigPanel.name_txt.text); // the enemy's title from its formation
        for (int i = 0; i < 3; i++) // the player sets three troops on the field
        {
            Troop t = DFE.instance.CreateUnit(PlayerSyncData.self, 50 + i, 3);
            t.x = -4f;
            t.y = i * 0.3f;
        }
        sent = Count("PLAYER_EMBATTLE_GAME_RESULT");
        GameScene.Tap(ingame.start_game_btn);
        Assert.True(DFE.instance.gameRunning);
        DFE.instance.teamB.Find(t => t.isBoss).hp = 40;
        var result = JObject.Parse(Await("PLAYER_EMBATTLE_GAME_RESULT", sent, () => ingame.gameWinResult.gameObject.activeInHierarchy));
        Assert.True((bool)result["win"]);
        Assert.Equal("Ivo", (string)result["nickname"]);
        Assert.Equal(240 - DFE.instance.GetTeamCost(true), (int)result["silver"]); // the cost of the troops lost
        var record = JArray.Parse(MyUtils.DecompressStringFromBase64String((string)result["record"])); // room data a replay applies
        Assert.True((int)record.Last(e => e["gamers"] != null)["gamers"]["2002"]["hp"] <= 0); // Ivo's hero falls

        GameScene.Tap(ingame.gameWinResult);
        Assert.Equal("EmbattlePage", MyPage.root.currentPage.name);
        Assert.Equal(new[] { "900", "80" }, new[] { ResourceBar._instance.money_lbl.text, ResourceBar._instance.morale_lbl.text });
    }

    [Fact]
    public void MoraleIsFilledWithGlorySignetsFromTheResourceBar()
    {
        OpenEmbattle("{\"data\": {\"morale\": {\"morale\": 97}, \"glorysignet\": 5}}");
        ResourceBar bar = ResourceBar._instance;
        Assert.Equal("97", bar.morale_lbl.text);
        int sent = Count("PLAYER_EMBATTLE_FULL_MORALE");
        GameScene.Tap(bar.morale_btn);
        Assert.EndsWith("(medal)3", GameScene.AwaitAlerts().Single());
        Assert.Equal("{\"glorysignet\":3}", Await("PLAYER_EMBATTLE_FULL_MORALE", sent, () => bar.morale_lbl.text == "100"));
        Assert.Equal("2", bar.glory_lbl.text);
    }

    [Fact]
    public void TheRecordsListTheFightsAndALostDefenceIsReplayed()
    {
        Transform page = OpenEmbattle();
        EmbattleRecordPanel panel = Open<EmbattleRecordPanel>(page, "btn_records");
        Assert.True(GameScene.FramesUntil(() => panel.GetComponentsInChildren<EmbattleRecordCell>().Length == 2));
        EmbattleRecordCell[] cells = panel.GetComponentsInChildren<EmbattleRecordCell>();
        Assert.Equal(new[] { "Ivo\nOak", "Una\n" }, cells.Select(c => c.lblName.text));
        Assert.Equal(new[] { "embattle_defence", "embattle_attack" }, cells.Select(c => c.lblAttackDefence.text));
        Assert.Equal(new[] { "(silver)[FF6969]-150", "(silver)[78D6F8]240" }, cells.Select(c => c.lblGold.text));
        Assert.Equal(new[] { "embattle_record_fail", "embattle_record_win" }, cells.Select(c => c.sprRecord.spriteName)); // lost, won
        Assert.Equal(new[] { true, false }, cells.Select(c => c.btnView.gameObject.activeSelf)); // a lost defence can be watched

        int sent = Count("PLAYER_EMBATTLE_RECORD");
        GameScene.Tap(cells[0].btnView);
        Assert.Equal("{\"id\":7}", Await("PLAYER_EMBATTLE_RECORD", sent, () => MyPage.root.currentPage.name == "IngamePage"));
        Assert.True(GamePlayback.IsPlayback());
        Assert.Equal(new[] { "Ivo", "Rex" }, new[] { 1, 2 }.Select(p => DFE.instance.GetPlayerSyncDataByPos(p).playerNickName));
        Assert.Equal(new[] { 3, 3 }, new[] { DFE.instance.teamA.Count, DFE.instance.teamB.Count });
        Troop rex = DFE.instance.GetPlayerSyncDataByPos(2).boss;
        Assert.True(GameScene.FramesUntil(() => DFE.instance.teamB.Count == 2 && rex.hp == rex.maxHp * 0.4f)); // the record's first death, Rex's hero hurt
        IngamePage ingame = IngamePage.Instance;
        Assert.True(GameScene.FramesUntil(() => ingame.gameWinResult.gameObject.activeInHierarchy)); // Rex's hero falls
        Assert.Equal(new[] { 3, 0 }, new[] { DFE.instance.teamA.Count, DFE.instance.teamB.Count });
        Assert.Equal("result-finish", ingame.gameWinResult.GetComponentInChildren<UILabel>().text);
        GameScene.Tap(ingame.gameWinResult);
        Assert.Equal("EmbattlePage", MyPage.root.currentPage.name);

        panel = Open<EmbattleRecordPanel>(page, "btn_records"); // watched again, and left before its end
        Assert.True(GameScene.FramesUntil(() => panel.GetComponentsInChildren<EmbattleRecordCell>().Length == 2));
        GameScene.Tap(panel.GetComponentsInChildren<EmbattleRecordCell>()[0].btnView);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "IngamePage"));
        GameScene.Tap(ingame.game_quit_btn);
        Assert.Equal("EmbattlePage", MyPage.root.currentPage.name);
        Assert.False(GamePlayback.IsPlayback());
    }

    [Fact]
    public void APvEGameStartsFromTheEntranceALostOneRestartsAndAWonOneIsRecorded()
    {
        GameScene.Tap(GameScene.ToLobby().embattle_btn);
        GameScene.Tap(MyPage.root.currentPage.transform.Find("mode2").GetComponent<UIButton>());
        Assert.Equal(DFE.RoomType.Difficult_2, DFE.instance.roomType);
        IngamePage ingame = IngamePage.Instance;
        Troop own = PlayerSyncData.self.boss;
        PetObj pet = PlayerSyncData.self.pet; // the player's pet beside its hero
        own.hurt(own.maxHp, false, DodgeState.Hit, 0, Troop.DamageType.Normal);
        Assert.True(GameScene.FramesUntil(() => ingame.resultBar.gameObject.activeInHierarchy && !pet.gameObject.activeSelf)); // it went with its hero
        Assert.False(DFE.instance.isWin);
        GameScene.Tap(ingame.resultBar.transform.Find("sprBar/btn_continue").GetComponent<UIButton>()); // restart
        Assert.True(DFE.instance.gameRunning && PlayerSyncData.self.boss.isAlive); // the hero again (its object may serve again)
        Assert.Equal(DFE.RoomType.Difficult_2, DFE.instance.roomType);

        Troop enemy = DFE.instance.teamB.Find(t => t.isBoss);
        enemy.hurt(enemy.maxHp, false, DodgeState.Hit, 0, Troop.DamageType.Normal);
        Assert.True(GameScene.FramesUntil(() => ingame.gameWinResult.gameObject.activeInHierarchy));
        GameScene.Tap(ingame.gameWinResult);
        Assert.Equal("PveEntrancePage", MyPage.root.currentPage.name);
        Assert.Equal(2, PlayerPrefs.GetInt("pve_level_record"));
        GameScene.Tap(MyPage.root.currentPage.transform.Find("btn_back").GetComponent<UIButton>());
    }

    [Fact]
    public void TheLobbyUnlocksTheManorFirstAndNotBelowItsLevel()
    {
        LobbyPage lobby = GameScene.ToLobby();
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\": {\"exp\": 0}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.lv == 1));
        GameScene.Tap(lobby.private_btn);
        Assert.Equal(new[] { "feature-limit-level" }, GameScene.AwaitAlerts()); // open_embattle_level 5
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\": {\"exp\": 50, \"effect\": {}}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.lv == 10));
        int sent = Count("PLAYER_EMBATTLE_UNLOCK");
        GameScene.Tap(lobby.private_btn);
        Await("PLAYER_EMBATTLE_UNLOCK", sent, () => MyPage.root.currentPage.name == "EmbattlePage");
        Assert.True(Model.IsUnlockOpenEmbattle());
        Back(MyPage.root.currentPage.transform);
    }

    [Fact]
    public void AnUpgradeAboveTheSilverCostsSignetsAndIsRefusedAtTheTopAboveTheHallAndWhileAnotherBuilds()
    {
        Transform page = OpenEmbattle("{\"data\": {\"storage\": {\"level\": 2, \"cost\": 500, \"time\": 60, \"max\": 2000, \"cur\": 100}, " +
            "\"mine\": {\"level\": 2, \"cost\": 300, \"time\": 60, \"max\": 500, \"cur\": 0, \"speed\": 30}, " +
            "\"population\": {\"level\": 1, \"cost\": 400, \"time\": 60, \"max\": 40}, \"hall\": {\"level\": 2, \"cost\": 0, \"time\": 0, \"max\": 2}, \"glorysignet\": 5, \"build\": {\"type\": 0, \"left\": 0}}}");
        GameScene.Tap(Open<EmbattleLevel>(page, "BUILDING_TYPE_HALL").btn_upgrade_speedup);
        Assert.Equal(new[] { "embattle_level_max_alert" }, GameScene.AwaitAlerts()); // no cost: the hall is at its top
        GameScene.Tap(Open<EmbattleLevel>(page, "BUILDING_TYPE_MINE").btn_upgrade_speedup);
        Assert.Equal(new[] { "embattle_level_limit_hall" }, GameScene.AwaitAlerts()); // a level 3 mine needs a level 3 hall

        int sent = Count("PLAYER_EMBATTLE_UPGRADE");
        GameScene.server.NextReply("PLAYER_EMBATTLE_UPGRADE", "{\"data\": {\"build\": {\"type\": 3, \"left\": 900}, \"glorysignet\": 3}}");
        EmbattleLevel barracks = Open<EmbattleLevel>(page, "BUILDING_TYPE_POPULATION");
        GameScene.Tap(barracks.btn_upgrade_speedup);
        Assert.EndsWith("(medal)3", GameScene.AwaitAlerts().Single()); // 400 silver, 100 in store, 100 a signet
        Assert.Equal("{\"glorysignet\":3,\"type\":3}", Await("PLAYER_EMBATTLE_UPGRADE", sent, () => Model.BuildType == 3));
        GameScene.Tap(barracks.btn_upgrade_speedup);
        Assert.EndsWith("(medal)4", GameScene.AwaitAlerts().Single()); // 901 s left
        Assert.Equal(new[] { "embattle_less_glorysignet" }, GameScene.AwaitAlerts());
        GameScene.Tap(barracks.btnClose);
        GameScene.Tap(Open<EmbattleLevel>(page, "BUILDING_TYPE_STORAGE").btn_upgrade_speedup);
        Assert.Equal(new[] { "embattle_othter_is_building" }, GameScene.AwaitAlerts());
        Assert.Equal(sent + 1, Count("PLAYER_EMBATTLE_UPGRADE"));
        Back(page);
    }

    [Fact]
    public void TheMineFillsToItsMaxMoraleRestoresAtItsRateAndABuildCountsDown()
    {
        GameScene.ToLobby();
        Model.InitData(JObject.Parse("{\"mine\": {\"level\": 1, \"cost\": 1, \"time\": 1, \"max\": 100, \"cur\": 10, \"speed\": 600}, " +
            "\"morale\": {\"morale\": 40}, \"build\": {\"type\": 1, \"left\": 600, \"total\": 1201}}").ToObject<System.Collections.Generic.Dictionary<string, object>>());
        GameScene.Frames(91); // a little over 3 s
        Assert.Equal(40, Model.silverInMine); // 600 a minute
        Assert.Equal(43, Model.Morale); // embattle_morale_restore: 60 a minute
        Assert.Equal(56, Model.MoraleLeftSeconds);
        Assert.Equal(598, Model.BuildLeft);
        Assert.Equal(2, Model._build.SpeedupCost()); // a signet a 300 s begun
        Assert.Equal(0.5f, Model._build.FillAmount(), 2);
        GameScene.Frames(1800);
        Assert.Equal(100, Model.silverInMine);
        Assert.Equal(100, Model.Morale);
        Assert.Equal(538, Model.BuildLeft);
    }

    [Fact]
    public void ASearchNeedsSilverMayFindNoneAndALockedEnemyIsReleasedWhenItsTimeRunsOut()
    {
        Transform page = OpenEmbattle("{\"data\": {\"storage\": {\"level\": 2, \"cost\": 500, \"time\": 60, \"max\": 2000, \"cur\": 40}}}");
        GameScene.FramesUntil(() => Time.realtimeSinceStartup > EmbattleSearch.SEARCH_WAIT_TIME);
        int sent = Count("PLAYER_EMBATTLE_FIND_ENEMY");
        GameScene.Tap(Open<EmbattleSearch>(page, "btn_search").btnSearch);
        Assert.Equal(new[] { "embattle_less_silver_alert" }, GameScene.AwaitAlerts()); // a search costs 50
        Assert.Equal(sent, Count("PLAYER_EMBATTLE_FIND_ENEMY"));
        Back(page);

        page = OpenEmbattle();
        EmbattleSearch search = Open<EmbattleSearch>(page, "btn_search");
        GameScene.server.NextReply("PLAYER_EMBATTLE_FIND_ENEMY", "{\"data\": {\"success\": false}}");
        GameScene.Tap(search.btnSearch);
        Assert.Equal(new[] { "embattle_search_result_empty" }, GameScene.AwaitAlerts());
        Assert.True(search.btnSearch.gameObject.activeSelf && !search.btnFight.gameObject.activeSelf);

        sent = Count("PLAYER_EMBATTLE_RELEASE_ENEMY");
        GameScene.Tap(search.btnSearch);
        Assert.True(GameScene.FramesUntil(() => search.btnFight.gameObject.activeSelf));
        GameScene.Frames(60 * 30);
        Await("PLAYER_EMBATTLE_RELEASE_ENEMY", sent, () => Model.target == null);
        Assert.False(search.gameObject.activeSelf);
        Back(page);
    }
}
