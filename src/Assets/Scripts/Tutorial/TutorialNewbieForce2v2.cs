/*
 * Runs a forced first-match guide for brand-new players in A/B test group "A". The free-match
 * button is highlighted first, then the 2v2 choice is prompted, then the guide waits for the room
 * join. SetStep tears down the old step before it builds the new one. The free-match button is
 * moved under the tutorial container while highlighted and moved back on leave. A one-shot timer,
 * counted down in Update, delays the 2v2 prompt, and a handler for the first battle's end stores a
 * next-day timestamp in PlayerPrefs.
 */
using UnityEngine;

// 强制2v2匹配的指引
public class TutorialNewbieForce2v2 : ITutorial {
    public const int TUTORIALID = 100;

    private enum Step {
		NOT_START = -1,
		START_MATCH,					// 点击开始匹配
		START_CHOOSE_2V2,   			// 点击2v2
		WAIT_FOR_JOIN_GAME,				// 等待进入房间
		END,							// 结束
	}
	private Step crtStep;

    // 计时器
    float timer = 0;
    /// <summary>
    /// Callback that Update runs once the timer reaches zero; AddTimer replaces it, so only one can
    /// be pending.
    /// </summary>
    System.Action on_time_func;
    /// <summary>
    /// Original parent of the free-match button, saved when START_MATCH is entered and used to put
    /// the button back when it is left.
    /// </summary>
    GameObject _old_root = null;

    public TutorialNewbieForce2v2() {
    }

    public int GetTutorialID() {
        return TUTORIALID;
    }

    public void Reset() {
		SetStep(Step.NOT_START);
    }
	
	/// <summary>
	/// Needs a connection, no battles played (battleNum &lt;= 0) and the normal condition bit; the
	/// A/B group check then gives the result.
	/// </summary>
	public bool IsTriggered(int condition) {
		// 是否触发
		if (WebSocketClient.instance.IsConnected && Singleton<PlayerData>.Instance.battleNum <= 0 &&
            (condition & TutorialManager.CONDITION_NORMAL) != 0) {
            // 是完全新手的调控组才出这个教学
            return Singleton<MyABTest>.Instance.IsGroupInTag(MyABTest.TestID.BattleTutorial, "A");
		}
		return false;
	}

    private void NextStep() {
		SetStep((Step)((int)crtStep + 1));
	}
	
