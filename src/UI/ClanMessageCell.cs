/*
 * Holds the guild chat cell types, each laying itself out from a GuildMessage and returning its
 * height for the chat box. ClanChatMessage sizes a speech bubble to the text, copies the text
 * after a two-second press, and offers to join a room for invite messages. ClanDonateDetailMessage
 * shows a chip request's progress and the donors. ClanDonateMessage lets other members donate once
 * to a chip request and disables itself when the player runs out of that chip.
 */
using UnityEngine;

public class ClanChatMessage : ClanMessageBase
{
    public UISprite bg_spr;
    public UILabel lbl_title;
    public UILabel chat_txt;
    public bool is_other;
    public string room;
        
    const int MIN_WIDTH = 154;
    const int MAX_WIDTH = 582;
    const int BOLDER_WIDTH = 57;

    /// <summary>
    /// Time.time when the bubble was pressed, or 0 when not pressed. Update uses it to detect a
    /// long press.
    /// </summary>
    float pressTime = 0f;

    void Awake()
    {
        UIEventListener.Get(bg_spr.gameObject).onPress += onPress;
        UIEventListener.Get(bg_spr.gameObject).onClick += onClick;
    }

    void Update()
    {
        // After a hold of more than 2 s, the text is copied once. Resetting to 0 stops repeated
        // copies, and onPress clears it on release.
        if (pressTime > 0f && Time.time - pressTime > 2f)
        {
            pressTime = 0f;
            MobileNative.SetClipboard(chat_txt.text);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_HINT_WORDS, Localization.Get ("copy-success", true));
        }
    }

    void onPress(GameObject go, bool state)
    {
        if (state)
        {
            pressTime = Time.time;
        }
        else
        {
            pressTime = 0f;
        }
    }

    void onClick(GameObject go)
    {
        if (!string.IsNullOrEmpty (room)) {
            Alert.Init (string.Format ("{0} {1}", Localization.Get ("join-btn", true), room), delegate {
                WebSocketClient.instance.JoinPrivateMatch (room);
            }, () => {

            });
        }
    }

    public override float Initial (GuildMessage message)
    {
        float height= 0f;
        // Only invite messages carry a room, and their msg field is the room name.
        room = (message.tp == (int)GuildMessage.MessageType.Invite) ? message.msg : string.Empty;
        int title_size = lbl_title.fontSize;
        // The title label temporarily uses the chat font size to measure the message's natural
        // width, then its own size is restored.
        lbl_title.fontSize = chat_txt.fontSize;
        string msg = message.msg;
        if (!string.IsNullOrEmpty (room)) {
            msg = Localization.Format ("invite-member-to-room", room);
        }
        lbl_title.text = msg;
        int width = lbl_title.width + BOLDER_WIDTH;
        string member_name = message.pn.Replace ("\n", string.Empty).Replace ("\r", string.Empty);
        lbl_title.fontSize = title_size;
        lbl_title.text = (is_other) ? member_name : string.Empty;
        int title_width = BOLDER_WIDTH;
        // The width is clamped to between 154 and 582. For example, a measured 100 gives 157, and
        // 700 gives 582. The text area is 57 narrower than the box.
        int box_width = Mathf.Max (new int[] { title_width, width, MIN_WIDTH });
        box_width = Mathf.Min (box_width, MAX_WIDTH);
        bg_spr.width = box_width;
        chat_txt.width = box_width - BOLDER_WIDTH;
        if (!is_other) {
            // The player's own bubbles are shifted left by the box width.
            chat_txt.transform.localPosition = new Vector3 (16f - box_width, chat_txt.transform.localPosition.y, 0f);
        }
        chat_txt.text = msg;
        bg_spr.height = Mathf.CeilToInt (chat_txt.localSize.y + 36);
        // The padding is 36 around the text. Other players' messages add 26 for the sender-name
        // title.
        height = (is_other) ? bg_spr.height + 26 : bg_spr.height;
        return height;
    }
}

public class ClanDonateDetailMessage : ClanMessageBase
{
    public UILabel title_txt;
    public UILabel donate_txt;
    public UILabel donate_list;
    public IconBase chip_icon;
    public UISprite progress_bar;
    public UISprite spr_bg;

