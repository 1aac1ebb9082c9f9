/*
 * Runs the private match room screen: it shows the four seats, the room code, the game mode, the
 * ticket and arena settings, and the room chat, and it sends the player's actions to the server
 * through WebSocketClient. Shared state lives in Singleton<MatchingData>. The server's
 * matching-info event calls ShowMatchingInfo, which rebuilds the whole view from that state. When
 * the state becomes READY, a two-second coroutine starts; the master then sends START. If the
 * state falls back to PREPARE first, the coroutine is cancelled. OnEnter must run before
 * StartRoom, because it loads the ticket list that StartRoom indexes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RoomPage : MonoBehaviour {
    class BetInfo {
        public string currency;
        public int value;

        public BetInfo(string c, int v) {
            currency = c;
            value = v;
        }
    }

    private static RoomPage _instance;
    /// <summary>
    /// Lazily finds the page through HUD.instance.FindObject and caches it, so the static
    /// RoomSettingInit can reach the scene instance.
    /// </summary>
    public static RoomPage instance {
        get {
            if (_instance == null) {
                _instance = HUD.instance.FindObject<RoomPage>();
            }
            return _instance;
        }
    }

	/// <summary>
	/// Seconds in the master's start countdown shown by Update. OnEnter replaces this value with
	/// the "master-silence-time" config value, which defaults to 60.
	/// </summary>
	private int MASTER_SILENCE_TIME = 60;
    public UISprite title;
    public RoomPlayer playerIcon1;
    public RoomPlayer playerIcon2;
    public RoomPlayer playerIcon3;
    public RoomPlayer playerIcon4;
    public UILabel info;
    public UIButton leave_btn;
    public UIButton start_btn;
    public UILabel start_txt;
	public UILabel lbl_gamemode;
    public UIPopupList arena_list;
    public TextChat textChat;
    public UIButton send_btn;
	public UILabel start_time_txt;
    public UIButton public_btn;
    public UIToggle toggle_max_income;

	public GameObject kick_obj;
	public UIButton kick_btn;
	public UIButton ai_btn;
    private bool isRoomFading = false;
    private Coroutine roomFadingCoroutine;
    /// <summary>
    /// Ticket options from the "private_bet_list" config. MatchingData.bet is a one-based index
    /// into this array, and 0 means no ticket.
    /// </summary>
    private string[] betArray;
	/// <summary>
	/// Time.time at the moment all four seats became occupied, or 0 while any seat is free.
	/// ShowMatchingInfo maintains it and Update reads it.
	/// </summary>
	private float all_attend_time = 0.0f;
	/// <summary>
	/// Seat index of the player the master picked in ClickPlayer, sent by OnClickKick.
	/// </summary>
	private int kick_index;

	void Awake() {
        public_btn.onClick.Add(new EventDelegate(OnClickPublicButton));
        send_btn.onClick.Add(new EventDelegate(OnClickSendRoomNum));
        toggle_max_income.onChange.Add(new EventDelegate(SetMaxIncome));
        UIEventListener.Get(leave_btn.gameObject).onClick += LeaveMatching;

		UIEventListener.Get(start_btn.gameObject).onClick += StartRoom;
        UIEventListener.Get(playerIcon1.gameObject).onClick += ClickPlayer;
        UIEventListener.Get(playerIcon2.gameObject).onClick += ClickPlayer;
        UIEventListener.Get(playerIcon3.gameObject).onClick += ClickPlayer;
        UIEventListener.Get(playerIcon4.gameObject).onClick += ClickPlayer;
        UIEventListener.Get(kick_obj).onClick += ClickKickCancel;
		kick_btn.onClick.Add (new EventDelegate(OnClickKick));
		ai_btn.onClick.Add (new EventDelegate(OnClickAI));

        arena_list.onChange.Add(new EventDelegate(MatchingArenaChange));

        WebSocketClient.instance.onMatchingInfo += ShowMatchingInfo;
        WebSocketClient.instance.onMatchingLeave += OnMatchingLeave;
        WebSocketClient.instance.onRoomChat += OnRoomChat;
        // OnLocalize relabels the arena list and the room text when the language changes.
        Localization.onLocalize += OnLocalize;
	}

	void OnDestroy() {
		Localization.onLocalize -= OnLocalize;
	}

    /// <summary>
    /// The arena list is rebuilt even while the page is hidden. The room text and seats are
    /// refreshed only when the page is active.
    /// </summary>
    void OnLocalize(){
        RoomSettingInit();
        if (gameObject.activeSelf) {
            info.text = Localization.Format("room-code", Singleton<MatchingData>.Instance.name);
            ShowMatchingInfo();
        }
    }

	/// <summary>
	/// Shows the remaining countdown only to the master, in PREPARE, after all seats are filled.
	/// For example, with 60 seconds, all_attend_time 100 and Time.time 115.7, the truncated elapsed
	/// time is 15 and the label shows 45.
	/// </summary>
	void Update(){
		string time_str = string.Empty;
		if (Singleton<MatchingData>.Instance.isMaster && 
			Singleton<MatchingData>.Instance.state == MatchingData.PREPARE && all_attend_time > 0) {
			time_str = (MASTER_SILENCE_TIME-(int)(Time.time-all_attend_time)).ToString();
		}
		start_time_txt.text = time_str;
	}

	void OnEnter () {
        WebSocketClient.instance.onUnlist += OnMatchingLeave;
        // With the default config, splitting gives ["(c)10", "(g)500"], so bet 1 selects "(c)10".
        string betData = Grid.GetGameConfig("private_bet_list", "(c)10|(g)500");
        betArray = betData.Split('|');

        start_time_txt.text = string.Empty;
		all_attend_time = 0;
        MASTER_SILENCE_TIME = Grid.GetGameConfig("master-silence-time", 60);
        isRoomFading = false;
        leave_btn.isEnabled = true;
        info.text = string.Empty;
        kick_obj.SetActive(false);
        textChat.MsgOutput(Localization.Get("privateroom-msg"));
        textChat.MsgOutput(Localization.Get("wait-player"));
        ShowMatchingInfo();

        // The send-room-number button appears only for guild members, and only if this room's name
        // has no entry yet in FriendList.s_send_room_num_cd.
        if (Singleton<PlayerData>.Instance.guildId > 0 &&
            !FriendList.s_send_room_num_cd.ContainsKey(Singleton<MatchingData>.Instance.name)) {
            send_btn.gameObject.SetActive(true);
        }
        else {
            send_btn.gameObject.SetActive(false);
        }

        // The friend event subscriptions made here are removed in OnExit.
        if (Singleton<PlayerData>.Instance != null && Singleton<PlayerData>.Instance.friendsInfo != null) {
            Singleton<PlayerData>.Instance.onFriendsChange += RefreshFriendCount;
            Singleton<PlayerData>.Instance.onFriendsInfo += RefreshFriendCount;
            RefreshFriendCount();
        }
    }

	public void SetMode(int mode) {
		string identifier = string.Empty;
		if (mode == 0) {
			identifier = "normal-mode";
		} else if (mode == 1) {
			identifier = "mono-troop-mode";
		}else if(mode == 11){
			identifier = "manual-mode";
		}
		lbl_gamemode.text = Localization.Get(identifier);
	}

    void RefreshFriendCount() {
    }

    void OnExit() {
        WebSocketClient.instance.onUnlist -= OnMatchingLeave;
        textChat.Clear();
        if (Singleton<PlayerData>.Instance != null) {
            Singleton<PlayerData>.Instance.onFriendsChange -= RefreshFriendCount;
            Singleton<PlayerData>.Instance.onFriendsInfo -= RefreshFriendCount;
        }
    }

    void OnClickSendRoomNum(){
        if (Singleton<PlayerData>.Instance.guildId <= 0) {
            return;
        }
        // Records the send time under the room name, so that the button stays hidden for this room
        // in later OnEnter calls as well, and then echoes a notice into the local chat.
        if(!FriendList.s_send_room_num_cd.ContainsKey(Singleton<MatchingData>.Instance.name)){
            FriendList.s_send_room_num_cd[Singleton<MatchingData>.Instance.name] = Time.time;
            WebSocketClient.instance.GuildRoomInvite(Singleton<MatchingData>.Instance.name);
            send_btn.gameObject.SetActive(false);
            OnRoomChat(Singleton<PlayerData>.Instance.id, Singleton<PlayerData>.Instance.nickname, Localization.Get("send-room-number")); 
        }
    }

    void OnClickPublicButton() {
        // 只有房主才能点
        if (!Singleton<MatchingData>.Instance.isMaster) return;
        // The public change needs confirmation and only one direction is offered. ShowMatchingInfo
        // hides the button once the room is public.
        Alert.Init(Localization.Get("room-public-confirm"), () => {
            WebSocketClient.instance.UpdateMatchingPublic(true, (bool s) => {
                if (s) {
                    return true;
                }
                return false;
            });
        }, () => {  }, ItemInfo.ItemType.NONE);
    }

    void SetMaxIncome() {
        if (!Singleton<MatchingData>.Instance.isMaster) return;
        WebSocketClient.instance.UpdateMatchingMaxIncome(toggle_max_income.value, (bool s) => {
            if (s) {
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// Rebuilds the view from MatchingData after every server update. Master-only controls are
    /// editable only while no start is in progress and the room is not public.
    /// </summary>
    void ShowMatchingInfo() {
        title.spriteName = Singleton<MatchingData>.Instance.is1v1 ? "1v1" : "2v2";

        bool masterAuth = Singleton<MatchingData>.Instance.isMaster;
        public_btn.gameObject.SetActive(masterAuth && !isRoomFading &&
                    !Singleton<MatchingData>.Instance.pub);
        SetStartBtn();
        
        toggle_max_income.GetComponent<UIToggle>().enabled = masterAuth && !isRoomFading &&
            !Singleton<MatchingData>.Instance.pub;
        if(masterAuth) {
            int arenaId = Grid.GetArenaByScore(Singleton<PlayerData>.Instance.score).id;
            // The arena selector is hidden when the player's score arena has id 1 or lower, since
            // RoomSettingInit would then list only the unrestricted entry.
            arena_list.gameObject.SetActive(arenaId>1);
            arena_list.GetComponent<UIButton>().isEnabled = masterAuth && !isRoomFading &&
                !Singleton<MatchingData>.Instance.pub;
        } else {
            arena_list.gameObject.SetActive(false);
        }

        // Indexes seats 0 to 3 directly, so the players array must hold at least four entries.
        playerIcon1.Show(0, Singleton<MatchingData>.Instance.players[0]);
        playerIcon2.Show(1, Singleton<MatchingData>.Instance.players[1]);
        playerIcon3.Show(2, Singleton<MatchingData>.Instance.players[2]);
        playerIcon4.Show(3, Singleton<MatchingData>.Instance.players[3]);

        // Counts occupied seats: entries that are not null and have a positive id.
        int zhanweinum = 0;
        for(int i=0;i<Singleton<MatchingData>.Instance.players.Length;i++){
            if(Singleton<MatchingData>.Instance.players[i]!=null && Singleton<MatchingData>.Instance.players[i].id>0){
                zhanweinum++;
            }
        }

        // Stamps the countdown start the first time the count reaches 4, and clears it as soon as
        // any seat empties.
        if(all_attend_time<=0){
            if(zhanweinum>=4){
                all_attend_time = Time.time;
            }
        }else{
            if(zhanweinum<4){
                all_attend_time = 0;
            }
        }

        info.text = Localization.Format("room-code", Singleton<MatchingData>.Instance.name);
        toggle_max_income.Set(Singleton<MatchingData>.Instance.is_max_income,false);
				SetMode(Singleton<MatchingData>.Instance.mode);
        if (arena_list.gameObject.activeSelf) {
            SetPopupListValue(arena_list, Singleton<MatchingData>.Instance.arena);
        }
        if (Singleton<MatchingData>.Instance != null) {
            // READY starts the start countdown. CoroutinueGame ignores repeat calls while a
            // countdown is running.
            if (Singleton<MatchingData>.Instance.state == MatchingData.READY) {
                CoroutinueGame();
            }
            // The server went back to PREPARE during the countdown. Stopping the coroutine and
            // clearing its handle lets a later READY start a fresh one.
            if (roomFadingCoroutine != null && Singleton<MatchingData>.Instance.state == MatchingData.PREPARE) {
                StopCoroutine(roomFadingCoroutine);
                leave_btn.isEnabled = true;
                roomFadingCoroutine = null;
                textChat.MsgOutput(Localization.Get("game-cancel-start"));
                SoundManager.PlaySFX("Sounds/sfx/timer");
                SetStartBtn();
            }
        }
    }

    /// <summary>
    /// With no ticket, only the master can press the button, once isReady is true. With a ticket, a
    /// non-master can always press it to toggle ready, and the label shows "cancel" or "ready"
    /// depending on selfReady.
    /// </summary>
    void SetStartBtn() {
        if (Singleton<MatchingData>.Instance.bet == 0) {
            start_btn.isEnabled = !isRoomFading && Singleton<MatchingData>.Instance.isMaster && Singleton<MatchingData>.Instance.isReady;
            start_txt.text = Localization.Get("btn-start");
        } else {
            start_btn.isEnabled = !isRoomFading && (!Singleton<MatchingData>.Instance.isMaster || Singleton<MatchingData>.Instance.isReady);
            start_txt.text = Localization.Get("btn-start");
            start_txt.text = Singleton<MatchingData>.Instance.isMaster
                    ? Localization.Get("btn-start") : (Singleton<MatchingData>.Instance.selfReady
                        ? Localization.Get("btn-cancel") : Localization.Get("ready-btn"));
        }
    }

    /// <summary>
    /// Handles both onMatchingLeave, subscribed in Awake, and onUnlist, subscribed in OnEnter.
    /// </summary>
    void OnMatchingLeave() {
        HUD.instance.GotoLobby();
        Singleton<MatchingData>.Instance.Reset();
    }

    void OnRoomChat(int senderId, string senderName, string msg){
        textChat.MsgOutput(msg);
    }

    IEnumerator WaitReset(float waitTime) {
        yield return new WaitForSeconds(waitTime);
        ShowMatchingInfo();
    }

    IEnumerator SetBackToNormalMode() {
        yield return -1;
        SetMode(0);
    }

    void MatchingArenaChange() {
        if (!Singleton<MatchingData>.Instance.isMaster) {
            return;
        }
        if (arena_list.data == null) {
            return;
        }
        // The item data holds the arena id that RoomSettingInit passed to AddItem. Re-selecting
        // the arena already stored in MatchingData sends no update.
        int rsnum = (int)arena_list.data;
        if (Singleton<MatchingData>.Instance.arena == rsnum) {
            return;
        }
        WebSocketClient.instance.UpdateMatchingArena(rsnum);
	}

    public void ChooseTeam1() {
        // Side choice is allowed only in PREPARE. If MatchingData is null, the request is still
        // sent.
        if (Singleton<MatchingData>.Instance != null && Singleton<MatchingData>.Instance.state != MatchingData.PREPARE)
            return;
        WebSocketClient.instance.PrivateChooseSide(0);
    }

    public void ChooseTeam2() {
        if (Singleton<MatchingData>.Instance != null && Singleton<MatchingData>.Instance.state != MatchingData.PREPARE)
            return;
        WebSocketClient.instance.PrivateChooseSide(1);
    }

    /// <summary>
    /// The master validates tickets and moves the room to READY. Other players toggle their ready
    /// flag, and must first confirm the ticket cost when a ticket is set.
    /// </summary>
    public void StartRoom(GameObject go = null) {
        if (Singleton<MatchingData>.Instance.isMaster) {
            if (Singleton<MatchingData>.Instance.bet > 0) {
                string set_bet = betArray[Singleton<MatchingData>.Instance.bet-1];
                // Drops the three-character prefix, so "(g)500" gives 500. A "(c)" prefix is
                // checked against crystal and a "(g)" prefix against gold.
                int set_num = int.Parse(set_bet.Substring(3));
                foreach (ServerRoomPlayer player in Singleton<MatchingData>.Instance.players) {
                    // Seats with id 0 are empty and skipped. The first player who is short shows
                    // the alert, and the state change is not sent.
                    if (player.id == 0)
                        continue;
                    // 有门票的时候， 无论有没有打开开关，都按照门票的类型和数量检查每个人，不够检查的按钮启动
                    if ((set_bet.StartsWith("(c)") && player.crystal < set_num) || (set_bet.StartsWith("(g)") && player.gold < set_num)) { 
                        Alert.Init(Localization.Format("bet-not-enough", player.name));
                        textChat.MsgOutput(Localization.Format("bet-not-enough", player.name));
                        return;
                    }
                }
            }
            WebSocketClient.instance.UpdateMatchingState(MatchingData.READY);
        } else {
            if (!Singleton<MatchingData>.Instance.selfReady) {
                if (Singleton<MatchingData>.Instance.bet > 0) {
                    string ticket_str = betArray[Singleton<MatchingData>.Instance.bet - 1];
                    // Shows the raw ticket entry, such as "(c)10", in the confirmation text.
                    Alert.Init(Localization.Format("ticket-confirm", ticket_str), () => {
                        WebSocketClient.instance.UpdateMatchingReady(true);
                    }, () => { }, ItemInfo.ItemType.NONE);
                } else {
                    WebSocketClient.instance.UpdateMatchingReady(true);
                }
            } else {
                WebSocketClient.instance.UpdateMatchingReady(false);
            }
        }
    }

    /// <summary>
    /// Locks every room control before asking the server for START. Only the start button is
    /// re-enabled if the request fails.
    /// </summary>
    void CallStart() {
        start_btn.isEnabled = false;
        leave_btn.isEnabled = false;
        public_btn.gameObject.SetActive(false);
        arena_list.GetComponent<UIButton>().isEnabled = false;
        toggle_max_income.GetComponent<UIToggle>().enabled = false;
        if (Singleton<MatchingData>.Instance.isMaster) {
            WebSocketClient.instance.UpdateMatchingState(MatchingData.START, (bool s) => {
                if (!s) {
                    start_btn.isEnabled = true;
                }
                return false;
            });
        }
    }

	/// <summary>
	/// An empty seat picks a side: icons 1 and 3 select side 0 and icons 2 and 4 select side 1. On
	/// another player's seat, the master gets a kick button instead.
	/// </summary>
	public void ClickPlayer(GameObject go){
        RoomPlayer rp = go.GetComponent<RoomPlayer> ();
		if (rp.id == 0) {
                if(go == this.playerIcon1.gameObject || go == this.playerIcon3.gameObject){
            ChooseTeam1();
                }else{
                ChooseTeam2();
		}
        } else if (Singleton<MatchingData>.Instance.isMaster && rp.id != Singleton<PlayerData>.Instance.id) {
			kick_index = rp._index;
			// Places the kick button at the icon's position, then shifts it right by the width
			// difference between the icon and the button.
			float offset = go.GetComponent<UISprite> ().width - this.kick_btn.GetComponent<UISprite>().width;
			kick_btn.transform.position = go.transform.position;
			kick_btn.transform.localPosition = new Vector3 (kick_btn.transform.localPosition.x + offset, kick_btn.transform.localPosition.y, kick_btn.transform.localPosition.z);
			kick_obj.SetActive (true);
		}
	}

	public void ClickKickCancel (GameObject go){
		this.kick_obj.SetActive (false);
	}

	public void OnClickKick(){
		WebSocketClient.instance.UpdateMatchingKick(kick_index);
		this.kick_obj.SetActive (false);
	}

	public void OnClickAI(){
		WebSocketClient.instance.UpdateMatchingAIAdd((bool s) => {
			if (s) {
				return true;
			}
			return false;
		});
	}

	/// <summary>
	/// Keeps at most one start countdown running, tracked through roomFadingCoroutine.
	/// </summary>
	public void CoroutinueGame() {
        if (roomFadingCoroutine == null) {
            roomFadingCoroutine = StartCoroutine(FadeStart());
        }
    }

    /// <summary>
    /// Locks the controls, posts "2" and "1" countdown messages one second apart, then has the
    /// master request START. If the request fails, the start button is re-enabled.
    /// </summary>
    IEnumerator FadeStart() {
        start_btn.isEnabled = false;
        leave_btn.isEnabled = false;
        public_btn.gameObject.SetActive(false);
        arena_list.GetComponent<UIButton>().isEnabled = false;
        toggle_max_income.GetComponent<UIToggle>().enabled = false;
        textChat.MsgOutput(Localization.Format("game-will-start", 2));
        SoundManager.PlaySFX("Sounds/sfx/timer");
        yield return new WaitForSeconds(1f);
        textChat.MsgOutput(Localization.Format("game-will-start", 1));
        SoundManager.PlaySFX("Sounds/sfx/timer");
        yield return new WaitForSeconds(1);
        if (Singleton<MatchingData>.Instance.isMaster) {
            WebSocketClient.instance.UpdateMatchingState(MatchingData.START, (bool s) => {
                if (!s) {
                    start_btn.isEnabled = true;
                }
                return false;
            });
        }
        // Clearing the handle at the end lets a later READY start a new countdown.
        roomFadingCoroutine = null;
    }

    void LeaveMatching(GameObject go = null) {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        WebSocketClient.instance.LeavePrivateMatch((bool s) => {
            if (s) {
                return true;
            }
            return false;
        });
    }
    /// <summary>
    /// Selects the label whose item data equals value. The items and itemData lists must line up
    /// index by index, and value must be present in itemData.
    /// </summary>
    void SetPopupListValue(UIPopupList pop, int value) {
        pop.value = pop.items[pop.itemData.IndexOf(value)];
    }

    /// <summary>
    /// Lists only arenas whose id is at or below the player's current arena. Arena id 1 gets the
    /// "unlimited" label, and every label carries the join-limit prefix.
    /// </summary>
    public static void RoomSettingInit(){
        int arenaId = Grid.GetArenaByScore(Singleton<PlayerData>.Instance.score).id;
        ArenaConfig[] arenas = Grid.GetArenaConfigs();
        // Clears the list first, so that repeated calls, as from OnLocalize, do not duplicate
        // entries.
        instance.arena_list.Clear();
        for(int i=0; i<arenas.Length; i++) {
            if(arenas[i].id > arenaId) continue;
            if (arenas[i].id == 1)
            {
               instance.arena_list.AddItem(Localization.Get("room-join-limit")+Localization.Get("room-unlimit"), arenas[i].id);
            }else{
                instance.arena_list.AddItem(Localization.Get("room-join-limit")+Localization.Get(arenas[i].name), arenas[i].id);
            }
        }
    }   
}
