using System.Collections.Generic;

// 英雄每升一级的属性成长, 行与 troopconfig 同列名
public class HeroUpgradeProperty : Singleton<HeroUpgradeProperty>
{
    private static Dictionary<int, EnetityRawInfo> growths = new Dictionary<int, EnetityRawInfo>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("hero_upgrade_property"))
        {
            growths.Clear();
            foreach (var row in Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<EnetityRawInfo>())
            {
                growths[row.id] = row;
            }
        }
    }

    public EnetityInfo GetHeroEnetityWithLV(int heroID, int lv)
    {
        return GetHeroEnetityWithLV(Grid.GetEnetityInfoByID(heroID), lv);
    }

    public EnetityInfo GetHeroEnetityWithLV(EnetityInfo baseInfo, int lv)
    {
        EnetityInfo info = baseInfo.Clone();
        EnetityRawInfo growth;
        if (growths.TryGetValue(info.id, out growth))
        {
            info.hp += growth.hp * (lv - 1);
            info.damage1 += growth.damage1 * (lv - 1);
            info.damage2 += growth.damage2 * (lv - 1);
            info.armor += growth.armor * (lv - 1);
        }
        return info;
    }
}
