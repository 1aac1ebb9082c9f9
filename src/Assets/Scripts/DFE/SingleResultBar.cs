/*
 * Drives the bottom bar of the match result view. Show sets up the continue/restart button,
 * refreshes the ad cooldown and the times limit, and, when both local checks pass, asks the server
 * through WebSocketClient whether an extra bonus is available. The reply handler then shows or
 * hides the bonus button and, on a win, slides the bar in. Clicking the bonus button rewards VIP
 * players (no_ad right) at once, or plays a rewarded video first; the reward then requests the
 * bonus from the server and, on a win, leaves the game. While the bar is enabled, bring-to-front
 * notifications pause or resume the bonus effect.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 比赛结果用的底栏
/// </summary>
public class SingleResultBar : MonoBehaviour
{
    private UIButton btnContinue;
    private UIButton btnExtraBonus;
    private UIWidget sprBar;
    private UIWidget sprBG;
    private UILabel lblContinue;
    private UILabel lblBonus;
    private ParticleVector pvExtraBonus;
    private Transform effectNode;

    /// <summary>
    /// Both flags must be true before Show asks the server; the server reply then overwrites both.
    /// </summary>
    private bool isExtraRewardAvailable;
    private bool extraRewardTimesAvailable;

    /// <summary>
    /// Sent to the server as an int in OnRewarded.
    /// </summary>
    private ExtraBonusType crtBonusType;
    /// <summary>
    /// Decides whether continuing leaves the game (win) or restarts the entrance (loss).
    /// </summary>
    private bool isWin;

    private void Awake()
    {
        // Children are found by fixed paths; if the prefab hierarchy changes, Awake throws a
        // NullReferenceException.
        btnContinue = transform.Find("sprBar/btn_continue").GetComponent<UIButton>();
        btnExtraBonus = transform.Find("sprBar/btn_extra_bonus").GetComponent<UIButton>();
        lblContinue = btnContinue.transform.Find("Label_txt").GetComponent<UILabel>();
        lblBonus = btnExtraBonus.transform.Find("effectNode/text/Label_txt").GetComponent<UILabel>();
        sprBar = transform.Find("sprBar").GetComponent<UIWidget>();
        sprBG = transform.Find("sprBar/sprBG").GetComponent<UIWidget>();
        pvExtraBonus = btnExtraBonus.GetComponent<ParticleVector>();
        effectNode = pvExtraBonus.transform.Find("effectNode");
        // Handlers are added once in Awake, so enabling the bar again does not stack them.
        btnContinue.onClick.Add(new EventDelegate(OnClickRestart));
        btnExtraBonus.onClick.Add(new EventDelegate(OnClickExtraBonus));
    }

    private void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
    }

    private void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
        // Pairs with the subscription made in Show, so a hidden bar ignores late server replies.
        WebSocketClient.instance.onGetExtraBonusAvailiable -= onGetExtraBonusAvailiable;
    }

    public void Show(bool win)
    {
        isWin = win;
        gameObject.SetActive(true);
        btnContinue.gameObject.SetActive(!win);
        // The bonus button stays hidden until the server reply confirms it.
        SetExtraBonus(false);
        lblContinue.text = isWin ? Localization.Get("btn-continue") : Localization.Get("btn-restart");

        var isVip = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.no_ad);
        lblBonus.text = isVip ? Localization.Get("extra-bonus-title") : Localization.Format("free-gold-content", Localization.Get("extra-bonus-title"));

        // Cancels a ShowAnim that is still waiting from an earlier Show.
        StopAllCoroutines();

        crtBonusType = ExtraBonusType.Other;

        if (AdBridge.isVideoInterstitialReady || AdBridge.isRewardedVideoReady)
        {
            // Moves the bonus type to the enum member after Other when a video ad is ready; its
            // int value goes to GetExtraBonus.
            crtBonusType++;
        }

        // On a loss the bar slides in at once. On a win it slides in only after the server reply
        // confirms a bonus.
        if (!isWin) StartCoroutine(ShowAnim());

        _refreshBonusInfo();

        if (extraRewardTimesAvailable && isExtraRewardAvailable)
        {
            // Removing before adding keeps exactly one subscription, even when Show is called
            // repeatedly.
            WebSocketClient.instance.onGetExtraBonusAvailiable -= onGetExtraBonusAvailiable;
            WebSocketClient.instance.onGetExtraBonusAvailiable += onGetExtraBonusAvailiable;

            WebSocketClient.instance.HasExtraBonus(null);
        }
        if (DFE.instance.embattleBattle)
        {
            btnContinue.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Snaps the bar to the origin and re-evaluates the bar and background anchors. It then waits
    /// half a second and tweens up to y = 116 over 0.5 s.
    /// </summary>
    private IEnumerator ShowAnim()
    {
        transform.localPosition = Vector3.zero;

        //重设下参数
        sprBar.ResetAnchors();
        sprBar.UpdateAnchors();
        sprBG.ResetAnchors();
        sprBG.UpdateAnchors();

        yield return new WaitForSeconds(.5f);
        TweenPosition.Begin(gameObject, .5f, new Vector3(0f, 116f));
    }

    private void SetExtraBonus(bool isVisible)
    {
        btnExtraBonus.gameObject.SetActive(isVisible);
        // When shown, the particle effect plays, the BoxCollider is turned off and isEnabled is
        // set true. The layout is recomputed in both cases.
        if (isVisible) pvExtraBonus.Play();
        if (isVisible)
        {
            var col = btnExtraBonus.GetComponent<BoxCollider>();
            col.enabled = false;
            btnExtraBonus.isEnabled = true;
        }
        ResetButtonPos();
    }

    /// <summary>
    /// 重设两个按钮的位置
    /// </summary>
    private void ResetButtonPos()
    {
        var pos = btnContinue.transform.localPosition;
        // activeInHierarchy also depends on the parent; Show activates the bar first, so these
        // checks follow the buttons' own flags.
        if (btnExtraBonus.gameObject.activeInHierarchy)
        {
            if (btnContinue.gameObject.activeInHierarchy)//两个都存在
            {
                // Both buttons visible: bonus on the left at -140, continue on the right at 140,
                // keeping continue's current y and z.
                pos.x = -140f;
                btnExtraBonus.transform.localPosition = pos;
                pos.x = 140f;
                btnContinue.transform.localPosition = pos;
            }
            else
            {
                //留边中看
                pos.x = 0f;
                btnExtraBonus.transform.localPosition = pos;
            }
        }
        else
        {
            //留边中看
            pos.x = 0f;
            btnContinue.transform.localPosition = pos;
        }
    }

    private void onGetExtraBonusAvailiable(int hasExtra, int hasForce)
    {
        // The reply overrides the local checks. hasExtra != 0 sets the times flag, but the button
        // needs hasExtra > 0, so hasExtra = -1 still hides it.
        extraRewardTimesAvailable = hasExtra != 0;
        isExtraRewardAvailable = false;
        // Any one ready ad type is enough.
        var hasAllRewarded = AdBridge.isStaticInterstitialReady || AdBridge.isVideoInterstitialReady || AdBridge.isRewardedVideoReady;
        if (hasExtra > 0 && BraneVioConfig.ShowExtraBonus && hasAllRewarded)
        {
            isExtraRewardAvailable = true;
        }
        SetExtraBonus(isExtraRewardAvailable);
        if (isWin && isExtraRewardAvailable)
            StartCoroutine(ShowAnim());
    }

    /// <summary>
    /// VIP players read separate cooldown and max-times config keys. The cooldown is converted from
    /// seconds to ticks. Both flags are reset and then recomputed from the remaining ad uses, the
    /// config flag and ad readiness.
    /// </summary>
    private void _refreshBonusInfo()
    {
        var isVip = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.no_ad);
        var cd = isVip ? Grid.GetGameConfig("ads_vip_cooldown", 0f) : Grid.GetGameConfig("ads_cooldown", 0f);
        Singleton<CooldownHelper>.Instance.SetCooldown("Ads", MyUtils.Sec2Tick(cd));
        var tm = isVip ? Grid.GetGameConfig("ads_vip_bonus_time_max", 0) : Grid.GetGameConfig("ads_bonus_time_max", 0);
        Singleton<TimesLimitHelper>.Instance.SetMax("Ads", tm);
        var hasAllRewarded = AdBridge.isStaticInterstitialReady || AdBridge.isVideoInterstitialReady || AdBridge.isRewardedVideoReady;

        extraRewardTimesAvailable = false;
        isExtraRewardAvailable = false;
        if (Singleton<TimesLimitHelper>.Instance.HasTime("Ads"))
        {
            extraRewardTimesAvailable = true;
        }
        if (BraneVioConfig.ShowExtraBonus && hasAllRewarded)
        {
            isExtraRewardAvailable = true;
        }
    }

    /// <summary>
    /// Opens the FreeBonusWin popup. It picks tab 1 when sharing is enabled, else tab 3 when WeChat
    /// sharing is enabled, and otherwise leaves the popup's own initial tab.
    /// </summary>
    private void OnClickShare()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        var p = MyPage.RootPopUp("FreeBonusWin");
        var fb = p.GetComponent<FreeBonusWin>();
        if (fb != null)
        {
            if (BraneVioConfig.ShareEnable) fb.SetInitTab(1);
            else if (BraneVioConfig.WechatShareEnable) fb.SetInitTab(3);
        }
    }

    private void OnClickRestart()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        // A win records level progress before leaving the game; a loss restarts through
        // PveEntranceRecord.
        if (isWin)
        {
            //更上来张地图
            PveRecordHelper.LevelRecord();
            DFE.instance.LeaveGame(true);
        }
        else
        {
            Singleton<PveEntranceRecord>.Instance.Restart();
        }
    }

    private void OnClickExtraBonus()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        var isVip = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.no_ad);

        // Runs on both paths, so repeated taps within 2 seconds are ignored.
        StartCoroutine(DisableConfirm());

        if (isVip)
        {
            OnRewarded();
        }
        else
        {
            AdBridge.ShowRewardedVideo("AdsRewarded", OnRewarded);
        }
    }

    /// <summary>
    /// 防止误操作,屏蔽确认按钮
    /// </summary>
    /// <returns></returns>
    private IEnumerator DisableConfirm()
    {
        var col = btnExtraBonus.GetComponent<BoxCollider>();
        col.enabled = false;

        yield return new WaitForSeconds(2f);

        col.enabled = true;
    }

    /// <summary>
    /// Requests the bonus with the current type. On success it uses up one ad time and resets the
    /// ad cooldown. The button hides right away without waiting for the reply, and on a win the
    /// flow continues as if continue were clicked.
    /// </summary>
    private void OnRewarded()
    {
        WebSocketClient.instance.GetExtraBonus((int)crtBonusType, 0, s => {
            if (s)
            {
			    Singleton<TimesLimitHelper>.Instance.Use("Ads");
			    Singleton<CooldownHelper>.Instance.ResetCooldown("Ads");
            }
            return false;
        });

        SetExtraBonus(false);
        if (isWin)
        {
            OnClickRestart();
        }
    }

    private void OnViewBringToFront(Notification no)
    {
        // Info slot 0 must hold the page name as a string; the cast throws otherwise.
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT) return;

        var wpName = (string)no.GetInfo(0);

        // The bonus effect plays only while IngamePage is in front and is stopped behind other
        // views.
        if (wpName.Equals("IngamePage"))
        {
            if (btnExtraBonus.gameObject.activeInHierarchy)
            {
                effectNode.gameObject.SetActive(true);
                pvExtraBonus.Play();
            }
        }
        else
        {
            if (btnExtraBonus.gameObject.activeInHierarchy)
            {
                effectNode.gameObject.SetActive(false);
                pvExtraBonus.Stop();
            }
        }
    }
}