	private void SetStep(Step s) {
		if (s == crtStep) {
			return;
		}
		// Clears the previous step's canvas items and voice line before the new step draws its
		// own.
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        SoundManager.StopTalking();

		Step oldStep = crtStep;
		switch(oldStep) {
		case Step.START_MATCH:{
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SELECT_FREE_MATCH);
            // The button is disabled, moved back under its saved parent, then re-enabled, the same
            // order used to move it out.
            LobbyPage.instance.free_btn.gameObject.SetActive(false);
            LobbyPage.instance.free_btn.transform.parent = _old_root.transform;
            _old_root = null;
            LobbyPage.instance.free_btn.gameObject.SetActive(true);
            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
        }
		break;
        case Step.START_CHOOSE_2V2:{
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SELECT_MATCH_2V2);
        }
        break;
        case Step.WAIT_FOR_JOIN_GAME:{
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.JOIN_ROOM);
        }
        break;
        }
		crtStep = s;
		switch(crtStep) {
		case Step.START_MATCH:{
			// Hint and hand point at the button's UI position, and a cover is shown over the rest
			// of the screen.
			Vector3 applyScreenPosition = GameCamera.instance.GetUIPosition(LobbyPage.instance.free_btn.transform.position, new Vector3(0, 0, 0));
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, applyScreenPosition);
        	TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, applyScreenPosition, 0.7f);
            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
            // The parent must be saved before the move, because leaving START_MATCH restores the
            // button from _old_root.
            _old_root = LobbyPage.instance.free_btn.transform.parent.gameObject;
            // 换一下父亲，防止被blur掉
            LobbyPage.instance.free_btn.gameObject.SetActive(false);
            LobbyPage.instance.free_btn.transform.parent = TutorialCanvas.UIContainer.transform;
            LobbyPage.instance.free_btn.gameObject.SetActive(true);

            // The text is placed at a fixed position with a bottom pivot and width 400, and the
            // voice line uses the same localization key.
            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(302, 152, 0), UIWidget.Pivot.Bottom, Localization.Get("tutorial-force-match-1"), 400);
            SoundManager.Speak("tutorial-force-match-1");
            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, true, new Vector3(521, 222, 0));
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SELECT_FREE_MATCH, OnClickMatch);
		}
		break;
        case Step.START_CHOOSE_2V2:{
            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
            // After a 0.3 s delay the text, voice and skip button appear, and the 2v2 listener is
            // added. A 2v2 selection during the delay does not advance the guide. The skip button
            // sits at y 197 for "中文" and at y 225 for other languages.
            AddTimer(0.3f, () => {
                var page = BattlePage.instance;
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(160, 150, 0), UIWidget.Pivot.Bottom, Localization.Get("tutorial-force-match-2"));
                SoundManager.Speak("tutorial-force-match-2");
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SELECT_MATCH_2V2, OnClickMatch2v2);
                if (Localization.language.Equals("中文")) {
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, true, new Vector3(340, 197, 0));
                }
                else {
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, true, new Vector3(340, 225, 0));
                }
            });
        }
        break;
        case Step.WAIT_FOR_JOIN_GAME:{
            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
            // JOIN_ROOM ends the guide; FIRST_BATTLE_OVER writes the next-day key in
            // OnFirstBattleOver.
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.JOIN_ROOM, OnJoinRoom);
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FIRST_BATTLE_OVER, OnFirstBattleOver);
        }
        break;
		case Step.END:
			OnEnd();
            break;
		}
	}

	/// <summary>
	/// While the chest window is shown the early return pauses the countdown. Example: after
	/// AddTimer(0.3f), frames with deltaTime 0.1 run the callback on the third frame.
	/// </summary>
	public void Update() {
        if (LobbyPage.instance.chest_win.IsShow) {
            return;
        }
		
		if (timer > 0) {
			timer -= Time.deltaTime;
			if (timer <= 0 && on_time_func != null) {
				// The callback may call AddTimer itself. The pending callback is cleared only if
				// it is still the one that just ran, so a newly set timer survives.
				System.Action f = on_time_func;
				on_time_func();
				if (f == on_time_func) {
					on_time_func = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Records this tutorial and tutorial 103 as finished, then ends. END still runs the teardown
	/// of the current step.
	/// </summary>
	public void Skip() {
		TutorialManager.Instance.ForceRecordTutorialFinish(TUTORIALID);
        TutorialManager.Instance.ForceRecordTutorialFinish(103);
        SetStep(Step.END);
	}

    /// <summary>
    /// Overwrites any pending timer and callback.
    /// </summary>
    private void AddTimer(float t, System.Action func) {
        timer = t;
        on_time_func = func;
    }

    private void ClearTimer() {
        timer = 0;
        on_time_func = null;
	}

    private void OnClickMatch(Notification no) {
        // 点了匹配
        SetStep(Step.START_CHOOSE_2V2);
    }

    private void OnClickMatch2v2(Notification no) {
        SetStep(Step.WAIT_FOR_JOIN_GAME);
    }

    private void OnJoinRoom(Notification no) {
        // 点了击匹配，进入了房间
        SetStep(Step.END);
    }

	public void Play() {
		// Set directly, not through SetStep, so no teardown runs; NextStep then enters
		// START_MATCH.
		crtStep = Step.NOT_START;
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
		NextStep();
	}

	private void OnEnd() {
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		
		// 在Manager把这个指引标为 完成状态了
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, false);
	}

    private void OnFirstBattleOver(Notification no) {
        // The key is made from the player id, and the value is the tick count of the next local
        // midnight. Example: LocalNow at 15:30 gives Date at 00:00 that day, plus one day gives
        // 00:00 the next day.
        var str_key = string.Format("{0}_ban_mess_popup", Singleton<PlayerData>.Instance.id);
        var now = Singleton<ServerData>.Instance.LocalNow;
        var tomorrow_begin = now.Date + new System.TimeSpan(1, 0, 0,0);

        PlayerPrefs.SetString(str_key, tomorrow_begin.Ticks.ToString());
    }
}
