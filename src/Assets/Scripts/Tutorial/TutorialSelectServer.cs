/*
 * Guides a player with high latency toward changing server. It first shows an alert, then points
 * at the settings button in the resource bar, then at the servers button in the settings window.
 * Each highlighted button is moved under the tutorial container while its step is active and put
 * back when the step is left, using one shared _old_root. The alert's second callback, Skip, or
 * opening the server selection leads to END, which reports the finish with true.
 */
using UnityEngine;

// 选择服务器的指引
public class TutorialSelectServer : ITutorial {
	public const int TUTORIALID = 2001;
	
	private enum Step {
		NOT_START = -1,
		SHOW_ALERT,						// 显示高延迟警告弹窗
		GUIDE_TO_SETTING, 		// 指引到设置界面
		GUIDE_TO_SELECT_SERVER,			// 指引到服务器选择界面
		END,							// 结束
	}
	private Step crtStep;

    float timer = 0;
    System.Action on_time_func;
    /// <summary>
    /// Parent of whichever button is currently moved. It is safe to share because leaving a step
    /// restores its button before the next step overwrites this field.
    /// </summary>
    GameObject _old_root = null;
	Vector3 _old_offset = Vector3.zero;

	public TutorialSelectServer() {
	}
	
	public int GetTutorialID() {
		return TUTORIALID;
	}
	
	public void Reset() {
		SetStep(Step.NOT_START);
	}
	
	/// <summary>
	/// Runs only when the ping condition bit is set and the socket is connected.
	/// </summary>
	public bool IsTriggered(int condition) {
		// 是否触发
		if ((condition & TutorialManager.CONDITION_PING) == 0)
			return false;
		// 延迟数据已到，而且已连接，才显示
		if (WebSocketClient.instance.IsConnected) {
			return true;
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
		// On every real step change, screen listening is turned off and OnClickScreen is removed,
		// so a screen click reaches only the step that turns listening back on.
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, false);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_SCREEN_CLICK, OnClickScreen);
		
		Step oldStep = crtStep;
		switch(oldStep) {
		case Step.SHOW_ALERT:{
			// Leaving the alert toward another step clears popups and returns to the lobby. Going
			// straight to END, as the alert's second callback does, leaves the current page as it
			// is.
			if (s != Step.END) {
				MyPage.RootPopClear();
				MyPage.RootSwitchTo(typeof(LobbyPage).Name);
			}
		}
		break;
        case Step.GUIDE_TO_SETTING:{
            // The config button is disabled, moved back under its saved parent, re-enabled, and
            // its listener is removed.
            var btn = ResourceBar._instance.config_btn;
            btn.gameObject.SetActive(false);
            btn.transform.parent = _old_root.transform;
            btn.gameObject.SetActive(true);

            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_SETTING);
        }
		break;
        case Step.GUIDE_TO_SELECT_SERVER:{ 
            var btn = SettingsWin._instance.servers_btn;
            btn.gameObject.SetActive(false);
            btn.transform.parent = _old_root.transform;
            btn.gameObject.SetActive(true);

            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_SELECT_SERVER);
        }
		break;
		}
		crtStep = s;
		switch(crtStep) {
		// Popups are cleared before the alert opens. The alert's first callback moves to the
		// settings step and its second ends the guide.
		case Step.SHOW_ALERT:{
			MyPage.RootPopClear();
			Alert.Init(Localization.Get("tutorial-high-latency-alert"), () => {
				NextStep();
			}, () => {
				SetStep(Step.END);
			});
		}
		break;
        case Step.GUIDE_TO_SETTING:{
            // The parent is saved before the button moves into the container so the teardown above
            // can restore it.
            _old_root = ResourceBar._instance.config_btn.transform.parent.gameObject;
            ResourceBar._instance.config_btn.gameObject.SetActive(false);
            ResourceBar._instance.config_btn.transform.parent = TutorialCanvas.UIContainer.transform;
            ResourceBar._instance.config_btn.gameObject.SetActive(true);
            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
            
            Vector3 applyScreenPosition = GameCamera.instance.GetUIPosition(ResourceBar._instance.config_btn.transform.position, new Vector3(0, 0, 0));
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, applyScreenPosition);
        	TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, applyScreenPosition);
        
            // Opening the settings window moves on to the servers-button step.
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_SETTING, (Notification no) => {
                NextStep();
            });
        }
		break;
        case Step.GUIDE_TO_SELECT_SERVER:{
            _old_root = SettingsWin._instance.servers_btn.transform.parent.gameObject;
            SettingsWin._instance.servers_btn.gameObject.SetActive(false);
            SettingsWin._instance.servers_btn.transform.parent = TutorialCanvas.UIContainer.transform;
            SettingsWin._instance.servers_btn.gameObject.SetActive(true);

            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, true);
            
            // The servers button is given an offset of (-95, 0, 0) for its hint point, while the
            // settings button uses a zero offset.
            Vector3 applyScreenPosition = GameCamera.instance.GetUIPosition(SettingsWin._instance.servers_btn.transform.position, new Vector3(-95, 0, 0));
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, applyScreenPosition);
        	TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, applyScreenPosition);
        
            // Opening the server selection is the last guided action: NextStep from here reaches
            // END.
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_SELECT_SERVER, (Notification no) => {
                NextStep();
            });
        }
		break;
		case Step.END:
			OnEnd();
			break;
		}
	}

    private void OnClickScreen(Notification no) {
        NextStep();
    }
	
	public void Play() {
		// Set directly so no teardown runs; NextStep enters SHOW_ALERT.
		crtStep = Step.NOT_START;
		
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
		
		NextStep();
	}

	/// <summary>
	/// Counts down the one-shot timer. The callback is cleared only if it did not set a new one;
	/// unlike the 2v2 guide, this has no chest-window pause.
	/// </summary>
	public void Update() {
		if (timer > 0) {
			timer -= Time.deltaTime;
			if (timer <= 0 && on_time_func != null) {
				System.Action f = on_time_func;
				on_time_func();
				if (f == on_time_func) {
					on_time_func = null;
				}
			}
		}
	}
	
	private void AddTimer(float t, System.Action func) {
		timer = t;
		on_time_func = func;
	}
	
	private void ClearTimer() {
		timer = 0;
		on_time_func = null;
	}
	
	/// <summary>
	/// Jumps to END. The current step's button is still put back first, and from SHOW_ALERT no page
	/// switch happens.
	/// </summary>
	public void Skip() {
		SetStep(Step.END);
	}

	private void OnEnd() {
        // Drops any pending callback so it cannot fire after the guide has ended.
        on_time_func = null;
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		
		// 在Manager把这个指引标为 完成状态了
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, true);
	}
}
