using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Job 1: from the title page to the lobby, as a guest or with an account of the server stand-in's account service.
public class StartAndAccountTests
{
    [Fact]
    public void AGuestLogsInFromTheTitlePageAndTheLobbyShowsThePlayer()
    {
        Localization.LoadCSV("KEY,English\nlv-display,Lv.{0}");
        StartPageRoot title = GameScene.ToTitle();
        Assert.True(title.btn_single_game.gameObject.activeInHierarchy);

        GameScene.Tap(title.selectorView.selectors[1].btn_login);
        RegisterWin choices = HUD.instance.FindObject<RegisterWin>();
        Assert.True(choices.btn_login.gameObject.activeInHierarchy && choices.btn_register.gameObject.activeInHierarchy);
        GameScene.Tap(choices.btn_guest);
        GameScene.Tap(title.loggedView.btn_start);

        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "LobbyPage"));
        PlayerBoard board = MyPage.root.currentPage.GetComponent<LobbyPage>().playerboard;
        Assert.Equal(("Rex", "Lv.10"), (board.name_txt.text, board.lv_txt.text));
        ResourceBar bar = ResourceBar._instance;
        Assert.Equal(("5300", "120", "8"), (bar.gold_lbl.text, bar.crystal_lbl.text, bar.crystal_chip_lbl.text));
    }

    [Fact]
    public void AnAccountLogsInWithItsPasswordNotWithAWrongOne()
    {
        StartPageRoot title = GameScene.ToTitle();
        LoginByAccount login = OpenAccountLogin(title);
        login.phone_input.value = "rex@example.com";
        login.password_input.value = "secret2";
        GameScene.Tap(login.ok_btn);
        Assert.Equal(new[] { "password-is-error" }, GameScene.AwaitAlerts());

        login.password_input.value = "secret1";
        GameScene.Tap(login.ok_btn);
        Assert.True(GameScene.FramesUntil(() => title.loggedView.gameObject.activeSelf));
        GameScene.Tap(title.loggedView.btn_start);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "LobbyPage"));
        Assert.Contains("\"session\":\"3c6e0b8a\"", GameScene.server.Requests.FindLast(r => r.cmd == "connect").json);
    }

    [Fact]
    public void ThreeWrongPasswordsLockTheAccountEvenForTheRightOne()
    {
        LoginByAccount login = OpenAccountLogin(GameScene.ToTitle());
        login.phone_input.value = "ada@example.com";
        login.password_input.value = "secret1";
        for (int i = 0; i < 3; i++)
        {
            GameScene.Tap(login.ok_btn);
            Assert.Equal(new[] { "password-is-error" }, GameScene.AwaitAlerts());
        }
        login.password_input.value = "secret2";
        GameScene.Tap(login.ok_btn);
        Assert.Equal(new[] { "password-error-out" }, GameScene.AwaitAlerts());
    }

    [Fact]
    public void ANewAccountRegistersByEmailWithTheCodeItReceives()
    {
        StartPageRoot title = GameScene.ToTitle();
        GameScene.Tap(title.selectorView.selectors[1].btn_login);
        RegisterWin choices = HUD.instance.FindObject<RegisterWin>();
        GameScene.Tap(choices.btn_register);
        LoginByAccount form = choices.loginByAccount;
        form.phone_input.value = "new@example.com";
        form.password_input.value = form.password_reinput.value = "hello9";
        GameScene.Tap(form.ok_btn);
        VerifyCodeWin code = HUD.instance.verifyCodeWin;
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("VerifyCodeWin")));
        code.smsCode_input.value = "000000";
        GameScene.Tap(code.ok_btn);
        Assert.Equal(new[] { "verified-code-error" }, GameScene.AwaitAlerts());
        code.smsCode_input.value = Code("new@example.com");
        GameScene.Tap(code.ok_btn);
        Assert.True(GameScene.FramesUntil(() => title.loggedView.gameObject.activeSelf));
        GameScene.Tap(title.loggedView.btn_start);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "LobbyPage"));
        Assert.Contains("\"account\":\"new@example.com\"", GameScene.server.Requests.FindLast(r => r.cmd == "connect").json);
    }

    // the code the account service sends to an address, as its owner reads it
    static string Code(string address)
    {
        return (string)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "codes.json")))[address];
    }

    static LoginByAccount OpenAccountLogin(StartPageRoot title)
    {
        GameScene.Tap(title.selectorView.selectors[1].btn_login);
        RegisterWin choices = HUD.instance.FindObject<RegisterWin>();
        GameScene.Tap(choices.btn_login);
        return choices.loginByAccount;
    }
}
