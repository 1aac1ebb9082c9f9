using System;

public static class HeroSkinConfig
{
    private static HeroSkinProperty[] properties = new HeroSkinProperty[0];

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("heroskinconfig"))
        {
            properties = Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<HeroSkinProperty>();
        }
    }

    public static HeroSkinProperty[] GetPropertyByHeroId(int heroId)
    {
        return Array.FindAll(properties, p => p.hero_id == heroId);
    }

    public static HeroSkinProperty GetPropertyByHeroIdAndSkinId(int heroId, int skinId)
    {
        return Array.Find(properties, p => p.hero_id == heroId && p.skin_id == skinId);
    }
}
