using System.Collections.Generic;

public class EquipmentConfig : Singleton<EquipmentConfig>
{
    private static Dictionary<int, EquipmentEffectData> configs = new Dictionary<int, EquipmentEffectData>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("equipmentconfig"))
        {
            configs.Clear();
            foreach (var data in Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<EquipmentEffectData>())
            {
                configs[data.id] = data;
            }
        }
    }

    public EquipmentEffectData GetConfig(int itemID)
    {
        EquipmentEffectData data;
        configs.TryGetValue(itemID, out data);
        return data;
    }
}
