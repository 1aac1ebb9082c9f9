/*
 * Teaches placing a newly bought troop in the battle array: open the troop list, pick the first
 * unselected non-hero troop, press its select button, then swap it with the selected troops. It
 * runs the same SetStep state machine as the buy-troop tutorial. Leaving a step puts reparented UI
 * back under _old_root and removes its listeners, and entering a step builds the cover, text, hint
 * and hand and listens for the event that advances it. Delays go through the single AddTimer slot
 * counted down in Update, and Play(Step) lets another tutorial start it midway.
 */
using UnityEngine;

public class TutorialBattleArray : ITutorial
{
    public const int TUTORIALID = 1102;
    /// <summary>
    /// Values run in NextStep order. WAIT is 0, which is also the value crtStep holds on a new
    /// instance.
    /// </summary>
    public enum Step
    {
        NOT_START = -1,
        WAIT = 0,
        OPEN_TROOP_LIST,
        SELECT_NEW_TROOP,
        USE_NEW_TROOP,
        SELECT_OLD_TROOP,
        END
    }

    private Step crtStep;
    private float timer;
    private System.Action on_time_func;
    /// <summary>
    /// Saved parent shared by the steps that lift UI. In SELECT_OLD_TROOP it ends as the last
    /// selected icon's parent.
    /// </summary>
    private GameObject _old_root;

    /// <summary>
    /// Found inside the SELECT_NEW_TROOP delay, or looked up in USE_NEW_TROOP when the tutorial
    /// starts at that step.
    /// </summary>
    private TroopArrayTab troopPage;
    /// <summary>
    /// Scroll view position from before the 100-unit shift.
    /// </summary>
    private Vector3 _old_offset;


    public TutorialBattleArray()
    {

    }

    public int GetTutorialID()
    {
        return TUTORIALID;
    }

    public void Reset()
    {
        SetStep(Step.NOT_START);
    }

    public bool IsTriggered(int condition)
    {
        // Requires the CONDITION_NORMAL bit.
        if ((condition & TutorialManager.CONDITION_NORMAL) == 0)
        {
            return false;
        }

        if (WebSocketClient.instance.IsConnected)
        {
            // If troop 15 is already selected, the lesson is done, so the tutorial is recorded as
            // finished.
            if (PlayerData.Instance.troopSelected.KContains(15))
            {
                TutorialManager.Instance.ForceRecordTutorialFinish(GetTutorialID());
                return false;
            }

            // Triggers when the player owns at least two more troops than are selected and no
            // rename is pending. Five troops with three selected gives 5 > 4 and triggers; four
            // with three selected does not.
            if (PlayerData.Instance.troopsInfo.Count > PlayerData.Instance.troopSelected.Length + 1 
                && !PlayerData.Instance.needRename) 
            {
                return true;
            }
        }

        return false;
    }

    private void NextStep()
    {
        SetStep((Step)((int)crtStep + 1));
    }

