/*
 * Lists every title config as a TitleTaskCell in a scroll view and rebuilds the whole list
 * whenever a title-change or purchase notification arrives. Awake creates the cell pool and the
 * sort rule. Refresh subscribes and builds the list, and OnDisable unsubscribes, so notifications
 * only rebuild while the window is active.
 */
using UnityEngine;


/// <summary>
/// 称号活动界面.
/// </summary>
public class TitleTaskWin : TabSubviewBase {
    public TitleTaskCell titleCell;
    private ListContainer<TitleTaskCell> cell_container;
    public UIScrollView scrollview;
    public UIGrid grid;

    private void Awake() {
        cell_container = new ListContainer<TitleTaskCell>(titleCell);
        // Orders cells with btnActive first, then btnEnable, then ascending id. Two cells that are
        // both active and enabled, with ids 7 and 3, come out as 3 then 7.
        grid.onCustomSort = (Transform a, Transform b) => {
            TitleTaskCell taskA = a.GetComponent<TitleTaskCell>();
            TitleTaskCell taskB = b.GetComponent<TitleTaskCell>();

            if (taskA.btnActive && !taskB.btnActive)
                return -1;
            if (!taskA.btnActive && taskB.btnActive)
                return 1;

            if (taskA.btnEnable && !taskB.btnEnable)
                return -1;
            if (!taskA.btnEnable && taskB.btnEnable)
                return 1;

            if (taskA.id < taskB.id)
                return -1;
            if (taskA.id > taskB.id)
                return 1;
            return 0;
        };
    }
    public override void Refresh() {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TITLE_CHANGED, OnAchieveChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FINISH_PURCHASE, OnAchieveChanged);
        RefreshScrollview();
    }
    void OnDisable() {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TITLE_CHANGED, OnAchieveChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FINISH_PURCHASE, OnAchieveChanged);
    }
    private void OnAchieveChanged(Notification no) {
        RefreshScrollview();
    }

    /// <summary>
    /// Every config gets a cell, with none filtered out; the grid is repositioned after the cells
    /// are activated, so the sort sees their current button states.
    /// </summary>
    private void RefreshScrollview() {
        cell_container.Reset();
        var titleConfigs = Grid.GetTitleConfig();
        for (int i = 0; i < titleConfigs.Length; i++) {
            var item = cell_container.GetObject();
            cell_container.MoveNext();
            item.Initial(titleConfigs[i]);
            item.gameObject.SetActive(true);
        }
        cell_container.UnifyRest(MoveAway);
        grid.Reposition();
        scrollview.ResetPosition();
    }
    private void MoveAway(MonoBehaviour unused) {
        unused.gameObject.SetActive(false);
    }
}
