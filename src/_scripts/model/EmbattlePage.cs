using UnityEngine;

// 领地页: 积分, 保护时间和各建筑的等级, 领地数据变化时刷新
public class EmbattlePage : MonoBehaviour
{
    public UILabel lblScore;
    public UILabel lblProtect;
    public UILabel[] lblLevels;    // 依 BuildingType 排列: 银矿, 指挥部, 兵营, 仓库, 城堡

    static readonly NotificationID[] refreshOn = { NotificationID.EMBATTLE_SCORE_CHANGE, NotificationID.EMBATTLE_BREAK_AT_CHANGE,
        NotificationID.EMBATTLE_MINE_CHANGE, NotificationID.EMBATTLE_LEVEL_UP_FINISH };

    void OnEnable()
    {
        Refresh(null);
        foreach (NotificationID id in refreshOn)
        {
            Singleton<NotificationCenter>.Instance.AddListener(id, Refresh);
        }
    }

    void OnDisable()
    {
        foreach (NotificationID id in refreshOn)
        {
            Singleton<NotificationCenter>.Instance.RemoveListener(id, Refresh);
        }
    }

    void Refresh(Notification no)
    {
        EmbattlePveModel embattle = Singleton<PlayerData>.Instance.embattleData;
        lblScore.text = string.Format("(score){0}", embattle.Score);
        lblProtect.text = MyUtils.FormatTime(embattle.break_at.CheckLeftTime());
        for (int i = 0; i < lblLevels.Length; i++)
        {
            lblLevels[i].text = string.Format("Lv {0}", embattle.GetBuilding(BuildingType.BUILDING_TYPE_MINE + i).Level);
        }
    }
}
