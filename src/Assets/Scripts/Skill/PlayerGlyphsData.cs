using System.Collections.Generic;

//一个玩家的纹章数据: 每个兵种的加成, 按兵种攻击类型分为三种伤害加成
public class PlayerGlyphsData
{
    static Stack<PlayerGlyphsData> pool = new Stack<PlayerGlyphsData>();

    Dictionary<int, float> troopValues = new Dictionary<int, float>();

    public static PlayerGlyphsData Obtain()
    {
        return pool.Count > 0 ? pool.Pop() : new PlayerGlyphsData();
    }

    public void Release()
    {
        troopValues.Clear();
        pool.Push(this);
    }

    public void Initial(List<int> glyphs)
    {
        if (glyphs == null) return;
        foreach (int glyphsID in glyphs)
        {
            GlyphsConfigExpand config = Grid.GetGlyphsConfig(glyphsID);
            if (config == null) continue;
            int troop = config.troop;
            float value;
            troopValues.TryGetValue(troop, out value);
            troopValues[troop] = value + config.value;
        }
    }

    //纹章说明: 近战/远程 skill_des_114(重击), 近战克制/远程克制 skill_des_113(轻击), 其他 skill_des_111(伤害)
    static HeroSkillBase.SkillType GetSkillType(int troopID)
    {
        EnetityInfo info = Grid.GetEnetityInfoByID(troopID);
        if (info.antiType == AnitType.melee || info.antiType == AnitType.range)
        {
            return HeroSkillBase.SkillType.Increase_Damage_Heavy_Value;
        }
        if (info.antiType == AnitType.meleeTheat || info.antiType == AnitType.rangeTheat)
        {
            return HeroSkillBase.SkillType.Increase_Damage_Lite_Value;
        }
        return HeroSkillBase.SkillType.Increase_Damage_Value;
    }

    public void DoEffect(int targetID, HeroSkillBase.SkillType type, ref object obj)
    {
        float value;
        if (!troopValues.TryGetValue(targetID, out value) || !(obj is FloatVector)) return;
        if (type == HeroSkillBase.SkillType.All_Type || type == GetSkillType(targetID))
        {
            ((FloatVector)obj).value += value;
        }
    }
}
