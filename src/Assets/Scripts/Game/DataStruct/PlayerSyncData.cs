/*
 * Holds one player's state for a battle and recycles instances through a static pool. The state
 * covers identity, hero and profile fields, the economy (money, income, population), the selected
 * troop, the hero's start position and a troop skill switch. Obtain pops a pooled instance or
 * builds a new one, and Release runs Reset before pushing the instance back. Fields that Reset
 * leaves alone carry over to the next user of a pooled instance; these include ai, pos, position,
 * currentHero, heroHrLv and lastSelectedId. The hp property reads and writes through the boss
 * troop, and the TS methods forward to tsSwitch under this player's id. The network mirror does
 * nothing until PrepareNetPlayer creates it.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// 单个玩家同步数据
/// </summary>
[Serializable]
public class PlayerSyncData : IPoolable
{
    public Troop boss;
    public PetObj pet;
    public int playerUserId;            // 玩家UserdID
    public string playerNickName;       // 玩家昵称
    public HeroInfo heroInfo;
    public HaloInfo haloInfo;
    public PetInfo petInfo;
    public List<int> glyphsList;
    public List<ItemInfo> package;
    public string country;               // 玩家国家
    public int guildId;                  // 玩家行会ID
    public string guildName;             // 玩家行会名字
    public string title;                 // 玩家称号
    public int lv;                       // 玩家等级
    public int win;                      // 玩家胜场数
    public int lose;                     // 玩家败场数
    public int good;                     // 玩家好评数
    public int gold;                     // 玩家现有金币数
    public int crystal;                  // 玩家现有水晶数
    public int morale;                   // 玩家现有士气
    public bool vip;                     // 玩家是否vip
    public int pos;                      // 玩家方位
    public Vector3 position;             // 玩家英雄位置
    public int currentHero;              // 玩家角色
    public int heroLv;                   // 玩家角色等级
    public int heroHrLv;                 // 玩家hr等级
    public int heroSkillLv;              // 玩家角色技能等级
    public List<int> troops = new List<int>();
    public int skillTimes;               // 技能可以使用的次数

    public bool ai;                      // 是否机器人
    public float silenceTime;            // 当前是否被禁言

    public float m_hp;                   // 玩家英雄血量百分比

    public ObscuredInt _money;
    public ObscuredFloat _income;
    public ObscuredInt _population;

    public int selectedId;
    public bool selected = true;
    public float customLimit;
    public int lastSelectedId;

    public TroopSkillSwitch tsSwitch = new TroopSkillSwitch();

    /// <summary>
    /// 获取自己的玩家数据
    /// </summary>
    public static PlayerSyncData self {
        get {
            // Looks up the record keyed by the local account id, and isPlayer treats a null result
            // as the local player not taking part.
            return DFE.instance.GetPlayerSyncData(Singleton<PlayerData>.Instance.id);
        }
    }

    /// <summary>
    /// 正在参加本地游戏
    /// </summary>
    public static bool isPlayer {
        get {
            return self != null && !GamePlayback.IsPlayback();
        }
    }

    /// <summary>
    /// 玩家是否属于左边阵营
    /// </summary>
    public bool isLeft {
        get {
            // Positions 1 and 3 form the left side, and SetPos uses the same split to give those
            // positions a negative x.
            return pos == 1 || pos == 3;
        }
    }

    /// <summary>
    /// 玩家是否活着
    /// </summary>
    public bool isAlive {
        get {
            // Reset writes -1 here, so a cleared or pooled record counts as not alive, while any
            // id of 0 or more, including the int.MaxValue used for AI players, counts as alive.
            return playerUserId >= 0;
        }
    }

    /// <summary>
    /// 玩家血量百分比
    /// </summary>
    public float hp {
        get {
            // The getter also caches the ratio in m_hp; for example boss.hp 300 with maxHp 1200
            // gives 0.25. Once boss is cleared (see SingleGameManager.CheckBossState) it returns
            // 0.
            if (boss != null) {
                m_hp = (float)boss.hp / (float)boss.maxHp;
                return m_hp;
            } else {
                return 0;
            }
        }
        set {
            // The value is a fraction of maxHp, so 0.5 with maxHp 1200 sets the boss to 600; with
            // no boss the value is dropped and m_hp is left unchanged.
            if (boss != null) {
                m_hp = value;
                boss.hp = (ObscuredFloat)(boss.maxHp * value);
            }
        }
    }

    /// <summary>
    /// 玩家金钱数量
    /// </summary>
    public int money {
        get {
            return (int)_money;
        }
        set {
            _money = (ObscuredInt) value;
        }
    }

    /// <summary>
    /// 玩家收入
    /// </summary>
    public float income {
        get {
            return (float)_income;
        }
        set {
            _income = (ObscuredFloat) value;
        }
    }

    /// <summary>
    /// 玩家人口
    /// </summary>
    public int population {
        get {
            return (int)_population;
        }
        set {
            _population = (ObscuredInt) value;
        }
    }

    public int troopOutId {
        get {
            // In Mono_Troop_Mode the unit produced is the one captured at the last round-up, when
            // RoundUp copies selectedId into lastSelectedId, so a new pick takes effect only next
            // round; other modes use the current pick at once.
            if (DFE.instance.gameMode == DFE.GameMode.Mono_Troop_Mode) {
                return lastSelectedId;
            } else {
                return selectedId;
            }
        }
    }

    /// <summary>
    /// 根据出生点，分配初始位置
    /// </summary>
    public void SetPos(int posID, bool is1v1, int arenaLV = 1) {
        pos = posID;
        // As an example, position 2 in a 1v1 with configured distance d ends at (d, 0.7, 0), and
        // position 3 ends at (-d, -0.7, 0). The 7.5 default is replaced by one of the two config
        // lookups either way.
        int direction = (pos == 1 || pos == 3) ? -1 : 1;
        int offsetY = (pos == 1 || pos == 2) ? 1 : -1;
        float offsetX = 7.5f;
        if (is1v1) {
            offsetX = Singleton<BattleFieldConfig>.Instance.GetHeroDistance(BattleFieldConfig.TypeID.battle_1v1);
        } else {
            offsetX = Singleton<BattleFieldConfig>.Instance.GetHeroDistance(BattleFieldConfig.TypeID.battle_2v2);
        }

        position = new Vector3(direction * offsetX, offsetY * 0.7f);
    }

    private PlayerSyncData() {
        // float.MaxValue makes the customLimit clamp in TryCreateUnit a no-op unless a mode sets a
        // lower limit.
        customLimit = float.MaxValue;
    }
    
    /// <summary>
    /// The pool is shared by every caller, and it has no size cap.
    /// </summary>
    private static Stack<PlayerSyncData> _pool = new Stack<PlayerSyncData>();

    public static PlayerSyncData Obtain() {
        // A newly constructed instance has not been through Reset, so its playerUserId is 0 rather
        // than -1 and its heroLv is 0 rather than 1; callers set the fields they need afterwards.
        if (_pool.Count > 0) {
            return _pool.Pop();
        }
        return new PlayerSyncData();
    }
    
    public void Release() {
        // Reset runs before the push, so a pooled instance keeps no references to troops, the pet,
        // info objects or the NetPlayer.
        Reset();
        _pool.Push(this);
    }

    public void Reset() {
        pet = null;
        boss = null;
        money = 0;
        income = 0;
        population = 0;
        selectedId = 0;
        playerUserId = -1;
        playerNickName = string.Empty;
        heroInfo = null;
        haloInfo = null;
        petInfo = null; 
        glyphsList = null;
        package = null;
        country = string.Empty;
        guildId = -1;
        guildName = string.Empty;
        title = string.Empty;
        vip = false;
        selected = true;
        lv = 0;
        win = 0;
        lose = 0;
        good = 0;
        gold = 0;
        crystal = 0;
        skillTimes = 0;
        morale = 0;
        // Hero and skill levels reset to 1 rather than 0, matching the level callers assign to AI
        // heroes.
        heroLv = 1;   
        heroSkillLv = 1;
        silenceTime = 0;
        _netPlayer = null;
        customLimit = float.MaxValue;
        troops.Clear();
        tsSwitch.Reset();
    }

    public void SetData(int money, int income, int population)
    {
        this.money = money;
        this.income = income;
        this.population = population;
    }

    /// <summary>
    /// The lists and info objects are shared with emdata rather than copied. emdata.heroInfo must
    /// be non-null because four fields are read from it, and the player is always placed with 1v1
    /// spacing.
    /// </summary>
    public void CreateFromEmFormationInfo(EmFormationInfo emdata, int pos) {
        playerUserId = emdata.playerUserId;
        playerNickName = emdata.playerNickName;
        heroInfo = emdata.heroInfo;
        haloInfo = emdata.haloInfo;      
        petInfo = emdata.petInfo;
        glyphsList = emdata.glyphsList;
        package = emdata.package;
        country = emdata.country;
        guildId = emdata.guildId;
        guildName = emdata.guildName;
        title = emdata.title;
        currentHero = emdata.heroInfo.id;
        heroLv = emdata.heroInfo.level;
        heroHrLv = emdata.heroInfo.hrLevel;
        heroSkillLv = emdata.heroInfo.skillLV;
        bool is1v1 = true;
        SetPos(pos, is1v1, 1);
    }

    public void InitTroopSkillSwitch() {
        // Builds the switch from the troops list as it stands at this call, so troops must be
        // filled first.
        tsSwitch.Init(troops);
    }

    public void TSAppend(Dictionary<int, TroopSkillRawState> changedData) {
        // Every TS method passes playerUserId, so the id must be set before they are called.
        tsSwitch.Append(playerUserId, changedData);
    }

    public void TSAppend(int troopID, bool isOn , float nextEnableTime) {
        tsSwitch.Append(playerUserId, troopID, isOn, nextEnableTime);
    }

    public void TSTrigger(int troopID) {
        tsSwitch.Trigger(playerUserId, troopID);
    }

    public void TSUpdate(float deltaTime) {
        tsSwitch.Update(playerUserId, deltaTime);
    }
    
    // MARK: - Network

    private NetPlayer _netPlayer;
    public NetPlayer netPlayer {
        get {
            return _netPlayer;
        }
    }
    public void PrepareNetPlayer() {
        // The NetPlayer is created once and reused on later calls; Refresh and Update skip
        // silently until it exists.
        if (_netPlayer == null) {
            _netPlayer = new NetPlayer();
        }
    }

    public void RefreshNetPlayer() {
        if (_netPlayer != null) {
            // Pushes the current id and the unwrapped economy values into the network mirror.
            _netPlayer.Refresh(playerUserId, (int)_money, (float)_income, (int)_population);
        }
    }

    public void UpdateNetPlayer() {
        if (_netPlayer != null) {
            _netPlayer.Update();
        }
    }

}
