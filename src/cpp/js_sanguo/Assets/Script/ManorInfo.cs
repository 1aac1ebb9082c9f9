using System.Collections.Generic;

//阵法玩家(庄园)信息
public class ManorInfo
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
    public string formation;

    public ManorInfo()
    {
    }

    public ManorInfo(FormationInfo info, int playerID, string nickName)
    {
        playerUserId = playerID;
        playerNickName = nickName;
        heroInfo = new HeroInfo(info.heroId, 1, 1);
        formation = info.data;
    }
}
