/*
 * Shows one check-in milestone task as a list cell. Initial fills the icon, description and reward
 * from a CheckInTaskConfig, and it enables the claim button once the player's total check-in count
 * reaches the task value. Clicking the button sends the claim to the server. On success the cell
 * rebuilds itself from the same config and broadcasts a check-in task change notification so other
 * views can update.
 */
using UnityEngine;

public class CheckinTaskCell : MonoBehaviour
{
    public int id;
    public UISprite icon_spr;
    public UILabel desc_txt;
    public UIButton bonus_btn;
    public UILabel button_txt;
    public RewardCom rewardCom;

    CheckInTaskConfig config;

    [HideInInspector]
    public bool btnActive;

    [HideInInspector]
    public bool btnEnable;

    UISprite bg_spr;

    public void Awake()
    {
        bg_spr = GetComponent<UISprite>();
        // The click list is cleared before the handler is added, so only this one OnClickBonus
        // delegate is registered.
        bonus_btn.onClick.Clear();
        bonus_btn.onClick.Add(new EventDelegate(OnClickBonus));
    }

    public void Initial(CheckInTaskConfig task)
    {
        config = task;
        // task.id is a string and int.Parse throws on a non-numeric value; the string form is
        // still what OnClickBonus sends to the server.
        id = int.Parse(task.id);

        btnActive = true;
        btnEnable = false;

        if (btnActive)
        {
            // Example: with totalCheckIn 7 and task.value 7 the button is enabled; with 6 it stays
            // disabled and shows the unfinished label.
            btnEnable = Singleton<PlayerData>.Instance.totalCheckIn >= task.value;
        }

        icon_spr.spriteName = config.icon;
        bonus_btn.gameObject.SetActive(btnActive);


        desc_txt.text = Localization.Format(task.desc, task.value);

        if (btnActive)
        {
            bonus_btn.isEnabled = btnEnable;
            button_txt.text = btnEnable ? Localization.Get("btn-checkin") : Localization.Get("btn-unfinished");
            bonus_btn.normalSprite = "btn_7";
            rewardCom.SetReward(task.bonus);

            bg_spr.color = new Color(0.8f, 0.8f, 0.8f);
        }
        else
        {
            rewardCom.SetReward(null);
            bg_spr.color = new Color(0.6f, 0.6f, 0.6f);
        }

    }

    public void OnClickBonus()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.CheckinTask(config.id, (bool b) =>
        {
            if (b)
            {
                // After a successful claim the cell is rebuilt from the same config, so the button
                // is checked again against the current check-in total.
                Initial(config);
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.CHECK_IN_TASK_CHANGE);
                return true;
            }

            return false;
        });
    }

}
