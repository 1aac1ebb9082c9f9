using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

//阵法关卡数据
public class LevelData
{
    public ObscuredInt id;
    public HeroInfo heroInfo;
    public ObscuredInt money;
    public ObscuredInt population;
    public List<TroopData> levelData = new List<TroopData>();
    public List<List<double>> range_list;
}
