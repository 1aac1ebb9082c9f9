/*
 * Grid is a static, lazily filled cache of game configuration tables read from ConfigManager, plus
 * lookups over them. Each getter checks its field and, when it is null, calls OnConfigUpdated with
 * the table key; that method is the single dispatcher that parses the table into typed arrays or
 * dictionaries, and most lookups then scan those arrays in order. Loading the troop table also
 * rebuilds the id dictionary, the hero, troop and antiType id lists and the adjust expiry map, and
 * resets the cost sort cache. Loading gameconfig pushes derived values into cooldown, limit,
 * combat and network settings. A second cache keeps per-player entity copies for battles, keyed
 * "player_entity"; its entries are released when replaced or cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class Grid
{
    public const int TROOP_SOLDIER_START_ID = 0; //兵种start id
    
    /// <summary>
    /// OnConfigUpdated registers hero skills only for entity ids strictly greater than this value,
    /// so an entity with id 1000 itself gets no skill registration there.
    /// </summary>
    public const int TROOP_HERO_START_ID = 1000;   //英雄start id
    public const int TROOP_NPC_HERO_START_ID = 2000; //npc英雄start id
    public const int TROOP_HERO_END_ID = 10000;  //英雄end id
    
    /// <summary>
    /// Filled from troopconfig through EnetityInfo.Obtain and null until the first load; every
    /// reload releases the old entries before building a new array.
    /// </summary>
    public static EnetityInfo[] eneityInfos;

    /// <summary>
    /// Maps entity id to the same objects held in eneityInfos. It is rebuilt on each troopconfig
    /// load, and when two rows share an id the later row wins.
    /// </summary>
    public static Dictionary<int, EnetityInfo> enetityDic = null;

    /// <summary>
    /// Keyed by the numeric suffix of "chestbonusconfig_N" table keys; each index is loaded on its
    /// own the first time it is asked for.
    /// </summary>
    private static Dictionary<int, ChestBonusConfig[]> chestBonusDic = new Dictionary<int, ChestBonusConfig[]>();
    private static GuildLevelConfig[] guildLevelConfig;

    private static GameConf[] gameConfigs;
    /// <summary>
    /// Maps gameconfig ids to their raw values; every typed getter parses from here. When two rows
    /// share an id, the later one wins.
    /// </summary>
    private static Dictionary<string, ObscuredString> gameConfigDic;

    private static ChestConfig[] chestConfigs;

    /// <summary>
    /// Ids of non-hero entities, refilled on each troopconfig load in the enumeration order of
    /// enetityDic.
    /// </summary>
    public static List<ObscuredInt> troopAll = new List<ObscuredInt>();

    /// <summary>
    /// Ids of hero entities, refilled together with troopAll.
    /// </summary>
    public static List<ObscuredInt> heroAll = new List<ObscuredInt>();

    /// <summary>
    /// Non-hero ids grouped by antiType, stored at index antiType - 1, so only antiType values 1 to
    /// 6 have a slot.
    /// </summary>
    public static List<ObscuredInt>[] antiTypeAll = new List<ObscuredInt>[6];

    /// <summary>
    /// Troop id to the expiry time parsed from the adjust column; only rows with a non-empty adjust
    /// value get an entry, and the map is cleared on every troop reload.
    /// </summary>
    private static Dictionary<int, DateTime> troopAdjustExpires = new Dictionary<int, DateTime>();

    private static ActivityInfo[] activityInfos;
    private static GlyphsConfig[] glyphsConfigs;
    /// <summary>
    /// Each GlyphsConfig row repeated once per level index from 0 up to glyphs_level_limit - 1;
    /// lookups by glyph id or by troop and level search this list, not glyphsConfigs.
    /// </summary>
    private static List<GlyphsConfigExpand> glyphsConfigExpands;

    private static GlyphsSeatConfig[] glyphsSeatConfigs;

    private static GuildSkillConfig[] guildSkillConfigs;

    private static ArenaConfig[] arenaConfigs;

    private static AchievementConfig[] achievementConfig;
    private static DailyTaskConfig[] dailyTaskConfig;
    private static CheckInTaskConfig[] checkinTaskConfig;
    private static LevelTaskConfig[] levelTaskConfig;
    private static GlyphsPageConfig[] glyphsPageConfig;
    private static SeasonBonusConfig[] seasonBonusConfig;
    private static ChallengeConfig[] challengeConfig;
    private static HeroUpgradeCost[] heroUpgradeCosts;
    private static TitleConfig[] titleConfig;
    private static WheelConfig[] wheelConfig;

    private static EquipPosConfig[] equipPosConfig;

    private static EquipTypeConfig[] equipTypeConfig;

    private static BlackMarketConfig[] blackMarketConfig;

    private static HrPointConfig[] hrPointConfig;
    private static MentorLevelConfig[] mentorLevelConfig;

    private static ApprenticeTaskConfig[] apprenticeTaskConfig;

    private static GuildPermissionConfig[] guildPermissionConfig;

    private static GoodyBagConfig[] goodyBagConfig;

    private static ExploreConfig[] exploreConfig;

    private static ChargeConfig[] chargeConfiig;

    private static VIPConfig[] vipConfig;

    /// <summary>
    /// Table id to the list of floats parsed from that row's '|' separated value.
    /// </summary>
    private static Dictionary<int, ObscuredFloat[]> glyphsValueDic;

    /// <summary>
    /// Returns the shared array itself, loading troopconfig on first use, so callers see entries
    /// that a later reload releases.
    /// </summary>
    public static EnetityInfo[] GetEnetityInfos()
    {
        if (eneityInfos == null)
        {
            OnConfigUpdated("troopconfig");
        }

        return eneityInfos;
    }

    /// <summary>
    /// Picks one of two gameconfig factors: glyphs_decompose_adjust while the troop's adjust window
    /// is open, otherwise glyphs_decompose_factor. Either falls back to 0 when the key is missing
    /// or not numeric.
    /// </summary>
    public static float GetTroopAdjust(int troop)
    {
        if (InTroopAdjust(troop))
            return GetGameConfig("glyphs_decompose_adjust");
        else
            return GetGameConfig("glyphs_decompose_factor");
    }

    /// <summary>
    /// The expiry map is filled while the troop table loads, so that load has to happen first. The
    /// window counts as open only while server Now is strictly before the expiry; at the exact
    /// expiry time it is already closed.
    /// </summary>
    public static bool InTroopAdjust(int troop)
    {
        LoadEnetityInfo();
        
        return troopAdjustExpires.ContainsKey(troop) && Singleton<ServerData>.Instance.Now < troopAdjustExpires[troop];
    }

    /// <summary>
    /// Returns DateTime.MinValue both for troops with no adjust entry and for troops whose window
    /// has passed.
    /// </summary>
    public static DateTime GetAdjustExpire(int troop)
    {
        if (InTroopAdjust(troop))
            return troopAdjustExpires[troop];
        else
            return DateTime.MinValue;
    }

    #region VIP

    public static VIPConfig[] GetVIPConfigs()
    {
        if (vipConfig == null)
        {
            OnConfigUpdated("vipconfig");
        }

        return vipConfig;
    }

    /// <summary>
    /// Linear scan that returns the first row with the given id, or null when no row has it.
    /// </summary>
    public static VIPConfig GetVIPConfig(int id)
    {
        if (vipConfig == null)
        {
            OnConfigUpdated("vipconfig");
        }

        foreach (var vip in vipConfig)
            if (vip.id == id)
                return vip;

        return null;
    }

    /// <summary>
    /// Result is the highest id among rows whose charge threshold is met, whatever the row order.
    /// With rows (id 1, charge 10) and (id 2, charge 50), charge 30 gives 1, charge 50 gives 2 and
    /// charge 5 gives 0.
    /// </summary>
    public static int GetVIPLevel(int charge)
    {
        if (vipConfig == null)
        {
            OnConfigUpdated("vipconfig");
        }

        int level = 0;

        foreach (var vip in vipConfig)
            if (charge >= vip.charge)
                level = level > vip.id ? level : vip.id;

        return level;
    }

    /// <summary>
    /// True when any row of the given type has a charge threshold at or below the given charge.
    /// </summary>
    public static bool HasVIPRights(int charge, string type)
    {
        if (vipConfig == null)
        {
            OnConfigUpdated("vipconfig");
        }

        foreach (var vip in vipConfig)
            if (vip.type == type && charge >= vip.charge)
                return true;

        return false;
    }

    /// <summary>
    /// Returns the value of the first qualifying row of that type in table order, not the row with
    /// the highest threshold; null when no row qualifies.
    /// </summary>
    public static string GetVIPRightsValue(int charge, string type)
    {
        if (vipConfig == null)
        {
            OnConfigUpdated("vipconfig");
        }

        foreach (var vip in vipConfig)
            if (vip.type == type && charge >= vip.charge)
                return vip.value;

        return null;
    }

    public static bool hasResultPageForceAds
    {
        // False only when player data exists and its charge is above 60; when no player data is
        // present the getter returns true.
        get
        {
            var playerdata = Singleton<PlayerData>.Instance;
            if (playerdata != null && playerdata.charge > 60)
                return false;
            return true;
        }
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  charge CSV   ///////////////////
    //////////////////////////////////////////////////
    #region charge CSV
    public static ChargeConfig[] GetChargeConfig()
    {
        // Loads chargeconfig on first use and returns the cached array itself.
        if (chargeConfiig == null)
        {
            OnConfigUpdated("chargeconfig");
        }

        return chargeConfiig;
    }
    #endregion

    //////////////////////////////////////////////////
    /////////////////  探索章节 CSV   ///////////////////
    //////////////////////////////////////////////////
    #region 探索章节 CSV
    public static ExploreConfig[] GetExploreConfig()
    {
        if (exploreConfig == null)
        {
            OnConfigUpdated("exploreconfig");
        }

        return exploreConfig;
    }

    /// <summary>
    /// Returns the first explore row with a matching id, or null.
    /// </summary>
    public static ExploreConfig GetExploreConfig(int id)
    {
        if (exploreConfig == null)
        {
            OnConfigUpdated("exploreconfig");
        }

        foreach (var v in exploreConfig)
        {
            if (id == v.id)
                return v;
        }

        return null;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  锦囊CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 锦囊CSV

    public static GoodyBagConfig[] GetGoodyBagConfig()
    {
        if (goodyBagConfig == null)
        {
            OnConfigUpdated("goodybagconfig");
        }

        return goodyBagConfig;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  军团权限CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 军团权限CSV

    public static bool CheckGuildPermission(GuildMember.Permission permission, string operation)
    {
        // Matches the row whose id equals the permission enum's integer value, then reads the
        // column named by operation. An operation string not in the switch leaves op at 0, so it
        // is denied, and a permission with no row is denied as well.
        if (guildPermissionConfig == null)
        {
            OnConfigUpdated("guildpermissionconfig");
        }

        for (int i = 0; i < guildPermissionConfig.Length; ++i)
        {
            if ((int) guildPermissionConfig[i].id == (int) permission)
            {
                int op = 0;
                switch (operation)
                {
                    case "rename":
                        op = guildPermissionConfig[i].rename;
                        break;
                    case "notice":
                        op = guildPermissionConfig[i].notice;
                        break;
                    case "upgrade":
                        op = guildPermissionConfig[i].upgrade;
                        break;
                    case "joinlimit":
                        op = guildPermissionConfig[i].joinlimit;
                        break;
                    case "allow":
                        op = guildPermissionConfig[i].allow;
                        break;
                    case "kick":
                        op = guildPermissionConfig[i].kick;
                        break;
                    case "skill":
                        op = guildPermissionConfig[i].skill;
                        break;
                }

                // Only a column value of exactly 1 grants the operation; 0, 2 or any other value
                // denies it.
                return op == 1;
            }
        }

        return false;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  传承任务CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 传承任务CSV

    public static ApprenticeTaskConfig GetApprenticeTaskConfig(int id)
    {
        if (apprenticeTaskConfig == null)
        {
            OnConfigUpdated("apprenticetaskconfig");
        }

        // Returns the first row with the given id, or null.
        for (int i = 0; i < apprenticeTaskConfig.Length; ++i)
        {
            if (apprenticeTaskConfig[i].id == (int) id)
            {
                return apprenticeTaskConfig[i];
            }
        }

        return null;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  师徒称号CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 师徒称号CSV

    public static MentorLevelConfig GetMentorConfig(int point)
    {
        // Returns the last row in table order whose point threshold is reached. With rows at 0,
        // 100 and 300 points, 150 points gives the 100 row, and a point value below the first row
        // gives null.
        if (mentorLevelConfig == null)
        {
            OnConfigUpdated("mentorlevelconfig");
        }

        // The scan runs backwards so the first match is the furthest qualifying row; the result is
        // the highest tier only while the rows are listed in ascending point order.
        for (int i = mentorLevelConfig.Length - 1; i >= 0; --i)
        {
            if (point >= mentorLevelConfig[i].point)
            {
                return mentorLevelConfig[i];
            }
        }

        return null;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  功勋CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 功勋CSV

    public static int GetHrLevel(int point)
    {
        if (hrPointConfig == null)
        {
            OnConfigUpdated("hrpointconfig");
        }

        // Keeps the largest hr among rows whose point threshold is met, so row order does not
        // matter. With (hr 1, 0 points) and (hr 2, 500 points), 499 points gives 1; a point value
        // below every threshold gives 0.
        int hrlv = 0;
        for (int i = 0; i < hrPointConfig.Length; ++i)
        {
            if (point >= hrPointConfig[i].point && hrPointConfig[i].hr > hrlv)
            {
                hrlv = hrPointConfig[i].hr;
            }
        }

        return hrlv;
    }

    /// <summary>
    /// Returns the point threshold of the first row with this hr. An hr with no row gives 0, which
    /// cannot be told apart from a row whose threshold is 0.
    /// </summary>
    public static int GetHrPoint(int hr)
    {
        if (hrPointConfig == null)
        {
            OnConfigUpdated("hrpointconfig");
        }

        for (int i = 0; i < hrPointConfig.Length; ++i)
        {
            if (hr == hrPointConfig[i].hr)
            {
                return hrPointConfig[i].point;
            }
        }

        return 0;
    }

    /// <summary>
    /// Largest hr in the table, or 0 for an empty table.
    /// </summary>
    public static int GetHrMaxLevel()
    {
        if (hrPointConfig == null)
        {
            OnConfigUpdated("hrpointconfig");
        }

        int hrlv = 0;
        for (int i = 0; i < hrPointConfig.Length; ++i)
        {
            if (hrlv < hrPointConfig[i].hr)
            {
                hrlv = hrPointConfig[i].hr;
            }
        }

        return hrlv;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  黑市CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 黑市CSV

    public static BlackMarketConfig GetBlackMarketByID(int id)
    {
        // Returns the first black market row with this id, or null.
        if (blackMarketConfig == null)
        {
            OnConfigUpdated("blackmarketconfig");
        }

        for (int i = 0; i < blackMarketConfig.Length; ++i)
        {
            if (blackMarketConfig[i].id == id)
            {
                return blackMarketConfig[i];
            }
        }

        return null;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  装甲栏位CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 装甲栏位CSV

    public static EquipPosConfig GetEquipPosConfig(string pos)
    {
        // Ids here are strings and are compared with ordinary string equality, so case and spaces
        // must match exactly.
        if (equipPosConfig == null)
        {
            OnConfigUpdated("equipposconfig");
        }

        for (int i = 0; i < equipPosConfig.Length; ++i)
        {
            if (equipPosConfig[i].id == pos)
            {
                return equipPosConfig[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the limit of the first row with this id, and 4 when no row matches.
    /// </summary>
    public static int GetEquipTypeLimit(int id)
    {
        if (equipTypeConfig == null)
        {
            OnConfigUpdated("equiptypeconfig");
        }

        foreach (var v in equipTypeConfig)
        {
            if (v.id == id)
                return v.limit;
        }

        return 4;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  转盘CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 转盘CSV

    public static WheelConfig[] GetWheelConfig()
    {
        if (wheelConfig == null)
        {
            OnConfigUpdated("wheelconfig");
        }

        return wheelConfig;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  称号CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 称号CSV

    public static TitleConfig[] GetTitleConfig()
    {
        if (titleConfig == null)
        {
            OnConfigUpdated("titleconfig");
        }

        return titleConfig;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  挑战任务CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 挑战任务CSV

    public static ChallengeConfig[] GetChallengeConfigs()
    {
        if (challengeConfig == null)
        {
            OnConfigUpdated("challengeconfig");
        }

        return challengeConfig;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  赛季奖励CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 赛季奖励CSV

    public static SeasonBonusConfig[] GetSeasonBonus()
    {
        if (seasonBonusConfig == null)
        {
            OnConfigUpdated("seasonbonusconfig");
        }

        return seasonBonusConfig;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  宝石价格表CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 宝石价格表CSV

    public static ObscuredFloat[] GetGlyphsValueByAntiType(int antiType)
    {
        // antiType 5 and above reads table id 2; everything else, including 0 and negative values,
        // reads table id 1. The dictionary indexer throws KeyNotFoundException when the loaded
        // table lacks that id.
        if (glyphsValueDic == null)
        {
            OnConfigUpdated("glyphsvalueconfig");
        }

        //反追兵和追兵
        if (antiType >= 5)
        {
            return glyphsValueDic[2];
        }

        return glyphsValueDic[1];
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  装备页CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 装备页CSV

    public static GlyphsPageConfig[] GetGlyphsPage()
    {
        if (glyphsPageConfig == null)
        {
            OnConfigUpdated("glyphspageconfig");
        }

        return glyphsPageConfig;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  日常任务CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 日常任务CSV

    public static DailyTaskConfig[] GetAllDailyTask()
    {
        if (dailyTaskConfig == null)
        {
            OnConfigUpdated("dailytaskconfig");
        }

        return dailyTaskConfig;
    }

    /// <summary>
    /// Returns the first task whose id equals the given string, or null.
    /// </summary>
    public static DailyTaskConfig GetDailyTask(string id)
    {
        if (dailyTaskConfig == null)
        {
            OnConfigUpdated("dailytaskconfig");
        }

        foreach (DailyTaskConfig task in dailyTaskConfig)
        {
            if (task.id.Equals(id))
            {
                return task;
            }
        }

        return null;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  签到任务CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 签到任务CSV

    public static CheckInTaskConfig[] GetAllCheckInTask()
    {
        if (checkinTaskConfig == null)
        {
            OnConfigUpdated("signintaskconfig");
        }

        return checkinTaskConfig;
    }

    /// <summary>
    /// Finds the first check-in row whose bonus contains "troop". Its bonus is split on '#', and
    /// the part after '|' in the first fragment containing "troop" is taken as the troop id. For a
    /// bonus of "gold|100#troop|15", the result is 15, and days is set to that row's value.
    /// </summary>
    public static int GetCheckInRewardTroop(out int days)
    {
        // Stays -1 when no row mentions a troop. When a row is found but the number fails to
        // parse, TryParse sets the result to 0 instead.
        int troopId = -1;
        days = 0;
        var GetAllCheckInTask = Grid.GetAllCheckInTask();
        foreach (var item in GetAllCheckInTask)
        {
            if (item.bonus.Contains("troop"))
            {
                string[] bonusList = item.bonus.Split('#');
                foreach (string bonus in bonusList)
                {
                    if (bonus.Contains("troop"))
                    {
                        int.TryParse(bonus.Split('|')[1], out troopId);
                        break;
                    }
                }

                // days is taken from the first matching row even when its troop number did not
                // parse; when no row matches it stays 0.
                days = item.value;
                break;
            }
        }

        return troopId;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  等级任务CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 等级任务 CSV

    public static LevelTaskConfig[] GetAllLevelTaskConfig()
    {
        if (levelTaskConfig == null)
        {
            OnConfigUpdated("leveltaskconfig");
        }

        return levelTaskConfig;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  成就任务CSV   ///////////////////
    //////////////////////////////////////////////////

    #region 成就任务 CSV

    public static AchievementConfig[] GetAllAchievement()
    {
        if (achievementConfig == null)
        {
            OnConfigUpdated("achievementconfig");
        }

        return achievementConfig;
    }

    #endregion

    //////////////////////////////////////////////////
    /////////////////  arena CSV   ///////////////////
    //////////////////////////////////////////////////

    #region arena CSV

    public static ArenaConfig[] GetArenaConfigs()
    {
        if (arenaConfigs == null)
        {
            OnConfigUpdated("arenaconfig");
        }

        return arenaConfigs;
    }

    /// <summary>
    /// Returns the first arena with this id, or null.
    /// </summary>
    public static ArenaConfig GetArenaConfig(int id)
    {
        if (arenaConfigs == null)
        {
            OnConfigUpdated("arenaconfig");
        }

        ArenaConfig arena = null;
        for (int i = 0; i < arenaConfigs.Length; ++i)
        {
            if (id == arenaConfigs[i].id)
            {
                arena = arenaConfigs[i];
                break;
            }
        }

        return arena;
    }

    /// <summary>
    /// Chooses the row with the highest score threshold at or below score, whatever the row order;
    /// on equal thresholds the earlier row is kept. With thresholds 0, 1000 and 2000, a score of
    /// 1500 gives the 1000 row, and a score below every threshold gives null.
    /// </summary>
    public static ArenaConfig GetArenaByScore(int score)
    {
        if (arenaConfigs == null)
        {
            OnConfigUpdated("arenaconfig");
        }

        ArenaConfig arena = null;
        for (int i = 0; i < arenaConfigs.Length; ++i)
        {
            if (score >= arenaConfigs[i].score)
            {
                if (arena == null)
                    arena = arenaConfigs[i];
                else if (arenaConfigs[i].score > arena.score)
                    arena = arenaConfigs[i];
            }
        }

        return arena;
    }

    #endregion

    #region hero upgrade cost

    /// <summary>
    /// Gold cost of the first row for this level; 0 when the level has no row.
    /// </summary>
    public static int GetHeroUpgradeGold(int lv)
    {
        if (heroUpgradeCosts == null)
        {
            OnConfigUpdated("hero_upgrade_cost");
        }

        for (int i = 0; i < heroUpgradeCosts.Length; ++i)
        {
            if (heroUpgradeCosts[i].lv == lv)
            {
                return heroUpgradeCosts[i].gold;
            }
        }

        return 0;
    }

    /// <summary>
    /// Crystal cost of the first row for this level; 0 when the level has no row.
    /// </summary>
    public static int GetHeroUpgradeCrystal(int lv)
    {
        if (heroUpgradeCosts == null)
        {
            OnConfigUpdated("hero_upgrade_cost");
        }

        for (int i = 0; i < heroUpgradeCosts.Length; ++i)
        {
            if (heroUpgradeCosts[i].lv == lv)
            {
                return heroUpgradeCosts[i].crystal;
            }
        }

        return 0;
    }

    #endregion

    #region guild skill

    public static GuildSkillConfig[] GetAllGuildSkill()
    {
        if (guildSkillConfigs == null)
        {
            OnConfigUpdated("guildskillconfig");
        }

        return guildSkillConfigs;
    }

    /// <summary>
    /// Returns the first guild skill with this id, or null.
    /// </summary>
    public static GuildSkillConfig GetGuildSkillConfig(int id)
    {
        if (guildSkillConfigs == null)
        {
            OnConfigUpdated("guildskillconfig");
        }

        for (int i = 0; i < guildSkillConfigs.Length; i++)
        {
            if (guildSkillConfigs[i].id == id)
            {
                return guildSkillConfigs[i];
            }
        }

        return null;
    }

    #endregion

    #region glyphs

    /// <summary>
    /// The first step can rebuild the expanded list by itself, because the glyphsconfig branch of
    /// OnConfigUpdated nulls the list and calls back into this method; the null check then skips
    /// the second build.
    /// </summary>
    private static void LoadGlyphsConfig()
    {
        if (glyphsConfigs == null)
        {
            OnConfigUpdated("glyphsconfig");
        }

        if (glyphsConfigExpands == null)
        {
            glyphsConfigExpands = new List<GlyphsConfigExpand>();
            for (int i = 0; i < glyphsConfigs.Length; i++)
            {
                // The limit is read again, and truncated to int, for every glyph row. With 3 rows
                // and a limit of 5 the list gets 15 entries; a missing limit key reads as 0 and
                // leaves the list empty.
                for (int j = (int) GetGameConfig("glyphs_level_limit"), k = 0; k < j; k++)
                {
                    GlyphsConfigExpand glyphtExpand = new GlyphsConfigExpand(glyphsConfigs[i], k);
                    glyphsConfigExpands.Add(glyphtExpand);
                }
            }
        }
    }

    /// <summary>
    /// Searches the expanded list, so the id compared is the one each GlyphsConfigExpand carries,
    /// and it returns null when nothing matches.
    /// </summary>
    public static GlyphsConfigExpand GetGlyphsConfig(int id)
    {
        LoadGlyphsConfig();
        for (int i = 0; i < glyphsConfigExpands.Count; i++)
        {
            if (glyphsConfigExpands[i].id == id)
            {
                return glyphsConfigExpands[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Needs both the troop and the level index to match an expanded entry; null otherwise.
    /// </summary>
    public static GlyphsConfigExpand GetGlyphsConfigByTroopID(int troopID, int level)
    {
        LoadGlyphsConfig();
        for (int i = 0; i < glyphsConfigExpands.Count; i++)
        {
            if (glyphsConfigExpands[i].troop == troopID && glyphsConfigExpands[i].lv == level)
            {
                return glyphsConfigExpands[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the cached list itself, so changes a caller makes are seen by every later lookup.
    /// </summary>
    public static List<GlyphsConfigExpand> GetAllGlyphs()
    {
        LoadGlyphsConfig();
        return glyphsConfigExpands;
    }

    /// <summary>
    /// Callers pass a zero-based index while the table ids start at 1: index 0 looks up id 1.
    /// Returns null when no row matches.
    /// </summary>
    public static GlyphsSeatConfig GetGlyphsSeat(int index)
    {
        if (glyphsSeatConfigs == null)
        {
            OnConfigUpdated("glyphsseatconfig");
        }

        for (int i = 0; i < glyphsSeatConfigs.Length; i++)
        {
            if (glyphsSeatConfigs[i].id == index + 1)
            {
                return glyphsSeatConfigs[i];
            }
        }

        return null;
    }

    #endregion

    #region guild

    /// <summary>
    /// Rows are indexed by level - 1, so level 1 reads the first row; this holds only while rows
    /// are in level order with no gaps. Level 0 or a level beyond the row count throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static int GetGuildDonateCD(int level)
    {
        if (guildLevelConfig == null)
        {
            OnConfigUpdated("guildlevelconfig");
        }

        return guildLevelConfig[level - 1].donatecd;
    }

    /// <summary>
    /// Same level - 1 indexing as GetGuildDonateCD, reading the signet column.
    /// </summary>
    public static int GetGuildUpgradeSignet(int level)
    {
        if (guildLevelConfig == null)
        {
            OnConfigUpdated("guildlevelconfig");
        }

        return guildLevelConfig[level - 1].signet;
    }

    /// <summary>
    /// Same level - 1 indexing, reading the member limit column.
    /// </summary>
    public static int GetGuildMemberLimit(int level)
    {
        if (guildLevelConfig == null)
        {
            OnConfigUpdated("guildlevelconfig");
        }

        return guildLevelConfig[level - 1].memberlimit;
    }

    public static int GuildLevelMax
    {
        get
        {
            if (guildLevelConfig == null)
            {
                OnConfigUpdated("guildlevelconfig");
            }

            // Takes the level of the last row, so it is the maximum only while rows are in
            // ascending level order; an empty table throws.
            return guildLevelConfig[guildLevelConfig.Length - 1].level;
        }
    }

    #endregion

    #region chest

    /// <summary>
    /// The level argument is compared with the row id, and the first match is returned, or null.
    /// </summary>
    public static ChestConfig GetChestConfig(int level)
    {
        if (chestConfigs == null)
        {
            OnConfigUpdated("chestconfig");
        }

        for (int i = 0; i < chestConfigs.Length; i++)
        {
            if (chestConfigs[i].id == level)
            {
                return chestConfigs[i];
            }
        }

        return null;
    }

    public static ChestBonusConfig[] GetChestBonusConfig(int configIndex)
    {
        // Loads again when the index is absent or was stored as null; the key formatted here is
        // turned back into the index by the chestbonusconfig_ branch of OnConfigUpdated.
        if (!chestBonusDic.ContainsKey(configIndex) || chestBonusDic[configIndex] == null)
        {
            OnConfigUpdated(String.Format("chestbonusconfig_{0}", configIndex));
        }

        return chestBonusDic[configIndex];
    }

    /// <summary>
    /// Returns the first entry of that bonus table whose name matches exactly, or null.
    /// </summary>
    public static ChestBonusConfig GetChestBonusConfigByName(int configIndex, string name)
    {
        ChestBonusConfig[] chestBonusConfigs = GetChestBonusConfig(configIndex);
        for (int i = 0; i < chestBonusConfigs.Length; ++i)
        {
            if (chestBonusConfigs[i].name.Equals(name))
            {
                return chestBonusConfigs[i];
            }
        }

        return null;
    }

    #endregion

    #region activity

    /// <summary>
    /// Returns the first activity of the type whose window contains server Now, both ends included;
    /// null when none is running.
    /// </summary>
    public static ActivityInfo GetActivityByType(int type)
    {
        if (activityInfos == null)
        {
            OnConfigUpdated("activityconfig");
        }

        for (int i = 0; i < activityInfos.Length; i++)
        {
            if (activityInfos[i].type == type &&
                activityInfos[i].getBegin() <= Singleton<ServerData>.Instance.Now &&
                activityInfos[i].getEnd() >= Singleton<ServerData>.Instance.Now)
            {
                return activityInfos[i];
            }
        }

        return null;
    }

    public static ActivityInfo[] GetActivity()
    {
        if (activityInfos == null)
        {
            OnConfigUpdated("activityconfig");
        }

        return activityInfos;
    }
    #endregion
    /// <summary>
    /// Normally the dictionary is already built by the troop load; the null branch covers a
    /// dictionary that is still null after loading. Returns null for an unknown id.
    /// </summary>
    public static EnetityInfo GetEnetityInfoByID(int id)
    {
        LoadEnetityInfo();
        if (enetityDic == null)
        {
            enetityDic = new Dictionary<int, EnetityInfo>();
            for (int i = 0; i < eneityInfos.Length; i++)
            {
                EnetityInfo o = eneityInfos[i];
                enetityDic[o.id] = o;
            }
        }

        if (enetityDic.ContainsKey(id))
        {
            return enetityDic[id];
        }

        return null;
    }

    /// <summary>
    /// This wrapper and the similar ones below truncate the float setting toward zero and give 0
    /// when the key is missing.
    /// </summary>
    public static int glorysignet_silver()
    {
        int glorysignet_silver = (int) GetGameConfig("glorysignet_silver");
        return glorysignet_silver;
    }

    public static int glorysignet_speedup()
    {
        int glorySignSpeedup = (int) GetGameConfig("embattle_glorysignet_speedup");
        return glorySignSpeedup;
    }

    public static int embatlle_search_silver()
    {
        int embatlle_search_silver = (int) GetGameConfig("embatlle_search_silver");
        return embatlle_search_silver;
    }


    public static int embattle_glorysignet_morale()
    {
        int embattle_glorysignet_morale = (int) GetGameConfig("embattle_glorysignet_morale");
        return embattle_glorysignet_morale;
    }

    public static int embatlle_search_wait()
    {
        int embatlle_search_wait = (int) GetGameConfig("embatlle_search_wait");
        return embatlle_search_wait;
    }

    public static int embatlle_no_embattle_max_level()
    {
        // Uses the generic getter, so a missing or non-integer value gives 3 instead of 0.
        int embatlle_no_embattle_max_level = GetGameConfig<int>("embatlle_no_embattle_max_level", 3);
        return embatlle_no_embattle_max_level;
    }

    /// <summary>
    /// Truncates the setting to int before dividing by 60, so a value of 30 gives 0.5 and a value
    /// of 30.9 also gives 0.5.
    /// </summary>
    public static float morale_restore()
    {
        int morale_restore = (int) GetGameConfig("embattle_morale_restore");
        float morale_restore_second = morale_restore / 60.0f;
        return morale_restore_second;
    }

    /// <summary>
    /// Parses with the invariant culture, so "1.5" reads the same on any device locale. A missing
    /// key and an unparsable value both give 0, the same as a configured 0.
    /// </summary>
    public static float GetGameConfig(string key)
    {
        LoadGameConfig();
        if (gameConfigDic.ContainsKey(key))
        {
            float value = 0;
            if (float.TryParse(gameConfigDic[key], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
        }

        return 0;
    }

    /// <summary>
    /// Supports string, int, float and RangeInt; any other T, a missing key or a failed parse gives
    /// defaultValue. A string value is returned as is, even when empty.
    /// </summary>
    public static T GetGameConfig<T>(string key, T defaultValue = default(T))
    {
        LoadGameConfig();
        if (gameConfigDic.ContainsKey(key))
        {
            // ToString turns the stored ObscuredString into a plain string before parsing.
            var str = gameConfigDic[key].ToString();
            var T0 = typeof(T);
            if (T0 == typeof(string))
            {
                return (T) (object) str;
            }
            else if (T0 == typeof(int))
            {
                int value;
                if (int.TryParse(str, out value))
                {
                    return (T) (object) value;
                }
            }
            else if (T0 == typeof(float))
            {
                float value;
                if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    return (T) (object) value;
                }
            }
            else if (typeof(T) == typeof(UnityEngine.RangeInt))
            {
                // The value "lhs|rhs" becomes a RangeInt with start lhs and length rhs - lhs:
                // "5|12" gives start 5, length 7. Anything that is not two integers falls through
                // to defaultValue.
                string[] ts = str.Split('|');
                int lhs;
                int rhs;
                if (ts.Length == 2
                    && int.TryParse(ts[0], out lhs)
                    && int.TryParse(ts[1], out rhs))
                {
                    return (T) (object) new UnityEngine.RangeInt(lhs, rhs - lhs);
                }
            }
        }

        return defaultValue;
    }

    private static void LoadGameConfig()
    {
        // Only the null check guards here; the gameconfig branch sets gameConfigs before it reads
        // any setting, so these getters do not load the table again while it is being built.
        if (gameConfigs == null)
        {
            OnConfigUpdated("gameconfig");
        }
    }

    private static void LoadEnetityInfo()
    {
        // Loads the troop table when it is still null; callers that read eneityInfos, the expiry
        // map or the id lists go through this first.
        if (eneityInfos == null)
        {
            OnConfigUpdated("troopconfig");
        }
    }

    /// <summary>
    /// This method and the three below pass straight through to ShopProductConfig.
    /// </summary>
    public static ShopProductInfo GetProduct(int id)
    {
        return ShopProductConfig.GetProduct(id);
    }

    public static ShopProductInfo GetProductWithValueID(string type, int id)
    {
        return ShopProductConfig.GetProductWithValueID(type, id);
    }

    public static List<ShopProductInfo> ShopExchangeInfo()
    {
        return ShopProductConfig.ShopExchangeInfo();
    }

    public static List<ShopProductInfo> GetShopProduct(int display)
    {
        return ShopProductConfig.GetShopProduct(display);
    }

    /// <summary>
    /// Price comes from shop product 2; 0 when that product is not found.
    /// </summary>
    public static int GetAFriendPrice()
    {
        int price = 0;
        var property = Grid.GetProduct(2);
        if (property != null)
        {
            price = property.GetAFriendPrice();
        }

        return price;
    }

    /// <summary>
    /// Entity id to cost, built on the first sort and set back to null by every troop reload so
    /// that it is rebuilt from new data.
    /// </summary>
    private static Dictionary<int, int> costDic;

    /// <summary>
    /// Sorts the caller's list in place by ascending cost. List.Sort is not stable, so ids with
    /// equal cost may change order, and an id missing from the troop table makes the sort throw.
    /// </summary>
    public static void SortTroopList(List<int> troopList)
    {
        if (costDic == null)
        {
            costDic = new Dictionary<int, int>();
            LoadEnetityInfo();
            for (int i = 0; i < eneityInfos.Length; i++)
            {
                EnetityInfo o = eneityInfos[i];
                costDic[o.id] = o.cost;
            }
        }

        troopList.Sort(CompareCost);
    }

    /// <summary>
    /// Three-way comparison of the cached costs. It does not return l - r, so the result cannot
    /// overflow.
    /// </summary>
    private static int CompareCost(int left, int right)
    {
        int l = costDic[left];
        int r = costDic[right];
        if (l < r)
        {
            return -1;
        }
        else if (l > r)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Single dispatcher: each branch parses one table from ConfigManager and replaces its cached
    /// field, and a key with no branch does nothing. The lazy getters call it, and since it is
    /// public it can also be called to reload a table.
    /// </summary>
    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("troopconfig"))
        {
            // The new rows are parsed before the old entries are released, so a parse failure
            // leaves the old array in place.
            EnetityRawInfo[] raws = Singleton<ConfigManager>.Instance.GetConfig("troopconfig").ToClassArray<EnetityRawInfo>();
            if (eneityInfos != null)
            {
                for (var i = 0; i < eneityInfos.Length; i++)
                {
                    // Old entries are handed back through Release and their slots are nulled, so
                    // any reference a caller kept from the old array should not be used
                    // afterwards.
                    eneityInfos[i].Release();
                    eneityInfos[i] = null;
                }
                eneityInfos = null;
            }
            
            // Both caches depend on troop rows, so they are reset here; costDic is rebuilt on the
            // next sort.
            troopAdjustExpires.Clear();
            costDic = null;
            eneityInfos = new EnetityInfo[raws.Length];
            for (int i = 0; i < raws.Length; i++)
            {
                eneityInfos[i] = EnetityInfo.Obtain(raws[i]);
                if (!String.IsNullOrEmpty(raws[i].adjust))
                {
                    // Only rows with a non-empty adjust string get an expiry; any other troop
                    // counts as never in adjust.
                    DateTime t = DataParser.ParseDateTime(raws[i].adjust);
                    troopAdjustExpires[raws[i].id] = t;
                }
            }

            if (enetityDic == null)
            {
                enetityDic = new Dictionary<int, EnetityInfo>();
            }

            // The dictionary object is reused, so callers that hold a reference to it see the new
            // contents.
            enetityDic.Clear();
            for (int i = 0; i < eneityInfos.Length; i++)
            {
                EnetityInfo o = eneityInfos[i];
                // Hero skills are registered for every id above the hero start id, using the first
                // skill column.
                if (o.id > TROOP_HERO_START_ID)
                {
                    Singleton<HeroSkillProperty>.Instance.SetHeroSkills(o.id, o.skill1);
                }

                enetityDic[o.id] = o;
            }

            // The lists are cleared instead of replaced, so references held elsewhere stay valid;
            // missing antiType slots are allocated on the way.
            heroAll.Clear();
            troopAll.Clear();
            for (int i = 0; i < antiTypeAll.Length; ++i)
            {
                if (antiTypeAll[i] == null)
                    antiTypeAll[i] = new List<ObscuredInt>();
                else
                    antiTypeAll[i].Clear();
            }

            foreach (var item in antiTypeAll)
            {
                item.Clear();
            }

            foreach (EnetityInfo e in enetityDic.Values)
            {
                if (e.IsHero())
                {
                    heroAll.Add(e.id);
                }
                else
                {
                    troopAll.Add(e.id);
                    // antiType is used as a one-based index, so a non-hero row with antiType 0 or
                    // above 6 throws IndexOutOfRangeException.
                    if (antiTypeAll[(int) e.antiType - 1] == null)
                        antiTypeAll[(int) e.antiType - 1] = new List<ObscuredInt>();

                    antiTypeAll[(int) e.antiType - 1].Add(e.id);
                }
            }
        }
        else if (key.Equals("gameconfig"))
        {
            // gameConfigs is assigned before any GetGameConfig call below, so LoadGameConfig sees
            // it as loaded and does not call back into this branch.
            gameConfigs = Singleton<ConfigManager>.Instance.GetConfig("gameconfig").ToClassArray<GameConf>();
            if (gameConfigDic == null)
            {
                gameConfigDic = new Dictionary<string, ObscuredString>();
            }

            gameConfigDic.Clear();
            for (int i = 0; i < gameConfigs.Length; i++)
            {
                GameConf o = gameConfigs[i];
                gameConfigDic[o.id] = o.value;
            }
            
            // Ad cooldowns are configured in seconds, default to 300 when missing, and are
            // converted to ticks for CooldownHelper.
            var adCooldownSecond = GetGameConfig<float>("ads_cooldown", 300);
            Singleton<CooldownHelper>.Instance.SetCooldown("Ads", MyUtils.Sec2Tick(adCooldownSecond));
            var adContinueCdSecond = GetGameConfig<float>("ads_continue_cooldown", 300);
            Singleton<CooldownHelper>.Instance.SetCooldown("AdsForce", MyUtils.Sec2Tick(adContinueCdSecond));
            
            // The float getter is used here, so a missing key gives a maximum of 0; the value is
            // rounded to the nearest int.
            var adsMax = Mathf.RoundToInt(GetGameConfig("ads_bonus_time_max"));
            Singleton<TimesLimitHelper>.Instance.SetMax("Ads", adsMax);
            // A missing or non-integer value gives a maximum of 3.
            var adsForceMax = Mathf.RoundToInt(GetGameConfig<int>("ads_result_page_max", 3));
            Singleton<TimesLimitHelper>.Instance.SetMax("AdsForce", adsForceMax);
            
            // These settings are pushed into static fields once per load; changing them elsewhere
            // lasts only until the next gameconfig load.
            Troop.criticalFactor = GetGameConfig<float>("entity_critical_factor", 1.75f);
            FreeFallCom.globalG = GetGameConfig<float>("global_gravity", -9.8f);
            MyWebSocket.PING_SLOW_MS = GetGameConfig<int>("ping_slow_ms", 500);
            Troop.splashRange = GetGameConfig<float>("splash_range", 0.5f);

            // Each '|' separated part must be an integer: "3|5" puts tags 3 and 5 into the cleared
            // live tag list, and any other part makes int.Parse throw.
            string live_tags = GetGameConfig<string>("live_arena_limit");
            string[] parts = live_tags.Split('|');
            LiveTabPage.s_liveTags.Clear();
            foreach (string i in parts)
            {
                LiveTabPage.s_liveTags.Add(int.Parse(i));
            }
        }
        else if (key.Equals("guildlevelconfig"))
        {
            guildLevelConfig = Singleton<ConfigManager>.Instance.GetConfig("guildlevelconfig").ToClassArray<GuildLevelConfig>();
        }
        else if (key.Equals("glyphsvalueconfig"))
        {
            // The dictionary is kept across reloads: ids in the new table overwrite their entries,
            // and ids no longer present keep their old arrays.
            if (glyphsValueDic == null)
                glyphsValueDic = new Dictionary<int, ObscuredFloat[]>();

            PairRaw[] raw = Singleton<ConfigManager>.Instance.GetConfig("glyphsvalueconfig").ToClassArray<PairRaw>();
            foreach (var item in raw)
            {
                string[] values = item.value.Split('|');
                ObscuredFloat[] v = new ObscuredFloat[values.Length];
                int id = int.Parse(item.id);
                for (int i = 0; i < values.Length; i++)
                {
                    // Invariant parsing of a row such as "1.5|2|3" gives the array 1.5, 2, 3.
                    v[i] = float.Parse(values[i], CultureInfo.InvariantCulture);
                }

                glyphsValueDic[id] = v;
            }
        }
        else if (key.Equals("glyphsconfig"))
        {
            // Raw rows are wrapped one by one; the expanded list is then nulled and rebuilt at
            // once, so lookups never see old expansions.
            GlyphsRawConfig[] raw = Singleton<ConfigManager>.Instance.GetConfig("glyphsconfig").ToClassArray<GlyphsRawConfig>();
            glyphsConfigs = new GlyphsConfig[raw.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                glyphsConfigs[i] = new GlyphsConfig(raw[i]);
            }

            glyphsConfigExpands = null;
            LoadGlyphsConfig();
        }
        else if (key.Equals("glyphsseatconfig"))
        {
            glyphsSeatConfigs = Singleton<ConfigManager>.Instance.GetConfig("glyphsseatconfig").ToClassArray<GlyphsSeatConfig>();
        }
        else if (key.Equals("guildskillconfig"))
        {
            guildSkillConfigs = Singleton<ConfigManager>.Instance.GetConfig("guildskillconfig").ToClassArray<GuildSkillConfig>();
        }
        else if (key.Equals("activeskillconfig"))
        {
            // This branch and the next delegate parsing to HeroSkillProperty and cache nothing
            // here.
            HeroSkillProperty.ParseActiveSkillProperty();
        }
        else if (key.Equals("activeskilllevelconfig"))
        {
            HeroSkillProperty.ParseActiveSkillLevelProperty();
        }
        else if (key.Equals("arenaconfig"))
        {
            arenaConfigs = Singleton<ConfigManager>.Instance.GetConfig("arenaconfig").ToClassArray<ArenaConfig>();
        }
        else if (key.Equals("activityconfig"))
        {
            activityInfos = Singleton<ConfigManager>.Instance.GetConfig("activityconfig").ToClassArray<ActivityInfo>();
        }
        else if (key.Equals("chestconfig"))
        {
            chestConfigs = Singleton<ConfigManager>.Instance.GetConfig("chestconfig").ToClassArray<ChestConfig>();
        }
        else if (key.Equals("achievementconfig"))
        {
            achievementConfig = Singleton<ConfigManager>.Instance.GetConfig("achievementconfig").ToClassArray<AchievementConfig>();
        }
        else if (key.Equals("dailytaskconfig"))
        {
            dailyTaskConfig = Singleton<ConfigManager>.Instance.GetConfig("dailytaskconfig").ToClassArray<DailyTaskConfig>();
        }
        else if (key.Equals("glyphspageconfig"))
        {
            glyphsPageConfig = Singleton<ConfigManager>.Instance.GetConfig("glyphspageconfig").ToClassArray<GlyphsPageConfig>();
        }
        else if (key.Equals("seasonbonusconfig"))
        {
            //赛季奖励
            seasonBonusConfig = Singleton<ConfigManager>.Instance.GetConfig("seasonbonusconfig").ToClassArray<SeasonBonusConfig>();
        }
        else if (key.Equals("challengeconfig"))
        {
            //竞技场挑战任务
            challengeConfig = Singleton<ConfigManager>.Instance.GetConfig("challengeconfig").ToClassArray<ChallengeConfig>();
        }
        else if (key.Equals("hero_upgrade_cost"))
        {
            heroUpgradeCosts = Singleton<ConfigManager>.Instance.GetConfig("hero_upgrade_cost").ToClassArray<HeroUpgradeCost>();
        }
        else if (key.Equals("titleconfig"))
        {
            //称号
            titleConfig = Singleton<ConfigManager>.Instance.GetConfig("titleconfig").ToClassArray<TitleConfig>();
        }
        else if (key.Equals("wheelconfig"))
        {
            //转盘
            wheelConfig = Singleton<ConfigManager>.Instance.GetConfig("wheelconfig").ToClassArray<WheelConfig>();
        }
        else if (key.Equals("equipposconfig"))
        {
            //装甲栏位
            equipPosConfig = Singleton<ConfigManager>.Instance.GetConfig("equipposconfig").ToClassArray<EquipPosConfig>();
        }
        else if (key.Equals("equiptypeconfig"))
        {
            //装备种类  限制装备 等级
            equipTypeConfig = Singleton<ConfigManager>.Instance.GetConfig("equiptypeconfig").ToClassArray<EquipTypeConfig>();
        }
        else if (key.Equals("blackmarketconfig"))
        {
            blackMarketConfig = Singleton<ConfigManager>.Instance.GetConfig("blackmarketconfig").ToClassArray<BlackMarketConfig>();
        }
        else if (key.StartsWith("chestbonusconfig_"))
        {
            // Recovers the index from the key: "chestbonusconfig_3" stores its table under 3. A
            // non-numeric suffix makes int.Parse throw.
            string index = key.Replace("chestbonusconfig_", string.Empty);
            int configIndex = int.Parse(index.Trim());
            chestBonusDic[configIndex] = Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<ChestBonusConfig>();
        }
        else if (key.Equals("leveltaskconfig"))
        {
            levelTaskConfig = Singleton<ConfigManager>.Instance.GetConfig("leveltaskconfig").ToClassArray<LevelTaskConfig>();
        }
        else if (key.Equals("signintaskconfig"))
        {
            checkinTaskConfig = Singleton<ConfigManager>.Instance.GetConfig("signintaskconfig").ToClassArray<CheckInTaskConfig>();
        }
        else if (key.Equals("hrpointconfig"))
        {
            hrPointConfig = Singleton<ConfigManager>.Instance.GetConfig("hrpointconfig").ToClassArray<HrPointConfig>();
        }
        else if (key.Equals("mentorlevelconfig"))
        {
            mentorLevelConfig = Singleton<ConfigManager>.Instance.GetConfig("mentorlevelconfig").ToClassArray<MentorLevelConfig>();
        }
        else if (key.Equals("apprenticetaskconfig"))
        {
            apprenticeTaskConfig = Singleton<ConfigManager>.Instance.GetConfig("apprenticetaskconfig").ToClassArray<ApprenticeTaskConfig>();
        }
        else if (key.Equals("guildpermissionconfig"))
        {
            guildPermissionConfig = Singleton<ConfigManager>.Instance.GetConfig("guildpermissionconfig").ToClassArray<GuildPermissionConfig>();
        }
        else if (key.Equals("goodybagconfig"))
        {
            goodyBagConfig = Singleton<ConfigManager>.Instance.GetConfig("goodybagconfig").ToClassArray<GoodyBagConfig>();
        }
        else if (key.Equals("exploreconfig"))
        {
            // Raw rows are wrapped one for one in ExploreConfig objects, keeping the table order.
            ExploreConfigRaw[] raw = Singleton<ConfigManager>.Instance.GetConfig("exploreconfig").ToClassArray<ExploreConfigRaw>();
            exploreConfig = new ExploreConfig[raw.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                exploreConfig[i] = new ExploreConfig(raw[i]);
            }
        }
        else if (key.Equals("chargeconfig"))
        {
            chargeConfiig = Singleton<ConfigManager>.Instance.GetConfig("chargeconfig").ToClassArray<ChargeConfig>();
        }
        else if (key.Equals("vipconfig"))
        {
            vipConfig = Singleton<ConfigManager>.Instance.GetConfig("vipconfig").ToClassArray<VIPConfig>();
        }
    }

    /// <summary>
    /// Turns "gold|100#gem|5" into gold → 100 and gem → 5. A repeated name keeps the last count,
    /// and a fragment with no '|' or a non-integer count throws.
    /// </summary>
    public static Dictionary<string, int> GetDic(string value)
    {
        Dictionary<string, int> dic = new Dictionary<string, int>();
        string[] resource = value.Split('#');
        for (int i = 0; i < resource.Length; i++)
        {
            string[] s = resource[i].Split('|');
            dic[s[0]] = int.Parse(s[1]);
        }

        return dic;
    }

    /// <summary>
    /// Per-player entity snapshots for battle, keyed "playerId_entityId", so player 42 and entity 7
    /// use "42_7". Entries are released whenever they are replaced or cleared.
    /// </summary>
    public static Dictionary<string, EnetityInfo> battleEnetityInfoDic = new Dictionary<string, EnetityInfo>();

    /// <summary>
    /// Lookup order is the player's snapshot first, then a hero built at enetityLv by
    /// HeroUpgradeProperty, and then the shared table entry.
    /// </summary>
    public static EnetityInfo GetBattleEnetityInfo(int playerUserId, int enetityId, int enetityLv = 1)
    {
        string key = string.Format("{0}_{1}", playerUserId, enetityId);
        if (battleEnetityInfoDic.ContainsKey(key))
        {
            return battleEnetityInfoDic[key];
        }
        else if (EnetityInfo.IsHero(enetityId))
        {
            return Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(enetityId, enetityLv);
        }
        else
        {
            return GetEnetityInfoByID(enetityId);
        }
    }

    /// <summary>
    /// Snapshots every loaded entity for one player, releasing and removing any earlier entry under
    /// the same key. It reads eneityInfos directly, so the troop table must already be loaded.
    /// </summary>
    public static void PushBattleEnetityInfo(int playerID, int heroID, int heroLv)
    {
        for (int i = 0; i < eneityInfos.Length; i++)
        {
            EnetityInfo o = eneityInfos[i];
            if (o == null)
                continue;
            
            string key = string.Format("{0}_{1}", playerID, o.id);
            if (battleEnetityInfoDic.ContainsKey(key))
            {
                battleEnetityInfoDic[key].Release();
                battleEnetityInfoDic.Remove(key);
            }

            if (o.IsHero())
            {
                // While connected, every hero is built at the single heroLv given; offline, heroes
                // are plain clones of the table entry.
                if (WebSocketClient.instance.IsConnected)
                {
                    battleEnetityInfoDic[key] = Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(o.id, heroLv);
                }
                else
                {
                    battleEnetityInfoDic[key] = o.Clone();
                }
            }
            else
            {
                battleEnetityInfoDic[key] = o.Clone();
            }
        }
    }

    /// <summary>
    /// Runs only while connected, and refreshes only non-hero snapshots for the current player; the
    /// player's hero snapshots are left as they were.
    /// </summary>
    public static void PushCurrentEntityInfo()
    {
        if (!WebSocketClient.instance.IsConnected)
            return;

        for (int i = 0; i < eneityInfos.Length; i++)
        {
            EnetityInfo o = eneityInfos[i];
            if (o == null || o.IsHero())
                continue;

            string key = string.Format("{0}_{1}", Singleton<PlayerData>.Instance.id, o.id);
            if (battleEnetityInfoDic.ContainsKey(key))
            {
                // The old snapshot is released before the key is pointed at a new clone.
                battleEnetityInfoDic[key].Release();
            }
            battleEnetityInfoDic[key] = o.Clone();
        }
    }

    /// <summary>
    /// Every stored snapshot is released before the dictionary is emptied, so no entry is dropped
    /// without Release.
    /// </summary>
    public static void ClearBattleEnetityInfos()
    {
        var it = battleEnetityInfoDic.GetEnumerator();
        while(it.MoveNext())
        {
            it.Current.Value.Release();
        }

        battleEnetityInfoDic.Clear();
    }

    /// <summary>
    /// Turns "a|2#b|3" into two items. Any exception, such as a fragment with no '|' or a
    /// non-integer count, ends parsing there and keeps the items added before it; null data gives
    /// an empty list.
    /// </summary>
    public static List<ItemStruct> ParseItems(string data)
    {
        List<ItemStruct> items = new List<ItemStruct>();
        try
        {
            string[] itemArray = data.Split('#');
            foreach (string str in itemArray)
            {
                string[] itemAndNum = str.Split('|');
                ItemStruct info;
                info.id = itemAndNum[0];
                info.num = int.Parse(itemAndNum[1]);
                items.Add(info);
            }
        }
        catch 
        {
        }

        return items;
    }
}
