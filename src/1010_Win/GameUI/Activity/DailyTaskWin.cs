/*
 * Lists daily tasks in a scroll view: it filters the configured tasks against the player's
 * membership and task data, takes one pooled cell per shown task, and orders the cells with a
 * custom grid sort. Refresh rebuilds the list and subscribes to task-change notifications, which
 * only re-sort and re-scroll the existing cells. Disabling the view unsubscribes.
 */
using UnityEngine;
using System;


public class DailyTaskWin : TabSubviewBase 
{	
	public DailyTaskCell cell = null;
	private	ListContainer<DailyTaskCell> cell_container = null;

	public UIScrollView scrollview = null;
	public UIGrid grid = null;
	
	private void Awake() 
	{
		cell_container = new ListContainer<DailyTaskCell>(cell, true);
		// Cells are ordered with member tasks first, then those with btnActive, then those with
		// btnEnable, then by ascending id.
		grid.onCustomSort = delegate(Transform a, Transform b)
		{
			DailyTaskCell ca = a.GetComponent<DailyTaskCell>();
			DailyTaskCell cb = b.GetComponent<DailyTaskCell>();

            if (ca.IsMemberTask()) return (cb.IsMemberTask() ? 0 : -1);
            if (cb.IsMemberTask()) return 1;

            if (ca.btnActive && !cb.btnActive) return -1;
            if (!ca.btnActive && cb.btnActive) return 1;

			if (ca.btnEnable && !cb.btnEnable) return -1;
			if (!ca.btnEnable && cb.btnEnable) return 1;

			if (ca.id < cb.id) return -1;
			if (ca.id > cb.id) return 1;

			return 0;
		};
	}

	public override void Refresh ()
	{
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.DAILY_TASK_CHANGED, OnDailyTaskChanged);
		RefreshScrollview();
	}

	private void OnDisable() 
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.DAILY_TASK_CHANGED, OnDailyTaskChanged);
	}

	private void OnDailyTaskChanged(Notification no)
	{
		// This only repositions the existing cells, so each keeps its current config; a change in
		// which tasks are visible needs Refresh.
		grid.Reposition();
		scrollview.ResetPosition();
	}

	private void RefreshScrollview()
	{
		cell_container.Reset();

		DailyTaskConfig[] cfgArray = Grid.GetAllDailyTask();
		foreach (DailyTaskConfig cfg in cfgArray)
		{
			if (cfg.isMemberEx)
			{
				if (!Singleton<PlayerData>.Instance.isMemberEx) continue;
			}
			else if (cfg.isMemberFirst)
			{
				// A first-member task is shown only while the player has a record for it and that
				// record's first value, read as a time, is not earlier than the server's local
				// now.
				if (Singleton<PlayerData>.Instance.dailyTask.data.ContainsKey(cfg.id))
				{
					DateTime end = DataParser.ParseDateTime((long)Singleton<PlayerData>.Instance.dailyTask.data[cfg.id][0]);
					if (end < Singleton<ServerData>.Instance.LocalNow) continue;
				}
				else continue;
			}
            else if (cfg.isHelpNew)
            {
                if (!cfg.canHelpNew) continue;
            }
			DailyTaskCell cell = cell_container.GetObject();
			cell_container.MoveNext ();
			cell.Initial(cfg);
			cell.gameObject.SetActive(true);
		}

		// Pooled cells left over from an earlier, longer list are hidden.
		cell_container.UnifyRest(MoveAway);

		grid.Reposition();
		scrollview.ResetPosition();
	}
	
	private void MoveAway(MonoBehaviour unused)
	{
		unused.gameObject.SetActive(false);
	}
}
