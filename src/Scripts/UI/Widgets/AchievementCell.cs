/*
 * Shows one achievement row. The bonus data maps target values to rewards, and the row displays
 * the first tier not yet recorded as claimed, with either a progress bar or an enabled claim
 * button once progress reaches the target. When every tier is claimed, the button, progress and
 * reward are hidden. Claiming sends the tier's key to the server, and on success Initial runs
 * again and ACHIEVE_CHANGED is sent.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementCell : MonoBehaviour
{

    public int id;
    AchievementConfig config;

    const int STAR_WIDTH = 24;
    public UISprite icon_spr;
    public UILabel desc_txt;

    public UILabel process_txt;
    public UISprite process_spr;
    public UIButton bonus_btn;

    public RewardCom rewardCom;

    /// <summary>
    /// True when an unclaimed tier exists.
    /// </summary>
    [HideInInspector]
    public bool btnActive;
    /// <summary>
    /// True when progress has reached the shown tier's target.
    /// </summary>
    [HideInInspector]
    public bool btnEnable;

    /// <summary>
    /// Target of the tier shown, as the bonus key string. It is also sent when claiming.
    /// </summary>
    string achieveKey;

    public void Awake()
    {
        bonus_btn.onClick.Clear();
        bonus_btn.onClick.Add(new EventDelegate(OnClickBonus));
    }

    public void Initial(AchievementConfig achieve)
    {
        config = achieve;
        id = int.Parse(achieve.id);

        // Keys are the target values, parsed as ints below, and values are the rewards. The order
        // of the keys sets each tier's index i.
        Dictionary<string, object> bonus = DataParser.DeserializeObject<Dictionary<string, object>>(achieve.bonus);
        btnActive = false;
        btnEnable = false;

        string rewardStr = "0";
        int process = Singleton<PlayerData>.Instance.AchieveValue(achieve.type);

        List<string> values = new List<string>(bonus.Keys);
        for (int i = 0; i < values.Count; i++)
        {
            achieveKey = values[i];
            // Claimed tiers are recorded under "id_index", so the second tier of achievement 12 is
            // "12_1".
            string szAchievementKey = string.Format("{0}_{1}", achieve.id, i);
            if (Singleton<PlayerData>.Instance.achievement.ContainsKey(szAchievementKey))
            {
                continue;
            }

            btnActive = true;
            rewardStr = bonus[achieveKey].ToString();

            int fnishValue = int.Parse(achieveKey);

            btnEnable = (process >= fnishValue);
            
            // btnActive is always true at this point, so the loop stops at the first unclaimed
            // tier.
            if (btnActive)
                break;
        }

        icon_spr.spriteName = config.icon;
        // If every tier is claimed, achieveKey is left at the last key, so the description shows
        // the final target.
        desc_txt.text = Localization.Format(achieve.desc, achieveKey);

        if (btnActive)
        {
            bonus_btn.gameObject.SetActive(btnEnable);
            bonus_btn.isEnabled = btnEnable;

            // Progress shows only until the target is reached. With progress 30 and target 50, the
            // row shows "30/50" and a fill of 0.6. At 50, the claim button replaces them.
            process_txt.gameObject.SetActive(!btnEnable);
            process_spr.gameObject.SetActive(!btnEnable);

            process_txt.text = string.Format("{0}/{1}", process, achieveKey);
            process_spr.fillAmount = (float)process / float.Parse(achieveKey);

            int val;
            // A purely numeric reward gets the "c|" prefix, so "100" becomes "c|100". Other
            // strings are passed unchanged.
            if (int.TryParse(rewardStr, out val))
            {
                rewardCom.SetReward("c|" + rewardStr);
            }
            else
            {
                rewardCom.SetReward(rewardStr);
            }
        }
        else
        {
            bonus_btn.gameObject.SetActive(false);
            process_txt.gameObject.SetActive(false);
            process_spr.gameObject.SetActive(false);

            // Passing null clears any reward left from an earlier call.
            rewardCom.SetReward(null);
        }
    }

    public void OnClickBonus()
    {
        WebSocketClient.instance.AchieveBonus(config.id, achieveKey, (b) =>
        {
            if (b)
            {
                // Rebuilding from the same config moves the row on to the next unclaimed tier.
                Initial(config);
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.ACHIEVE_CHANGED, null);
                return true;
            }
            return false;
        });
    }
}
