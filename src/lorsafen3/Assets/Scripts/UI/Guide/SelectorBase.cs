using System;
using UnityEngine;

// 开始界面的一种登录/选服方式: 登录按钮打开登录方式窗口 (游客/账号/注册), 登录成功时回调 onLoginSuccess
public class SelectorBase : MonoBehaviour
{
    public UIButton btn_login;

    protected StartPageInfoIn info;
    protected Action<LoginInfoOut> onLoginSuccess;

    void Awake()
    {
        btn_login.onClick.Add(new EventDelegate(OnClickLogin));
    }

    public virtual void Initial(StartPageInfoIn info, Action<LoginInfoOut> onLoginSuccess)
    {
        this.info = info;
        this.onLoginSuccess = onLoginSuccess;
        gameObject.SetActive(true);
    }

    void OnClickLogin()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootPopUp("RegisterWin").GetComponent<RegisterWin>().onComplete = delegate {
            onLoginSuccess(new LoginInfoOut { isGuest = AccountData.IsGuestUser });
        };
    }
}
