/*
 * Holds the state of the current online room as a singleton and applies each server room message
 * to it. Update takes a string-keyed dictionary. It runs Update3 first for per-player money,
 * income and population, then Update2 for every other key. Each key is optional, so an absent key
 * keeps its earlier value. Parsed data is copied into the matching player sync data owned by DFE
 * and is also raised through static and instance events. The player roster is built only while the
 * players list is empty, so Reset must run before a new room's roster can be read. Troop messages
 * are decoded into pooled buffers that are reused for every message.
 */
using Game.GTime;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;



/// <summary>
/// Room state plus the parsing of room messages; the static role properties below read the shared
/// instance through Singleton&lt;RoomData&gt;.Instance.
/// </summary>
[System.Serializable]
public class RoomData : Singleton<RoomData> {
    public enum GameMode { BATTLE = 5 }

    /// <summary>
    /// Values for the state field; isOnlineGame treats EMPTY as having no room, and Reset puts
    /// state back to EMPTY.
    /// </summary>
    public static int PREPARE = 1;
    public static int PLAYING = 2;
    public static int FINISH = 3;
    public static int EMPTY = 0;

    /// <summary>
    /// Raised with the new value each time a message carries "time", after the field has been
    /// updated.
    /// </summary>
    public static event Action<float> onGameTime;
    /// <summary>
    /// Receives a full troop snapshot; the list is the reused _server_troop_buffer, whose items are
    /// released and cleared when the next full snapshot arrives, so handlers should copy anything
    /// they keep.
    /// </summary>
    public static event Action<dfList<ServerTroop>, Dictionary<int, ServerRoomGamer>> onGameInfo;
    /// <summary>
    /// The array holds new, dead, revive and custom troops in that order; its slots are cleared
    /// right after the call, so a handler that keeps the array later sees nulls.
    /// </summary>
    public static event Action<dfList<ServerTroop>[], Dictionary<int, ServerRoomGamer>> onGameDeltaInfo;
    /// <summary>
    /// Arguments are the sender id, the message text and the channel, in that order, taken from
    /// each entry of "chats".
    /// </summary>
    public static event Action<int, string, int> onRoomChat;

    /// <summary>
    /// Raised once per skill id in a "skill" message; the list is parsed only when a handler is
    /// attached.
    /// </summary>
    public event Action<int> onRoomSkill;
    /// <summary>
    /// Arguments are skill id, target ids, troop list and parameters; the last two are null when
    /// the message leaves them out.
    /// </summary>
    public event Action<int, int[], int[], float[]> onRoomSkillEntity;

	/// <summary>
	/// Any positive value means a player is being watched (isLooking); IsLook matches a player id
	/// against it.
	/// </summary>
	public int look_target_id;

    /// <summary>
    /// Counts seats with a positive id, so empty seats with id 0 are not counted; for example ids
    /// 7, 0, 9, 0 give 2 and the result is true.
    /// </summary>
    public bool is1V1 {
        get {
            int who_count = 0;
            for (int i = 0; i < players.Count; i++) {
                if (players [i].id > 0) {
                    who_count++;
                }
            }
            return who_count == 2;
        }
    }

	public bool IsLook(int playerID) {
		return playerID == look_target_id;
	}

	public bool isLooking {
		get {
			return look_target_id > 0;
		}
	}

