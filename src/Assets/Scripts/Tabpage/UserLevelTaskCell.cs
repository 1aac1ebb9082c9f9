using UnityEngine;

/// <summary>
/// 新手等级任务格子: 达到等级后可领取奖励
/// </summary>
public class UserLevelTaskCell : MonoBehaviour
{
    public UILabel desc_txt;
    public UIButton bonus_btn;
    public UILabel button_txt;
    public RewardCom rewardCom;

    [HideInInspector]
    public int id;
    [HideInInspector]
    public bool btnActive;
    [HideInInspector]
    public bool btnEnable;

    LevelTaskConfig config;

    void Awake()
    {
        bonus_btn.onClick.Clear();
        bonus_btn.onClick.Add(new EventDelegate(OnClickBonus));
    }

    public void Initial(LevelTaskConfig task)
    {
        config = task;
        id = int.Parse(task.id);
        btnActive = true;
        btnEnable = Singleton<PlayerData>.Instance.lv >= task.level;

        desc_txt.text = string.Format("[23C7C1]{0}[-]", Localization.Format("level-task-desc", task.level));
        bonus_btn.isEnabled = btnEnable;
        button_txt.text = btnEnable ? Localization.Get("btn-checkin") : Localization.Get("btn-unfinished");
        rewardCom.SetReward(task.bonus);
    }

    void OnClickBonus()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.Activity(ActivityType.LevelTask, config.id, 0, (bool b) =>
        {
            if (b)
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.USER_LEVEL_TASK_CHANGE);
                return true;
            }
            return false;
        });
    }
}
