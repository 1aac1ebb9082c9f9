/*
 * Shows one row of the mail list, with the title in the current language, a read or unread icon,
 * and a marker for an unclaimed bonus, all read from PlayerData.mailFlag for the mail's idle.
 * Clicking the row posts MAIL_SELECT. If the mail was unread when the row was last refreshed, the
 * click also tells the server it was read and redraws the row on success.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class MailCell : MonoBehaviour {
    public UILabel lblTitle;
    public UISprite sprMailIcon;
    public UISprite sprBonusIcon;
    MailInfo curInfo;
    bool isReadBefore;

    /// <summary>
    /// A hidden or unfilled row never matches. Otherwise rows match on idle alone.
    /// </summary>
    public bool IsThis(MailInfo info)
    {
        if (!gameObject.activeSelf || curInfo == null) return false;
        else return info.idle == curInfo.idle;
    }

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick = OnClickSelf;
    }

    public void Refresh(int state, MailInfo info)
    {
        curInfo = info;
        var flagDict = Singleton<PlayerData>.Instance.mailFlag;
        bool hasFlag = flagDict != null && flagDict.ContainsKey(info.idle);
        // A mail counts as read only when its flag entry has "read" set to true. A missing entry
        // or key counts as unread.
        bool isRead = hasFlag && flagDict[info.idle].ContainsKey("read") && flagDict[info.idle]["read"];
        bool hasBonus = !string.IsNullOrEmpty(info.bonus);
        bool isBonus = hasFlag && flagDict[info.idle].ContainsKey("bonus") && flagDict[info.idle]["bonus"];
        isReadBefore = isRead;
        var dictTitle = JsonConvert.DeserializeObject<IDictionary<string, string>>(info.title);
        // The title is JSON keyed by "cn" and "en". The "cn" text is used only when the language
        // is "中文".
        lblTitle.text = dictTitle[Localization.language == "中文"? "cn": "en"];
        sprMailIcon.spriteName = isRead? "mail_icon_read": "mail_icon_unread";
        // The bonus icon shows only when the mail has a bonus and its "bonus" flag is not yet set.
        sprBonusIcon.gameObject.SetActive(!isBonus && hasBonus);
    }

    public void SetSelect(bool select)
    {
        if (select)
        {
            lblTitle.gradientTop = MyUtils.GetColorFromCode("C8B296");
			lblTitle.gradientBottom = MyUtils.GetColorFromCode("986C45");
        }
        else
        {
            lblTitle.gradientTop = MyUtils.GetColorFromCode("82A8B7");
            lblTitle.gradientBottom = MyUtils.GetColorFromCode("62828E");
        }
    }

    void OnClickSelf(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.MAIL_SELECT, curInfo);

        //Mail Flag
        if (!isReadBefore)
        {
            WebSocketClient.instance.MailRead(curInfo.idle, (s) => {
                if (s) {
                    Refresh(0, curInfo);
                    return true;
                } else {
                    return false;
                }
            });
        }
    }
}
