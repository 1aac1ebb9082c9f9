using UnityEngine;
using Xunit;

public class TutorialTests : System.IDisposable
{
    public void Dispose() { SingleGame.Leave(); }

    [Fact]
    public void ABattleTutorialIsSkippedByItsButtonAndItsStepsAdvanceOnTheirNotifications()
    {
        IngamePage page = SingleGame.Start();
        // the game's clock (real time) past the skill's cool down, which the tutorial's last step waits for
        Assert.True(GameScene.FramesUntil(() => DFE.instance.gametimeSinceStartup > Grid.GetGameConfig("skill_cool_down")));
        Assert.False(TutorialManager.Instance.InTutorial); // the game's TUTORIAL_CHECK starts none: they all need the server
        TutorialCanvas canvas = Object.FindObjectOfType<TutorialCanvas>();
        ITutorial tutorial = TutorialManager.Instance.FindTutorial(TutorialSimpleBattle_v2.TUTORIALID);
        TutorialManager.Instance.SwitchTutorial(tutorial);
        tutorial.Play();
        SingleGame.Until(() => canvas.lbl_text.text == "tutorial-force-match-3");
        UICamera.Tap(canvas.btn_skip.gameObject);
        Assert.False(TutorialManager.Instance.InTutorial);
        Assert.True(TutorialManager.Instance.IsTutorialFinished(TutorialSimpleBattle_v2.TUTORIALID));

        TutorialManager.Instance.SwitchTutorial(tutorial);
        tutorial.Play();
        SingleGame.Until(() => canvas.lbl_text.text == "tutorial-force-match-3");
        UICamera.Tap(page.btnz[0].gameObject);
        SingleGame.Until(() => canvas.lbl_text.text == "tutorial-force-match-4");
        UICamera.Tap(page.btnz[1].gameObject);
        GameScene.Frames(30);
        Assert.Equal("tutorial-force-match-4", canvas.lbl_text.text);
        UICamera.Tap(page.btnz[2].gameObject);
        SingleGame.Until(() => canvas.lbl_text.text == "tutorial-force-match-5");
        Assert.Same(TutorialCanvas.UIContainer.transform, page.btnz[2].transform.parent);
        GameScene.Frames(10);
        Assert.Equal("tutorial-force-match-5", canvas.lbl_text.text); // its voice still speaks
        for (int step = 6; step <= 8; step++)
        {
            UICamera.Tap(canvas.spr_cover.gameObject);
            SingleGame.Until(() => canvas.lbl_text.text == "tutorial-force-match-" + step);
        }
        UICamera.Tap(canvas.spr_cover.gameObject);
        SingleGame.Until(() => !TutorialManager.Instance.InTutorial);
        Assert.Same(page.tempBtn.transform.parent, page.btnz[2].transform.parent);
    }

    // Online: the lobby's tutorials, each started on TUTORIAL_CHECK by the player state it meets.

    static TutorialCanvas Canvas { get { return TutorialCanvas.UIContainer.transform.parent.GetComponent<TutorialCanvas>(); } }

