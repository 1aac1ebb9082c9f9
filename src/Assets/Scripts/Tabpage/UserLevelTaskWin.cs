/*
 * Lists level-task configs the player has not yet finished. Any task whose entry in the player's
 * activity record has an "ra" key is skipped. The list is rebuilt on each USER_LEVEL_TASK_CHANGE
 * notification while the window is enabled.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// 新手机制活动界面.
/// </summary>
public class UserLevelTaskWin : TabSubviewBase {


    public UserLevelTaskCell cell;

    private ListContainer<UserLevelTaskCell> cell_container;

    public UIScrollView scrollview;
    public UIGrid grid;

    private void Awake() {
        cell_container = new ListContainer<UserLevelTaskCell>(cell);
        // Same ordering rule as the title task list: active buttons first, then enabled ones, then
        // ascending id.
        grid.onCustomSort = (Transform a, Transform b) => {
            UserLevelTaskCell taskA = a.GetComponent<UserLevelTaskCell>();
            UserLevelTaskCell taskB = b.GetComponent<UserLevelTaskCell>();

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
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.USER_LEVEL_TASK_CHANGE, OnTaskChanged);
        RefreshScrollview();
    }

    void OnDisable() {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.USER_LEVEL_TASK_CHANGE, OnTaskChanged);
    }

    private void OnTaskChanged(Notification no) {
        RefreshScrollview();
    }

    private void RefreshScrollview() {

        cell_container.Reset();
        var levelTaskConfigs = Grid.GetAllLevelTaskConfig();
        for (int i = 0; i < levelTaskConfigs.Length; i++) {
            // Looked up again for every config. A task is shown when the player has no record for
            // this activity, when the record has no entry for the task's id, or when that entry
            // lacks "ra". For example, a record {"t1": {"ra": …}} hides task t1 only.
            ActivityInfo activity = Grid.GetActivityByType (15);
            if (Singleton<PlayerData> .Instance .activity.ContainsKey( activity.id ) ) {
                // The stored activity value is parsed into a dictionary keyed by task id, and each
                // task's entry is parsed again into its own dictionary.
                Dictionary<string, object> value = DataParser.ToObject<Dictionary<string, object>>(Singleton<PlayerData>.Instance.activity[activity.id]);
                if( value.ContainsKey( levelTaskConfigs[i].id ) ){
                    Dictionary<string, object> cell = DataParser.ToObject<Dictionary<string, object>>( value[levelTaskConfigs[i].id] );
                    if( cell.ContainsKey("ra") ){
                        continue;
                    }
                }
            }
            var item = cell_container.GetObject();
            cell_container.MoveNext();
            item.Initial(levelTaskConfigs[i]);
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
