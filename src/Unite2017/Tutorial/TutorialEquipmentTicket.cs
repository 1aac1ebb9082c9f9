/*
 * Guides the player, one step at a time, to spend an equipment ticket: open the troop list, pick
 * the equipment tab, then press the button that uses the ticket. SetStep is the one place that
 * changes steps, and it always undoes the current step before setting up the next. Each
 * interactive step moves one UI object into the tutorial canvas container, keeps its old parent in
 * _old_root, and waits for a notification that calls NextStep. Short delays go through AddTimer
 * and only count down while Update is called each frame.
 */
using UnityEngine;
using System;

public class TutorialEquipmentTicket : ITutorial
{
	public const int TUTORIALID = 2002;

	/// <summary>
	/// The values run in order from NOT_START to END, so NextStep can advance by adding one; adding
	/// a step means renumbering the ones after it.
	/// </summary>
	public enum Step
	{
		NOT_START = -1,
		
		WAIT = 0,
		OPEN_TROOP_LIST = 1,
		SELECT_EQUIPMENT = 2,
		USE_ITEM = 3,

		END = 4,
	}
	/// <summary>
	/// SetStep compares against this to ignore repeats and to choose which step to undo.
	/// </summary>
	private Step crtStep;

	private float timer = 0;	// 当计时器在运行时必须是大于零的
	/// <summary>
	/// Only one delay can be pending at a time, so a second AddTimer replaces the first callback.
	/// </summary>
	private Action on_time_func = null;

	/// <summary>
	/// Original parent of the object now moved into the tutorial container; it is set when an
	/// interactive step starts and read when that step is left.
	/// </summary>
	private GameObject _old_root = null;
	/// <summary>
	/// Found by the delayed lookup in SELECT_EQUIPMENT and reused by USE_ITEM, so USE_ITEM needs
	/// that lookup to have run first.
	/// </summary>
	private TroopTabPage troopPage;
	private Vector3 _old_offset;
	private GameObject _target_obj;

