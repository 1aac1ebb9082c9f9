using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The client's requests, replies, notices and closes against the server stand-in.
public class NetworkTests
{
    [Fact]
    public void ARequestGoesOutAsItsFrameAndItsCallbackRunsOnTheReply()
    {
        GameScene.ToLobby();
        GameScene.server.Push("NOTICE_PING", "[1]"); // the client answers the server's ping: no request of it
        bool? answered = null;
        WebSocketClient.instance.Report(7, ok => { answered = ok; return false; });
        WebSocketClient.instance.Report(8, null);

        Assert.True(GameScene.FramesUntil(() => answered != null && GameScene.server.Requests.Exists(r => r.json == "{\"id\":8}")));
        Assert.True(answered);
        var sent = GameScene.server.Requests.FindAll(r => r.cmd == "PLAYER_REPORT");
        Assert.Equal("{\"id\":7}", sent[sent.Count - 2].json);
        Assert.NotEqual(0, sent[sent.Count - 2].cid);
        Assert.Equal(("PLAYER_REPORT", 0, "{\"id\":8}"), sent[sent.Count - 1]);
        Assert.DoesNotContain(GameScene.server.Requests, r => r.cmd == "NOTICE_PING");
    }

    [Fact]
    public void AnErrorReplyCallsBackFalseAndAlertsUnlessTheCallbackTakesIt()
    {
        GameScene.ToLobby();
        var answers = new List<bool>();
        GameScene.server.NextReply("PLAYER_REPORT", "{\"error\":\"report-too-often\"}");
        WebSocketClient.instance.Report(7, ok => { answers.Add(ok); return false; });
        Assert.Equal(new[] { "report-too-often" }, GameScene.AwaitAlerts());

        GameScene.server.NextReply("PLAYER_REPORT", "{\"error\":\"report-too-often\"}");
        WebSocketClient.instance.Report(7, ok => { answers.Add(ok); return true; });
        Assert.True(GameScene.FramesUntil(() => answers.Count == 2));
        Assert.Empty(GameScene.AwaitAlerts(0));
        Assert.Equal(new[] { false, false }, answers);
    }

    [Fact]
    public void APushedNoticeRaisesItsEventAndItsStateReachesTheView()
    {
        GameScene.ToLobby();
        UILabel label = ResourceBar._instance.crystal_lbl;
        int crystal = Singleton<PlayerData>.Instance.crystal;
        GameScene.server.Push("NOTICE_CHARGE", "{\"data\":{\"charge_sender\":\"Ada\",\"add_crystal\":60},\"playerData\":{\"crystal\":" + (crystal + 60) + "}}");
        Assert.Equal(new[] { Localization.Format("gift-from", "Ada", "(c)60") }, GameScene.AwaitAlerts());
        Assert.Equal((crystal + 60).ToString(), label.text);

        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"crystal\":" + crystal + "}}");
        Assert.True(GameScene.FramesUntil(() => label.text == crystal.ToString()));
    }

    [Theory]
    [InlineData(4004, "60", "account-be-ban")]
    [InlineData(4010, "", "account-version")]
    [InlineData(4009, "", "kick-cheat")]
    [InlineData(4008, "", "server-maintain")]
    [InlineData(4005, "", null)]
    public void AServerCloseCodeEndsOnTheTitlePageWithItsAlert(int code, string reason, string alert)
    {
        GameScene.ToLobby();
        GameScene.server.Close((ushort)code, reason);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "StartPage"));
        Assert.Equal(alert == null ? new string[0] : new[] { alert }, GameScene.AwaitAlerts(alert == null ? 0.5 : 5));
        Assert.Equal(code == 4005, !AccountData.IsLogin);
    }

    [Fact]
    public void AnAbnormalCloseReconnectsAndLogsInAgain()
    {
        GameScene.ToLobby();
        int logins = 0;
        Action login = () => logins++;
        WebSocketClient.instance.onConnect += login;
        GameScene.server.Close(1011, "");
        Assert.True(GameScene.FramesUntil(() => logins == 1));
        WebSocketClient.instance.onConnect -= login;
        Assert.Equal("LobbyPage", MyPage.root.currentPage.name);
        Assert.Empty(GameScene.AwaitAlerts(0));
    }

    [Fact]
    public void AConnectionTheServerNeverAnswersTimesOutWithItsAlert()
    {
        GameScene.ToTitle();
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        WebSocketClient.instance.Connect("ws://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/", "", "", AccountData.UDID, "", "en", false, "", "{}");
        Assert.Equal(new[] { "connect-timeout" }, GameScene.AwaitAlerts(15));
        silent.Stop();
    }
}
