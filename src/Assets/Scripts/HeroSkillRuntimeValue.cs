//战斗中按效果累加数值(FloatVector)的处理器
public class HeroSkillRuntimeValue : HeroSkillBase
{
    public override bool SkillEffect(ref object target)
    {
        FloatVector v = target as FloatVector;
        if (v == null) return false;
        v.value += GetValue(0);
        return true;
    }
}
