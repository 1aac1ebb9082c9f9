/*
 * Runs a timed, step-by-step battle tutorial shown on the tutorial canvas for a first online
 * match. Play starts the sequence, and SetStep drives everything: it tears down the old step's
 * listeners and UI, then sets up the new step. Steps move forward through a single countdown timer
 * that Update advances, notification callbacks (troop info view, skill button, voice end, screen
 * click), or Skip and the game-over notification, both of which jump to END. Only one pending
 * timer exists at a time, so each AddTimer replaces the previous one.
 */
using System;
using System.Collections;
using UnityEngine;

// A/B test
public class TutorialSimpleBattle_v2 : ITutorial
{
    public const int TUTORIALID = 103;
    /// <summary>
    /// Order matters: NextStep adds one to the current value, so reordering members changes which
    /// step follows which.
    /// </summary>
    private enum Step
    {
        /// <summary>
        /// Set to -1 so that NextStep from this value lands on WAIT_START (0).
        /// </summary>
        NOT_START = -1,
        WAIT_START = 0, // wait for 2s
        TEACH_SELECT,
        COUNT_DOWN,
        WAIT_SHOW_INFO,
        SHOW_INFO,
        WAIT_INFO_SHOWN,
        INFO_ATK,
        INFO_ARMOR,
        INFO_INCOME_1,
        INFO_INCOME_2,
        WAIT_SKILL,
        SKILL,
        END
    }
    /// <summary>
    /// Current step; SetStep reads it to run the exit actions of the old step before overwriting
    /// it.
    /// </summary>
    private Step crtStep;
    /// <summary>
    /// Seconds left on the single pending timer; Update counts it down only while it is above zero.
    /// </summary>
    private float timer;
    /// <summary>
    /// Callback run when timer reaches zero; AddTimer and ClearTimer always set it together with
    /// timer.
    /// </summary>
    Action on_time_func;

    /// <summary>
    /// Original parent of the troop buttons and sign, saved by MoveTroopBtnsUp and used by
    /// MoveTroopBtnsDown to restore them.
    /// </summary>
    private GameObject _old_root = null;
    /// <summary>
    /// Original parent of the skill button, saved and restored in the same way as _old_root.
    /// </summary>
    private GameObject _old_root_2 = null;


    private float _wait_game_time = 0;
    /// <summary>
    /// Handle to the UpdateSelect coroutine, kept so OnSelectTroop can stop it once the player
    /// picks a troop.
    /// </summary>
    private Coroutine _select;

    public TutorialSimpleBattle_v2()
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

    /// <summary>
    /// Fires only when every check holds: socket connected, no battles played, the condition flag
    /// includes in-game, online game, AB group "A", room player and matching.
    /// </summary>
    public bool IsTriggered(int condition)
    {
        return WebSocketClient.instance.IsConnected && Singleton<PlayerData>.Instance.battleNum <= 0 && ((condition & TutorialManager.CONDITION_IN_GAME) != 0 && RoomData.isOnlineGame && Singleton<MyABTest>.Instance.IsGroupInTag(MyABTest.TestID.BattleTutorial, "A")) && RoomData.isRoomPlayer && DFE.instance.isMatching;
    }

    private void NextStep()
    {
        SetStep(crtStep + 1);
    }

