using System.Collections.Generic;
using Newtonsoft.Json.Linq;

//其他玩家的信息(查看资料用), 按ID缓存
public class OtherPlayer
{
    static Dictionary<int, OtherPlayer> players = new Dictionary<int, OtherPlayer>();

    public int id;
    public string nickname;
    public string title;
    public string country;
    public int currentHero;
    public int exp;
    public int good;
    public int charm;
    public int score;
    public int win1v1;
    public int lose1v1;
    public int win2v2;
    public int lose2v2;
    public int maxAllWin;
    public int maxScore;
    public int heroCount;
    public int troopCount;

    public int lv
    {
        get { return Singleton<PlayerData>.Instance.GetLv(exp); }
    }

    public static OtherPlayer GetPlayer(int id)
    {
        OtherPlayer player;
        players.TryGetValue(id, out player);
        return player;
    }

    public static void Update(IDictionary<string, object> data)
    {
        OtherPlayer player = DataParser.ToObject<OtherPlayer>(JObject.FromObject(data));
        if (player != null)
        {
            players[player.id] = player;
        }
    }
}
