/*
 * Runs the local side of single-player and PVE battles. Each start method clears DFE's sync data,
 * builds the human and AI PlayerSyncData records, registers them in DFE's player dictionary,
 * starts the game, creates each hero and then snapshots each boss's net id. While the component is
 * enabled, Update counts down to round-ups that pay income, refill population and let AI
 * strategies react. Every 0.08s it also tries to spawn each player's selected troop if money and
 * population allow. StartEmbattleLevels only records the entry and hands off to DFE, without
 * enabling this component.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class SingleGameManager : MonoBehaviour
{
    private static SingleGameManager _instance;
    public static SingleGameManager instance
    {
        get
        {
            if (_instance == null)
            {
                // The instance is found in the scene on first use and is null if none exists.
                _instance = FindObjectOfType<SingleGameManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Next unit id for troops spawned by TryCreateUnit; each start method sets it to the number of
    /// heroes it created (2 or 3) so spawned ids follow the hero ids 0, 1 and 2.
    /// </summary>
    private int netId = 0;

    private float cdTime = 0.08f;

    /// <summary>
    /// Seconds left until the next round-up, set to 6 at each start and to 30.99 after every
    /// round-up.
    /// </summary>
    private float gameTime = 5.0f;

    private bool useAI = true;

    private Dictionary<int, StrategyBase> strategyDic = new Dictionary<int, StrategyBase>();

    private Dictionary<int, int> bossIDDic = new Dictionary<int, int>();

    void Start()
    {
        // Starts disabled so Update does nothing until a start method enables the component.
        this.enabled = false;
    }

    void Update()
    {
        if (!DFE.instance.gameRunning) {
            return;
        }
        gameTime -= Time.deltaTime;
        if (gameTime <= 0)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.BATTLE_ROUND_UP);
            // The new countdown is written to DFE as well, and every registered player, human or
            // AI, gets RoundUp.
            DFE.instance.gameTime = gameTime = 30.99f;
            foreach (var v in DFE.instance.playerSyncDataDic)
            {
                RoundUp(v.Value);
            }
        }

        // While the cooldown runs, spawning is skipped but the round countdown above still
        // advances. A spawn happens on the first frame after cdTime has reached zero.
        if (cdTime > 0) {
            cdTime -= Time.deltaTime;
            return;
        }

        // Clearing dead or replaced bosses first makes their hp read 0, so TryCreateUnit skips
        // those players.
        CheckBossState();
        foreach(var v in DFE.instance.playerSyncDataDic)
        {
            TryCreateUnit(v.Value);
        }
        cdTime = 0.08f;
    }

    /// <summary>
    /// 设置是否启用AI
    /// </summary>
    public void EnableAI(bool b)
    {
        useAI = b;
    }

    private SingleGameData _prepareGameData(int roomType) {
        // Falls back to built-in values when the config has no entry; room types other than 1 to 4
        // get the same values as room 2.
        SingleGameData data = Singleton<PVEConfig>.Instance.GetSingleGameData(roomType); ;
        if (data == null) {
            if (roomType == 1) {
                data = new SingleGameData(600, 80, 550, 80);
            } else if (roomType == 2) {
                data = new SingleGameData(600, 80, 650, 80);
            } else if (roomType == 3)  {
                data = new SingleGameData(600, 80, 850, 80);
            } else if (roomType == 4) {
                data = new SingleGameData(600, 80, 1100, 80);
            } else {
                data = new SingleGameData(600, 80, 650, 80);
            }
        }
        return data;
    }

    public void StartNetSingleGame(int roomType) {
        Singleton<PveEntranceRecord>.Instance.RecordEnter(roomType);
        strategyDic.Clear();
        this.enabled = true;
        useAI = true;
        DFE.instance.ClearSyncData();
        DFE.instance.gameTime = gameTime = 6f;
        SingleGameData singleGameData = _prepareGameData(roomType);

        //左边玩家数据
        PlayerSyncData comdata = Singleton<PlayerData>.Instance.CreateSelfSyncData();
        comdata.playerUserId = Singleton<PlayerData>.Instance.id;
        comdata.playerNickName = Singleton<PlayerData>.Instance.nickname;
        comdata.currentHero = Singleton<PlayerData>.Instance.currentHero;
        comdata.title = Singleton<PlayerData>.Instance.showTitle;
        comdata.heroLv = Singleton<PlayerData>.Instance.GetHeroLevel(comdata.currentHero);
        comdata.SetData(0, singleGameData.income, singleGameData.population);
        comdata.SetPos(1, true);
        comdata.country = Singleton<PlayerData>.Instance.country;
        comdata.heroSkillLv = Singleton<PlayerData>.Instance.GetHeroSkillLevel(comdata.currentHero);
        comdata.petInfo = Singleton<PlayerData>.Instance.petModule.petInfo;

        // 右边玩家数据
        PlayerSyncData playerdata = PlayerSyncData.Obtain();
        // int.MaxValue keeps the AI apart from the human as the key in both DFE's player
        // dictionary and strategyDic.
        playerdata.playerUserId = int.MaxValue;
        playerdata.playerNickName = Localization.Get("mode" + roomType);
        playerdata.currentHero = 1001;
        playerdata.heroLv = 1;
        playerdata.heroSkillLv = 1;
        playerdata.SetPos(2, true);
        playerdata.country = Singleton<PlayerData>.Instance.country;
        playerdata.InitTroopSkillSwitch();  // 允许全部兵种切换
        playerdata.ai = true;
        // The strategy is keyed by the same id that RoundUp uses for its lookup; the human player
        // has no entry.
        this.strategyDic[playerdata.playerUserId] = new SimpleStrategy(GlobalConfig.DEFAULT_TROOP_SELECTED);
        playerdata.SetData(0, singleGameData.com_income, singleGameData.com_population);
        
        // 把上面的初始值放到Sync Dictionary
        DFE.instance.playerSyncDataDic[comdata.playerUserId] = comdata;
        DFE.instance.playerSyncDataDic[playerdata.playerUserId] = playerdata;

        // Random.Range with ints excludes the upper bound, so this picks 1 to 4, while the other
        // starts pick 1 to 3.
        DFE.instance.StartGame(roomType,0, Random.Range(1, 5));

        DFE.instance.CreateUnit(comdata, 0, comdata.currentHero);
        DFE.instance.CreateUnit(playerdata, 1, playerdata.currentHero);

        netId = 2;

        // Runs last because it reads boss.netId from every registered player, so each hero must
        // already exist.
        RecordBossID();
    }

    public void StartHalloweenGame(HalloweenData levelData) {
        Singleton<PveEntranceRecord>.Instance.RecordEnter(levelData);
        strategyDic.Clear();
        levelData.enemyHero1.RefreshData();
        levelData.enemyHero2.RefreshData();

        this.enabled = true;
        useAI = true;
        DFE.instance.ClearSyncData();
        DFE.instance.gameTime = gameTime = 6f;

        //左边玩家数据
        PlayerSyncData comdata = Singleton<PlayerData>.Instance.CreateSelfSyncData();
        comdata.SetData(0, (int)levelData.income, (int)levelData.population);
        comdata.SetPos(1, true);
        // Only the Halloween mode lowers customLimit for the human player, capping the income that
        // TryCreateUnit can reach.
        comdata.customLimit = (int)levelData.incomeLimit;
        comdata.InitTroopSkillSwitch();

        // 右边玩家数据1
        PlayerSyncData eplayerdata1 = PlayerSyncData.Obtain();
        eplayerdata1.playerUserId = int.MaxValue;
        eplayerdata1.playerNickName = Localization.Get("Computer");
        eplayerdata1.currentHero = (int)levelData.enemyHero1.info.id;
        eplayerdata1.heroLv = 1;
        eplayerdata1.heroSkillLv = 1;
        eplayerdata1.SetPos(2, true);
        eplayerdata1.InitTroopSkillSwitch();
        eplayerdata1.ai = true;

        eplayerdata1.customLimit = (int)levelData.enemyIncomeLimit1;
        eplayerdata1.SetData(0, (int)levelData.enemyIncome1, (int)levelData.enemyPopulation1);
        this.strategyDic[eplayerdata1.playerUserId] = new NormalStrategy(levelData.enemyTroop1);

        //右边玩家数据2
        PlayerSyncData eplayerdata2 = PlayerSyncData.Obtain();
        // The second AI needs its own key, one below the first AI's int.MaxValue, for both
        // dictionaries.
        eplayerdata2.playerUserId = 2147483646;
        eplayerdata2.playerNickName = Localization.Get("Computer");
        eplayerdata2.currentHero = (int)levelData.enemyHero2.info.id;
        eplayerdata2.heroLv = 1;
        eplayerdata2.heroSkillLv = 1;
        // Position 4 is on the right side, below position 2.
        eplayerdata2.SetPos(4, true);
        eplayerdata2.InitTroopSkillSwitch();
        eplayerdata2.ai = true;

        eplayerdata2.SetData(0, (int)levelData.enemyIncome2, (int)levelData.enemyPopulation2);
        eplayerdata2.customLimit = (int)levelData.enemyIncomeLimit2;
        this.strategyDic[eplayerdata2.playerUserId] = new NormalStrategy(levelData.enemyTroop2);

        // 把上面的初始值放到Sync Dictionary
        DFE.instance.playerSyncDataDic[comdata.playerUserId] = comdata;
        DFE.instance.playerSyncDataDic[eplayerdata1.playerUserId] = eplayerdata1;
        DFE.instance.playerSyncDataDic[eplayerdata2.playerUserId] = eplayerdata2;
        // Derives the scene from the level id; for example levelID -23 becomes 23 and then 3.
        int level = (-(int)levelData.levelID) % 10;
        DFE.instance.StartGame(level, 0, Random.Range(1, 4));

        DFE.instance.CreateUnit(comdata, 0, comdata.currentHero);
        DFE.instance.CreateUnit(eplayerdata1.playerUserId, 1, levelData.enemyHero1.info);
        DFE.instance.CreateUnit(eplayerdata2.playerUserId, 2, levelData.enemyHero2.info);
        netId = 3;

        RecordBossID();
    }

    public void StartSingleGame(int roomType) {
        Singleton<PveEntranceRecord>.Instance.RecordEnter(roomType);
        strategyDic.Clear();
        // 使用缓存好的数据
        this.enabled = true;
        useAI = true;
        SingleGameData singleGameData = _prepareGameData(roomType);
        DFE.instance.ClearSyncData();
        DFE.instance.gameTime = gameTime = 6f;

        //左边玩家数据
        PlayerSyncData comdata = PlayerSyncData.Obtain();
        // Offline the human uses id 0 and no pet; when connected it uses the account id and the
        // account's pet.
        comdata.playerUserId = WebSocketClient.instance.IsConnected ? Singleton<PlayerData>.Instance.id : 0;
        comdata.playerNickName = Localization.Get("player");
        comdata.SetData(0, singleGameData.income, singleGameData.population);
        comdata.currentHero = 1001;
        comdata.heroSkillLv = 1;
        comdata.petInfo = WebSocketClient.instance.IsConnected ? Singleton<PlayerData>.Instance.petModule.petInfo : null;
        comdata.heroLv = 1;
        comdata.SetPos(1, true);
        comdata.InitTroopSkillSwitch();
        
        // 右边玩家数据
        PlayerSyncData playerdata = PlayerSyncData.Obtain();
        playerdata.playerUserId = int.MaxValue;
        playerdata.playerNickName = Localization.Get("mode" + roomType);
        playerdata.currentHero = 1001;
        playerdata.heroLv = 1;
        playerdata.heroSkillLv = 1;
        playerdata.SetPos(2, true);
        playerdata.ai = true;
        playerdata.InitTroopSkillSwitch();  // 允许全部兵种切换
        this.strategyDic[playerdata.playerUserId] = new SimpleStrategy(GlobalConfig.DEFAULT_TROOP_SELECTED);
        playerdata.SetData(0, singleGameData.com_income, singleGameData.com_population);
        
        // 把上面的初始值放到Sync Dictionary
        DFE.instance.playerSyncDataDic[comdata.playerUserId] = comdata;
        DFE.instance.playerSyncDataDic[playerdata.playerUserId] = playerdata;

        DFE.instance.StartGame(roomType, 0, Random.Range(1, 4));

        DFE.instance.CreateUnit(comdata, 0, comdata.currentHero);
        DFE.instance.CreateUnit(playerdata, 1, playerdata.currentHero);

        netId = 2;

        RecordBossID();
    }

    public void StartEmbattleLevels(int levelID) {
        // Recorded under room type 100 with the level, so Restart takes the embattle branch.
        Singleton<PveEntranceRecord>.Instance.RecordEnter(100, levelID);
        DFE.instance.LevelID = levelID;
        DFE.instance.StartGame(100, 4, Random.Range(1, 5));
    }

    public void TryCreateUnit(PlayerSyncData player) {
        // A player with no boss, or a dead one, never spawns.
        if (player.hp <= 0) {
            return;
        }
        if (!player.selected) {
            return;
        }
        EnetityInfo data = Grid.GetBattleEnetityInfo(player.playerUserId, player.troopOutId, 1);

        // Both costs are checked before anything is deducted; for example money 50 against a cost
        // of 60 returns with nothing spent.
        if ((player.money - (int)data.cost < 0)) {
            return;
        }
        if ((player.population - (int)data.population < 0)) {
            return;
        }
        player.money -= (int)data.cost;
        player.population -= (int)data.population;
        // Each spawn raises income by the unit's income, clamped first by DFE's limit and then by
        // customLimit. For example 80 + 10 with limits 200 and 85 gives 85.
        player.income = Mathf.Min(player.income + (float)data.income, DFE.instance.incomeLimit);
        player.income = Mathf.Min(player.income, player.customLimit);
        DFE.instance.CreateUnit(player, netId, player.troopOutId);
        // The id advances only when a unit is actually created.
        netId++;
    }

    public void RoundUp(PlayerSyncData player) {
        CheckBossState();
        // Snapshots the pick that troopOutId uses in Mono_Troop_Mode for the coming round.
        player.lastSelectedId = player.selectedId;
        // Income is truncated when paid, so an income of 80.6 adds 80. Population is reset to the
        // limit rather than added to.
        player.money += (int)player.income;
        player.population = DFE.instance.populationLimit;
        if (useAI) {
            if (strategyDic.ContainsKey(player.playerUserId))
                strategyDic[player.playerUserId].OnRoundUp(player);
        }
    }

    private void RecordBossID() {
        // The snapshot keys each player's id to its hero's netId at game start; a non-null entry
        // with no boss would throw here.
        bossIDDic.Clear();
        foreach (var item in DFE.instance.playerSyncDataDic) {
            if (item.Value == null) {
                continue;
            }
            bossIDDic[item.Key] = (int)item.Value.boss.netId;
        }
    }

    private void CheckBossState() {
        foreach (var item in DFE.instance.playerSyncDataDic) {
            if (item.Value == null) {
                continue;
            }
            if (item.Value.boss == null) {
                continue;
            }
            if (!bossIDDic.ContainsKey(item.Value.playerUserId)) {
                continue;
            }
            // Clears the boss reference when the troop has died or now carries a different netId
            // from the one recorded, so hp reads 0 from then on.
            if (!item.Value.boss.isAlive || (int)item.Value.boss.netId != bossIDDic[item.Value.playerUserId]) {
                item.Value.boss = null;
            }
        }
    }
}
