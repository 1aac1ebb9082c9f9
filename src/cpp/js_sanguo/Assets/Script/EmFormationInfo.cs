using System.Collections.Generic;
using System.Text;

//阵法布阵数据, 存服务器
public class EmFormationInfo
{
    public int playerUserId;
    public string playerNickName;
    public HeroInfo heroInfo;
    public HaloInfo haloInfo;
    public PetInfo petInfo;
    public List<int> glyphsList;
    public List<ItemInfo> package;
    public string country;
    public int guildId;
    public string guildName;
    public string title;
    public string data;     //压缩后的布阵

    public static EmFormationInfo CreateFromString(string str)
    {
        return DataParser.DeserializeObject<EmFormationInfo>(str);
    }

    public bool HasData()
    {
        return !string.IsNullOrEmpty(data);
    }

    //保存当前玩家和布阵: 英雄,等级,人口,金钱 然后每个兵种: ID,数量,坐标...
    public void SaveData()
    {
        PlayerData player = Singleton<PlayerData>.Instance;
        playerUserId = player.id;
        playerNickName = player.nickname;
        heroInfo = player.currentHeroInfo;
        haloInfo = player.selectHaloInfo;
        petInfo = player.petModule.petInfo;
        glyphsList = player.currentGlyphs;
        package = player.currentHeroEquip;
        country = player.country;
        guildId = player.guildId;
        guildName = Singleton<GuildData>.Instance.name;
        title = player.showTitle;

        var troopDic = new Dictionary<int, List<Troop>>();
        foreach (Troop troop in DFE.instance.teamA)
        {
            if (troop.isBoss) continue;
            if (!troopDic.ContainsKey(troop.troopId))
            {
                troopDic[troop.troopId] = new List<Troop>();
            }
            troopDic[troop.troopId].Add(troop);
        }
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("{0},{1},{2},{3}", heroInfo.id, heroInfo.level, player.embattleData.populationMax, player.embattleData.moneyMax);
        foreach (var pair in troopDic)
        {
            sb.AppendFormat(",{0},{1}", pair.Key, pair.Value.Count);
            foreach (Troop troop in pair.Value)
            {
                sb.AppendFormat(",{0},{1}", troop._x, troop._y);
            }
        }
        data = MyUtils.CompressStringToBase64String(sb.ToString());
    }
}
