/*
 * Builds and runs a pooled modal message box under the HUD. The static Init overloads turn an
 * error code or a server key into localized text, take an Alert from the pool, fill the label,
 * size the window to the text, place the buttons and start an optional countdown. Awake wires OK,
 * cancel and close to handlers that run okAction or closeAction and then call Close, which returns
 * the object to the pool and asks the root page to refresh its current view. Update closes the box
 * when the countdown runs out.
 */
using System;
using UnityEngine;

public class Alert : MonoBehaviour
{
    public UILabel info_txt;
    public UISprite window;
    public UIButton btn_ok;
    public UIButton btn_cancel;
    public UIButton btn_close;
    public IconBase iconBase;

    public Action okAction;
    public Action closeAction;

    public string info_str;
    public bool countdownEnable;
    public DateTime countdownTime;

    public bool isLvUp;

    /// <summary>
    /// Maps a known numeric error code to its localized message; any other code returns null and
    /// shows nothing.
    /// </summary>
    public static Alert Init(int errCode)
    {
        switch (errCode)
        {
            case 4002:
                return Init(Localization.Get("kick-by-login"));
            case 4004:
                return Init(Localization.Get("account-be-ban"));
            case 4005:
                return Init(Localization.Get("account-verify-failed"));
            case 4006:
                return Init(Localization.Get("ping-too-fast"));
            case 4007:
                return Init(Localization.Get("reconnect"));
            case 4008:
                return Init(Localization.Get("server-maintain"));
            default:
                return null;
        }
    }

    public static Alert InitFromServer(string localizeKey, Action action = null, Action action2 = null, int countdown = 0)
    {
        string key = localizeKey;

        // A key of the form "name#arg" uses the part before the first '#' as the localization key
        // and the next part as the {0} argument, so "x#5" formats Localization.Get("x") with "5";
        // anything after a second '#' is ignored.
        if (localizeKey.Contains("#"))
        {
            string[] keySplit = localizeKey.Split('#');
            key = string.Format(Localization.Get(keySplit[0]), keySplit[1]);
        }
        else if (localizeKey.Equals("friend-needmore"))
        {
            // This key needs the current friend price inserted into its text.
            key = Localization.Format("friend-needmore", Grid.GetAFriendPrice());
        }
        else
        {
            key = Localization.Get(localizeKey);
        }
        return Init(key, action, action2, countdown);
    }

    public static Alert Init(string info, Action action = null, Action action2 = null, int countdown = 0,
        ItemInfo itemInfo = null)
    {
        // Without a HUD there is no parent to attach to, so no box is made and no sound plays.
        if (HUD.instance == null)
        {
            return null;
        }
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Alert alert = GameObjectPool.Instantiate<Alert>("Alert", HUD.instance.transform, Vector3.zero);
        // info_str keeps the plain message so Update can rebuild the label with the countdown
        // appended.
        alert.info_str = info;
        alert.info_txt.text = info;
        alert.okAction = action;
        alert.closeAction = action2;
        // Height is the label height plus 220, clamped to 270..500: a 100-high label gives 320, a
        // 20-high label gives 270.
        alert.window.height = Mathf.Max(270, Mathf.Min(alert.info_txt.height + 220, 500));

        if (itemInfo != null)
        {
            alert.iconBase.gameObject.SetActive(true);
            alert.iconBase.SetItemInfo(itemInfo);
            // With an item icon the margin grows to 300, still clamped to 270..500.
            alert.window.height = Mathf.Max(270, Mathf.Min(alert.info_txt.height + 300, 500));
        }
        else alert.iconBase.gameObject.SetActive(false);

        var pos = alert.btn_ok.transform.localPosition;
        var ncpos = alert.btn_cancel.transform.localPosition;
        pos.x = 0;
        // Both buttons sit 60 units above the window's bottom edge; for a 320-high window that is
        // -160 + 60 = -100. Only the OK button is recentred horizontally.
        pos.y = ncpos.y = alert.window.height / -2 + 60;
        alert.btn_ok.transform.localPosition = pos;
        alert.btn_cancel.transform.localPosition = ncpos;

        // The cancel button is hidden for every alert built here; the close button still routes to
        // onClickCancel.
        alert.btn_cancel.gameObject.SetActive(false);
        if (countdown > 0)
        {
            alert.countdownEnable = true;
            TimeSpan ts = new TimeSpan(0, 0, countdown);
            alert.countdownTime = DateTime.Now + ts;
        }
        else
        {
            alert.countdownEnable = false;
        }

        // Objects come from a pool, so flags left from a previous use are reset here.
        alert.isLvUp = false;
        return alert;
    }

    void Awake()
    {
        // Clearing first leaves each button with exactly one handler, whatever was set on it
        // before.
        btn_ok.onClick.Clear();
        btn_cancel.onClick.Clear();
        btn_close.onClick.Clear();
        EventDelegate.Add(btn_ok.onClick, onClickOK);
        EventDelegate.Add(btn_cancel.onClick, onClickCancel);
        EventDelegate.Add(btn_close.onClick, onClickCancel);
    }

    void Update()
    {
        if (countdownEnable)
        {
            // On expiry the box closes directly, so neither okAction nor closeAction runs.
            if (countdownTime <= DateTime.Now)
            {
                Close();
                return;
            }

            var cd = countdownTime - DateTime.Now;
            // Remaining time is cut to whole seconds and shown as hh:mm:ss; for example, 75.6
            // seconds left shows 00:01:15.
            info_txt.text = info_str + "\n" + new TimeSpan(0, 0, (int)cd.TotalSeconds).ToString();
        }
    }

    void onClickOK()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (okAction != null)
        {
            okAction();
        }
        Close();
    }

    void onClickCancel()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        if (closeAction != null)
        {
            closeAction();
        }
        Close();
    }

    public void Close()
    {
        // The object goes back to the pool rather than being destroyed.
        GameObjectPool.Recycle(gameObject);
        MyPage.root.NotifyCurrentView();
    }
}
