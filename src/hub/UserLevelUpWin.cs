using UnityEngine;

/// <summary>
/// 玩家升级弹窗
/// </summary>
public class UserLevelUpWin : MonoBehaviour
{
    public UILabel lbl_from;
    public UILabel lbl_to;
    public UIButton btn_ok;

    void Awake()
    {
        btn_ok.onClick.Add(new EventDelegate(OnClickOK));
    }

    public void Init(int fromLV, int toLV)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        lbl_from.text = Localization.Format("lv-display", fromLV);
        lbl_to.text = Localization.Format("lv-display", toLV);
    }

    void OnClickOK()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown("UserLevelUpWin");
    }
}
