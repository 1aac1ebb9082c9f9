using System;
using UnityEngine;

// 开始界面的一种登录/选服方式, 登录成功时回调 onLoginSuccess
public class SelectorBase : MonoBehaviour
{
    protected StartPageInfoIn info;
    protected Action<LoginInfoOut> onLoginSuccess;

    public virtual void Initial(StartPageInfoIn info, Action<LoginInfoOut> onLoginSuccess)
    {
        this.info = info;
        this.onLoginSuccess = onLoginSuccess;
        gameObject.SetActive(true);
    }
}
