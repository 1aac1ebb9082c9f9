// troopconfig 的一行
public class EnetityRawInfo
{
    public int id;
    public string name;
    public int antiType;
    public int damageType;
    public int cost;
    public float income;
    public int population;
    public float hp;
    public float damage1;
    public float damage2;
    public float armor;
    public int armorTypeID;
    public float moveSpeed;
    public float weaponSpeed;
    public float range;
    public float atkDelay;
    public float critical;
    public float dodge;
    public float anti_dodge;
    public float anti_cri;
    public float anti_cri_damage;
    public float antagonism;
    public int chip;
    public bool hidden;
    public string wss;
    public string hwss;
    public string dieSFX;
    public string skill1; // 英雄: 被动技能列表; 兵种: 兵种技能
    public string ss;     // 特殊模式(SP)的兵种技能
    public string spDesc;
    public string adjust; // 调整期截止时间
}
