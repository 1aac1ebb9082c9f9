/*
 * Drives the clan tab that shows the guild header, the player's signet count, the chat box and the
 * donate and chip-request buttons. Awake wires the buttons and the localization hook, Refresh
 * subscribes to guild notifications, and OnDisable unsubscribes from them, so each handler runs
 * only while the tab is active. Most notifications funnel into RefreshInfo, which re-reads
 * GuildData and PlayerData and rebuilds every label and button state. Update counts down the
 * request cooldown locally between server refreshes. Chat messages are fetched incrementally from
 * the id of the last cached message.
 */
using UnityEngine;
using System;

public class ClanChipTab : TabSubviewBase
{
    public ClanChatBox chat_box;

    public UIButton donate_btn;
    public UILabel donate_btn_txt;
    public UILabel clan_name_txt;
    public UILabel signet_num_txt;
    public UIButton request_btn;
    public UILabel notice_txt;

    public UILabel self_signet_num_txt;
    public UILabel guild_score_txt;

    public ClanSelectChip chip_view;

    /// <summary>
    /// Remaining chip-request cooldown in TimeSpan ticks (100 ns each). RefreshInfo reloads it from
    /// GuildData and Update counts it down.
    /// </summary>
    private long request_cooldown = 0;

    void Awake ()
    {
        donate_btn.onClick.Add (new EventDelegate (OnClickDonate));
        request_btn.onClick.Add (new EventDelegate (OnClickChipRequest));

        Localization.onLocalize += OnLocalize;
    }

    void OnDestroy ()
    {
        Localization.onLocalize -= OnLocalize;
    }

    void OnLocalize ()
    {
        // Skipped while the tab is hidden; Refresh calls RefreshLocalize again when the tab is
        // shown.
        if (gameObject.activeInHierarchy) {
            RefreshLocalize ();
        }
    }

    void Update ()
    {
        // Only counts while a cooldown is pending, so an expired cooldown rewrites the labels once
        // and then stops.
        if (request_cooldown > 0) {
            // Converts frame seconds to ticks, since one second is 10,000,000 ticks. A 0.016 s
            // frame subtracts 160,000 ticks.
            request_cooldown -= Mathf.RoundToInt (Time.deltaTime * 10000000);
            if (request_cooldown > 0) {
                System.TimeSpan ts = new System.TimeSpan (request_cooldown);
                // Shows the remaining time as h:mm:ss above the request caption. Whole days are
                // not part of this format.
                donate_btn_txt.text = string.Format ("{0}:{1:D2}:{2:D2}\n{3}", ts.Hours, ts.Minutes, ts.Seconds, Localization.Get ("request-card-btn", true));
            } else {
                donate_btn_txt.text = Localization.Get ("request-card-btn", true);
                // Cooldown has run out, so the request button is enabled again without waiting for
                // a server update.
                request_btn.isEnabled = true;
            }
        }

        // Runs every frame with false, while Refresh makes the same call once with true.
        GuildData.Instance.CheckDonateCard (false);
    }

