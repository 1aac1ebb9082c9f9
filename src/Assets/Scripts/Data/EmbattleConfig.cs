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

    // 布阵字符串 (EmFormationInfo.SaveData): 英雄,等级,人口,金钱 然后每个兵种: ID,数量,坐标...
    public static LevelData ParseLevelData(string data)
    {
        float[] v = System.Array.ConvertAll(data.Split(','), s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
        var level = new LevelData { heroInfo = new HeroInfo((int)v[0], (int)v[1], 1), population = (int)v[2], money = (int)v[3] };
        for (int i = 4; i < v.Length; i += 2 + 2 * (int)v[i + 1])
        {
            for (int n = 0; n < v[i + 1]; n++)
            {
                level.levelData.Add(new TroopData { id = (byte)v[i], x = v[i + 2 + 2 * n], y = v[i + 3 + 2 * n] });
            }
        }
        return level;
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
