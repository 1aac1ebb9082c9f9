using System.Collections.Generic;

// 装备的一条效果: 类型(HeroSkillBase.SkillType), 各等级数值, 作用目标
public class AEquipmentEffect
{
    public int type;
    public List<float> valueList = new List<float>();
    public string targetString;
}
