[System.Serializable]
public class GuildInfo
{
    public int id;
    public string name;
    public int level;
    public int num;
    public int score;
    public int joinLimit;
    public int joinType;    //0 直接加入, 1 申请, 2 拒绝加入
}
