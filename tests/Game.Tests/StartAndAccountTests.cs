using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// From the title page to the lobby, as a guest or with an account of the server stand-in's account service.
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
        Environment.SetEnvironmentVariable("ELVIVIA_ACCOUNT_SCHEME", null); // by default over TLS, which the stand-in doesn't speak
        GameScene.Tap(login.ok_btn);
        Assert.Equal(new[] { "network-error" }, GameScene.AwaitAlerts());
        Environment.SetEnvironmentVariable("ELVIVIA_ACCOUNT_SCHEME", "http");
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
        LoginByAccount form = OpenAccountLogin(title, true);
        form.phone_input.value = "new@example.com";
        form.password_input.value = form.password_reinput.value = "hello9";
        GameScene.Tap(form.ok_btn);
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("VerifyCodeWin")));
        HUD.instance.verifyCodeWin.smsCode_input.value = "000000";
        GameScene.Tap(HUD.instance.verifyCodeWin.ok_btn);
        Assert.Equal(new[] { "verified-code-error" }, GameScene.AwaitAlerts());
        EnterCode("new@example.com");
        Assert.True(GameScene.FramesUntil(() => title.loggedView.gameObject.activeSelf));
        GameScene.Tap(title.loggedView.btn_start);
        Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "LobbyPage"));
        Assert.Contains("\"account\":\"new@example.com\"", GameScene.server.Requests.FindLast(r => r.cmd == "connect").json);
    }

    // Kim's account trusts a device of its data: this one is asked for a code once, then Kim resets the password
    [Fact]
    public void ANewDeviceIsTrustedWithACodeAndAForgottenPasswordIsResetWithAnother()
    {
        StartPageRoot title = GameScene.ToTitle();
        LoginWith(title, "secret3");
        EnterCode("kim@example.com");
        Assert.True(GameScene.FramesUntil(() => title.loggedView.gameObject.activeSelf));

        GameScene.Tap(title.loggedView.btn_logout);
        LoginByAccount login = OpenAccountLogin(title);
        GameScene.Tap(login.forgotPass_btn);
        login.phone_input.value = "kim@example.com";
        login.password_input.value = "secret4";
        GameScene.Tap(login.ok_btn);
        EnterCode("kim@example.com");
        Assert.True(GameScene.FramesUntil(() => title.loggedView.gameObject.activeSelf));

        GameScene.Tap(title.loggedView.btn_logout);
        LoginWith(title, "secret4");
        Assert.True(GameScene.FramesUntil(() => title.loggedView.gameObject.activeSelf));
        Assert.False(MyPage.HasPopup("VerifyCodeWin"));
    }

    // the settings' server list: the chosen server is saved, the client leaves the other and connects to it; its login notice
    // shows before the lobby
    [Fact]
    public void APlayerChoosesTheOtherServerAndReadsItsNoticeOnComingIn()
    {
        try
        {
            GameScene.ToLobby();
            GameScene.Tap(ResourceBar._instance.config_btn);
            GameScene.Tap(MyPage.root.currentPopup.GetComponent<SettingsWin>().servers_btn);
            GameServerListWin list = MyPage.root.currentPopup.GetComponent<GameServerListWin>();
            ServerCell[] cells = list.scroll_view.GetComponentsInChildren<ServerCell>();
            Assert.Equal(new[] { "city-1", "city-2" }, Array.ConvertAll(cells, c => c.name_txt.text));
            GameScene.Tap(cells[1]);
            Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "StartPage" && !WebSocketClient.instance.IsConnected));

            GameScene.server.NextReply("PLAYER_LOGIN", "{\"serverData\": {\"notice\": [\"Welcome to S2\", \"Maintenance at 5\"]}}");
            GameScene.Tap(MyPage.root.currentPage.GetComponent<StartPageRoot>().loggedView.btn_start);
            StartWin notice = HUD.instance.FindObject<StartWin>();
            Assert.True(GameScene.FramesUntil(() => notice.gameObject.activeSelf));
            Assert.Equal("Welcome to S2\n\nMaintenance at 5", notice.msg.text);
            Assert.Contains("\"serverTag\":\"S2\"", GameScene.server.Requests.FindLast(r => r.cmd == "connect").json);
            UICamera.Tap(notice.btn_ok);
            Assert.True(GameScene.FramesUntil(() => MyPage.root.currentPage.name == "LobbyPage"));
        }
        finally
        {
            PlayerPrefs.DeleteKey("GameServer"); // the other tests start on the first server
            GameScene.ToTitle();
        }
    }

    // a guest binds a phone from the activity window's bind cell (the profile's account tab), then sets a safety code
    [Fact]
    public void AGuestBindsAPhoneWithACodeAndSetsASafetyCode()
    {
        GameScene.ToTitle();
        LobbyPage lobby = GameScene.ToLobby();
        GameScene.Tap(Array.Find(lobby.GetComponentsInChildren<ActivityCell>(), c => c.GetButtonType() == ActivityCell.TopButtonType.TopActivity).icon_btn);
        GameScene.Tap(MyPage.root.currentPopup.GetComponent<BindAccountCom>().bind_account_cell.icon_btn);
        Transform tab = MyPage.root.currentPopup.GetComponentInChildren<BindAccountTab>().transform;
        GameScene.Tap(tab.Find("BindPhone"));
        BindAccountWin win = HUD.instance.FindObject<BindAccountWin>();
        win.account_txt.value = "1391234567";
        win.password_txt.value = "pw1234";
        GameScene.Tap(win.btn.transform);
        Assert.Equal(new[] { "phone-error" }, GameScene.AwaitAlerts());
        win.account_txt.value = "13912345678";
        GameScene.server.NextReply("PLAYER_BIND_ACCOUNT", "{\"accountData\": {\"phone\": \"13912345678\"}}");
        GameScene.Tap(win.btn.transform);
        EnterCode("13912345678");
        Assert.True(GameScene.FramesUntil(() => !win.gameObject.activeSelf));
        Assert.Contains("\"account\":\"13912345678\"", GameScene.server.Requests.FindLast(r => r.cmd == "PLAYER_BIND_ACCOUNT").json);
        Assert.True(AccountData.IsBinded);

        GameScene.Tap(tab.Find("SetSafetyCode"));
        GameScene.Tap(win.btn.transform);
        win.account_txt.value = "123456789";
        EnterCode("13912345678");
        Assert.Equal(new[] { "safety-code-length-limit" }, GameScene.AwaitAlerts());
        win.account_txt.value = "2468";
        GameScene.Tap(HUD.instance.verifyCodeWin.ok_btn);
        Assert.True(GameScene.FramesUntil(() => !win.gameObject.activeSelf));
        Assert.Equal("{\"safetyCode\":\"2468\",\"code\":\"375140\"}", GameScene.server.Requests.FindLast(r => r.cmd == "PLAYER_OPEN_SAFETY_CODE").json);
        GameScene.ToTitle();
    }

    // the forms' checks: an address's shape, the password rules, an account that exists, an empty code, the real-name id
    [Fact]
    public void TheFormsRefuseABadAddressPasswordOrCodeAndAShortId()
    {
        StartPageRoot title = GameScene.ToTitle();
        LoginByAccount form = OpenAccountLogin(title, true);
        foreach (var (account, password, again, alert) in new[] {
            ("ann@example", "hello9", "hello9", "email-error"), ("ann@example.com", "hello9", "hello8", "entered-password-differ"),
            ("ann@example.com", "", "", "password-error"), ("ann@example.com", "密码9", "密码9", "password-error-2"),
            ("kim@example.com", "hello9", "hello9", "email-bound") })
        {
            form.phone_input.value = account;
            form.password_input.value = password;
            form.password_reinput.value = again;
            GameScene.Tap(form.ok_btn);
            Assert.Equal(new[] { alert }, GameScene.AwaitAlerts());
        }
        form.phone_input.value = "ann@example.com";
        GameScene.Tap(form.ok_btn);
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("VerifyCodeWin")));
        GameScene.Tap(HUD.instance.verifyCodeWin.ok_btn);
        Assert.Equal(new[] { "verified-code-empty" }, GameScene.AwaitAlerts());

        // the real-name form, asked for once before a single game by this build's version (an earlier game may have passed it)
        title = GameScene.ToTitle();
        RealnameWin.isDone = false;
        GameScene.Tap(title.btn_single_game);
        RealnameWin realname = MyPage.root.currentPopup.GetComponent<RealnameWin>();
        realname.realname_txt.text = "Li Lei";
        realname.id_txt.text = "11010119900307001";
        GameScene.Tap(realname.btnOK);
        Assert.Equal("RealnameWin", MyPage.root.currentPopup.name);
        realname.id_txt.text = "110101199003070011";
        GameScene.Tap(realname.btnOK);
        Assert.Equal("BattleSingle", MyPage.root.currentPopup.name);
        MyPage.RootPopDown();
    }

    static void LoginWith(StartPageRoot title, string password)
    {
        LoginByAccount login = OpenAccountLogin(title);
        login.phone_input.value = "kim@example.com";
        login.password_input.value = password;
        GameScene.Tap(login.ok_btn);
    }

    // the code the account service sent to the address, as its owner reads it and types it in
    static void EnterCode(string address)
    {
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("VerifyCodeWin")));
        JObject codes = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "codes.json")));
        HUD.instance.verifyCodeWin.smsCode_input.value = (string)codes[address];
        GameScene.Tap(HUD.instance.verifyCodeWin.ok_btn);
    }

    // the login form, or the registration form (by e-mail: this device's language is no Chinese)
    static LoginByAccount OpenAccountLogin(StartPageRoot title, bool register = false)
    {
        GameScene.Tap(title.selectorView.selectors[1].btn_login);
        RegisterWin choices = HUD.instance.FindObject<RegisterWin>();
        GameScene.Tap(register ? choices.btn_register : choices.btn_login);
        return choices.loginByAccount;
    }
}
