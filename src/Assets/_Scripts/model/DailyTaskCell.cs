/*
 * Renders one daily-task row and handles its claim button. Initial reads the task config and the
 * player's record for that task in PlayerData.dailyTask.data. Slot 1 equal to 1 marks the task as
 * claimed. Slot 0 holds progress, or a start timestamp for first-member tasks. From these Initial
 * decides whether the button shows and can be pressed, and sets its label, its sprite, the reward
 * and the row tint. OnClickBonus does one of three things: it claims through the server and
 * re-runs Initial, it joins a help match, or it opens the shop for a membership the player lacks.
 * In the shop case it also registers a FINISH_PURCHASE listener, so Refresh can redraw the row
 * after a purchase.
 */
using UnityEngine;
using System;

public class DailyTaskCell : MonoBehaviour
{
    public int id;
    /// <summary>
    /// Set by Initial and reused by IsMemberTask, Refresh and OnClickBonus.
    /// </summary>
    DailyTaskConfig config;

    public UISprite icon_spr;
    public UILabel desc_txt;
    public UISprite process_spr;
    public UILabel process_txt;
    public UIButton bonus_btn;
    public UILabel button_txt;
    public RewardCom rewardCom;

    /// <summary>
    /// Becomes false when the task's record says it is claimed; this hides the button, darkens the
    /// row and clears the reward.
    /// </summary>
    [HideInInspector]
    public bool btnActive;
    /// <summary>
    /// Whether the visible button can be pressed; help tasks override it and always enable the
    /// button.
    /// </summary>
    [HideInInspector]
    public bool btnEnable;
    /// <summary>
    /// The cell's own sprite, tinted 0.8 grey for open tasks and 0.6 for claimed ones.
    /// </summary>
    UISprite bg_spr;

    public bool IsMemberTask()
    {
        // Before Initial has run there is no config, so the cell counts as a non-member task.
        if (config == null)
        {
            return false;
        }

        return config.isMember || config.isMemberEx || config.isMemberFirst || config.isMemberYear;
    }

    public void Awake()
    {
        bg_spr = GetComponent<UISprite>();

        // Clearing first leaves OnClickBonus as the only click handler, so one click sends one
        // request.
        bonus_btn.onClick.Clear();
        bonus_btn.onClick.Add(new EventDelegate(OnClickBonus));
    }

    public void Initial(DailyTaskConfig task)
    {
        // Drops any listener left from an earlier shop visit; Refresh calls Initial, so redrawing
        // after a purchase also unregisters it.
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FINISH_PURCHASE, Refresh);

        config = task;

        // int.Parse throws if the config id is not numeric.
        id = int.Parse(task.id);
        btnActive = true;
        btnEnable = false;

        int progress = 0;
        // Membership check-ins can be claimed only while the player's data holds no record for
        // this id.
        if (task.isMember || task.isMemberEx || task.isMemberYear)
        {
            if (!Singleton<PlayerData>.Instance.dailyTask.data.ContainsKey(task.id))
            {
                btnEnable = true;
            }
        }
        else if (task.isMemberFirst)
        {
            // First-member tasks need an existing record whose slot 1 is 0.
            if (Singleton<PlayerData>.Instance.dailyTask.data.ContainsKey(task.id) &&
                Singleton<PlayerData>.Instance.dailyTask.data[task.id][1] == 0)
            {
                btnEnable = true;
            }
        }
        else
        {
            if (Singleton<PlayerData>.Instance.dailyTask.data.ContainsKey(task.id))
            {
                var data = Singleton<PlayerData>.Instance.dailyTask.data[task.id];
                progress = data[0];

                // Slot 1 equal to 1 hides the button. Otherwise the task is claimable once
                // progress reaches the condition: with condition "5", progress 3 stays disabled
                // and progress 5 enables the button.
                if (data[1] == 1)
                {
                    btnActive = false;
                }
                else if (progress >= int.Parse(task.condition))
                {
                    btnEnable = true;
                }
            }
        }
        icon_spr.spriteName = config.icon;
        bonus_btn.gameObject.SetActive(btnActive);
        // The progress bar and its text stay hidden for every task kind.
        process_spr.gameObject.SetActive(false);
        process_txt.gameObject.SetActive(false);

