using System;
using UnityEngine;

/// <summary>
/// 通用输入弹窗: 确定时把自己交给回调(由回调决定是否关闭), 取消时关闭
/// </summary>
public class InputWin : MonoBehaviour
{
    public UILabel title_txt;
    public UIInput content_txt;
    public UIButton btn_ok;
    public UIButton btn_cancel;

    Action<InputWin> okAction;
    Action<InputWin> cancelAction;

    public static InputWin Init(string title, string content, UIInput.InputType inputType, Action<InputWin> action, Action<InputWin> action2)
    {
        InputWin win = MyPage.RootPopUp("InputWin").GetComponent<InputWin>();
        win.title_txt.text = title;
        win.content_txt.inputType = inputType;
        win.content_txt.value = content;
        win.okAction = action;
        win.cancelAction = action2;
        return win;
    }

    void Awake()
    {
        btn_ok.onClick.Add(new EventDelegate(OnClickOK));
        btn_cancel.onClick.Add(new EventDelegate(OnClickCancel));
    }

    void OnClickOK()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (okAction != null)
        {
            okAction(this);
        }
    }

    void OnClickCancel()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown(string.Empty);
        if (cancelAction != null)
        {
            cancelAction(this);
        }
    }
}