    private void SetStep(Step s)
    {
        // Repeating the current step is a no-op.
        if (s == crtStep)
        {
            return;
        }

        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, false);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_SCREEN_CLICK, new System.Action<Notification>(OnClickScreen));
        SoundManager.StopTalking();

        switch (crtStep)
        {
            // Returns the troop button to its saved parent.
            case Step.OPEN_TROOP_LIST:
                {
                    //move back
                    LobbyPage.instance.troop_btn.gameObject.SetActive(false);
                    LobbyPage.instance.troop_btn.transform.parent = _old_root.transform;
                    LobbyPage.instance.troop_btn.gameObject.SetActive(true);

                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_TROOP_LIST);
                }
                break;

            case Step.SELECT_NEW_TROOP:
                {
                    //move back
                    var set = troopPage.UnselectSet;
                    TroopIcon temp = null;
                    foreach (var tt in set)
                    {
                        if (!EnetityInfo.IsHero(tt.GetTroopID()))
                        {
                            temp = tt;
                            break;
                        }
                    }
                    temp.gameObject.SetActive(false);
                    temp.transform.parent = _old_root.transform;
                    temp.gameObject.SetActive(true);

                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_TROOP_INFO);

                    // Undoes the 100-unit scroll shift.
                    troopPage.scrollView.transform.localPosition = _old_offset;
                }
                break;

            case Step.USE_NEW_TROOP:
                {
                    //move back
                    var btn_select = troopPage.tab_troop.btn_select;
                    btn_select.gameObject.SetActive(false);
                    btn_select.transform.parent = _old_root.transform;
                    btn_select.gameObject.SetActive(true);

                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TRY_TO_CHANGE_TROOP);
                }
                break;

            case Step.SELECT_OLD_TROOP:
                {
                    // Every selected icon goes back under the single parent held in _old_root.
                    var set = troopPage.SelectSet;
                    foreach (var tt in set)
                    {
                        //move back
                        tt.gameObject.SetActive(false);
                        tt.transform.parent = _old_root.transform;
                        tt.gameObject.SetActive(true);
                    }

                    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CHANGE_TROOP);
                }
                break;
        }

        // Assigned before entry code, so a NextStep fired from it counts from the new step.
        crtStep = s;

        switch (crtStep)
        {
            case Step.WAIT:
                {
                    // The cover is off, and OPEN_TROOP_LIST follows after 0.2 s.
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);

                    AddTimer(0.2f, ()=>{
                        NextStep();
                    });
                }
                break;

            case Step.OPEN_TROOP_LIST:
                {
                    // Lifts the troop button above the cover, remembering its parent.
                    _old_root = LobbyPage.instance.troop_btn.transform.parent.gameObject;
                    LobbyPage.instance.troop_btn.gameObject.SetActive(false);
                    LobbyPage.instance.troop_btn.transform.parent = TutorialCanvas.UIContainer.transform;
                    LobbyPage.instance.troop_btn.gameObject.SetActive(true);

                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);

                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-112, -234, 0), UIWidget.Pivot.BottomLeft, Localization.Get("tutorial-open-troop-list"));
                    SoundManager.Speak("tutorial-open-troop-list");

                    var p = GameCamera.instance.GetUIPosition(LobbyPage.instance.troop_btn.transform.position);
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, p);
                    p = GameCamera.instance.GetUIPosition(LobbyPage.instance.troop_btn.transform.position);
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, p);

                    // Opening the troop list moves on to SELECT_NEW_TROOP.
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_TROOP_LIST, (Notification no) => 
                    {
                        NextStep();
                    });
                }
                break;

            case Step.SELECT_NEW_TROOP:
                {
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);

                    //waiting page view.
                    AddTimer(0.7f, () => 
                    {
                        // Runs 0.7 s after entry so the troop page exists.
                        troopPage = MyPage.root.currentPage.GetComponentInChildren<TroopArrayTab>();
                        // Without the page, the step stays put with no listener until Skip.
                        if (troopPage == null)
                        {
                            Debug.LogError("Page Error!!");
                            return;
                        }

                        _old_offset = troopPage.scrollView.transform.localPosition;
                        // Moves the scroll view up 100 units; teardown restores it from
                        // _old_offset.
                        troopPage.scrollView.transform.localPosition = _old_offset + Vector3.up * 100;

                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);

                        // Picks the first icon in UnselectSet that is not a hero.
                        var set = troopPage.UnselectSet;
                        TroopIcon temp = null;
                        foreach (var tt in set)
                        {
                            if (!EnetityInfo.IsHero(tt.GetTroopID()))
                            {
                                temp = tt;
                                break;
                            }
                        }


                        _old_root = temp.transform.parent.gameObject;
                        temp.gameObject.SetActive(false);
                        temp.transform.parent = TutorialCanvas.UIContainer.transform;
                        temp.gameObject.SetActive(true);


                        var p = GameCamera.instance.GetUIPosition(temp.transform.position);
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, p);
                        p = GameCamera.instance.GetUIPosition(temp.transform.position);
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, p);



                        // Opening that troop's info moves on to USE_NEW_TROOP.
                        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_TROOP_INFO, (Notification no) =>
                        {
                            NextStep();
                        });
                    });
                }
                break;

            case Step.USE_NEW_TROOP:
                {
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);

                    //waiting page view.
                    AddTimer(0.7f, () =>
                    {
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);

                        // troopPage is still null when Play(Step) begins here, as it does after
                        // the buy-troop tutorial, so the page is looked up.
                        if (troopPage == null)
                        {
                            troopPage = MyPage.root.currentPage.GetComponentInChildren<TroopArrayTab>();
                        }

                        var btn_select = troopPage.tab_troop.btn_select;


                        // Lifts the select button above the cover, remembering its parent.
                        _old_root = btn_select.transform.parent.gameObject;
                        btn_select.gameObject.SetActive(false);
                        btn_select.transform.parent = TutorialCanvas.UIContainer.transform;
                        btn_select.gameObject.SetActive(true);

                        var p = GameCamera.instance.GetUIPosition(btn_select.transform.position);
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, p);
                        p = GameCamera.instance.GetUIPosition(btn_select.transform.position);
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, p);

                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(157, -176, 0), UIWidget.Pivot.BottomRight, Localization.Get("tutorial-try-change-troop"));
                        SoundManager.Speak("tutorial-try-change-troop");


                        // Trying to change troops moves on to SELECT_OLD_TROOP.
                        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TRY_TO_CHANGE_TROOP, (Notification no) =>
                        {
                            NextStep();
                        });
                    });
                }
                break;

            case Step.SELECT_OLD_TROOP:
                {
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);

                    var set = troopPage.SelectSet;
                    // Every selected icon is lifted onto the tutorial canvas. _old_root is
                    // rewritten on each pass, so it ends as the last icon's parent.
                    foreach (var tt in set)
                    {
                        _old_root = tt.transform.parent.gameObject;

                        //move object
                        tt.gameObject.SetActive(false);
                        tt.transform.parent = TutorialCanvas.UIContainer.transform;
                        tt.gameObject.SetActive(true);
                    }

                    GameObject go = troopPage.spr_hero_icon.gameObject;
                    // A 1030×274 hint frame is placed at spr_hero_icon's UI position offset by
                    // (-7, -75).
                    var pos = GameCamera.instance.GetUIPosition(go.transform.position, new Vector3(-7f, -75f, 0f));
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT_FRAME, pos, new Vector2(1030f, 274f));
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(41f, 203f, 0f), UIWidget.Pivot.TopRight, Localization.Get("tutorial-change-troop"));
                    SoundManager.Speak("tutorial-change-troop");

                    // Changing a troop advances to END.
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CHANGE_TROOP, (Notification no) =>
                    {
                        NextStep();
                    });
                }
                break;

            case Step.END:
                {
                    OnEnd();
                }
                break;
        }
    }

    private void OnClickScreen(Notification no)
    {
        NextStep();
    }

    private void OnClickGameOver(Notification no)
    {
        // Resumes the game before ending the tutorial.
        DFE.instance.ResumeGame();
        SetStep(Step.END);
    }

    public void Play()
    {
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
        // Written directly so NextStep starts at WAIT, whatever crtStep held.
        crtStep = Step.NOT_START;
        NextStep();
    }

    public void Play(Step specialStep)
    {
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
        // Resetting to NOT_START skips teardown, so only the entry of specialStep runs.
        crtStep = Step.NOT_START;
        SetStep(specialStep);
    }

    public void Update()
    {
        if (this.timer > 0f)
        {
            // Counts the pending delay down by frame time and runs the callback once. It keeps a
            // callback that the run itself stored, and clears the spent one.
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
        // Goes through SetStep so the current step's UI is put back first.
        SetStep(Step.END);
    }

    private void OnEnd()
    {
        // Drops any pending delay so a queued step callback cannot run after the end.
        this.on_time_func = null;

        troopPage = null;
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, true);
    }
}