        // task.desc is a localization key, formatted with the task's condition.
        desc_txt.text = Localization.Format(task.desc, task.condition);
        if (task.isMember)
        {
            if (Singleton<PlayerData>.Instance.isMember)
            {
                // left days
                desc_txt.text = string.Format("{0}({1})", desc_txt.text, Localization.Format("day-left", Singleton<PlayerData>.Instance.memberDays));
            }
        }
        else if (task.isMemberEx)
        {
            if (Singleton<PlayerData>.Instance.isMemberEx)
            {
                // left days
                desc_txt.text = string.Format("{0}({1})", desc_txt.text, Localization.Format("day-left", Singleton<PlayerData>.Instance.memberExDays));
            }
        }
        else if (task.isMemberYear)
        {
            if (Singleton<PlayerData>.Instance.isMemberYear)
            {
                // left days
                desc_txt.text = string.Format("{0}({1})", desc_txt.text, Localization.Format("day-left", Singleton<PlayerData>.Instance.memberYearDays));
            }
        }
        else if (task.isMemberFirst)
        {
            var days = 0;
            if (Singleton<PlayerData>.Instance.dailyTask.data.ContainsKey(task.id))
            {
                // For first-member tasks slot 0 is a timestamp. Days left is the ceiling of the
                // remaining span, so 2.3 days shows 3; a past or missing date shows 0.
                var startDate = DataParser.ParseDateTime((long)Singleton<PlayerData>.Instance.dailyTask.data[task.id][0]);
                if (startDate > Singleton<ServerData>.Instance.LocalNow)
                {
                    days = Mathf.CeilToInt((float)(startDate - Singleton<ServerData>.Instance.LocalNow).TotalDays);
                }
            }
            // Newlines are stripped from the shop-member-first text so the colored tag stays on
            // one line ahead of the description.
            desc_txt.text = string.Format("[BE91D2][{2}][-]{0}({1})", desc_txt.text, Localization.Format("day-left", days), Localization.Get("shop-member-first").Replace("\n", string.Empty));
        }

        if (btnActive)
        {
            bonus_btn.isEnabled = btnEnable;
            if (task.isHelpNew)
            {
                // Help tasks are always pressable; the label and sprite show whether pressing will
                // claim or enter a match.
                bonus_btn.isEnabled = true;  //always can use
                
                var isComplete = Singleton<PlayerData>.Instance.isDailyTaskComplete(config);
                button_txt.text = isComplete ? Localization.Get("btn-checkin") : Localization.Get("enter");
                bonus_btn.normalSprite = isComplete ? "btn_7" : "btn_1";
            }
            else if (task.isMember)
            {
                // Non-members get a buy label and an orange sprite; OnClickBonus sends them to the
                // shop.
                button_txt.text = Singleton<PlayerData>.Instance.isMember ? Localization.Get("btn-checkin") : Localization.Get("btn-buy");
                bonus_btn.normalSprite = Singleton<PlayerData>.Instance.isMember ? "btn_1" : "btn_1_orange";
            }
            else if (task.isMemberEx)
            {
                button_txt.text = Singleton<PlayerData>.Instance.isMemberEx ? Localization.Get("btn-checkin") : Localization.Get("btn-buy");
                bonus_btn.normalSprite = Singleton<PlayerData>.Instance.isMemberEx ? "btn_1" : "btn_1_orange";
            }
            else if (task.isMemberYear)
            {
                button_txt.text = Singleton<PlayerData>.Instance.isMemberYear ? Localization.Get("btn-checkin") : Localization.Get("btn-buy");
                bonus_btn.normalSprite = Singleton<PlayerData>.Instance.isMemberYear ? "btn_1" : "btn_1_orange";
            }
            else if (task.isMemberFirst)
            {
                button_txt.text = Localization.Get("btn-checkin");
                bonus_btn.normalSprite = "btn_1";
            }
            else
            {
                // Regular tasks always use btn_7; only the label tells finished from unfinished.
                button_txt.text = btnEnable ? Localization.Get("btn-checkin") : Localization.Get("btn-unfinished");
                bonus_btn.normalSprite = "btn_7";
            }

            var reward = task.bonus;
            // Battle tasks get an extra VIP reward when the player's charge grants daily_first. It
            // is appended with '#', so bonus A plus VIP reward B becomes "A#B".
            if (config.type.Equals("battle") && Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.daily_first))
            {
                var vipReward = Grid.GetVIPRightsValue(Singleton<PlayerData>.Instance.charge, VIPRights.daily_first);
                if (!string.IsNullOrEmpty(vipReward))
                {
                    reward = reward + "#" + vipReward;
                }
            }

