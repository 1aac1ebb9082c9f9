/*
 * Client-side cache of state pushed by the server. Update takes a parsed message dictionary and
 * overwrites only the fields whose keys are present, so a partial message leaves the rest
 * untouched. The clock offset captured from "serverTime" feeds Now and LocalNow, and
 * SeasonLeftTime uses Now to count down to seasonOver. System notifications are kept in a list
 * that Update replaces or appends to, and GetSystemNotification cycles through it with a static
 * index, removing each entry once its remaining times reach zero. The small data classes at the
 * end are the shapes DataParser.ToObject fills for the various keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class ServerData : Singleton<ServerData>
{
    /// <summary>
    /// Each ranking list is paired with a lastTimeFetch field that is stamped with the local
    /// DateTime.Now, not the server-adjusted Now, whenever Update receives that list. A default
    /// DateTime means the list has not arrived yet, and Reset restores that state for the guild
    /// list.
    /// </summary>
    public List<RankingPlayer> globalRankingList = new List<RankingPlayer>();
    public DateTime lastTimeFetchGlobal;
    public List<RankingPlayer> kingsPartyList = new List<RankingPlayer>();
    public DateTime lastTimeFetchAllKings;
    public List<RankingPlayer> localRankingList = new List<RankingPlayer>();
    public DateTime lastTimeFetchLocal;

    public List<RankingGuild> guildRankingList = new List<RankingGuild>();
    public DateTime lastTimeFetchGuild;

    public List<RankingGuild> gvgRankingList = new List<RankingGuild>();
    public DateTime lastTimeFetchGVG;

    public List<RankingHR> hrRankingList = new List<RankingHR>();
    public DateTime lastTimeFetchHR;

    public List<RankingPlayer> charmRankingList = new List<RankingPlayer>();
    public DateTime lastTimeFetchCharm;

    public List<RankingPlayer> embattleRankingList = new List<RankingPlayer>();
    public DateTime lastTimeFetchEmbattle;

    public int seasonId;
    public DateTime seasonOver;
    public bool isSeasonOver;
    public List<Dictionary<string, object>> lastSeasonTop;

    public int guildMaintenance;

    public List<string> notice;
    public List<SystemNotification> notification = new List<SystemNotification>();

    public Dictionary<string, PrivateMatchInfo> privateMatchDic;
    public List<LiveInfo> lives;
    public List<LiveInfo> sec_lives;

    public List<MailInfo> mailList = new List<MailInfo>();

    /// <summary>
    /// Server clock minus local clock, measured when "serverTime" last arrived. Until then it is
    /// zero, so Now equals the local clock.
    /// </summary>
    public System.TimeSpan serverTimeSpan;

    public DateTime Now
    {
        get { return DateTime.Now + serverTimeSpan; }
    }


    /// <summary>
    /// Shifts server time by (tzOffset - 8) hours. For example, with tzOffset 8 it equals Now, and
    /// with tzOffset 0 it is eight hours earlier.
    /// </summary>
    public DateTime LocalNow
    {
        get
        {
            DateTime date = DateTime.Now + serverTimeSpan;
            date = date.AddHours(-8 + PlayerData.Instance.tzOffset);
            return date;
        }
    }

    //赛季剩余时间
    public string SeasonLeftTime()
    {
        // Returns empty when there is no season (seasonId 0 or less) or when seasonOver has
        // passed. Otherwise only the two largest units are shown: 1 day 3 h 20 min becomes
        // "day-hour" with 1 and 3, and 45 s becomes "second" with 45.
        string leftTime = string.Empty;
        if (ServerData.Instance.seasonId > 0)
        {
            string tmpTime = string.Empty;
            TimeSpan ts = ServerData.Instance.seasonOver - ServerData.Instance.Now;
            if (ts.TotalSeconds <= 0)
                leftTime = string.Empty;
            else
            {
                if (ts.Days > 0)
                {
                    tmpTime = Localization.Format("day-hour", ts.Days, ts.Hours);
                }
                else if (ts.Hours > 0)
                {
                    tmpTime = Localization.Format("hour-minute", ts.Hours, ts.Minutes);
                }
                else if (ts.Minutes > 0)
                {
                    tmpTime = Localization.Format("minute-second", ts.Minutes, ts.Seconds);
                }
                else
                {
                    tmpTime = Localization.Format("second", ts.Seconds);
                }
                leftTime = tmpTime;
            }
        }
        return leftTime;
    }

    /// <summary>
    /// Rotation position shared by all calls to GetSystemNotification. Because it is static, it
    /// survives replacement of the notification list; it is reset only by a "clear" entry or by
    /// wrapping past the end.
    /// </summary>
    private static int systemNotificationIndex = 0;

    private static void AddSystemNotification(SystemNotification sn)
    {
        // A pushed entry whose content is exactly "clear" acts as a command that empties the list
        // instead of being shown.
        if (sn.content == "clear")
        {
            ServerData.Instance.notification.Clear();
            systemNotificationIndex = 0;
        }
        else
        {
            ServerData.Instance.notification.Add(sn);
        }
    }

    /// <summary>
    /// Round-robin: returns the current entry's content and spends one of its times. An entry that
    /// reaches zero is removed without moving the index, so the next entry slides into that slot.
    /// Example with A(times 2) and B(times 1): the first call returns A and moves to index 1, the
    /// second returns B and removes it, and the third finds index 1 past the end, wraps to 0,
    /// returns A and removes it. Returns null when the list is empty or the current entry has no
    /// times left.
    /// </summary>
    public static string GetSystemNotification()
    {
        if (ServerData.Instance.notification.Count > 0)
        {
            if (systemNotificationIndex >= ServerData.Instance.notification.Count)
            {
                systemNotificationIndex = 0;
            }

            SystemNotification sn = ServerData.Instance.notification[systemNotificationIndex];
            if (sn.times > 0)
            {
                sn.times--;
                if (sn.times <= 0)
                {
                    ServerData.Instance.notification.Remove(sn);
                }
                else
                {
                    systemNotificationIndex++;
                }

                return sn.content;
            }
        }

        return null;
    }

    /// <summary>
    /// Clears only the guild ranking data and its fetch time.
    /// </summary>
    public void Reset()
    {
        this.lastTimeFetchGuild = new DateTime();
        this.guildRankingList.Clear();
    }

    public void Update(IDictionary<string, object> data)
    {
        if (data == null) return;

        if (data.ContainsKey("serverTime"))
        {
            DateTime sTime = DataParser.ParseDateTime(data["serverTime"]);
            // The offset is computed against the local clock at the moment of parsing, so any
            // delivery delay is folded into it.
            serverTimeSpan = sTime - System.DateTime.Now;
        }

        if (data.ContainsKey("notice"))
        {
            this.notice = DataParser.ToObject<List<string>>(data["notice"]);
        }

        if (data.ContainsKey("notification"))
        {
            // Replaces the whole list but leaves systemNotificationIndex unchanged;
            // GetSystemNotification wraps it to 0 if it now points past the end.
            this.notification = DataParser.ToObject<List<SystemNotification>>(data["notification"]);
        }

        if (data.ContainsKey("notification+"))
        {
            SystemNotification sn = DataParser.ToObject<SystemNotification>(data["notification+"]);
            AddSystemNotification(sn);
        }

        if (data.ContainsKey("globalRankingList"))
        {
            this.globalRankingList = DataParser.ToObject<List<RankingPlayer>>(data["globalRankingList"]);

            this.lastTimeFetchGlobal = DateTime.Now;
        }

        if (data.ContainsKey("kingsPartyList"))
        {
            this.kingsPartyList = DataParser.ToObject<List<RankingPlayer>>(data["kingsPartyList"]);

            this.lastTimeFetchAllKings = DateTime.Now;
        }

        if (data.ContainsKey("localRankingList"))
        {
            this.localRankingList = DataParser.ToObject<List<RankingPlayer>>(data["localRankingList"]);

            this.lastTimeFetchLocal = DateTime.Now;
        }

        if (data.ContainsKey("guildRankingList"))
        {
            this.guildRankingList = DataParser.ToObject<List<RankingGuild>>(data["guildRankingList"]);

            this.lastTimeFetchGuild = DateTime.Now;
        }

        if (data.ContainsKey("gvgRankingList"))
        {
            this.gvgRankingList = DataParser.ToObject<List<RankingGuild>>(data["gvgRankingList"]);

            this.lastTimeFetchGVG = DateTime.Now;
        }

        if (data.ContainsKey("hrRankingList"))
        {
            this.hrRankingList = DataParser.ToObject<List<RankingHR>>(data["hrRankingList"]);

            this.lastTimeFetchHR = DateTime.Now;
        }

        if (data.ContainsKey("charmRankingList"))
        {
            this.charmRankingList = DataParser.ToObject<List<RankingPlayer>>(data["charmRankingList"]);

            this.lastTimeFetchCharm = DateTime.Now;
        }

        if (data.ContainsKey("embattleRankingList"))
        {
            this.embattleRankingList = DataParser.ToObject<List<RankingPlayer>>(data["embattleRankingList"]);

            this.lastTimeFetchEmbattle = DateTime.Now;
        }

        if (data.ContainsKey("seasonId"))
        {
            this.seasonId = Convert.ToInt32(data["seasonId"]);
        }

        if (data.ContainsKey("seasonOver"))
        {
            this.seasonOver = DataParser.ParseDateTime(data["seasonOver"]);
        }

        if (data.ContainsKey("lastSeasonTop"))
        {
            this.lastSeasonTop = DataParser.ToObject<List<Dictionary<string, object>>>(data["lastSeasonTop"]);
        }

        if (data.ContainsKey("guildMaintenance"))
        {
            this.guildMaintenance = Convert.ToInt32(data["guildMaintenance"]);
        }

        if (data.ContainsKey("privateMatchDic"))
        {
            this.privateMatchDic = DataParser.ToObject<Dictionary<string, PrivateMatchInfo>>(data["privateMatchDic"]);
        }

        if (data.ContainsKey("lives"))
        {
            // A "lives" key drops the secondary list first. Because "secondlives" is read
            // afterwards, a message carrying both keys keeps the new secondary list.
            sec_lives = null;
            this.lives = DataParser.ToObject<List<LiveInfo>>(data["lives"]);
        }

        if (data.ContainsKey("secondlives"))
        {
            this.sec_lives = DataParser.ToObject<List<LiveInfo>>(data["secondlives"]);
        }

        if (data.ContainsKey("mailList"))
        {
            this.mailList = DataParser.ToObject<List<MailInfo>>(data["mailList"]);
        }

        // "newMail" and "newMailList" append to the current list, whereas "mailList" replaces it.
        // When one message carries all three, the appends land after the replacement.
        if (data.ContainsKey("newMail"))
        {
            MailInfo mi = DataParser.ToObject<MailInfo>(data["newMail"]);
            this.mailList.Add(mi);
        }

        if (data.ContainsKey("newMailList"))
        {
            List<MailInfo> mis = DataParser.ToObject<List<MailInfo>>(data["newMailList"]);
            this.mailList.AddRange(mis);
        }
    }
}

[System.Serializable]
public class Combat
{
    public string id;
    public int ping;

    [JsonIgnore]
    public string ip
    {
        get
        {
            int start = id.IndexOf("//") + 2;
            int end = id.IndexOf(":", start);
            return id.Substring(start, end - start);
        }
    }
}

[System.Serializable]
public class SystemNotification
{
    public string content;
    /// <summary>
    /// Remaining number of times GetSystemNotification will hand out this content.
    /// </summary>
    public int times;
}

[System.Serializable]
public class RankingPlayer
{
    public int id;
    public string name;
    public int lv;
    public int score;
    public string country;
    public string guildId;
    public string guildName;
}

[System.Serializable]
public class RankingGuild
{
    public int id;
    public string name;
    public int level;
    public int num;
    public int score;
}

[System.Serializable]
public class RankingHR
{
    public int id;
    public string name;
    public int hero;
    public int hr;
    public int skill;
    public int guildId;
    public string guildName;
}

[System.Serializable]
public class PrivateMatchInfo
{
    public string name;
    public string master;
    /// <summary>
    /// 竞技场
    /// </summary>
    public int arena;
    /// <summary>
    /// 模式
    /// </summary>
    public int mode;
    public int state;
    /// <summary>
    /// 目前人数
    /// </summary>
    public int num;
    /// <summary>
    /// 最大人数
    /// </summary>
    public int max;
    /// <summary>
    /// 下注数量
    /// </summary>
    public int bet;
    /// <summary>
    /// 是否为大厅房间
    /// true大厅房间，false是匹配进入的私密房间
    /// </summary>
    public bool pub;
    /// <summary>
    /// 是否含有下注满额请求，有这项请求自动开始游戏
    /// </summary>
    public bool max_income;
}

[System.Serializable]
public class LiveInfo
{
    public string room;
    public long created;
    public int num;
    public int id;
    public string name;
    public int score;
    public HeroInfo hero;
}

[System.Serializable]
public class MailInfo
{
    public int idle;
    public string title;
    public string content;
    public string bonus;
    public long expire;
}
