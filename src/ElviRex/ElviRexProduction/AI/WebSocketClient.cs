using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

// 大厅连接: 每个请求一个方法 (数据为参数字典), 服务器推送转为事件
public class WebSocketClient : MyWebSocket
{
    private static WebSocketClient _instance;

    public event Action<IDictionary<string, object>> onCharge;
    public event Action<int> onEnlist;
    public event Action onUnlist;
    public event Action<NoticeWin.NoticeType, IDictionary<string, string>> onNoticeWin;
    public event Action onSeasonOver;
    public event Action onMatchingJoin;
    public event Action onMatchingLeave;
    public event Action onMatchingInfo;
    public event Action onRoomResult;
    public event Action<int, string, string> onRoomChat;
    public event Action onBindAccount;
    public event Action onLoadAccount;
    public event Action<object> onMailVote;
    public event Action<IDictionary<string, object>> onBroadcastGift;
    public event Action onRewardList;
    public event Action<int, int> onGetExtraBonusAvailiable;
    public event Action onGVGFightStart;
    public event Action onGVGFightOver;

    public static WebSocketClient instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<WebSocketClient>();
            }

            return _instance;
        }
    }

    // 登录参数作为 cookie 随连接发送
    public void Connect(string server, string account, string session, string uuid, string info, string lang, bool createUser, string serverTag, string verifyData)
    {
        SetArg("account", account);
        SetArg("session", session);
        SetArg("uuid", uuid);
        SetArg("info", info);
        SetArg("lang", lang);
        SetArg("createUser", createUser ? "1" : "0");
        SetArg("serverTag", serverTag);
        SetArg("verifyData", verifyData);
        Connect(server);
    }

    private void SetArg(string key, string value)
    {
        arges[key] = value ?? string.Empty;
    }

    private void Request(SocketCmd cmd, Func<bool, bool> callback, params object[] args)
    {
        var data = new Dictionary<string, object>();
        for (int i = 0; i < args.Length; i += 2)
        {
            data[(string)args[i]] = args[i + 1];
        }
        SendMsg(cmd, data, callback, callback != null);
    }

    private static Dictionary<string, object> Data(MsgData msgData)
    {
        return msgData.data == null ? null : ((JToken)msgData.data).ToObject<Dictionary<string, object>>();
    }

    private static void Raise(Action evt)
    {
        if (evt != null)
        {
            evt();
        }
    }

    protected override void OnProcessCmd(MsgData msgData)
    {
        switch (msgData.cmd)
        {
            case SocketCmd.PLAYER_LOGIN:
                OnInit();
                return;
            case SocketCmd.NOTICE_ROOM_JOIN:
            case SocketCmd.NOTICE_ROOM_LEAVE:
            case SocketCmd.NOTICE_ROOM_SKILL:
            case SocketCmd.NOTICE_ROOM_SKILL_ENTITY:
            case SocketCmd.NOTICE_ROOM_GIFT:
                RoomClient.instance.ProcessCmd(msgData);
                return;
            case SocketCmd.NOTICE_ROOM_RESULT:
                Raise(onRoomResult);
                return;
            case SocketCmd.PLAYER_MATCHING_CREATE:
            case SocketCmd.PLAYER_MATCHING_JOIN:
            case SocketCmd.NOTICE_MATCHING_JOIN:
                Raise(onMatchingJoin);
                return;
            case SocketCmd.PLAYER_MATCHING_LEAVE:
            case SocketCmd.NOTICE_MATCHING_LEAVE:
                Raise(onMatchingLeave);
                return;
            case SocketCmd.PLAYER_MATCHING_SIDE:
            case SocketCmd.PLAYER_MATCHING_AI_ADD:
            case SocketCmd.PLAYER_MATCHING_ARENA:
            case SocketCmd.PLAYER_MATCHING_KICK:
            case SocketCmd.PLAYER_MATCHING_MAX_INCOME:
            case SocketCmd.PLAYER_MATCHING_PUBLIC:
            case SocketCmd.PLAYER_MATCHING_READY:
            case SocketCmd.PLAYER_MATCHING_STATE:
            case SocketCmd.NOTICE_MATCHING_INFO:
                Raise(onMatchingInfo);
                return;
            case SocketCmd.PLAYER_UNLIST:
                Raise(onUnlist);
                return;
            case SocketCmd.NOTICE_SEASON_OVER:
                Raise(onSeasonOver);
                return;
            case SocketCmd.NOTICE_REWARD_LIST:
                Raise(onRewardList);
                return;
            case SocketCmd.NOTICE_GVG_FIGHT_START:
                Raise(onGVGFightStart);
                return;
            case SocketCmd.NOTICE_GVG_FIGHT_OVER:
                Raise(onGVGFightOver);
                return;
            case SocketCmd.PLAYER_BIND_ACCOUNT:
                Dictionary<string, object> bind = Data(msgData);
                // 该账号已有角色: 询问是否载入
                Raise(bind != null && bind.ContainsKey("load") && Convert.ToBoolean(bind["load"]) ? onLoadAccount : onBindAccount);
                return;
        }

        // 以下命令需要 data
        if (msgData.data == null)
        {
            return;
        }
        Dictionary<string, object> data = msgData.data is JObject ? Data(msgData) : null;
        EmbattlePveModel embattle = Singleton<PlayerData>.Instance.embattleData;
        switch (msgData.cmd)
        {
            case SocketCmd.NOTICE_ROOM_CHAT:
                if (onRoomChat != null)
                {
                    onRoomChat(Convert.ToInt32(data["id"]), Convert.ToString(data["name"]), Convert.ToString(data["msg"]));
                }
                break;
            case SocketCmd.NOTICE_ENLIST:
                if (onEnlist != null)
                {
                    onEnlist(Convert.ToInt32(data["mode"]));
                }
                break;
            case SocketCmd.NOTICE_CHARGE:
                if (onCharge != null)
                {
                    onCharge(data);
                }
                break;
            case SocketCmd.NOTICE_MESSAGE:
                var notice = ((JToken)msgData.data).ToObject<Dictionary<string, string>>();
                if (onNoticeWin != null)
                {
                    onNoticeWin((NoticeWin.NoticeType)int.Parse(notice["type"]), notice);
                }
                break;
            case SocketCmd.NOTICE_BROADCAST_GIFT:
                if (onBroadcastGift != null)
                {
                    onBroadcastGift(data);
                }
                break;
            case SocketCmd.NOTICE_SERVER_CLOSE:
                NoticeWin.ShowServerClose(Convert.ToInt32(data["second"]));
                break;
            case SocketCmd.PLAYER_MAIL_VOTE:
                if (onMailVote != null)
                {
                    onMailVote(msgData.data);
                }
                break;
            case SocketCmd.PLAYER_HAS_EXTRA_BONUS:
                if (onGetExtraBonusAvailiable != null)
                {
                    onGetExtraBonusAvailiable(Convert.ToInt32(data["extra"]), Convert.ToInt32(data["force"]));
                }
                break;
            case SocketCmd.PLAYER_PLAYBACK:
                GamePlayback.instance.recordData = data;
                break;
            case SocketCmd.PLAYER_EMBATTLE_DATA:
            case SocketCmd.PLAYER_EMBATTLE_UNLOCK:
            case SocketCmd.PLAYER_EMBATTLE_UPGRADE:
            case SocketCmd.PLAYER_EMBATTLE_SPEEDUP:
            case SocketCmd.PLAYER_EMBATTLE_COLLECT_MINE:
            case SocketCmd.PLAYER_EMBATTLE_GAME_RESULT:
                embattle.InitData(data);
                break;
            case SocketCmd.PLAYER_EMBATTLE_FULL_MORALE:
                embattle.OnFullMorale(data);
                break;
            case SocketCmd.PLAYER_EMBATTLE_FIND_ENEMY:
                embattle.InitManor(data);
                break;
            case SocketCmd.PLAYER_EMBATTLE_START_GAME:
                embattle.OnReturnFightStart(data);
                break;
            case SocketCmd.PLAYER_EMBATTLE_RECORD:
                embattle.tempRecord = Convert.ToString(data["record"]);
                break;
            case SocketCmd.PLAYER_EMBATTLE_REPLAY_LIST:
                embattle.InitRecordList(((JToken)msgData.data).ToObject<List<object>>());
                break;
        }
    }

    protected override void ErrorSpecialHandler(string error)
    {
        if (error == "account-version")
        {
            // 版本过低: 开始页显示升级
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.FORCE_UPGRADE_APP);
        }
        else if (error == "room-not-exist")
        {
            // 房间已结束: 不再重连
            Singleton<PlayerData>.Instance.playingRoom = null;
        }
    }

    private bool Enlisted(bool success, GameMode mode)
    {
        if (success && onEnlist != null)
        {
            onEnlist((int)mode);
        }
        return false;
    }

    #region account

    public void BindAccount(string account, string session, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_BIND_ACCOUNT, callback, "account", account, "session", session);
    }

    public void BindPhone(string phone, string password, string code, string firstCode, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_BIND_PHONE, callback, "phone", phone, "password", password, "code", code, "firstCode", firstCode);
    }

    public void ModifyEmail(string email, string password, string code, string firstCode, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MODIFY_EMAIL, callback, "email", email, "password", password, "code", code, "firstCode", firstCode);
    }

    public void OpenSafetyCode(string safetyCode, string code, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_OPEN_SAFETY_CODE, callback, "safetyCode", safetyCode, "code", code);
    }

    public void PassSafetyCode(string safetyCode, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_PASS_SAFETY_CODE, callback, "safetyCode", safetyCode);
    }

    public void SetName(string name, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_SET_NAME, callback, "name", name);
    }

    public void PlayerInfo(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_INFO, callback, "id", id);
    }

    public void ChangeTitle(int title, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_CHANGE_TITLE, callback, "title", title);
    }

    public void GetTitle(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GET_TITLE, callback, "id", id);
    }

    public void Speaker(string msg, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_SPEAKER, callback, "msg", msg);
    }

    public void RequestRankingList(RankType type, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_RANKING_LIST, callback, "type", (int)type);
    }

    public void Report(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_REPORT, callback, "id", id);
    }

    #endregion

    #region hero & troop

    public void ChooseHero(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_CHOOSE_HERO, callback, "id", id);
    }

    public void ChooseTroop(int id, int index, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_CHOOSE_TROOP, callback, "id", id, "index", index);
    }

    public void HeroLevelUp(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_HERO_LEVEL_UP, callback, "id", id);
    }

    public void HeroSkillUpgrade(int id, bool useGeneral, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_HERO_SKILL_UPGRADE, callback, "id", id, "useGeneral", useGeneral);
    }

    public void CompoundHero(int id, bool useGeneral, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_COMPOUND_HERO, callback, "id", id, "useGeneral", useGeneral);
    }

    public void Trial(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_TRIAL, callback, "id", id);
    }

    public void SelectSkin(int heroId, int skinId, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_SELECT_SKIN, callback, "heroId", heroId, "skinId", skinId);
    }

    public void SelectHalo(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_SELECT_HALO, callback, "id", id);
    }

    public void EnergyHalo(int id, int num, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_ENERGY_HALO, callback, "id", id, "num", num);
    }

    public void RepairHalo(int id, int value, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_REPAIR_HALO, callback, "id", id, "value", value);
    }

    public void SelectPet(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_SELECT_PET, callback, "id", id);
    }

    public void LoadFormation(int index, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_LOAD_FORMATION, callback, "index", index);
    }

    public void SaveFormation(int index, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_SAVE_FORMATION, callback, "index", index);
    }

    public void RenameFormation(int index, string name, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_RENAME_FORMATION, callback, "index", index, "name", name);
    }

    public void UnlockFormation(int index, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_UNLOCK_FORMATION, callback, "index", index);
    }

    #endregion

    #region item

    public void UseItem(string id, string param, int num, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_USE_ITEM, callback, "id", id, "param", param, "num", num);
    }

    public void SaleItem(string id, int num, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_SALE_ITEM, callback, "id", id, "num", num);
    }

    public void RedPacket(string id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_RED_PACKET, callback, "id", id);
    }

    public void EquipDecompose(List<string> ids, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EQUIP_DECOMPOSE, callback, "ids", ids);
    }

    public void EquipDecompose(string id, Func<bool, bool> callback)
    {
        EquipDecompose(new List<string> { id }, callback);
    }

    public void EquipUpgrade(string id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EQUIP_UPGRADE, callback, "id", id);
    }

    public void EquipSet(int heroId, Dictionary<string, string> equips, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EQUIP_SET, callback, "heroId", heroId, "equips", equips);
    }

    public void EquipPos(int heroId, string pos, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EQUIP_POS, callback, "heroId", heroId, "pos", pos);
    }

    public void SendGift(ItemID id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_SEND_GIFT, callback, "id", (int)id);
    }

    public void Purchase(int id, string currency, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_PURCHASE, callback, "id", id, "currency", currency);
    }

    #endregion

    #region glyphs

    public void Explore(int id, bool free, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EXPLORE, callback, "id", id, "free", free);
    }

    public void GlyphsLoad(int page, int seat, int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GLYPHS_LOAD, callback, "page", page, "seat", seat, "id", id);
    }

    public void GlyphsUnload(int page, int seat, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GLYPHS_UNLOAD, callback, "page", page, "seat", seat);
    }

    public void GlyphsSwap(int page, int from, int to, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GLYPHS_SWAP, callback, "page", page, "from", from, "to", to);
    }

    public void GlyphsSeat(int seat, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GLYPHS_SEAT, callback, "seat", seat);
    }

    public void GlyphsUpgradeOnSeat(int seat, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GLYPHS_UPGRADE_ON_SEAT, callback, "seat", seat);
    }

    public void Glyphscompose(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GLYPHS_COMPOSE, callback, "id", id);
    }

    public void GlyphsDecompose(int id, int num, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GLYPHS_DECOMPOSE, callback, "id", id, "num", num);
    }

    #endregion

    #region chest & bonus

    public void UnlockChest(int index, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_UNLOCK_CHEST, callback, "index", index);
    }

    public void OpenChest(int index, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_OPEN_CHEST, callback, "index", index);
    }

    public void OpenChestByCrystal(int index, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_OPEN_CHEST_BY_CRYSTAL, callback, "index", index);
    }

    public void ChestAdsDuration(int index, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_CHEST_ADS_DURATION, callback, "index", index);
    }

    public void DailyBonus(string id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_DAILY_BONUS, callback, "id", id);
    }

    public void DailyChipRefresh(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_DAILY_CHIP_REFRESH, callback);
    }

    public void CheckinTask(string id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_CHECKIN_TASK, callback, "id", id);
    }

    public void AchieveBonus(string id, string key, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_ACHIEVE_BONUS, callback, "id", id, "key", key);
    }

    public void Activity(int id, string key, int value, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_ACTIVITY, callback, "id", id, "key", key, "value", value);
    }

    public void GainShareReward(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_SHARE_REWARD, callback);
    }

    public void GetArenaBonus(int level, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_ARENA_BONUS, callback, "level", level);
    }

    public void SeasonBonus()
    {
        Request(SocketCmd.PLAYER_SEASON_BONUS, null);
    }

    public void HasExtraBonus(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_HAS_EXTRA_BONUS, callback);
    }

    public void GetExtraBonus(int type, int force, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EXTRA_BONUS, callback, "type", type, "force", force);
    }

    #endregion

    #region matching

    public void Enlist(GameMode mode)
    {
        Request(SocketCmd.PLAYER_ENLIST, s => Enlisted(s, mode), "mode", (int)mode);
    }

    public void EnlistHelpNew(GameMode mode)
    {
        Request(SocketCmd.PLAYER_ENLIST_HELP_NEW, s => Enlisted(s, mode), "mode", (int)mode);
    }

    public void AutoTest(GameMode mode)
    {
        Request(SocketCmd.PLAYER_AUTO_TEST, s => Enlisted(s, mode), "mode", (int)mode);
    }

    public void Unlist(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_UNLIST, callback);
    }

    public void TeamRequest(int id)
    {
        Request(SocketCmd.PLAYER_TEAM_REQUEST, null, "id", id);
    }

    public void TeamAccept(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_TEAM_ACCEPT, callback, "id", id);
    }

    public void TeamDecline(int id)
    {
        Request(SocketCmd.PLAYER_TEAM_DECLINE, null, "id", id);
    }

    public void ChallengeAccept(int id, int challenge, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_CHALLENGE_ACCEPT, callback, "id", id, "challenge", challenge);
    }

    public void LiveOpen(bool open, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_LIVE_OPEN, callback, "open", open);
    }

    public void CreatePrivateMatch(int mode, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MATCHING_CREATE, callback, "mode", mode);
    }

    public void JoinPrivateMatch(string room, Func<bool, bool> callback = null)
    {
        Request(SocketCmd.PLAYER_MATCHING_JOIN, callback, "room", room);
    }

    public void LeavePrivateMatch(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MATCHING_LEAVE, callback);
    }

    public void PrivateMatchList(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MATCHING_LIST, callback);
    }

    public void PrivateChooseSide(int side)
    {
        Request(SocketCmd.PLAYER_MATCHING_SIDE, null, "side", side);
    }

    public void MatchInvite(int id, string room)
    {
        Request(SocketCmd.PLAYER_MATCHING_INVITE, null, "id", id, "room", room);
    }

    public void UpdateMatchingAIAdd(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MATCHING_AI_ADD, callback);
    }

    public void UpdateMatchingArena(int arena)
    {
        Request(SocketCmd.PLAYER_MATCHING_ARENA, null, "arena", arena);
    }

    public void UpdateMatchingKick(int index)
    {
        Request(SocketCmd.PLAYER_MATCHING_KICK, null, "index", index);
    }

    public void UpdateMatchingMaxIncome(bool maxIncome, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MATCHING_MAX_INCOME, callback, "maxIncome", maxIncome);
    }

    public void UpdateMatchingPublic(bool pub, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MATCHING_PUBLIC, callback, "pub", pub);
    }

    public void UpdateMatchingReady(bool ready)
    {
        Request(SocketCmd.PLAYER_MATCHING_READY, null, "ready", ready);
    }

    public void UpdateMatchingState(int state, Func<bool, bool> callback = null)
    {
        Request(SocketCmd.PLAYER_MATCHING_STATE, callback, "state", state);
    }

    #endregion

    #region room & record

    public void JoinRoom(string room, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_ROOM_JOIN, callback, "room", room);
    }

    public void RoomLeave(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_ROOM_LEAVE, callback);
    }

    public void Watch(string room, int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_ROOM_WATCH, callback, "room", room, "id", id);
    }

    public void Record(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_RECORD, callback);
    }

    public void Playback(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_PLAYBACK, callback, "id", id);
    }

    #endregion

    #region friend, mail & mentor

    public void FriendRequest(string target, string type, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_FRIEND_REQUEST, callback, "target", target, "type", type);
    }

    public void FriendAccept(int id)
    {
        Request(SocketCmd.PLAYER_FRIEND_ACCEPT, null, "id", id);
    }

    public void FriendDecline(int id)
    {
        Request(SocketCmd.PLAYER_FRIEND_DECLINE, null, "id", id);
    }

    public void FriendRemark(int id, string remark, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_FRIEND_REMARK, callback, "id", id, "remark", remark);
    }

    public void BlacklistDelete(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_BLACKLIST_DELETE, callback, "id", id);
    }

    public void MailList(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MAIL_LIST, callback);
    }

    public void MailRead(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MAIL_READ, callback, "id", id);
    }

    public void MailDelete(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MAIL_DELETE, callback, "id", id);
    }

    public void MailBonus(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MAIL_BONUS, callback, "id", id);
    }

    public void MailVote(int id, int option, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MAIL_VOTE, callback, "id", id, "option", option);
    }

    public void MentorApprenticeAccept(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MENTOR_ACCEPT, callback, "id", id);
    }

    public void MentorAway(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MENTOR_AWAY, callback);
    }

    public void MentorKick(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MENTOR_KICK, callback, "id", id);
    }

    public void MentorTask(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_MENTOR_TASK, callback);
    }

    #endregion

    #region guild

    public void GuildCreate(string name, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_CREATE, callback, "name", name);
    }

    public void GuildRename(string name, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_RENAME, callback, "name", name);
    }

    public void GuildJoin(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_JOIN, callback, "id", id);
    }

    public void GuildLeave()
    {
        Request(SocketCmd.PLAYER_GUILD_LEAVE, null);
    }

    public void GuildKick(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_KICK, callback, "id", id);
    }

    public void GuildPromote(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_PROMOTE, callback, "id", id);
    }

    public void GuildDemote(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_DEMOTE, callback, "id", id);
    }

    public void GuildLeader(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_LEADER, callback, "id", id);
    }

    public void GuildJoinLimit(int limit)
    {
        Request(SocketCmd.PLAYER_GUILD_JOIN_LIMIT, null, "limit", limit);
    }

    public void GuildNotice(string notice, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_NOTICE, callback, "notice", notice);
    }

    public void GuildLevelup(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_LEVELUP, callback);
    }

    public void GuildRefreshData(List<string> keys, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_REFRESH, callback, "keys", keys);
    }

    public void GuildGetMessage(int start, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_MESSAGE, callback, "start", start);
    }

    public void GuildDonate(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_DONATE, callback, "id", id);
    }

    public void GuildDonateRequest(int heroId, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_DONATE_REQUEST, callback, "heroId", heroId);
    }

    public void GuildSignet(bool buy, int num, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_SIGNET, callback, "buy", buy, "num", num);
    }

    public void GuildMatchStart(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_MATCH_START, callback);
    }

    public void GuildMatchInvite(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_MATCH_INVITE, callback, "id", id);
    }

    public void GuildMatchAccept()
    {
        Request(SocketCmd.PLAYER_GUILD_MATCH_ACCEPT, null);
    }

    public void GuildRoomInvite(string room)
    {
        Request(SocketCmd.PLAYER_GUILD_ROOM_INVITE, null, "room", room);
    }

    public void GuildList(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_GUILD_LIST, callback);
    }

    #endregion

    #region embattle

    public void GetEmbattleData(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_DATA, callback);
    }

    public void EmbattleUnlock(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_UNLOCK, callback);
    }

    public void EmbattleUpgrade(int glorysignet, ushort type, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_UPGRADE, callback, "glorysignet", glorysignet, "type", type);
    }

    public void EmbattleUpgradeSpeedup(int num, int type, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_SPEEDUP, callback, "num", num, "type", type);
    }

    public void EmbattleCollectMine(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_COLLECT_MINE, callback);
    }

    public void EmbattleFullMorale(int glorysignet, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_FULL_MORALE, callback, "glorysignet", glorysignet);
    }

    public void EmbattleFindEnemy(int cost, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_FIND_ENEMY, callback, "cost", cost);
    }

    public void EmbattleReleaseEnemy(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_RELEASE_ENEMY, callback);
    }

    public void EmbattleStartGame(Dictionary<string, object> fight, Func<bool, bool> callback)
    {
        SendMsg(SocketCmd.PLAYER_EMBATTLE_START_GAME, fight, callback, callback != null);
    }

    public void EmbattleGameResult(Dictionary<string, object> result, Func<bool, bool> callback)
    {
        SendMsg(SocketCmd.PLAYER_EMBATTLE_GAME_RESULT, result, callback, callback != null);
    }

    public void EmbattleSaveFormation(EmFormationInfo formation, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_SAVE_FORMATION, callback, "formation", formation);
    }

    public void EmbattleGetRecord(int id, Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_RECORD, callback, "id", id);
    }

    public void GetEmbattleReplayList(Func<bool, bool> callback)
    {
        Request(SocketCmd.PLAYER_EMBATTLE_REPLAY_LIST, callback);
    }

    #endregion
}
