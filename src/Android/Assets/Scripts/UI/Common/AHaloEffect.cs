// 光环的一条效果: 类型(HeroSkillBase.SkillType), 基础数值(按能量与耐久缩放), 作用目标
public class AHaloEffect
{
    public int type;
    public float baseValue;
    public string targetString;
}
