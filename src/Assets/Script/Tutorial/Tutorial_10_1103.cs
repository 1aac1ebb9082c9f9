/*
 * Guides a player who can afford a troop, but owns none with a purchase product, through buying
 * one: a scrolling hint in the lobby, then the troop button, then an affordable troop icon, then
 * its upgrade button. SetStep is the whole state machine: each call first undoes the step being
 * left, putting reparented UI back and removing its listeners, and then builds the new step. Steps
 * advance on NotificationCenter events or on the single delay stored by AddTimer and counted down
 * in Update. UI objects are lifted onto TutorialCanvas.UIContainer so they show above the cover,
 * and are later returned to the parent saved in _old_root.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialBuyTroop : ITutorial
{
    public const int TUTORIALID = 1103;
    /// <summary>
    /// NextStep adds one to the value, so the first five entries form the normal path and BUY_TROOP
    /// + 1 is END; HIDE_HINT and JUMP_TO_TUTORIAL_BATTLE_ARRAY are reached only by passing them to
    /// SetStep directly.
    /// </summary>
    private enum Step
    {
        NOT_START = -1,
        HINT_BUY_TROOP,
        GOTO_TROOP,
        SELECT_TROOP,
        BUY_TROOP,
        END,
        HIDE_HINT,
        JUMP_TO_TUTORIAL_BATTLE_ARRAY
    }

    /// <summary>
    /// A new instance starts at 0 (HINT_BUY_TROOP), not NOT_START, which is why Play writes
    /// NOT_START before advancing.
    /// </summary>
    private Step crtStep;
    /// <summary>
    /// Seconds left before on_time_func runs; only one delay can be pending at a time.
    /// </summary>
    private float timer;
    private System.Action on_time_func;
    /// <summary>
    /// Parent saved before an object is moved onto the tutorial canvas. GOTO_TROOP and SELECT_TROOP
    /// share it, which works because SetStep restores the old step before the new step overwrites
    /// it.
    /// </summary>
    private GameObject _old_root;

    private TroopArrayTab troopPage;
    /// <summary>
    /// Scroll view position from before SELECT_TROOP shifted it.
    /// </summary>
    private Vector3 _old_offset;
    private TroopIcon targetTroopIcon;
    /// <summary>
    /// spr_hero depth from before GOTO_TROOP raised it to 301.
    /// </summary>
    private int _oldZOrder;

    /// <summary>
    /// Handle of the hand coroutine running on TutorialManager, kept so a later step can stop it.
    /// </summary>
    private Coroutine _showHand;


    public TutorialBuyTroop()
    {

    }

    public int GetTutorialID()
    {
        return TUTORIALID;
    }

    /// <summary>
    /// NOT_START has no entry case, so this only tears down the current step.
    /// </summary>
    public void Reset()
    {
        SetStep(Step.NOT_START);
    }

    public bool IsTriggered(int condition)
    {
        // Requires the CONDITION_NORMAL bit and a live connection.
        if ((condition & TutorialManager.CONDITION_NORMAL) == 0 || !WebSocketClient.instance.IsConnected)
        {
            return false;
        }

        // Owning any troop other than ID 15 that has a "troop" product in Grid means a purchase
        // already happened, so the tutorial is recorded as finished instead of shown.
        foreach (var pair in PlayerData.Instance.troopsInfo)
        {
            if (pair.Key == 15)
                continue;

            var product = Grid.GetProductWithValueID("troop", pair.Key);
            if (product != null)
            {
                TutorialManager.Instance.ForceRecordTutorialFinish(GetTutorialID());
                return false;
            }
        }

        // Otherwise it triggers once gold reaches the configured gold_limit: with a limit of 500
        // it triggers at 500 gold but not at 499.
        var gold_limit = Singleton<TutorialConfig>.Instance.GetConfig<int>(GetTutorialID(), "gold_limit");
        if (PlayerData.Instance.gold >= gold_limit)
        {
            return true;
        }

        return false;
    }

    private void NextStep()
    {
        SetStep((Step)((int)crtStep + 1));
    }

    private void SetStep(Step s)
    {
        // Repeating the current step is a no-op, so a duplicate notification does not rebuild it.
        if (s == crtStep)
        {
            return;
        }

        // Cleanup shared by every transition: canvas, screen listening, pending delay,
        // screen-click listener and voice.
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, false);
        ClearTimer();
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_SCREEN_CLICK, new System.Action<Notification>(OnClickScreen));
        SoundManager.StopTalking();

        switch (crtStep)
        {
            case Step.HINT_BUY_TROOP:
                {
                    // Stops a hand coroutine that has not fired yet, so it cannot show the hand
                    // during the next step.
                    _stopShowHand();
                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, new System.Action<Notification>(OnCloseHint));
                    // These IDs are removed by ID alone; the scroll-text handler is a lambda with
                    // no kept reference.
                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_FRIEND_LIST);
                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_CHEST_VIEW);

                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_SCROLL_TEXT_CLICK);
                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_ONCLICK_LOBBY_GUILD);
                }
                break;

            case Step.GOTO_TROOP:
                {
                    //move back
                    LobbyPage.instance.troop_btn.gameObject.SetActive(false);
                    // Puts the troop button back under its saved parent and restores spr_hero's
                    // depth.
                    LobbyPage.instance.troop_btn.transform.parent = _old_root.transform;
                    LobbyPage.instance.troop_btn.gameObject.SetActive(true);
                    LobbyPage.instance.spr_hero.SetZOrder(_oldZOrder);

                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_TROOP_LIST);
                }
                break;

            case Step.SELECT_TROOP:
                {
                    //move back
                    targetTroopIcon.gameObject.SetActive(false);
                    // Returns the icon and the scroll view to where SELECT_TROOP found them.
                    targetTroopIcon.transform.parent = _old_root.transform;
                    targetTroopIcon.gameObject.SetActive(true);
                    troopPage.scrollView.transform.localPosition = _old_offset;

                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_TROOP_INFO);
                }
                break;

            case Step.BUY_TROOP:
                {
                    // Both handlers were added inside the BUY_TROOP delay and are removed before
                    // JUMP_TO_TUTORIAL_BATTLE_ARRAY adds its own CLOSE_TROOP_INFO handler.
                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_TROOP_INFO);
                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TRY_TO_BUY_TROOP);
                }
                break;

            case Step.JUMP_TO_TUTORIAL_BATTLE_ARRAY:
                {
                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_TROOP_INFO);
                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_REWARD_WIN, OnCloseReward);
                }
                break;
        }

        // Assigned before the entry code, so a NextStep fired from within it counts from the new
        // step.
        crtStep = s;

        switch (crtStep)
        {
            case Step.HINT_BUY_TROOP:
                {
                    var gold_limit = Singleton<TutorialConfig>.Instance.GetConfig<int>(GetTutorialID(), "gold_limit");
                    // The scroll text quotes gold_limit. Clicking it advances, while bringing
                    // another view to front, opening the friend list, the chest view or the guild
                    // ends the tutorial through OnCloseHint.
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_SCROLL_TEXT, new Vector3(591, -172, 0), new Vector3(228, -172, 0), UIWidget.Pivot.TopLeft, Localization.Format("tutorial-buy-troop-1", gold_limit));

                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, new System.Action<Notification>(OnCloseHint));
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_FRIEND_LIST, new System.Action<Notification>(OnCloseHint));
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_CHEST_VIEW, new System.Action<Notification>(OnCloseHint));
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_ONCLICK_LOBBY_GUILD, new System.Action<Notification>(OnCloseHint));

                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_SCROLL_TEXT_CLICK, (Notification n) => {
                        NextStep();
                    });

                    _stopShowHand();
                    // The hand appears 0.6 s later over the embattle button.
                    _showHand = TutorialManager.Instance.StartCoroutine(_showHandInStep1());
                }
                break;

            case Step.GOTO_TROOP:
                {
                    //move object
                    _old_root = LobbyPage.instance.troop_btn.transform.parent.gameObject;
                    LobbyPage.instance.troop_btn.gameObject.SetActive(false);
                    LobbyPage.instance.troop_btn.transform.parent = TutorialCanvas.UIContainer.transform;
                    LobbyPage.instance.troop_btn.gameObject.SetActive(true);
                    _oldZOrder = LobbyPage.instance.spr_hero.zOrder;
                    LobbyPage.instance.spr_hero.SetZOrder(301);

                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);

                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-216, -234, 0), UIWidget.Pivot.BottomLeft, Localization.Get("tutorial-buy-troop-2"));
                    SoundManager.Speak("tutorial-buy-troop-2");

                    var p = GameCamera.instance.GetUIPosition(LobbyPage.instance.troop_btn.transform.position);
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, p);
                    p = GameCamera.instance.GetUIPosition(LobbyPage.instance.troop_btn.transform.position);
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, p);

                    // Opening the troop list moves on to SELECT_TROOP.
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_TROOP_LIST, (Notification no) =>
                    {
                        NextStep();
                    });
                }
                break;

            case Step.SELECT_TROOP:
                {
                    // The cover is off while the troop page opens, and the 0.7 s delay below waits
                    // for that page.
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);

                    //waiting page view.
                    AddTimer(0.7f, () =>
                    {
                        troopPage = MyPage.root.currentPage.GetComponentInChildren<TroopArrayTab>();
                        // Without the page, the step stays at SELECT_TROOP with no listener, so it
                        // only leaves through Skip or another SetStep.
                        if (troopPage == null)
                        {
                            Debug.LogError("Page Error!!");
                            return;
                        }

                        var gold_limit = Singleton<TutorialConfig>.Instance.GetConfig<int>(GetTutorialID(), "gold_limit");
                        // Targets the first not-owned troop whose "troop" product costs no more
                        // than gold_limit, that is, one the player can pay for now.
                        var set = troopPage.NotOwnSet;
                        targetTroopIcon = null;
                        foreach (var tt in set)
                        {
                            var product = Grid.GetProductWithValueID("troop", tt.GetTroopID());
                            if (product != null && product.currency.num <= gold_limit)
                            {
                                targetTroopIcon = tt;
                                break;
                            }
                        }


                        var spr_select = troopPage.spr_hero_icon.transform.localPosition;
                        var targetPos = targetTroopIcon.transform.localPosition;
                        
                        
                        // Shifts the scroll view by the vertical gap between the target icon and
                        // spr_hero_icon, so the target lines up with that icon. A target at y -300
                        // and a hero icon at y -100 give diff -200, which moves the scroll view up
                        // by 200.
                        var diff = targetPos.y - spr_select.y;

                        _old_offset = troopPage.scrollView.transform.localPosition;

                        troopPage.scrollView.transform.localPosition = _old_offset - Vector3.up * diff;


                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);

                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-425, 307, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-buy-troop-3"));
                        SoundManager.Speak("tutorial-buy-troop-3");

                        //move object
                        _old_root = targetTroopIcon.transform.parent.gameObject;
                        targetTroopIcon.gameObject.SetActive(false);
                        targetTroopIcon.transform.parent = TutorialCanvas.UIContainer.transform;
                        targetTroopIcon.gameObject.SetActive(true);

                        var p = GameCamera.instance.GetUIPosition(targetTroopIcon.transform.position);
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, p);
                        p = GameCamera.instance.GetUIPosition(targetTroopIcon.transform.position);
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, p);

                        // Opening the troop's info advances to BUY_TROOP.
                        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_TROOP_INFO, (Notification no) =>
                        {
                            NextStep();
                        });
                    });
                }
                break;

            case Step.BUY_TROOP:
                {
                    AddTimer(0.7f, () =>
                    {
                        // Runs 0.7 s after entry so the troop info is open before its upgrade
                        // button is pointed at.
                        var btn = troopPage.tab_troop.btn_upgrade;
                        var p = GameCamera.instance.GetUIPosition(btn.transform.position);
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, p);
                        p = GameCamera.instance.GetUIPosition(btn.transform.position);
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, p);

                        // Closing the info without buying ends the tutorial. Trying to buy moves
                        // to JUMP_TO_TUTORIAL_BATTLE_ARRAY, which waits for the reward window.
                        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_TROOP_INFO, (Notification no) =>
                        {
                            SetStep(Step.END);
                        });

                        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TRY_TO_BUY_TROOP, (Notification no) =>
                        {
                            SetStep(Step.JUMP_TO_TUTORIAL_BATTLE_ARRAY);
                        });
                    });
                }
                break;


            case Step.HIDE_HINT:
                {
                    // The scroll text fades over 0.5 s, and END follows after 1 s.
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.HIDE_SCROLL_TEXT, 0.5f);
                    AddTimer(1f, () =>
                    {
                        SetStep(Step.END);
                    });
                }
                break;

            case Step.JUMP_TO_TUTORIAL_BATTLE_ARRAY:
                {
                    // Closing the troop info still ends the tutorial, while closing the reward
                    // window ends it and may start the battle-array tutorial.
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_TROOP_INFO, (Notification no) =>
                    {
                        SetStep(Step.END);
                    });

                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_REWARD_WIN, OnCloseReward);
                }
                break;

            case Step.END:
                {
                    OnEnd();
                }
                break;
        }
    }

    private void _stopShowHand()
    {
        if (_showHand != null)
        {
            TutorialManager.Instance.StopCoroutine(_showHand);
            _showHand = null;
        }
    }

    private IEnumerator _showHandInStep1()
    {
        // Waits 0.6 s, then shows the hand at the embattle button's UI position offset by (20,
        // -100).
        yield return new WaitForSeconds(0.6f);

        var pos = GameCamera.instance.GetUIPosition(LobbyPage.instance.embattle_btn.transform.position, new Vector3(20f, -100f, 0f));
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos);
    }

    private void OnClickScreen(Notification no)
    {
        NextStep();
    }

    private void OnCloseHint(Notification no)
    {
        SetStep(Step.END);
    }

    private void OnChangeView(Notification no)
    {
        SetStep(Step.END);
    }

    private void OnCloseReward(Notification no)
    {
        // END runs first and notifies TUTORIAL_FINISH. Only then is the battle-array tutorial
        // switched in and started directly at USE_NEW_TROOP, skipping its troop-list steps.
        SetStep(Step.END);

        ITutorial find = TutorialManager.Instance.FindTutorial(TutorialBattleArray.TUTORIALID);
        if (find != null && find.IsTriggered(TutorialManager.CONDITION_NORMAL))
        {
            var tt = find as TutorialBattleArray;
            TutorialManager.Instance.SwitchTutorial(tt);
            tt.Play(TutorialBattleArray.Step.USE_NEW_TROOP);
        }
    }

    public void Play()
    {
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
        // Writing NOT_START directly skips teardown and makes NextStep land on HINT_BUY_TROOP,
        // whatever crtStep held before.
        crtStep = Step.NOT_START;
        _stopShowHand();
        NextStep();
    }

    public void Update()
    {
        // Counts the pending delay down by frame time, and the callback runs once when the delay
        // crosses zero. If the callback stored a new callback, for example by entering a step that
        // calls AddTimer, the comparison keeps it; otherwise the spent callback is cleared.
        if (this.timer > 0f)
        {
            this.timer -= Time.deltaTime;
            if (this.timer <= 0f && this.on_time_func != null)
            {
                System.Delegate obj = this.on_time_func;
                this.on_time_func.Invoke();

                if (obj == this.on_time_func)
                {
                    this.on_time_func = null;
                }
            }
        }
    }

    private void AddTimer(float t, System.Action func)
    {
        // Replaces any pending delay, since there is room for only one.
        this.timer = t;
        this.on_time_func = func;
    }

    private void ClearTimer()
    {
        this.timer = 0f;
        this.on_time_func = null;
    }

    public void Skip()
    {
        // Goes through SetStep so the current step's UI is put back before the tutorial ends.
        SetStep(Step.END);
    }

    private void OnEnd()
    {
        // Drops any pending delay so a step callback cannot run after the end.
        this.on_time_func = null;

        troopPage = null;
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);

        // built reports whether the player now owns any troop with a "troop" product. Unlike
        // IsTriggered, ID 15 is not skipped here.
        bool built = false;
        foreach (var pair in PlayerData.Instance.troopsInfo)
        {
            var product = Grid.GetProductWithValueID("troop", pair.Key);
            if (product != null)
            {
                built = true;
                break;
            }
        }

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, built);
    }
}
