/*
 * One row of a title list. Init sets the localized title name, or "none" for an index of 0 or
 * less, and highlights the background when it is the player's current title. A tap asks the server
 * to switch titles, and on success a CHANGE_TITLE notification makes every enabled cell recheck
 * its highlight.
 */
using UnityEngine;

public class TitleCell : MonoBehaviour {
    public UILabel title_txt;
    public UISprite bg_spr;
    public int titleIndex;

    void Awake() {
        UIEventListener.Get(bg_spr.gameObject).onClick = ClickSelf;
    }

    void OnEnable()
    {
        NotificationCenter.Instance.AddListener(NotificationID.CHANGE_TITLE, OnChangeTitle);
    }

    void OnDisable()
    {
        NotificationCenter.Instance.RemoveListener(NotificationID.CHANGE_TITLE, OnChangeTitle);
    }

    void OnChangeTitle(Notification no)
    {
        bg_spr.spriteName = (Singleton<PlayerData>.Instance.title == titleIndex) ? "title_bg" : "title_bg_dark";
    }

    public void Init(int index, int level = 1) {
        titleIndex = index;
        if (titleIndex > 0)
        {
            // Index 3 at level 2 uses the key "title3_2", wrapped in a yellow colour tag.
            title_txt.text = "[F0FB31]" + Localization.Get(string.Format("title{0}_{1}",titleIndex,level)) + "[-]";
        }
        else
        {
            title_txt.text = Localization.Get("none");
        }
        OnChangeTitle(null);
    }
    public void ClickSelf(GameObject go) {
        WebSocketClient.instance.ChangeTitle(titleIndex, s => {
            if (s)
            {
                NotificationCenter.Instance.Notify(NotificationID.CHANGE_TITLE);
                return true;
            }
            return false;
        });
    }
}
