using System;
using System.Collections.Generic;

public class SeasonTaskConfig : Singleton<SeasonTaskConfig>
{
    private static Dictionary<string, string> properties = new Dictionary<string, string>();

    public static void OnConfigUpdate(string key)
    {
        if (key.Equals("seasontaskconfig"))
        {
            properties.Clear();
            foreach (var pair in Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<PairRaw>())
            {
                properties[pair.id] = pair.value;
            }
        }
    }

    public T GetProperty<T>(string key)
    {
        string value;
        if (properties.TryGetValue(key, out value))
        {
            return (T)Convert.ChangeType(value, typeof(T));
        }
        return default(T);
    }
}
