using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

// 兵种/英雄的属性
public class EnetityInfo
{
    public int id;
    public string name;
    public int antiType;
    public int damageType;
    public int cost;
    public float income;
    public int population;
    public float hp;
    public ObscuredFloat damage1;
    public ObscuredFloat damage2;
    public ObscuredFloat armor;
    public ObscuredInt armorTypeID;
    public float moveSpeed;
    public ObscuredFloat weaponSpeed;
    public float range;
    public float atkDelay;
    public ObscuredFloat critical;
    public ObscuredFloat dodge;
    public ObscuredFloat anti_dodge;
    public ObscuredFloat anti_cri;
    public ObscuredFloat anti_cri_damage;
    public float antagonism;
    public int chip;
    public bool hidden;
    public int glyphsLv;
    public string wss;
    public string hwss;
    public string dieSFX;
    public string skill1;
    public string ss;
    public string spDesc;

    private HeroSkillInfo troopSkill;
    private HeroSkillInfo spSkill;
    private bool modeSP;

    private static Stack<EnetityInfo> pool = new Stack<EnetityInfo>();

    public static EnetityInfo Obtain()
    {
        return pool.Count > 0 ? pool.Pop() : new EnetityInfo();
    }

    public static EnetityInfo Obtain(EnetityRawInfo raw)
    {
        EnetityInfo info = Obtain();
        info.id = raw.id;
        info.name = raw.name;
        info.antiType = raw.antiType;
        info.damageType = raw.damageType;
        info.cost = raw.cost;
        info.income = raw.income;
        info.population = raw.population;
        info.hp = raw.hp;
        info.damage1 = raw.damage1;
        info.damage2 = raw.damage2;
        info.armor = raw.armor;
        info.armorTypeID = raw.armorTypeID;
        info.moveSpeed = raw.moveSpeed;
        info.weaponSpeed = raw.weaponSpeed;
        info.range = raw.range;
        info.atkDelay = raw.atkDelay;
        info.critical = raw.critical;
        info.dodge = raw.dodge;
        info.anti_dodge = raw.anti_dodge;
        info.anti_cri = raw.anti_cri;
        info.anti_cri_damage = raw.anti_cri_damage;
        info.antagonism = raw.antagonism;
        info.chip = raw.chip;
        info.hidden = raw.hidden;
        info.wss = raw.wss;
        info.hwss = raw.hwss;
        info.dieSFX = raw.dieSFX;
        info.skill1 = raw.skill1;
        info.ss = raw.ss;
        info.spDesc = raw.spDesc;
        if (!info.IsHero())
        {
            info.PushSkill(raw.skill1, false);
        }
        info.PushSkill(raw.ss, true);
        return info;
    }

    public void Release()
    {
        troopSkill = spSkill = null;
        modeSP = false;
        glyphsLv = 0;
        pool.Push(this);
    }

    public EnetityInfo Clone()
    {
        return (EnetityInfo)MemberwiseClone();
    }

    public static bool IsHero(int id)
    {
        return id > Grid.TROOP_HERO_START_ID && id < Grid.TROOP_HERO_END_ID;
    }

    public bool IsHero()
    {
        return IsHero(id);
    }

    public void PushSkill(string json, bool sp)
    {
        if (string.IsNullOrEmpty(json))
            return;

        HeroSkillInfo skill = DataParser.DeserializeObject<HeroSkillInfo>(json);
        if (sp)
            spSkill = skill;
        else
            troopSkill = skill;
    }

    public void SetModeSP(bool sp)
    {
        modeSP = sp;
    }

    public HeroSkillInfo GetTroopSkill()
    {
        return modeSP && spSkill != null ? spSkill : troopSkill;
    }

    // 技能id是特殊攻击类型时返回它, 否则0
    public int GetSpecailAttakID(bool sp)
    {
        HeroSkillInfo skill = sp ? spSkill : GetTroopSkill();
        int attackID = skill == null ? 0 : skill.GetValue<int>("id", 0);
        return Enum.IsDefined(typeof(Troop.AttackType), attackID) ? attackID : 0;
    }
}
