using System.Collections.Generic;
using Newtonsoft.Json.Linq;

// 单机模式各难度(roomType)的开局数据
public class PVEConfig : Singleton<PVEConfig>
{
    private static Dictionary<int, SingleGameData> datas = new Dictionary<int, SingleGameData>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("pveconfig"))
        {
            datas.Clear();
            foreach (JToken row in Singleton<ConfigManager>.Instance.GetConfig(key))
            {
                datas[(int)row["id"]] = new SingleGameData((int)row["income"], (int)row["population"], (int)row["com_income"], (int)row["com_population"]);
            }
        }
    }

    public SingleGameData GetSingleGameData(int roomType)
    {
        SingleGameData data;
        datas.TryGetValue(roomType, out data);
        return data;
    }
}
