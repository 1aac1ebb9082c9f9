/*
 * Opponent search screen for embattle. The state (searching, waiting or stopped) is derived from
 * embattle.searchInfo. Update polls it until it reaches stop, then ShowResult starts the found
 * enemy's wait timer and redraws. Fighting needs a target and full morale; missing morale can be
 * bought with signets before the server start request, after which the local game is started.
 * Closing the panel, or the enemy's wait timeout outside a pending start, releases the enemy on
 * the server and resets the embattle data. The three notification listeners live only while the
 * panel is enabled.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class EmbattleSearch : MonoBehaviour
{
    public UIButton btnClose;
    public UIButton btnFight;
    public UIButton btnSearch;
    public UILabel lblNickname;
    public UILabel lblScore;
    public UILabel lblSilver;
    public UILabel lblLeftWaitTime;
    public UILabel lblSearchCost;
    public UISprite sourcebar;
    public UISprite sprHero;
    public UISprite sprSearch;

    /// <summary>
    /// A result is held in the waiting state until searchInfo.SearchPassTime reaches this value.
    /// </summary>
    public const int SEARCH_WAIT_TIME = 3;

    EmbattlePveModel embattle;
    ManorInfoEx enemy;

    ShowTargetRich showRich = null;
    /// <summary>
    /// True while a start-game request is pending, so a wait timeout in that window does not
    /// release the enemy.
    /// </summary>
    bool startingFight = false;

    enum SearchState
    {
        SearchState_searching = 0,
        SearchState_wait_timeout = 1,
        SearchState_stop = 2,
    }


    SearchState search_state = SearchState.SearchState_stop;

    void Start()
    {
        embattle = Singleton<PlayerData>.Instance.embattleData;

        btnClose.onClick.Add(new EventDelegate(OnClickClose));
        btnFight.onClick.Add(new EventDelegate(OnClickStartBattle));
        btnSearch.onClick.Add(new EventDelegate(OnClickSearch));
        lblSearchCost.text = string.Format("(silver){0}\n{1}", Grid.embatlle_search_silver(), Localization.Get("embattle_goon_search"));

        // The formatter for the enemy's silver is built once from the player's money cap.
        showRich = new ShowTargetRich(embattle.moneyMax);
    }

    void OnEnter()
    {
    }

    void OnEnable()
    {
        embattle = Singleton<PlayerData>.Instance.embattleData;
        sprHero.spriteName = "embattle_btn_target";

        search_state = CheckSearchState();
        Refresh();


        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EMBATTLE_ENEMY_UPDATE, OnSearchResult);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EMBATTLE_WAIT_TIMEOUT, OnEmbattleWaitTimeout);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EMBATTLE_ENEMY_SEARCH_START, OnSearchStart);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EMBATTLE_ENEMY_UPDATE, OnSearchResult);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EMBATTLE_WAIT_TIMEOUT, OnEmbattleWaitTimeout);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EMBATTLE_ENEMY_SEARCH_START, OnSearchStart);
    }

    void Refresh()
    {
        enemy = embattle.target;
        startingFight = false;
        if (enemy != null)
        {
            sourcebar.gameObject.SetActive(true);
            lblNickname.text = string.Format("{0}\n{1}", enemy.playerNickName, enemy.guild);
            float rate = Grid.GetGameConfig("embattle_score_level_diff", 0.1f);
            // Score band is the relative difference against the player's score, with a default
            // threshold of 0.1. With a player score of 1000, an enemy at 1150 (0.15) is high, 850
            // (-0.15) is low and 1050 is mid.
            float score_rate = (float)(enemy.score - embattle.Score) / (float)embattle.Score;
            string score_level = score_rate > rate ? Localization.Get("embattle_score_level_high")
                : score_rate < -rate ? Localization.Get("embattle_score_level_low")
                : Localization.Get("embattle_score_level_mid");
            lblScore.text = string.Format("(score){0}", score_level);

            float silver_rate = Grid.GetGameConfig("embattle_grab_silver", 0.0f);
            // Shown silver is the enemy's silver times the grab rate, truncated: 5000 at rate 0.2
            // shows 1000. The rate defaults to 0.
            lblSilver.text = showRich.ShowText((int)(enemy.silver * silver_rate));

            sprHero.spriteName = string.Format("troop_{0}_circle", enemy.heroInfo.id);

            btnFight.gameObject.SetActive(true);
        }
        else
        {
            sourcebar.gameObject.SetActive(false);
            lblNickname.text = string.Empty;
            lblScore.text = "(score)";
            lblSilver.text = "(silver)";

            sprHero.spriteName = "embattle_btn_target";

            btnFight.gameObject.SetActive(false);
        }

        ShowSearchCompent();
    }

    SearchState CheckSearchState()
    {
        SearchState state = SearchState.SearchState_stop;

        SearchInfo info = embattle.searchInfo;

        // No result yet means searching. A result younger than SEARCH_WAIT_TIME means waiting.
        // Anything else counts as stopped.
        if (!info.IsGetResult)
        {
            state = SearchState.SearchState_searching;
        }
        else if (info.SearchPassTime < SEARCH_WAIT_TIME)
        {
            state = SearchState.SearchState_wait_timeout;
        }

        return state;
    }

    void ShowSearchCompent()
    {
        // The search indicator shows in both active states, and the search button only when
        // stopped.
        sprSearch.gameObject.SetActive(search_state != SearchState.SearchState_stop);
        btnSearch.gameObject.SetActive(search_state == SearchState.SearchState_stop);
    }

    void OnSearchStart(Notification no)
    {
        OnEnter();
    }

    void OnSearchResult(Notification no)
    {
        search_state = CheckSearchState();
        // Before stop, the Update polling carries on and shows the result once the wait passes.
        if (search_state == SearchState.SearchState_stop)
        {
            ShowResult();
        }
    }

    void ShowResult()
    {
        enemy = embattle.target;
        if (enemy != null)
        {
            enemy.StartWaitTimeout();
        }
        else
        {
            Alert.Init(Localization.Get("embattle_search_result_empty"));
        }
        Refresh();
    }

    void Update()
    {
        switch (search_state)
        {
            case SearchState.SearchState_searching:
            case SearchState.SearchState_wait_timeout:
                // Both active states are rechecked every frame; the result is shown exactly when
                // the state turns to stop.
                search_state = CheckSearchState();
                if (search_state == SearchState.SearchState_stop)
                {
                    ShowResult();
                }
                break;
        }

        ShowEnemyLeftTime();
    }


    void ShowEnemyLeftTime()
    {
        if (enemy != null)
        {
            // Updates the enemy's wait state every frame before its remaining time is printed.
            enemy.CheckWaitTimeout();
            lblLeftWaitTime.text = string.Format("{0}", MyUtils.FormatTime(enemy.LeftWaitTime));
        }
        else
        {
            lblLeftWaitTime.text = string.Empty;
        }
    }

    void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.EmbattleReleaseEnemy(s =>
        {
            if (s)
            {
                var embattle0 = Singleton<PlayerData>.Instance.embattleData;
                embattle0.Reset();
            }
            return true;
        });
        // The panel closes at once, without waiting for the release reply.
        this.gameObject.SetActive(false);
    }

    void DoStartFight()
    {
        HeroInfo heroInfo = Singleton<PlayerData>.Instance.GetCurHero();
        WebSocketClient.instance.EmbattleStartGame(new Dictionary<string, object>()
			{  
				{"win", false},
				{"id", enemy.playerUserId},
				{"nickname", enemy.playerNickName},
				{"silver", 0},
				{"record", string.Empty},
				{"self_hero_id", heroInfo.id},
				{"self_hero_level", heroInfo.level},
				{"self_hero_skill", heroInfo.skillLV},
				{"target_hero_id", enemy.heroInfo.id},
				{"target_hero_level", enemy.heroInfo.level},
				{"target_hero_skill", enemy.heroInfo.skillLV},
			}, s =>
            {
                // The flag is cleared on any reply, successful or not.
                startingFight = false;
                if (s)
                {
                    MyPage.RootPopDown();
                    try
                    {
                        DFE.instance.LevelManor = embattle.target;
                        // Random.Range with int bounds excludes the upper bound, so the last
                        // argument is 1 to 4.
                        DFE.instance.StartGame(22, 4, UnityEngine.Random.Range(1, 5));
                    }
                    catch (Exception e)
                    {
                        // If starting the local game throws, the embattle data and the game are
                        // reset and the error is logged.
                        Singleton<PlayerData>.Instance.embattleData.Reset();
                        DFE.instance.ResetGame();
                        Debug.LogErrorFormat("start fight err {0}", e);
                    }
                }
                return true;
            });
        // Set after sending, so the flag covers the time until the reply.
        startingFight = true;
    }

    void OnClickStartBattle()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (embattle.target == null)
        {
            Alert.Init(Localization.Get("embattle_search_first_alert"));
            return;

        }
        if (embattle.Morale < 100)
        {
            int glorysignetNum = Singleton<PlayerData>.Instance.GetItemNum(ItemID.GLORYS_SIGNET);
            // The cost is the missing morale times the per-point rate: morale 70 at 2 per point
            // costs 60 signets.
            int glorysignet = (100 - embattle.Morale) * Grid.embattle_glorysignet_morale();
            Alert.Init(Localization.Get("embattle_morale_use_glorysignet")
    + "\n\n(medal)" + glorysignet, () =>
            {
                if (glorysignetNum < glorysignet)
                {
                    Alert.Init(Localization.Get("embattle_less_glorysignet"));
                }
                else
                {
                    WebSocketClient.instance.EmbattleFullMorale(glorysignet, s =>
                        {
                            if (s)
                            {
                                // The fight starts only after the morale purchase succeeds.
                                DoStartFight();
                            }
                            return true;
                        });
                }
            });
        }
        else
        {
            DoStartFight();
        }
    }

    void OnClickSearch()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The old state is reset before a new search; the state is then recomputed so the panel
        // switches to its searching view.
        embattle.Reset();
        embattle.SearchEnemy();
        search_state = CheckSearchState();
        Refresh();
    }

    void OnEmbattleWaitTimeout(Notification no)
    {
        if (startingFight)
        {
            // While a start request is pending the timeout is only logged.
            Debug.LogErrorFormat("wait fighting msg return");
        }
        else
        {
            WebSocketClient.instance.EmbattleReleaseEnemy(s =>
            {
                if (s)
                {
                    var embattle0 = Singleton<PlayerData>.Instance.embattleData;
                    embattle0.Reset();
                }
                return true;
            });
            MyPage.RootPopDown();
        }
    }
}