    /// <summary>
    /// Does nothing if s is already the current step. Otherwise it clears the timer, canvas, voice
    /// listener and old-step hooks first, so no callback from the previous step can fire after the
    /// switch.
    /// </summary>
    private void SetStep(Step s)
    {
        if (s == crtStep)
            return;

        ClearTimer();

        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);

        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VOICE_SOUND_OVER, OnVoiceOver);

        // Talking is not stopped when leaving TEACH_SELECT, so its voice line keeps playing into
        // COUNT_DOWN, which shows the same text without speaking again.
        if (crtStep != Step.TEACH_SELECT)
            SoundManager.StopTalking();

        switch (crtStep)
        {
            case Step.WAIT_START:
                break;
            case Step.INFO_ATK:
            case Step.INFO_ARMOR:
            case Step.INFO_INCOME_1:
            case Step.INFO_INCOME_2:
                // Each INFO step raises the buttons on entry and lowers them here on exit, so Up
                // and Down always run in pairs.
                MoveTroopBtnsDown();
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, false);
                // Removes every TUTORIAL_SCREEN_CLICK listener, because the INFO steps register
                // anonymous lambdas that cannot be removed by reference.
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_SCREEN_CLICK);
                break;
            case Step.SHOW_INFO:
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_TROOP_INFO, OnNotifyViewTroopInfo);
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ON_SHOW_INGAME_CONFIG, OnNotifyShowOtherView);
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ON_SHOW_INGAME_PLAYER_INFO, OnNotifyShowOtherView);
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ON_HIDE_INGAME_CONFIG, OnNotifyHideOtherView);
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ON_HIDE_INGAME_PLAYER_INFO, OnNotifyHideOtherView);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
                break;
            case Step.COUNT_DOWN:
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
                break;
            case Step.WAIT_SKILL:
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SKILL_BTN_ACTIVE, OnNotifySkillBtnActive);
                break;
        }

        crtStep = s;
        switch (crtStep)
        {
            case Step.WAIT_START:
                // WAIT_START lasts 2 seconds, then advances to TEACH_SELECT.
                AddTimer(2, () => {
                    NextStep();
                });
                break;
            case Step.TEACH_SELECT:
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-548, 161, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-force-match-3", true), 400);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, true, new Vector3(-434, 177, 0));
                // The coroutine runs on TutorialManager because this class is not a MonoBehaviour.
                _select = TutorialManager.Instance.StartCoroutine(UpdateSelect());
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CHOOSE_TROOP, OnSelectTroop);
                SoundManager.Speak("tutorial-force-match-3");
                // After 3 seconds the step moves on to COUNT_DOWN whether or not the player has
                // selected a troop.
                AddTimer(3, () =>
                {
                    SetStep(Step.COUNT_DOWN);
                });
                break;
            case Step.COUNT_DOWN:
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-548, 161, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-force-match-3", true), 400);
                // Places the arrow 130 UI units below the on-screen position of the time circle.
                Vector3 pos = GameCamera.instance.GetUIPosition(IngamePage.Instance.time_circle.transform.position, new Vector3(0, -130, 0));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_ARROW_SHAKE, new ArrowInfo(pos, 0, new Vector2(65f, 75f), "tutorial_arrow_2"));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, true, new Vector3(-434, 177, 0));
                AddTimer(3, () => {
                    NextStep();
                });
                break;
            case Step.WAIT_SHOW_INFO:
                AddTimer(4, () => {
                    NextStep();
                });
                break;
            case Step.SHOW_INFO:
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-548, 161, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-force-match-4", true), 400);
                // Points at the third troop button; SHOW_INFO only advances when the player views
                // that button's troop info (see OnNotifyViewTroopInfo).
                Vector3 pos2 = GameCamera.instance.GetUIPosition(IngamePage.Instance.btnz[2].transform.position, Vector3.zero);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos2);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND_PRESS, pos2, 0.7f);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_TROOP_INFO, OnNotifyViewTroopInfo);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ON_SHOW_INGAME_CONFIG, OnNotifyShowOtherView);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ON_SHOW_INGAME_PLAYER_INFO, OnNotifyShowOtherView);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ON_HIDE_INGAME_CONFIG, OnNotifyHideOtherView);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ON_HIDE_INGAME_PLAYER_INFO, OnNotifyHideOtherView);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, true, new Vector3(-434, 177, 0));
                SoundManager.Speak("tutorial-force-match-4");
                break;
            case Step.WAIT_INFO_SHOWN:
                // Disables the normal tip display for the INFO steps; WAIT_SKILL and OnEnd turn it
                // back on.
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.ENABLE_SHOW_TIP, false);
                AddTimer(0.5f, () => {
                    NextStep();
                });
                break;
            case Step.INFO_ATK:
                MoveTroopBtnsUp();
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-525, 214, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-force-match-5", true), 400);
                Vector3 pos3 = GameCamera.instance.GetUIPosition(IngamePage.Instance.tip.troop_icon.transform.position, new Vector3(40f, -151f, 0));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_ANIM_FRAME, 0, pos3, new Vector2(174, 54));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);
                // Each INFO step advances on whichever comes first: a screen click, or the voice
                // line ending (OnVoiceOver).
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, true);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VOICE_SOUND_OVER, OnVoiceOver);
                SoundManager.Speak("tutorial-force-match-5");
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_SCREEN_CLICK, no=> {
                    NextStep();
                });
                // The frame stays 3.5 seconds for the Chinese language setting and 3 seconds
                // otherwise. Because only one timer exists, a voice end before then replaces this
                // timer, and the frame is not moved.
                float time = Localization.language.Equals("中文") ? 3.5f : 3f;
                AddTimer(time, () =>
                {
                    // Moves the frame 165 units right of its first x offset (40 to 205) at the
                    // same height.
                    pos3 = GameCamera.instance.GetUIPosition(IngamePage.Instance.tip.troop_icon.transform.position, new Vector3(205, -151f, 0));
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_ANIM_FRAME, 0, pos3, new Vector2(174, 54));
                });
                break;
            case Step.INFO_ARMOR:
                MoveTroopBtnsUp();
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-525, 214, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-force-match-6", true), 400);
                Vector3 pos4 = GameCamera.instance.GetUIPosition(IngamePage.Instance.tip.troop_icon.transform.position, new Vector3(214f, -102f, 0));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_ANIM_FRAME, 0, pos4, new Vector2(190, 54));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, true);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VOICE_SOUND_OVER, OnVoiceOver);
                SoundManager.Speak("tutorial-force-match-6");
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_SCREEN_CLICK, (no)=> { NextStep(); });
                break;
            case Step.INFO_INCOME_1:
                MoveTroopBtnsUp();
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-525, 214, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-force-match-7", true), 400);
                Vector3 pos5 = GameCamera.instance.GetUIPosition(IngamePage.Instance.tip.troop_icon.transform.position, new Vector3(107f, -30f, 0));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_ANIM_FRAME, 0, pos5, new Vector2(116, 30));
                pos5 = GameCamera.instance.GetUIPosition(IngamePage.Instance.selfIncome.transform.position, new Vector3(10f, 0, 0));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_ANIM_FRAME, 1, pos5, new Vector2(100, 32));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, true);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VOICE_SOUND_OVER, OnVoiceOver);
                SoundManager.Speak("tutorial-force-match-7");
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_SCREEN_CLICK, (no)=> { NextStep(); });
                break;
            case Step.INFO_INCOME_2:
                MoveTroopBtnsUp();
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-525, 214, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-force-match-8", true), 400);
                Vector3 pos6 = GameCamera.instance.GetUIPosition(IngamePage.Instance.selfIncome.transform.position, new Vector3(-60f, 0, 0));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_ANIM_ARROW, pos6);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, true);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VOICE_SOUND_OVER, OnVoiceOver);
                SoundManager.Speak("tutorial-force-match-8");
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_SCREEN_CLICK, (no) => { NextStep(); });
                break;
            case Step.WAIT_SKILL:
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.ENABLE_SHOW_TIP, true);
                IngamePage.Instance.HideTooltip(true);
                // self is dereferenced without a check, so the local player's sync data must exist
                // at this point.
                PlayerSyncData self = DFE.instance.GetPlayerSyncData(Singleton<PlayerData>.Instance.id);
                // With no skill uses left the tutorial ends. Otherwise it either waits for the
                // skill cooldown or goes straight to SKILL. For example, with a cooldown of 30 and
                // a game time of 12 it listens for SKILL_BTN_ACTIVE; at a game time of 31 it
                // advances after 0.1s.
                if (self.skillTimes <= 0)
                {
                    AddTimer(0.1f, () =>
                    {
                        SetStep(Step.END);
                    });
                }
                else
                {
                    float cd = Grid.GetGameConfig("skill_cool_down");
                    float gameTime = DFE.instance.gametimeSinceStartup;
                    if (gameTime < cd)
                    {
                        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SKILL_BTN_ACTIVE, OnNotifySkillBtnActive);
                    }
                    else
                    {
                        AddTimer(0.1f, () =>
                        {
                            NextStep();
                        });
                    }
                }
                break;
            case Step.SKILL:
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-525, 214, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-force-match-9", true), 400);
                Vector3 pos7 = GameCamera.instance.GetUIPosition(IngamePage.Instance.btn_skill.transform.position, Vector3.zero);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_ANIM_FRAME, 0, pos7, new Vector2(100, 100));
                // SKILL has no click listener, so it ends only when the voice line finishes, or
                // through Skip or game over.
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VOICE_SOUND_OVER, OnVoiceOver);
                SoundManager.Speak("tutorial-force-match-9");
                break;
            case Step.END:
                OnEnd();
                break;
        }
    }

    /// <summary>
    /// The first info value is cast to int and compared with the ID of the third troop button;
    /// views of any other troop are ignored.
    /// </summary>
    private void OnNotifyViewTroopInfo(Notification no)
    {
        int id = (int)no.GetInfo(0);
        int forceMatchCannonID = IngamePage.Instance.btnz[2].ID;
        if (id == forceMatchCannonID)
        {
            NextStep();
        }
    }

    /// <summary>
    /// Hides the tutorial text while the in-game config or player info panel is open.
    /// </summary>
    private void OnNotifyShowOtherView(Notification no)
    {
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.HIDE_TEXT);
    }

    /// <summary>
    /// Restores the same text, position and pivot that SHOW_INFO set, once the other panel closes.
    /// </summary>
    private void OnNotifyHideOtherView(Notification no)
    {
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-548, 161, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-force-match-4", true), 400);
    }

    private void OnNotifySkillBtnActive(Notification no)
    {
        NextStep();
    }

    /// <summary>
    /// Moves the active troop buttons, the sign and the skill button under the tutorial UI
    /// container. The original parent is read from btnz[0], so all troop buttons and the sign are
    /// assumed to share that parent.
    /// </summary>
    private void MoveTroopBtnsUp()
    {
        _old_root = IngamePage.Instance.btnz[0].transform.parent.gameObject;
        foreach (IngameTroopBtn btn in IngamePage.Instance.btnz)
        {
            // Inactive buttons are left in place; MoveTroopBtnsDown skips them the same way, so
            // the active set must not change between the two calls.
            if (!btn.gameObject.activeSelf)
                continue;

            // due to that btn has listener on GameObject enable which will cause it reset to original position
            // so change to disable first and move it and then enable
            btn.gameObject.SetActive(false);
            btn.transform.parent = TutorialCanvas.UIContainer.transform;
            btn.gameObject.SetActive(true);
        }

        IngamePage.Instance.sign.gameObject.SetActive(false);
        IngamePage.Instance.sign.transform.parent = TutorialCanvas.UIContainer.transform;
        IngamePage.Instance.sign.gameObject.SetActive(true);

        _old_root_2 = IngamePage.Instance.btn_skill.transform.parent.gameObject;
        IngamePage.Instance.btn_skill.gameObject.SetActive(false);
        IngamePage.Instance.btn_skill.transform.parent = TutorialCanvas.UIContainer.transform;
        IngamePage.Instance.btn_skill.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns everything MoveTroopBtnsUp moved to the saved parents and then clears them. It needs
    /// a prior Up call, because it dereferences both saved roots.
    /// </summary>
    private void MoveTroopBtnsDown()
    {
        foreach (IngameTroopBtn btn in IngamePage.Instance.btnz)
        {
            if (!btn.gameObject.activeSelf)
                continue;

            btn.gameObject.SetActive(false);
            btn.transform.parent = _old_root.transform;
            btn.gameObject.SetActive(true);
        }

        IngamePage.Instance.sign.gameObject.SetActive(false);
        IngamePage.Instance.sign.transform.parent = _old_root.transform;
        IngamePage.Instance.sign.gameObject.SetActive(true);

        _old_root = null;

        IngamePage.Instance.btn_skill.gameObject.SetActive(false);
        IngamePage.Instance.btn_skill.transform.parent = _old_root_2.transform;
        IngamePage.Instance.btn_skill.gameObject.SetActive(true);

        _old_root_2 = null;
    }

    /// <summary>
    /// The countdown pauses while the lobby chest window is shown.
    /// </summary>
    public void Update()
    {
        if (LobbyPage.instance.chest_win.IsShow)
            return;
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            if (timer <= 0 && on_time_func != null)
            {
                // The callback may start a new timer, for example through SetStep calling
                // AddTimer. The timer is cleared only if the callback left the same delegate in
                // place, so a freshly added timer survives.
                var func = on_time_func;
                on_time_func();
                if (func == on_time_func)
                    on_time_func = null;
            }
        }
    }

    /// <summary>
    /// Sets selectedId to 5, then 10, then 0, with 0.7s between each, and then shows an arrow 40
    /// units above the first troop button. If the coroutine is stopped early, selectedId keeps
    /// whatever value was last set.
    /// </summary>
    IEnumerator UpdateSelect()
    {
        PlayerSyncData.self.selectedId = 5;
        yield return new WaitForSeconds(0.7f);
        PlayerSyncData.self.selectedId = 10;
        yield return new WaitForSeconds(0.7f);
        PlayerSyncData.self.selectedId = 0;

        Vector3 pos = GameCamera.instance.GetUIPosition(IngamePage.Instance.btnz[0].transform.position, new Vector3(0, 40, 0));
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_ARROW_SHAKE, new ArrowInfo(pos, 0, new Vector2(30f, 35f), "tutorial_arrow"));
    }

    void OnSelectTroop(Notification no)
    {
        if (_select != null)
        {
            TutorialManager.Instance.StopCoroutine(_select);
            _select = null;
        }
    }

    public void Skip()
    {
        // Records both tutorial ID 100 and this tutorial as finished before ending, so neither is
        // triggered again.
        TutorialManager.Instance.ForceRecordTutorialFinish(100);
        TutorialManager.Instance.ForceRecordTutorialFinish(TUTORIALID);
        SetStep(Step.END);
    }

    private void OnVoiceOver(Notification no)
    {
        // Advances on the next timer tick after the voice ends, replacing any pending timer.
        AddTimer(0.01f, () => {
            NextStep();
        });
    }

    /// <summary>
    /// Overwrites any pending timer and callback; only one can be pending.
    /// </summary>
    private void AddTimer(float t, Action func)
    {
        timer = t;
        on_time_func = func;
    }

    private void ClearTimer()
    {
        timer = 0;
        on_time_func = null;
    }

    private void OnGameFinished(Notification no)
    {
        // Acts only on BATTLE_GAME_OVER, jumping to END from any step.
        if (no.id != NotificationID.BATTLE_GAME_OVER)
            return;

        SetStep(Step.END);
    }

    public void Play()
    {
        // Sets crtStep directly instead of through SetStep, so no exit actions run before the
        // first NextStep moves to WAIT_START.
        crtStep = Step.NOT_START;
        _select = null;

        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.BATTLE_GAME_OVER, OnGameFinished);

        NextStep();
    }

    /// <summary>
    /// Undoes the global effects of Play and the INFO steps: tips back on, canvas cleared,
    /// game-over listener removed. It then reports the tutorial as finished.
    /// </summary>
    private void OnEnd()
    {
        _select = null;

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ENABLE_SHOW_TIP, true);

        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.BATTLE_GAME_OVER, OnGameFinished);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, false);
    }
}