    /// <summary>
    /// True only when state is not EMPTY and the roster holds at least one seat.
    /// </summary>
    public static bool isOnlineGame {
        get {
            if (Singleton<RoomData>.Instance.state != RoomData.EMPTY &&
                Singleton<RoomData>.Instance.players.Count > 0) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The checks run in order: playback always gives false, even in single mode. Embattle mode,
    /// single mode or a lost socket connection give true. Only a connected online game compares the
    /// room master id with the local player id.
    /// </summary>
    public static bool isRoomMaster {
        get {
            if (GamePlayback.IsPlayback()) {
                return false;
            }
            if (DFE.instance.gameMode == DFE.GameMode.Embattle_Mode) {
                return true;
            }
            if (DFE.instance.IsSingleMode()) {
                return true;
            }
            if (!WebSocketClient.instance.IsConnected) {
                return true;
            }
            return Singleton<RoomData>.Instance.master == Singleton<PlayerData>.Instance.id;
        }
    }

    /// <summary>
    /// False in playback, when disconnected or with no instance; otherwise true when the local
    /// player id is one of the roster seats.
    /// </summary>
    public static bool isRoomPlayer {
        get {
            if (GamePlayback.IsPlayback()) {
                return false;
            }
            if (!WebSocketClient.instance.IsConnected) {
                return false;
            }
            if (Singleton<RoomData>.Instance == null) {
                return false;
            }
            return Singleton<RoomData>.Instance.players.FindIndex(p => p.id == Singleton<PlayerData>.Instance.id) > -1;
        }
    }

    public string name;
    public int created;
    public int state;		//prepare 1, playing 2, finish 3
    public int mode;
    public int type;
    public int bet;
    public int arena;
    public int terrain;
    public int master;
    public bool isMaxIncome;
    public bool black;
    public float time;
    public GameResult myGameResult;
    /// <summary>
    /// Seats in server order; a seat's index plus one is the position passed to SetPos, and Update2
    /// fills the list once per room.
    /// </summary>
    public List<ServerRoomPlayer> players = new List<ServerRoomPlayer>();
    /// <summary>
    /// Keyed by user id; entries are created on first sight in Update2 or Update3 and are updated
    /// in place.
    /// </summary>
    public Dictionary<int, ServerRoomGamer> gamers = new Dictionary<int, ServerRoomGamer>();
    public Dictionary<int, List<int>> like = new Dictionary<int, List<int>>();

    /// <summary>
    /// Pooled troop lists kept for the whole room; each message releases the old items and refills
    /// the list instead of allocating a new list.
    /// </summary>
    private dfList<ServerTroop> _server_troop_buffer = dfList<ServerTroop>.Obtain();
    private dfList<ServerTroop> _new_troops_buffer = dfList<ServerTroop>.Obtain();
    private dfList<ServerTroop> _dead_troops_buffer = dfList<ServerTroop>.Obtain();
    private dfList<ServerTroop> _revive_troops_buffer = dfList<ServerTroop>.Obtain();
    private dfList<ServerTroop> _custom_troops_buffer = dfList<ServerTroop>.Obtain();
    public List<IDictionary<string, object>> frameDataList = new List<IDictionary<string, object>>();
    /// <summary>
    /// Four-slot array used only to hand the delta buffers to onGameDeltaInfo.
    /// </summary>
    private dfList<ServerTroop>[] _temp_arr = new dfList<ServerTroop>[4];

    /// <summary>
    /// Clearing players matters: Update2 reads the "players" key only while the list is empty, so
    /// this is what lets the next room's roster load.
    /// </summary>
    public void Reset() {
        name = string.Empty;
        state = RoomData.EMPTY;
        master = 0;
        type = 0;
        bet = 0;
        terrain = 0;
        isMaxIncome = false;
        myGameResult = null;
        like.Clear();
        players.Clear();
        frameDataList.Clear();
    }

    /// <summary>
    /// Messages are ignored in single mode unless a playback is running. Update3 goes first, so
    /// economy values from "gamers" are in place before Update2 applies base hp from the same key.
    /// </summary>
    public void Update(IDictionary<string, object> data) {
        if (data == null) {
            return;
        }
        if (DFE.instance.IsSingleMode() && !GamePlayback.IsPlayback()) {
            return;
        }
        // 自己的frame data 单独处理
        Update3(data);
        Update2(data);
    }

    /// <summary>
    /// Reads the message keys in a fixed order; later sections rely on earlier ones, for example
    /// the income cap counts the sync data the roster section created.
    /// </summary>
    void Update2(IDictionary<string, object> data) {
        if (data.ContainsKey("name")) {
            name = Convert.ToString(data["name"]);
        }
        if (data.ContainsKey("created")) {
            created = Convert.ToInt32(data["created"]);
        }
        if (data.ContainsKey("state")) {
            state = Convert.ToInt32(data["state"]);
        }
        if (data.ContainsKey("mode")) {
            mode = Convert.ToInt32(data["mode"]);
        }
        if (data.ContainsKey("type")) {
            type = Convert.ToInt32(data["type"]);
        }
        if (data.ContainsKey("bet")) {
            bet = Convert.ToInt32(data["bet"]);
        }
        if (data.ContainsKey("terrain")) {
            terrain = Convert.ToInt32(data["terrain"]);
        }
        if (data.ContainsKey("master")) {
            master = Convert.ToInt32(data["master"]);
        }
        if (data.ContainsKey("maxIncome")) {
            isMaxIncome = Convert.ToBoolean(data["maxIncome"]);
        }
        if (data.ContainsKey("time")) {
            time = (float)Convert.ToDouble(data["time"]);
            if (RoomData.onGameTime != null)
                RoomData.onGameTime(time);
        }
        // Runs only while the roster is empty, so later "players" messages in the same room are
        // ignored until Reset.
        if (data.ContainsKey("players") && players.Count <= 0) {
            List<Dictionary<string, object>> playerList = DataParser.ToObject<List<Dictionary<string, object>>>(data["players"]);
            // Old sync data is dropped before the new roster fills playerSyncDataDic.
            DFE.instance.ClearSyncData();
            int whoCount = 0;
            for (int i = 0; i < playerList.Count; i++) {
                // Seats beyond ROOM_PLAYER_MAX are not read.
                if (i >= GlobalConfig.ROOM_PLAYER_MAX) {
                    break;
                }
                // Grows the list one seat at a time, so index i always exists when its fields are
                // set.
                if (i >= players.Count) {
                    ServerRoomPlayer player = new ServerRoomPlayer();
                    players.Add(player);
                }
                var json = playerList[i];
                if (json.ContainsKey("id"))
                    players[i].id = Convert.ToInt32(json["id"]);
                if (json.ContainsKey("name"))
                    players[i].name = Convert.ToString(json["name"]);
                if (json.ContainsKey("hero"))
                    players[i].hero = DataParser.ToObject<HeroInfo>(json["hero"]);
                if (json.ContainsKey("halo"))
                    players[i].halo = DataParser.ToObject<HaloInfo>(json["halo"]);
                if (json.ContainsKey("pet"))
                    players[i].pet = DataParser.ToObject<PetInfo>(json["pet"]);
                if (json.ContainsKey("glyphs"))
                    players[i].glyphs = DataParser.ToObject<List<int>>(json["glyphs"]);
                if (json.ContainsKey("package"))
                    players[i].package = DataParser.ToObject<List<ItemInfo>>(json["package"]);
                if (json.ContainsKey("country"))
                    players[i].country = Convert.ToString(json["country"]);
                if (json.ContainsKey("guildId"))
                    players[i].guildId = Convert.ToInt32(json["guildId"]);
                if (json.ContainsKey("guildName"))
                    players[i].guildName = Convert.ToString(json["guildName"]);
                if (json.ContainsKey("title"))
                    players[i].title = Convert.ToString(json["title"]);
                if (json.ContainsKey("gold"))
                    players[i].gold = Convert.ToInt32(json["gold"]);
                if (json.ContainsKey("crystal"))
                    players[i].crystal = Convert.ToInt32(json["crystal"]);
                if (json.ContainsKey("score"))
                    players[i].score = Convert.ToInt32(json["score"]);
                if (json.ContainsKey("skill"))
                    players[i].skillTimes = Convert.ToInt32(json["skill"]);
                if (json.ContainsKey("skillState"))
                    players[i].skillState = DataParser.ToObject<Dictionary<string, object>>(json["skillState"]);
                if (json.ContainsKey("ai"))
                    players[i].ai = Convert.ToBoolean(json["ai"]);
                if (json.ContainsKey("troops"))
                    players[i].troops = DataParser.ToObject<List<int>>(json["troops"]);
                if (json.ContainsKey("tsData")) {
                    players[i].troopSkill = DataParser.ToObject<Dictionary<int, TroopSkillRawState>>(json["tsData"]);
                }
                // Counts occupied seats; two or fewer turns on the alternate second-position
                // layout below.
                if (players[i].id > 0)
                    whoCount++;
            }

            // 新游戏服务器, 第二方位方向定义 沿基地的反方向, 适用于左右mirror镜像的情况
            bool pos_two_alt = whoCount <= 2;
            // Second pass: only occupied seats get a PlayerSyncData, and empty seats are skipped.
            for (int i = 0; i < playerList.Count; i++) {
                if (players[i].id > 0) {
                    // For AI seats that are not disguised, the name is used as a localization key
                    // when a translation exists.
                    if (players[i].ai && !players[i].disguise && Localization.Has(players[i].name)) {
                        players[i].name = Localization.Get(players[i].name, true);
                    }

                    PlayerSyncData syncData = PlayerSyncData.Obtain();
                    syncData.playerUserId = players[i].id;
                    syncData.playerNickName = players[i].name;
                    syncData.heroInfo = players[i].hero;
                    syncData.haloInfo = players[i].halo;
                    syncData.petInfo = players[i].pet;
                    syncData.glyphsList = players[i].glyphs;
                    syncData.package = players[i].package;
                    syncData.country = players[i].country;
                    syncData.guildId = players[i].guildId;
                    syncData.guildName = players[i].guildName;
                    syncData.title = players[i].title;
                    syncData.gold = players[i].gold;
                    syncData.crystal = players[i].crystal;
                    // A missing hero falls back to the default hero id, level 1, hr level 0 and
                    // skill level 1.
                    syncData.currentHero = players[i].hero == null ? GlobalConfig.DEFAULT_HERO_ID : players[i].hero.id;
                    syncData.heroLv = players[i].hero == null ? 1 : players[i].hero.level;
                    syncData.heroHrLv = players[i].hero == null ? 0 : players[i].hero.hrLevel;
                    syncData.heroSkillLv = players[i].hero == null ? 1 : players[i].hero.skillLV;
                    // Keeps the skill level at least 1, so a server value of 0 becomes 1.
                    syncData.heroSkillLv = syncData.heroSkillLv < 1 ? 1 : syncData.heroSkillLv;
                    syncData.skillTimes = players[i].skillTimes;
                    syncData.ai = players[i].ai;
                    // The list is cleared first, so it holds only this seat's troops.
                    syncData.troops.Clear();
                    foreach (var item in players[i].troops) {
                        syncData.troops.Add(item);
                    }
                    if (players[i].skillState != null && players[i].skillState.ContainsKey("silenceSecs")) {
                        syncData.silenceTime = (float)Convert.ToDouble(players[i].skillState["silenceSecs"]);
                    }

                    // Positions are 1-based seat numbers. The "arena" key is parsed after this
                    // block, so arena here holds the value already stored on this object.
                    syncData.SetPos(i + 1, pos_two_alt, arena);
                    syncData.InitTroopSkillSwitch();
                    syncData.TSAppend(players[i].troopSkill);
                    // Keyed by user id; a repeated id replaces the earlier entry.
                    DFE.instance.playerSyncDataDic[players[i].id] = syncData;
                    // Only prepare for the local player.
                    if (syncData.playerUserId == Singleton<PlayerData>.Instance.id && mode != 11) {
                        syncData.PrepareNetPlayer();
                    }
                }
            }
        }
        // Sets the income cap. The base is 8000 unless the arena number is within the arena config
        // table, in which case that arena's income_max at index arena-1 is used. The 2v2 or 1v1
        // battle bonus is then added. For example, an arena income_max of 6000 plus a bonus of
        // 2000 gives a cap of 8000.
        if (data.ContainsKey("arena")) {
            arena = Convert.ToInt32(data["arena"]);
            var arenaConfigs = Grid.GetArenaConfigs();
            // More than two sync entries selects the 2v2 battle config; otherwise 1v1 is used.
            var battleConfig = DFE.instance.playerSyncDataDic.Count > 2 ? Singleton<BattleFieldConfig>.Instance.GetInfo(BattleFieldConfig.TypeID.battle_2v2) : Singleton<BattleFieldConfig>.Instance.GetInfo(BattleFieldConfig.TypeID.battle_1v1);
            int income_max = 8000;  // 提高基础 8000
            if (arena <= arenaConfigs.Length) {
                income_max = arenaConfigs[arena - 1].income_max;
            }
            if (battleConfig != null) {
                income_max += (int)battleConfig.income_max;
            }
            DFE.instance.SetMaxIncome(income_max);
        }
        // Turns one troop skill on or off for one player; the sync data of that player is looked
        // up by id.
        if (data.ContainsKey("tsChange")) {
            var js = DataParser.ToObject<Dictionary<string, object>>(data["tsChange"]);
            var id = Convert.ToInt32(js["id"]);
            var tid = Convert.ToInt32(js["tid"]);
            var en = Convert.ToBoolean(js["on"]);
            var sd = DFE.instance.GetPlayerSyncData(id);
            sd.TSAppend(tid, en, 0);
        }
        // Fires a single troop skill for the player given by id.
        if (data.ContainsKey("tsTrigger")) {
            var js = DataParser.ToObject<Dictionary<string, object>>(data["tsTrigger"]);
            var id = Convert.ToInt32(js["id"]);
            var tid = Convert.ToInt32(js["tid"]);
            var sd = DFE.instance.GetPlayerSyncData(id);
            sd.TSTrigger(tid);
        }
        if (data.ContainsKey("tsAdjust")) {
            var js = DataParser.ToObject<Dictionary<string, object>>(data["tsAdjust"]);
            var id = System.Convert.ToInt32(js["id"]);
            var tid = System.Convert.ToInt32(js["tid"]);
            // "enable" arrives in milliseconds and is sent on in seconds, so 1500 becomes 1.5.
            var time = (float)System.Convert.ToInt32(js["enable"]) * 0.001f;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_SKILL_ADJUST_CD, id, tid, time);
        }
        // Base hp is taken only while the game is running.
        if (data.ContainsKey("gamers") && DFE.instance.gameRunning) {
            Dictionary<int, Dictionary<string, object>> json = DataParser.ToObject<Dictionary<int, Dictionary<string, object>>>(data["gamers"]);
            foreach (KeyValuePair<int, Dictionary<string, object>> kvp in json) {

                int uid = kvp.Key;
                if (gamers.ContainsKey(uid) == false) {
                    gamers[uid] = new ServerRoomGamer();
                }

                ServerRoomGamer gamer = gamers[uid];
                Dictionary<string, object> gamerJson = kvp.Value;
                if (gamerJson.ContainsKey("hp"))
                    gamer.hp = Convert.ToInt32(gamerJson["hp"]);

                var syncData = DFE.instance.GetPlayerSyncData(uid);
                // Only non-master clients take hp from the server; the room master keeps its own
                // value.
                if (syncData != null && !RoomData.isRoomMaster) {
                    // 血量同步优化
                    float server_hp = gamer.hp / 10000.0f;
                    // When the local value is still alive but the server reports zero, the base is
                    // killed here and the reference is dropped, so it cannot die a second time.
                    if (syncData.hp > 0 && server_hp <= 0)
                    {
                        // 服务器发的消息，基地血量为0，但是历史记录中并没有触发，需要强制
                        syncData.boss.die(-1);
                        syncData.boss = null;
                    }
                    // fix data
                    syncData.hp = server_hp;
                }
            }
        }
        if (data.ContainsKey("gameResult")) {
            myGameResult = DataParser.ToObject<GameResult>(data["gameResult"]);
        }
        if (data.ContainsKey("like")) {
            like = DataParser.ToObject<Dictionary<int, List<int>>>(data["like"]);
        }
        if (data.ContainsKey("gameTime")) {
            // Server game time is in milliseconds; it is stored in seconds and also given to
            // GameTimeMgr for its time check.
            var serverTimeMS = Convert.ToInt32(data["gameTime"]);
            DFE.instance.gametimeSinceStartup = serverTimeMS * 0.001f;
            Singleton<GameTimeMgr>.Instance.CheckTime(serverTimeMS);

            // 立即刷新一次布兵的LOGIC TIME 刷新器 (避免延迟)
            var self = PlayerSyncData.self;
            if (self != null)
            {
                self.RefreshNetPlayer();
            }
        }
        // A list of uint lists. With fewer than two inner lists, the first is a full snapshot.
        // Otherwise it is a delta: index 0 holds new troops, 1 dead, 2 revived, 3 custom, and 4
        // flat value triples that are added as new troops.
        if (data.ContainsKey("troops")) {
            List<List<uint>> json = DataParser.ToObject<List<List<uint>>>(data["troops"]);
            if (json.Count < 2)
            {
                var datas = json[0];
                // The previous snapshot's items are released before refilling, which is why
                // handlers cannot keep them.
                _server_troop_buffer.ReleaseItems();
                _server_troop_buffer.Clear();
                _server_troop_buffer.EnsureCapacity(datas.Count);
                for (int i = 0; i < datas.Count; i++)
                {
                    var item = ServerTroop.Obtain();
                    item.Init(datas[i]);
                    _server_troop_buffer.Add(item);
                }
                if (RoomData.onGameInfo != null)
                {
                    RoomData.onGameInfo(_server_troop_buffer, gamers);
                }
            }
            else
            {
                // 压缩数据模式
                var datas = json[0];
                _new_troops_buffer.ReleaseItems();
                _new_troops_buffer.Clear();
                _new_troops_buffer.EnsureCapacity(datas.Count);
                for (int i = 0; i < datas.Count; i++)
                {
                    var item = ServerTroop.Obtain();
                    item.Init(datas[i]);
                    _new_troops_buffer.Add(item);
                }
                // A fifth inner list is optional; its values are read three at a time.
                if (json.Count >= 5)
                {
                    var ds = json[4];
                    // Steps by three, so six values produce two troops, each built by InitManual.
                    for (int i = 0; i < ds.Count; i += 3)
                    {
                        var item = ServerTroop.Obtain();
                        item.InitManual(ds[i], ds[i + 1], ds[i + 2]);
                        _new_troops_buffer.Add(item);
                    }
                }

                _dead_troops_buffer.ReleaseItems();
                _dead_troops_buffer.Clear();
                // In this branch the list count is at least two, so dead troops are always read
                // here.
                if (json.Count >= 2)
                {
                    var deads = json[1];
                    _dead_troops_buffer.EnsureCapacity(deads.Count);
                    for (int i = 0; i < deads.Count; i++)
                    {
                        var item = ServerTroop.Obtain();
                        item.Init(deads[i]);
                        _dead_troops_buffer.Add(item);
                    }
                }

                // The revive buffer is always cleared, so the room master receives an empty revive
                // list.
                _revive_troops_buffer.ReleaseItems();
                _revive_troops_buffer.Clear();
                if (json.Count >= 3 && !RoomData.isRoomMaster)
                {
                    // 主客户端不需要复活
                    var revives = json[2];
                    _revive_troops_buffer.EnsureCapacity(revives.Count);
                    for (int i = 0; i < revives.Count; i++)
                    {
                        var item = ServerTroop.Obtain();
                        item.Init(revives[i]);
                        _revive_troops_buffer.Add(item);
                    }
                }

                _custom_troops_buffer.ReleaseItems();
                _custom_troops_buffer.Clear();
                if (json.Count >= 4)
                {
                    var customs = json[3];
                    _custom_troops_buffer.EnsureCapacity(customs.Count);
                    for (int i = 0; i < customs.Count; i++)
                    {
                        var item = ServerTroop.Obtain();
                        item.Init(customs[i]);
                        _custom_troops_buffer.Add(item);
                    }
                }
                
                // The buffers are packed into the shared array only when someone listens; the
                // slots are cleared again after the call.
                if (RoomData.onGameDeltaInfo != null) 
                {
                    _temp_arr[0] = _new_troops_buffer;
                    _temp_arr[1] = _dead_troops_buffer;
                    _temp_arr[2] = _revive_troops_buffer;
                    _temp_arr[3] = _custom_troops_buffer;
                    RoomData.onGameDeltaInfo(_temp_arr, gamers);
                    Array.Clear(_temp_arr, 0, 4);
                }
            }
        }
        // Each chat entry is passed to OnRoomChat in order.
        if (data.ContainsKey("chats")) {
            List<Dictionary<string, object>> chatList = DataParser.ToObject<List<Dictionary<string, object>>>(data["chats"]);
            for (int i = 0; i < chatList.Count; i++) {
                OnRoomChat(chatList[i]);
            }
        }
        if (data.ContainsKey("skill")) {
            if (onRoomSkill != null) {
                List<int> skillIds = DataParser.ToObject<List<int>>(data["skill"]);
                foreach (int skillId in skillIds) {
                    onRoomSkill(skillId);
                }
            }
        }
        // Each entry must carry "skillTargets" and "id"; "troopList" and "parameters" are optional
        // and stay null when absent.
        if (data.ContainsKey("skillTargets")) {
            if (onRoomSkillEntity != null) {
                List<IDictionary<string, object>> skillArr = DataParser.ToObject<List<IDictionary<string, object>>>(data["skillTargets"]);
                foreach (IDictionary<string, object> skill in skillArr) {
                    int[] targets = DataParser.ToObject<int[]>(skill["skillTargets"]);
                    int[] troopList = null;
                    float[] parameters = null;
                    int skill_id = Convert.ToInt32(skill["id"]);
                    if (skill.ContainsKey("troopList")) {
                        troopList = DataParser.ToObject<int[]>(skill["troopList"]);
                    } else { 
                        troopList = null;
                    }
                    if (skill.ContainsKey("parameters")) {
                        parameters = DataParser.ToObject<float[]>(skill["parameters"]);
                    }
                    onRoomSkillEntity(skill_id, targets, troopList, parameters);
                }

            }
        }
    }

    /// <summary>
    /// Returns at once when the game is not running, so economy updates arriving between games are
    /// dropped. It reads the short keys m, i and p for money, income and population.
    /// </summary>
    void Update3(IDictionary<string, object> data) {
        if (data.ContainsKey("gamers")) {
            if (DFE.instance.gameRunning == false) {
                return;
            }
            Dictionary<int, Dictionary<string, object>> json = DataParser.ToObject<Dictionary<int, Dictionary<string, object>>>(data["gamers"]);
            foreach (KeyValuePair<int, Dictionary<string, object>> kvp in json) {

                int id = kvp.Key;
                if (gamers.ContainsKey(id) == false) {
                    gamers[id] = new ServerRoomGamer();
                }

                ServerRoomGamer gamer = gamers[id];
                Dictionary<string, object> gamerJson = kvp.Value;

                if (gamerJson.ContainsKey("m"))
                    gamer.money = Convert.ToInt32(gamerJson["m"]);
                if (gamerJson.ContainsKey("i"))
                    gamer.income = Convert.ToInt32(gamerJson["i"]);
                if (gamerJson.ContainsKey("p"))
                    gamer.population = Convert.ToInt32(gamerJson["p"]);

                // The gamer entry is still updated when no sync data exists for that id; only the
                // copy into sync data is skipped.
                var syncData = DFE.instance.GetPlayerSyncData(id);
                if (syncData == null) {
                    continue;
                }
                syncData.money = gamer.money;
                syncData.income = gamer.income;
                syncData.population = gamer.population;
            }
        }
    }

    /// <summary>
    /// Each entry must contain "id", "msg" and "channel"; they are converted only when a handler is
    /// attached.
    /// </summary>
    void OnRoomChat(IDictionary<string, object> data) {
        if (RoomData.onRoomChat != null) {
            RoomData.onRoomChat(System.Convert.ToInt32(data["id"]), System.Convert.ToString(data["msg"]), System.Convert.ToInt32(data["channel"]));
        }
    }


    /// <summary>
    /// Handles one skill-target entry delivered on its own. The data must be a JToken, which is
    /// converted to a dictionary and read with the same rules as the "skillTargets" section of
    /// Update2.
    /// </summary>
    public void OnRoomSkillEntiry(System.Object data) {
        if (onRoomSkillEntity != null) {
            IDictionary<string, object> skill = ((JToken)data).ToObject<IDictionary<string, object>>();
            int[] targets = DataParser.ToObject<int[]>(skill["skillTargets"]);
            int[] troopList = null;
            float[] parameters = null;
            int skill_id = Convert.ToInt32(skill["id"]);
            if (skill.ContainsKey("troopList")) {
                troopList = DataParser.ToObject<int[]>(skill["troopList"]);
            } else { 
                troopList = null;
            }
            if (skill.ContainsKey("parameters")) {
                parameters = DataParser.ToObject<float[]>(skill["parameters"]);
            }
            onRoomSkillEntity(skill_id, targets, troopList, parameters);
        }

    }

}

/// <summary>
/// Result of the local player's game, set from "gameResult" and cleared by Reset; chest is marked
/// NonSerialized, so it is left out of serialization.
/// </summary>
[System.Serializable]
public class GameResult {
    public int id;
    public bool isGuild;
    public bool isWin;
    public int gold;
    public int exp;
    public int score;
    public string bet;
    public int hr;
    public int hero_hr;