    public override float Initial(GuildMessage message)
    {
        float height = 0f;
        string member_name = message.pn.Replace ("\n", string.Empty).Replace ("\r", string.Empty);
        string donate_color = "[d2a26f]";
        string member_name_color = "[ff8e5c]";
        title_txt.text = string.Format ("{0}{1}[-]  {2}{3}[-]", member_name_color, member_name, donate_color, Localization.Get ("request-card-status", true));
        donate_txt.text = string.Format ("{0}/{1}", message.num, message.sc);
        // Both the text and the bar show donated count against requested count.
        progress_bar.fillAmount = (float)message.num / (float)message.sc;
        chip_icon.SetIconInfo ("herochip" + message.si, 1, IconBase.Shape.Square);
        donate_list.text = string.Empty;
        if (message.donate != null) {
            foreach (var pair in message.donate) {
                member_name = pair.Value.name.Replace("\n", string.Empty).Replace("\r", string.Empty);
                // Each name is prepended with a comma. The leading comma is removed below.
                donate_list.text += "," + member_name;
            }
        }
        if (donate_list.text.Length > 0) {
            donate_list.text = donate_list.text.Substring (1);
            // The background grows with the donor list, otherwise it stays at 126.
            spr_bg.height = (int)Mathf.Max (105f, donate_list.height + 126);
        } else {
            spr_bg.height = 126;
        }
        height = spr_bg.height;
        return height;
    }
}

public class ClanDonateMessage : ClanMessageBase
{
    public UIButton donate_btn;
    public UILabel title_txt;
    public UILabel donate_txt;
    public IconBase chip_icon;
    public UISprite progress_bar;

    GuildMessage crt_message;
    UILabel lbl_agree;

    void Awake()
    {
        donate_btn.onClick.Clear();
        donate_btn.onClick.Add(new EventDelegate(OnClickDonate));
        lbl_agree = donate_btn.GetComponentInChildren<UILabel>();
    }

    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.HERO_INFO_CHANGED, OnNotifyChipChanged);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.HERO_INFO_CHANGED, OnNotifyChipChanged);
    }

    public override float Initial (GuildMessage message)
    {
        float height = 0f;
        crt_message = message;
        string member_name = message.pn.Replace ("\n", string.Empty).Replace ("\r", string.Empty);
        string donate_color = "[49c5e9]";
        string member_name_color = "[bce7e6]";        
        // The player's own request uses a different pair of colors.
        if (message.pi == PlayerData.Instance.id) {
            donate_color = "[d2a26f]";
            member_name_color = "[ff8e5c]";
        }
        title_txt.text = string.Format ("{0}{1}[-]  {2}{3}[-]", member_name_color, member_name, donate_color, Localization.Get ("request-card-status", true));
        donate_txt.text = string.Format ("{0}/{1}", message.num, message.sc);
        progress_bar.fillAmount = (float)message.num / (float)message.sc;
        chip_icon.SetIconInfo ("herochip" + message.si, 1, IconBase.Shape.Square);
        donate_btn.defaultColor = Color.white;
        int donate_amt = 0;
        if (message.donate != null && message.donate.ContainsKey(PlayerData.Instance.id)) {
            donate_amt = message.donate [PlayerData.Instance.id].amt;
        }
        // Enabled only for someone else's request, when the player has not donated to it yet and
        // owns that hero with at least one chip.
        donate_btn.isEnabled = (PlayerData.Instance.id != message.pi) && (donate_amt < 1) && (PlayerData.Instance.heroList.ContainsKey(message.si) && PlayerData.Instance.heroList [message.si].chip > 0);
        if (donate_btn.isEnabled) {
            lbl_agree.effectColor = new Color (0.113f, 0.344f, 0.1523f);
        } else {
            lbl_agree.effectColor = new Color (0.26f, 0.26f, 0.26f);
        }
        // Fixed row height, independent of the content.
        height = 115f;


        return height;
    }

    void OnNotifyChipChanged(Notification no)
    {
        Debug.Log ("Notified");
        if (crt_message == null) return;
        // Only ever disables, when chips of the requested hero run out. Re-enabling waits for the
        // next Initial.
        if (donate_btn.isEnabled && PlayerData.Instance.heroList.ContainsKey(crt_message.si) && PlayerData.Instance.heroList [crt_message.si].chip <= 0) {
            donate_btn.isEnabled = false;
            lbl_agree.effectColor = new Color (0.26f, 0.26f, 0.26f);
        }
    }

    void OnClickDonate ()
    {
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        // The donation is addressed by the requester's player id.
        WebSocketClient.instance.GuildDonate (crt_message.pi, null);
    }
}
