/*
 * Controls the arena screen. On entry it chooses which arena to display and hands that level to
 * the season bonus module. The choice is either the arena matching the player's score or the arena
 * just below one whose bonus can be claimed. The arrow buttons step the displayed level within 1
 * to the number of arena configs, and arrow visibility changes at either end. While enabled it
 * listens for view-index changes and bonus-claimed notifications, and a claim reruns the entry
 * logic.
 */
using UnityEngine;

public class BattlePage : MonoBehaviour
{
    private static BattlePage _instance;
    /// <summary>
    /// Looked up lazily through the HUD and cached in the static field. If the lookup returns null,
    /// it is retried on the next access.
    /// </summary>
    public static BattlePage instance {
        get { 
            if (_instance == null) {
                _instance = HUD.instance.FindObject<BattlePage>();
            }
            return _instance; 
        }
    }

    public UIButton btnExit;
    public UIButton btnLeft;
    public UIButton btnRight;
    public UIButton btnChest;
    public UIButton btnHelp;
    public UIButton btnPrivate;

    public BattleModule moduleBattle;
    public SeasonBonusModule moduleSeason;

    /// <summary>
    /// Arena level currently displayed, 1-based once set by ChangeArenaID. OnEnter sets it to -1 so
    /// the next ChangeArenaID never takes its early return.
    /// </summary>
    private int curArenaID;

    void Awake()
    {
        btnExit.onClick.Add(new EventDelegate(OnClickExit));
        btnLeft.onClick.Add(new EventDelegate(OnClickLeftArrow));
        btnRight.onClick.Add(new EventDelegate(OnClickRightArrow));
        btnChest.onClick.Add(new EventDelegate(OnClickChest));
        btnHelp.onClick.Add(new EventDelegate(OnClickHelp));
        btnPrivate.onClick.Add(new EventDelegate(PrivateBattle));
    }

    /// <summary>
    /// Listeners are added on enable and removed on disable, so the two lists must stay paired or
    /// notifications would reach a disabled page.
    /// </summary>
    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ARENA_VIEW_INDEX_CHANGE, OnSelectIndexChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ARENA_BONUS_REWARDED, OnNotifyRewarded);
    }
    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ARENA_VIEW_INDEX_CHANGE, OnSelectIndexChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ARENA_BONUS_REWARDED, OnNotifyRewarded);
    }

    void OnEnter()
    {
        curArenaID = -1;

        // 领取赛季奖励处理
        int state = Singleton<PlayerData>.Instance.arenaBonus.GetRewardableArenaID();
        // A negative value means no bonus is claimable, so the arena for the current score is
        // shown. Otherwise the arena one below the claimable ID is shown. For example, claimable 4
        // shows level 3, which makes SeasonBonusModule's check rewardable - 1 == arenaLv true, so
        // its claim button appears.
        if (state < 0)
        {
            ArenaConfig arenaConfig = Grid.GetArenaByScore(Singleton<PlayerData>.Instance.score);
            ChangeArenaID(arenaConfig.id);
        }
        else
        {
            ChangeArenaID(state - 1);
        }
        moduleSeason.Initial(curArenaID);
    }

    public void PrivateBattle()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The private-match popup opens only when the request callback reports true.
        WebSocketClient.instance.PrivateMatchList((b) => {
            if (b) {
                MyPage.RootPopUp("BattlePrivate");
                return true;
            }
            return false;
       });
    }

    private void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootSwitchBack();
    }
    private void OnClickLeftArrow()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        ChangeArenaID(curArenaID - 1);
    }
    private void OnClickRightArrow()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        ChangeArenaID(curArenaID + 1);
    }

    private void OnClickChest()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootPopUp("ChestBonusWin");
    }
    private void OnClickHelp()//帮助
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootPopUp("HelpWin");
    }

    private void ChangeArenaID(int id)
    {
        // The ID is clamped to 1..totalLevel before use. With 8 configs, an ID of 0 becomes 1 and
        // an ID of 9 becomes 8.
        int totalLevel = Grid.GetArenaConfigs().Length;
        id = Mathf.Clamp(id, 1, totalLevel);

        // After clamping, pressing left on level 1 yields 1 again, so nothing is refreshed.
        if(curArenaID == id)
        {
            return;
        }

        // 设置左右按钮的显示情况
        if (id <= 1)
        {
            btnLeft.gameObject.SetActive(false);
            btnRight.gameObject.SetActive(true);
        }
        else if(id == totalLevel)
        {
            btnLeft.gameObject.SetActive(true);
            btnRight.gameObject.SetActive(false);
        }
        else if (curArenaID == 1)
        {
            btnLeft.gameObject.SetActive(true);
            btnRight.gameObject.SetActive(true);
            TweenAlpha ta_l = btnLeft.GetComponent<TweenAlpha>();
            TweenAlpha ta_r = btnRight.GetComponent<TweenAlpha>();
            ta_l.value = ta_r.value;
            ta_l.tweenFactor = ta_r.tweenFactor;
        }
        else if (curArenaID == totalLevel)
        {
            btnLeft.gameObject.SetActive(true);
            btnRight.gameObject.SetActive(true);
            TweenAlpha ta_l = btnLeft.GetComponent<TweenAlpha>();
            TweenAlpha ta_r = btnRight.GetComponent<TweenAlpha>();
            ta_r.value = ta_l.value;
            ta_r.tweenFactor = ta_l.tweenFactor;
        }
        else
        {
            btnLeft.gameObject.SetActive(true);
            btnRight.gameObject.SetActive(true);
        }
        
        curArenaID = id;
        moduleSeason.Initial(curArenaID);
    }

    /// <summary>
    /// The notification carries a 0-based index, so 1 is added to get the arena level. Only the
    /// season module updates; curArenaID and the arrows keep their state.
    /// </summary>
    private void OnSelectIndexChanged(Notification no)
    {
        int index = (int)no.GetInfo(0);
        moduleSeason.Initial(index + 1);
    }

    /// <summary>
    /// After a bonus claim, the displayed arena is recomputed from scratch, because the claimable
    /// ID has changed.
    /// </summary>
    private void OnNotifyRewarded(Notification no)
    {
        OnEnter();
    }
}
