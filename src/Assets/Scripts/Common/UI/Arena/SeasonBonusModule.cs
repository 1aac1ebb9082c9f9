/*
 * Fills the season panel for one arena level. It shows the level's season rewards, the next
 * level's rise reward, and trophy bounds with a progress bar. It also decides between a claim
 * button, a status label or nothing. The live toggle and season timer visibility depend on the
 * player's score, and Update rewrites the timer every frame. A successful claim broadcasts
 * ARENA_BONUS_REWARDED, which BattlePage answers by calling Initial again through OnEnter.
 */
using UnityEngine;

public class SeasonBonusModule : MonoBehaviour
{
    public RewardCom rewards;
    public RewardCom riseRewards;
    public UILabel lblArena;
    public UILabel lblSeasonTime;
    
    public UIToggle toggle_live;
    public UILabel lbl_toggle;
    public UILabel lbl_trophy_min;
    public UILabel lbl_trophy_max;
    public UISprite trophyProgress;

    public UIButton btn_bonus;
    public UILabel lbl_hasGot;
    public UILabel lbl_riseBonusTitle;

    /// <summary>
    /// Score bounds of the displayed arena. The upper bound is the next arena's score, or
    /// int.MaxValue for the last arena.
    /// </summary>
    private float trophyMin;
    private float trophyMax;

    /// <summary>
    /// Last level that had a config. OnClickRiseBonus claims level curArenaLv + 1.
    /// </summary>
    private int curArenaLv;

    void Awake()
    {
        toggle_live.onChange.Add(new EventDelegate(SetLive));
        btn_bonus.onClick.Add(new EventDelegate(OnClickRiseBonus));
    }

