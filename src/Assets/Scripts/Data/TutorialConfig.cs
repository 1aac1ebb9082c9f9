using System.Collections.Generic;
using Newtonsoft.Json.Linq;

// 每个教学一行: id 和它的参数
public class TutorialConfig : Singleton<TutorialConfig>
{
    private static Dictionary<int, JObject> configs = new Dictionary<int, JObject>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("tutorialconfig"))
        {
            configs.Clear();
            foreach (JObject row in Singleton<ConfigManager>.Instance.GetConfig(key))
            {
                configs[(int)row["id"]] = row;
            }
        }
    }

    public T GetConfig<T>(int tutorialID, string key)
    {
        JObject row;
        if (configs.TryGetValue(tutorialID, out row) && row[key] != null)
        {
            return row[key].ToObject<T>();
        }
        return default(T);
    }
}
