/*
 * Shows the detail panel for the selected mail: localized title and body, time to expiry, sender
 * line, and then one of three controls: vote toggles, a reward list or a delete button. While
 * enabled it collects vote results pushed through WebSocketClient.onMailVote, keyed by mail id.
 * FindVote uses them to replace a "vote:N" marker in the body. The Get and Delete buttons post
 * notifications for other views to act on.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class MailContent : MonoBehaviour {
    public UILabel lblTitle;
    public UILabel lblContent;
    public UILabel lblExpire;
    public UILabel lblFrom;
    public RewardCom rewards;
    public UIToggleGroup uitoggleGroup;
    public UIButton btnVote;
    public UIButton btnGet;
    public UIButton btnDelete;
    public UIScrollView scrollview;

    MailInfo curInfo;
    string curMailId;
    /// <summary>
    /// Maps a mail id string to the vote results for that mail, read from the onMailVote JSON.
    /// </summary>
    Dictionary<string, Dictionary<string, int>> voteDict = new Dictionary<string, Dictionary<string, int>>();

    void Awake()
    {
        this.btnVote.onClick.Clear();
        this.btnGet.onClick.Clear();
        this.btnDelete.onClick.Clear();
        this.btnVote.onClick.Add(new EventDelegate(OnClickVote));
        this.btnGet.onClick.Add(new EventDelegate(OnClickGet));
        this.btnDelete.onClick.Add(new EventDelegate(OnClickDelete));
    }

    void OnEnable()
    {
        WebSocketClient.instance.onMailVote += OnMailVote;
    }

    void OnDisable()
    {
        if (WebSocketClient.instance)
        {
            WebSocketClient.instance.onMailVote -= OnMailVote;
        }
    }

    /// <summary>
    /// Each push replaces the whole result set for each mail id it contains and keeps results for
    /// the other mails.
    /// </summary>
    void OnMailVote(object obj)
    {
        var dictData = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, int>>>(obj.ToString());
        foreach (var item in dictData)
        {
            voteDict[item.Key] = item.Value;
        }
    }

    public void Refresh(int state, MailInfo info)
    {
        gameObject.SetActive(true);
        curInfo = info;
        curMailId = info.idle.ToString();
        var dictTitle = JsonConvert.DeserializeObject<IDictionary<string, string>>(info.title);
        var dictContent = JsonConvert.DeserializeObject<IDictionary<string, string>>(info.content);
        lblTitle.text = dictTitle[Localization.language == "中文"? "cn": "en"];
        lblContent.text = dictContent[Localization.language == "中文"? "cn": "en"];
        // Shows the time left between the parsed expiry and the server's current time.
        lblExpire.text = Localization.Format("coupon-expire", DataParser.GetLeftTime(DataParser.ParseDateTime(info.expire) - Singleton<ServerData>.Instance.Now));
        // NGUI colour tags: the sender line is in one colour, with the sender's name in another
        // colour inside it.
        lblFrom.text = string.Format("[537982]{0}[-]", Localization.Format("mail-from", string.Format("[4ece08]{0}[-]", Localization.Get("elvivia-official", true))));

        this.scrollview.panel.ResetAnchors ();
        this.scrollview.panel.UpdateAnchors ();
        this.scrollview.ResetPosition();

        // FindVote must run after lblContent is set, because it rewrites that label's text.
        int voteCount = this.FindVote(lblContent);
        uitoggleGroup.SetCount(voteCount);
        rewards.SetReward(info.bonus);
        bool hasVote = voteCount > 0? true: false;
        // True when the mail has a vote and no results have been received for it yet. This decides
        // whether the voting toggles are shown.
        bool isVoted = hasVote && !voteDict.ContainsKey(curMailId);
        var flagDict = Singleton<PlayerData>.Instance.mailFlag;
        // True when any flag entry exists for the mail. Only then are its "bonus" flag read.
        bool isRead = flagDict != null && flagDict.ContainsKey(info.idle);
        bool hasBonus = !string.IsNullOrEmpty(info.bonus);
        bool isBonus = isRead && hasBonus && flagDict[info.idle].ContainsKey("bonus") && flagDict[info.idle]["bonus"];
        bool isCanBonus = hasBonus && !isBonus;

        // Only one control shows: vote toggles while no vote results exist, otherwise rewards
        // while a bonus is unclaimed, otherwise the delete button.
        uitoggleGroup.gameObject.SetActive(isVoted);
        rewards.gameObject.SetActive(isCanBonus && !isVoted);
        btnDelete.gameObject.SetActive(!isCanBonus && !isVoted);
    }

    /// <summary>
    /// Finds "vote:" in the label, reads the single character after it as the number of options,
    /// and replaces that six-character marker with the vote results, or with nothing if there are
    /// none. Example: "...vote:3" returns 3.
    /// </summary>
    int FindVote(UILabel lbl)
    {
        int voteCount = 0;
        string txt = lbl.text;
        string subVote = string.Empty;
        int voteIdx = txt.IndexOf("vote:", StringComparison.Ordinal);
        if (voteIdx > 0)
        {
            subVote = txt.Substring(voteIdx, 6);
            voteCount = int.Parse(subVote.Substring(subVote.Length - 1));
            string voteText = string.Empty;
            if (voteDict.ContainsKey(curMailId))
            {
                foreach (var item in voteDict[curMailId])
                {
                    voteText = voteText + Localization.Format("mail_vote_result", item.Key, item.Value.ToString()) + "  ";
                }
            }
            lbl.text = txt.Replace(subVote, voteText);
        }
        return voteCount;
    }

    public void SetEmpty()
    {
        gameObject.SetActive(false);
    }

    void OnClickDelete()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.MailDelete(curInfo.idle, (s) => {
            if (s) {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.MAIL_DELETE, curInfo);
                return true;
            } else {
                return false;
            }
        });
    }

    void OnClickGet()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.MailBonus(curInfo.idle, (s) => {
            if (s) {
                Refresh(0, curInfo);
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.MAIL_GET_BONUS, curInfo);
                return true;
            } else {
                return false;
            }
        });
    }

    void OnClickVote()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The toggle index starts at 0 and the vote sent starts at 1, so the first toggle sends
        // option 1.
        WebSocketClient.instance.MailVote(curInfo.idle, uitoggleGroup.curIndex + 1, (s) => {
            if (s) {
                Refresh(0, curInfo);
                return true;
            } else {
                return false;
            }
        });
    }
}
