/*
 * Shows a lobby hint that points at the top activity cell until the player opens the friend list,
 * the chest view or the enlist screen, or another view comes to the front. IsTriggered decides
 * whether it runs by reading the stored record of the bring-a-friend activity. Play moves from
 * NOT_START into CLICK_ACTIVITY and starts listening for view changes. Reaching END clears the
 * canvas, reports the finish to the manager and drops the view listener.
 */
using UnityEngine;
using System.Collections.Generic;

// 升级活动的指引
public class TutorialLevelUpActivity : ITutorial {
	public const int TUTORIALID = 104;
	
	private enum Step {
		NOT_START = -1,
		CLICK_ACTIVITY,		// 点击活动按钮
		END,				// 结束
	}
	/// <summary>
	/// Current step; SetStep ignores a request for the step it already holds, so repeated
	/// notifications do nothing.
	/// </summary>
	private Step crtStep;
	GameObject _old_root = null;
	
	public TutorialLevelUpActivity() {
	}

	public int GetTutorialID() {
		return TUTORIALID;
	}

	public void Reset() {
		SetStep(Step.NOT_START);
	}
	
	/// <summary>
	/// Needs a live connection, win equal to 1 and the normal condition bit, then looks at the
	/// bring-a-friend activity record.
	/// </summary>
	public bool IsTriggered(int condition) {
		// 是否触发
		if (WebSocketClient.instance.IsConnected && Singleton<PlayerData>.Instance.win == 1 &&
			(condition & TutorialManager.CONDITION_NORMAL) != 0) {
			ActivityInfo info = Grid.GetActivityByType((int)ActivityManager.ActivityType.BringFriendToGame);
			// No stored record for this activity means the guide is shown.
			if (!Singleton<PlayerData>.Instance.activity.ContainsKey(info.id)) {
				return true;
			}
			// The stored activity value is parsed into a dictionary, and the key "1" alone decides
			// the result: present means record the finish and return false, absent means return
			// true.
			Dictionary<string, object> all_data = DataParser.ToObject<Dictionary<string, object>>(
				Singleton<PlayerData>.Instance.activity[info.id]
			);
			if (all_data.ContainsKey("1")) {
				// 有赢取过-标记完成吧
				TutorialManager.Instance.ForceRecordTutorialFinish(GetTutorialID());
			}
			else {
				return true;
			}
		}
		return false;
	}

	private void NextStep() {
		// Moves to the next enum value by integer, so from NOT_START (-1) it goes to
		// CLICK_ACTIVITY (0).
		SetStep((Step)((int)crtStep + 1));
	}
	
	private void SetStep(Step s) {
		if (s == crtStep) {
			return;
		}
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		
		Step oldStep = crtStep;
		// Teardown depends on the step being left. Only CLICK_ACTIVITY registered listeners, so
		// only it removes any.
		switch(oldStep) {
		case Step.CLICK_ACTIVITY:
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_FRIEND_LIST);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_CHEST_VIEW);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ENLIST);
			break;
		}
		crtStep = s;
		
		switch(crtStep) {
		case Step.CLICK_ACTIVITY:
			// Takes the first child cell of type TopActivity. If there is none, no hint or hand is
			// drawn, but the listeners are still added below.
			ActivityCell[] allCell = LobbyPage.instance.gridActivity.GetComponentsInChildren<ActivityCell>();
			ActivityCell targetCell = null;
			foreach (ActivityCell cell in allCell) {
				if (cell.GetButtonType() == ActivityCell.TopButtonType.TopActivity) {
					targetCell = cell;
					break;
				}
			}
			if (targetCell != null) {
				Vector3 applyScreenPosition = GameCamera.instance.GetUIPosition(targetCell.transform.position, new Vector3(0, 0, 0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, applyScreenPosition);
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, applyScreenPosition, 0.7f);
			}
			
			// Each of these three notifications ends the guide.
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_FRIEND_LIST, (Notification n) => {
				SetStep(Step.END);
				// 此时不算完成指引
			});
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_CHEST_VIEW, (Notification n) => {
				SetStep(Step.END);
				// 此时不算完成指引
			});
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ENLIST, (Notification n) => {
				SetStep(Step.END);
				// 此时不算完成指引
			});
			break;
		case Step.END:
			OnEnd();
			break;
		}
	}

    /// <summary>
    /// Returns early while the chest window is shown; otherwise does nothing.
    /// </summary>
    public void Update() {
        if (LobbyPage.instance.chest_win.IsShow) {
            return;
        }
    }

	public void Skip() {
	}

	private void OnChangeView(Notification no) {
		if (crtStep != Step.END) {
			SetStep(Step.END);
		}
	}
	
	public void Play() {
		// Sets the step directly instead of through SetStep, so no teardown runs and NextStep goes
		// from -1 to CLICK_ACTIVITY.
		crtStep = Step.NOT_START;
		
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
		
		NextStep();
		
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
	}

	private void OnEnd() {
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		
		// 在Manager把这个指引标为 完成状态了
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, false);
		// Without this removal, a later view change would still call OnChangeView after the guide
		// has ended.
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
	}
}
