/*
 * Lets the player spend owned chat-paint items on one of the configured paint options. Refresh
 * runs on enable and after each successful use. It sorts the options, shows the owned count and
 * enables each use button whose cost is covered. OnClickUse maps the clicked button back to the
 * same sorted option and sends the use request, asking for confirmation first when a different
 * paint is still active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChatPaintWin : MonoBehaviour {
    public UILabel lbl_title;
    public UIButton btn_exit;
    public UISprite[] spr_color_arr;
    public UILabel[] lbl_cost_arr;
    public UIButton[] btn_use_arr;

    List<ChatPaintProperty> propertyList;

    void Awake() {
        btn_exit.onClick.Add(new EventDelegate(OnClickExit));
        foreach (var btn in btn_use_arr) {
            // Assignment replaces any earlier click handler on these buttons.
            UIEventListener.Get(btn.gameObject).onClick = OnClickUse;
        }
    }

    void OnEnable() {
        Refresh();
    }

    void Refresh() {
        var item = Singleton<PlayerData>.Instance.package.Find((ItemInfo obj) => { return obj.type == ItemType.ChatPaint; });
        int chatPaints = (item != null) ? item.num : 0;
        propertyList = new List<ChatPaintProperty>(Singleton<ChatPaintConfig>.Instance.chatPaintDic.Values);
        // Sorted on every refresh so that button i in OnClickUse matches the option shown at
        // position i.
        propertyList.Sort();
        // The first option must exist. Its time is divided by 2.4, rounded, then scaled by 0.1, so
        // a time of 240 shows as 10.
        lbl_title.text = string.Format("{0}({1})", Localization.Format("chat-paint-title", Mathf.RoundToInt((float)propertyList[0].time / 2.4f) * 0.1f), Localization.Format("owned-num", string.Format("(msg){0}", chatPaints)));

        // The cost and button arrays must be at least as long as the sprite array.
        for (int i = 0; i < propertyList.Count && i < spr_color_arr.Length; i++) {
            var prop = propertyList[i];
            var clr = MyUtils.GetColorFromCode((string)prop.color);
            spr_color_arr[i].color = clr;
            lbl_cost_arr[i].text = string.Format("(msg){0}", prop.cost);
            // With 5 owned, an option costing 3 is enabled and one costing 6 is not.
            btn_use_arr[i].isEnabled = chatPaints >= (int)prop.cost;
        }
    }

    void OnClickUse(GameObject go) {
        var index = Array.FindIndex(btn_use_arr, (UIButton btn) => { return btn.gameObject == go; });
        if (index < 0) { return; }
        var paint = Singleton<PlayerData>.Instance.package.Find((ItemInfo obj) => { return obj.type == ItemType.ChatPaint; });
        if (paint == null || paint.num <= 0) { return; }
        var prop = propertyList[index];
        var playerBuff = Singleton<PlayerData>.Instance.GetBuffer("chatpaint");
        SoundManager.PlaySFX("Sounds/sfx/decide");

        // The item is used directly when no paint buff exists, the buff has expired, or the same
        // paint is picked again; otherwise the player first confirms replacing it.
        if (playerBuff == null || Singleton<ServerData>.Instance.Now > playerBuff.expireTime || prop.id == playerBuff.id) {
            WebSocketClient.instance.UseItem(paint.id, prop.id.ToString(), (int)prop.cost, (bool s) => {
                if (s) {
                    Refresh();
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
                }
                return true;
            });
        } else {
            Alert.Init(Localization.Get("reset-chat-paint"), () => {
                WebSocketClient.instance.UseItem(paint.id, prop.id.ToString(), (int)prop.cost, (bool s) => {
                    if (s) {
                        Refresh();
                        Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
                    }
                    return true;
                });
            });
        }
    }

    void OnClickExit() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        gameObject.SetActive(false);
    }
}
