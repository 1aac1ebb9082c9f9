using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GuildMessage
{
    public enum Type
    {
        MESSAGE_BASIC = 1,
        MESSAGE_CHAT,
        MESSAGE_JOIN,
        MESSAGE_LEAVE,
        MESSAGE_KICK,
        MESSAGE_PROMOTE,
        MESSAGE_DEMOTE,
        MESSAGE_APPLY,
        MESSAGE_ALLOW,
        MESSAGE_REFUSE,
        MESSAGE_NOTICE,
        MESSAGE_LEVELUP,
        MESSAGE_SIGNET,
        MESSAGE_DONATE,         //14 请求碎片
        MESSAGE_SKILL,
        MESSAGE_SHARE,
        MESSAGE_GVG_START,
        MESSAGE_FIGHT_RESULT,
        MESSAGE_FIGHT_OVER,
        MESSAGE_FIGHT_DEFEATED,
        MESSAGE_ROOM_INVITE,
        MESSAGE_RED_PACKET,
        MESSAGE_RED_PACKET_REC,
        CREATE_TIME = 10000,    //客户端插入的时间信息
    }

    public enum MessageType
    {
        Invite = Type.MESSAGE_ROOM_INVITE,
    }

    public class Donor
    {
        public string name;
        public int amt;
    }

    public int id;
    public int tp;
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime ca;
    public string msg;
    public int pi;          //玩家ID
    public string pn;       //玩家名
    public GuildMember.Permission pe;
    public string op;       //处理者
    public int si;          //请求的英雄碎片
    public int num;         //已得数量
    public int sc;          //请求数量
    public Dictionary<int, Donor> donate;
    public RecordInfo record;
}
