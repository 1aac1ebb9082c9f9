/*
 * Shows the end-of-match result screen: win and lose titles, player rows, reward icons, an
 * experience or hr progress bar, and the continue, share, extra-bonus, strengthen and report
 * buttons. RefreshResult reads match state from DFE.instance, RoomData and PlayerData, fills the
 * widgets and starts AnimCoroutine, which plays the reward icons, then the bar fill, then the
 * extra-bonus button, in that order. Bonus eligibility is first computed from local ad limits in
 * _refreshBonusInfo and then overwritten by the server reply in onGetExtraBonusAvailiable. The
 * extra-bonus button appears only after both that reply has arrived and the animation has reached
 * its button step. Claiming a bonus first leaves the room, then requests the bonus from the server
 * and uses up a local ad allowance on success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResultPage : MonoBehaviour
{
    /// <summary>
    /// RefreshResult activates exactly one of node_win and node_lose, and sets localized text on
    /// its UILabel if it has one.
    /// </summary>
    public Transform node_win;
    public Transform node_lose;

    public ParticleVector bonus_btn_vfx;
    public UIGrid grid;
    /// <summary>
    /// Template that iconContainer clones for each reward icon.
    /// </summary>
    public IconBase tempRewardIcon; // prefab
    /// <summary>
    /// Pool of reward icons; after RefreshResult, UsingCount of them hold rewards and the rest are
    /// moved away.
    /// </summary>
    private ListContainer<IconBase> iconContainer;

    public UISprite spr_exp_bar;

    public Transform btn_continue;
    public Transform btn_extra_bonus;
    public Transform btn_share;
    public UILabel lbl_left_title;
    public UILabel lbl_right_title;

    public ResultPlayer player1;
    public ResultPlayer player2;
    public ResultPlayer player3;
    public ResultPlayer player4;
    public UILabel lbl_level;

    public UIButton btn_strengthen;
    public Transform pan_strengthen;

    public UIButton btn_report;

    /// <summary>
    /// The is* flags combine config switches with ad readiness, while the *TimesAvailable flags
    /// mean an allowance remains; a bonus path needs both to be true.
    /// </summary>
    private bool isForceRewardAvailable = false;
    private bool forceRewardTimesAvailable = false;
    private bool isExtraRewardAvailable = false;
    private bool extraRewardTimesAvailable = false;
    /// <summary>
    /// Sent to the server as an int by GetExtraBonus; chosen in OnEnter.
    /// </summary>
    private ExtraBonusType crtBonusType;

    /// <summary>
    /// Set once the server's availability reply arrives; ButtonProcess runs only after both this
    /// flag and hasShownExtraBonusBtn have become true, whichever happens second.
    /// </summary>
    private bool hasCheckExtraReward = false;
    private bool hasShownExtraBonusBtn = false;

    /// <summary>
    /// Particle child of the exp bar; RefreshResult recolours it and LateUpdate keeps it at the
    /// bar's fill edge.
    /// </summary>
    private ParticleVector exp_particle;

    /// <summary>
    /// Timeline entry id that ClearAnim removes from TimeLineMgr; empty means there is nothing to
    /// remove.
    /// </summary>
    private string timelineGuid;

    public Transform effectNode;

    private void Awake()
    {
        iconContainer = new ListContainer<IconBase>(tempRewardIcon, true, null);
        // The mid positions put each row's y halfway between its base y and player3's y, and are
        // used when only two rows show; for example, a base y of 100 and a player3 y of -100 give
        // a mid y of 0.
        _pos_result_player_1_base = player1.transform.localPosition;
        _pos_result_player_2_base = player2.transform.localPosition;
        float py = player3.transform.localPosition.y;
        _pos_result_player_1_mid = _pos_result_player_1_base;
        _pos_result_player_2_mid = _pos_result_player_2_base;
        _pos_result_player_1_mid.y = (py + _pos_result_player_1_base.y) * 0.5f;
        _pos_result_player_2_mid.y = (py + _pos_result_player_2_base.y) * 0.5f;

        _tween_share = btn_share.GetComponent<TweenPosition>();
        _tween_continue = btn_continue.GetComponent<TweenPosition>();
        _tween_extra_bonus = btn_extra_bonus.GetComponent<TweenScale>();

        // Taken from the bar's children, so a ParticleVector must exist under spr_exp_bar;
        // RefreshResult and LateUpdate dereference it without a null check.
        exp_particle = spr_exp_bar.GetComponentInChildren<ParticleVector>();

        btn_strengthen.onClick.Add(new EventDelegate(OnClickStrengthen));
        btn_report.onClick.Add(new EventDelegate(OnClickReport));
        UIEventListener.Get(btn_continue.gameObject).onClick += OnClickContinue;
        UIEventListener.Get(btn_extra_bonus.gameObject).onClick += OnClickExtraBonus;
        UIEventListener.Get(btn_share.gameObject).onClick += OnClickShare;
        // Subscribed once for the component's lifetime; OnRoomResult ignores events while the page
        // is hidden.
        WebSocketClient.instance.onRoomResult += OnRoomResult;
    }

    void OnEnter()
    {
        // Stops leftover coroutines and timeline entries from a previous showing before state is
        // reset.
        ClearAnim();

        _exp_addition = 0;
        pan_strengthen.gameObject.SetActive(false);
        btn_share.gameObject.SetActive(BraneVioConfig.WechatShareEnable || BraneVioConfig.ShareEnable);
        // The base type is Matching when matchmaking and Other otherwise; adding one moves to the
        // next declared ExtraBonusType member when a video ad is ready, so the enum's member order
        // matters.
        crtBonusType = ExtraBonusType.Other;
        if (DFE.instance.isMatching)
            crtBonusType = ExtraBonusType.Matching;
        if (AdBridge.isVideoInterstitialReady || AdBridge.isRewardedVideoReady)
            crtBonusType += 1;


        // These flags are reset on every entry so that stale values from an earlier match cannot
        // show the bonus button.
        isForceRewardAvailable = false;
        isExtraRewardAvailable = false;
        hasCheckExtraReward = false;
        hasShownExtraBonusBtn = false;

        _refreshBonusInfo();
        // The server is asked only when the local check allows some bonus; removing the handler
        // before adding it keeps repeated entries from registering it twice.
        if ((extraRewardTimesAvailable && isExtraRewardAvailable) ||
            (forceRewardTimesAvailable && isForceRewardAvailable))
        {
            WebSocketClient.instance.onGetExtraBonusAvailiable -= onGetExtraBonusAvailiable;
            WebSocketClient.instance.onGetExtraBonusAvailiable += onGetExtraBonusAvailiable;
            WebSocketClient.instance.HasExtraBonus(null);
        }

        // RefreshResult also starts the animation when a result is present.
        RefreshResult();

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
    }

    /// <summary>
    /// Undoes what OnEnter set up: it stops animations, removes the bring-to-front listener and
    /// drops the server bonus handler.
    /// </summary>
    void OnDisable()
    {
        ClearAnim();
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
        WebSocketClient.instance.onGetExtraBonusAvailiable -= onGetExtraBonusAvailiable;
    }

    void ClearAnim()
    {
        if (!string.IsNullOrEmpty(timelineGuid))
            MonoSingleton<ELVIVIA.TimeLine.TimeLineMgr>.Instance.Remove(timelineGuid);
        timelineGuid = string.Empty;
        StopAllCoroutines();
    }

    void OnRoomResult()
    {
        // Results that arrive while the page is hidden are skipped; the next OnEnter refreshes
        // from the stored data anyway.
        if (!gameObject.activeInHierarchy)
            return;
        RefreshResult();
        PlayAnim();
    }

    /// <summary>
    /// Replaces the locally computed extra and forced flags with the server's answer. A nonzero
    /// count means an allowance exists, but availability also needs a positive count, the config
    /// switch and a ready ad. For example, hasExtra = -1 gives times-available true and available
    /// false.
    /// </summary>
    private void onGetExtraBonusAvailiable(int hasExtra, int hasForce)
    {
        extraRewardTimesAvailable = !(hasExtra == 0);
        isExtraRewardAvailable = false;
        hasCheckExtraReward = true;

        bool hasVideo = AdBridge.isStaticInterstitialReady ||
          AdBridge.isVideoInterstitialReady || AdBridge.isRewardedVideoReady;
        if (hasExtra > 0 && BraneVioConfig.ShowExtraBonus && hasVideo)
                isExtraRewardAvailable = true;

        // If the animation already reached the button step while waiting for this reply, the
        // button is shown now instead.
        if (hasShownExtraBonusBtn && isExtraRewardAvailable)
            StartCoroutine(ButtonProcess());

        forceRewardTimesAvailable = !(hasForce == 0);
        isForceRewardAvailable = (hasForce > 0 && 
            BraneVioConfig.ShowForcedAds && hasVideo);
    }

    /// <summary>
    /// Applies the VIP or non-VIP cooldown and use limit for "Ads" from game config on every call,
    /// then derives the flags from those limits, the config switches and ad readiness. Forced-ad
    /// flags are considered only for non-VIP players when result-page forced ads are enabled.
    /// </summary>
    void _refreshBonusInfo()
    {
        bool vip = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.no_ad);
        float cooldownSec = vip ? Grid.GetGameConfig<float>("ads_vip_cooldown") : Grid.GetGameConfig<float>("ads_cooldown");
        Singleton<CooldownHelper>.Instance.SetCooldown("Ads", MyUtils.Sec2Tick(cooldownSec));

        int adTimesLimit = vip ? Grid.GetGameConfig<int>("ads_vip_bonus_time_max") : Grid.GetGameConfig<int>("ads_bonus_time_max");
        Singleton<TimesLimitHelper>.Instance.SetMax("Ads", adTimesLimit);

        bool hasVideo = AdBridge.isStaticInterstitialReady || 
            AdBridge.isVideoInterstitialReady || AdBridge.isRewardedVideoReady;
        extraRewardTimesAvailable = false;
        isExtraRewardAvailable = false;
        if (Singleton<TimesLimitHelper>.Instance.HasTime("Ads"))
            extraRewardTimesAvailable = true;
        if (BraneVioConfig.ShowExtraBonus && hasVideo)
            isExtraRewardAvailable = true;

        forceRewardTimesAvailable = false;
        isForceRewardAvailable = false;
        // Forced ads additionally require the "AdsForce" cooldown to have expired.
        if (!vip && Grid.hasResultPageForceAds)
        {
            if (Singleton<TimesLimitHelper>.Instance.HasTime("AdsForce"))
                forceRewardTimesAvailable = true;
            if (!Singleton<CooldownHelper>.Instance.InCooldown("AdsForce")
                && BraneVioConfig.ShowForcedAds && hasVideo)
                isForceRewardAvailable = true;
        }
    }

    void PlayAnim()
    {
        ClearAnim();
        StartCoroutine(AnimCoroutine());
    }

    /// <summary>
    /// Sequences the animations. With no icons it pauses 0.1s; otherwise it waits 0.3s per icon,
    /// covering RewardProcess's 0.2s stagger plus the last tween. For example, with 3 icons the
    /// last tween starts at 0.4s and the sequence continues at 0.9s.
    /// </summary>
    IEnumerator AnimCoroutine()
    {
        if (iconContainer.UsingCount <= 0)
        {
            yield return new WaitForSeconds(0.1f);
            PlayRewardAnim();
        }
        else
        {
            PlayRewardAnim();
            yield return new WaitForSeconds(0.3f * iconContainer.UsingCount);
        }

        if (_exp_addition > 0)
        {
            PlayEXPAnim();
            yield return new WaitForSeconds(0.4f);
        }

        // Reads the flag at this moment, so a server reply that arrived during the earlier steps
        // is taken into account.
        if (isExtraRewardAvailable)
        {
            PlayButtonAnim();
            yield return new WaitForSeconds(0.4f);
        }
    }


    /// <summary>
    /// Rebuilds every widget from the current match data and recomputes _exp_old, _exp_new and
    /// _exp_addition for the bar. In embattle modes the rows come from sync data, no exp is shown
    /// and report is hidden. Otherwise the rows come from RoomData and rewards are listed.
    /// </summary>
    void RefreshResult()
    {
        bool vs = DFE.instance.embattleLevels || DFE.instance.embattleBattle;
        int hero_lv_limit = (int)Grid.GetGameConfig("hero_level_limit");
        bool left_win = DFE.instance.isLeftWin;

        lbl_left_title.text = Localization.Get(left_win ? "result-win" : "result-lose");
        lbl_right_title.text = Localization.Get(left_win ? "result-lose" : "result-win");

        _exp_addition = 0;
        _exp_new = 0;
        _exp_old = 0;
        _is_hr_exp = false;

        bool win = false;
        // The row layout below depends on this count in every mode.
        int count = DFE.instance.playerSyncDataDic.Count;
        lbl_level.text = string.Empty;
        if (vs)
        {
            win = left_win;
            // In embattle modes old and new are equal, so _exp_addition stays 0 and the bar stays
            // hidden.
            _exp_old = Singleton<PlayerData>.Instance.exp;
            _exp_new = _exp_old;
            player1.InitFromSyncData(DFE.instance.GetPlayerSyncDataByPos(1));
            player2.InitFromSyncData(DFE.instance.GetPlayerSyncDataByPos(2));
            player3.InitFromSyncData(null);
            player4.InitFromSyncData(null);
            btn_report.gameObject.SetActive(false);
        }
        else
        {
            GameResult game_result = Singleton<RoomData>.Instance.myGameResult;
            win = game_result == null ? false : game_result.isWin;

            if (game_result != null)
            {
                // Hero hr takes priority over player exp when the result grants both.
                if (game_result.hr > 0)
                {
                    _is_hr_exp = true;
                    _exp_addition = game_result.hr;
                    // The hero's stored hr already includes this match, so the old value is the
                    // current value minus the gain, clamped at 0, and the gain is clamped to
                    // match. For example, hr 30 with a gain of 50 gives old 0 and addition 30.
                    HeroInfo hero = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
                    _exp_new = hero.hr;
                    _exp_old = _exp_new - _exp_addition;
                    _exp_old = _exp_old < 0 ? 0 : _exp_old;
                    _exp_addition = Mathf.Min(_exp_addition, _exp_new - _exp_old);
                    lbl_level.text = Localization.Format("hr-display", hero.hrLevel);
                }
                else if (game_result.exp > 0 && Singleton<PlayerData>.Instance.lv < hero_lv_limit)
                {
                    _exp_addition = game_result.exp;
                    _exp_new = Singleton<PlayerData>.Instance.exp;
                    _exp_old = _exp_new - _exp_addition;
                    _exp_old = _exp_old < 0 ? 0 : _exp_old;
                    _exp_addition = Mathf.Min(_exp_addition, _exp_new - _exp_old);
                    lbl_level.text = Localization.Format("lv-display", Singleton<PlayerData>.Instance.lv);
                }
                else
                {
                    _exp_old = Singleton<PlayerData>.Instance.exp;
                    _exp_new = _exp_old;
                }
            }
            // Expects RoomData.players to hold at least four entries.
            player1.Init(Singleton<RoomData>.Instance.players[0]);
            player2.Init(Singleton<RoomData>.Instance.players[1]);
            player3.Init(Singleton<RoomData>.Instance.players[2]);
            player4.Init(Singleton<RoomData>.Instance.players[3]);
            btn_report.gameObject.SetActive(true);
        }

        if (_is_hr_exp)
        {
            lbl_level.gradientBottom = MyUtils.GetColor(255, 0, 237, 255);
            spr_exp_bar.fillAmount = HeroHrPercent(_exp_old);
            spr_exp_bar.color = MyUtils.GetColor(184, 125, 246);
            // MainModule and MinMaxGradient are structs, so the colour is read, changed and
            // assigned back; assigning through main applies it to the particle system.
            var main = exp_particle.particles[0].main;
            var color = main.startColor;
            color.color = MyUtils.GetColor(114, 61, 255);
            main.startColor = color;
            main = exp_particle.particles[1].main;
            color = main.startColor;
            color.color = MyUtils.GetColor(157, 96, 246, 160);
            main.startColor = color;
        }
        else
        {
            lbl_level.gradientBottom = MyUtils.GetColor(179, 179, 179);
            spr_exp_bar.fillAmount = Singleton<PlayerData>.Instance.GetLvUpPercent(_exp_old);
            spr_exp_bar.color = MyUtils.GetColor(238, 226, 0);
            var main = exp_particle.particles[0].main;
            var color = main.startColor;
            color.color = Color.white;
            main.startColor = color;
            main = exp_particle.particles[1].main;
            color = main.startColor;
            color.color = MyUtils.GetColor(255, 220, 75, 160);
            main.startColor = color;
        }
        // The bar and level label show only when something was gained.
        spr_exp_bar.gameObject.SetActive(_exp_addition > 0);
        lbl_level.gameObject.SetActive(_exp_addition > 0);

        if (win)
        {
            node_win.gameObject.SetActive(true);
            node_lose.gameObject.SetActive(false);
            btn_strengthen.gameObject.SetActive(false);

            UILabel lbl = node_win.GetComponent<UILabel>();
            if (lbl != null)
                lbl.text = Localization.Get("result-win");
        }
        else
        {
            node_win.gameObject.SetActive(false);
            node_lose.gameObject.SetActive(true);
            btn_strengthen.gameObject.SetActive(true);

            UILabel lbl = node_lose.GetComponent<UILabel>();
            if (lbl != null)
                lbl.text = Localization.Get("result-lose");
        }

        // With two or fewer players, rows 1 and 2 move to the mid positions and rows 3 and 4 are
        // hidden.
        if (count <= 2)
        {
            player1.transform.localPosition = _pos_result_player_1_mid;
            player2.transform.localPosition = _pos_result_player_2_mid;
            player3.gameObject.SetActive(false);
            player4.gameObject.SetActive(false);
        }
        else
        {
            player1.transform.localPosition = _pos_result_player_1_base;
            player2.transform.localPosition = _pos_result_player_2_base;
            player3.gameObject.SetActive(true);
            player4.gameObject.SetActive(true);
        }

        // The continue and share tweens rewind here and play forward only in ButtonProcess.
        _tween_continue.ResetToBeginning();
        _tween_share.ResetToBeginning();
        btn_extra_bonus.gameObject.SetActive(false);

        // Reset, then PushReward for each reward, then UnifyRest moves the unused pooled icons out
        // of view.
        iconContainer.Reset();
        if (!vs)
        {
            GameResult game_result = Singleton<RoomData>.Instance.myGameResult;
            // Rewards are listed only for a win, in the order score, gold, exp, chest; the chest
            // key carries its level.
            if (game_result != null && game_result.isWin)
            {
                if (game_result.score > 0) PushReward("score", game_result.score);
                if (game_result.gold > 0) PushReward("gold", game_result.gold);
                if (game_result.exp > 0) PushReward("exp", game_result.exp);
                if (game_result.chest != null) PushReward("chest" + game_result.chest.level, 1);
            }
        }
        iconContainer.UnifyRest(MyUtils.MoveAway);
        // PlayAnim calls ClearAnim first, so a refresh restarts the sequence rather than
        // overlapping it.
        if (vs || Singleton<RoomData>.Instance.myGameResult != null)
        {
            PlayAnim();
        }
    }

    /// <summary>
    /// Leaves the game, and after leaving offers a forced ad when still connected, forced ads are
    /// enabled, the player lacks the glyphs_explore VIP right and the forced reward is available.
    /// </summary>
    void OnClickContinue(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Leave(()=>
        {
            if (WebSocketClient.instance.IsConnected && Grid.hasResultPageForceAds &&
                !Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.glyphs_explore) && 
                BraneVioConfig.ShowForcedAds && isForceRewardAvailable)
            {
                HUD.instance.ShowLeaveGameAds("AdsForce", OnRewardedByForceAds);
            }
        });
    }

    /// <summary>
    /// Disables the button's collider for two seconds to block repeat taps; no_ad VIP players claim
    /// the bonus directly without leaving or watching an ad first.
    /// </summary>
    void OnClickExtraBonus(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        bool vip = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.no_ad);
        StartCoroutine(DisableConfirm());
        if (vip)
        {
            OnRewarded();
        }
        else
        {
            Leave(()=>{AdBridge.ShowRewardedVideo("AdsRewarded", OnRewarded);});
        }
    }

    /// <summary>
    /// Opens the FreeBonusWin popup on tab 1 when ShareEnable is set, otherwise on tab 3 when the
    /// other share flag is set.
    /// </summary>
    void OnClickShare(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        GameObject root = MyPage.RootPopUp("FreeBonusWin");
        FreeBonusWin page = root.GetComponent<FreeBonusWin>();
        if (page != null)
        {
            if (BraneVioConfig.ShareEnable)
                page.SetInitTab(1);
            else if (BraneVioConfig.WechatShareEnable)
                page.SetInitTab(3);
        }
    }

    void OnClickStrengthen()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        pan_strengthen.gameObject.SetActive(true);
    }

    void OnClickReport()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        GameObject view = MyPage.RootPopUp("ReportView");
        ReportView report_view = view.GetComponent<ReportView>();
        report_view.Refresh(Singleton<RoomData>.Instance.players);
    }

    /// <summary>
    /// Fills the next pooled icon and keeps it transparent until PlayIconTween. A square sprite
    /// becomes 88 by 88; a non-square sprite larger than 88 is scaled so its longer side is 88. For
    /// example, 176 by 88 gives a ratio of 2 and becomes 88 by 44; a smaller non-square sprite
    /// keeps its native size.
    /// </summary>
    public void PushReward(string key, int amount)
    {
        IconBase icon = iconContainer.GetObject();
        iconContainer.MoveNext();
        icon.SetIconInfo(key, amount, IconBase.Shape.Square);
        ResetIconTween(icon);
        icon.spr_icon.MakePixelPerfect();
        if (icon.spr_icon.width == icon.spr_icon.height)
        {
            icon.spr_icon.width = 88;
            icon.spr_icon.height = 88;
        }
        else if (icon.spr_icon.width > 88 || icon.spr_icon.height > 88)
        {
            float ratio = icon.spr_icon.width > icon.spr_icon.height ? icon.spr_icon.width / 88f : icon.spr_icon.height / 88f;
            icon.spr_icon.width = Mathf.RoundToInt(icon.spr_icon.width / ratio);
            icon.spr_icon.height = Mathf.RoundToInt(icon.spr_icon.height / ratio);
        }
        grid.Reposition();
    }

    /// <summary>
    /// Returns the fraction of the way through the current hr level. For example, level start 100,
    /// next level 200 and point 150 give 0.5. It returns 0 when the next threshold is 0.
    /// </summary>
    float HeroHrPercent(int point)
    {
        int lv = Grid.GetHrLevel(point);
        int lvPoint = Grid.GetHrPoint(lv);
        int lvMaxPoint = Grid.GetHrPoint(lv + 1);
        if (lvMaxPoint == 0)
            return 0;
        return (float)(point - lvPoint) / (float)(lvMaxPoint - lvPoint);
    }

    /// <summary>
    /// Online games pass the callback to RoomLeave; offline games leave immediately and run the
    /// callback synchronously, so callers must not depend on when it runs.
    /// </summary>
    void Leave(System.Action callback)
    {
        if (RoomData.isOnlineGame)
        {
            DFE.instance.RoomLeave(callback);
        }
        else
        {
            DFE.instance.LeaveGame(true);
            if (callback != null)
                callback();
        }
    }

    IEnumerator DisableConfirm()
    {
        BoxCollider col = btn_extra_bonus.GetComponent<BoxCollider>();
        col.enabled = false;
        yield return new WaitForSeconds(2);
        col.enabled = true;
    }

    /// <summary>
    /// Requests the bonus with mode 0 after leaving; on success it uses one "Ads" allowance and
    /// restarts that cooldown. The callback always returns false.
    /// </summary>
    void OnRewarded()
    {
        Leave(()=>{
            WebSocketClient.instance.GetExtraBonus((int)crtBonusType, 0, new System.Func<bool, bool>((bool s) => {
              if (s)
              {
                  Singleton<TimesLimitHelper>.Instance.Use("Ads", 1);
                  Singleton<CooldownHelper>.Instance.ResetCooldown("Ads");
              }
              return false;
            }));
        });
    }

    /// <summary>
    /// Same as OnRewarded but with mode 1, charging the "AdsForce" allowance and cooldown instead.
    /// </summary>
    void OnRewardedByForceAds()
    {
        Leave(() => {
            WebSocketClient.instance.GetExtraBonus((int)crtBonusType, 1, new System.Func<bool, bool>((bool s) => {
                if (s)
                {
                    Singleton<TimesLimitHelper>.Instance.Use("AdsForce", 1);
                    Singleton<CooldownHelper>.Instance.ResetCooldown("AdsForce");
                }
                return false;
            }));
        });
    }

    /// <summary>
    /// Runs the bonus button effect only while this page is in front, and only when the button is
    /// visible.
    /// </summary>
    void OnViewBringToFront(Notification no)
    {
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
            return;
        string viewName = (string)no.GetInfo(0);
        if (viewName.Equals("ResultPage"))
        {
            if (btn_extra_bonus.gameObject.activeInHierarchy)
            {
                effectNode.gameObject.SetActive(true);
                bonus_btn_vfx.Play();
            }
        }
        else
        {
            if (btn_extra_bonus.gameObject.activeInHierarchy)
            {
                effectNode.gameObject.SetActive(false);
                bonus_btn_vfx.Stop();
            }
        }
    }
        
    #region animation logic
    void PlayRewardAnim()
    {
        StartCoroutine(RewardProcess());
    }

    void PlayEXPAnim()
    {
        StartCoroutine(ExpProcess());
    }

    /// <summary>
    /// Marks that the animation reached the button step; the button appears now only if the server
    /// reply is already in.
    /// </summary>
    void PlayButtonAnim()
    {
        hasShownExtraBonusBtn = true;
        if (hasCheckExtraReward)
            StartCoroutine(ButtonProcess());
    }

    IEnumerator RewardProcess()
    {
        List<IconBase> list = iconContainer.list;
        // Bounded by both the list size and UsingCount, so icons from an earlier match that were
        // not reused are skipped.
        for (int i = 0; i < list.Count && i < iconContainer.UsingCount; ++i)
        {
            IconBase icon = list[i];
            PlayIconTween(icon);
            yield return new WaitForSeconds(0.2f);
        }
    }

    private Vector3 _pos_result_player_1_base;
    private Vector3 _pos_result_player_2_base;
    private Vector3 _pos_result_player_1_mid;
    private Vector3 _pos_result_player_2_mid;

    private TweenPosition _tween_share;
    private TweenPosition _tween_continue;
    private TweenScale _tween_extra_bonus;

    private int _exp_old;
    private int _exp_new;
    private int _exp_addition;
    private bool _is_hr_exp;

    /// <summary>
    /// Fills the bar once for each level crossed, starting from the old fraction and then from 0,
    /// with time proportional to the unfilled part; the level-up notice fires only on the first
    /// crossing. A final tween runs to the new fraction. For example, old fraction 0.75 fills in
    /// 0.25s, and a following full level takes 1s.
    /// </summary>
    IEnumerator ExpProcess()
    {
        float totalTime = 1f;
        int crt_lv = _is_hr_exp ? Grid.GetHrLevel(_exp_new): Singleton<PlayerData>.Instance.GetLv(_exp_new);
        int old_lv = _is_hr_exp ? Grid.GetHrLevel(_exp_old): Singleton<PlayerData>.Instance.GetLv(_exp_old);
        int lv_up = 0;
        for (int temp_lv = old_lv; temp_lv < crt_lv; ++temp_lv)
        {
            spr_exp_bar.fillAmount = temp_lv == old_lv ? 
                (_is_hr_exp ? HeroHrPercent(_exp_old) : Singleton<PlayerData>.Instance.GetLvUpPercent(_exp_old)) : 0;
            float spendTime = totalTime * (1f - spr_exp_bar.fillAmount);
            TweenFill.Begin(spr_exp_bar.gameObject, spendTime, 1);
            yield return new WaitForSeconds(spendTime + 0.05f);

            if (lv_up == 0)
            {
                if (_is_hr_exp)
                {
                    string s = Localization.Format("congratulate-lv-up", old_lv, crt_lv);
                    Alert.Init(s);
                }
                else
                {
                    Singleton<PlayerData>.Instance.ShowLevelUp();
                }
            }
            ++lv_up;
        }
        // Without a level change the final tween runs from the old fraction; otherwise it runs
        // from 0.
        float old_p = (old_lv < crt_lv ? 0: 
            (_is_hr_exp ? HeroHrPercent(_exp_old): Singleton<PlayerData>.Instance.GetLvUpPercent(_exp_old)));
        float crt_p = _is_hr_exp ? HeroHrPercent(_exp_new): Singleton<PlayerData>.Instance.GetLvUpPercent(_exp_new);
        spr_exp_bar.fillAmount = old_p;
        float time = totalTime * (crt_p - old_p);
        TweenFill.Begin(spr_exp_bar.gameObject, time, crt_p);
    }

    /// <summary>
    /// Sets the button label for VIP and non-VIP players, slides the share and continue buttons,
    /// shows the bonus button after 0.2s and scales it in. onFinished is cleared before adding, so
    /// only one finish handler stays attached.
    /// </summary>
    IEnumerator ButtonProcess()
    {
        bool isVip = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.no_ad);
        string btnText = isVip ? Localization.Get("extra-bonus-title") :
          Localization.Format("free-gold-content", Localization.Get("extra-bonus-title"));
        btn_extra_bonus.GetComponentInChildren<UILabel>().text = btnText;

        _tween_share.ResetToBeginning();
        _tween_continue.ResetToBeginning();
        _tween_share.PlayForward();
        _tween_continue.PlayForward();
        yield return new WaitForSeconds(0.2f);

        btn_extra_bonus.gameObject.SetActive(true);
        BoxCollider col = btn_extra_bonus.GetComponent<BoxCollider>();
        col.enabled = true;
        _tween_extra_bonus.ResetToBeginning();
        yield return new WaitForSeconds(0.01f);
        _tween_extra_bonus.PlayForward();
        _tween_extra_bonus.onFinished.Clear();
        _tween_extra_bonus.onFinished.Add(new EventDelegate(OnBonusTweenFinish));
    }

    /// <summary>
    /// Restores the button colour and starts the effect only if this page is the top view.
    /// </summary>
    void OnBonusTweenFinish()
    {
        btn_extra_bonus.GetComponent<UISprite>().color = Color.white;
        if (MyUtils.IsTopView(gameObject.name))
        {
            effectNode.gameObject.SetActive(true);
            bonus_btn_vfx.Play();
        }
        else
        {
            effectNode.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rewinds any tweens and hides the sprite so a reused icon does not flash its previous state.
    /// </summary>
    void ResetIconTween(IconBase icon)
    {
        TweenColor tc = icon.GetComponent<TweenColor>();
        if (tc != null)
        {
            tc.ResetToBeginning();
        }
        TweenScale ts = icon.GetComponent<TweenScale>();
        if (ts != null) ts.ResetToBeginning();
        icon.spr_icon.color = Color.clear;
    }

    /// <summary>
    /// Starts from 0.6 alpha and 0.8 scale and tweens both to full over 0.2s, matching the stagger
    /// in RewardProcess.
    /// </summary>
    void PlayIconTween(IconBase icon)
    {
        icon.spr_icon.color = new Color(1, 1, 1, 0.6f);
        TweenColor.Begin(icon.gameObject, 0.2f, Color.white);
        icon.transform.localScale = Vector3.one * 0.8f;
        TweenScale.Begin(icon.gameObject, 0.2f, Vector3.one);
        GameObjectPool.Instantiate("Particles/itmlight", icon.transform, Vector3.zero);
    }
    #endregion

    /// <summary>
    /// Places the particle at width times fill, clamped between 6.2 and 704; for example, width 700
    /// and fill 0.5 give x = 350.
    /// </summary>
    void LateUpdate()
    {
        if (spr_exp_bar.gameObject.activeInHierarchy)
        {
            int full_width = spr_exp_bar.width;
            Vector3 pos = exp_particle.transform.localPosition;
            pos.x = full_width * spr_exp_bar.fillAmount;
            pos.x = Mathf.Max(pos.x, 6.2f);
            pos.x = Mathf.Min(pos.x, 704);
            exp_particle.transform.localPosition = pos;
        }
    }
}