    // the lobby brought to the front again (through the PvE entrance and back) once the server has changed the player
    static LobbyPage LobbyWith(string playerData, System.Func<bool> applied)
    {
        LobbyPage lobby = GameScene.ToLobby();
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\": " + playerData + "}");
        Assert.True(GameScene.FramesUntil(applied));
        GameScene.Tap(lobby.embattle_btn);
        GameScene.Tap(MyPage.root.currentPage.transform.Find("btn_back").GetComponent<UIButton>());
        GameScene.Frames(1);
        return lobby;
    }

    [Fact]
    public void ANewPlayerIsGuidedFromTheLobbyToA2v2Match()
    {
        GameScene.ToLobby();
        PlayerPrefs.DeleteKey("Offline_" + TutorialGuide.TUTORIALID); // a new player on this device
        LobbyPage lobby = LobbyWith("{\"exp\": 0}", () => Singleton<PlayerData>.Instance.exp == 0);
        Assert.Equal(TutorialGuide.TUTORIALID, TutorialManager.Instance.TutorialID);
        Assert.False(Canvas.widget_hand.gameObject.activeSelf); // a second before the hand shows
        Assert.True(GameScene.FramesUntil(() => Canvas.widget_hand.gameObject.activeSelf));
        Assert.Equal(lobby.free_btn.transform.position, Canvas.widget_hand.transform.position);

        GameScene.Tap(lobby.free_btn);
        UIButton two = BattlePage.instance.moduleBattle.btn2v2;
        Assert.Equal(two.transform.position, Canvas.widget_hand.transform.position);
        GameScene.Tap(two);
        Assert.False(TutorialManager.Instance.InTutorial);
        Assert.False(TutorialManager.Instance.IsTutorialFinished(TutorialGuide.TUTORIALID)); // it guides again until the player has played
        Assert.True(GameScene.FramesUntil(() => GameScene.server.Requests.Exists(r => r.cmd == "PLAYER_ENLIST" && r.json == "{\"mode\":2}")));
        GameScene.ToTitle();
    }

    [Fact]
    public void ATroopTutorialStartsFromThePlayersGoldOrTicketAndPutsTheTroopButtonBeforeTheCover()
    {
        Localization.LoadCSV("KEY,English\ntutorial-buy-troop-1,Buy a troop for {0}");
        GameScene.ToLobby();
        PlayerPrefs.DeleteKey("Offline_" + TutorialBuyTroop.TUTORIALID); // the default player owns a troop of the shop: that ended it
        LobbyPage lobby = LobbyWith("{\"troopsInfo\": {\"2\": {\"id\": 2}}}", () => !Singleton<PlayerData>.Instance.troopsInfo.ContainsKey(1));
        Transform root = lobby.troop_btn.transform.parent;
        Assert.Equal(TutorialBuyTroop.TUTORIALID, TutorialManager.Instance.TutorialID); // 5300 gold, gold_limit 500
        Assert.Equal("Buy a troop for 500", Canvas.lbl_scroll_text.text);
        GameScene.Tap(Canvas.lbl_scroll_text);
        Assert.Same(TutorialCanvas.UIContainer.transform, lobby.troop_btn.transform.parent);
        Assert.Equal("tutorial-buy-troop-2", Canvas.lbl_text.text);
        Assert.True(Canvas.spr_cover.gameObject.activeSelf);
        GameScene.ToTitle(); // leaving the lobby ends it and puts the button back
        Assert.Same(root, lobby.troop_btn.transform.parent);
        Assert.False(TutorialManager.Instance.InTutorial);

        lobby = LobbyWith("{\"package\": [{\"id\": \"t\", \"item\": 53, \"num\": 1}]}", () => Singleton<PlayerData>.Instance.GetItemNum(ItemID.EquipmentTicket) == 1);
        Assert.Equal(TutorialEquipmentTicket.TUTORIALID, TutorialManager.Instance.TutorialID);
        Assert.True(GameScene.FramesUntil(() => lobby.troop_btn.transform.parent == TutorialCanvas.UIContainer.transform));
        Assert.Equal("tutorial-use-e-ticket-1", Canvas.lbl_text.text);
        GameScene.Tap(lobby.troop_btn);
        Assert.True(GameScene.FramesUntil(() => Canvas.lbl_text.text == "tutorial-use-e-ticket-2"));
        TabGroup tabs = MyPage.root.currentPage.GetComponent<TroopTabPage>().tab_group;
        Assert.Same(TutorialCanvas.UIContainer.transform, tabs.spr_tab_array[2].transform.parent); // the explore tab, before the cover
        GameScene.ToTitle();
        Assert.Same(root, lobby.troop_btn.transform.parent);
        Assert.Same(tabs.transform, tabs.spr_tab_array[2].transform.parent);
    }

    [Fact]
    public void ASecondHeroStartsTheSwitchHeroTutorialWhichASkipEndsUnfinished()
    {
        string heroes = "{\"heroList\": {\"1001\": {\"id\": 1001, \"level\": 1}, \"1002\": {\"id\": 1002, \"level\": 1}}}";
        LobbyPage lobby = LobbyWith(heroes, () => Singleton<PlayerData>.Instance.GetHeroCount() == 2);
        Assert.Equal(TutorialSwitchHero.TUTORIALID, TutorialManager.Instance.TutorialID);
        Assert.Equal("tutorial-switch-hero-1", Canvas.lbl_text.text);
        Assert.Equal(lobby.hero_btn2.transform.position, Canvas.widget_hand.transform.position);
        Assert.IsType<TutorialSelectServer>(TutorialManager.Instance.GetUnfinishedTutorial(TutorialManager.CONDITION_PING)); // the lobby's slow ping asks for it

        GameScene.Tap(Canvas.btn_skip);
        Assert.False(TutorialManager.Instance.InTutorial);
        Assert.False(Canvas.gameObject.activeSelf);
        Assert.False(TutorialManager.Instance.IsTutorialFinished(TutorialSwitchHero.TUTORIALID)); // skipped, not done: it comes again
        LobbyWith(heroes, () => true);
        Assert.Equal(TutorialSwitchHero.TUTORIALID, TutorialManager.Instance.TutorialID);
        GameScene.ToTitle();
    }
}
