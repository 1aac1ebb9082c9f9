using UnityEngine;

/// <summary>
/// 兵种属性格: 基础值与出战值(含加成)的差
/// </summary>
public class PropertyCell : MonoBehaviour
{
    public UILabel title_lbl;

    public void SetTroop(EnetityInfo battle_info, EnetityInfo ent_info)
    {
        title_lbl.text = string.Join("\n", new string[] {
            Line("hp", ent_info.hp, battle_info.hp),
            Line("damage", ent_info.damage1, battle_info.damage1),
            Line("armor", ent_info.armor, battle_info.armor),
            Line("range", ent_info.range, battle_info.range),
            Line("move-speed", ent_info.moveSpeed, battle_info.moveSpeed),
        });
    }

    static string Line(string key, float value, float battle_value)
    {
        float add = MyUtils.GetFloatFormat(battle_value - value, 1);
        string text = string.Format("{0}: {1}", Localization.Get(key), MyUtils.GetFloatFormat(value, 1));
        return add > 0 ? string.Format("{0} [49B449]+{1}[-]", text, add) : text;
    }
}