	public TutorialEquipmentTicket ()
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
	/// True only when the CONDITION_NORMAL bit is set, the socket is connected, at least one
	/// equipment ticket is owned and no rename is pending; a ticket count of 0 returns false even
	/// with the bit set.
	/// </summary>
	public bool IsTriggered(int condition)
	{
		if ((condition & TutorialManager.CONDITION_NORMAL) == 0)
		{
			return false;
		}
		else
		{
			int ec = Singleton<PlayerData>.Instance.GetItemNum(ItemID.EquipmentTicket);
			if ( WebSocketClient.instance.IsConnected && ec>0 && !Singleton<PlayerData>.Instance.needRename)
			{
				
				return true;
			}
			else
			{
				return false;
			}
		}
	}
	private void NextStep()
	{
		SetStep((Step)((int)crtStep + 1));
	}
	private void SetStep(Step s)
	{
		// Asking for the current step does nothing, so a repeated notification cannot run cleanup
		// and setup twice.
		if (s == crtStep)
		{
			return;
		}

		// Shared tutorial UI, screen-click listening and voice are reset on every change, whatever
		// the old and new steps are.
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, false);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_SCREEN_CLICK, OnClickScreen);
		SoundManager.StopTalking ();
		
		// 清理步骤
		switch (crtStep)
		{
			// The troop button goes back to the parent saved on entry; deactivating it while its
			// parent changes makes its disable and enable callbacks run under the restored parent.
			case Step.OPEN_TROOP_LIST:
				LobbyPage.instance.troop_btn.gameObject.SetActive(false);
				LobbyPage.instance.troop_btn.transform.parent = _old_root.transform;
				LobbyPage.instance.troop_btn.gameObject.SetActive(true);
				_old_root = null;
				// The listener was added as an anonymous delegate, so it is removed here by
				// notification id alone.
				Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_TROOP_LIST);
				break;
			case Step.SELECT_EQUIPMENT:
				troopPage.tab_group.spr_tab_array[2].gameObject.SetActive(false);
				troopPage.tab_group.spr_tab_array[2].transform.parent = _old_root.transform;
				troopPage.tab_group.spr_tab_array[2].gameObject.SetActive(true);
				_old_root = null;
				Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_EQUIPMENT_TAB);
				break;
			case Step.USE_ITEM:
				_target_obj.gameObject.SetActive(false);
				_target_obj.transform.parent = _old_root.transform;
				_target_obj.gameObject.SetActive(true);
				_old_root = null;
				Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TRY_TO_USE_EQUIPMENT_TICKET);
				break;
			default:
				break;
		}

		// 设置新步骤
		crtStep = s;
		switch (crtStep)
		{
			case Step.WAIT:
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);
				AddTimer(0.2f, delegate{
					this.NextStep();
				});
				break;
			case Step.OPEN_TROOP_LIST:
				// The parent is saved before the button moves, because the cleanup case for this
				// step reads it back.
				_old_root = LobbyPage.instance.troop_btn.transform.parent.gameObject;
				LobbyPage.instance.troop_btn.gameObject.SetActive(false);
				LobbyPage.instance.troop_btn.transform.parent = TutorialCanvas.UIContainer.transform;
				LobbyPage.instance.troop_btn.gameObject.SetActive(true);
				
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);

				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-112, -234, 0), UIWidget.Pivot.BottomLeft, Localization.Get("tutorial-use-e-ticket-1"));
				// The button's world position is converted to UI coordinates so that the hint and
				// hand sit over it.
				Vector3 scr_pos = GameCamera.instance.GetUIPosition(LobbyPage.instance.troop_btn.transform.position, new Vector3(0, 0, 0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, scr_pos);
				scr_pos = GameCamera.instance.GetUIPosition(LobbyPage.instance.troop_btn.transform.position, new Vector3(0, 0, 0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, scr_pos);

				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_TROOP_LIST, delegate(Notification no) {
					NextStep();
				});
				break;
			case Step.SELECT_EQUIPMENT:
				// The cover stays off for 0.3 seconds before the troop page is looked up, which
				// gives the troop list time to become the current page.
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);

				AddTimer(0.3f, delegate{
					troopPage = MyPage.root.currentPage.GetComponentInChildren<TroopTabPage>();
					// With no troop page, the step stays active with nothing shown and no
					// listener, so it can only be left through Skip or Reset.
					if (troopPage == null)
					{
						Debug.LogError("Page Error!!");
						return;
					}

					// Tab 2 of the tab group is the one shown here; its parent is the tab group,
					// and cleanup puts it back there.
					_old_root = troopPage.tab_group.gameObject;
					troopPage.tab_group.spr_tab_array[2].gameObject.SetActive(false);
					troopPage.tab_group.spr_tab_array[2].transform.parent = TutorialCanvas.UIContainer.transform;
					troopPage.tab_group.spr_tab_array[2].gameObject.SetActive(true);
					
					TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
					
					TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-420, 146, 0), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-use-e-ticket-2"));
					Vector3 p = GameCamera.instance.GetUIPosition(troopPage.tab_group.spr_tab_array[2].transform.position, new Vector3(0, 0, 0));
					TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, p);
					TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, p);
					
					Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_EQUIPMENT_TAB, delegate(Notification no) {
						NextStep();
					});
				});
				
				break;
			case Step.USE_ITEM:

				// The page stored by the SELECT_EQUIPMENT lookup is reused here; tab view 2 is
				// cast to ExploreTabWin to reach btn_explore_1.
				ExploreTabWin etw = troopPage.tab_views[2] as ExploreTabWin;
				_target_obj = etw.btn_explore_1.gameObject;

				_old_root = _target_obj.transform.parent.gameObject;

				_target_obj.gameObject.SetActive(false);
				_target_obj.transform.parent = TutorialCanvas.UIContainer.transform;
				_target_obj.gameObject.SetActive(true);

				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
				
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(222, -145, 0), UIWidget.Pivot.BottomRight, Localization.Get("tutorial-use-e-ticket-3"));
				Vector3  pos = GameCamera.instance.GetUIPosition(_target_obj.transform.position, new Vector3(0, 0, 0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos);
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos);
				
				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TRY_TO_USE_EQUIPMENT_TICKET, delegate(Notification no) {
					NextStep();
				});
				
				break;
			// The cleanup switch above has already restored whatever the previous step moved, so
			// Skip during any step leaves the lobby UI as it was.
			case Step.END:
				OnEnd ();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// 点击屏幕的通知
	/// </summary>
	/// <param name="no">No.</param>
	private void OnClickScreen(Notification no)
	{
		NextStep();
	}

	// 退出
	private void OnClickGameOver(Notification no)
	{
		// 继续背景音乐
		DFE.instance.ResumeGame();
		this.SetStep(Step.END);
	}
	
	// Tutorial Stuff
	public void Play()
	{
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
		// Setting NOT_START directly makes NextStep land on WAIT; no cleanup runs for whatever
		// step was stored before.
		crtStep = Step.NOT_START;
		NextStep ();
	}
	public void Play(Step specialStep)
	{
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
		// This starts like Play but jumps straight to the given step; setting NOT_START first
		// stops the repeat check from ignoring it.
		crtStep = Step.NOT_START;
		SetStep (specialStep);
	}
	/// <summary>
	/// Update must run every frame for WAIT and SELECT_EQUIPMENT to advance; with 0.016 s frames, a
	/// 0.2 s delay fires on the 13th call (0.2 − 13 × 0.016 = −0.008).
	/// </summary>
	public void Update()
	{
		if (timer > 0)
		{
			timer -= Time.deltaTime;
			if (timer <= 0 && on_time_func != null)
			{
				// The callback may start another delay, so comparing with the saved delegate
				// clears only the callback that just ran.
				Action temp = on_time_func;
				on_time_func();
				if (temp == on_time_func)
				{
					on_time_func = null;
				}
			}
		}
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
	public void Skip()
	{
		this.SetStep(Step.END);
	}
	/// <summary>
	/// The pending callback and the page reference are dropped here, then TUTORIAL_FINISH is
	/// reported with true.
	/// </summary>
	private void OnEnd()
	{
		on_time_func = null;
		troopPage = null;
		TutorialCanvas.DoCommand (TutorialCanvas.TCommand.CLEAR_CANVAS);
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, true);	
	}
	#endregion

	#region Private stuff

	#endregion
}
