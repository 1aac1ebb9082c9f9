using System;
using System.Collections.Generic;

[System.Serializable]
public class GuildData : Singleton<GuildData>
{
    public class BattleData
    {
        public GuildInfo defender;
    }

    public int id;
    public string name = string.Empty;
    public int level;
    public int score;
    public int signet;
    public string notice = string.Empty;
    public int joinLimit;
    public bool isBattle;
    public BattleData crtBattleData;
    public bool messageUpdate;

    public List<GuildMember> playerList = new List<GuildMember>();
    public List<GuildMessage> messageList = new List<GuildMessage>();
    public List<GuildMessage> donateList = new List<GuildMessage>();
    public List<GuildSkill> skillList = new List<GuildSkill>();
    public List<GuildInfo> guildList = new List<GuildInfo>(); // 可加入的公会 (ClanListPage)

    private DateTime lastDonateCheck;

    public bool InGuild
    {
        get { return id > 0; }
    }

    public GuildMember selfInfo
    {
        get { return playerList.Find(m => m.id == Singleton<PlayerData>.Instance.id); }
    }

    bool SelfCan(string operation)
    {
        GuildMember self = selfInfo;
        return self != null && Grid.CheckGuildPermission(self.pe, operation);
    }

    public bool EnableRename { get { return SelfCan("rename"); } }
    public bool EnableChangeNotice { get { return SelfCan("notice"); } }
    public bool EnableUpgradeGuild { get { return SelfCan("upgrade"); } }
    public bool EnableChangeJoinType { get { return SelfCan("joinlimit"); } }
    public bool EnableAllowJoin { get { return SelfCan("allow"); } }

    //能否提升/降级/踢出该成员
    public bool IsAdministrable(GuildMember member)
    {
        GuildMember self = selfInfo;
        return self != null && member.id != self.id && member.pe < self.pe && SelfCan("kick");
    }

    public float GetSkillValue(GuildSkill.SkillID skillID)
    {
        GuildSkill skill = skillList.Find(m => m.id == (int)skillID);
        return (skill != null && skill.lv > 0) ? skill.value : 0f;
    }

    //距离下次可以请求碎片的时间(ticks)
    public long DonateRequestCooldown()
    {
        long left = 0;
        int selfID = Singleton<PlayerData>.Instance.id;
        foreach (GuildMessage msg in donateList)
        {
            if (msg.pi == selfID && level > 0)
            {
                long ticks = (msg.ca.AddSeconds(Grid.GetGuildDonateCD(level)) - Singleton<ServerData>.Instance.Now).Ticks;
                left = Math.Max(left, ticks);
            }
        }
        return left;
    }

    //清除已完成或已过期的碎片请求
    public void CheckDonateCard(bool force = false)
    {
        DateTime now = Singleton<ServerData>.Instance.Now;
        if (!InGuild || level <= 0 || (!force && (now - lastDonateCheck).TotalSeconds < 1))
        {
            return;
        }
        lastDonateCheck = now;
        int cd = Grid.GetGuildDonateCD(level);
        int removed = donateList.RemoveAll(m => m.num >= m.sc || m.ca.AddSeconds(cd) <= now);
        if (removed > 0)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_MESSAGE_CHANGE);
        }
    }

    public void Reset()
    {
        id = 0;
        name = string.Empty;
        level = 0;
        score = 0;
        signet = 0;
        notice = string.Empty;
        joinLimit = 0;
        isBattle = false;
        crtBattleData = null;
        messageUpdate = false;
        lastDonateCheck = new DateTime();
        playerList.Clear();
        messageList.Clear();
        donateList.Clear();
        skillList.Clear();
    }

    void AddMessage(GuildMessage message)
    {
        List<GuildMessage> list = message.tp == (int)GuildMessage.Type.MESSAGE_DONATE ? donateList : messageList;
        int index = list.FindIndex(m => m.id == message.id);
        if (index >= 0)
        {
            list[index] = message;
        }
        else
        {
            list.Add(message);
        }
    }

    public void Update(IDictionary<string, object> data)
    {
        if (data == null) return;

        if (data.ContainsKey("id"))
        {
            id = Convert.ToInt32(data["id"]);
        }

        if (data.ContainsKey("name"))
        {
            name = Convert.ToString(data["name"]);
        }

        if (data.ContainsKey("level"))
        {
            level = Convert.ToInt32(data["level"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_LEVEL_CHANGED);
        }

        if (data.ContainsKey("score"))
        {
            score = Convert.ToInt32(data["score"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_SCORE_CHANGED);
        }

        if (data.ContainsKey("signet"))
        {
            signet = Convert.ToInt32(data["signet"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_SIGNET);
        }

        if (data.ContainsKey("notice"))
        {
            notice = Convert.ToString(data["notice"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_NOTICE_CHANGED);
        }

        if (data.ContainsKey("joinLimit"))
        {
            joinLimit = Convert.ToInt32(data["joinLimit"]);
        }

        if (data.ContainsKey("isBattle"))
        {
            isBattle = Convert.ToBoolean(data["isBattle"]);
        }

        if (data.ContainsKey("crtBattleData"))
        {
            crtBattleData = DataParser.ToObject<BattleData>(data["crtBattleData"]);
        }

        if (data.ContainsKey("skillList"))
        {
            skillList = DataParser.ToObject<List<GuildSkill>>(data["skillList"]);
        }

        if (data.ContainsKey("guildList"))
        {
            guildList = DataParser.ToObject<List<GuildInfo>>(data["guildList"]);
        }

        if (data.ContainsKey("playerList"))
        {
            playerList = DataParser.ToObject<List<GuildMember>>(data["playerList"]);
        }

        if (data.ContainsKey("member+"))
        {
            GuildMember member = DataParser.ToObject<GuildMember>(data["member+"]);
            playerList.RemoveAll(m => m.id == member.id);
            playerList.Add(member);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_ADD_MEMBER, member);
        }

        if (data.ContainsKey("member"))
        {
            GuildMember member = DataParser.ToObject<GuildMember>(data["member"]);
            int index = playerList.FindIndex(m => m.id == member.id);
            if (index >= 0)
            {
                playerList[index] = member;
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_UPDATE_MEMBER, member);
            }
        }

        if (data.ContainsKey("member-"))
        {
            int memberID = Convert.ToInt32(data["member-"]);
            playerList.RemoveAll(m => m.id == memberID);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_DELETE_MEMBER, memberID);
        }

        if (data.ContainsKey("donateList"))
        {
            donateList = DataParser.ToObject<List<GuildMessage>>(data["donateList"]);
        }

        if (data.ContainsKey("messageList"))
        {
            List<GuildMessage> list = DataParser.ToObject<List<GuildMessage>>(data["messageList"]);
            foreach (GuildMessage message in list)
            {
                AddMessage(message);
            }
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_MESSAGE_LIST, list);
        }

        if (data.ContainsKey("message+"))
        {
            GuildMessage message = DataParser.ToObject<GuildMessage>(data["message+"]);
            AddMessage(message);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_MESSAGE, message);
        }

        if (data.ContainsKey("message"))
        {
            GuildMessage message = DataParser.ToObject<GuildMessage>(data["message"]);
            AddMessage(message);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_MESSAGE_CHANGE, message);
        }

        if (data.ContainsKey("messageUpdate"))
        {
            messageUpdate = Convert.ToBoolean(data["messageUpdate"]);
            if (messageUpdate)
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_MESSAGE_UPDATE);
            }
        }
    }
}
