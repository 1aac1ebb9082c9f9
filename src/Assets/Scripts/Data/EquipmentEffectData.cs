using System.Collections.Generic;

public class EquipmentEffectData
{
    public int id;
    public int essence;
    public List<AEquipmentEffect> effectList;

    public string GetEffectDesc(int level)
    {
        List<string> lines = new List<string>();
        foreach (var effect in effectList)
        {
            lines.Add(MyUtils.GetEffectDesc((HeroSkillBase.SkillType)effect.type, effect.valueList[level - 1], effect.targetString));
        }
        return string.Join("\n", lines.ToArray());
    }
}
