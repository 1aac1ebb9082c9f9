using UnityEngine;

/// <summary>
/// 战斗中飘过的送礼广播
/// </summary>
public class GiftText : MonoBehaviour
{
    public UILabel text_lab;
    public UISprite icon_spr;

    public void Init(string msg, string icon)
    {
        text_lab.text = msg;
        icon_spr.spriteName = icon;
    }
}
