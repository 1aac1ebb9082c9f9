using System;
using UnityEngine;

/// <summary>
/// 送礼确认: 说明与价格, "不再提示"勾选
/// </summary>
public class GiftConfirmView : MonoBehaviour
{
    public IconBase icon;
    public UILabel text_txt;
    public UILabel cost_txt;
    public UIToggle hint_toggle;
    public UIButton ok_btn;
    public UIButton cancel_btn;

    private Action onConfirm;

    void Awake()
    {
        ok_btn.onClick.Add(new EventDelegate(OnClickOK));
        cancel_btn.onClick.Add(new EventDelegate(OnClickCancel));
    }

    public void Show(int itemID, string text, string cost, Action onOK)
    {
        gameObject.SetActive(true);
        icon.SetIconInfo("item" + itemID);
        text_txt.text = text;
        cost_txt.text = cost;
        hint_toggle.value = false;
        onConfirm = onOK;
    }

    void OnClickOK()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        gameObject.SetActive(false);
        if (onConfirm != null)
        {
            onConfirm();
        }
    }

    void OnClickCancel()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        gameObject.SetActive(false);
    }
}
