using System.Collections.Generic;

// 布阵关卡
public class EmbattleConfig : Singleton<EmbattleConfig>
{
    // 没有关卡时的布阵区域 [左, 右, 下, 上]
    public static List<List<double>> DefaultRangeList = new List<List<double>> { new List<double> { 0, 7.5, -1.4, 0 } };

    private static List<LevelData> levels = new List<LevelData>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("embattleconfig"))
        {
            levels = new List<LevelData>(Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<LevelData>());
        }
    }

    public static LevelData ParseLevelData(string data)
    {
        return DataParser.DeserializeObject<LevelData>(data);
    }

    public LevelData GetLevelData(int id)
    {
        return levels.Find(l => (int)l.id == id);
    }

    public List<LevelData> GetLevelList()
    {
        return levels;
    }
}
