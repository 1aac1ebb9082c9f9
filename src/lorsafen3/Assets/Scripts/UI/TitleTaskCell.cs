/*
 * A title task row. Initial reads the bonus index, progress, target, level and button state for a
 * TitleConfig from the player data. It shows either a claim button or a progress bar, plus the
 * next reward. Claiming sends a request and, on success, reruns Initial with the same config to
 * redraw.
 */
using UnityEngine;


/// <summary>
/// 称号任务list cell
/// </summary>
public class TitleTaskCell : MonoBehaviour
{
    const int STAR_WIDTH = 24;
    TitleConfig config;

    public int id;
    public UISprite icon_spr;
    public UILabel desc_txt;
    public UILabel title_txt;
    public UILabel process_txt;
    public UISprite process_spr;
    public UIButton bonus_btn;
    public RewardCom rewardCom;

    [HideInInspector]
    public bool btnActive;
    [HideInInspector]
    public bool btnEnable;

    string str_title;

    public void Awake()
    {
        bonus_btn.onClick.Clear();
        bonus_btn.onClick.Add(new EventDelegate(OnClickBonus));
    }

    public void Initial(TitleConfig conf) {
        config = conf;
        btnActive = false;
        btnEnable = false;
        int level = 1;
        int bonus = 0;
        int max = 0;
        int cur = 0;

        Singleton<PlayerData>.Instance.GetTitleValue(config, out bonus, out cur, out max, out level, out btnActive);
        // The claim button appears only when the task is active and cur has reached max. Until
        // then the progress text and bar show instead, so 3/10 fills 30%.
        if (btnActive)
        {
            btnEnable = cur >= max;
        }

        desc_txt.text = Localization.Format(conf.desc, max);
       
        str_title = "[F0FB31]" + Localization.Get(string.Format("title{0}_{1}",conf.id,level)) + "[-]";
        title_txt.text = str_title;
        if (btnActive)
        {
            bonus_btn.gameObject.SetActive(btnEnable);
            bonus_btn.isEnabled = btnEnable;
            process_txt.gameObject.SetActive(!btnEnable);
            process_spr.gameObject.SetActive(!btnEnable);
            process_txt.text = string.Format("{0}/{1}", cur, max);
            process_spr.fillAmount = cur / (float)max;
        }
        else
        {
            // Inactive tasks hide the button and the progress entirely.
            bonus_btn.gameObject.SetActive(btnActive);
            process_txt.gameObject.SetActive(btnActive);
            process_spr.gameObject.SetActive(btnActive);
        }
        if (!string.IsNullOrEmpty(conf.bonus))
        {
            // Rewards are '#'-separated and the bonus index picks the next one. With "a#b#c",
            // bonus 1 shows "b", and bonus 3 or more shows none.
            var bonuss = conf.bonus.Split('#');
            if (bonus >= bonuss.Length)
            {
                //已经领取所有奖励，没希望了。
                rewardCom.SetReward(null);
            }
            else
            {
                //根据bonus索引来
                rewardCom.SetReward(bonuss[bonus]);
            }
        }
        else {
            rewardCom.SetReward(null);
        }

    }

    public void OnClickBonus()
    {
        WebSocketClient.instance.GetTitle(config.id, b =>
        {
            if (b)
            {
                //请求成功，刷新UI.
                Initial(config);
                return true;
            }
            else
            {
                return false;
            }
        });
    }
   
}
