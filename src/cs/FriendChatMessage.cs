/*
 * Builds friend-chat rows: FriendChatMessage sizes a bubble sprite to its text and returns the
 * bubble height, and copies the text to the clipboard after a two-second press. FriendTextMessage
 * sets a label and returns that label's height. Both override FriendMessageBase.Initial, which
 * takes an untyped object and returns a row height for the caller's layout.
 */
using UnityEngine;

public class FriendChatMessage : FriendMessageBase
{
    public UISprite bg_spr;
    public UILabel lbl_title;
    public UILabel chat_txt;

    public bool is_other = false;
    private GuildMessage crt_message;

    /// <summary>
    /// Time.time when the current press began; zero means no press is active, so Update only times
    /// while this is positive.
    /// </summary>
    private float pressTime;

    const int MIN_WIDTH = 154;
    const int MAX_WIDTH = 493;
	const int BOLDER_WIDTH = 55;

    void Awake()
    {
        UIEventListener.Get(bg_spr.gameObject).onPress += onPress;
    }

    void Update()
    {
        if (pressTime > 0f)
        {
            if (Time.time - pressTime > 2f)
            {
                // Reset before copying so the copy and the hint fire once per hold rather than
                // every frame after two seconds.
                pressTime = 0f;
                MobileNative.SetClipboard(chat_txt.text);
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_HINT_WORDS, new object[] { Localization.Get("copy-success") });
            }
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

    public override float Initial(object obj)
    {
        // Cast with as, so a non-ChatInfo argument yields null and the next line throws.
        ChatInfo info = obj as ChatInfo;
        float height = 0;

        // The title label is used only to measure the text's width and is then cleared. Example:
        // width 80 gives 135, raised to 154, so the text area is 99; width 600 gives 655, capped
        // at 493, so the text area is 438 and wraps.
        lbl_title.text = info.m;
        int width = lbl_title.width + BOLDER_WIDTH;
        lbl_title.text = string.Empty;
        int img_width1 = Mathf.Max(width, MIN_WIDTH);
        img_width1 = Mathf.Min(img_width1, MAX_WIDTH);
        bg_spr.width = img_width1;
        chat_txt.width = img_width1 - BOLDER_WIDTH;

        if (!is_other)
        {
            // For own messages the text's x is 16 minus the bubble width, so it moves with the
            // bubble's width.
            chat_txt.transform.localPosition = new Vector3(16 - img_width1, chat_txt.transform.localPosition.y, 0);
        }
        chat_txt.text = info.m;
		// Measured after the width and text are set, so the wrapped height is used; 36 is added
		// and the sum rounded up.
		bg_spr.height = Mathf.CeilToInt(chat_txt.localSize.y + 36);
		height = bg_spr.height;
        return height;
    }
}

public abstract class FriendMessageBase : MonoBehaviour
{
    public abstract float Initial(object obj);
}

public class FriendTextMessage : FriendMessageBase
{
    public UILabel content_txt;
    public override float Initial(object obj)
    {
        string info = obj as string;
        content_txt.text = info;
        float height = content_txt.height;
        return height;
    }
}
