using UnityEngine;

/// <summary>
/// 兵种说明浮窗: 名字, 花费/人口/收入, 血量与攻击; 自动提示时标出是敌方新兵种
/// </summary>
public class TroopTip : MonoBehaviour
{
    public TroopIcon troop_icon;
    public UILabel name_txt;
    public UILabel resource_txt;
    public UILabel detail_txt;
    public UILabel hint_txt;
    public UIWidget bg;

    public float alpha
    {
        get { return bg.alpha; }
        set { bg.alpha = value; }
    }

    public float Width
    {
        get { return bg.width; }
    }

    public void ShowInfo(EnetityInfo info, bool isAutoHint)
    {
        troop_icon.SetTroopID(info.id, true);
        name_txt.text = Localization.Get(info.name);
        resource_txt.text = Localization.Format("trooptip-short", info.cost, info.population, info.income);
        detail_txt.text = string.Format("{0}: {1}  {2}: {3}-{4}", Localization.Get("hp"), info.hp, Localization.Get("damage"), (float)info.damage1, (float)info.damage2);
        hint_txt.gameObject.SetActive(isAutoHint);
    }
}
