/*
 * Holds the logged-in player's profile in one shared instance and keeps it in step with server
 * messages. Update takes a partial key/value dictionary and applies only the keys it contains. It
 * then raises NotificationCenter notices and the onChange, onFriendsChange and onFriendsInfo
 * events so screens can refresh; PreUpdate sets only the id. The _has_loaded flag is set only
 * after a payload that carries "id". It separates the first full load from later deltas, which
 * decides whether level-ups, the first battle and currency changes count as news. Getters derive
 * levels, membership days, glyph availability, title progress and item counts from the stored
 * collections, and Reset clears account state before another login.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;

/// <summary>
/// Many members below read Singleton&lt;PlayerData&gt;.Instance instead of this, so they assume
/// they are called on the shared instance; the NonSerialized fields are runtime-only flags that are
/// not part of the serialized profile.
/// </summary>
[System.Serializable]
public class PlayerData : Singleton<PlayerData>
{
    /// <summary>
    /// Stays false until an Update payload containing "id" has been fully applied. While it is
    /// false, exp changes are stored without level-up handling and the first-battle check is
    /// skipped; gold, crystal and several item notices pass it along as their payload.
    /// </summary>
    [System.NonSerialized]
    bool _has_loaded;
    /// <summary>
    /// These two UI flags live only in memory; Reset clears _has_checkin_shown, and Update clears
    /// _has_newbie_shown when a different player id logs in on this device.
    /// </summary>
    [System.NonSerialized]
    public bool _has_checkin_shown;
    [System.NonSerialized]
    public bool _has_newbie_shown;

    public int id;
	public bool gm;	
    public string nickname = string.Empty;
	/// <summary>
	/// Default text used until the server sends "country"; Reset restores the same value.
	/// </summary>
	public string country = "unknow";	
	public int exp;	
	public int score;	
	public int gold;
    public int crystal;   
	public int charge;		
	public int good;		
	public int charm;	
	
	public int win;	
	public int lose;
    public int escape;          

    /// <summary>
    /// Starts at 5 and Reset puts it back to 5; Update overwrites it from "friendsLimit" and then
    /// fires onFriendsInfo.
    /// </summary>
    public int friendsLimit = 5;

    public ShareRewards shareRewards;
    public string shareLink;

    public bool isNew;
	/// <summary>
	/// These DateTimes are filled through DataParser.ParseDateTime; a default-constructed DateTime
	/// means the server never sent the value, which CanCheckIn and NextCheckInTime test for on
	/// checkInAt.
	/// </summary>
	public DateTime createAt;
    public DateTime memberAt;
    public DateTime doubleGoldTimeAt;
    public DateTime doubleExpTimeAt;
    public int checkInLevel;
    public DateTime checkInAt;
    public int totalCheckIn;
    /// <summary>
    /// Stays null until "friendsInfo" or a single "friend" entry arrives, so readers such as
    /// GetFriendInfo check for null first.
    /// </summary>
    public Dictionary<int, ServerPlayer> friendsInfo;
    public Dictionary<int, FriendRequestInfo> friendRequest = new Dictionary<int, FriendRequestInfo>();

    /// <summary>
    /// Keyed by hero id. An entry can exist with level 0, and HasHero, HeroCount and GetHeroCount
    /// treat such a hero as not owned.
    /// </summary>
    public Dictionary<int, HeroInfo> heroList;
    public Dictionary<int, TroopInfo> troopsInfo;
    /// <summary>
    /// Replaced whole by the "troopSelected" key; the raw value is also written to PlayerPrefs
    /// under "offline_troop_array".
    /// </summary>
    public int[] troopSelected;
    public int currentHero;

    /// <summary>
    /// Plain C# events raised synchronously from Update: onChange once at the end of every non-null
    /// call, the friend events when friend, request, blacklist or friend-quota data changes.
    /// </summary>
    public event System.Action onChange;
    public event System.Action onFriendsChange;
    public event System.Action onFriendsInfo;
    public int win1v1;
    public int lose1v1;
    public int win2v2;
    public int lose2v2;

    public int curAllWin;               //当前连胜数
    public int maxAllWin;               //最大连胜数
    public int maxScore;                //最大分数

    public bool needRename = false;     //需要重新取名
    public string playingRoom;

    /// <summary>
    /// Entries in this list may be null, which chestNum skips when counting.
    /// </summary>
    [System.NonSerialized]
    public List<ChestInfo> chestList;

    //guild related
    public int guildId;
    //end

    //atk glyphs
    public List<int> glyphsSeat;
    /// <summary>
    /// Owned glyph counts keyed by glyph id as a string, so callers convert with ToString and
    /// int.Parse; glyphsupdate merges into it key by key.
    /// </summary>
    public Dictionary<string, int> glyphsBag;
    /// <summary>
    /// One list per glyph page, indexed by glyphsPage, holding glyph ids as ObscuredInt; Update
    /// clears and rebuilds it whenever "glyphsList" arrives.
    /// </summary>
    public List<List<ObscuredInt>> glyphsList = new List<List<ObscuredInt>>();
    public int glyphsPage;
    public int exploreNum;
    public DateTime exploreRefresh;
    public DateTime exploreFreeAt;

    //title
    public int title;
    /// <summary>
    /// Title id to a dictionary whose "lv" entry is the reached title level and whose optional
    /// "cond" entry is the player's progress value.
    /// </summary>
    public Dictionary<int, Dictionary<string, object>> titleList;
    //end

    //achievement
    public Dictionary<string, object> achievement;

    //daily task
    public DailyTask dailyTask;

    //season task
    public SeasonTaskModel seasonTask;

    //daily chip
    public List<int> dailyChip;

    //mail
    public Dictionary<int, Dictionary<string, bool>> mailFlag = new Dictionary<int, Dictionary<string, bool>>();
    //end mail
    //challenge
    public Dictionary<string, object> challenge;
    //end challenge

    //effect
    public Dictionary<string, object> effect;
    //end effect

    //arena activity
    public Dictionary<string, object> activity = new Dictionary<string, object>();
    /// <summary>
    /// Filled from the season entry of activity or from the separate "arena_activity" key,
    /// whichever arrives.
    /// </summary>
    public ArenaBonusModel arenaBonus = new ArenaBonusModel();

    //halo
    public List<HaloInfo> haloList;

    //time zone offset from GMT(hours)
    public int tzOffset;

    /// <summary>
    /// Level id to server fields; a "rank" above 0 marks the level finished and an "rwd" above 0
    /// marks its reward taken.
    /// </summary>
    public Dictionary<int, Dictionary<string, object>> levelData;
    public EmbattlePveModel embattleData = new EmbattlePveModel();

    //store last finished level in each stage
    public Dictionary<int, int> lastFinishedLevelInStage = new Dictionary<int, int>();
    //end

    //New mail
    public MailModule mailModule = new MailModule();
    //Pet
    public PetModule petModule = new PetModule();
    //end

    public Dictionary<int, object> trialItems = new Dictionary<int, object>();

    /// <summary>
    /// Each ItemInfo has a string uid in id and an item type number in item; the lookups below
    /// assume the list is not null, except FindItemInPackage.
    /// </summary>
    public List<ItemInfo> package;
    public List<Formation> formation;

    /// <summary>
    /// Holds whatever integer the last payload sent under "index"; nothing else in this class reads
    /// it.
    /// </summary>
    public int tempInt;

    //最近的聊天记录
    public Dictionary<int, List<ChatInfo>> privateChat = new Dictionary<int, List<ChatInfo>>();
    /// <summary>
    /// Both chat caches are cleared in Update when the logged-in player id differs from the one
    /// stored in PlayerPrefs.
    /// </summary>
    public Dictionary<string, List<ChatInfo>> channelChat = new Dictionary<string, List<ChatInfo>>();

    public int fanNum;
    public int followNum;
    public Dictionary<int, ServerPlayer> fans = new Dictionary<int, ServerPlayer>();
    public Dictionary<int, ServerPlayer> follows = new Dictionary<int, ServerPlayer>();

    public List<BlackPlayer> blacklist = new List<BlackPlayer>();

    //师徒系统
    public MentorShip mentorShip;
    public int shareNum;
    public int allShareNum;

    public int glyphsLimit;
    /// <summary>
    /// Read together by CheckSafetyCode: a code that is set and not yet passed makes it ask for
    /// input first.
    /// </summary>
    public bool safetyCode;
    public bool safetyPass;

    public List<SystemReward> rewardList;

    public bool recordUpdate = true; //刷新战报记录
    /// <summary>
    /// Battle records keyed by integer; "record" replaces the map and "record+" merges into it
    /// while trimming the lowest keys.
    /// </summary>
    public Dictionary<int, Dictionary<string, object>> record = new Dictionary<int, Dictionary<string, object>>();

    /// <summary>
    /// Marks the instance as not loaded, so the first Update carrying data is treated as the
    /// initial load.
    /// </summary>
    public PlayerData()
    {
        _has_loaded = false;
    }

    public string id_str
    {
        get 
        {
            return id.ToString();
        }
    }

    public int crystalStone
    {
        get
        {
            // Counts come from the package through GetItemNum, so these four properties return 0
            // when the item is absent.
            return GetItemNum(ItemID.CrystalStone);
        }
    }

    public int essence
    {
        get
        {
            return GetItemNum(ItemID.Essence);
        }
    }

    public int guildSignet
    {
        get
        {
            return GetItemNum(ItemID.GuildSignet);
        }
    }

    public int glyphsDust
    {
        get
        {
            return GetItemNum(ItemID.GlyphsDust);
        }
    }

    /// <summary>
    /// Looks up the progress array for the task id; element 0 is the progress and a value of 1 in
    /// element 1 makes it return false. Example: progress {5, 0} with condition "5" gives true, {5,
    /// 1} gives false, and a missing id gives false.
    /// </summary>
    public bool isDailyTaskComplete(DailyTaskConfig config)
    {
        if (Singleton<PlayerData>.Instance.dailyTask.data.ContainsKey(config.id))
        {
            int[] progArray = Singleton<PlayerData>.Instance.dailyTask.data[config.id];
            int prog = progArray[0];
            if (progArray[1] != 1 && prog >= int.Parse(config.condition))
            {
                return true;
            }
        }
        return false;
    }

    public bool isLiveOpen
    {
        get
        {
            // An absent "live" entry defaults to open; effect itself must already be set, or this
            // throws.
            if (effect.ContainsKey("live"))
            {
                return Convert.ToBoolean(effect["live"]);
            }
            return true;
        }
    }

    public bool IsFollow(int playerID)
    {
        return follows.ContainsKey(playerID);
    }

    public int vipLv
    {
        get
        {
            // The VIP level is derived only from the accumulated charge value through
            // Grid.GetVIPLevel.
            return Grid.GetVIPLevel(charge);
        }
    }

    public HeroInfo currentHeroInfo
    {
        get
        {
            // Throws KeyNotFoundException if currentHero has no entry in heroList.
            return heroList[currentHero];
        }
    }

    //判断已使用光环
    public HaloInfo selectHaloInfo
    {
        get
        {
            // Returns the first halo whose select flag is set, or null when there is no halo list
            // or none is selected.
            return Singleton<PlayerData>.Instance.haloList != null ? Singleton<PlayerData>.Instance.haloList.Find(e => e.select) : null;
        }
    }

    /// <summary>
    /// Returns null both when the friend map was never loaded and when the id is not in it.
    /// </summary>
    public ServerPlayer GetFriendInfo(int playerID)
    {
        if(friendsInfo == null)
        {
            return null;
        }
        if(friendsInfo.ContainsKey(playerID))
        {
            return friendsInfo[playerID];            
        }
        return null;
    }

    public ServerPlayer GetFollowerInfo(int playerID)
    {
        if(follows == null)
        {
            return null;
        }
        if(follows.ContainsKey(playerID))
        {
            return follows[playerID];            
        }
        return null;
    }

    /// <summary>
    /// Counts only non-null entries, so a list like {chest, null, chest} gives 2; a null list gives
    /// 0.
    /// </summary>
    public int chestNum
    {
        get
        {
            if(chestList == null)
            {
                return 0;
            }
            int valid = 0;
            foreach(ChestInfo info in chestList)
            {
                if(info != null)
                {
                    valid++;
                }
            }
            return valid;
        }
    }

    public int chestNumLimit
    {
        get
        {
            // Capacity is 5 when the charge grants the chest_5 VIP right, otherwise 4.
            if (Grid.HasVIPRights(charge, VIPRights.chest_5))
            {
                return 5;
            }
            return 4;
        }
    }

    /// <summary>
    /// Returns true when a password prompt was opened, in which case callback runs only after the
    /// server accepts the code; otherwise callback runs at once and the method returns false.
    /// Callers use the return value to know the action was deferred.
    /// </summary>
    public bool CheckSafetyCode(System.Action callback)
    {
        if (Singleton<PlayerData>.Instance.safetyCode && !Singleton<PlayerData>.Instance.safetyPass)
        {
            InputWin.Init(Localization.Get("safety-code"), string.Empty, UIInput.InputType.Password, (w) =>
            {
                string code = w.content_txt.value;
                // An empty entry shows an alert and returns without closing the input window, so
                // the player can type again.
                if (string.IsNullOrEmpty(code))
                {
                    Alert.Init(Localization.Get("safety-code-empty-2"));
                    return;
                }
                // The bool this lambda returns goes back to PassSafetyCode; true follows a
                // successful pass after the popup is closed and callback has run.
                WebSocketClient.instance.PassSafetyCode(code, (succ) =>
                {
                    if(succ)
                    {
                        SoundManager.PlaySFX("Sounds/sfx/cancel");
                        MyPage.RootPopDown(string.Empty);
                        if (callback != null)
                        {
                            callback();
                        }
                        return true;
                    }
                    return false;
                });
            }, null);
            return true;
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
            return false;
        }
    }

    #region new hand package
    /// <summary>
    /// Any recorded charge rules the pack out; so does an existing entry for the pack's activity id
    /// in activity, while a missing activity config leaves it available.
    /// </summary>
    public bool CanNewhandPack()
    {
        if (charge > 0)
        {
            return false;
        }
        var activityInfo = Grid.GetActivityByType(ActivityType.NewHandPack);
        if (activityInfo != null && Singleton<PlayerData>.Instance.activity != null && Singleton<PlayerData>.Instance.activity.ContainsKey(activityInfo.id))
        {
            return false;
        }
        return true;
    }
    #endregion

    #region level task

    /// <summary>
    /// With no activity entry at all, every task still counts as pending and this returns true.
    /// Otherwise it returns true as soon as one configured task id is missing from the stored claim
    /// dictionary.
    /// </summary>
    public bool HasLevelTask()
    {
        var activityInfo = Grid.GetActivityByType(ActivityType.LevelTask);
        if(!Singleton<PlayerData>.Instance.activity.ContainsKey(activityInfo.id))
        {
            return true;
        }
        var configList = Grid.GetAllLevelTaskConfig();
        var allClaimedTask = DataParser.ToObject<Dictionary<string, object>>(Singleton<PlayerData>.Instance.activity[activityInfo.id]);
        for (int i = 0; i < configList.Length; i++)
        {
            LevelTaskConfig config = configList[i];
            if(!allClaimedTask.ContainsKey(config.id))
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region check in 
    public static bool CanCheckIn
    {
        get
        {
            // A default DateTime means no check-in was ever recorded, so checking in is allowed.
            if (Singleton<PlayerData>.Instance.checkInAt == new DateTime())
            {
                return true;
            }
            // The stored time is shifted by ToLocalTime and compared by calendar date with
            // ServerData.LocalNow. Example: a check-in at 23:00 yesterday, local time, allows
            // another check-in today.
            DateTime dt = PlayerData.ToLocalTime(Singleton<PlayerData>.Instance.checkInAt);
            return dt.Date < Singleton<ServerData>.Instance.LocalNow.Date;
        }
    }

    /// <summary>
    /// Text for the wait until the next local midnight. For 5h 20m remaining it formats
    /// "hour-minute" with 5 and 20; under one hour only minutes are shown; with no check-in on
    /// record the time part is left empty.
    /// </summary>
    public static string NextCheckInTime
    {
        get
        {
            string time = string.Empty;
            if (Singleton<PlayerData>.Instance.checkInAt != new DateTime())
            {
                DateTime now = Singleton<ServerData>.Instance.LocalNow;
                TimeSpan span = now.Date.AddDays(1) - Singleton<ServerData>.Instance.LocalNow;
                if (span.Hours > 0)
                {
                    time = Localization.Format("hour-minute", span.Hours, span.Minutes);
                }
                else
                {
                    time = Localization.Format("minutes", span.Minutes);
                }
            }
            return Localization.Format("next-checkin-time", time);
        }
    }

    #endregion

    #region check in task
    /// <summary>
    /// Same rule as HasLevelTask, applied to the check-in task activity and its task configs.
    /// </summary>
    public bool HasCheckinTask()
    {
        var activityInfo = Grid.GetActivityByType(ActivityType.CheckinTask);
        if(!Singleton<PlayerData>.Instance.activity.ContainsKey(activityInfo.id))
        {
            return true;
        }
        var configList = Grid.GetAllCheckInTask();
        var allClaimedTask = DataParser.ToObject<Dictionary<string, object>>(Singleton<PlayerData>.Instance.activity[activityInfo.id]);
        for (int i = 0; i < configList.Length; i++)
        {
            CheckInTaskConfig config = configList[i];
            if(!allClaimedTask.ContainsKey(config.id))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    public int ChipNum(int heroID)
    {
        // Returns 0 for heroes not in heroList; heroList must not be null.
        if (heroList.ContainsKey(heroID))
        {
            return heroList[heroID].chip;
        }
        return 0;
    }

    public bool IsTroopSelected(int troopId)
    {
        if(troopSelected == null)
        {
            return false;
        }
        // Linear search of the selected troop array; a null array means nothing is selected.
        return Array.IndexOf(troopSelected, troopId) >= 0;
    }

    public bool HasTroop(int troopId)
    {
        if(troopsInfo == null)
        {
            return false;
        }
        return troopsInfo.ContainsKey(troopId);
    }

    public bool HasHero(int id)
    {
        // Owning a hero requires an entry with a level above 0, not only a key in heroList.
        return heroList != null && heroList.ContainsKey(id) && heroList[id].level > 0;
    }

    /// <summary>
    /// Matches on the item type number, not the uid, and returns the num of the first match;
    /// package must be loaded.
    /// </summary>
    public int GetItemNum(ItemID itemId)
    {
        ItemInfo info = package.Find(m => m.item == (int)itemId);
        if (info != null)
        {
            return info.num;
        }
        return 0;
    }

    public ItemInfo FindItemByItemID(int itemID)
    {
        return package.Find(m => m.item == itemID);
    }

    /// <summary>
    /// Uses == on the uid strings, while FindItemInPackage uses Equals and tolerates a null
    /// package.
    /// </summary>
    public ItemInfo FindItemByUid(string uid)
    {
        ItemInfo ret = package.Find(m => m.id == uid);
        return ret;
    }

    #region achieve
    /// <summary>
    /// Maps an achievement type key to the player's current value; unknown keys give 0. "hero"
    /// counts only heroes with level above 0, and "phone" is 1 when the account has a phone string,
    /// else 0.
    /// </summary>
    public int AchieveValue(string type)
    {
        int cur = 0;
        switch(type)
        {
            case "lv":
                cur = Singleton<PlayerData>.Instance.lv;
                break;
            case "1v1":
                cur = Singleton<PlayerData>.Instance.win1v1;
                break;
            case "2v2":
                cur = Singleton<PlayerData>.Instance.win2v2;
                break;
            case "like":
                cur = Singleton<PlayerData>.Instance.good;
                break;
            case "checkin":
                cur = Singleton<PlayerData>.Instance.totalCheckIn;
                break;
            case "hero":
                cur = Singleton<PlayerData>.Instance.HeroCount;
                break;
            case "troop":
                cur = Singleton<PlayerData>.Instance.troopsInfo.Count;
                break;
            case "phone":
                cur = (string.IsNullOrEmpty(Singleton<AccountData>.Instance.phone) ? 0 : 1);
                break;
        }
        return cur;
    }
    #endregion

    public ItemInfo FindItemInPackage(string uid)
    {
        if(package == null)
        {
            return null;
        }
        ItemInfo ret = package.Find((obj) => obj.id.Equals(uid));
        return ret;
    }

    /// <summary>
    /// Returns account fields to their defaults before another login. Clearing _has_loaded makes
    /// the next Update treat its data as an initial load, and the owned modules and shared maps are
    /// reset in place instead of replaced.
    /// </summary>
    public void Reset()
    {
        id = 0;
        gm = false;
        nickname = string.Empty;
        country = "unknow";
        exp = 0;
        score = 0;
        gold = 0;
        crystal = 0;
        charge = 0;
        good = 0;
        charm = 0;
        win = 0;
        lose = 0;
        escape = 0;
        guildId = 0;

        friendsLimit = 5;


        isNew = false;
        memberAt = new DateTime();
        doubleGoldTimeAt = new DateTime();
        doubleExpTimeAt = new DateTime();
        checkInLevel = 0;
        troopsInfo = null;

        _has_loaded = false;
        rewardList = null;
        _has_checkin_shown = false;
        _levelUpRecorder.Clear();
        recordUpdate = true;
        seasonTask = null;

        trialItems.Clear();

        fans.Clear();
        follows.Clear();
        friendRequest.Clear();

        haloList = null;

        mailModule.Reset();
        embattleData.Reset();
        mailFlag.Clear();
        petModule.Reset();

    }

    /// <summary>
    /// Capacity comes from the game config key package_size_limit, with 50 when the key is absent.
    /// </summary>
    public int packageSize
    {
        get
        {
            return Grid.GetGameConfig<int>("package_size_limit", 50);
        }
    }

    /// <summary>
    /// Counts each unequipped package item plus one slot for every hero that holds chips. Example:
    /// 3 unequipped items and 2 heroes with chips give 5. Both package and heroList must be loaded.
    /// </summary>
    public int packageCount
    {
        get
        {
            int count = 0;
            foreach (ItemInfo info in package)
            {
                if (info.equipped == 0)
                {
                    count++;
                }
            }
            foreach (HeroInfo info in heroList.Values)
            {
                if (info.chip > 0)
                {
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Counts titles whose "lv" is above 0; every entry must have an "lv" key.
    /// </summary>
    public int TitleNum
    {
        get
        {
            if (titleList == null)
            {
                return 0;
            }
            int count = 0;
            foreach(var pair in titleList)
            {
                int lv = Convert.ToInt32(pair.Value["lv"]);
                if (lv > 0)
                {
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Only "chatpaint" is parsed into a status; any other type, even when present in effect,
    /// returns null. The item id is unboxed as long before narrowing, so the parser must deliver it
    /// as a long.
    /// </summary>
    public PlayerBuffStatus GetBuffer(string type)
    {
        if (effect == null || !effect.ContainsKey(type))
        {
            return null;
        }
        PlayerBuffStatus status = null;
        if (type.Equals("chatpaint"))
        {
            Dictionary<string, object> obj = DataParser.ToObject<Dictionary<string, object>>(effect[type]);

            status = new PlayerBuffStatus();
            status.id = (int)(long)obj["item"];
            status.expireTime = DataParser.ParseDateTime(obj["expire"]);
        }
        return status;
    }

    /// <summary>
    /// Requires the equip_explore VIP right. The free run is available when no "EquipExploreFree"
    /// record exists or its date differs from today's server date. Example: a record dated
    /// yesterday gives true, one dated today gives false.
    /// </summary>
    public bool HasFreeExplore()
    {
        bool ret = false;
        if (Grid.HasVIPRights(charge, VIPRights.equip_explore))
        {
            if (!effect.ContainsKey("EquipExploreFree"))
            {
                ret = true;
            }
            else
            {
                Dictionary<string, object> dict = DataParser.ToObject<Dictionary<string, object>>(effect["EquipExploreFree"]);
                DateTime dt = DataParser.ParseDateTime(dict["date"]);
                
                if (!dt.Date.Equals(Singleton<ServerData>.Instance.Now.Date))
                {
                    ret = true;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Fills UI values for one title: current title level, player progress, the target for the next
    /// step, the button level and whether the button is active. Every out value starts at a default
    /// so missing titleList entries read as level 0.
    /// </summary>
    public void GetTitleValue(TitleConfig conf, out int titleLv, out int playerValue, out int condValue, out int btnValue, out bool btnActive)
    {
        btnActive = false;
        btnValue = 1;
        titleLv = 0;
        condValue = 0;
        playerValue = 0;
        if (titleList.ContainsKey(conf.id))
        {
            Dictionary<string, object> info = titleList[conf.id];
            titleLv = Convert.ToInt32(info["lv"]);
            if (info.ContainsKey("cond"))
            {
                playerValue = Convert.ToInt32(info["cond"]);
            }
        }
        // Season titles clamp progress to the range titleLv..condition and target the next level
        // until the condition level is reached. Example: titleLv 2, cond 1, condition "5" gives
        // progress 2, target 3 and an active button; titleLv 5 gives target 5 and an inactive
        // button.
        if (conf.type == "season")
        {
            if (playerValue < titleLv)
            {
                playerValue = titleLv;
            }
            int condLv = Convert.ToInt32(conf.condition);
            if (playerValue > condLv)
            {
                playerValue = condLv;
            }
            if (titleLv < condLv)
            {
                btnActive = true;
                condValue = titleLv + 1;
                btnValue = titleLv + 1;
            }
            else
            {
                condValue = titleLv;
                btnValue = titleLv;
            }
            return;
        }
        else if (conf.type == "charge")
        {
            playerValue = charge;
        }
        else if (conf.type == "checkin")
        {
            playerValue = totalCheckIn;
        }
        else if (conf.type == "glodhero")
        {
            playerValue = 0;
            foreach(var pair in heroList)
            {
                var hero = pair.Value;
                if (hero.level >= GlobalConfig.HERO_LEVEL_MAX && hero.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
                {
                    playerValue++;
                }
            }
        }
        // Other types use a "|"-separated threshold list indexed by the current title level.
        // Example: "10|50|100" with titleLv 1 gives target 50, button level 2 and active; with
        // titleLv 3 it gives target 100, button level 3 and inactive.
        string[] arr = conf.condition.Split(new char[] { '|' });
        if (titleLv < arr.Length)
        {
            btnActive = true;
            condValue = Convert.ToInt32(arr[titleLv]);
            btnValue = titleLv + 1;
        }
        else
        {
            condValue = Convert.ToInt32(arr[arr.Length - 1]);
            btnValue = titleLv;
        }        
    }

    /// <summary>
    /// Formats as "title_level", for example title 7 at level 2 gives "7_2"; titleList must contain
    /// the selected title.
    /// </summary>
    public string showTitle
    {
        get 
        { 
            if(title > 0)
            {
                return string.Format("{0}_{1}", title, Convert.ToInt32(titleList[title]["lv"])); 
            }
            return string.Empty;
        }
    }

    //level
    [JsonIgnore]
    public int lv { get { return GetLv(exp); } }

    /// <summary>
    /// Counts wins and losses only; escape is not part of it.
    /// </summary>
    [JsonIgnore]
    //战斗次数
    public int battleNum { get { return win + lose; } }

    /// <summary>
    /// Sums bag counts of every glyph belonging to the troop, then subtracts one for each time that
    /// glyph appears on the current page. Example: glyph 12 owned 3 times and placed twice on the
    /// page adds 1.
    /// </summary>
    public int UnusedGlyphsCountByTroop(int troopId)
    {
        int ret = 0;
        foreach (var glyph in glyphsBag)
        {
            if (glyph.Value > 0)
            {
                GlyphsConfigExpand db = Grid.GetGlyphsConfig(int.Parse(glyph.Key));
                if (db.troop == troopId)
                {
                    ret += glyph.Value;
                    for (int j = 0; j < glyphsList[glyphsPage].Count; j++)
                    {
                        if (int.Parse(glyph.Key) == glyphsList[glyphsPage][j])
                        {
                            ret--;
                        }
                    }                    
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// With index 0 or above, subtracts the glyph's uses on that page only. With the default -1,
    /// subtracts the largest use count found in any single formation or any page. Example: 3 owned,
    /// used twice on page 0, once on page 1 and once in a formation gives 1.
    /// </summary>
    public int UnusedGlyphsCount(int glyphsId, int index = -1)
    {
        int count = 0;
        if (glyphsBag.ContainsKey(glyphsId.ToString()))
        {
            count = glyphsBag[glyphsId.ToString()];
        }
        if (count > 0)
        {
            //check current
            if (index >= 0)
            {
                for (int j = 0; j < glyphsList[index].Count; j++)
                {
                    if (glyphsId == glyphsList[index][j])
                    {
                        count--;
                    }
                }
            }
            else
            {
                //check all
                int maxNum = 0;
                int curNum = 0;
                // Formations without a glyph list are skipped; the peak here carries into the page
                // loop below.
                foreach (Formation form in formation)
                {
                    if (form.glyphs == null)
                    {
                        continue;
                    }
                    curNum = 0;
                    for (int j = 0; j < form.glyphs.Count; j++)
                    {
                        if (glyphsId == form.glyphs[j])
                        {
                            curNum++;
                        }
                    }
                    if (curNum > maxNum)
                    {
                        maxNum = curNum;
                    }
                }
                for (int i = 0; i < glyphsList.Count; i++)
                {
                    curNum = 0;
                    for (int j = 0; j < glyphsList[i].Count; j++)
                    {
                        if (glyphsId == glyphsList[i][j])
                        {
                            curNum++;
                        }
                    }
                    if (curNum > maxNum)
                    {
                        maxNum = curNum;
                    }
                }
                count -= maxNum;
            }            
        }
        return count;
    }

    /// <summary>
    /// Same as UnusedGlyphsCount, but the -1 case considers only glyph pages and ignores
    /// formations.
    /// </summary>
    public int UnloadedGlyphsCount(int glyphsId, int index = -1)
    {
        int count = 0;
        if (glyphsBag.ContainsKey(glyphsId.ToString()))
        {
            count = glyphsBag[glyphsId.ToString()];
        }
        if (count > 0)
        {
            //check current
            if (index >= 0)
            {
                for (int j = 0; j < glyphsList[index].Count; j++)
                {
                    if (glyphsId == glyphsList[index][j])
                    {
                        count--;
                    }
                }
            }
            else
            {
                //check all                
                int maxNum = 0;
                int curNum = 0;
                for (int i = 0; i < glyphsList.Count; i++)
                {
                    curNum = 0;
                    for (int j = 0; j < glyphsList[i].Count; j++)
                    {
                        if (glyphsId == glyphsList[i][j])
                        {
                            curNum++;
                        }
                    }
                    if (curNum > maxNum)
                    {
                        maxNum = curNum;
                    }
                }
                count -= maxNum;
            }
        }
        return count;
    }

    /// <summary>
    /// True when any owned glyph still has a copy free on the current page, using UnusedGlyphsCount
    /// with glyphsPage.
    /// </summary>
    public bool HasUnusedGlyphs()
    {
        foreach (var glyph in glyphsBag)
        {
            //check current
            if (UnusedGlyphsCount(int.Parse(glyph.Key), glyphsPage) > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Inverts the experience curve GetLvExp uses, so level L begins at L(L-1)/2 exp. Example: exp
    /// 0 gives 1, exp 1 gives 2 and exp 3 gives 3, since sqrt(6.25) - 0.5 = 2; the result is capped
    /// at 30.
    /// </summary>
    public int GetLv(int exp)
    {
        int lv = (int)(Mathf.Sqrt(2 * exp + 0.25f) - 0.5f) + 1;

        lv = Mathf.Min(lv, 30);

        return lv;
    }

    /// <summary>
    /// Total exp needed to reach the given level: level 3 needs 3, level 30 needs 435.
    /// </summary>
    public int GetLvExp(int lv)
    {
        return lv * (lv - 1) / 2;
    }

    /// <summary>
    /// Fraction of the way through the current level. Example: exp 4 is level 3, between 3 and 6
    /// exp, giving 1/3. At the level cap of 30 it returns 0.
    /// </summary>
    public float GetLvUpPercent(int exp)
    {
        int lv = GetLv(exp);
        if (lv >= 30)
        {
            return 0;
        }

        int fromExp = Singleton<PlayerData>.Instance.GetLvExp(lv);
        int toExp = Singleton<PlayerData>.Instance.GetLvExp(lv + 1);
        return (float)(exp - fromExp) / (float)(toExp - fromExp);
    }

    //==========================herolist相关=================================

    public int GetHeroCount()
    {
        // Same count as the HeroCount property, but without its null check on heroList.
        int cnt = 0;
        foreach (var one in heroList)
        {
            if (one.Value.level > 0)
            {
                ++cnt;
            }
        }
        return cnt;
    }

    public int GetHeroSkillLevel(int heroID)
    {
        // Defaults to 1 for unowned heroes, and a stored skill level below 1 is raised to 1.
        int skillLevel = 1;
        if (HasHero(heroID))
        {
            skillLevel = Singleton<PlayerData>.Instance.heroList[heroID].skillLevel;
            skillLevel = skillLevel < 1 ? 1 : skillLevel;
        }
        
        return skillLevel;
    }

    public int GetHeroLevel(int heroID)
    {
        // Unowned heroes report level 1, while GetHeroHrLevel below reports 0 for them.
        int lv = 1;
        if (HasHero(heroID))
        {
            lv = Singleton<PlayerData>.Instance.heroList[heroID].level;
        }

        return lv;
    }

    public int GetHeroHrLevel(int heroID)
    {
        int lv = 0;
        if (HasHero(heroID))
        {
            lv = Singleton<PlayerData>.Instance.heroList[heroID].hrLevel;
        }
        return lv;
    }

    public int HeroCount
    {
        get
        {
            if (heroList == null)
            {
                return 0;
            }
            int cnt = 0;
            foreach (var hi in heroList)
            {
                if (hi.Value.level > 0)
                {
                    ++cnt;
                }
            }
            return cnt;
        }
    }

    public bool IsLevelFinished(int levelID)
    {
        if (levelData == null)
        {
            return false;
        }

        // A level counts as finished only when its record has a "rank" above 0; records without a
        // rank key throw here.
        if (levelData.ContainsKey(levelID) && Convert.ToInt32(levelData[levelID]["rank"]) > 0)
        {
            return true;
        }

        return false;
    }

    public bool IsLevelRewarded(int levelID)
    {
        if (levelData == null)
        {
            return false;
        }

        if (levelData.ContainsKey(levelID) && Convert.ToInt32(levelData[levelID]["rwd"]) > 0)
        {
            return true;
        }

        return false;
    }

    //获取未完成关卡id
    public int GetFirstUnfinishedLevelID()
    {
        // Walks the configured level list in order and returns the first level id without a
        // finished rank; int.MaxValue signals that every listed level is done.
        List<LevelData> levelDataList = Singleton<EmbattleConfig>.Instance.GetLevelList();
        for (var i = 0; i != levelDataList.Count; ++i)
        {
            var one = levelDataList[i];
            if (IsLevelFinished((int)one.id))
            {
                continue;
            }
            return (int)one.id;
        }
        return int.MaxValue;
    }

    //==========================herolist相关 end=================================

    //获取英雄
    public HeroInfo GetCurHero()
    {
        // Same lookup as currentHeroInfo, and it throws the same way when currentHero is missing.
        return heroList[currentHero];
    }

    [JsonIgnore]
    public List<ItemInfo> currentHeroEquip
    {
        get
        {
            List<ItemInfo> equips = new List<ItemInfo>();
            // Resolves each equipment uid of the current hero against the package; uids without a
            // matching item are left out.
            foreach (string uid in heroList[currentHero].equip.Values)
            {
                ItemInfo info = package.Find((obj) => obj.id.Equals(uid));
                if (info != null)
                {
                    equips.Add(info);
                }
            }
            return equips;
        }
    }

    [JsonIgnore]
    public List<int> currentGlyphs
    {
        get
        {
            // Always reads page 0 of glyphsList and converts it to plain ints, independent of
            // glyphsPage.
            var arr = Singleton<PlayerData>.Instance.glyphsList[0];
            var glyphs = arr.ConvertAll(oi => (int)oi);
            return glyphs;
        }
    }

    [JsonIgnore]
    public bool isMember
    {
        get
        {
            // The three membership flags are true only while the matching day count is above 0.
            return memberDays > 0;
        }
    }

    [JsonIgnore]
    public bool isMemberEx
    {
        get
        {
            return memberExDays > 0;
        }
    }

    [JsonIgnore]
    public bool isMemberYear
    {
        get
        {
            return memberYearDays > 0;
        }
    }

    [JsonIgnore]
    public bool isPaiedUser
    {
        get
        {
            return charge > 0;
        }
    }

    [JsonIgnore]
    public int memberDays
    {
        get
        {
            // Rounds the remaining time up to whole days. Example: 1.2 days left gives 2, while
            // 0.5 days past expiry gives 0, so isMember is false.
            return Mathf.CeilToInt((float)(memberAt - Singleton<ServerData>.Instance.Now).TotalDays);
        }
    }

    [JsonIgnore]
    public int memberExDays
    {
        get
        {
            // The expiry lives in effect, written by Update from "memberExAt" or sent inside
            // "effect"; without the key the count is 0.
            if(effect.ContainsKey("memberExAt"))
            {
                DateTime dt = DataParser.ParseDateTime(effect["memberExAt"]);
                return Mathf.CeilToInt((float)(dt - Singleton<ServerData>.Instance.Now).TotalDays);
            }
            return 0;
        }
    }

    [JsonIgnore]
    public int memberYearDays
    {
        get
        {
            if (effect.ContainsKey("memberYearAt"))
            {
                DateTime dt = DataParser.ParseDateTime(effect["memberYearAt"]);
                return Mathf.CeilToInt((float)(dt - Singleton<ServerData>.Instance.Now).TotalDays);
            }
            return 0;
        }
    }

    [JsonIgnore]
    public int doubleGoldDays
    {
        get
        {
            // Same ceiling rule as memberDays, so an expired bonus reads 0 or a negative count.
            return Mathf.CeilToInt((float)(doubleGoldTimeAt - Singleton<ServerData>.Instance.Now).TotalDays);
        }
    }

    [JsonIgnore]
    public int doubleExpDays
    {
        get
        {
            return Mathf.CeilToInt((float)(doubleExpTimeAt - Singleton<ServerData>.Instance.Now).TotalDays);
        }
    }

    /// <summary>
    /// Kept in PlayerPrefs, so the value survives restarts and is set whenever Update receives a
    /// nickname.
    /// </summary>
    [JsonIgnore]
    public static string nickname2
    {
        get
        {
            if (PlayerPrefs.HasKey("nickname"))
            {
                return PlayerPrefs.GetString("nickname");
            }
            return string.Empty;
        }
        set
        {
            PlayerPrefs.SetString("nickname", value);
        }
    }

    public static bool IsGm
    {
        get
        {
            return Singleton<PlayerData>.Instance.gm;
        }
    }

    #region functions for new features

    /// <summary>
    /// Shifts the time by tzOffset minus 8 hours: with tzOffset 8 it is unchanged, with tzOffset 0
    /// it moves back 8 hours.
    /// </summary>
    public static DateTime ToLocalTime(DateTime dt)
    {
        dt = dt.AddHours(-8 + Singleton<PlayerData>.Instance.tzOffset);
        return dt;
    }

    /// <summary>
    /// Wraps the text in the bracket color tag ff0000 (red), closed by [-].
    /// </summary>
    public static string DisplayColorText(string text)
    {
        text = "[ff0000]" + text + "[-]";

        return text;
    }

    #endregion functions for new features

    /// <summary>
    /// Applies only the id, leaving everything else and _has_loaded untouched.
    /// </summary>
    public void PreUpdate(IDictionary<string, object> data)
    {
        if (data == null)
        {
            return;
        }

        if (data.ContainsKey("id"))
        {
            id = Convert.ToInt32(data["id"]);
        }
    }

    /// <summary>
    /// Each key is optional and handled in this order. Later steps rely on earlier ones, such as
    /// seasonTask being recreated on "id" before "activity" parses into it, and skill data rebuilt
    /// near the end after hero and glyph changes.
    /// </summary>
    public void Update(IDictionary<string, object> data)
    {
        if (data == null)
		{
			return;
		}

		if (data.ContainsKey("id"))
		{
            id = Convert.ToInt32(data["id"]);
            Singleton<MyABTest>.Instance.SetDataSrc(id);

            // A different id than the last login on this device clears per-account caches and
            // starts local record saving for the new id.
            int lastLoginID = PlayerPrefs.GetInt("_last_login_player_id", -1);
            if (lastLoginID != id)
            {
                _has_newbie_shown = false;
                channelChat.Clear();
                privateChat.Clear();
                Singleton<LiveFetcher>.Instance.Reset();
                Singleton<RecordLocalSaver>.Instance.Initial(id.ToString());
            }
            PlayerPrefs.SetInt("_last_login_player_id", id);


            // Rebuilt on every payload with an id, before the activity block below parses season
            // data into it.
            seasonTask = new SeasonTaskModel();
		}

		if (data.ContainsKey("gm"))
		{
            gm = (bool)data["gm"];
		}

		if (data.ContainsKey("country"))
		{			
			country = Convert.ToString(data["country"]);
		}

		if (data.ContainsKey("exp"))
		{
            // Only changes after the initial load can raise level-up notices, so the first load
            // never shows a level-up window.
            if (_has_loaded)
            {
                int oldExp = exp;
                exp = Convert.ToInt32(data["exp"]);
                int oldLv = GetLv(oldExp);
                int newLv = GetLv(exp);
                if (newLv > oldLv)
                {
                    // During an online game the old and new levels are queued for ShowLevelUp to
                    // display later; outside one the window opens at once.
                    if (RoomData.isOnlineGame)
                    {
                        _levelUpRecorder.Add(oldLv);
                        _levelUpRecorder.Add(newLv);
                    }
                    else
                    {
                        showLevelUpWin(oldLv, newLv);
                    }

                    Debug.LogFormat("level from {0} to {1}", oldLv, newLv);

                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.PLAYER_LEVLE_UP, newLv);
                }
            }
            else
            {
                exp = Convert.ToInt32(data["exp"]);
            }
            
		}

        if (data.ContainsKey("score"))
        {
            score = Convert.ToInt32(data["score"]);
        }

        if (data.ContainsKey("charge"))
        {
            charge = Convert.ToInt32(data["charge"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.CHARGE_VALUE_CHANGED);
        }

        if (data.ContainsKey("good"))
        {
            good = Convert.ToInt32(data["good"]);
        }

        if (data.ContainsKey("charm"))
        {
            charm = Convert.ToInt32(data["charm"]);
        }

        // Captured before win and lose change so the first-battle notice fires only on the exact
        // step from 0 to 1 battles.
        int oldBattleNum = battleNum;
        if (data.ContainsKey("win"))
		{
            win = Convert.ToInt32(data["win"]);
            
		}
        
        if (data.ContainsKey("lose"))
		{
            lose = Convert.ToInt32(data["lose"]);
		}

        if (_has_loaded)
        {
            int newBattleNum = battleNum;
            if(oldBattleNum == 0 && newBattleNum == 1)
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.FIRST_BATTLE_OVER);
            }
        }

		if (data.ContainsKey("escape"))
		{
            escape = Convert.ToInt32(data["escape"]);
		}

		if (data.ContainsKey("isNew"))
		{
            isNew = Convert.ToBoolean(data["isNew"]);
		}

		if (data.ContainsKey("createAt"))
		{
            createAt = DataParser.ParseDateTime(data["createAt"]);
		}

        if (data.ContainsKey("doubleGoldTimeAt"))
        {
            doubleGoldTimeAt = DataParser.ParseDateTime(data["doubleGoldTimeAt"]);
        }

        if (data.ContainsKey("doubleExpTimeAt"))
        {
            doubleExpTimeAt = DataParser.ParseDateTime(data["doubleExpTimeAt"]);
        }

        if (data.ContainsKey("checkInLevel"))
        {
            checkInLevel = Convert.ToInt32(data["checkInLevel"]);
        }

        if (data.ContainsKey("checkInAt"))
        {
            checkInAt = DataParser.ParseDateTime(data["checkInAt"]);
        }

        if (data.ContainsKey("totalCheckIn"))
        {
            totalCheckIn = Convert.ToInt32(data["totalCheckIn"]);
        }


        // CURRENT_HERO_CHANGED is sent right away, but skill data is rebuilt only near the end of
        // Update.
        if (data.ContainsKey("currentHero"))
        {
            currentHero = Convert.ToInt32(data["currentHero"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.CURRENT_HERO_CHANGED);
        }

        if (data.ContainsKey("win1v1"))
        {
            win1v1 = Convert.ToInt32(data["win1v1"]);
        }

        if (data.ContainsKey("lose1v1"))
        {
            lose1v1 = Convert.ToInt32(data["lose1v1"]);
        }

        if (data.ContainsKey("win2v2"))
        {
            win2v2 = Convert.ToInt32(data["win2v2"]);
        }

        if (data.ContainsKey("lose2v2"))
        {
            lose2v2 = Convert.ToInt32(data["lose2v2"]);
        }

        // 当前连胜数
        if (data.ContainsKey("curAllWin"))
        {
            curAllWin = Convert.ToInt32(data["curAllWin"]);
        }
        //最大连胜数
        if (data.ContainsKey("maxAllWin"))
        {
            maxAllWin = Convert.ToInt32(data["maxAllWin"]);
        }
        //最大分数
        if (data.ContainsKey("maxScore"))
        {
            maxScore = Convert.ToInt32(data["maxScore"]);
        }

        // 重命名
        if (data.ContainsKey("needRename"))
        {
            needRename = Convert.ToBoolean(data["needRename"]);
        }



        if (data.ContainsKey("heroList"))
		{
            heroList = DataParser.ToObject<Dictionary<int, HeroInfo>>(data["heroList"]);
		}

        

        if (data.ContainsKey("troopSelected"))
        {
            troopSelected = DataParser.ToObject<int[]>(data["troopSelected"]);
            // The raw payload object is stored as text with ToString, so what PlayerPrefs holds
            // depends on that object's string form.
            PlayerPrefs.SetString("offline_troop_array", data["troopSelected"].ToString());
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_SELECT_CHANGED);
        }

        //1.11 share
        if (data.ContainsKey("shareRewards"))
        {
            shareRewards = DataParser.ToObject<ShareRewards>(data["shareRewards"]);
        }

        if (data.ContainsKey("shareLink"))
        {
            shareLink = Convert.ToString(data["shareLink"]);
        }

        if (data.ContainsKey("chestList"))
        {
            chestList = DataParser.ToObject<List<ChestInfo>>(data["chestList"]);
        }

        if (data.ContainsKey("activity"))
        {
            activity = DataParser.ToObject<Dictionary<string, object>>(data["activity"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.ACTIVITY);
            // Activity ids are looked up as the decimal string of the enum value, for example "12"
            // for an enum value of 12.
            if (activity.ContainsKey(((int)ActivityType.ArenaBonusSeason).ToString()))
            {
                arenaBonus.Parse(activity[((int)ActivityType.ArenaBonusSeason).ToString()]);
            }
            if (activity.ContainsKey(((int)ActivityType.Season).ToString()))
            {
                seasonTask.Parse(activity[((int)ActivityType.Season).ToString()]);
            }
        }

        if (data.ContainsKey("arena_activity"))
        {
            arenaBonus.Parse(data["arena_activity"]);
        }

        if (data.ContainsKey("achievement"))
        {
            achievement = DataParser.ToObject<Dictionary<string, object>>(data["achievement"]);
        }

        if (data.ContainsKey("playingRoom"))
        {
            playingRoom = Convert.ToString(data["playingRoom"]);
        }

        if (data.ContainsKey("dailyTask"))
        {
            dailyTask = DataParser.ToObject<DailyTask>(data["dailyTask"]);
        }

        if (data.ContainsKey("dailyChip"))
        {
            dailyChip = DataParser.ToObject<List<int>>(data["dailyChip"]);
        }

        // A "refreshAt" entry starts a fresh DailyTask; every other key overwrites that task's
        // progress array in dailyTask.data, so without refreshAt dailyTask must already exist.
        if (data.ContainsKey("dailyupdate"))
        {
            Dictionary<string, object> partUpdate = DataParser.ToObject<Dictionary<string, object>>(data["dailyupdate"]);
            if (partUpdate.ContainsKey("refreshAt"))
            {
                dailyTask = new DailyTask();
                dailyTask.refreshAt = (DateTime)partUpdate["refreshAt"];
            }
            foreach (var k in partUpdate)
            {
                if (k.Key == "refreshAt")
                {
                    continue;
                }
                dailyTask.data[k.Key] = DataParser.ToObject<int[]>(k.Value);
            }
        }

        if (data.ContainsKey("glyphsSeat"))
        {
            glyphsSeat = DataParser.ToObject<List<int>>(data["glyphsSeat"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_CHANGE);
        }

        // The pages are rebuilt from plain ints into ObscuredInt lists, replacing earlier pages
        // entirely, and the troop page is flagged to redraw.
        if (data.ContainsKey("glyphsList"))
        {
            glyphsList.Clear();
            List<List<int>> list = DataParser.ToObject<List<List<int>>>(data["glyphsList"]);
            for (int i = 0; i < list.Count; i++)
            {
                List<int> sub = list[i];
                var newSub = new List<ObscuredInt>();
                for (int j = 0; j < sub.Count; j++)
                {
                    newSub.Add(sub[j]);
                }
                glyphsList.Add(newSub);

                ObscuredInt.SetNewCryptoKey(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
            }

            TroopArrayPage.glyphs_changed = true;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_CHANGE);
        }

        if (data.ContainsKey("glyphsBag"))
        {
            glyphsBag = DataParser.ToObject<Dictionary<string, int>>(data["glyphsBag"]);
        }

        if (data.ContainsKey("glyphsPage"))
        {
            glyphsPage = Convert.ToInt32(data["glyphsPage"]);
            TroopArrayPage.glyphs_changed = true;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_CHANGE);
        }

        if (data.ContainsKey("exploreNum"))
        {
            exploreNum = Convert.ToInt32(data["exploreNum"]);
        }

        if (data.ContainsKey("exploreRefresh"))
        {
            exploreRefresh = DataParser.ParseDateTime(data["exploreRefresh"]);
        }

        if (data.ContainsKey("exploreFreeAt"))
        {
            exploreFreeAt = DataParser.ParseDateTime(data["exploreFreeAt"]);
        }

        // Merges counts into the existing bag, so glyphsBag must already be loaded for these
        // deltas to apply.
        if (data.ContainsKey("glyphsupdate"))
        {
            var dict = DataParser.ToObject<Dictionary<string, int>>(data["glyphsupdate"]);
            foreach(var pair in dict)
            {
                glyphsBag[pair.Key] = pair.Value;
            }
        }

        // Shuffles the granted glyphs and announces them as reward pairs. Example: [5, 9] becomes
        // "glyphs5", 1, "glyphs9", 1 in shuffled order, sent between RewardWin.BeginListen and
        // StopListen.
        if (data.ContainsKey("glyphs"))
        {
            var glyphs = DataParser.ToObject<List<int>>(data["glyphs"]);
            MyUtils.ListRandom(glyphs);

            RewardWin.BeginListen();
            List<object> rewards = new List<object>();
            for (int i = 0; i < glyphs.Count; i++)
            {
                rewards.Add("glyphs" + glyphs[i]);
                rewards.Add(1);
            }
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GET_REWARD, rewards.ToArray());
            RewardWin.StopListen();
        }

        if (data.ContainsKey("troopsInfo"))
        {
            troopsInfo = DataParser.ToObject<Dictionary<int, TroopInfo>>(data["troopsInfo"]);
        }

        if (data.ContainsKey("levelData"))
        {
            // A full levelData payload rebuilds the map and the last-finished-level-per-stage
            // index from scratch.
            Dictionary<string, Dictionary<string, object>> temp = DataParser.ToObject<Dictionary<string, Dictionary<string, object>>>(data["levelData"]);
            var t_enum = temp.GetEnumerator();
            if (levelData == null)
            {
                levelData = new Dictionary<int, Dictionary<string, object>>();
            }
            levelData.Clear();
            lastFinishedLevelInStage.Clear();
            while (t_enum.MoveNext())
            {
                int levelId = Int32.Parse(t_enum.Current.Key);
                levelData[levelId] = t_enum.Current.Value;
                if (t_enum.Current.Value.ContainsKey("rank"))
                {
                    if (Convert.ToInt32(t_enum.Current.Value["rank"]) > 0)
                    {
                        // The stage is the level id divided by 100 and rounded, so 1203 maps to
                        // stage 12 and 1260 to stage 13. Each stage keeps the highest finished
                        // level id.
                        int stageId = Mathf.RoundToInt(levelId / 100f);
                        if (lastFinishedLevelInStage.ContainsKey(stageId))
                        {
                            if (lastFinishedLevelInStage[stageId] < levelId)
                            {
                                lastFinishedLevelInStage[stageId] = levelId;
                            }
                        }
                        else
                        {
                            lastFinishedLevelInStage[stageId] = levelId;
                        }
                    }
                }
            }

        }

        // The incremental form adds or overwrites single levels and only raises stage maxima, so
        // levelData must already exist.
        if (data.ContainsKey("levelData+"))
        {
            Dictionary<string, Dictionary<string, object>> temp = DataParser.ToObject<Dictionary<string, Dictionary<string, object>>>(data["levelData+"]);
            var t_enum = temp.GetEnumerator();
            while (t_enum.MoveNext())
            {
                int levelId = Int32.Parse(t_enum.Current.Key);
                levelData[levelId] = t_enum.Current.Value;
                if (t_enum.Current.Value.ContainsKey("rank"))
                {
                    if (Convert.ToInt32(t_enum.Current.Value["rank"]) > 0)
                    {
                        int stageId = Mathf.RoundToInt(levelId / 100f);
                        if (lastFinishedLevelInStage.ContainsKey(stageId))
                        {
                            if (lastFinishedLevelInStage[stageId] < levelId)
                            {
                                lastFinishedLevelInStage[stageId] = levelId;
                            }
                        }
                        else
                        {
                            lastFinishedLevelInStage[stageId] = levelId;
                        }
                    }
                }
            }
        }


        //nickname
        if (data.ContainsKey("nickname"))
        {
            // Line breaks are stripped before the name is stored and mirrored into PlayerPrefs
            // through nickname2.
            nickname = Convert.ToString(data["nickname"]).Replace("\n", string.Empty).Replace("\r", string.Empty);
            nickname2 = nickname;
        }

        if (data.ContainsKey("memberAt"))
        {
            memberAt = DataParser.ParseDateTime(data["memberAt"]);
        }

        if (data.ContainsKey("gold"))
        {
            gold = Convert.ToInt32(data["gold"]);
            // Passing _has_loaded lets listeners tell the initial value from a later change.
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GOLD_CHANGED, _has_loaded);
        }

        if (data.ContainsKey("crystal"))
        {
            crystal = Convert.ToInt32(data["crystal"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.CRYSTAL_CHANGED, _has_loaded);
        }

        if (data.ContainsKey("friendsLimit"))
        {
            friendsLimit = Convert.ToInt32(data["friendsLimit"]);

            if (onFriendsInfo != null)
            {
                onFriendsInfo();
            }
        }

        //补充好友信息
        if (data.ContainsKey("friend"))
        {
            if (friendsInfo == null)
            {
                friendsInfo = new Dictionary<int, ServerPlayer>();
            }
            ServerPlayer info = DataParser.ToObject<ServerPlayer>(data["friend"]);
            // An existing friend keeps its local hasMsg flag and its remark when the new data has
            // none, then fires onFriendsInfo; a new friend is added and fires onFriendsChange
            // instead.
            if (friendsInfo.ContainsKey(info.id))
            {
                info.hasMsg = friendsInfo[info.id].hasMsg;
                if (string.IsNullOrEmpty(info.remark))
                {
                    info.remark = friendsInfo[info.id].remark;
                }
                friendsInfo[info.id] = info;
                if (onFriendsInfo != null)
                {
                    onFriendsInfo();
                }
            }
            else
            {
                friendsInfo.Add(info.id, info);
                if (onFriendsChange != null)
                {
                    onFriendsChange.Invoke();
                }
            }
        }

        if (data.ContainsKey("friendRequest"))
        {
            friendRequest = DataParser.ToObject<Dictionary<int, FriendRequestInfo>>(data["friendRequest"]);
            if (onFriendsChange != null)
            {
                onFriendsChange.Invoke();
            }
        }
        //减少friends
        if (data.ContainsKey("friend-"))
        {
            // Removal is tolerant: an unknown id or a missing map still fires onFriendsChange.
            int playerID = Convert.ToInt32(data["friend-"]);

            if (friendsInfo != null && friendsInfo.ContainsKey(playerID))
            {
                friendsInfo.Remove(playerID);
            }

            if (onFriendsChange != null)
            {
                onFriendsChange.Invoke();
            }
        }

        //补充英雄信息
        if (data.ContainsKey("hero"))
        {
            if (heroList == null)
            {
                heroList = new Dictionary<int, HeroInfo>();
            }
            HeroInfo info = DataParser.ToObject<HeroInfo>(data["hero"]);
            // For the current hero, skill data is rebuilt only when the level or the set of
            // equipped uids changes; the incoming info is stored afterwards in every case.
            if (!HasHero(info.id))
            {
            
            }
            else if (currentHero == info.id)
            {
                if (info.level != heroList[info.id].level)
                {
                    heroList[info.id] = info;
                    HeroSkillController.CreateCurrentSkillData();
                }
                else
                {
                    // Compares the old and new non-empty equipment uids as multisets. Old {a, b}
                    // against new {b, a} is the same, while a new uid c, or a leftover old uid,
                    // marks a change.
                    bool same = true;
                    List<string> list = new List<string>();
                    if (heroList[info.id].equip != null)
                    {
                        foreach (var one in heroList[info.id].equip)
                        {
                            if (!String.IsNullOrEmpty(one.Value))
                            {
                                list.Add(one.Value);
                            }
                        }
                    }

                    if (info.equip != null)
                    {
                        foreach (var one in info.equip)
                        {
                            if (!String.IsNullOrEmpty(one.Value))
                            {
                                if (list.Contains(one.Value))
                                {
                                    list.Remove(one.Value);
                                }
                                else
                                {
                                    same = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (same)
                    {
                        same = list.Count == 0;
                    }

                    if (!same)
                    {
                        heroList[info.id] = info;
                        HeroSkillController.CreateCurrentSkillData();
                    }
                }
            }


            heroList[info.id] = info;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.HERO_INFO_CHANGED);
        }

        //补充英雄信息
        if (data.ContainsKey("heros"))
        {
            // Each listed hero replaces or adds its own entry; heroes not in the list stay as they
            // were.
            if (heroList == null)
            {
                heroList = new Dictionary<int, HeroInfo>();
            }
            List<HeroInfo> infoList = DataParser.ToObject<List<HeroInfo>>(data["heros"]);
            for (var i = 0; i != infoList.Count; ++i)
            {
                HeroInfo info = infoList[i];
                heroList[info.id] = info;
            }
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.HERO_INFO_CHANGED);
        }

        //补充troop信息
        if (data.ContainsKey("troop"))
        {
            if (troopsInfo == null)
            {
                troopsInfo = new Dictionary<int, TroopInfo>();
            }
            TroopInfo info = DataParser.ToObject<TroopInfo>(data["troop"]);
            troopsInfo[info.id] = info;
        }

        if (data.ContainsKey("troops"))
        {
            if (troopsInfo == null)
            {
                troopsInfo = new Dictionary<int, TroopInfo>();
            }
            List<TroopInfo> infoList = DataParser.ToObject<List<TroopInfo>>(data["troops"]);
            foreach (TroopInfo info in infoList)
            {
                troopsInfo[info.id] = info;
            }
        }

        if (data.ContainsKey("friendsInfo"))
        {
            friendsInfo = DataParser.ToObject<Dictionary<int, ServerPlayer>>(data["friendsInfo"]);
            // Stored chat history is pulled from ChatRecorder only on the initial load and only
            // when no private chat is cached yet.
            if (!_has_loaded && privateChat.Count == 0)
            {
                foreach (var kv in friendsInfo)
                {
                    List<ChatInfo> list = Singleton<ChatRecorder>.Instance.GetChatRecord(id, kv.Value.id);
                    if(list != null)
                    {
                        privateChat[kv.Value.id] = list;
                    }
                }
            }
            if (onFriendsChange != null)
            {
                onFriendsChange();
            }
        }

        if (data.ContainsKey("updatechest"))
        {
            Dictionary<string, object> partData = DataParser.ToObject<Dictionary<string, object>>(data["updatechest"]);
            // The nested payload must carry a "chestList" entry, which replaces the whole list.
            chestList = DataParser.ToObject<List<ChestInfo>>(partData["chestList"]);
        }

        if (data.ContainsKey("showreward"))
        {
            List<object> rewards = DataParser.ParseReward(data["showreward"]);
            RewardWin.instance.PushReward(rewards);
        }
        if (data.ContainsKey("attachreward"))
        {
            List<object> rewards = DataParser.ParseReward(data["attachreward"]);
            RewardWin.instance.PushReward(rewards);
        }

        if (data.ContainsKey("index"))
        {
            tempInt = Convert.ToInt32(data["index"]);
        }

        if (data.ContainsKey("guildId"))
        {
            guildId = Convert.ToInt32(data["guildId"]);
            // A guild id of 0 or below clears local guild data and sends GUILD_LEAVE; a positive
            // id sends GUILD_UPDATE_ID.
            if (guildId <= 0)
            {
                Singleton<GuildData>.Instance.Reset();
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_LEAVE);
            }
            else
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_UPDATE_ID);
            }
        }

        if (data.ContainsKey("rewardList"))
        {
            rewardList = DataParser.ToObject<List<SystemReward>>(data["rewardList"]);
        }

        if (data.ContainsKey("title"))
        {
            title = Convert.ToInt32(data["title"]);
        }

        if (data.ContainsKey("titleList"))
        {
            titleList = DataParser.ToObject<Dictionary<int, Dictionary<string, object>>>(data["titleList"]);
        }

        if (data.ContainsKey("challenge"))
        {
            challenge = DataParser.ToObject<Dictionary<string, object>>(data["challenge"]);
        }

        if (data.ContainsKey("effect"))
        {
            effect = DataParser.ToObject<Dictionary<string, object>>(data["effect"]);
            // The effect map can carry nested halo, mail and pet data, each of which replaces the
            // matching field.
            if (effect.ContainsKey("halo"))
            {
                haloList = DataParser.ToObject<List<HaloInfo>>(effect["halo"]);
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.HALO_INFO_CHANGED);
            }

            if (effect.ContainsKey("mail"))
            {
                mailFlag = DataParser.ToObject<Dictionary<int, Dictionary<string, bool>>>(effect["mail"]);
            }

            if (effect.ContainsKey("pet"))
            {
                petModule = DataParser.ToObject<PetModule>(effect["pet"]);
            }
        }

        if (data.ContainsKey("mailFlag"))
        {
            mailFlag = DataParser.ToObject<Dictionary<int, Dictionary<string, bool>>>(data["mailFlag"]);
        }

        // These two expiry keys are written into effect, where memberYearDays and memberExDays
        // read them, so effect must already be set.
        if (data.ContainsKey("memberYearAt"))
        {
            DateTime dt = DataParser.ParseDateTime(data["memberYearAt"]);
            effect["memberYearAt"] = dt;
        }

        if (data.ContainsKey("memberExAt"))
        {
            DateTime dt = DataParser.ParseDateTime(data["memberExAt"]);
            effect["memberExAt"] = dt;
        }

        if (data.ContainsKey("haloList"))
        {
            haloList = DataParser.ToObject<List<HaloInfo>>(data["haloList"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.HALO_INFO_CHANGED);
        }

        //timezone offset
        if (data.ContainsKey("tzOffset"))
        {
            tzOffset = Convert.ToInt32(data["tzOffset"]);
        }

        if (data.ContainsKey("package"))
        {
            package = DataParser.ToObject<List<ItemInfo>>(data["package"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.PACKAGE_UPDATE);
        }

        if (data.ContainsKey("items"))
        {
            // Applies package deltas by uid: unknown uids with a positive count are added, known
            // uids with count 0 or less are removed, others are replaced. One notice is then sent
            // per item, chosen by type.
            List<ItemInfo> items = DataParser.ToObject<List<ItemInfo>>(data["items"]);

            for (var i = 0; i < items.Count; i++)
            {
                int findIndex = package.FindIndex(m => m.id == items[i].id);
                if (findIndex < 0)
                {
                    if (items[i].num > 0)
                    {
                        package.Add(items[i]);
                    }
                }
                else
                {
                    if (items[i].num <= 0)
                    {
                        package.RemoveAt(findIndex);
                    }
                    else
                    {
                        package[findIndex] = items[i];
                    }
                }
                // Red packets are matched by type string first, then specific item numbers;
                // anything else falls back to PACKAGE_UPDATE.
                if (items[i].type == "redpacket")
                {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.REDPACKAGE_UPDATE);
                }
                else if (items[i].item == (int)ItemID.GuildSignet)
                {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.SIGNET_CHANGED, _has_loaded);
                }
                else if (items[i].item == (int)ItemID.FriendQuota)
                {
                    if (onFriendsChange != null)
                    {
                        onFriendsChange.Invoke();
                    }
                }
                else if (items[i].item == (int)ItemID.GlyphsDust)
                {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.DUST_CHANGED, _has_loaded);
                }
                else if (items[i].item == (int)ItemID.Energy)
                {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.ENERGY_CHANGED, _has_loaded);
                }
                else if (items[i].item == (int)ItemID.Essence)
                {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.ESSENCE_CHANGED, _has_loaded);
                }
                else if (items[i].item == (int)ItemID.CrystalStone)
                {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.CRYSTAL_STONE_CHANGED, _has_loaded);
                }
                else
                {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.PACKAGE_UPDATE);
                }
            }
        }

        if (data.ContainsKey("formation"))
        {
            formation = DataParser.ToObject<List<Formation>>(data["formation"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.FORMATION_CHANGED);
        }

        if (data.ContainsKey("recordUpdate"))
        {
            recordUpdate = Convert.ToBoolean(data["recordUpdate"]);
        }

        if (data.ContainsKey("record"))
        {
            record = DataParser.ToObject<Dictionary<int, Dictionary<string, object>>>(data["record"]);
            // A full record list clears recordUpdate, which a later "recordUpdate" key can set
            // again.
            Singleton<PlayerData>.Instance.recordUpdate = false;
        }

        if (data.ContainsKey("record+"))
        {
            Dictionary<int, Dictionary<string, object>> list = DataParser.ToObject<Dictionary<int, Dictionary<string, object>>>(data["record+"]);
            // Keeps at most num_battle_record entries, 20 by default, by dropping the lowest key
            // after each insert. Example: with 20 stored and keys 101..120, adding 121 removes
            // 101.
            int maxCnt = Grid.GetGameConfig<int>("num_battle_record", 20);
            var t_enum = list.GetEnumerator();
            while (t_enum.MoveNext())
            {
                record[t_enum.Current.Key] = t_enum.Current.Value;
                if (record.Count > maxCnt)
                {
                    int minKey = int.MaxValue;
                    foreach (var one in record.Keys)
                    {
                        if (one < minKey)
                        {
                            minKey = one;
                        }
                    }
                    record.Remove(minKey);
                }
            }
        }
        
        // Done after heroes, glyph pages and glyph lists are applied so the rebuild sees the final
        // hero and page.
        if (data.ContainsKey("currentHero") || data.ContainsKey("glyphsPage"))
        {
            HeroSkillController.CreateCurrentSkillData();
        }

        if (data.ContainsKey("mentorShip"))
        {
            mentorShip = DataParser.ToObject<MentorShip>(data["mentorShip"]);
        }

        if (data.ContainsKey("mentorTask"))
        {
            // Updates only the task part of mentorShip, so mentorShip must have been set by an
            // earlier payload.
            mentorShip.task = DataParser.ToObject<Dictionary<string, Dictionary<string, int>>>(data["mentorTask"]);
        }

        if (data.ContainsKey("shareNum"))
        {
            shareNum = Convert.ToInt32(data["shareNum"]);
        }

        if (data.ContainsKey("allShareNum"))
        {
            allShareNum = Convert.ToInt32(data["allShareNum"]);
        }

        //atk glyphs
        if (data.ContainsKey("glyphsLimit"))
        {
            glyphsLimit = Convert.ToInt32(data["glyphsLimit"]);
        }

        if (data.ContainsKey("safetyCode"))
        {
            safetyCode = Convert.ToBoolean(data["safetyCode"]);
        }

        if (data.ContainsKey("safetyPass"))
        {
            safetyPass = Convert.ToBoolean(data["safetyPass"]);
        }

        if (data.ContainsKey("fanNum"))
        {
            fanNum = Convert.ToInt32(data["fanNum"]);
        }

        if (data.ContainsKey("followNum"))
        {
            followNum = Convert.ToInt32(data["followNum"]);
        }

        // Fans and follows are merged by id; the plural keys add or refresh many, the single keys
        // one, and the "-" keys remove by id.
        if (data.ContainsKey("fans"))
        {
            List<ServerPlayer> list = DataParser.ToObject<List<ServerPlayer>>(data["fans"]);
            foreach (ServerPlayer one in list)
            {
                fans[one.id] = one;
            }
        }

        if (data.ContainsKey("follows"))
        {
            List<ServerPlayer> list = DataParser.ToObject<List<ServerPlayer>>(data["follows"]);
            foreach (ServerPlayer one in list)
            {
                follows[one.id] = one;
            }
        }

        if (data.ContainsKey("fan"))
        {
            ServerPlayer one = DataParser.ToObject<ServerPlayer>(data["fan"]);
            fans[one.id] = one;
        }

        if (data.ContainsKey("follow"))
        {
            ServerPlayer one = DataParser.ToObject<ServerPlayer>(data["follow"]);
            follows[one.id] = one;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.FOLLOW_INFO_CHANGED);
        }

        if (data.ContainsKey("fan-"))
        {
            int id = Convert.ToInt32(data["fan-"]);
            fans.Remove(id);
        }

        if (data.ContainsKey("follow-"))
        {
            int id = Convert.ToInt32(data["follow-"]);
            follows.Remove(id);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.FOLLOW_INFO_CHANGED);
        }

        if (data.ContainsKey("blacklist"))
        {
            blacklist = DataParser.ToObject<List<BlackPlayer>>(data["blacklist"]);
        }

        // Additions are appended without a duplicate check; removals delete the first entry whose
        // userid matches and fire onFriendsChange only if one was found.
        if (data.ContainsKey("blacklist+"))
        {
            BlackPlayer info = DataParser.ToObject<BlackPlayer>(data["blacklist+"]);
            blacklist.Add(info);
            if (onFriendsChange != null) onFriendsChange();
        }

        if (data.ContainsKey("blacklist-"))
        {
            int player_id = Convert.ToInt32(data["blacklist-"]);
            int ret = blacklist.FindIndex(m => m.userid == player_id);
            if (ret >= 0)
            {
                blacklist.RemoveAt(ret);
                if (onFriendsChange != null) onFriendsChange();
            }
        }

        // Loading counts as complete only after a payload with an id has been fully applied, so
        // the next payload is treated as a change.
        if (data.ContainsKey("id"))
        {
            _has_loaded = true;
        }

        // Fires once per Update call, after every key has been applied.
        if (onChange != null)
        {
            onChange();
        }
    }

    /// <summary>
    /// Holds level pairs queued during online games as old, new, old, new and so on.
    /// </summary>
    List<int> _levelUpRecorder = new List<int>();

    /// <summary>
    /// Opens the level-up window only when the level actually rose.
    /// </summary>
    void showLevelUpWin(int fromLV, int toLV)
    {
        if (fromLV >= toLV)
        {
            return;
        }

        UserLevelUpWin win = MyPage.RootPopUp("UserLevelUpWin").GetComponent<UserLevelUpWin>();
        if (win != null)
        {
            win.Init(fromLV, toLV);
        }
    }

    /// <summary>
    /// Shows a single window spanning the whole queued range, then empties it. Example: queued 3,
    /// 4, 4, 6 shows 3 to 6.
    /// </summary>
    public void ShowLevelUp()
    {
        if (_levelUpRecorder.Count == 0)
        {
            return;
        }
        showLevelUpWin(_levelUpRecorder[0], _levelUpRecorder[_levelUpRecorder.Count - 1]);
        _levelUpRecorder.Clear();
    }

    #region fight
    /// <summary>
    /// Returns null while the socket is disconnected. Otherwise it fills an object from
    /// PlayerSyncData.Obtain with the current hero, halo, pet, page-0 glyphs, equipment and troops;
    /// heroList must contain currentHero and troopSelected must not be null.
    /// </summary>
    public PlayerSyncData CreateSelfSyncData()
    {
        if (!WebSocketClient.instance.IsConnected)
        {
            return null;
        }

        PlayerSyncData syncData = PlayerSyncData.Obtain();
        syncData.playerUserId = id;
        syncData.playerNickName = nickname;
        syncData.heroInfo = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
        syncData.haloInfo = Singleton<PlayerData>.Instance.selectHaloInfo;
        syncData.petInfo = petModule.petInfo;
        syncData.glyphsList = Singleton<PlayerData>.Instance.currentGlyphs;
        syncData.package = Singleton<PlayerData>.Instance.currentHeroEquip;
        syncData.country = country;
        syncData.guildId = guildId;
        syncData.guildName = Singleton<GuildData>.Instance.InGuild ? Singleton<GuildData>.Instance.name : string.Empty;
        syncData.title = showTitle;
        syncData.gold = gold;
        syncData.crystal = crystal;
        HeroInfo curHero = heroList[currentHero];
        syncData.currentHero = curHero.id;
        syncData.heroLv = curHero.level;
        syncData.heroSkillLv = curHero.skillLV;
        syncData.skillTimes = 0;
        syncData.ai = false;
        syncData.heroHrLv = GetHeroHrLevel(currentHero);
        // Copies the troop ids in their selected order before the troop skill switches are
        // initialised.
        foreach (int one in troopSelected)
        {
            syncData.troops.Add(one);
        }

        syncData.InitTroopSkillSwitch();

        return syncData;
    }

    #endregion

    #region blacklist
    public bool InBlacklist(int id)
    {
        // Matches on userid, so one entry is enough to report the player as blocked.
        return blacklist.Find(m => m.userid == id) != null;
    }
    #endregion
}
