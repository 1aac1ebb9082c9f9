using System;
using System.Collections.Generic;

//私人房间(匹配)数据
[System.Serializable]
public class MatchingData : Singleton<MatchingData>
{
    public static int PREPARE = 0;
    public static int READY = 1;
    public static int START = 2;

    public string name = string.Empty;
    public int state;
    public int mode;
    public int type;
    public int bet;
    public int arena;
    public int master;
    public int max;
    public bool pub;
    public bool is_max_income;
    public ServerRoomPlayer[] players;

    public MatchingData()
    {
        Reset();
    }

    public bool isMaster
    {
        get { return master == Singleton<PlayerData>.Instance.id; }
    }

    public bool is1v1
    {
        get { return max == 2; }
    }

    public bool selfReady
    {
        get { return Array.Exists(players, p => p.id == Singleton<PlayerData>.Instance.id && p.ready); }
    }

    //除房主外都已准备 (没有门票的房间没有准备按钮: 有人即可)
    public bool isReady
    {
        get
        {
            int others = 0;
            foreach (ServerRoomPlayer p in players)
            {
                if (p.id == 0 || p.id == master) continue;
                if (bet > 0 && !p.ready && !p.ai) return false;
                others++;
            }
            return others > 0;
        }
    }

    public void Reset()
    {
        name = string.Empty;
        state = PREPARE;
        mode = 0;
        type = 0;
        bet = 0;
        arena = 0;
        master = 0;
        max = 0;
        pub = false;
        is_max_income = false;
        players = new ServerRoomPlayer[GlobalConfig.ROOM_PLAYER_MAX];
        for (int i = 0; i < players.Length; i++)
        {
            players[i] = new ServerRoomPlayer();
        }
    }

    public void Update(IDictionary<string, object> data)
    {
        if (data == null) return;

        if (data.ContainsKey("name"))
        {
            name = Convert.ToString(data["name"]);
        }
        if (data.ContainsKey("state"))
        {
            state = Convert.ToInt32(data["state"]);
        }
        if (data.ContainsKey("mode"))
        {
            mode = Convert.ToInt32(data["mode"]);
        }
        if (data.ContainsKey("type"))
        {
            type = Convert.ToInt32(data["type"]);
        }
        if (data.ContainsKey("bet"))
        {
            bet = Convert.ToInt32(data["bet"]);
        }
        if (data.ContainsKey("arena"))
        {
            arena = Convert.ToInt32(data["arena"]);
        }
        if (data.ContainsKey("master"))
        {
            master = Convert.ToInt32(data["master"]);
        }
        if (data.ContainsKey("max"))
        {
            max = Convert.ToInt32(data["max"]);
        }
        if (data.ContainsKey("pub"))
        {
            pub = Convert.ToBoolean(data["pub"]);
        }
        if (data.ContainsKey("maxIncome"))
        {
            is_max_income = Convert.ToBoolean(data["maxIncome"]);
        }
        if (data.ContainsKey("players"))
        {
            List<ServerRoomPlayer> list = DataParser.ToObject<List<ServerRoomPlayer>>(data["players"]);
            for (int i = 0; i < players.Length; i++)
            {
                players[i] = (i < list.Count && list[i] != null) ? list[i] : new ServerRoomPlayer();
            }
        }
    }
}
