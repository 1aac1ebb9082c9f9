/*
 * Points a player from the lobby into a match: after a wait that grows with experience, it
 * highlights the free match button, then the 2v2 button on the battle page. Unlike the ticket
 * tutorials, it moves no UI objects and only draws hints, advancing on notifications. Play also
 * registers OnChangeView, which ends the tutorial when another view comes to the front, and OnEnd
 * removes that listener. Opening friends or chests, or enlisting, during the match step also ends
 * it.
 */
using UnityEngine;
using System;

public class TutorialGuide : ITutorial
{
	public const int TUTORIALID = 101;

	/// <summary>
	/// The values are consecutive so that NextStep can add one.
	/// </summary>
	private enum Step
	{
		NOT_START = -1,

		WAIT_SECONDS = 0,
		START_MATCH = 1,
		START_CHOOSE_2V2 = 2,

		END = 3,
	}
	private Step crtStep;

	private float timer = 0;	// 当计时器在运行时必须是大于零的
	private Action on_time_func = null;

	private GameObject _old_root = null;
	
	public TutorialGuide ()
	{
	}

	#region ITutorial implement
	public int GetTutorialID ()
	{
		return TUTORIALID;
	}



	public void Reset()
	{
		this.SetStep(Step.NOT_START);
	}
	/// <summary>
	/// When connected with exp above 15, e.g. 16, the tutorial is recorded as finished and false is
	/// returned without checking the condition; otherwise it needs a connection and the
	/// CONDITION_NORMAL bit.
	/// </summary>
	public bool IsTriggered(int condition)
	{
		if ( WebSocketClient.instance.IsConnected && Singleton<PlayerData>.Instance.exp > 15)
		{
			TutorialManager.Instance.ForceRecordTutorialFinish (GetTutorialID());
		}
		else if (WebSocketClient.instance.IsConnected && (condition & TutorialManager.CONDITION_NORMAL) != 0)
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
		if (s == crtStep)
		{
			return;
		}
		
		// Only the canvas is cleared for every change; listeners are removed per step below.
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		
		// 清理步骤
		switch (crtStep)
		{
			case Step.START_MATCH:
				Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SELECT_FREE_MATCH);
				Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_FRIEND_LIST);
				Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_CHEST_VIEW);
				Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ENLIST);
				break;
			case Step.START_CHOOSE_2V2:
				Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SELECT_MATCH_2V2);
				break;
			default:
				break;
		}
		
		// 设置新步骤
		crtStep = s;
		switch (crtStep)
		{
			case Step.WAIT_SECONDS:
				
				// The wait grows in steps of two: exp 0 gives 1 s, 1–2 gives 3, 3–4 gives 5, 5–6
				// gives 7, 7–8 gives 9, and anything above gives 10; exp 5 waits 7 s, and negative
				// exp lands in the ≤2 branch for 3 s.
				float wait_sec = 1;
				int ue = Singleton<PlayerData>.Instance.exp;
				if (ue==0)
				{
					wait_sec = 1;
				}
				else if ( ue<=2 )
				{
					wait_sec = 3;
				}
				else if ( ue<=4)
				{
					wait_sec = 5;
				}
				else if ( ue<=6)
				{
					wait_sec = 7;
				}
				else if ( ue<=8)
				{
					wait_sec = 9;
				}
				else
				{
					wait_sec = 10;
				}

				AddTimer(wait_sec, OnFinishWaiting);
				break;
			case Step.START_MATCH:

				Vector3 scr_pos = GameCamera.instance.GetUIPosition(LobbyPage.instance.free_btn.transform.position, new Vector3(0, 0, 0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, scr_pos);
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, scr_pos, 0.7f);
				
				// Choosing free match moves to START_CHOOSE_2V2; the three notifications below end
				// the tutorial instead.
				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SELECT_FREE_MATCH, OnClickMatch);
				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_FRIEND_LIST, delegate(Notification n) {
					SetStep(Step.END);
				});
				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_CHEST_VIEW, delegate(Notification n) {
					SetStep(Step.END);
				});
				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ENLIST, delegate(Notification n) {
					SetStep(Step.END);
				});
				
				break;
			case Step.START_CHOOSE_2V2:
				BattlePage bp = BattlePage.instance;
				Vector3 two_v_two_pos = GameCamera.instance.GetUIPosition(bp.moduleBattle.btn2v2.transform.position, new Vector3(0, 0, 0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, two_v_two_pos);
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, two_v_two_pos, 0.7f);
				
				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SELECT_MATCH_2V2, OnClickMatch2v2);
				break;
			case Step.END:
				OnEnd ();
				break;
			default:
				break;
		}
	}
	
	public void Update()
	{
		// The countdown pauses while the lobby chest window is showing, so the wait cannot run out
		// behind it.
		if (LobbyPage.instance.chest_win.IsShow)
		{
			return;
		}
		if (timer > 0)
		{
			timer -= Time.deltaTime;
			if (timer <= 0 && on_time_func != null)
			{
				Action temp = on_time_func;
				on_time_func();
				if (temp == on_time_func)
				{
					on_time_func = null;
				}
			}
		}
	}
	private void OnFinishWaiting()
	{
		NextStep();
	}
	private void OnFinishWaiting2()
	{
		NextStep();
	}
	/// <summary>
	/// Empty, so outside calls cannot end this tutorial; it ends only through its own notifications
	/// and view changes.
	/// </summary>
	public void Skip()
	{
	}
	private void AddTimer(float t, Action func)
	{
		this.timer = t;
		this.on_time_func = func;
	}
	private void ClearTimer()
	{
		this.timer = 0;
		this.on_time_func = null;
	}
	private void OnClickMatch(Notification no)
	{
		SetStep(Step.START_CHOOSE_2V2);
	}
	private void OnClickMatch1v1(Notification no)
	{
		SetStep(Step.END);
	}
	private void OnClickMatch2v2(Notification no)
	{
		SetStep(Step.END);
	}
	/// <summary>
	/// Any view brought to the front ends the tutorial, except "BattlePage" during START_MATCH or
	/// START_CHOOSE_2V2. During WAIT_SECONDS it ends at once, and crtStep is then END, so the later
	/// check does nothing.
	/// </summary>
	private void OnChangeView(Notification no)
	{
		// 第一次登录
		if (crtStep == Step.WAIT_SECONDS)
		{
			SetStep(Step.END);
		}
		string nname = (string)no.GetInfo(0);
		bool isSameTroop = true;
		if (crtStep==Step.START_MATCH || crtStep==Step.START_CHOOSE_2V2)
		{
			if (nname.Equals("BattlePage"))
			{
				isSameTroop = false;
			}
		}
		// 不管在什么页面，如果不是战斗主页而退出了，则结束
		if (isSameTroop && crtStep!=Step.END)
		{
			SetStep(Step.END);
		}
	}

	// Tutorial Stuff
	public void Play()
	{
		// Order matters: the state is reset and the first step is set up before the view listener
		// is added.
		crtStep = Step.NOT_START;
		TutorialCanvas.DoCommand (TutorialCanvas.TCommand.ENABLE_SKIP, false);
		NextStep ();
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
	}

	/// <summary>
	/// Reports TUTORIAL_FINISH with false and removes the view listener so that later view changes
	/// no longer call SetStep.
	/// </summary>
	private void OnEnd()
	{
		TutorialCanvas.DoCommand (TutorialCanvas.TCommand.CLEAR_CANVAS);
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, false);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
	}
	#endregion

	#region Private stuff

	#endregion
}
