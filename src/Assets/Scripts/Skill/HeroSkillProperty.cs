/*
 * Loads and serves hero skill definitions and active skill configuration. Passive skills are
 * parsed per hero into SkillInfo, cached in a static dictionary read by HeroSkillController
 * through GetHeroSkills, and turned into localized text by GetDescription. Active skills and the
 * level table are parsed from CSV configs on first use and cached in static fields.
 * ActiveSkillInfo computes level-dependent damage and area and formats its description from them.
 * Stored values use the Obscured types of the CodeStage AntiCheat library.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class HeroSkillProperty : Singleton<HeroSkillProperty>
{
    /// <summary>
    /// Static, so every instance shares the same per-hero lists.
    /// </summary>
    static Dictionary<int, List<SkillInfo>> s_heroSkillDic = new Dictionary<int, List<SkillInfo>>();
    /// <summary>
    /// Replaces a hero's skill list: creates or clears it, and leaves it empty when dataSource is
    /// null or empty. In each record, id becomes the skill type and troop becomes the single
    /// target. Parameters p1, p2 and onward are read until the first missing key, so p1, p2 and p4
    /// yield only two parameters.
    /// </summary>
    public void SetHeroSkills(int heroID, string dataSource)
    {
        if (!s_heroSkillDic.ContainsKey(heroID))
        {
            s_heroSkillDic[heroID] = new List<SkillInfo>();
        }

        if (s_heroSkillDic[heroID].Count > 0)
        {
            s_heroSkillDic[heroID].Clear();
        }

        if (string.IsNullOrEmpty(dataSource)) return;
        var rawData = DataParser.DeserializeObject<List<Dictionary<string, string>>>(dataSource);
        foreach (var item in rawData)
        {
            var dic = KeyValueDic.CreateFromDic(item);
            var info = new SkillInfo();
            int type = dic.GetValue<int>("id");
            int lockLv = dic.GetValue<int>("lockLv");
            int target = dic.GetValue<int>("troop");

            info.targetList.Add(target);
            int index = 1;
            while (true)
            {
                string key = string.Format("p{0}", index);
                if (dic.ContainsKey(key))
                {
                    info.paramList.Add(dic.GetValue<float>(key));
                    index += 1;
                }
                else
                    break;
            }
			
			info.heroID =  heroID;
			info.type =  type;
			info.lockLevel = lockLv;
            s_heroSkillDic[heroID].Add(info);
        }
    }

    /// <summary>
    /// Indexes the hero's list by position using the second argument. An unknown hero throws
    /// KeyNotFoundException, and an index past the end throws ArgumentOutOfRangeException.
    /// </summary>
    public SkillInfo GetInfo(int heroID, int type)
    {
        return s_heroSkillDic[heroID][type];
    }

    /// <summary>
    /// Stores and returns an empty list for unknown heroes, so callers never get null. The cached
    /// list itself is returned, so changes made by callers alter the cache.
    /// </summary>
    public List<SkillInfo> GetHeroSkills(int heroID)
    {
        if (!s_heroSkillDic.ContainsKey(heroID))
        {
            s_heroSkillDic[heroID] = new List<SkillInfo>();
        }

        return s_heroSkillDic[heroID];
    }

    /// <summary>
    /// Localizes the key skill_des_{type} with the target text and the value. The target text is
    /// the all_troops label when the first target is negative and the entity's localized name
    /// otherwise, wrapped in [colorCode]…[-] when a code is given.
    /// </summary>
    public string GetDescription(SkillInfo info, string colorCode = "")
    {
        string result;

        bool hasTargets = info.targetList.Count > 0;
        string value = string.Empty;
        // Type 999 leaves the value empty; every other type needs paramList[0]. Percentage types
        // multiply by 100, so 0.15 shows as "15%".
        if (info.type != 999)
            value = IsUsePercentage(info.type) ? string.Format("{0}%", info.paramList[0] * 100) : info.paramList[0].ToString();

        if (hasTargets)
        {
            if (info.targetList[0] < 0)
            {
                if (!string.IsNullOrEmpty(colorCode))
                {
                    result = Localization.Format(string.Format("skill_des_{0}", info.type),
                        string.Format("[{0}]{1}[-]", colorCode, Localization.Get("all_troops")), value);
                }
                else
                {
                    result = Localization.Format(string.Format("skill_des_{0}", info.type),
                        Localization.Get("all_troops"), value);
                }
            }
            else
            {
                // The name comes from the base Grid entry, not a battle copy.
                EnetityInfo entityInfo = Grid.GetEnetityInfoByID(info.targetList[0]);
                if (!string.IsNullOrEmpty(colorCode))
                {
                    result = Localization.Format(string.Format("skill_des_{0}", info.type),
                       string.Format("[{0}]{1}[-]", colorCode, Localization.Get(entityInfo.name)), value);
                }
                else
                {
                    result = Localization.Format(string.Format("skill_des_{0}", info.type),
                       Localization.Get(entityInfo.name), value);
                }

            }
        }
        else
        {
            // With no targets, the value is the only format argument.
            result = Localization.Format(string.Format("skill_des_{0}", info.type), value);
        }

        return result;
    }

    bool IsUsePercentage(int type)
    {
        return type == 112 || type == 111 || type == 206;
    }

    //--------------------------------------------------------------------
    private static Dictionary<int, ActiveSkillInfo> s_heroActiveSkillDic = new Dictionary<int, ActiveSkillInfo>();
    /// <summary>
    /// The level table indexed by level − 1; it stays null until first parsed.
    /// </summary>
    private static ActiveSkillLevelInfo[] s_activeLevelInfoArray;
    /// <summary>
    /// Parses the config when the dictionary is empty, so a config with no rows is parsed again on
    /// every call. Returns null for unknown ids.
    /// </summary>
    public ActiveSkillInfo GetHeroActiveSkill(int skillID)
    {
        if (s_heroActiveSkillDic.Count == 0)
        {
            ParseActiveSkillProperty();
        }

        if (s_heroActiveSkillDic.ContainsKey(skillID))
        {
            return s_heroActiveSkillDic[skillID];
        }
        return null;
    }

    /// <summary>
    /// Accepts levels from 1 to the row count. With 18 rows, level 18 reads index 17, and levels
    /// 19, 0 or below return null.
    /// </summary>
    public ActiveSkillLevelInfo GetActiveSkillLevelInfo(int lv)
    {
        if (s_activeLevelInfoArray == null)
        {
            ParseActiveSkillLevelProperty();
        }
        if (lv <= 0 || lv > s_activeLevelInfoArray.Length)
        {
            return null;
        }
        return s_activeLevelInfoArray[lv - 1];
    }


    public int GetActiveSkillMaxLevel()
    {
        if (s_activeLevelInfoArray == null)
        {
            ParseActiveSkillLevelProperty();
        }
        return s_activeLevelInfoArray.Length;
    }

    /// <summary>
    /// Clears the dictionary and then rebuilds it, so calling it again reloads the config. If ids
    /// repeat, the later row wins. Columns lv1 to lv18 fill evo_real_param[0] to [17].
    /// </summary>
    public static void ParseActiveSkillProperty()
    {
        s_heroActiveSkillDic.Clear();
        ActiveSkillRawData[] arr = CSV.ToClassArray<ActiveSkillRawData>(Singleton<ConfigManager>.Instance.GetConfig("activeskillconfig"));
		for (int i = 0; i < arr.Length; i++)
		{
			ActiveSkillRawData item = arr[i];
			ActiveSkillInfo skillInfo = new ActiveSkillInfo();
			skillInfo.skillID = item.id;
			skillInfo.icon = item.icon;
			skillInfo.damage = item.damage;
			skillInfo.damage_add = item.damage_add;
			skillInfo.speed = item.speed;
			skillInfo.area = item.area;
			skillInfo.range = item.range;
			skillInfo.paramDic = KeyValueDic.CreateFromJson(item.param1);
			skillInfo.evo_real_param = new ObscuredFloat[18];
			skillInfo.evo_real_param[0] = item.lv1;
			skillInfo.evo_real_param[1] = item.lv2;
			skillInfo.evo_real_param[2] = item.lv3;
			skillInfo.evo_real_param[3] = item.lv4;
			skillInfo.evo_real_param[4] = item.lv5;
			skillInfo.evo_real_param[5] = item.lv6;
			skillInfo.evo_real_param[6] = item.lv7;
			skillInfo.evo_real_param[7] = item.lv8;
			skillInfo.evo_real_param[8] = item.lv9;
			skillInfo.evo_real_param[9] = item.lv10;
			skillInfo.evo_real_param[10] = item.lv11;
			skillInfo.evo_real_param[11] = item.lv12;
			skillInfo.evo_real_param[12] = item.lv13;
			skillInfo.evo_real_param[13] = item.lv14;
			skillInfo.evo_real_param[14] = item.lv15;
			skillInfo.evo_real_param[15] = item.lv16;
			skillInfo.evo_real_param[16] = item.lv17;
			skillInfo.evo_real_param[17] = item.lv18;
			skillInfo.name = item.name;
			skillInfo.description = item.description;
			s_heroActiveSkillDic[item.id] = skillInfo;
		}
    }

    /// <summary>
    /// Replaces the whole array, so levels are found by row position.
    /// </summary>
    public static void ParseActiveSkillLevelProperty(){
        s_activeLevelInfoArray = CSV.ToClassArray<ActiveSkillLevelInfo>(Singleton<ConfigManager>.Instance.GetConfig("activeskilllevelconfig"));
    }
}

/// <summary>
/// targetList and paramList start empty and are never null.
/// </summary>
public class SkillInfo
{
	public ObscuredInt heroID;
	public ObscuredInt type;
	public ObscuredInt lockLevel;
    public List<ObscuredInt> targetList = new List<ObscuredInt>();
    public List<ObscuredFloat> paramList = new List<ObscuredFloat>();
}

//--------------------------------------------------------------------
public class ActiveSkillRawData
{
    public int id;
    public string icon;
    public float damage;
    public float damage_add;
    public float speed;
    public float area;
    public float range;
    public string param1;
    /// <summary>
    /// ParseActiveSkillProperty copies lv1 to lv18 in order into evo_real_param.
    /// </summary>
    public float lv1;
    public float lv2;
    public float lv3;
    public float lv4;
    public float lv5;
    public float lv6;
    public float lv7;
    public float lv8;
    public float lv9;
    public float lv10;
    public float lv11;
    public float lv12;
    public float lv13;
    public float lv14;
    public float lv15;
    public float lv16;
    public float lv17;
    public float lv18;
    public string name;
    public string description;
}

public class ActiveSkillLevelInfo
{
    /// <summary>
    /// GetActiveSkillLevelInfo finds a row by its position, not by this field.
    /// </summary>
    public int Level;
    public int chip;
}

public class ActiveSkillInfo
{
    /// <summary>
    /// GetDesc compares these ids against skillID; it also tests 1011 as a literal.
    /// </summary>
    public static int ACT_SKI_TIME_SLOW = 1001;
    public static int ACT_SKI_CHARGE_ATTACK = 1002;
    public static int ACT_SKI_SHURIKEN = 1003;
    public static int ACT_SKI_SWORD_SPIRIT = 1004;
    public static int ACT_SKI_DRAGON = 1005;
    public static int ACT_SKI_FALLING_STONE = 1006;
    public static int ACT_SKI_TORNADO = 1007;
    public static int ACT_SKI_THUNDER_CLAP = 1008;
    public static int ACT_SKI_GATE_OF_BABYLON = 1009;
    public static int ACT_SKI_1010 = 1010;
    public static int ACT_SKI_1011 = 1011;
    public static int ACT_SKI_1012 = 1012;

    public ObscuredInt skillID;
	public ObscuredString icon;
    public ObscuredFloat damage;
    public ObscuredFloat damage_add;
    public ObscuredFloat speed;
    public ObscuredFloat area;
    public ObscuredFloat range;
    public KeyValueDic paramDic;

    /// <summary>
    /// Eighteen entries; GetDesc reads index level − 1 and, for the next-level preview, index
    /// level.
    /// </summary>
    public ObscuredFloat[] evo_real_param;

    public ObscuredString name;
    public ObscuredString description;

    /// <summary>
    /// A linear rise per level: base 100, addition 20 and level 3 give 140. The default level of 2
    /// gives base plus one addition.
    /// </summary>
    public static float RealValue(float baseValue, float addition, int level = 2)
    {
        return baseValue + addition * (level - 1);
    }
	
	/// <summary>
	/// Scales the area from 1× at level 1 to 2× at SKILL_LEVEL_MAX. For example, with a maximum of
	/// 10, level 4 gives a factor of 3/9 and about 1.33× area.
	/// </summary>
	public float areaByLevel(int skillLv){
		float factor = ((float)(skillLv - 1)) / (GlobalConfig.SKILL_LEVEL_MAX - 1);
		return (1 + factor) * area;
	}

    /// <summary>
    /// The preview is switched off at or above SKILL_LEVEL_MAX, so evo_real_param[level] is read
    /// only below the maximum. level must lie in 1 to 18 for these reads.
    /// </summary>
    public string GetDesc(int level, bool showIncrease = false)
    {
        float sValue = _formatValue(evo_real_param[level - 1])
            ;//系数  
        if (level >= GlobalConfig.SKILL_LEVEL_MAX)
        {
            showIncrease = false; //最后1级，不再提升        
        }	

        float sValueBase = sValue;
        if (showIncrease)
        {
            sValueBase = _formatValue(evo_real_param[level]);
        }
        // The third argument is floor(dmg × factor), so damage 150 and factor 0.5 show 75.
        if (skillID == ACT_SKI_CHARGE_ATTACK)
        {

            float dmg = RealValue(damage, damage_add, level);
            float dmgFactor = paramDic.GetValue<float>("factor", 0);
            float addShowValue = Mathf.FloorToInt(dmg * dmgFactor);//增益数值

            if (showIncrease)
            {
                float dmgBase = RealValue(damage, damage_add, level + 1); //下一级伤害值
                float addShowValueBase = Mathf.FloorToInt(dmgBase * dmgFactor);//增益数值
                return Localization.Format(description,
                    _formatValueWithIncrease(dmg, dmgBase), _formatValueWithIncrease(sValue, sValueBase), _formatValueWithIncrease(addShowValue, addShowValueBase));
            }
            else
            {
                return Localization.Format(description,
                    _formatValueColor(dmg), _formatValueColor(sValue), _formatValueColor(addShowValue));
            }

        }
        else if (skillID == ACT_SKI_THUNDER_CLAP || skillID == 1011)
        {
            // The time parameter is passed raw, without colour or preview.
            float timeValue = paramDic.GetValue<float>("time", 0);//时间	
            if (showIncrease)
            {
                float dmg = RealValue(damage, damage_add, level);
                float dmgBase = RealValue(damage, damage_add, level + 1); //下一级伤害值
                return Localization.Format(description,
                    _formatValueWithIncrease(dmg, dmgBase), _formatValueWithIncrease(sValue, sValueBase), timeValue
                    );
            }
            else
            {
                return Localization.Format(description,
                    _formatValueColor(RealValue(damage, damage_add, level)), _formatValueColor(sValue), timeValue
                    );
            }
        }
        else
        {
            // Only the time-slow skill shows its damage as a percentage.
            bool isPercentage = skillID == ACT_SKI_TIME_SLOW;
            if (showIncrease)
            {
                float dmg = RealValue(damage, damage_add, level);
                float dmgBase = RealValue(damage, damage_add, level + 1); //下一级伤害值
                return Localization.Format(description,
                    _formatValueWithIncrease(dmg, dmgBase, isPercentage), _formatValueWithIncrease(sValue, sValueBase));
            }
            else
            {
                return Localization.Format(description,
                    _formatValueColor(RealValue(damage, damage_add, level), isPercentage), _formatValueColor(sValue));
            }
        }
    }

    private float _formatValue(float value)
    {
        return value;
    }

    private string _formatValueColor(float value, bool isPrecent = false)
    {
        if (isPrecent)
        {
            return string.Format("[24B8F8]{0}%[-]", value * 100);
        }
        return string.Format("[24B8F8]{0}[-]", value);
    }

    /// <summary>
    /// When the values differ by less than float.Epsilon, only the current value is shown.
    /// Otherwise the current value is followed by the localized next-level label and the next value
    /// in parentheses.
    /// </summary>
    private string _formatValueWithIncrease(float baseValue, float nextValue, bool isPrecent = false)
    {
        if (Mathf.Abs(baseValue - nextValue) < float.Epsilon)
        {
            return isPrecent ? string.Format("[24B8F8]{0}%[-]", baseValue * 100) : string.Format("[24B8F8]{0}[-]", baseValue);
        }
        else
        {
            return isPrecent ? string.Format("[24B8F8]{0}%[-]([24B8F8]{2} {1}%[-])", baseValue * 100, nextValue * 100, Localization.Get("next-level"))
                : string.Format("[24B8F8]{0}[-]([24B8F8]{2} {1}[-])", baseValue, nextValue, Localization.Get("next-level"));

        }
    }
}
