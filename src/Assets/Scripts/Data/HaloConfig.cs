using System.Collections.Generic;

public class HaloConfig : Singleton<HaloConfig>
{
    private static Dictionary<int, HaloEffectData> configs = new Dictionary<int, HaloEffectData>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("haloconfig"))
        {
            configs.Clear();
            foreach (var data in Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<HaloEffectData>())
            {
                configs[data.id] = data;
            }
        }
    }

    public static string GetHaloPrefabPath(int id, int evoLv)
    {
        return string.Format("Particles/halo_{0}_{1}", id, evoLv);
    }

    public static string GetHaloPrefabPath(HaloInfo info)
    {
        return GetHaloPrefabPath(info.id, Singleton<HaloConfig>.Instance.GetConfig(info.id).GetEvoLv(info.energy));
    }

    public int Count
    {
        get { return configs.Count; }
    }

    public HaloEffectData GetConfig(int id)
    {
        HaloEffectData data;
        configs.TryGetValue(id, out data);
        return data;
    }
}