    public override void Refresh ()
    {
        chat_box.box_panel.depth = 0;
        RefreshLocalize ();

        // These subscriptions are removed in OnDisable. Refresh is expected to run each time the
        // tab becomes visible.
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_MESSAGE, OnGetMessage);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_MESSAGE_LIST, OnGetMessageList);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_MESSAGE_CHANGE, OnMessageChanged);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_SIGNET, OnSignetChanged);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_NOTICE_CHANGED, OnNoticeChanged);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_SCORE_CHANGED, OnScoreChanged);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_LEVEL_CHANGED, OnLevelChanged);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_ADD_MEMBER, OnMemberChanged);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_DELETE_MEMBER, OnMemberChanged);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_MESSAGE_UPDATE, OnMessageUpdate);

        // Closes the chip picker whenever the tab is refreshed. OnClickChipRequest is the only
        // place here that opens it.
        chip_view.SetEnable (false);

        GuildData.Instance.CheckDonateCard (true);
        // Pulls new chat messages only when GuildData marks them as stale. GetMessage clears that
        // mark on success.
        if (GuildData.Instance.messageUpdate) {
            GetMessage ();
        }
    }

    void OnDisable ()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_MESSAGE, OnGetMessage);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_MESSAGE_LIST, OnGetMessageList);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_MESSAGE_CHANGE, OnMessageChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_SIGNET, OnSignetChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_NOTICE_CHANGED, OnNoticeChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_SCORE_CHANGED, OnScoreChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_LEVEL_CHANGED, OnLevelChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_ADD_MEMBER, OnMemberChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_DELETE_MEMBER, OnMemberChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_MESSAGE_UPDATE, OnMessageUpdate);
    }

    public void RefreshLocalize ()
    {
        RefreshInfo ();
        chat_box.Refresh (false);
    }

    void RefreshInfo ()
    {
        // Newlines are stripped so the header stays on one line. The level is drawn subscripted
        // and tinted using NGUI's inline markup.
        clan_name_txt.text = string.Format ("   {0} [sub][0079C1]{1}[-][-]", GuildData.Instance.name.Replace ("\n", string.Empty).Replace ("\r", string.Empty), Localization.Format ("lv-display", GuildData.Instance.level));
        signet_num_txt.text = string.Format ("(sig){0}", GuildData.Instance.signet);
        notice_txt.text = string.Format ("[c7d2dd]{0}[-]", GuildData.Instance.notice);

        self_signet_num_txt.text = string.Format ("(sig){0}\n{1}", PlayerData.Instance.guildSignet, Localization.Get ("donate-signet-btn", true));
        guild_score_txt.text = string.Format ("(score){0}", GuildData.Instance.score);

        // A config value of 0 means donating requires owned signets. Any other value keeps the
        // button enabled so OnClickDonate can offer a crystal exchange instead.
        int enable_sig = (int)Grid.GetGameConfig("feature_signet_crystal");
        if (enable_sig == 0) {
            donate_btn.isEnabled = PlayerData.Instance.guildSignet > 0;
        } else {
            donate_btn.isEnabled = true;
        }

        request_cooldown = GuildData.Instance.DonateRequestCooldown ();
        if (request_cooldown > 0) {
            // A TimeSpan's default text is hh:mm:ss, with a day prefix once a day or more remains.
            donate_btn_txt.text = string.Format ("{0}\n{1}", new System.TimeSpan (request_cooldown), Localization.Get ("request-card-btn", true));
            request_btn.isEnabled = false;
        } else {
            donate_btn_txt.text = Localization.Get ("request-card-btn", true);
            request_btn.isEnabled = true;
        }
    }

    void OnGetMessage (Notification no)
    {
        // Only messages of type 14 are pushed into the chat box here. When the sender is the local
        // player, the header is refreshed as well, because their own counters may have changed.
        if (no.infoLen > 0) {
            GuildMessage message = (GuildMessage)no.GetInfo (0);
            if (message.tp != 14) {
                return;
            }
            chat_box.PushMessage (message);
            if (message.tp == 14 && message.pi.Equals (PlayerData.Instance.id)) {
                RefreshInfo ();
            }
        }
    }

    void OnGetMessageList (Notification no)
    {
        if (no.infoLen > 0) {
            // The chat box keeps its scroll position while more messages are still pending.
            chat_box.Refresh (!GuildData.Instance.messageUpdate);
        }
    }

    void OnMessageChanged (Notification no)
    {
        // Stays false unless another player's type-14 message changed, so only the local player's
        // own updates reset the chat position.
        bool keep_position = false;
        if (no.infoLen > 0) {
            GuildMessage message = (GuildMessage)no.GetInfo (0);
            if (message.tp == 14) {
                if (message.pi.Equals (PlayerData.Instance.id)) {
                    RefreshInfo ();
                } else {
                    keep_position = true;
                }
            }
        }
        chat_box.Refresh (keep_position);
    }

    void OnSignetChanged (Notification no)
    {
        RefreshInfo ();
    }

    void OnScoreChanged (Notification no)
    {
        RefreshInfo ();
    }

    void OnLevelChanged (Notification no)
    {
        RefreshInfo ();
    }

    void OnMemberChanged (Notification no)
    {
        RefreshInfo ();
    }

    void OnMessageUpdate (Notification no)
    {
        GetMessage ();
    }

    void GetMessage ()
    {
        // Requests messages after the newest cached id, or from 0 when the cache is empty.
        int start = 0;
        if (GuildData.Instance.messageList.Count > 0) {
            start = GuildData.Instance.messageList [GuildData.Instance.messageList.Count - 1].id;
        }
        WebSocketClient.instance.GuildGetMessage (start, (s) => {
            if (s) {
                // Clears the stale mark only on success, so a failed fetch is retried on the next
                // Refresh or update notification.
                GuildData.Instance.messageUpdate = false;
            }
            return false;
        });
    }

    void OnNoticeChanged (Notification no)
    {
        RefreshInfo ();
    }

    void OnClickDonate ()
    {
        // Crystals needed per signet. The same rate caps the crystal branch and is passed as its
        // per-unit price.
        float exchange_rate = Grid.GetGameConfig ("signet_crystal_rate");
        // Owned signets are donated for gold, up to the full signet count. On success the labels
        // are re-read through RefreshInfo.
        if (PlayerData.Instance.guildSignet > 0) {
            SoundManager.PlaySFX ("Sounds/sfx/decide");
            var p = MyPage.RootPopUp ("DonateWin");
            var wi = p.GetComponent<DonateWin> ();
            float gold_reward = Grid.GetGameConfig ("signet_gold_reward");
            wi.Initial (Localization.Get ("donate-signet-btn", true), "(sig)", "(g)", gold_reward, PlayerData.Instance.guildSignet, 1, 1f, (num) => {
                WebSocketClient.instance.GuildSignet (false, num, (s) => {
                    if (s) {
                        RefreshInfo ();
                        return true;
                    }
                    return false;
                });
            });
        } else if (PlayerData.Instance.crystal > exchange_rate) {
            SoundManager.PlaySFX ("Sounds/sfx/decide");
            var p = MyPage.RootPopUp ("DonateWin");
            var wi = p.GetComponent<DonateWin> ();
            wi.Initial (Localization.Get ("donate-signet-btn", true), "(c)", "(sig)", exchange_rate, (int)(PlayerData.Instance.crystal / exchange_rate), 1, 0f, (num) => {
				PurchaseWin.Init2 (100004, Localization.Get ("donate-signet-btn", true), "(c)", num, null, null, null);
            });
        } else {
            // With neither signets nor enough crystals, confirming the alert asks the app to show
            // the charge screen.
            Alert.Init (Localization.Get ("not-enough-crystal", true), () => {
                Singleton<NotificationCenter>.Instance.Notify (NotificationID.SHOW_CHARGE);
            });
            return;
        }
    }

    void OnClickChipRequest ()
    {
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        // Re-parents the shared chip picker under this tab before showing it.
        chip_view.transform.SetParent (transform);
        chip_view.SetEnable (true);
    }
}
