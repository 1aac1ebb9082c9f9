using System.Collections.Generic;

public class SkillPreviewConfig : Singleton<SkillPreviewConfig>
{
    private static Dictionary<int, SkillPreviewData> configs = new Dictionary<int, SkillPreviewData>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("skillpreviewconfig"))
        {
            configs.Clear();
            foreach (var data in Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<SkillPreviewData>())
            {
                configs[data.id] = data;
            }
        }
    }

    public SkillPreviewData GetData(int troopID)
    {
        SkillPreviewData data;
        configs.TryGetValue(troopID, out data);
        return data;
    }
}
