// Test helper: loads the first scene through the host's code. HUD.Awake stops at the app signature check on this
// machine (the check stays in force), so this helper does what HUD.Awake does after the check, then runs frames.
// It is the only place where that wiring is repeated. The game keeps static state: one scene per test run.
// The scene's run has its game server stand-in (stubs/GameServer) on a free port of 127.0.0.1.
extern alias stand_in;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameScene
{
    static HUD hud;
    public static stand_in::GameServer server;

    public static HUD Load()
    {
        if (hud != null) return hud;
        string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", prefs);
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        server = stand_in::GameServer.Start(port, Path.Combine(AppContext.BaseDirectory, "data"));
        Environment.SetEnvironmentVariable("ELVIVIA_SERVER", "127.0.0.1:" + port);
        Environment.SetEnvironmentVariable("ELVIVIA_ACCOUNT_SCHEME", "http"); // the stand-in speaks no TLS
        hud = FirstScene.Load();
        WireBehindSignatureCheck(hud);
        Frames(2);
        FramesUntil(TitleShown);
        return hud;
    }

    static StartPageRoot Title { get { return MyPage.root.currentPage.GetComponent<StartPageRoot>(); } }

    // the title page has its server path and account answers: it shows the login choices or the logged-in view
    static bool TitleShown()
    {
        return Title != null && (Title.selectorView.active || Title.loggedView.gameObject.activeSelf);
    }

    // The title page, disconnected and logged out, showing its login choices: where the login tests start.
    public static StartPageRoot ToTitle()
    {
        BackToTitle();
        if (Title.loggedView.gameObject.activeSelf) Tap(Title.loggedView.btn_logout);
        return Title;
    }

    // The lobby, logged in (as a guest unless an account is), as a player gets there: from the title page through
    // its buttons, unless the game is in the lobby already. Job tests call it first.
    public static LobbyPage ToLobby()
    {
        Load();
        TakeAlerts();
        MyPage.RootPopClear();
        // the client pings every 5 s of frame time and drops a line silent for 12 s of real time: tests run fewer frames
        // than real time, so a kept connection is first pinged
        FramesUntil(() => DateTime.Now.Ticks - WebSocketClient.instance.lastPong < 6 * TimeSpan.TicksPerSecond);
        if (!WebSocketClient.instance.IsConnected || MyPage.root.currentPage.name != "LobbyPage")
        {
            BackToTitle();
            if (Title.selectorView.active)
            {
                Tap(Title.selectorView.selectors[1].btn_login);
                Tap(HUD.instance.FindObject<RegisterWin>().btn_guest);
            }
            Tap(Title.loggedView.btn_start);
            Assert.True(FramesUntil(() => MyPage.root.currentPage.name == "LobbyPage" && WebSocketClient.instance.IsConnected));
            Frames(1); // the page shown: its new objects started
        }
        return MyPage.root.currentPage.GetComponent<LobbyPage>();
    }

    // alerts and popups closed, disconnected as the settings' quit does, on the title page once it shows its views
    static void BackToTitle()
    {
        Load();
        TakeAlerts();
        MyPage.RootPopClear();
        if (WebSocketClient.instance.IsConnected) HUD.instance.LeaveLobby();
        Frames(2);
        if (Title == null || !TitleShown()) HUD.instance.GotoTitle();
        Assert.True(FramesUntil(TitleShown));
    }

    // the texts of the alerts shown within the seconds, closing them as a player does
    public static string[] AwaitAlerts(double seconds = 5)
    {
        FramesUntil(() => UnityEngine.Object.FindObjectOfType(typeof(Alert)) != null, seconds);
        return TakeAlerts();
    }

    static string[] TakeAlerts()
    {
        var alerts = Array.ConvertAll(UnityEngine.Object.FindObjectsOfType(typeof(Alert)), a => (Alert)a);
        foreach (Alert a in alerts) UICamera.Tap(a.btn_ok.gameObject);
        return Array.ConvertAll(alerts, a => a.info_str);
    }

    public static void Frames(int count)
    {
        EngineLoop.RunFrames(count, 1f / 30f);
    }

    // a player's tap on the object of c, and a frame (a page popped up wakes, and its Start runs, before the next tap)
    public static void Tap(Component c)
    {
        UICamera.Tap(c.gameObject);
        Frames(1);
    }

    // runs frames until done() holds or the seconds pass: the server stand-in answers on its own threads
    public static bool FramesUntil(Func<bool> done, double seconds = 5)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            Frames(1);
            Thread.Sleep(5);
        }
        return done();
    }

    // HUD.Awake from after its app signature check
    static void WireBehindSignatureCheck(HUD hud)
    {
        hud.debugUI = Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor;
        Subscribe(WebSocketClient.instance, "onConnect", hud, "OnConnect");
        Subscribe(WebSocketClient.instance, "onConnectFailed", hud, "OnDisconnect");
        Subscribe(WebSocketClient.instance, "onEnlist", hud, "OnEnlist");
        Subscribe(WebSocketClient.instance, "onUnlist", hud, "OnUnlist");
        Subscribe(WebSocketClient.instance, "onNoticeWin", hud, "OnNoticeWin");
        Subscribe(WebSocketClient.instance, "onSeasonOver", hud, "OnSeasonOver");
        Subscribe(WebSocketClient.instance, "onMatchingJoin", hud, "OnJoinPrivate");
        Subscribe(WebSocketClient.instance, "onCharge", hud, "OnCharge");
        Subscribe(RoomClient.instance, "onLeaveRoom", hud, "OnLeaveRoom");
        Subscribe(DFE.instance, "onLeaveGame", hud, "LeaveGame");
        Subscribe(DFE.instance, "onClearUIRecord", hud, "ClearUIRecord");
        Subscribe(DFE.instance, "onRecordUIPage", hud, "RecordUIPage");
        Subscribe(typeof(AdBridge), "onShowAd", hud, "OnAdBridgeEvnet");
        Subscribe(typeof(AdBridge), "onAdComplete", hud, "OnAdBridgeEvnet");

        Singleton<MyABTest>.Instance.Initial();

        MyPage.root = hud.GetComponent<MyPage>();
        foreach (GameObject page in hud.gameObjectGroup)
        {
            GameObjectPool.Recycle(page);
            MyPage.root.pages.Add(page.name, page);
        }
        foreach (GameObject go in hud.gameObjectInitial)
        {
            go.SetActive(true);
            go.SetActive(false);
        }
        foreach (GameObject go in hud.gameObjectActiveAtOnce)
        {
            go.SetActive(true);
        }
    }

    static void Subscribe(object source, string evt, HUD hud, string handler)
    {
        Type type = source as Type ?? source.GetType();
        EventInfo e = type.GetEvent(evt, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        Delegate d = Delegate.CreateDelegate(e.EventHandlerType, hud, handler);
        e.AddEventHandler(source is Type ? null : source, d);
    }
}
