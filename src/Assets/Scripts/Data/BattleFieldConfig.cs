using System.Collections.Generic;

public class BattleFieldConfig : Singleton<BattleFieldConfig>
{
    public enum TypeID
    {
        battle_1v1 = 1,
        battle_2v2 = 2,
    }

    public class Info
    {
        public int id;
        public float hero_distance;
        public int income_max; // 加在竞技场的收入上限上
    }

    private static Dictionary<int, Info> infos = new Dictionary<int, Info>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("battlefieldconfig"))
        {
            infos.Clear();
            foreach (var info in Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<Info>())
            {
                infos[info.id] = info;
            }
        }
    }

    public Info GetInfo(TypeID type)
    {
        Info info;
        infos.TryGetValue((int)type, out info);
        return info;
    }

    public float GetHeroDistance(TypeID type)
    {
        Info info = GetInfo(type);
        return info != null ? info.hero_distance : 7.5f;
    }
}