            rewardCom.SetReward(reward);

            bg_spr.color = new Color(0.8f, 0.8f, 0.8f);
        }
        else
        {
            bg_spr.color = new Color(0.6f, 0.6f, 0.6f);
            rewardCom.SetReward(null);
        }

        // This wrap is applied last so the color covers the whole text, including any days-left
        // suffix; the first-member prefix keeps its own inner color tag.
        desc_txt.text = string.Format("[23C7C1]{0}[-]", desc_txt.text);
    }

    void Refresh(Notification no)
    {
        // Only the basic isMember flag is checked; if it is false the row is not redrawn.
        if (Singleton<PlayerData>.Instance.isMember)
        {
            Initial(config);
        }
    }

    void OnDisable()
    {
        // Removes the purchase listener so a disabled cell no longer reacts to purchases.
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FINISH_PURCHASE, Refresh);
    }

    public void OnClickBonus()
    {
        // Help tasks claim when complete; otherwise they enlist the player in a 2v2 help match.
        if (config.isHelpNew)
        {
            var isComplete = Singleton<PlayerData>.Instance.isDailyTaskComplete(config);
            if (isComplete)
            {
                SoundManager.PlaySFX("Sounds/sfx/decide");
                WebSocketClient.instance.DailyBonus(config.id, (s) =>
                {
                    // On success the row is redrawn from the updated data and DAILY_TASK_CHANGED
                    // is broadcast; the callback returns the same success flag.
                    if (s)
                    {
                        Initial(config);
                        Singleton<NotificationCenter>.Instance.Notify(NotificationID.DAILY_TASK_CHANGED, null);

                        return true;
                    }

                    return false;
                });
            }
            else
            {
                WebSocketClient.instance.EnlistHelpNew(GameMode.MODE_2V2);
            }
        }
        else if (config.isMember && !Singleton<PlayerData>.Instance.isMember ||
            config.isMemberEx && !Singleton<PlayerData>.Instance.isMemberEx ||
            config.isMemberYear && !Singleton<PlayerData>.Instance.isMemberYear)
        {
            // && binds tighter than ||, so each membership flag is paired with its own player
            // status. Any membership the player does not hold opens the shop on its goods tab.
            SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
            MyPage.RootPopClear();
            var shop = MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
            shop.SetCurTab(ShopTabPage.TabID.GOODY);
            // Registered here and removed in Initial and OnDisable.
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FINISH_PURCHASE, Refresh);
        }
        else
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            WebSocketClient.instance.DailyBonus(config.id, (s) =>
            {
                // Ordinary claim path, used for regular tasks and for memberships the player
                // already holds.
                if (s)
                {
                    Initial(config);
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.DAILY_TASK_CHANGED, null);

                    return true;
                }

                return false;
            });
        }
    }
}