    [System.NonSerialized]
    public ChestInfo chest;
}

/// <summary>
/// One roster seat; id 0 marks an empty seat. Update2 reads most fields from the message, while
/// disguise is only read when deciding whether an AI name gets localized.
/// </summary>
[System.Serializable]
public class ServerRoomPlayer {
    public int id;
    public string name;
    public HeroInfo hero;
    public HaloInfo halo;
    public PetInfo pet;
    public List<ItemInfo> package;
    public List<int> glyphs;
    public string country;
    public int guildId;
    public string guildName;
    public string title;
    public int gold;
    public int crystal;
    public int score;
    public bool ai;
    public bool ready;
    public bool disguise;
    public bool live;
    public List<int> troops;
    public Dictionary<string, object> skillState;
    public int skillTimes;
    public Dictionary<int, TroopSkillRawState> troopSkill;
}

[System.Serializable]
public class HaloInfo {
    public int id;
    public int energy;
    public int dur;
    public bool select;
}

/// <summary>
/// Per-player live values: money, income and population come from Update3, and hp, scaled by 10000,
/// comes from Update2.
/// </summary>
[System.Serializable]
public class ServerRoomGamer {
    public int hp;
    public int money;
    public int income;
    public int population;
}


/// <summary>
/// Raw troop skill state, keyed by an int in the "tsData" dictionary of each seat and passed to
/// TSAppend.
/// </summary>
[System.Serializable]
public class TroopSkillRawState {
    public bool on;
    public int enable;
}
[System.Serializable]
public class BlackPlayer {
    public int userid;
    public string name;
}
