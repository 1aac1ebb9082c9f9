/*
 * Serializable data records for players, heroes, items, formations, chat and mentor links, filled
 * from JSON through Newtonsoft attributes, with DateTimeConverter on the time fields. Most classes
 * only hold fields, but several add computed properties that derive a value from raw fields on
 * every read. Some of these reads go through Grid, the ItemConfig singleton or ServerData, and no
 * result is cached. ItemInfo carries the most logic: sort order, an expiry check, parsing of bonus
 * amounts and filling in a display template. The last classes group string keys for item types,
 * effect types and VIP rights.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//宝箱奖励
[System.Serializable]
public class ChestReward
{
    //非皮肤道具 通过盒子ID 获取道具信息
    //皮肤道具   从 皮肤信息表中获取信息

    public int id;                //道具id
    public int num;               //奖励数量
}

[System.Serializable]
public class TroopInfo
{
    public int id;
    public int total;
    public int[] recent;

    /// <summary>
    /// Sums recent on every read, so recent {2,3,5} gives 10 and an empty array gives 0; recent
    /// must not be null.
    /// </summary>
    public int recent_sum
    {
        get
        {
            var sum = 0;
            foreach(var x in recent)
            {
                sum += x;
            }
            return sum;
        }
    }
}

[System.Serializable]
public class HeroInfo
{
    public int id;
    public int level;
    public int chip;
    public int skillLevel; // 废弃：统一为技能1
    public int hr;
    public Dictionary<string, string> equip;
    [JsonConverter(typeof(DateTimeConverter))] //官方探索时间
    public DateTime explore;
    #region copy by skins
    public int[] skinList;//拥有的皮肤 1,2,3
    public int skinId;    //当前的皮肤id
    #endregion
    public HeroInfo() { }

    public HeroInfo(int id, int level, int skillLv)
    {
        this.id = id;
        this.level = level;
        this.skillLevel = skillLv;
    }

    /// <summary>
    /// Converted from the raw hr value through Grid.GetHrLevel on each access.
    /// </summary>
    public int hrLevel
    {
        get
        {
            return Grid.GetHrLevel(hr);
        }
    }

    /// <summary>
    /// Clamps the stored skill level to at least 1, so a deserialized 0 or a negative value reads
    /// as 1.
    /// </summary>
    public int skillLV
    {
        get
        {
            return Mathf.Max(1, this.skillLevel);
        }
    }
}

[System.Serializable]
public class ServerPlayer
{
    public int id;
    public string name;
    public string remark;
    public int lv;
    public string playingRoom;
    public int currentHero;
    public int score;
    public bool online;
    public bool hasMsg;
    /// <summary>
    /// Starts as IDLE unless the deserialized data supplies another state.
    /// </summary>
    public PlayerState state = PlayerState.IDLE;
}

[System.Serializable]
public class FriendRequestInfo
{
    public string name;
    public int hero;
    public long date;
}

[System.Serializable]
public class PlayingRoom
{
    public string name;
    public string address;
}

[System.Serializable]
public class DailyTask
{
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime refreshAt;
    public Dictionary<string, int[]> data;
}

[System.Serializable]
public class ChestInfo
{
    public int level;
    public int arena;
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime unlock;
}

[System.Serializable]
public class SystemReward
{
    public string name;
    public string desc;
    public string value;
    public int offline;
    public int season;
    public int rank;
    public int arena;

    /// <summary>
    /// Parses value as '#'-separated segments, each written as key|number, so "gold|10#gem|3" gives
    /// gold=10 and gem=3. Every segment needs a '|' followed by an integer, or the split or
    /// int.Parse throws.
    /// </summary>
    public Dictionary<string, int> GetDic()
    {
        var dic = new Dictionary<string, int>();
        var values = value.Split('#');
        for (int i=0;i<values.Length;i++)
        {
            var vars = values[i].Split('|');
            // A repeated key keeps only its last number.
            dic[vars[0]] = int.Parse(vars[1]);
        }
        return dic;
    }
}

[System.Serializable]
public class ItemInfo : IComparable<ItemInfo>
{
    public string id;//distinguish the iteminfo from other items
    public int item;
    public int num;
    public long expire;
    public int equipped;
    public int level;
    public string code;

    public int red_num; //领取人数
    public int red_total; //红包总数
    public string bonus; //红包发放钻石数量
    public Dictionary<int, string> red_players;    //playerid -> name

    /// <summary>
    /// Inside ItemInfo this nested class hides the top-level ItemType, so the string constants must
    /// be reached as global::ItemType here.
    /// </summary>
    public static class ItemType { public const int NONE = 0; }
    public ItemInfo()
    {
    }

    public static bool IsSpendable(int itemID)
    {
        return false;
    }

    /// <summary>
    /// Only a positive expire counts as an expiry time, so 0 means the item never expires. The
    /// parsed time is compared with ServerData's LocalNow.
    /// </summary>
    public bool IsExpire()
    {
        if (expire > 0)
        {
            var end = DataParser.ParseDateTime(expire);
            if (end < Singleton<ServerData>.Instance.LocalNow)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Items numbered 1000 or below sort first, in ascending item order. Higher-numbered items
    /// follow, sorted by level from high to low and then by item from high to low. For 5, 2000
    /// (lv3), 3000 (lv3) and 1500 (lv5) the order is 5, 1500, 3000, 2000.
    /// </summary>
    public int CompareTo(ItemInfo other)
    {
        int order = 0;
        if (this.item <= 1000 && other.item <= 1000)
        {
            order = this.item.CompareTo(other.item);
        }
        else if (this.item <= 1000 && other.item > 1000)
        {
            order = -1;
        }
        else if (this.item > 1000 && other.item <= 1000)
        {
            order = 1;
        }
        else
        {
            if (other.level == this.level)
            {
                order = other.item.CompareTo(this.item);
            }
            else
            {
                order = other.level.CompareTo(this.level);
            }
        }
        if (order == 0)
        {
            // Equal ranks fall back to the id string comparison, which gives equal entries a
            // repeatable order.
            order = this.id.CompareTo(other.id);
        }
        return order;
    }

    // 物品种类
    public string type
    {
        get
        {
            // The config is looked up on every read, and the result is null when the item has no
            // entry.
            var data = Singleton<ItemConfig>.Instance.GetItemProperty(item);
            if (data != null)
                return data.type;

            return null;
        }
    }

    /// <summary>
    /// bonus holds '|'-separated pairs, and the number for an index sits at position index*2+1.
    /// With "a|10|b|20", index 1 reads position 3 and returns 20. A missing, too short or
    /// non-numeric value returns 0.
    /// </summary>
    public int GetBonusNum(int index)
    {
        int bonus = 0;

        if (!string.IsNullOrEmpty(this.bonus))
        {
            string[] bonusStr = this.bonus.Split('|');
            if (bonusStr.Length > index * 2 + 1)
            {
                int.TryParse(bonusStr[index * 2 + 1], out bonus);
            }
        }

        return bonus;
    }

    /// <summary>
    /// Replaces each placeholder found in format with data from this item and its config, and
    /// leaves text it does not know unchanged. The checks match case, so {lv} and {LV} are separate
    /// tokens.
    /// </summary>
    public string ToString(string format)
    {
        var cfg = Singleton<ItemConfig>.Instance.GetItemProperty(item);
        if (format.Contains("{n}"))
        {
            format = format.Replace("{n}", Localization.Get(cfg.name));
        }
        if (format.Contains("{lv}"))
        {
            format = format.Replace("{lv}", Localization.Format("lv-display", level));
        }
        if (format.Contains("{LV}"))
        {
            format = format.Replace("{LV}", MyUtils.GetQualityDisplay(this.level));
        }
        if (format.Contains("{f}"))
        {
            // Wraps the font value in braces, so a font "x" becomes "{x}" in the output.
            format = format.Replace("{f}", string.Format("{{{0}}}", cfg.font));
        }
        if (format.Contains("{num}"))
        {
            format = format.Replace("{num}", this.num.ToString());
        }
        if (format.Contains("{use}"))
        {
            format = format.Replace("{use}", cfg.useable.ToString());
        }
        // Becomes empty when the config's useable is 1 or less; otherwise it shows num/useable,
        // such as "2/5".
        if (format.Contains("{n/u}"))
        {
            if (cfg.useable <= 1)
            {
                format = format.Replace("{n/u}", string.Empty);
            }
            else
            {
                format = format.Replace("{n/u}", string.Format("{0}/{1}", this.num, cfg.useable));
            }
        }
        // Shows the sale value only when it is positive; otherwise the token is removed.
        if (format.Contains("{pc}"))
        {
            if (cfg.sale>0)
            {
                format = format.Replace("{pc}", cfg.sale.ToString());
            }
            else
            {
                format = format.Replace("{pc}", string.Empty);
            }
        }

        return format;
    }
}

[System.Serializable]
public class Formation
{
    public bool used;             // 是否有效化
    public string name;           // 预设编队名
    public int hero;              // 英雄
    public List<int> troops;      // 兵种
    public List<int> glyphs;      // 雕文(每页)

    /// <summary>
    /// True when either list is null. Lists that exist but hold no entries do not count as empty.
    /// </summary>
    public bool isEmpty
    {
        get
        {
            return troops == null || glyphs == null;
        }
    }
}

[System.Serializable]
public class FormationInfo
{
    public int heroId;              // 英雄ID
    public int glyphsPage;      // 雕文(每页)
    public string data;
    public static FormationInfo _default = null;
    /// <summary>
    /// Built once on first read and then shared through a static field, so a change a caller makes
    /// to it is seen by every later caller.
    /// </summary>
    public static FormationInfo Default
    {
        get
        {
            if (_default == null)
            {
                _default = new FormationInfo();
                // The default formation uses hero 1001 and glyph page 0.
                _default.heroId = 1001;
                _default.glyphsPage = 0;
                _default.data = "7L0HYBxJliUmL23Ke39K9UrX4HShCIBgEyTYkEAQ7MGIzeaS7B1pRyMpqyqBymVWZV1mFkDM7Z28995777333nvvvfe6O51OJ/ff/z9cZmQBbPbOStrJniGAqsgfP358Hz8idnd2dke7o3s7o92D0T36b/vBeGd/tDN+sMO/fkq/7t3nX6nJeHfv/wkAAP//";
            }
            return _default;
        }
    }
}

public class ItemType
{
    /// <summary>
    /// String keys naming item types.
    /// </summary>
    public const string Coupon = "coupon";
    public const string ChatPaint = "chatpaint";
    public const string TreasureMap = "treasuremap";
    public const string Trial = "trial";
    public const string Rename = "rename";
    public const string Equipment = "equipment";
    public const string RedPacket = "redpacket";
    public const string Gift = "gift";
    public const string Member = "member";
    public const string DGold = "dgold";
    public const string DExp = "dexp";

    // 装备幸运/雕文幸运
    public const string EquipmentTicket = "eticket";
    public const string GlyphsTicket = "gticket";
}

public class EffectType
{
    /// <summary>
    /// String keys naming effect types.
    /// </summary>
    public const string ChatPaint = "chatpaint";
    public const string Trial = "trial";
    public const string EquipExploreFree = "EquipExploreFree";
    public const string Live = "live";
    public const string Halo = "halo";
    public const string MemberExAt = "memberExAt";
    public const string MemberYearAt = "memberYearAt";
    public const string Mail = "mail";
    public const string Pet = "pet";    // pet 宠物
    public const string OpenEmbattle = "open_embattle";
}

[System.Serializable]
public class ShareRewards
{
    public int recruitGold;
    public int recruitCrystal;
    public int totalRecruitGold;
    public int totalRecruitCrystal;
    public int totalNum;
}

public class PlayerBuffStatus
{
    public int    id;
    public DateTime    expireTime;
}

public class ChatInfo
{
    public int p;       // player     玩家ID
    public string n;    // nickname   昵称
    public int t;       // viplevel
    public string c;    // channel    频道
    public string m;    // msg        内容

    public long time;   // server time

    /// <summary>
    /// Joins nickname and message as "name:message".
    /// </summary>
    public string Text()
    {
        return string.Format("{0}:{1}", n, m);
    }

    /// <summary>
    /// Parsed from the server time value by DataParser on each read.
    /// </summary>
    public DateTime dateTime
    {
        get
        {
            return DataParser.ParseDateTime(time);
        }
    }
}

public class MentorShip
{
    public int mentor; 
    public int mentorPoint; 
    public int finish;
    public Dictionary<string, Dictionary<string,int>> task;
    public System.Object kickAt;
    public System.Object awayAt;

    public List<MentorPlayerInfo> apprentices; 
    public MentorPlayerInfo mentorInfo;
    public List<MentorPlayerInfo> classmates;

    /// <summary>
    /// Both level and title look up the mentor config from mentorPoint again on each access.
    /// </summary>
    public int level { get{ return Grid.GetMentorConfig(mentorPoint).id ; } } 
    public string title { get{ return Grid.GetMentorConfig(mentorPoint).title ; } } 
}

public class MentorPlayerInfo
{ 
    // id 送红包 type = 1
    public int id;  
    // 名称
    public string nickname; 
    // 等级
    public int lv; 
    // 当前英雄          
    public int currentHero; 
    // 出师任务进度
    public int finish;   
    //对象类型，1：师父 2：徒弟 3：同门
    public int type; 
}

public class VIPRights
{
    /// <summary>
    /// Names of VIP rights as static strings.
    /// </summary>
    public static string team_free = "team_free";
    public static string daily_first = "daily_first";
    public static string no_ad = "no_ad";
    public static string glyphs_explore = "glyphs_explore";
    public static string equip_explore = "equip_explore";
    public static string charge_extra = "charge_extra";
    public static string chest_5 = "chest_5";
    public static string unlock_2 = "unlock_2";
    public static string glyphs_7 = "glyphs_7";
    public static string glyphs_8 = "glyphs_8";
}
