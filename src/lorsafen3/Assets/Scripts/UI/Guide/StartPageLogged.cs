using UnityEngine;

/// <summary>
/// 开始界面的已登录视图: 进入游戏/选择服务器/切换账号
/// </summary>
public class StartPageLogged : MonoBehaviour {
    public UILabel lbl_nickname;
    public UIButton btn_start;
    public UIButton btn_server;
    public UILabel lbl_server;
    public UIButton btn_logout;

    private StartPageInfoIn curInfo;

    public StartPageRoot root {
        private get;
        set;
    }

    void Awake() {
        btn_start.onClick.Add(new EventDelegate(OnClickStart));
        btn_server.onClick.Add(new EventDelegate(OnClickServer));
        btn_logout.onClick.Add(new EventDelegate(OnClickLogout));
    }

    public void SetInfo(StartPageInfoIn info) {
        curInfo = info;
        gameObject.SetActive(true);
        lbl_nickname.text = info.nickname;
        btn_server.gameObject.SetActive(info.needServerSelector);
        RefreshServerFlag();
    }

    public void RefreshServerFlag() {
        string tag = GameServerListWin.ServerList != null ? GameServerListWin.GetServerTag(CloudNet.instance.gameServer) : null;
        lbl_server.text = string.IsNullOrEmpty(tag) ? Localization.Get("select-server") : Localization.Get(tag);
    }

    void OnClickStart() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        curInfo.entrance = "StartPageLogged";
        root.SetInfo(curInfo);
    }

    void OnClickServer() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootPopUp("GameServerListWin").GetComponent<GameServerListWin>().onComplete = RefreshServerFlag;
    }

    void OnClickLogout() {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        AccountData.Logout();
        root.SetInfo(new StartPageInfoIn(false, string.Empty, string.Empty));
    }
}
