/*
 * Runs the battle scene as a single scene object: it starts, pauses, ends and resets a match,
 * builds troop units from player sync data, and decides who wins. Room and game-mode values enter
 * through StartGame (from a room join or a direct call), StartEmbattleGame or StartEmbattleRecord.
 * Those calls clear old units, load terrain, rebuild hero skill data and then spawn units through
 * CreateUnit, which puts each troop into teamA or teamB. While a match runs, Update counts
 * gameTime down on wall-clock time and ticks each player's sync data. Unit deaths reach EntityDie,
 * which may call GameOver; that starts the ResultPage coroutine, which raises onGameResult once
 * the match settles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class DFE : MonoBehaviour
{
    /// <summary>
    /// Seconds in a round; StartGame copies it into RoundTime.
    /// </summary>
    public const float ROUNT_TIME = 30.99f;
    /// <summary>
    /// Half of ROUNT_TIME (30.99 / 2 = 15.495); Update compares gameTime against it to decide when
    /// the cheer sound plays.
    /// </summary>
    public const float ROUNT_TIME_HAlF = 15.495f;
    
    /// <summary>
    /// Values are not contiguous, and StartGame casts a raw int into this type, so the numbers must
    /// match the ones the room data sends.
    /// </summary>
    public enum GameMode
    {
        Normal_Mode = 0,
        Mono_Troop_Mode = 1,
        Embattle_Mode = 3,
        Embattle_Prepare = 4,
        Manual_Mode = 11,
    }

    /// <summary>
    /// editMode-style checks compare against these numbers: IsSingleMode treats every value up to 4
    /// (Preview and Difficult_1 to Difficult_4) as single play, and embattleLevels treats 100 and
    /// above as embattle levels.
    /// </summary>
    public enum RoomType
    {
        Preview = -100,
        Difficult_1 = 1,
        Difficult_2 = 2,
        Difficult_3 = 3,
        Difficult_4 = 4,
        Matching_Game = 5,
        Private_Game = 6,
        Recruit_Test = 7,

        Newhand_Game = 8,
        Challenge_Game = 10,

        GVG_Formation = 20,
        GVG_Record = 21,
        GVG_Embattle = 22,

        Embattle_Level = 100,
    }

    /// <summary>
    /// Income cap; StartGame sets it to 0 in edit mode and LeaveGame restores 8000.
    /// </summary>
    public int incomeLimit = 8000;
    public int populationLimit = 80;
    public float RoundTime = ROUNT_TIME;
    /// <summary>
    /// Countdown in seconds; Update lowers it and clamps it at 0, and CorrectGameTime sets it.
    /// </summary>
    public float gameTime = 5;
    public bool _gameRunning = false;
    /// <summary>
    /// Seconds of wall-clock time added up while the game runs; the countdown ticks in Update stay
    /// silent until it passes 10.
    /// </summary>
    public float gametimeSinceStartup = 0;
    public int terrainId = 1;
    public RoomType roomType = RoomType.Difficult_1;
    public List<Troop> teamA = new List<Troop>();
    public List<Troop> teamB = new List<Troop>();
    public bool cheerSFXFlag = false;
    /// <summary>
    /// Keyed by player user id, as StartEmbattleRecord stores entries under playerUserId.
    /// </summary>
    public Dictionary<int, PlayerSyncData> playerSyncDataDic = new Dictionary<int, PlayerSyncData>();

    private static DFE _instance;
    private GameMode _gameMode = GameMode.Normal_Mode;

    /// <summary>
    /// DateTime ticks read at the last countdown step; Update measures each frame's elapsed time
    /// from it.
    /// </summary>
    private long _lastSystemTime = 0;

    public event Action onGameStart;
    public event Action onGameResult;
    public event Action<int> onTroopDie;
    public event Action<int, int> onTroopUpdateCustomNum;
    public event Action<bool> onLeaveGame;
    public event Action<int> onTroopRevive;
    public event Action onClearUIRecord;
    public event Action onRecordUIPage;
    public event Action<int, bool> onTroopHint;

    public bool gameRunning
    {
        // Reports false during Embattle_Prepare even when _gameRunning is set, so Update does not
        // run the countdown while a formation is being edited.
        get { return _gameRunning && gameMode != GameMode.Embattle_Prepare; }
    }

    public bool editMode
    {
        get { return gameMode == GameMode.Embattle_Prepare; }
    }

    public bool emMode
    {
        get { return gameMode == GameMode.Embattle_Prepare || gameMode == GameMode.Embattle_Mode; }
    }

    public bool viewMode
    {
        // Returns false in every case.
        get { return false; }
    }

    public bool liveMode
    {
        // True only for an online game where this client is not a room player and is watching a
        // target whose id is above 0.
        get { return RoomData.isOnlineGame && !RoomData.isRoomPlayer && Singleton<RoomData>.Instance.look_target_id > 0; }
    }

    public bool embattleLevels
    {
        get { return (int)roomType >= (int)RoomType.Embattle_Level; }
    }

    public bool embattleFormation
    {
        get { return roomType == RoomType.GVG_Formation; }
    }

    public bool embattleBattle
    {
        get { return roomType == RoomType.GVG_Embattle; }
    }

    public bool isMatching
    {
        get { return roomType == RoomType.Matching_Game; }
    }

    public bool IsSingleMode()
    {
        // The cast compares the enum's number, so Preview (-100) also counts as single mode, as
        // does either embattle game mode whatever the room type is.
        return (int)roomType <= 4  || emMode;
    }

    public static DFE instance
    {
        // Looks the object up with FindObjectOfType on first use and caches it; until a DFE exists
        // in the scene this returns null.
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DFE>();
            }

            return _instance;
        }
    }

    public GameMode gameMode
    {
        get { return _gameMode; }
        // Only a real change is stored and broadcast, so setting the same mode twice sends
        // GAME_MODE_CHANGED once.
        set
        {
            if (_gameMode == value)
                return;

            _gameMode = value;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GAME_MODE_CHANGED, value);
        }
    }

    public ManorInfo LevelManor;
    public int LevelID;



    /// <summary>
    /// Resets the reference time along with the countdown, so the next Update measures only the
    /// time since this call and not the gap since the last frame that ran.
    /// </summary>
    public void CorrectGameTime(float _time)
    {
        this.gameTime = _time;
        this._lastSystemTime = DateTime.Now.Ticks;
    }



    public void SetMaxIncome(int value)
    {
        incomeLimit = value;
    }

    /// <summary>
    /// Subscribes to room joins so that joining a room starts a match through OnJoinRoom.
    /// </summary>
    void Awake()
    {
        RoomClient.instance.onJoinRoom += OnJoinRoom;
    }

    void Start()
    {
        Singleton<TilemapManager>.Instance.Initial();
    }

    /// <summary>
    /// The countdown uses DateTime rather than Unity time, so it ignores Time.timeScale: the 0.2
    /// slow motion set by GameOver does not slow it.
    /// </summary>
    void Update()
    {
        if (!gameRunning)
            return;

        long tick = DateTime.Now.Ticks;
        long dt = tick - _lastSystemTime;
        // DateTime ticks are 100 ns, so 10,000,000 make a second; for example 166,667 ticks become
        // about 0.0167 s.
        float dtf = dt / 10000000f;
        _lastSystemTime = DateTime.Now.Ticks;

        float _gtime = gameTime;

        gameTime -= dtf;
        gameTime = gameTime < 0 ? 0 : gameTime;
        gametimeSinceStartup += dtf;

        // Each block fires on the frame where gameTime crosses a whole second between 5 and 1; for
        // example going from 5.02 to 4.98 plays one tick. A frame that spans several seconds fires
        // several blocks at once.
        if ((gameTime <= 5) && 5 < _gtime && (gametimeSinceStartup > 10))
        {
            SoundManager.PlaySFX("Sounds/sfx/timer");
        }
        if ((gameTime <= 4) && 4 < _gtime && (gametimeSinceStartup > 10))
        {
            SoundManager.PlaySFX("Sounds/sfx/timer");
        }
        if ((gameTime <= 3) && 3 < _gtime && (gametimeSinceStartup > 10))
        {
            SoundManager.PlaySFX("Sounds/sfx/timer");
        }
        if ((gameTime <= 2) && 2 < _gtime && (gametimeSinceStartup > 10))
        {
            SoundManager.PlaySFX("Sounds/sfx/timer");
        }
        if ((gameTime <= 1) && 1 < _gtime && (gametimeSinceStartup > 10))
        {
            SoundManager.PlaySFX("Sounds/sfx/timer");
        }

        // The cheer is armed while 2 < gameTime <= 6 and plays on a later frame where gameTime is
        // at least ROUNT_TIME_HAlF. Inside Update gameTime only falls, so this needs gameTime to
        // be raised from outside, such as by CorrectGameTime.
        if (gameTime <= 6 && 2 < gameTime)
        {
            cheerSFXFlag = true;
        }

        if (cheerSFXFlag && gameTime >= ROUNT_TIME_HAlF)
        {
            SoundManager.PlaySFX("Sounds/sfx/cheer");
            cheerSFXFlag = false;
        }

        foreach (KeyValuePair<int, PlayerSyncData> pair in playerSyncDataDic)
        {
            // Player sync data advances on Unity's scaled frame time, unlike the countdown above.
            pair.Value.TSUpdate(Time.deltaTime);
        }

        Singleton<Game.MoveSystem.MoveSystem>.Instance.Test();
    }

    void OnApplicationPause(bool pause)
    {
        // When the app goes to the background mid-game, this client asks the room to change its
        // master.
        if (pause && instance.gameRunning)
        {
            RoomClient.instance.ChangeMaster();
        }
    }

    void LateUpdate()
    {
        // Runs every frame, whether or not a game is running.
        Singleton<EmbattleRecorder>.Instance.OnUpdateGame();
    }

    void OnJoinRoom()
    {
        RoomData rd = Singleton<RoomData>.Instance;

        // A join that arrives while a match is already running is ignored, so the current match is
        // not restarted.
        if (gameRunning)
            return;

        StartGame(rd.type, rd.mode, rd.terrain);

        // The game time manager is reset only after StartGame has run.
        Singleton<Game.GTime.GameTimeMgr>.Instance.Reset();
    }

    /// <summary>
    /// The roomType parameter hides the field of the same name, so the Preview check near the end
    /// reads the value passed in.
    /// </summary>
    public void StartGame(int roomType, int gameMode, int terrainId)
    {
        _ppm_record_flag = false;

        // The mode is set first, because editMode and IsSingleMode below read it.
        this.gameMode = (GameMode)gameMode;
        this.roomType = (RoomType)roomType;

        // Old units are cleared before any new ones are created.
        RemoveTroops();

        if (!editMode)
        {
            Singleton<Game.MoveSystem.MoveSystem>.Instance.StartSimulate();
        }

        MonoSingleton<SkillRangeMgr>.Instance.Hide();
        GameCamera.instance.gameObject.SetActive(true);
        GameCamera.instance.Reset();

        _gameRunning = true;

        RoundTime = ROUNT_TIME;
        // Sets the countdown to 6 seconds and resets the reference time, so the first Update does
        // not measure from a stale or zero tick.
        CorrectGameTime(6);

        // gametimeSinceStartup is cleared only when there is no connection or the game is offline;
        // a connected online game keeps adding to its value.
        if (!WebSocketClient.instance.IsConnected || !RoomData.isOnlineGame)
            this.gametimeSinceStartup = 0;

        this.terrainId = terrainId;
        // Maps terrain ids onto three terrain types: 1→0, 2→1, 3→2, then 4→0 again.
        Singleton<TilemapManager>.Instance.LoadTerrain((TerrainType)((this.terrainId - 1) % 3));

        if (IsSingleMode())
        {
            // The speed-hack checker is turned on only when the game config value
            // speed_hack_checker equals 1; the default is 0 (off).
            int sh = Grid.GetGameConfig<int>("speed_hack_checker", 0);
            bool enable = sh == 1;
            SpeedHackDectecting.DectectEnable(enable);
        }

        if (editMode)
        {
            Singleton<EmbattleData>.Instance.PrepareGame();
            SetMaxIncome(0);
        }

        foreach (PlayerSyncData psd in playerSyncDataDic.Values)
        {
            // Each pet is created only after the sync data exists, and Try2CreatePet returns null
            // for players without a pet.
            psd.pet = Try2CreatePet(psd);
        }

        #region 技能系统

        // Skill data is rebuilt before any unit is created, because CreateUnit reads skill and
        // glyph effects from HeroSkillController.
        HeroSkillController.ReleaseSkillData();
        HeroSkillController.CreateSkillData();

        #endregion

        if (editMode)
        {
            // Edit-mode units are spawned after the skill data is ready.
            createEmbattleUnits();
        }

        if (WebSocketClient.instance.IsConnected && IsSingleMode())
        {
            if (null != onRecordUIPage) onRecordUIPage();
        }
        else
        {
            if (null != onClearUIRecord) onClearUIRecord();
        }

        // 预览模式下不切战斗ui。
        if (roomType != (int)RoomType.Preview)
        {
            // Runs only when the roomType argument is not Preview.
            HUD.instance.GotoGame();
            if ( null != onGameStart ) onGameStart();
        }

        // Stops any coroutine still running, such as a ResultPage left over from an earlier match.
        StopAllCoroutines();
    }

    public void StartEmbattleGame()
    {
        // Only valid from the edit (prepare) state; in any other mode the call does nothing.
        if (!editMode)
            return;

        Singleton<Game.MoveSystem.MoveSystem>.Instance.StartSimulate();
        gameMode = GameMode.Embattle_Mode;
        // Both counters go to 0 here without resetting the reference time, so the countdown is not
        // used in this mode.
        gameTime = 0;
        this.gametimeSinceStartup = 0;

        Singleton<EmbattleRecorder>.Instance.OnStartGame();

        // Saves both sides' formations, true and false, before the notification goes out.
        Singleton<EmbattleData>.Instance.SaveToOldList(true);
        Singleton<EmbattleData>.Instance.SaveToOldList(false);

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_GAME_START);
    }

    /// <summary>
    /// Replays a recorded embattle between two serialized formations; it does not call StartGame,
    /// so it sets the running flag, the mode and the room type itself.
    /// </summary>
    public void StartEmbattleRecord(string lData, string rData)
    {
        GameCamera.instance.Reset();

        _gameRunning = true;
        gameTime = 0;
        this.gametimeSinceStartup = 0;
        gameMode = GameMode.Embattle_Mode;
        roomType = RoomType.GVG_Record;

        Singleton<TilemapManager>.Instance.LoadRandomTerrain();

        EmFormationInfo lInfo = DataParser.DeserializeObject<EmFormationInfo>(lData);
        EmFormationInfo rInfo = DataParser.DeserializeObject<EmFormationInfo>(rData);

        var ldl = EmbattleConfig.ParseLevelData(lInfo.data);
        var dll = EmbattleConfig.ParseLevelData(rInfo.data);

        // Existing sync data and pets are released before the two sides are rebuilt, one at
        // position 1 and one at position 2.
        ClearSyncData();
        PlayerSyncData lsyncData = PlayerSyncData.Obtain();
        lsyncData.CreateFromEmFormationInfo(lInfo, 1);
        lsyncData.InitTroopSkillSwitch();
        lsyncData.pet = Try2CreatePet(lsyncData);
        instance.playerSyncDataDic[lsyncData.playerUserId] = lsyncData;

        PlayerSyncData rsyncData = PlayerSyncData.Obtain();
        rsyncData.CreateFromEmFormationInfo(rInfo, 2);
        rsyncData.InitTroopSkillSwitch();
        rsyncData.pet = Try2CreatePet(rsyncData);
        instance.playerSyncDataDic[rsyncData.playerUserId] = rsyncData;
        // The left units get netIds counting up from 1 and the right units from 10001, so the two
        // sides' ids do not overlap.
        _createEmbattleUnits(lsyncData, ldl.levelData, true, 1);
        _createEmbattleUnits(rsyncData, dll.levelData, false, 10001);

        int lHeroId = 0;
        int rHeroId = 0;

        // The bosses take netIds 0 and 10000, just below each side's unit range.
        lsyncData.boss = instance.CreateUnit(lsyncData, lHeroId, lsyncData.currentHero);
        lsyncData.boss.faceDirection = -1;
        rsyncData.boss = instance.CreateUnit(rsyncData, rHeroId + 10000, rsyncData.currentHero);
        rsyncData.boss.faceDirection = -1;

        if (null != onRecordUIPage) onRecordUIPage();
        HUD.instance.GotoGame();


        StopAllCoroutines();

        // onGameStart fires last, after the HUD has switched to the game view.
        if (null != onGameStart) onGameStart();
    }

    public void PauseGame()
    {
        // Only clears the running flag; Update then stops the countdown until ResumeGame.
        _gameRunning = false;
    }

    public void ResumeGame()
    {
        _gameRunning = true;
    }

    /// <summary>
    /// Undoes match state in this order: stop the simulation and the speed-hack checker, restore
    /// time scale and income, then reset units and sync data through ResetGame.
    /// </summary>
    public void LeaveGame(bool showAd = true)
    {
        Singleton<Game.MoveSystem.MoveSystem>.Instance.EndSimulate();
        SpeedHackDectecting.DectectEnable(false);

        gametimeSinceStartup = 0;

        // GameOver leaves Time.timeScale at 0.2 until ResultPage restores it, so leaving early
        // must reset it here.
        Time.timeScale = 1f;

        incomeLimit = 8000;

        // The PPM is recorded once per match: StartGame clears the flag, and GameOver or this call
        // sets it.
        if (!_ppm_record_flag)
        {
            GameCamera.instance.RecordPPM();
            _ppm_record_flag = true;
        }


        MonoSingleton<SkillRangeMgr>.Instance.Hide();

        Singleton<Game.GTime.GameTimeMgr>.Instance.Reset();
        GamePlayback.Quit();
        SingleGameManager.instance.enabled = false;
        ResetGame();

        #region 技能系统

        HeroSkillController.ReleaseSkillData();
        // The current skill data is rebuilt after release for use outside a match.
        HeroSkillController.CreateCurrentSkillData();

        #endregion

        if (null != onLeaveGame) onLeaveGame(showAd && !editMode);

        Singleton<TilemapManager>.Instance.Hide();
    }

    public void RoomLeave(Action callback = null)
    {
        // Room and matching data are reset before the leave request is sent; LeaveGame and the
        // caller's callback run in the client's response handler.
        Singleton<RoomData>.Instance.Reset();
        Singleton<MatchingData>.Instance.Reset();
        WebSocketClient.instance.RoomLeave((bool _) =>
        {
            LeaveGame();
            if (null != callback) callback();
            return false;
        });
    }

    /// <summary>
    /// Returns the controller to its idle defaults: stopped, Matching_Game room type, Normal_Mode
    /// and LevelID -1.
    /// </summary>
    public void ResetGame()
    {
        _gameRunning = false;
        roomType = RoomType.Matching_Game;
        gameMode = GameMode.Normal_Mode;
        LevelID = -1;

        ClearSyncData();
        RemoveTroops();
    }

    public void RemoveTroops()
    {
        // Each troop is reset before its GameObject is destroyed.
        foreach (Troop troop in teamA)
        {
            troop.reset();
            Destroy(troop.gameObject);
        }

        foreach (Troop troop in teamB)
        {
            troop.reset();
            Destroy(troop.gameObject);
        }

        teamA.Clear();
        teamB.Clear();

        // GetComponentsInChildren also returns this object's own transform; each child is matched
        // by name, and the first matching branch wins, in the order AnimObj, then Attack, then
        // Particles.
        Transform[] childs = transform.GetComponentsInChildren<Transform>();
        foreach (Transform child in childs)
        {
            string childName = child.name;
            if (childName.Contains("AnimObj"))
            {
                AnimObj animObj = child.GetComponent<AnimObj>();
                if (animObj != null)
                {
                    animObj.DestroyObject();
                }
            }
            else if (childName.Contains("Attack"))
            {
                Attack attack = child.GetComponent<Attack>();
                if (attack != null)
                {
                    attack.Release();
                }
            }
            else if (childName.Contains("Particles"))
            {
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Same cleanup as RemoveTroops, but troops flagged isBoss stay in their team lists.
    /// </summary>
    public void RemoveTroopsWithoutHero()
    {
        List<Troop> keep = new List<Troop>();
        foreach (Troop troop in teamA)
        {
            if (troop.isBoss)
            {
                keep.Add(troop);
                continue;
            }
            troop.reset();
            Destroy(troop.gameObject);
        }
        teamA.Clear();
        teamA.AddRange(keep);
        // The keep list is reused for team B after its contents have been copied to team A.
        keep.Clear();

        foreach (Troop troop in teamB)
        {
            if (troop.isBoss)
            {
                keep.Add(troop);
                continue;
            }
            troop.reset();
            Destroy(troop.gameObject);
        }
        teamB.Clear();
        teamB.AddRange(keep);

        Transform[] childs = transform.GetComponentsInChildren<Transform>();
        foreach (Transform child in childs)
        {
            string childName = child.name;
            if (childName.Contains("AnimObj"))
            {
                AnimObj animObj = child.GetComponent<AnimObj>();
                if (animObj != null)
                {
                    animObj.DestroyObject();
                }
            }
            else if (childName.Contains("Attack"))
            {
                Attack attack = child.GetComponent<Attack>();
                if (attack != null)
                {
                    attack.Release();
                }
            }
            else if (childName.Contains("Particles"))
            {
                Destroy(child.gameObject);
            }
        }
    }

    public void ClearSyncData()
    {
        // Pets are destroyed before their sync data is released, and the dictionary is emptied
        // afterwards.
        foreach (KeyValuePair<int, PlayerSyncData> pair in playerSyncDataDic)
        {
            if (pair.Value.pet != null)
            {
                pair.Value.pet.DestroyObject();
            }
            pair.Value.Release();
        }
        playerSyncDataDic.Clear();
    }

    public PlayerSyncData GetPlayerSyncData(int id)
    {
        if (playerSyncDataDic.ContainsKey(id))
        {
            return playerSyncDataDic[id];
        }
        return null;
    }

    public PlayerSyncData GetPlayerSyncDataByPos(int posID)
    {
        PlayerSyncData result = null;
        // Linear scan that returns the first entry at that position, or null if none matches.
        Dictionary<int, PlayerSyncData>.Enumerator itr = playerSyncDataDic.GetEnumerator();
        while (itr.MoveNext())
        {
            if (itr.Current.Value.pos == posID)
            {
                result = itr.Current.Value;
                break;
            }
        }
        return result;
    }

    public PlayerSyncData GetTeammateSyncData(int selfID)
    {
        var psd = GetPlayerSyncData(selfID);
        if (psd == null)
            return null;
        // Maps positions in pairs: 1→3, 2→4, 3→1, 4→2; for example pos 2 gives (2 + 1) % 4 + 1 =
        // 4.
        int teammatePosID = (psd.pos + 1) % 4 + 1;
        return GetPlayerSyncDataByPos(teammatePosID);
    }

    /// <summary>
    /// Builds two stat sets: the base info (a hero's levelled stats, or the plain grid entry) and
    /// the battle info from Grid; the private overload takes live stats from the battle info and
    /// original values from the base.
    /// </summary>
    public Troop CreateUnit(PlayerSyncData player, int netId, int troopId)
    {
        // A negative user id produces no unit, and the method returns null.
        if (player.playerUserId < 0)
        {
            return null;
        }

        EnetityInfo ei = EnetityInfo.IsHero(troopId) ? Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(troopId, player.heroLv) : Grid.GetEnetityInfoByID(troopId);

        EnetityInfo battle_ei = Grid.GetBattleEnetityInfo(player.playerUserId, troopId, player.heroLv);

        return CreateUnit(player, netId, ei, battle_ei);
    }

    /// <summary>
    /// Uses the same info as both base and battle stats; it returns null when the player id has no
    /// sync data.
    /// </summary>
    public Troop CreateUnit(int playerID, int netId, EnetityInfo info)
    {
        PlayerSyncData psd = GetPlayerSyncData(playerID);
        if (psd == null)
            return null;

        return CreateUnit(psd, netId, info, info);
    }

    private Troop CreateUnit(PlayerSyncData player, int netId, EnetityInfo base_ei, EnetityInfo ei)
    {
        if (player.playerUserId < 0)
        {
            return null;
        }

        int troopId = (int)ei.id;

        Vector3 pos = player.position;

        // Non-hero units are scattered around the player's spawn point; heroes spawn exactly on
        // it.
        if (!ei.IsHero())
        {
            if (RoomData.isOnlineGame)
            {
                // Online, the offset is seeded only from the room's created value, the netId and
                // the troopId, so the same inputs give the same offset on each client.
                int seed = Mathf.CeilToInt((Singleton<RoomData>.Instance.created + netId * netId + netId) / (netId + troopId + 1) * (troopId + 1));
                RandomIns ri = new RandomIns(seed);
                int rx = ri.Range(-500, 500);
                int ry = ri.Range(-500, 500);
                int rz = ri.Range(-500, 500);

                // The offset is added in fixed-point units, then converted back to float.
                pos.x = MyUtils.FixedToFloat(MyUtils.FloatToFixed(pos.x) + rx);
                pos.y = MyUtils.FixedToFloat(MyUtils.FloatToFixed(pos.y) + ry);
                pos.z = MyUtils.FixedToFloat(MyUtils.FloatToFixed(pos.z) + rz);
            }
            else
            {
                // Offline, the unit is moved by a random point within a 0.5 radius in x and y; z
                // is unchanged.
                pos = pos + (Vector3)(UnityEngine.Random.insideUnitCircle * 0.5f);
            }
            if (null != onTroopHint) onTroopHint(troopId, player.isLeft);
        }

        Troop troop = GameObjectPool.Instantiate<Troop>("Prefabs/Troop", transform, pos);

        troop.playerID = player.playerUserId;
        troop.skillLv = player.heroSkillLv;
        troop.playerPosID = player.pos;

        troop.name = ei.name;
        troop.netId = netId;
        troop.troopId = troopId;
        troop.isBoss = ei.IsHero();
        string animName = ei.name;
        // A hero with a skin uses a skin-specific animation name; for example name "X" with skin 3
        // loads "X_3".
        if (troop.isBoss && player != null && player.heroInfo != null && player.heroInfo.skinId != 0)
        {
            animName = animName + "_" + player.heroInfo.skinId;
        }

        bool pushQueue = AnimationLibrary.LoadAnimationLibrary(animName, lib =>
        {
            troop.anim.Library = lib;
            troop.play("idle");
            troop.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("tk2d/BlendAdditiveVertexColor");
        });

        // When the loader returns false, the troop gets the empty library instead of waiting for
        // the callback.
        if (!pushQueue)
            troop.anim.Library = AnimationLibrary.emptyLib;

        troop.x = pos.x;
        troop.y = pos.y;
        // The logical z is 0 whatever z the spawn position had.
        troop.z = 0;

        troop.antiType = ei.antiType;
        troop.SetInitPosition(pos.x, pos.y);
        // Config factors scale the entity values; weaponSpeed is stored inverted, so
        // ei.weaponSpeed 2 with a factor of 1 gives 0.5.
        troop.moveSpeed = ei.moveSpeed * Grid.GetGameConfig("entity_move_spd_factor");
        troop.weaponSpeed = 1f / ((float)ei.weaponSpeed * Grid.GetGameConfig("entity_attack_spd_factor"));
        troop.critical = ei.critical;
        troop.attackDelay = ei.atkDelay;
        troop.dodge = (ObscuredFloat)(ei.dodge * Grid.GetGameConfig<float>("entity_dodge_factor", 1));
        troop.anti_cri = ei.anti_cri;
        troop.anti_dodge = ei.anti_dodge;
        troop.anti_cri_damage = ei.anti_cri_damage;
        troop.damage1 = ei.damage1;
        troop.damage2 = ei.damage2;
        troop.originalDamage1 = base_ei.damage1;
        troop.originalDamage2 = base_ei.damage2;
        troop.armor = ei.armor;
        troop.armorTypeID = ei.armorTypeID;
        troop.hp = (int)ei.hp;
        troop.maxHp = (int)ei.hp;
        troop.baseHp = (int)base_ei.hp;
        troop.wss = ei.wss;
        // The skin's wss replaces the entity's wss when the skin config provides one.
        if (troop.isBoss && player != null && player.heroInfo != null && player.heroInfo.skinId != 0)
        {
            HeroSkinProperty prop = HeroSkinConfig.GetPropertyByHeroIdAndSkinId(troopId, player.heroInfo.skinId);
            if (prop.wss != string.Empty)
            {
                troop.wss = prop.wss;
            }
        }
        troop.hwss = ei.hwss;
        troop.population = ei.population;
        // Fire range is 0.3 of the entity range (range 10 gives 3); a fixed-point copy is kept in
        // fireRangeXInt.
        troop.fireRangeX = (ObscuredFloat)(ei.range * 0.3f);

        troop.range = ei.range;
        troop.fireRangeXInt = MyUtils.FloatToFixed(troop.fireRangeX);

        troop.transform.parent = transform;

        troop.anti_attack = 0;
        troop.scale = 1;
        troop.crtDamageType = Troop.DamageType.Match((int)ei.damageType);
        troop.dieSFX = string.IsNullOrEmpty(ei.dieSFX) ? "Sounds/sfx/die" : string.Format("Sounds/sfx/{0}", ei.dieSFX);
        // These two hero-only factors start at 0 and are overwritten only for heroes below.
        troop.splash_factor = 0;
        troop.anti_attack_to_hero_factor = 0;

        int specType = ei.GetSpecailAttakID(false);
        // A special attack id of 0 or less maps to attack type 0.
        troop.crtAttackType = (Troop.AttackType)(specType > 0 ? specType : 0);
        #region 技能系统

        // 增加对英雄伤害
        FloatVector v = FloatVector.Obtain();
        v.value = 0;
        object vv = (object)v;
        HeroSkillController.DoEffect(troop.playerID, troopId, typeof(HeroSkillRuntimeValue), HeroSkillBase.SkillType.Increase_Damage_To_Hero, ref vv);
        // One pooled FloatVector carries each effect query's result. attack_factor adds two
        // results (the skill effect and the glyph bonus), while each other factor takes one.
        troop.attack_to_hero_factor = ((FloatVector)vv).value;

        v.value = 0;
        // 减少受到的英雄伤害
        if (ei.IsHero())
        {
            // 减免英雄伤害
            HeroSkillController.DoEffect(troop.playerID, troopId, typeof(HeroSkillRuntimeValue), HeroSkillBase.SkillType.Decrease_Damage_To_Hero, ref vv);
            troop.anti_attack_to_hero_factor = ((FloatVector)vv).value;

            v.value = 0;
            // 溅射伤害对英雄伤害
            HeroSkillController.DoEffect(troop.playerID, troopId, typeof(HeroSkillRuntimeValue), HeroSkillBase.SkillType.Splash_Damage, ref vv);
            troop.splash_factor = ((FloatVector)vv).value;
        }

        v.value = 0;
        // 增加攻击力
        HeroSkillController.DoEffect(troop.playerID, troopId, typeof(HeroSkillRuntimeValue), HeroSkillBase.SkillType.Increase_Damage_Value, ref vv);
        troop.attack_factor = ((FloatVector)vv).value;

        v.value = 0;
        // 减免sp减速时间
        HeroSkillController.DoEffect(troop.playerID, troopId, typeof(HeroSkillRuntimeValue), HeroSkillBase.SkillType.Enhance_SP, ref vv);
        troop.damage_sp_hurt_factor = ((FloatVector)vv).value;

        v.value = 0;
        //符文 增加攻击力
        HeroSkillController.DoGlyphs(troop.playerID, troopId, HeroSkillBase.SkillType.Increase_Damage_Value, ref vv);
        troop.attack_factor += ((FloatVector)vv).value;
        v.value = 0;
        // 符文 轻攻击增加攻击力
        HeroSkillController.DoGlyphs(troop.playerID, troopId, HeroSkillBase.SkillType.Increase_Damage_Lite_Value, ref vv);
        troop.attack_lite_factor = ((FloatVector)vv).value;

        v.value = 0;
        // 符文 重攻击增加攻击力
        HeroSkillController.DoGlyphs(troop.playerID, troopId, HeroSkillBase.SkillType.Increase_Damage_Heavy_Value, ref vv);
        troop.attack_heavy_factor = ((FloatVector)vv).value;

        v.value = 0;
        // 减少受到的伤害
        HeroSkillController.DoEffect(troop.playerID, troopId, typeof(HeroSkillRuntimeValue), HeroSkillBase.SkillType.Decrease_Hurt_Value, ref vv);
        troop.hurt_factor = ((FloatVector)vv).value;

        // The pooled vector is returned once all queries are done.
        v.Release();
        #endregion

        troop.isLeft = player.isLeft;
        // Left players fill teamA and target teamB; right players the reverse.
        troop.flagList = player.isLeft ? teamA : teamB;
        troop.targetList = player.isLeft ? teamB : teamA;
        troop.flagList.Add(troop);

        // Init runs only after every stat and the team lists are set.
        troop.Init(ei, player);

        if (PlayerSyncData.isPlayer && (int)troop.playerID == PlayerSyncData.self.playerUserId && player.netPlayer == null)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_SIGN_SCALE);
        }

        vv = (object)troop;
        // A hero becomes the player's boss; ids of 2000 and above are drawn at 1.6 scale.
        if (EnetityInfo.IsHero((int)troop.troopId))
        {
            player.boss = troop;

            // Silence is applied only to the local player's own hero, and only when time is left
            // on it.
            if (player.playerUserId == Singleton<PlayerData>.Instance.id && player.silenceTime > 0)
            {
                HeroActiveSkillHelper.SkillSilence(troop, player.silenceTime);
            }

            if ((int)troop.troopId >= 2000)
            {
                troop.scale = 1.6f;
            }
        }
        else
        {
            troop.scale = 1;
            // Non-hero units get the player's heal effect, with the troop passed through vv as the
            // target.
            HeroSkillController.DoEffect(player.playerUserId, troop.troopId, typeof(HeroSkillHeal), HeroSkillBase.SkillType.Heal, ref vv);
        }

        troop.faceDirection = player.isLeft ? -1 : 1;
        // Grid coordinates come from the transform's position after the spawn offset.
        Singleton<TroopGrid.TroopGrid>.Instance.GetCoord(troop.transform.position, out troop.grid_x, out troop.grid_y);

        return troop;
    }

    /// <summary>
    /// The left player is at position 1 and the right at position 2; the left boss takes netId 0
    /// and the right boss netId 1.
    /// </summary>
    private void createEmbattleUnits()
    {
        PlayerSyncData lPsd = GetPlayerSyncDataByPos(1);
        PlayerSyncData rPsd = GetPlayerSyncDataByPos(2);

        lPsd.boss = instance.CreateUnit(lPsd, 0, lPsd.currentHero);
        lPsd.boss.faceDirection = -1;

        if (embattleFormation)
        {
            _createEmbattleUnits(lPsd, Singleton<EmbattleData>.Instance.dataList, true);

            // Sums cost and population over the whole of teamA, which at this point holds the left
            // boss and the formation units, then takes both totals from the left player.
            int co = 0;
            int po = 0;
            for (int i = 0; i < teamA.Count; i++)
            {
                Troop troop = teamA[i];
                EnetityInfo ei = Grid.GetEnetityInfoByID(troop.troopId);
                co += ei.cost;
                po += ei.population;
            }
            lPsd.money -= co;
            lPsd.population -= po;
        }

        // The right side is built only when a player is at position 2, using the same data list
        // mirrored by _createEmbattleUnits.
        if (rPsd != null)
        {
            _createEmbattleUnits(rPsd, Singleton<EmbattleData>.Instance.dataList, false);
            rPsd.boss = instance.CreateUnit(rPsd, 1, rPsd.currentHero);
            rPsd.boss.faceDirection = 1;
        }
    }

    /// <summary>
    /// Lays out keyed cells on a grid four rows tall: key % 4 is the row and key / 4 the column,
    /// and each cell is three offsets wide and tall. For example key 5 gives column 1 and row 1, so
    /// x = startX + 3 * offX and y = startY + 3 * offY.
    /// </summary>
    private void _createEmbattleUnits(PlayerSyncData syncData, Dictionary<int, int[]> data, float startX, float startY, float offX, float offY)
    {
        Dictionary<int, int[]>.Enumerator itr = data.GetEnumerator();
        while (itr.MoveNext())
        {
            int key = itr.Current.Key;
            int[] troops = itr.Current.Value;
            if (troops == null) continue;

            int cy = key % 4;
            int cx = Mathf.FloorToInt(key / 4);

            float x = startX + offX * 3 * cx;
            float y = startY + offY * 3 * cy;

            for (int i = 0; i < troops.Length; i++)
            {
                Troop troop = CreateUnit(syncData, 0, troops[i]);
                troop.x = x;
                troop.y = y;

                // Units fill a cell in columns of three: after every third unit x moves by offX
                // and y goes back to the top of the cell.
                y += offY;

                if (i % 3 == 2)
                {
                    x += offX;
                    y -= offY * 3;
                }
            }
        }
    }

    /// <summary>
    /// Places each listed unit at its stored position; for the right side x is mirrored, and netIds
    /// count up from netID.
    /// </summary>
    private void _createEmbattleUnits(PlayerSyncData syncData, List<TroopData> dataList, bool isLeft = false, int netID = 0)
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            TroopData troopData = dataList[i];
            Troop troop = CreateUnit(syncData, 0, troopData.id);
            troop.x = isLeft ? troopData.x : -(float)troopData.x;
            troop.y = troopData.y;
            // The initial position is set again after x and y so that it matches the mirrored
            // placement.
            troop.SetInitPosition(troop._x, troop._y);
            troop.faceDirection = isLeft ? -1 : 1;
            troop.netId = netID++;
        }
    }

    public PetObj Try2CreatePet(PlayerSyncData psd)
    {
        // Returns null when the player has no pet info or the pet id has no config.
        if (psd == null || psd.petInfo == null)
        {
            return null;
        }

        PetProperty prop = PetConfig.GetProperty(psd.petInfo.id);
        if (prop == null)
        {
            return null;
        }

        // The pet sits prop.distance behind the player along x: to the left for the left side and
        // to the right for the right side.
        float distance = psd.isLeft ? -prop.distance : prop.distance;
        return PetObj.Init(prop.lib, "idle", psd.isLeft, psd.position.x + distance, psd.position.y, prop.high, prop.shadow, 0);
    }

    public void EntityRevive(Troop troop)
    {
        if (null != onTroopRevive) onTroopRevive((int)troop.netId);
    }

    public void TryTroopDie(Troop troop)
    {
        if (null != onTroopDie) onTroopDie((int)troop.netId);
    }

    /// <summary>
    /// Decides the match outcome after a unit dies: winZero means the left side wins and winOne the
    /// right.
    /// </summary>
    public void EntityDie(Troop troop)
    {
        if (null != onTroopDie) onTroopDie((int)troop.netId);

        bool winZero = true, winOne = true;

        // A boss's death also kills its player's pet.
        if (troop.isBoss)
        {
            PlayerSyncData psd = GetPlayerSyncDataByPos(troop.playerPosID);
            if (psd != null && psd.pet != null)
            {
                psd.pet.Die();
            }
        }

        if (gameMode == GameMode.Embattle_Mode)
        {
            winZero = false;
            winOne = false;

            // In embattle mode a boss death ends the match at once, and the side that lost its
            // boss loses.
            if (troop.isBoss)
            {
                if (troop.isLeft)
                    winOne = true;
                else
                    winZero = true;
            }
            else
            {
                if (teamA.Count <= 0)
                    winOne = true;
                else if (teamB.Count <= 0)
                    winZero = true;
                else if (teamA.Count == 1 && teamB.Count == 1)
                {
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EMBATTLE_FADE_IN, OnEmbattleFadeIn);
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EMBATTLE_FADE_OUT, OnEmbattleFadeOut);
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.FADE_IN_AND_OUT, 0.1f, 0.05f, 0.1f);
                }
            }

            Singleton<EmbattleRecorder>.Instance.OnDeadTroop(troop);

            // The recorder is told the match is over before GameOver runs.
            if (winZero || winOne)
            {
                Singleton<EmbattleRecorder>.Instance.OnFinishGame();
            }
        }
        else
        {
            // Outside embattle mode, only a hero's death can end the match.
            if (!EnetityInfo.IsHero((int)troop.troopId))
                return;

            Dictionary<int, PlayerSyncData>.Enumerator itr = playerSyncDataDic.GetEnumerator();
            while (itr.MoveNext())
            {
                PlayerSyncData psd = itr.Current.Value;
                // Any player on a side with hp above 0 blocks the other side's win; if both sides
                // are at 0, winZero is checked first, so the left side wins.
                if (psd.hp > 0)
                {
                    if (psd.isLeft)
                        winOne = false;
                    else
                        winZero = false;
                }
            }
        }

        if (winZero)
        {
            GameOver(true, troop);
        }
        else if (winOne)
        {
            GameOver(false, troop);
        }
    }

    public void EntityUpdateCustomNum(Troop troop, int customValue)
    {
        if (null != onTroopUpdateCustomNum) onTroopUpdateCustomNum((int)troop.netId, customValue);
    }

    public bool isOver
    {
        get
        {
            bool winZero = false, winOne = false;
            Dictionary<int, PlayerSyncData>.Enumerator itr = playerSyncDataDic.GetEnumerator();
            while (itr.MoveNext())
            {
                PlayerSyncData psd = itr.Current.Value;
                if (psd.hp > 0)
                {
                    if (psd.isLeft)
                        winZero = true;
                    else
                        winOne = true;
                }
            }

            // True when at least one side has no player with hp above 0; an empty dictionary also
            // reports true.
            return !winZero || !winOne;
        }
    }

    private bool _ppm_record_flag = false;
    private void GameOver(bool leftWin, Troop lastDie)
    {
        // Slows time to 0.2 and centres the camera on the last unit to die; ResultPage restores
        // normal speed.
        Time.timeScale = 0.2f;
        GameCamera.instance.RecordPPM();
        _ppm_record_flag = true;
        GameCamera.instance.LookCare(lastDie.transform.position);

        isLeftWin = leftWin;
        SoundManager.StopBGM(0);
        // isWin compares the winning side with the side the camera is on, not with a player id.
        if ((leftWin && GameCamera.instance.isLeft) ||
           ((!leftWin) && (!GameCamera.instance.isLeft)))
        {
            isWin = true;
            SoundManager.PlaySFX("Sounds/sfx/32-win-01");
        }
        else
        {
            isWin = false;
            SoundManager.PlaySFX("Sounds/sfx/34-lose-01");
        }

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.BATTLE_GAME_OVER);
        StartCoroutine(this.ResultPage());

    }

    public bool isLeftWin;
    public bool isWin;

    private IEnumerator ResultPage()
    {
        // WaitForSeconds uses scaled time, so at 0.2 scale this wait lasts about 1.75 real
        // seconds.
        yield return new WaitForSeconds(0.35f);

        Time.timeScale = 1f;

        // Waits while the game is paused, then clears the running flag so Update stops the
        // countdown.
        while (!gameRunning)
        {
            yield return new WaitForSeconds(0.5f);
        }
        _gameRunning = false;

        if (RoomData.isOnlineGame && RoomData.isRoomPlayer)
        {
            // An online room player also waits for the room client's result flag, then clears it
            // for the next match.
            while (!RoomClient.instance.hasResult)
                yield return new WaitForSeconds(0.5f);
            RoomClient.instance.hasResult = false;
        }

        yield return new WaitForSeconds(0.1f);

        if (null != onGameResult) onGameResult();
    }

    private void OnEmbattleFadeIn(Notification no)
    {
        // Sets up the final duel: pauses the game, places the last two units at -0.17 and 0.17,
        // and centres the camera at zoom 330.
        SoundManager.PlayBGM("Sounds/bgm/40-duel", 2f, 0f);
        PauseGame();
        teamA[0].x = -0.17f;
        teamB[0].x = 0.17f;
        GameCamera.instance.targetPosition = new Vector3(0, 1, 0) ;
        GameCamera.instance.logic_position = new Vector3(0, 1, 0) ;
        GameCamera.instance.transform.position = new Vector3(0, 1, 0) ;
        GameCamera.instance.SetPPM(330);

        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EMBATTLE_FADE_IN, OnEmbattleFadeIn);
    }

    private void OnEmbattleFadeOut(Notification no)
    {
        // Resumes the game paused by OnEmbattleFadeIn.
        ResumeGame();

        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EMBATTLE_FADE_OUT, OnEmbattleFadeOut);
    }

    /// <summary>
    /// Adds up the cost of a side's living non-boss units.
    /// </summary>
    public int GetTeamCost(bool isLeft)
    {
        int cost = 0;
        List<Troop> team = isLeft ? teamA : teamB;
        foreach (Troop troop in team)
        {
            if (troop.isBoss || !troop.isAlive)
                continue;

            EnetityInfo ei = Grid.GetEnetityInfoByID(troop.troopId);
            cost += ei.cost;
        }

        return cost;
    }
}
