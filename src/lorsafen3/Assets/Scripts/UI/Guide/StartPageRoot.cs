/*
 * Drives the start screen: it wires the single-player, settings and hidden debug buttons, plays
 * the title music and decides which login view to show. On entry it clears the view with
 * SetInfo(null) and requests a server path if none is known yet. On success it may look up an
 * account, and then ShowViewDetial feeds the current StartPageInfoIn back into SetInfo. SetInfo
 * either hides both login views, shows the logged-in view, shows the selector, or goes straight to
 * the lobby. curInfo is the state shared by these callbacks, and a forced-upgrade notification
 * reruns the same path with needVersionUpgrade set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// 开始游戏界面
/// </summary>
public class StartPageRoot : MonoBehaviour {
    public UISprite spr_title;
    public UILabel lbl_version;
    public UILabel lbl_healthyGaming;
    public UIButton btn_single_game;
    public UIButton btn_setting;

    public UIButton btn_click;
    /// <summary>
    /// Tap counter for the hidden debug toggle; ClickCheck lowers it once per second.
    /// </summary>
    private int clickNum;

    public StartPageSelector selectorView;
    public StartPageLogged loggedView;

    /// <summary>
    /// The last info passed to SetInfo, kept so relocalizing and later callbacks can redraw the
    /// same state.
    /// </summary>
    private StartPageInfoIn  curInfo;

    private static StartPageRoot _instance;

    public static StartPageRoot instance {
        get {
            // Looked up through the HUD on first access and cached afterwards.
            if (_instance == null)
                _instance = HUD.instance.FindObject<StartPageRoot>();
            return _instance;
        }
    }

    /// <summary>
    /// Set in Awake when there is no saved session and none of the listed channel flags is on.
    /// Cleared once an account lookup finishes or fails, or on a forced upgrade.
    /// </summary>
    private bool needTry2FindAccount;

    public UISprite spr_single_game;

    void Awake() {
        Singleton<LoginHelper>.Instance.Initial();

        selectorView.root = this;
        loggedView.root = this;

        btn_click.onClick.Add(new EventDelegate(ClickClickBtn));
        btn_setting.onClick.Add(new EventDelegate(OnClickSetting));
        btn_single_game.onClick.Add(new EventDelegate(OnClickSingleGame));
        spr_single_game = btn_single_game.GetComponent<UISprite>();

        spr_title.spriteName = (Localization.language == "中文") ? "title_cn" : "title";

        lbl_healthyGaming.gameObject.SetActive(BuildSettings.instance.IsChinese);
        Localization.onLocalize += OnLocalize;
        WebSocketClient.instance.onConnect += OnConnect;

        // Starts after one second and repeats every second to decay the debug tap counter.
        InvokeRepeating("ClickCheck", 1.0f, 1.0f);

        var setting = BuildSettings.instance;
        needTry2FindAccount = string.IsNullOrEmpty(AccountData.Session) && !(setting.MiPay_Enabled || setting.M4399_Enabled || 
            setting.OPPO_Enabled || setting.VIVO_Enabled);
    }

    void OnDestroy() {
        Localization.onLocalize -= OnLocalize;
    }
    void OnLocalize() {
        // Redraws only while visible, refreshing the title sprite and the current info so text
        // follows the new language.
        if (gameObject.activeInHierarchy) {
            spr_title.spriteName = (Localization.language == "中文") ? "title_cn" : "title";
            if( curInfo != null ) {
                SetInfo( curInfo );
            }
        }
    }

    void OnEnter() {
        PlayBGM();
        RefreshVersion();
        SetInfo( null );
        // The single-player button is hidden while the server path request is pending. If the
        // request fails, shouldGetServerPath becomes false so later entries skip the request until
        // a success sets it back.
        if (!CloudNet.instance.hasServerPath && shouldGetServerPath)
        {
            btn_single_game.gameObject.SetActive(false);
            CloudNet.GetServerPath(OnGetServerPathSuccess, delegate {
                shouldGetServerPath = false;
                btn_single_game.gameObject.SetActive(true);
            }, true);
        }
	}

    void OnEnable()
    {
        SoundManager.onClassicChanged = PlayBGM;
        NotificationCenter.Instance.AddListener(NotificationID.FORCE_UPGRADE_APP, OnForceUpgradeApp);
    }

    void OnDisable()
    {
        NotificationCenter.Instance.RemoveListener(NotificationID.FORCE_UPGRADE_APP, OnForceUpgradeApp);
    }

    public void SetInfo( StartPageInfoIn info ) {
        curInfo = info;
        // && binds tighter than ||, so both login views are hidden when there is no info, when no
        // upgrade is pending and no server data exists, or when multi mode is off. In each case
        // the single-player button takes the server button's place at full size.
        if (info == null || (!info.needVersionUpgrade && !CloudNet.instance.hasServerData || !BraneVioConfig.Multi)) {
            selectorView.gameObject.SetActive(false);
            loggedView.gameObject.SetActive(false);
            SetOfflineButtonSize(true);
            btn_single_game.transform.localPosition = loggedView.btn_server.transform.localPosition;
            return;
        }
        if( info.isLogged ) {
            // A logged-in player goes straight to the lobby when coming from the selector without
            // needing a server choice, or when coming from the logged view. Otherwise the logged
            // view is shown.
            if((info.entrance.Equals("StartPageSelector") && !info.needServerSelector) || info.entrance.Equals("StartPageLogged")) {
                SetOfflineButtonSize(false, false);
                EnterLobby(info.isGuest);
            } else {
                selectorView.gameObject.SetActive(false);
                loggedView.SetInfo(info);
                SetOfflineButtonSize(false, false);
            }
        } else {
            //空角色界面
            btn_single_game.transform.localPosition = loggedView.btn_server.transform.localPosition;
            loggedView.gameObject.SetActive(false);

            selectorView.SetInfo(info);
            // The single-player button stays large only when the selector shows none of its
            // sub-views.
            SetOfflineButtonSize(!selectorView.active);
        }
    }

    /// <summary>
    /// 单机模式的间距修改
    /// </summary>
    void SetOfflineButtonSize(bool isLarge, bool changePos = true)
    {
        // Falls back to the button's own sprite when the field is empty.
        if (spr_single_game == null)
        {
            spr_single_game = btn_single_game.gameObject.GetComponent<UISprite>();
        }
        // Large is 444×122 in white, small is 424×102 in grey 0.71. The position moves to y -200
        // or -107 only when changePos is true.
        if (isLarge)
        {
            spr_single_game.width = 444;
            spr_single_game.height = 122;
            btn_single_game.defaultColor = Color.white;
            spr_single_game.color = Color.white;
            if (changePos)
            {
                spr_single_game.transform.localPosition = new Vector3(0f, -200f, 0f);
            }
            
        }
        else
        {
            spr_single_game.width = 424;
            spr_single_game.height = 102;
            Color grayColor = new Color(0.71f, 0.71f, 0.71f);
            btn_single_game.defaultColor = grayColor;
            spr_single_game.color = grayColor;
            if (changePos)
            {
                spr_single_game.transform.localPosition = new Vector3(0f, -107f, 0f);
            }
        }
    }

    /// <summary>
    /// 打开单机模式，默认的游戏
    /// </summary>
    void OnClickSingleGame() {
        // When UpgradeTest returns true, the click does nothing else.
        if (CloudNet.UpgradeTest("99.9"))
            return;
        SoundManager.PlaySFX("Sounds/sfx/decide");

        if (BraneVioConfig.ShowAds) {
            AdBridge.instance.init(BraneVioConfig.GetString("ads", string.Empty));
        }

        // An unfinished battle tutorial takes priority, then real-name verification, and only then
        // does the single-player battle page open.
        if (TutorialManager.Instance.GetUnfinishedTutorial(TutorialManager.CONDITION_BATTLE) != null) {
            //进入战斗前提示新手引导
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_CHECK, TutorialManager.CONDITION_BATTLE);
        }
        //实名认证
        else if (BraneVioConfig.ShowRealname && !RealnameWin.isDone) {
            MyPage.RootPopUp("RealnameWin");
        } else {
            MyPage.RootPopUp("BattleSingle");
        }
        // Requests a missing server path in the background with no failure handler, so a failure
        // here leaves shouldGetServerPath unchanged.
        if( !CloudNet.instance.hasServerPath ) {
            CloudNet.GetServerPath(OnGetServerPathSuccess, null, false);
        }
    }

    /// <summary>
    /// 打开设置界面
    /// </summary>
    void OnClickSetting() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootPopUp("SettingsWin");
    }

    void ClickCheck() {
        // Never goes below zero.
        if (clickNum > 0) {
            clickNum--;
        }
    }

    void ClickClickBtn() {
        clickNum++;
        // ClickCheck removes one tap per second, so the ten taps must come faster than that decay.
        // Reaching ten resets the counter and sets both debug flags to the same new value.
        if (clickNum == 10) {
            clickNum = 0;
            HUD.instance.debugUI = AdBridge.instance.debugUI = !AdBridge.instance.debugUI;
        }
    }

    void PlayBGM() {
        SoundManager.PlayBGM("Sounds/bgm/" + (SoundManager.isClassic ? "sd_title" : "01-main-theme"), 2f);
    }

    void RefreshVersion() {
        lbl_version.text = MyUtils.GetVersionText();
    }

    /// <summary>
    /// createUser carries info.isGuest from SetInfo. Ads are set up, the device id is stored and
    /// the tutorial is reset before the game-server list loads and the HUD connects.
    /// </summary>
    void EnterLobby(bool createUser) {
        if (BraneVioConfig.ShowAds) {
            AdBridge.instance.init(BraneVioConfig.GetString("ads", string.Empty));
        }
        AccountData.Device = AccountData.UDID;

        TutorialManager.Instance.Reset();

        GameServerListWin.LoadGameServer();

        HUD.instance.DoConnect(createUser);
    }

    private bool shouldGetServerPath = true;
    /// <summary>
    /// Success allows later path requests again. If an account lookup is needed it runs first, and
    /// the view is shown from OnAccountUpdate or from the error handler; an error clears the flag
    /// so the lookup is not retried.
    /// </summary>
    void OnGetServerPathSuccess() {
        shouldGetServerPath = true;
        if (needTry2FindAccount)
        {
            CloudNet.FindAccount(OnAccountUpdate, delegate (string err)
            {
                needTry2FindAccount = false;
                ShowViewDetial();
            });
        }
        else
        {
            ShowViewDetial();
        }
    }

    void OnAccountUpdate(string data) {
        needTry2FindAccount = false;
        // The reply must contain "id", "session" and "nickname"; "openid" is optional.
        var dic = JsonConvert.DeserializeObject<IDictionary<string, object>>(data);
        AccountData.Account = Convert.ToString(dic["id"]);
        AccountData.Session = Convert.ToString(dic["session"]);
        PlayerData.nickname2 = Convert.ToString(dic["nickname"]);
        if (dic.ContainsKey("openid"))
        {
            var openId = Convert.ToString(dic["openid"]);
            PurchaseBridge.openId = openId;
        }
        // 自动登陆 则创建“假的”、不需要玩家操作的info
        if (curInfo == null) {
            // SetInfo stores this info in curInfo, so ShowViewDetial below works on it.
            var info = new StartPageInfoIn(AccountData.IsLogin,PlayerData.nickname2,string.Empty);
            SetInfo(info);
        } else {
            // 否则 刷新登陆信息实时状态
            curInfo.isLogged = AccountData.IsLogin;
            curInfo.nickname = PlayerData.nickname2;
        }
        ShowViewDetial();
    }

    private void ShowViewDetial() {
        // Restores the button that OnEnter may have hidden.
        btn_single_game.gameObject.SetActive(true);

        // Automated test runs force a logged-in guest entering through "StartPageLogged", which
        // makes SetInfo go straight to the lobby.
        if (HUD.instance.isAutoTest) {
            curInfo.isGuest = true;
            curInfo.isLogged = true;
            curInfo.entrance = "StartPageLogged";
        }
        SetInfo(curInfo);
        // 如果显示登陆界面 刷新下已经设置过的服务器名字
        if (BraneVioConfig.Multi && curInfo != null && curInfo.isLogged && curInfo.needServerSelector)
            loggedView.RefreshServerFlag();
    }

    void OnForceUpgradeApp(Notification no)
    {
        if (no.id != NotificationID.FORCE_UPGRADE_APP)
            return;
        // Creates info when there is none so the flag can be set. needVersionUpgrade keeps SetInfo
        // from hiding the views for lack of server data, and clearing needTry2FindAccount makes
        // the success path show the view at once.
        if (curInfo == null)
            curInfo = new StartPageInfoIn(AccountData.IsLogin, PlayerData.nickname2, string.Empty);
        curInfo.needVersionUpgrade = true;
        needTry2FindAccount = false;
        OnGetServerPathSuccess();
    }


    void OnConnect() {
        // The connect event is ignored while a game with a room is running; otherwise the HUD
        // returns to the lobby.
        if (DFE.instance.gameRunning && Singleton<PlayerData>.Instance.playingRoom != null)
        {
        }
        else {
            HUD.instance.GotoLobby();
        }
    }

    //调试代码
    void OnGUI() {
        // Shown only while the hidden toggle is on. The account button logs out, the next two
        // delete all saved preferences or one key, and the last two call Android application
        // methods by name.
        if (HUD.instance.debugUI) {
            //debug account code
            if (GUI.Button(new Rect(0, 150, 320, 80), "device:" + AccountData.Device+"\naccount:" + AccountData.Account + " session: " + AccountData.Session + "\nchannel:" + BuildSettings.instance.Channel)) {
                AccountData.Logout();
            }

            //debug account code
            if (GUI.Button(new Rect(0, 250, 100, 50), "DeleteAll")) {
                PlayerPrefs.DeleteAll();
            }

            if (GUI.Button(new Rect(0, 300, 100, 50), "tChangeServer"))
            {
                PlayerPrefs.DeleteKey("Offline_2001");
            }

            if (GUI.Button(new Rect(0, 400, 100, 50), "Event")) {
                var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                var context = activity.Call<AndroidJavaObject>("getApplication");
                context.Call("trackEvent", "test");
            }

            if (GUI.Button(new Rect(0, 450, 100, 50), "Crash")) {
                var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                var context = activity.Call<AndroidJavaObject>("getApplication");
                context.Call("crash");
            }
        }
    }
}
