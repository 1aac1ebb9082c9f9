//英雄被动技能、装备、光环、纹章效果的处理器基类, skillInfo 为它处理的那条效果
public class HeroSkillBase
{
    //效果类型: 1xx/2xx 英雄技能, 3xx 装备/光环/纹章效果
    public enum SkillType
    {
        All_Type = 0,

        HP_Add = 101,
        ATK_Add = 102,
        MasterAdd = 103,
        RangeAdd = 104,
        SpeedAdd = 105,
        MoveSpeedAdd = 106,
        ReduceMoney = 107,
        ReducePopulation = 108,
        Extra_Population = 109,
        Heal = 110,
        HP_Add_Percent = 111,
        ATK_Add_Percent = 112,
        Master_Add_Percent = 113,
        MoveSpeed_Add_Percent = 114,
        Range_Add_Percent = 115,
        DpsAddGroupPigon = 116,
        ArmorAdd = 117,
        DodgeAdd = 118,
        AntiDodgeAdd = 119,
        AntiCriAdd = 120,
        AntiCriDmgAdd = 121,
        CriAdd = 123,
        AntiAdd = 124,
        Atk_Speed_Add_Percent = 206,

        Increase_HP = 301,
        Increase_ATK_To_Lite,
        Increase_ATK_To_Heavy,
        Increase_ATK_Range,
        Increase_Move_Speed,
        Increase_Income,
        Decrease_Cost,
        Decrease_Population,
        Decrease_Hurt_Value,
        Increase_Damage_Lite_Value,
        Increase_Damage_Heavy_Value,
        Increase_ATK,
        Increase_Armor,
        Increase_Critical,
        Increase_Damage_Value,
        Increase_ATK_Speed,
        Multiply_HP,
        Multiply_ATK_To_Lite,
        Multiply_ATK_To_Heavy,
        Multiply_Move_Speed,
        Multiply_ATK_Range,
        Multiply_ATK_Speed,
        Increase_Damage_To_Hero,
        Decrease_Damage_To_Hero,
        Increase_Dodge,
        Increase_Hit,
        Increase_Anti_Cri,
        Increase_Anti_Cri_Damage,
        Splash_Damage,
        Enhance_SP,
    }

    public SkillInfo skillInfo;

    public float GetValue(int index)
    {
        return skillInfo.paramList[index];
    }

    //目标为负数时对全部兵种生效
    public virtual bool HasEffect(int troopId)
    {
        if (skillInfo == null) return false;
        var list = skillInfo.targetList;
        return list.Contains(troopId) || (list.Count > 0 && list[0] < 0);
    }

    //对目标生效, 返回是否生效
    public virtual bool SkillEffect(ref object target)
    {
        return false;
    }
}
