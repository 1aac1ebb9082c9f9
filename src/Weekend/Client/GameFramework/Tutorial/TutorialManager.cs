/*
 * Chooses and runs one tutorial at a time out of a fixed, ordered list of ITutorial objects.
 * Completion is stored in PlayerPrefs under "Offline_{id}" keys. Check requests arrive as
 * TUTORIAL_CHECK notifications carrying bit flags: they are accumulated and then resolved in
 * Update. IN_GAME requests are resolved at once, while the other flags wait until CheckEnvironment
 * allows them. While a tutorial is active, Update forwards each frame to it, and the
 * TUTORIAL_FINISH notification records the result and turns the canvas off.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialManager : MonoBehaviour {

    /// <summary>
    /// Bit flags passed with TUTORIAL_CHECK and handed to ITutorial.IsTriggered. Several can be
    /// ORed together, for example NORMAL | IN_GAME = 9.
    /// </summary>
    public static int CONDITION_ALL = 0X0FFFFFFF;
    public static int CONDITION_NORMAL = 0X00000001;
    public static int CONDITION_BATTLE = 0X00000002;
    public static int CONDITION_PING = 0X00000004;
    public static int CONDITION_IN_GAME = 0X00000008;

    static TutorialManager _instance;

    public static TutorialManager Instance
    {
        get { return _instance; }
    }

    public bool InTutorial
    {
        get
        {
            return crt_tutorial != null;
        }
    }

    public int TutorialID
    {
        get
        {
            return crt_tutorial == null ? -1 : crt_tutorial.GetTutorialID();
        }
    }

    /// <summary>
    /// List order is priority order, because GetUnfinishedTutorial returns the first unfinished
    /// tutorial that matches.
    /// </summary>
    List<ITutorial> tutorial_list = new List<ITutorial>();

    ITutorial crt_tutorial;
    /// <summary>
    /// Set when a check request has found a candidate; Update then does the actual triggering.
    /// </summary>
    bool _check_tutorial = false;
    /// <summary>
    /// Flags ORed together from every check request since the last resolution.
    /// </summary>
    int _check_condition = 0;

    public bool debugUI;

    void Awake()
    {
        _instance = this;
        _check_tutorial = false;
        _check_condition = 0;

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_CHECK, OnNoticeCheckTutorial);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_FINISH, OnNoticeFinishTutorial);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_SKIP, OnNoticeSkip);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.LOGIN, OnNoticeLogin);
        
        InitTutorials();
    }
    
    void InitTutorials()
    {
        tutorial_list.Add(new TutorialSelectServer());
        tutorial_list.Add(new TutorialBuyTroop());
        tutorial_list.Add(new TutorialSwitchHero());
        tutorial_list.Add(new TutorialBattleArray());
        tutorial_list.Add(new TutorialLevelUpActivity());
        tutorial_list.Add(new TutorialGuide());
        tutorial_list.Add(new TutorialSimpleBattle_v2());
        tutorial_list.Add(new TutorialGlyphsTicket());
        tutorial_list.Add(new TutorialEquipmentTicket());

        // Guest and account users start with tutorials 1001 and 1002 already marked finished, so
        // those can never be returned by GetUnfinishedTutorial.
        if (AccountData.IsGuestUser || AccountData.IsAccountUser)
        {
            Instance.ForceRecordTutorialFinish(1001);
            Instance.ForceRecordTutorialFinish(1002);
        }
    }

	void Update () {
        if (crt_tutorial != null)
        {
            crt_tutorial.Update();
        }

        if (_check_tutorial)
        {
            ITutorial tutorial_t = null;
            // The IN_GAME flag is resolved first and regardless of environment, and its bit is
            // then cleared. For example, with 9 pending and no IN_GAME tutorial, only NORMAL (1)
            // remains for the next step.
            if ((_check_condition & CONDITION_IN_GAME) != 0)
            {
                tutorial_t = GetUnfinishedTutorial(CONDITION_IN_GAME);
                _check_tutorial = false;
                _check_condition &= ~CONDITION_IN_GAME;
            }
            // The other flags are resolved only when CheckEnvironment passes. If the IN_GAME step
            // already cleared _check_tutorial and this step is skipped, the leftover flags stay
            // pending until the next TUTORIAL_CHECK.
            if (tutorial_t == null && CheckEnvironment())
            {
                tutorial_t = GetUnfinishedTutorial(_check_condition);
                _check_tutorial = false;
                _check_condition = 0;
            }

            if (tutorial_t != null)
            {
                TriggerTutorial(tutorial_t);
            }
        }
    }

    //Offline Tutorial

    public bool IsTutorialFinished(int id)
    {
        // A missing key or any stored value other than 1 counts as unfinished.
        string key = string.Format("Offline_{0}", id);
        if (PlayerPrefs.HasKey(key))
        {
            bool finished = PlayerPrefs.GetInt(key) == 1;
            return finished;
        }
        return false;
    }
    void RecordTutorialFinished(int id)
    {
        string key = string.Format("Offline_{0}", id);
        PlayerPrefs.SetInt(key, 1);
    }

    public void ForceRecordTutorialFinish(int id)
    {
        RecordTutorialFinished(id);
    }

    /// <summary>
    /// Resets the running tutorial, if any, and drops it. It then clears the canvas and hides the
    /// skip button, which CLEAR_CANVAS alone does not touch.
    /// </summary>
    public void Reset()
    {
        _check_tutorial = false;
        if (crt_tutorial != null)
        {
            crt_tutorial.Reset();
        }
        crt_tutorial = null;

        DFE.instance.ResetGame();
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
    }

    /// <summary>
    /// Always passes while the socket is disconnected. When connected, it requires the current page
    /// to be LobbyPage with no popup open.
    /// </summary>
    bool CheckEnvironment()
    {
        if (!WebSocketClient.instance.IsConnected )
        {
            return true;
        }

        return MyPage.root.currentPage.name.Equals("LobbyPage") && !MyPage.HasPopup();
    }

    public ITutorial GetUnfinishedTutorial(int condition)
    {
        for (int i = 0; i < tutorial_list.Count; i++)
        {
            ITutorial tutorial_t = tutorial_list[i];
            int id = tutorial_t.GetTutorialID();

            if (!IsTutorialFinished(id) && tutorial_t.IsTriggered(condition))
            {
                return tutorial_t;
            }
        }

        return null;
    }

    /// <summary>
    /// Readies the canvas before Play, so the tutorial's first commands draw on a cleared canvas.
    /// The reward listeners are removed again in OnNoticeFinishTutorial.
    /// </summary>
    void TriggerTutorial(ITutorial tutorial)
    {
        if (tutorial == null)
        {
            return;
        }

        TutorialCanvas.Enable(true);
        TutorialCanvas.Reset();
        tutorial.Play();
        crt_tutorial = tutorial;

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_REWARD, OnGetReward);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_REWARD_WIN, OnCloseReward);
    }

    /// <summary>
    /// Same setup as TriggerTutorial but without calling Play, so the given tutorial becomes
    /// current in whatever state it is already in.
    /// </summary>
    public void SwitchTutorial(ITutorial tutorial)
    {
        if (tutorial == null)
        {
            return;
        }
        
        TutorialCanvas.Enable(true);
        TutorialCanvas.Reset();
        crt_tutorial = tutorial;

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_REWARD, OnGetReward);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_REWARD_WIN, OnCloseReward);
    }

    public ITutorial FindTutorial(int id)
    {
        foreach (var tutorial in tutorial_list)
        {
            if (tutorial.GetTutorialID() == id)
            {
                return tutorial;
            }
        }
        return null;
    }

    #region NoticeHandle

    void OnNoticeSkip(Notification no)
    {
        crt_tutorial.Skip();
    } 

    /// <summary>
    /// Ignored while a tutorial is running. With no info, the request counts as CONDITION_NORMAL.
    /// The flag is set only if some tutorial matches right now, and Update checks again before
    /// triggering.
    /// </summary>
    void OnNoticeCheckTutorial(Notification no)
    {
        if (crt_tutorial != null)
        {
            return;
        }
        
        int condition = no.infoLen > 0 ? (int)no.GetInfo(0) : CONDITION_NORMAL;
        _check_condition |= condition;

        ITutorial tutorial_t = GetUnfinishedTutorial(_check_condition);
        if (tutorial_t != null)
        {
            _check_tutorial = true;
        }
    }

    void OnNoticeLogin(Notification no)
    {
        if (!WebSocketClient.instance.IsConnected)
        {
            return;
        }

        // When connected, players with more than one hero, or more than 16 troops, get tutorials
        // 1101 or 1102 marked finished.
        if (Singleton<PlayerData>.Instance.GetHeroCount() > 1)
        {
            Instance.ForceRecordTutorialFinish(1101);
        }
        if (Singleton<PlayerData>.Instance.troopsInfo.Count > 16)
        {
            Instance.ForceRecordTutorialFinish(1102);
        }
    }

    void OnNoticeFinishTutorial(Notification no)
    {
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
        // Info 0 must be a boxed bool. Only true records completion; either way the canvas is
        // turned off and the current tutorial is dropped.
        bool end_success = (bool)no.GetInfo(0);
        if (crt_tutorial != null && end_success)
        {
            RecordTutorialFinished(crt_tutorial.GetTutorialID());
        }
        TutorialCanvas.Enable(false);
        crt_tutorial = null;

        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GET_REWARD, OnGetReward);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_REWARD_WIN, OnCloseReward);
    }

    /// <summary>
    /// The canvas is hidden while a reward is shown during a tutorial and is turned back on in
    /// OnCloseReward.
    /// </summary>
    void OnGetReward(Notification no)
    {
        TutorialCanvas.Enable(false);
    }

    void OnCloseReward(Notification no)
    {
        TutorialCanvas.Enable(true);
    }

    #endregion

}
