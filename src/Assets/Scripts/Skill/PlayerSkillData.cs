using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

//一个玩家的技能数据: 英雄被动技能 + 装备效果 + 光环效果
public class PlayerSkillData
{
    static Stack<PlayerSkillData> pool = new Stack<PlayerSkillData>();

    List<SkillInfo> skills = new List<SkillInfo>();
    Dictionary<SkillInfo, Dictionary<Type, HeroSkillBase>> handlers = new Dictionary<SkillInfo, Dictionary<Type, HeroSkillBase>>();

    public static PlayerSkillData Obtain()
    {
        return pool.Count > 0 ? pool.Pop() : new PlayerSkillData();
    }

    public void Release()
    {
        skills.Clear();
        handlers.Clear();
        pool.Push(this);
    }

    //英雄已解锁的技能
    public void Initial(int heroID, int level)
    {
        foreach (SkillInfo info in Singleton<HeroSkillProperty>.Instance.GetHeroSkills(heroID))
        {
            if (info.lockLevel <= level)
            {
                skills.Add(info);
            }
        }
    }

    //装备效果
    public void Initial(List<ItemInfo> equips)
    {
        if (equips == null) return;
        foreach (ItemInfo item in equips)
        {
            EquipmentEffectData effectData = Singleton<EquipmentConfig>.Instance.GetConfig(item.item);
            if (effectData == null) continue;
            foreach (var effect in effectData.effectList)
            {
                AddEffect(effect.type, effect.valueList[item.level - 1], effect.targetString);
            }
        }
    }

    //光环效果: 基础值 * 能量 * 耐久
    public void Initial(HaloInfo halo)
    {
        if (halo == null) return;
        HaloEffectData haloData = Singleton<HaloConfig>.Instance.GetConfig(halo.id);
        if (haloData == null) return;
        float factor = halo.energy * 0.001f * halo.dur * 0.01f;
        foreach (var effect in haloData.effectList)
        {
            AddEffect(effect.type, effect.baseValue * factor, effect.targetString);
        }
    }

    void AddEffect(int type, float value, string target)
    {
        SkillInfo info = new SkillInfo();
        info.type = type;
        info.targetList = MyUtils.GetEffectTargetList(target) ?? new List<ObscuredInt>();
        info.paramList.Add(value);
        skills.Add(info);
    }

    //目标是否受影响由技能处理类判断(HasEffect)
    public void DoEffect(int targetID, Type handlerType, HeroSkillBase.SkillType type, ref object obj)
    {
        foreach (SkillInfo info in skills)
        {
            if (type != HeroSkillBase.SkillType.All_Type && info.type != (int)type) continue;
            GetHandler(info, handlerType).SkillEffect(ref obj);
        }
    }

    HeroSkillBase GetHandler(SkillInfo info, Type handlerType)
    {
        Dictionary<Type, HeroSkillBase> dic;
        if (!handlers.TryGetValue(info, out dic))
        {
            dic = new Dictionary<Type, HeroSkillBase>();
            handlers[info] = dic;
        }
        HeroSkillBase handler;
        if (!dic.TryGetValue(handlerType, out handler))
        {
            handler = (HeroSkillBase)Activator.CreateInstance(handlerType);
            handler.skillInfo = info;
            dic[handlerType] = handler;
        }
        return handler;
    }
}