    public void Initial(int arenaLv)
    {
        ArenaConfig acCurrent = Grid.GetArenaConfig(arenaLv);
        // A missing config clears the rewards and name and returns early. curArenaLv, the progress
        // bar and the buttons keep their previous state.
        if (acCurrent == null)
        {
            rewards.SetReward(string.Empty);
            riseRewards.SetReward(string.Empty);
            lblArena.text = string.Empty;
            return;
        }

        curArenaLv = arenaLv;
        rewards.SetReward(acCurrent.bonus);

        int totalLevel = Grid.GetArenaConfigs().Length;
        // The rise reward shown for a level is the next level's rise_bonus. The last level has no
        // next level, so the reward is cleared.
        if (totalLevel <= arenaLv)
        {
            riseRewards.SetReward(string.Empty);
        }
        else
        {
            ArenaConfig acNext = Grid.GetArenaConfig(arenaLv + 1);
            riseRewards.SetReward(acNext.rise_bonus);
        }
        string titleStr = Localization.Format("arena-level", string.Empty);
        titleStr = titleStr.Replace(" ", string.Empty);
        // All spaces and the final character are removed from the formatted title. An empty result
        // would make Substring throw, because the length would be -1.
        titleStr = titleStr.Substring(0, titleStr.Length - 1);

        lblArena.text = titleStr + "\n" + Localization.Get(acCurrent.name);
        //直播指数
        bool isOpen = Singleton<PlayerData>.Instance.isLiveOpen;
        // Passing false to NGUI's UIToggle.Set skips onChange, so restoring the saved state does
        // not send a LiveOpen request through SetLive.
        toggle_live.Set(isOpen, false);
        _refreshToggleLabel();

        trophyMin = acCurrent.score;
        lbl_trophy_min.text = trophyMin.ToString();

        int score = Singleton<PlayerData>.Instance.score;
        if (arenaLv >= Grid.GetArenaConfigs().Length)
        {
            // For the last arena the label reads ∞ and the bar starts at 0. The clamps below then
            // never set it to 1, since no score exceeds int.MaxValue.
            trophyMax = 2147483647;
            trophyProgress.fillAmount = 0;
            lbl_trophy_max.text = "∞";
            lbl_riseBonusTitle.gameObject.SetActive(false);
        }
        else
        {
            var acNext = Grid.GetArenaConfig(arenaLv + 1);
            trophyMax = acNext.score;
            lbl_trophy_max.text = trophyMax.ToString();
            if (score >= trophyMin && score <= trophyMax)
            {
                // For example, min 400, max 800 and score 500 give 100 / 400 = 0.25.
                trophyProgress.fillAmount = (float)(score - trophyMin) / (float)(trophyMax - trophyMin);
            }
            lbl_riseBonusTitle.gameObject.SetActive(true);
        }
        // Scores below or above the displayed arena's range pin the bar to empty or full.
        if (score < trophyMin)
        {
            trophyProgress.fillAmount = 0;
        }
        else if (score > trophyMax)
        {
            trophyProgress.fillAmount = 1;
        }

        int rewardable = Singleton<PlayerData>.Instance.arenaBonus.GetRewardableArenaID();
        
        //是否领取成长值奖励展示
        bool canGetRiseBonus = rewardable - 1 == arenaLv;
        ArenaBonusModel.ArenaBonusState code_lv2 = Singleton<PlayerData>.Instance.arenaBonus.GetArenaBonusState(arenaLv + 1);

        // The branches are checked in order: claimable shows the button, the last level shows
        // nothing, a next-level bonus already claimed shows "has-get", and anything else shows
        // "btn-unfinished".
        if (canGetRiseBonus)
        {
            btn_bonus.gameObject.SetActive(true);
            lbl_hasGot.gameObject.SetActive(false);
        }
        else if (totalLevel == arenaLv)
        {
            btn_bonus.gameObject.SetActive(false);
            lbl_hasGot.gameObject.SetActive(false);
        }
        else if (code_lv2.hasRewarded)
        {
            btn_bonus.gameObject.SetActive(false);
            lbl_hasGot.gameObject.SetActive(true);
            lbl_hasGot.text = Localization.Get("has-get");
        }
        else
        {
            btn_bonus.gameObject.SetActive(false);
            lbl_hasGot.gameObject.SetActive(true);
            lbl_hasGot.text = Localization.Get("btn-unfinished");
        }
        string liveArena = Grid.GetGameConfig<string>("live_arena_limit", "4");
        string[] areaIds = liveArena.Split('|');
        // Only the first '|'-separated field is used, with "4" as the default config. A
        // non-numeric field makes int.Parse throw.
        int liveArenaLevel = int.Parse(areaIds[0]);
        ArenaConfig newArena = Grid.GetArenaByScore(Singleton<PlayerData>.Instance.score);
        // This depends on the arena for the player's actual score, not the level being displayed.
        bool hasLiveToggle = newArena.id >= liveArenaLevel;
        // The range is half-open, so a score equal to trophyMax hides the season timer.
        bool hasSeasonLeft = score >= trophyMin && score < trophyMax;
        toggle_live.gameObject.SetActive(hasLiveToggle);
        lblSeasonTime.gameObject.SetActive(hasSeasonLeft);
    }

    void Update()
    {
        lblSeasonTime.text = string.Format("{0}{1}", Localization.Get("time-left"), Singleton<ServerData>.Instance.SeasonLeftTime());
    }

    /// <summary>
    /// Runs on every toggle change and sends the new value. The label is refreshed from PlayerData
    /// only when the request succeeds. On failure the toggle itself is not reverted here.
    /// </summary>
    private void SetLive()
    {
        WebSocketClient.instance.LiveOpen(toggle_live.value, (s) => {
            if (s) {
                _refreshToggleLabel();
                return true;
            }
            return false;
       });
    }

    private void _refreshToggleLabel()
    {
        bool isOpen = Singleton<PlayerData>.Instance.isLiveOpen;
        lbl_toggle.text = isOpen ? Localization.Get("start-live") : Localization.Get("close-live");
    }

    private void OnClickRiseBonus()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.GetArenaBonus(curArenaLv + 1, (s) => {
            if (s) {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.ARENA_BONUS_REWARDED);
                return true;
            }
            return false;
        });
    }
    
}
