// Test helper: loads the first scene through the host's code. HUD.Awake stops at the app signature check on this
// machine (the check stays in force), so this helper does what HUD.Awake does after the check, then runs frames.
// It is the only place where that wiring is repeated. The game keeps static state: one scene per test run.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameScene
{
    static HUD hud;

    public static HUD Load()
    {
        if (hud != null) return hud;
        string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", prefs);
        hud = FirstScene.Load();
        WireBehindSignatureCheck(hud);
        Frames(2);
        return hud;
    }

    public static void Frames(int count)
    {
        EngineLoop.RunFrames(count, 1f / 30f);
    }

    // runs frames until cond holds, giving the network's replies real time (at most about 5 s)
    public static bool Until(Func<bool> cond)
    {
        for (int i = 0; i < 250 && !cond(); i++)
        {
            Frames(1);
            System.Threading.Thread.Sleep(20);
        }
        return cond();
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
