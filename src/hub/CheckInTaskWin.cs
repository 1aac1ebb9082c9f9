/*
 * Shows the check-in tasks whose reward has not been claimed, in a scrollable grid rebuilt from
 * pooled cells. While visible it listens for task-change notifications and rebuilds the list on
 * each one.
 */
using UnityEngine;
using System.Collections.Generic;

public class CheckInTaskWin : TabSubviewBase {
	public CheckinTaskCell cell;
	ListContainer<CheckinTaskCell> cell_container;
	public UIScrollView scrollview;
	public UIGrid grid;

	void Awake() {
		cell_container = new ListContainer<CheckinTaskCell>(cell, true);
		// Orders cells with an active button first, then those with an enabled button, then by
		// ascending id.
		grid.onCustomSort = delegate(Transform a, Transform b) {
			CheckinTaskCell one = a.GetComponent<CheckinTaskCell>();
			CheckinTaskCell another = b.GetComponent<CheckinTaskCell>();
			if (one.btnActive && !another.btnActive) return -1;
			if (!one.btnActive && another.btnActive) return 1;
			if (one.btnEnable && !another.btnEnable) return -1;
			if (!one.btnEnable && another.btnEnable) return 1;
			if (one.id < another.id) return -1;
			if (one.id > another.id) return 1;
			return 0;
		};
	}

	public override void Refresh() {
		// Added here and removed in OnDisable, so updates arrive only while the view is shown
		// after a refresh.
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CHECK_IN_TASK_CHANGE, OnTaskChanged);
		RefreshScrollview();
	}

	void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CHECK_IN_TASK_CHANGE, OnTaskChanged);
	}

	void OnTaskChanged(Notification no) {
		RefreshScrollview();
	}

	void RefreshScrollview() {
		cell_container.Reset();
		var tasks = Grid.GetAllCheckInTask();
		for (int i = 0; i < tasks.Length; i++) {
			// 先判断奖励是否已领取
			var activity = Grid.GetActivityByType(14);
			if (Singleton<PlayerData>.Instance.activity.ContainsKey(activity.id)) {
				var activityMap = DataParser.ToObject<Dictionary<string, object>>(Singleton<PlayerData>.Instance.activity[activity.id]);
				if (activityMap.ContainsKey(tasks[i].id)) {
					var taskMap = DataParser.ToObject<Dictionary<string, object>>(activityMap[tasks[i].id]);
					// An "ra" entry in the player's record for this task marks it as claimed, so
					// no cell is made for it.
					if (taskMap.ContainsKey("ra")) {
						continue;
					}
				}
			}

			var item = cell_container.GetObject();
			cell_container.MoveNext();
			item.Initial(tasks[i]);
			item.gameObject.SetActive(true);
		}

		// UnifyRest is given MoveAway, which hides each cell passed to it; the grid and scroll
		// position are then reset to the new list.
		cell_container.UnifyRest(MoveAway);
		grid.Reposition();
		scrollview.ResetPosition();
	}

	void MoveAway(MonoBehaviour unused) {
		unused.gameObject.SetActive(false);
	}
}
