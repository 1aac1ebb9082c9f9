using UnityEngine;
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;


public class HUD : MonoBehaviour {
    private static HUD _instance;

    public bool isMatchRobot;
    public bool isAutoTest;
    public bool debugUI;
    public bool logcatEnabled;
    public bool isChinese = true;

    public SpeakerWin speaker_bar;

    public VerifyCodeWin verifyCodeWin;

    public GameObject[] gameObjectGroup;
    public GameObject[] gameObjectInitial;
    public GameObject[] gameObjectActiveAtOnce;

    private byte[] appSignature = new byte[] { 88, 1, 158, 174, 105, 254, 174, 218, 119, 133, 117, 248, 251, 34, 191, 108, 170, 1, 237, 139 };

    private List<String> _recordViewNames = new List<String>();
    private List<List<object>> _recordViewParams = new List<List<object>>();

    public static HUD instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<HUD>();
            }
            return _instance;
        }
    }

    public T FindObject<T>() {
        if (gameObjectGroup == null || gameObjectGroup.Length == 0) {
            return default(T);
        }
        foreach (GameObject gameObject in gameObjectGroup) {
            T target = gameObject.GetComponent<T>();
            if (target != null) {
                return target;
            }
        }
        return default(T);
    }

    void Awake() {
        bool isAppSignatureOk = MobileNative.CheckAppSignature(appSignature);
        bool isAppDebuggable = MobileNative.IsAppDebuggable();
        if (!isAppSignatureOk || isAppDebuggable) {
            Application.Quit();
            return;
        }
        if (debugUI) {
            Debug.LogFormat("CheckAppSignature: {0}", isAppSignatureOk);
            Debug.LogFormat("IsAppDebuggable: {0}", isAppDebuggable);
        }

        debugUI = Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor;

        WebSocketClient.instance.onConnect += OnConnect;
        WebSocketClient.instance.onConnectFailed += OnDisconnect;
        WebSocketClient.instance.onEnlist += OnEnlist;
        WebSocketClient.instance.onUnlist += OnUnlist;
        WebSocketClient.instance.onNoticeWin += OnNoticeWin;
        WebSocketClient.instance.onSeasonOver += OnSeasonOver;
        WebSocketClient.instance.onMatchingJoin += OnJoinPrivate;
        WebSocketClient.instance.onCharge += OnCharge;

        RoomClient.instance.onLeaveRoom += OnLeaveRoom;
        DFE.instance.onLeaveGame += LeaveGame;
        DFE.instance.onClearUIRecord += ClearUIRecord;
        DFE.instance.onRecordUIPage += RecordUIPage;
        AdBridge.onShowAd += OnAdBridgeEvnet;
        AdBridge.onAdComplete += OnAdBridgeEvnet;

        Singleton<MyABTest>.Instance.Initial();

        MyPage.root = GetComponent<MyPage>();
        foreach (GameObject page in gameObjectGroup) {
            GameObjectPool.Recycle(page);
            MyPage.root.pages.Add(page.name, page);
        }

        for (int i = 0; i < gameObjectInitial.Length; i++) {
            gameObjectInitial[i].SetActive(true);
            gameObjectInitial[i].SetActive(false);
        }

        foreach (GameObject gameObject in gameObjectActiveAtOnce) {
            gameObject.SetActive(true);
        }
    }

    void Start() {
        InitLanguage();
        GotoTitle();

        speaker_bar.gameObject.SetActive(true);
        MobileNative.ClearLocalNotifications();
        GameCamera.instance.gameObject.SetActive(false);
    }

    void InitLanguage() {
        Dictionary<SystemLanguage, string> languageMap = new Dictionary<SystemLanguage, string>();
        languageMap.Add(SystemLanguage.English, "English");
        languageMap.Add(SystemLanguage.Chinese, "中文");
        languageMap.Add(SystemLanguage.ChineseSimplified, "中文");
        languageMap.Add(SystemLanguage.ChineseTraditional, "中文");
        languageMap.Add(SystemLanguage.Spanish, "Español");
        languageMap.Add(SystemLanguage.German, "Deutsch");
        languageMap.Add(SystemLanguage.French, "Français");
        languageMap.Add(SystemLanguage.Italian, "Italian");
        languageMap.Add(SystemLanguage.Indonesian, "Indonesian");
        languageMap.Add(SystemLanguage.Vietnamese, "Tiếng Việt");
        languageMap.Add(SystemLanguage.Russian, "Русский язык");//俄语
        languageMap.Add(SystemLanguage.Romanian, "Română");
        if (!PlayerPrefs.HasKey("Language") || PlayerPrefs.GetString("Language") == string.Empty) {
            Debug.Log(Application.systemLanguage.ToString());
            Localization.language = languageMap.ContainsKey(Application.systemLanguage) ? languageMap[Application.systemLanguage] : "English";
        }
    }

    void OnAdBridgeEvnet(string actionId, string label) {
        if (label.Contains("Complete")) {
            string adType = label.Replace("Complete", string.Empty);
            MyTracking.instance.Event("AdsTotal", actionId, 1, new List<object> { "adtype", adType });
        } else {
            MyTracking.instance.Event("AdsTotal", actionId, 0, new List<object> { "adtype", label });
        }
    }

    void OnNoticeWin(NoticeWin.NoticeType type, IDictionary<string, string> data) {
        NoticeWin.Show(type, data, false);
    }

    void OnSeasonOver() {
        Singleton<ServerData>.Instance.isSeasonOver = true;
        Singleton<ServerData>.Instance.lastTimeFetchGlobal = new DateTime(0);
        Singleton<ServerData>.Instance.lastTimeFetchLocal = new DateTime(0);
        Singleton<ServerData>.Instance.lastTimeFetchAllKings = new DateTime(0);
        Singleton<ServerData>.Instance.lastTimeFetchGuild = new DateTime(0);
    }

    void OnConnect() {
        Loading.Reset();
        red_package_self = string.Empty;
    }

    void OnDisconnect(ushort code) {
        Loading.Hide();
        MyPage.RootPopClear();
        if (code == 4002 ||
            code == 4003 ||
            code == 4005) {
            AccountData.Logout();
        }
        Singleton<RoomData>.Instance.Reset();
        DFE.instance.LeaveGame(false);
        if (code == 4009) {
            Alert.Init(Localization.Get("kick-cheat"));
        }
    }

    void OnJoinPrivate() {
        MatchingData matchingData = Singleton<MatchingData>.Instance;
        if (matchingData.type != 6) {
            return;
        }
        instance.GotoRoom(matchingData.mode);
    }

    void OnLeaveRoom() {
        Singleton<RoomData>.Instance.Reset();
        Singleton<MatchingData>.Instance.Reset();
        DFE.instance.LeaveGame(true);
        MyPage.RootPopClear();
    }

    public void OnEnlist(int data) {
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ENLIST);

        if (DFE.instance.IsSingleMode()) {
            DFE.instance.LeaveGame(true);
        }

        MyPage.RootPopClear();
        MyPage.RootPopUp("ReadyWin");
        ReadyWin.UpdatePlay(data);
    }

    void OnUnlist() {
        MyPage.RootPopClear();
    }

    void OnCharge(IDictionary<string, object> data) {
        if (data.ContainsKey("charge_sender")) {
            if (data.ContainsKey("memberAt")) {
                Alert.Init(Localization.Format("gift-from", data["charge_sender"], Localization.Get("shop-membership1")));
            } else if (data.ContainsKey("add_crystal")) {
                Alert.Init(Localization.Format("gift-from", data["charge_sender"], "" + "(c)" + data["add_crystal"]));
            }
        }
    }

    public void DoConnect(bool createUser = false) {

        AdBridge.blockedVideoBridgeNames = BraneVioConfig.GetString("ads-v", string.Empty);
        if (string.IsNullOrEmpty(CloudNet.instance.gameServer)) {
            Alert.Init(Localization.Get("network-error"));
            return;
        }

        Loading.Show();

        string uuid = AccountData.Device;
        if (instance.isAutoTest) {
            string[] cmds = Environment.GetCommandLineArgs();
            if (cmds.Length > 1)
                uuid = cmds[1];
        }

        WebSocketClient.instance.Connect(CloudNet.instance.gameServer,
                                         AccountData.Account,
                                         AccountData.Session,
                                         uuid,
                                         Singleton<AccountData>.Instance.info,
                                         BuildSettings.instance.IsChinese ? "cn" : "en",
                                         createUser,
                                         GameServerListWin.GetServerTag(CloudNet.instance.gameServer),
                                         Singleton<ConfigManager>.Instance.GetVerifyData());
    }

    public void GotoTitle() {
        StartPageRoot root = MyPage.RootSwitchTo("StartPage").GetComponent<StartPageRoot>();
        if (root != null) {
            if (Singleton<LoginHelper>.Instance.isThirdPartyChannel) {
                Singleton<AccountData>.Instance.Reset();
            }

            StartPageInfoIn info = new StartPageInfoIn(AccountData.IsLogin, PlayerData.nickname2, string.Empty);
            root.SetInfo(info);
        }
    }

    public void GotoLobby() {
        if (!_instance.isAutoTest && !StartWin.isInit && Singleton<ServerData>.Instance.notice != null && Singleton<ServerData>.Instance.notice.Count > 0) {
            StartWin.Init(Singleton<ServerData>.Instance.notice);
            return;
        }

        MyPage.RootSwitchTo("LobbyPage");

        if (BuildSettings.instance.Channel.StartsWith("googleplay") ||
            BuildSettings.instance.Channel.StartsWith("appstore") ||
            BuildSettings.instance.Channel == "taptap") {
            MobileRating.Check();
        }

        PurchaseBridge.ProductClear();
        string packageName = BuildSettings.instance.BundleIdentifier.ToLower();
        foreach (ChargeConfig config in Grid.GetChargeConfig()) {
            if (config.device == "ios") continue;
            PurchaseBridge.ProductAdd(config.id, string.Format("{0}.{1}", packageName, config.name), config.title, config.price, config.charge, config.icon, config.desc, config.extra, config.shopped == 1);
        }

        if (!PurchaseBridge.isInit) {
            if (PlayerData.IsGm) {
                BuildSettings bs = BuildSettings.instance;
                if (bs.MyPay_Enabled || bs.OPPO_Enabled || bs.VIVO_Enabled) {
                    PurchaseBridge.ProductAdd(0, packageName + ".gold1", "shop-gold", 0.1f, 1, "charge_crystals1", "shop-free-gold", 0, true);
                } else if (bs.MiPay_Enabled || bs.M4399_Enabled) {
                    PurchaseBridge.ProductAdd(0, packageName + ".gold1", "shop-gold", 1.0f, 10, "charge_crystals1", "shop-free-gold", 0, true);
                }

            }
            PurchaseBridge.Init(CloudNet.instance.iapServer, CloudNet.instance.gameServer, BuildSettings.instance.BraneVioID);
        } else {
            PurchaseBridge.UpdateProducts();
        }

        PurchaseBridge.userId = Singleton<PlayerData>.Instance.id_str;
    }

    public void LeaveLobby() {
        WebSocketClient.instance.Disconnect(MyWebSocket.MyCloseStatusCode.Normal);
        GotoTitle();
    }

    public void GotoRoom(int mode) {
        MyPage.RootPopClear();
        RoomPage root = MyPage.RootSwitchTo("RoomPage").GetComponent<RoomPage>();
        if (root != null) {
            root.SetMode(mode);
        }
    }

    public void GotoGame() {
        MyPage.RootPopClear();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        MyPage.RootSwitchTo("IngamePage");
#if !UNITY_EDITOR
            if(!MobileNative.CheckAppSignature(appSignature) || MobileNative.IsAppDebuggable()){
                RoomClient.instance.ChangeMaster();
            }
#endif
    }

    public bool needGotoLobby = true;
    public void LeaveGame(bool showAd) {
        if (WebSocketClient.instance.IsConnected) {
            if (needGotoLobby)
                GotoLobby();
            if (HasUIRecord)
                ShowUIRecord();
        } else {
            if (showAd && BraneVioConfig.ShowOfflineAds) {
                ShowLeaveGameAds("AdsSingleGame");
            }
            GotoTitle();
        }
        needGotoLobby = true;
        ClearUIRecord();
    }

    public GameObject GotoResult() {
        GameObject result = MyPage.RootSwitchTo("ResultPage");
        return result;
    }

    public void ShowLeaveGameAds(string key, Action onComplete = null) {
        AdBridge.ShowRewardedVideo(key, onComplete);
    }

    public string red_package_self = string.Empty;
    #region  ui record
    public void RecordUIPage() {
        ClearUIRecord();
        string pageName = MyPage.root.currentPage.name;
        List<object> param = null;
        IReappear recod = MyPage.root.currentPage.GetComponent<IReappear>();
        if (recod != null) {
            param = recod.GetParameters();
        }
        _recordViewNames.Add(pageName);
        _recordViewParams.Add(param);
    }

    public void ShowUIRecord() {
        if (_recordViewNames.Count == 0)
            return;
        MyPage.RootPopClear();
        string pageName = _recordViewNames[0];
        List<object> param = _recordViewParams[0];
        GameObject page = MyPage.RootSwitchTo(pageName);
        if (page != null) {
            IReappear r = page.GetComponent<IReappear>();
            if (r != null) {
                r.Reappear(param);
            }
        }
        for (int i = 1; i < _recordViewNames.Count; i++) {
            pageName = _recordViewNames[i];
            param = _recordViewParams[i];
            page = MyPage.RootPopUp(pageName);
            if (page != null) {
                IReappear r = page.GetComponent<IReappear>();
                if (r != null) {
                    r.Reappear(param);
                }
            }
        }
    }

    public void ClearUIRecord() {
        _recordViewNames.Clear();
        _recordViewParams.Clear();
    }

    public bool HasUIRecord {
        get { return _recordViewNames.Count > 0; }
    }

    #endregion

    void OnGUI() {
        if (logcatEnabled && GUI.Button(new Rect(0, 400, 100, 50), "Send Logs")) {
            MobileNative.StopLogcat();
            MobileNative.SendLogcat();
            MobileNative.StartLogcat();
        }

        if (BuildSettings.instance.Channel == "test") {
            GUIStyle style = GUI.skin.GetStyle("label");
            style.fontSize = 14;
            style.alignment = TextAnchor.MiddleRight;
            GUI.Label(new Rect(Screen.width - 200, Screen.height - 20, 200, 20), MyUtils.GetVersionText(), style);
        }
    }
}
