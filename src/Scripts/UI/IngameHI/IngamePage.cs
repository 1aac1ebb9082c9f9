/*
 * Runs the in-match HUD. Awake clones the troop button template into a fixed pool of 16 and wires
 * click handlers once. OnEnter rebuilds the whole layout for the current match (player or watcher,
 * edit mode, playback, live mode) and subscribes to chat, gift and skill events; OnExit removes
 * those subscriptions, so the two calls must stay paired. Update polls the local PlayerSyncData
 * every frame and rewrites labels only when money, income, population or the shown time change.
 * Chat, emoji and gift messages arrive through MsgOutput and BroadcastGift and scroll across
 * pooled objects under the msgPos anchors. OnGameResult stores gameResult so OnViewBringToFront
 * can show the result banner again later.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;

public class IngamePage : MonoBehaviour
{
    public UILabel ping_txt;
    public UILabel time_txt;
    public UILabel time_total_txt;
    public UISprite time_circle;
    public PlayerHUDInfo[] playerHeads;
	public IngameHeroInfo heroConfigPanel;
    public TroopTip tip;
    public MyUIInput input;

    public UIButton emoji_btn;
    public GameObject emoji_bar;
    public GameObject chat;
    public GameObject chat_team;
    public UIWidget chat_bg;

    public GameObject[] emojis;
    public Transform[] msgPos;

    public IngameTroopBtn tempBtn;

    /// <summary>
    /// Built in Awake rather than assigned in the inspector: slot 0 is tempBtn and slots 1 to 15
    /// are its clones under the same parent.
    /// </summary>
    [NonSerialized, HideInInspector]
    public IngameTroopBtn[] btnz;
    public UIButton[] btn_gift;
    public IconBase[] icon_gift;
    public UISprite bottom_bar_spr;
    public UISlider record_progress;
    public UILabel time_now;
    public UILabel time_all;
    public GameObject gift_bar;

    /// <summary>
    /// Troop IDs chosen for this match, filled in OnEnter. Index i of this array drives btnz[i], so
    /// its length must not exceed 16. Array.IndexOf on it maps a selected troop ID back to its
    /// button.
    /// </summary>
    int[] troopSelected;

    public UILabel selfMoney;
    public UILabel selfIncome;
    public UILabel selfPopulation;
    public UISprite sign;
    /// <summary>
    /// Cached from sign in Awake. It stays null when sign has no ScaleSelf, and ScaleTroopSign
    /// checks for that.
    /// </summary>
    ScaleSelf signScale;

    public UIButton gameWinResult;
    public UIButton gameLoseResult;
    public ParticleVector particleWin;
    public ParticleVector particleLose;
    public Transform resultShadow;

    public GiftConfirmView giftConfirmView;

    public GameObject gameStart;

    public UILabel arena_txt;

    public UITexture miniMap;

    public SkillHUD skill_hud;
    public SkillBtn btn_skill;

    public IngameLiveBoard liveBoard;

    public UISprite spr_btnz_bg;

    public UIButton config_btn;
    public GameObject configPanelObj;
    public UIButton config_close_btn;
    public UIButton config_close_screen;
    public UIButton camera_set_btn;
    public UIButton game_quit_btn;
    public UILabel camera_set_lbl;
    public UIButton start_game_btn;

    public UILabel start_game_lbl;

    public UISprite remove_troop_spr;

    public UILabel embattle_hint_txt;
    public tk2dSprite range_texture;
    /// <summary>
    /// Pool of range sprites cloned from range_texture. ScaleEmbattleRange takes one per embattle
    /// range, and the leftovers are handed to MoveAway, which deactivates them.
    /// </summary>
    ListContainer<tk2dSprite> range_container;
    public tk2dSprite self_line;
    /// <summary>
    /// Target x for self_line in manual mode. OnEnter starts it at the player's side limit, and
    /// Update pushes it toward the front-most troops before easing the line toward it.
    /// </summary>
    float linePosX;
    /// <summary>
    /// Distance per frame that self_line moves toward linePosX. Moving back toward the player's own
    /// side uses twice this value.
    /// </summary>
    public float line_speed = 0.02f;
    public float left_line_limit_X = -5f;
    public float right_line_limit_X = 5f;
    private System.Random random = new System.Random();
    /// <summary>
    /// Sender IDs whose chat and emoji messages MsgOutput drops before any other filter runs.
    /// </summary>
    public List<int> silentUserIDs = new List<int>();

    // Hero HUD
    public HeroHealthBar[] hero_health_bars;

    /// <summary>
    /// When true, MsgOutput drops messages from senders who are neither the local player nor in the
    /// room's player list.
    /// </summary>
    public bool noWatchers { get; set; }
    public bool noGiftInfo { get; set; }

    public SingleResultBar resultBar;
    /// <summary>
    /// 0 means no result yet, 1 a win and -1 a loss. ShowGameResult sets it, OnEnter resets it, and
    /// OnViewBringToFront reads it to restore the banner.
    /// </summary>
    int gameResult = 0;

    /// <summary>
    /// Set by each Awake, so the instance that woke last is the one exposed.
    /// </summary>
    static IngamePage _instance;
    public static IngamePage Instance { get { return _instance; } }
    void Awake()
    {
        _instance = this;

        // Fixed capacity of 16 troop slots. Slots beyond troopSelected.Length are cleared with ID
        // -1 in OnEnter rather than destroyed.
        btnz = new IngameTroopBtn[16];
        btnz[0] = tempBtn;
        for (int i = 1; i < btnz.Length; i++)
        {
            IngameTroopBtn btn = Instantiate(tempBtn.gameObject, tempBtn.transform.parent).GetComponent<IngameTroopBtn>();
            btnz[i] = btn;
        }
        if (sign != null)
        {
            signScale = sign.GetComponent<ScaleSelf>();
        }

        // These three subscriptions are made once per page lifetime in Awake, unlike the chat and
        // skill handlers, which OnEnter adds and OnExit removes on every match.
        DFE.instance.onGameResult += OnGameResult;
        DFE.instance.onGameStart += OnGameStart;
        RoomClient.instance.onJoinRoomSecPart += ShowAttention;

        range_container = new ListContainer<tk2dSprite>(range_texture, true);
        emoji_btn.onClick.Add(new EventDelegate(ShowEmojiBar));
        gameWinResult.onClick.Add(new EventDelegate(OnClickResult));
        gameLoseResult.onClick.Add(new EventDelegate(OnClickResult));
        // Clicking the dimmed backdrop behind the result banner acts like clicking the banner
        // itself.
        UIEventListener.Get(resultShadow.gameObject).onClick = OnClickResultBG;

        input.onSubmit.Add(new EventDelegate(MsgInput));

        start_game_btn.onClick.Add(new EventDelegate(ClickStartEmbattleGame));

        UIEventListener.Get(remove_troop_spr.gameObject).onClick += SwitchRemoveMode;
        EventDelegate.Add(config_btn.onClick, ShowConfigPanel);

        foreach (var head in playerHeads)
        {
            UIEventListener.Get(head.gameObject).onClick += OnClickHead;
        }

        for (int i = 0; i < btnz.Length; i++)
        {
            UIEventListener listener = UIEventListener.Get(btnz[i].gameObject);
            // Removing the handler before adding it keeps each listener from holding it twice if
            // this code runs again.
            listener.onClick -= OnClickTroopIcon;
            listener.onClick += OnClickTroopIcon;
        }
        for (int i = 0; i < btn_gift.Length; i++)
        {
            UIEventListener.Get(btn_gift[i].gameObject).onClick += OnClickGiftIcon;
        }
        foreach (var emoji in emojis)
        {
            UIEventListener.Get(emoji).onClick += EmojiPop;
        }
        UIEventListener.Get(chat).onClick += OnChat;
        UIEventListener.Get(chat_team).onClick += OnChatTeam;

        // When the start banner's scale tween ends, OnFinishStartTween hides the banner; OnEnter
        // restarts the tween for each match.
        var start_tween = gameStart.GetComponent<TweenScale>();
        start_tween.SetOnFinished(OnFinishStartTween);

        resultBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the HUD for a new match. It adds event handlers with +=, so each call must be
    /// balanced by OnExit before it runs again; OnEmbattleGameStart does exactly that when it
    /// rebuilds the page.
    /// </summary>
    void OnEnter()
    {
        // Depth-only clearing lets the UI camera draw over the game camera's image. OnDisable
        // switches it back to SolidColor.
        GameCamera.instance.uiCamera.clearFlags = CameraClearFlags.Depth;
        gameResult = 0;
        GameCamera.instance.gameObject.SetActive(true);
        HideTooltip();

        MsgClear();

        resultBar.gameObject.SetActive(false);

        // The singleton MsgPosGetter is reset here because MsgOutput asks it for the y of each
        // scrolling text line.
        Singleton<MsgPosGetter>.Instance.Reset();

        giftConfirmView.gameObject.SetActive(false);

        // 表情框和聊天对话框
        Vector3 emoji_pos = emoji_bar.transform.localPosition;
        // With more than two players in the match (for example 2v2 with four entries), the team
        // chat button is shown, the chat background widens from 814 to 884, and the emoji bar
        // shifts 27 to the left.
        if (DFE.instance.playerSyncDataDic.Count > 2)
        {
            chat_team.gameObject.SetActive(true);
            chat_bg.width = 884;
            emoji_pos.x = -27;
        }
        else 
        {
            chat_team.gameObject.SetActive(false);
            chat_bg.width = 814;
            emoji_pos.x = 0;
        }
        emoji_bar.transform.localPosition = emoji_pos;

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_SIGN_SCALE, ScaleTroopSign);
        // In manual mode the line starts at the player's own limit: -5 on the left and 5 on the
        // right with the default fields. Update then moves it each frame.
        if (DFE.instance.gameMode == DFE.GameMode.Manual_Mode)
        {
            linePosX = GameCamera.instance.isLeft ? left_line_limit_X : right_line_limit_X;
            self_line.transform.position = new Vector3(linePosX, self_line.transform.position.y, self_line.transform.position.z);
            self_line.gameObject.SetActive(true);
        }
        else
        {
            self_line.gameObject.SetActive(false);
        }

        // The progress slider and total time label appear only during playback. Update advances
        // the slider while it is active in the hierarchy.
        record_progress.gameObject.SetActive(GamePlayback.IsPlayback());
        if (GamePlayback.IsPlayback())
        {
            time_all.text = GetTimeString(GamePlayback.instance.durationTime);
        }

        TutorialCanvas.Enable(true);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_CHECK, TutorialManager.CONDITION_IN_GAME);

        // Classic sound uses one fixed battle track. Otherwise the terrain picks the music and
        // ambient effect, and the second numeric argument to PlayBGM is 3 normally and 0.5 in
        // emMode, where the start effect and ambient effect are also skipped.
        if (SoundManager.isClassic)
        {
            SoundManager.PlayBGM("Sounds/bgm/sd_game", 2f, 0.0f, true);
        }
        else
        {
            if (!DFE.instance.emMode)
            {
                SoundManager.PlaySFX("Sounds/sfx/23-field-start");
            }

            float f = (!DFE.instance.emMode) ? 3f : 0.5f;
            string bgm = string.Empty;
            string sfx = string.Empty;
            if (Singleton<TilemapManager>.Instance.TerrainID == TerrainType.castle)
            {
                bgm = "Sounds/bgm/29-castle";
                sfx = "Sounds/sfx/Fcastle";
            }
            else if (Singleton<TilemapManager>.Instance.TerrainID == TerrainType.town)
            {
                bgm = "Sounds/bgm/26-grass-land";
                sfx = "Sounds/sfx/Fgrass";
            }
            else if (Singleton<TilemapManager>.Instance.TerrainID == TerrainType.snow)
            {
                bgm = "Sounds/bgm/28-snow-land";
                sfx = "Sounds/sfx/Fsnow";
            }
            SoundManager.PlayBGM(bgm, 3f, f, true);
            if (!DFE.instance.emMode)
            {
                SoundManager.PlaySFX(sfx);
            }
        }

        if (DFE.instance.roomType == DFE.RoomType.GVG_Record)
        {
            SoundManager.PlaySFX("Sounds/sfx/cheer");
        }

        IngameHint.HideAll();

        btn_skill.state = SkillBtn.State.DISABLE;

        // Troop list source, in order: online player data, then the JSON array saved for offline
        // play, then the global default. A saved string that fails to parse falls back to the
        // default instead of throwing.
        if (WebSocketClient.instance.IsConnected)
        {
            troopSelected = Singleton<PlayerData>.Instance.troopSelected;
        }
        else if (PlayerPrefs.HasKey("offline_troop_array"))
        {
            // offline mode, use remembered troops
            var typeString = PlayerPrefs.GetString("offline_troop_array");
            try
            {
                troopSelected = DataParser.DeserializeObject<int[]>(typeString);
            }
            catch
            {
                troopSelected = GlobalConfig.DEFAULT_TROOP_SELECTED;
            }
        }
        else
        {
            troopSelected = GlobalConfig.DEFAULT_TROOP_SELECTED;
        }

        gift_bar.gameObject.SetActive(false);

        liveBoard.Clear();

        spr_btnz_bg.gameObject.SetActive(false);

        // 自己
        if (PlayerSyncData.isPlayer)
        {
            spr_btnz_bg.gameObject.SetActive(true);
            // Buttons are spaced 75 apart and centred on x=0. With 6 troops x starts at
            // -75*6*0.5+37.5 = -187.5, giving -187.5, -112.5, -37.5, 37.5, 112.5 and 187.5.
            const float d = 75f;
            float x = -d * troopSelected.Length * 0.5f + d * 0.5f;
            float y = btnz[0].transform.localPosition.y;
            float z = btnz[0].transform.localPosition.z;

            for (int i = 0; i < troopSelected.Length; i++)
            {
                btnz[i].SetTroopID(troopSelected[i]);
                // Each button gets the battle stats of level 1 of its troop for this player's ID,
                // and its affordability is primed with the current income.
                EnetityInfo ei = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, troopSelected[i], 1);
                btnz[i].SetDetail(ei);
                btnz[i].transform.localPosition = new Vector3(x, y, z);
                x += d;
                btnz[i].OnIncomeChanged(PlayerSyncData.self.income);
            }
            // Unused slots get troop ID -1, so a previous match's troops do not stay on them.
            for (int i = troopSelected.Length; i < btnz.Length; i++)
            {
                btnz[i].SetTroopID(-1);
            }

            // Online, the default selection is the first troop in the player's list; offline it is
            // troop ID 0, which Update replaces with troopSelected[0] if that ID is not in the
            // list.
            PlayerSyncData.self.selectedId = WebSocketClient.instance.IsConnected ? Singleton<PlayerData>.Instance.troopSelected[0] : 0;
            bottom_bar_spr.alpha = 1f;

            PlayerSyncData self = PlayerSyncData.self;
            // The labels are written directly just below. Zeroing the caches makes Update rewrite
            // any label whose value differs from 0.
            _last_income = 0f;
            _last_money = 0;
            _last_population = 0;

            selfMoney.gameObject.SetActive(true);
            selfIncome.gameObject.SetActive(true);
            selfPopulation.gameObject.SetActive(true);

            selfMoney.text = self.money.ToString();
            selfIncome.text = self.income.ToString();
            selfPopulation.text = self.population.ToString();

            sign.gameObject.SetActive(true);

            // Skill button state: online outside embattle levels it shows COOLDOWN if charges
            // remain, else INACTIVE. Offline dev builds get 100 charges, game time set to 300 and
            // ACTIVE. Everything else is DISABLE.
            if (WebSocketClient.instance.IsConnected && !DFE.instance.embattleLevels)
            {
                if (self.skillTimes > 0)
                {
                    btn_skill.state = SkillBtn.State.COOLDOWN;
                }
                else
                {
                    btn_skill.state = SkillBtn.State.INACTIVE;
                }
            }
            else if (CloudNet.instance.IsDev && !DFE.instance.embattleLevels)
            {
                self.skillTimes = 100;
                DFE.instance.gametimeSinceStartup = 300f;
                btn_skill.state = SkillBtn.State.ACTIVE;
            }
            else
            {
                btn_skill.state = SkillBtn.State.DISABLE;
            }

            ActiveSkillInfo skillInfo = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(self.currentHero);
            btn_skill.SetSkillSprite(skillInfo.icon);

            // Applied after the state above and overriding it: in BATTLE rooms whose arena is
            // below the configured unlock arena, the skill button is forced to INACTIVE.
            int skillUnlockAt = (int)Grid.GetGameConfig("skill_unlock_at_arena");
            
            if (Singleton<RoomData>.Instance.type == (int)RoomData.GameMode.BATTLE &&
                Singleton<RoomData>.Instance.arena < skillUnlockAt)
            {
                btn_skill.state = SkillBtn.State.INACTIVE;
            }

            // Edit mode starts with no troop selected and the eraser off. The confirm button reads
            // battle-start for embattle battles and embattle level rooms, and save otherwise. The
            // emoji button and round timer are hidden.
            if (DFE.instance.editMode)
            {
                PlayerSyncData.self.selectedId = -1;
                EmbattleHelper.RemoveTroopMode = false;
                start_game_btn.gameObject.SetActive(true);
                start_game_lbl.text = DFE.instance.embattleBattle || DFE.instance.roomType == DFE.RoomType.Embattle_Level ?
                    Localization.Get("battle-start") : Localization.Get("save");
                remove_troop_spr.gameObject.SetActive(true);
                remove_troop_spr.spriteName = "btn_ingame_rubber";

                emoji_btn.gameObject.SetActive(false);
                time_txt.transform.parent.gameObject.SetActive(false);

                ScaleEmbattleRange();
                embattle_hint_txt.gameObject.SetActive(true);
                // The hint index sent is -1 when teamA already holds more than one troop, and 0
                // otherwise.
                int hintIdx = DFE.instance.teamA.Count > 1 ? -1 : 0;
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.CONTROL_EMBATTLE_HINT, hintIdx);
            }
            else
            {
                // The emoji button needs a live connection, a multiplayer mode and no playback.
                // The round timer is hidden only in Embattle_Mode.
                emoji_btn.gameObject.SetActive(WebSocketClient.instance.IsConnected && !DFE.instance.IsSingleMode() && !GamePlayback.IsPlayback());
                time_txt.transform.parent.gameObject.SetActive(DFE.instance.gameMode != DFE.GameMode.Embattle_Mode);
                start_game_btn.gameObject.SetActive(false);
                remove_troop_spr.gameObject.SetActive(false);

                // Nothing is taken from the pool after Reset here, so UnifyRest hides every range
                // sprite left over from an edit session.
                range_container.Reset();
                range_container.UnifyRest(MoveAway);
                embattle_hint_txt.gameObject.SetActive(false);
            }

            game_quit_btn.gameObject.SetActive(DFE.instance.IsSingleMode());

            // AutoHintManager is initialised with the side opposite to the player's own isLeft
            // value.
            bool is_left = !self.isLeft;
            AutoHintManager.instance.Initial(is_left);

            // Must come after the troop buttons are set up, because AdjustResourceBarPos reads
            // hasSkill from slots 6 to 9.
            AdjustResourceBarPos();
        }
        // Watcher
        else
        {
            // Watchers cannot deploy troops, so every slot is cleared.
            for (int i = 0; i < btnz.Length; i++)
            {
                btnz[i].SetTroopID(-1);
            }

            _last_income = _last_money = _last_population = 0;
            // viewMode watchers still see the resource labels, placed the same way as a player's.
            if (DFE.instance.viewMode)
            {
                selfMoney.gameObject.SetActive(true);
                selfIncome.gameObject.SetActive(true);
                selfPopulation.gameObject.SetActive(true);

                AdjustResourceBarPos();
            }
            else
            {
                selfMoney.gameObject.SetActive(false);
                selfIncome.gameObject.SetActive(false);
                selfPopulation.gameObject.SetActive(false);
            }
            if (DFE.instance.liveMode)
            {
                liveBoard.Refresh();
                gift_bar.gameObject.SetActive(true);

                // Each gift icon is refreshed with its item's current count and level. Clearing
                // check means the purchase confirmation shows again for items the watcher does not
                // own.
                for (int i = 0; i < icon_gift.Length; i++)
                {
                    IngameGiftBtn e = icon_gift[i].GetComponent<IngameGiftBtn>();
                    e.check = false;
                    ItemProperty ip = Singleton<ItemConfig>.Instance.GetItemProperty((int)e.id);
                    int num = Singleton<PlayerData>.Instance.GetItemNum(e.id);
                    icon_gift[i].SetItemInfo(ip, num, (int)ip.level);
                }
            }

            game_quit_btn.gameObject.SetActive(true);

            sign.gameObject.SetActive(false);
            btn_skill.state = SkillBtn.State.DISABLE;
            start_game_btn.gameObject.SetActive(false);
            remove_troop_spr.gameObject.SetActive(false);

            range_container.Reset();
            range_container.UnifyRest(MoveAway);
            embattle_hint_txt.gameObject.SetActive(false);

            emoji_btn.gameObject.SetActive(true);
            time_txt.transform.parent.gameObject.SetActive(true);
        }

        // Also plays the cancel sound and sends ON_HIDE_INGAME_CONFIG, so entering the page runs
        // the same path as closing the panel.
        HideConfigPanel();

        gameWinResult.gameObject.SetActive(false);
        gameLoseResult.transform.parent.gameObject.SetActive(false);
        resultShadow.gameObject.SetActive(false);
        miniMap.enabled = false;

        
        emoji_bar.SetActive(false);
        // Zeroed timers mean the first emoji or chat message of a match is not throttled by a
        // previous match's timestamps.
        lastPopEmojiTime = 0f;
        lastChatTime = 0f;
        enableShowTip = true;
        skill_hud.Hide();

        // These handlers are added on every OnEnter and removed in OnExit. Skill events are taken
        // from both RoomData and RoomClient.
        WebSocketClient.instance.onBroadcastGift += BroadcastGift;
        RoomData.onRoomChat += MsgOutput;
        Singleton<RoomData>.Instance.onRoomSkill += onRoomSkill;
        Singleton<RoomData>.Instance.onRoomSkillEntity += onRoomSkillEntity;
        RoomClient.instance.onRoomSkill += onRoomSkill;
        RoomClient.instance.onRoomSkillEntity += onRoomSkillEntity;

        // Room players report their initial troop selection to the server along with the current
        // game time and ping.
        if (RoomData.isRoomPlayer)
        {
            RoomClient.instance.SelectTroop(PlayerSyncData.self.selectedId, Singleton<Game.GTime.GameTimeMgr>.Instance.GetGameTime(), WebSocketClient.instance.ping);
        }

        heroConfigPanel.gameObject.SetActive(false);
        config_btn.gameObject.SetActive(true);

        // set camera no matter camera or spectator
        if (PlayerSyncData.isPlayer)
        {
            GameCamera.instance.SkillForceUnlockCamera();
            // The camera stays locked on the player for 2 seconds at start, or not at all in
            // emMode, and the same value is used in ShowAttention.
            GameCamera.instance.lockTime = DFE.instance.emMode ? 0 : 2f;
            GameCamera.instance.UsePPMRecord(0);

            if (DFE.instance.editMode)
            {
                // In edit mode the camera aims 1.5 units right of the player's base. Outside it,
                // single-player matches also run the boss attention animation here.
                GameCamera.instance.targetPosition = PlayerSyncData.self.position + Vector3.right * 1.5f;
            }
            else
            {
                GameCamera.instance.targetPosition = PlayerSyncData.self.position;
                if (DFE.instance.IsSingleMode())
                {
                    ShowAttention();
                }
            }

            if (DFE.instance.IsSingleMode())
            {
                // Single-player modes use the label key mode{n}. Room types from Recruit_Test
                // upward all share mode1, and earlier types use their enum value; for example, a
                // value of 2 gives mode2.
                int idx = DFE.instance.roomType >= DFE.RoomType.Recruit_Test ? 1 : (int)DFE.instance.roomType;
                arena_txt.text = Localization.Get(string.Format("mode{0}", idx));
            }
            else
            {
                if (DFE.instance.roomType == DFE.RoomType.Private_Game)
                {
                    if (DFE.instance.gameMode == DFE.GameMode.Normal_Mode)
                    {
                        arena_txt.text = Localization.Get("normal-mode");
                    }
                    else if (DFE.instance.gameMode == DFE.GameMode.Mono_Troop_Mode)
                    {
                        arena_txt.text = Localization.Get("mono-troop-mode");
                    }
                    else if (DFE.instance.gameMode == DFE.GameMode.Manual_Mode)
                    {
                        arena_txt.text = Localization.Get("manual-mode");
                    }
                }
                else
                {
                    // Ranked rooms show the arena's localised name when a config exists for that
                    // arena number, and the bare number otherwise.
                    ArenaConfig arena = Grid.GetArenaConfig(Singleton<RoomData>.Instance.arena);
                    if (arena != null)
                    {
                        arena_txt.text = Localization.Format("arena-level", Localization.Get(arena.name));
                    }
                    else
                    {
                        arena_txt.text = Localization.Format("arena-level", Singleton<RoomData>.Instance.arena);
                    }
                }
            }

            if (!DFE.instance.emMode)
            {
                // The start banner is replayed from its first frame with a 0.3 second delay, and
                // OnFinishStartTween hides it afterward.
                gameStart.SetActive(true);
                TweenScale ts = gameStart.GetComponent<TweenScale>();
                ts.delay = 0.3f;
                ts.ResetToBeginning();
                ts.PlayForward();
            }
            else
            {
                gameStart.SetActive(false);
            }
        }
        else if (DFE.instance.viewMode)
        {
            GameCamera.instance.lockTime = 0;
            // viewMode watchers look at the player in position 1, offset 1.5 units right, without
            // a camera lock.
            GameCamera.instance.targetPosition = DFE.instance.GetPlayerSyncDataByPos(1).position + Vector3.right * 1.5f;
            GameCamera.instance.UsePPMRecord(0);

            gameStart.SetActive(false);
        }
        else
        {
            gameStart.SetActive(false);
        }

        // Set Heroic Initial
        int scopeCount = Mathf.CeilToInt(DFE.instance.playerSyncDataDic.Count * 0.5f) * 2; // Left & Right 
        for (int i = 0; i < scopeCount; i++)
        {
            PlayerSyncData data = DFE.instance.GetPlayerSyncDataByPos(i + 1); // pos index start at 1
            if (data == null)
            {
                hero_health_bars[i].gameObject.SetActive(false);
                playerHeads[i].gameObject.SetActive(false);
                continue;
            }

            hero_health_bars[i].gameObject.SetActive(true);
            playerHeads[i].gameObject.SetActive(true);
            hero_health_bars[i].Initial(data);
            playerHeads[i].Initial(data);
        }

        // Slots past scopeCount are hidden. The loop is bounded by hero_health_bars.Length, so
        // playerHeads must be at least that long.
        for (int i = scopeCount; i < hero_health_bars.Length; i++)
        {
            hero_health_bars[i].gameObject.SetActive(false);
            playerHeads[i].gameObject.SetActive(false);
        }
        SetMoneyIcon();
    }

    /// <summary>
    /// Finds the money icon as a child of selfMoney named "money_icon" and switches its sprite
    /// between the embattle and normal money art.
    /// </summary>
    private void SetMoneyIcon()
    {
        UISprite icon = selfMoney.transform.Find("money_icon").GetComponent<UISprite>();
        if (DFE.instance.emMode)
        {
            icon.spriteName = "embattle_money";
        }
        else
        {
            icon.spriteName = "game_money";
        }
    }

    /// <summary>
    /// Raises the resource labels to y=91 when any of troop slots 6 to 9 has a skill, and puts them
    /// at y=53 otherwise. x is kept, and z becomes 0 because the two-argument Vector3 constructor
    /// is used.
    /// </summary>
    private void AdjustResourceBarPos()
    {
        bool hasSkill = false;
        for (int i = 6; i < 10; ++i)
        {
            if (btnz[i].hasSkill)
            {
                hasSkill = true;
                break;
            }
        }

        float y = hasSkill ? 91 : 53;
        Vector3 pos0 = new Vector3(selfMoney.transform.localPosition.x, y);
        Vector3 pos1 = new Vector3(selfIncome.transform.localPosition.x, y);
        Vector3 pos2 = new Vector3(selfPopulation.transform.localPosition.x, y);
        selfMoney.transform.localPosition = pos0;
        selfIncome.transform.localPosition = pos1;
        selfPopulation.transform.localPosition = pos2;
    }

    /// <summary>
    /// Recentres and locks the camera on the player's base. During the first 3 seconds of game time
    /// outside emMode and edit mode, it also plays the boss's attention animation. Both
    /// RoomClient's second join phase and OnEnter for single-player modes call it.
    /// </summary>
    public void ShowAttention()
    {
        if (PlayerSyncData.isPlayer)
        {
            GameCamera.instance.SkillForceUnlockCamera();
            GameCamera.instance.lockTime = DFE.instance.emMode ? 0 : 2f;
            GameCamera.instance.UsePPMRecord(GameCamera.instance.lockTime);

            if (!DFE.instance.editMode)
            {
                GameCamera.instance.targetPosition = PlayerSyncData.self.position;
                if (PlayerSyncData.self.boss != null && DFE.instance.gametimeSinceStartup < 3 && !DFE.instance.emMode)
                {
                    // Reuses a pooled AnimState when StateBase.Obtain has one and creates a new
                    // one otherwise.
                    AnimState state = (AnimState)StateBase.Obtain(typeof(AnimState));
                    if (state == null)
                    {
                        state = new AnimState();
                    }
                    Troop t = PlayerSyncData.self.boss;
                    // For these three troop IDs the sequence starts from idle2 instead of idle.
                    if (t.troopId == 1010 ||
                        t.troopId == 1009 ||
                        t.troopId == 1011)

                    {
                        state.Init(PlayerSyncData.self.boss, new string[] { "idle2", "attention" });
                    }
                    else
                    {
                        state.Init(PlayerSyncData.self.boss, new string[] { "idle", "attention" });
                    }
                    
                    state.SetTime(2.8f);
                    PlayerSyncData.self.boss.SwitchState(state);
                }
            }
        }
    }

    /// <summary>
    /// Hides the manual-mode line, every embattle range sprite and the embattle hint without
    /// running the rest of OnEnter.
    /// </summary>
    public void ClearUnused()
    {
        self_line.gameObject.SetActive(false);
        range_container.Reset();
        range_container.UnifyRest(MoveAway);
        embattle_hint_txt.gameObject.SetActive(false);
    }

    /// <summary>
    /// Listeners registered here last while the page is enabled, unlike the OnEnter subscriptions.
    /// The ENABLE_SHOW_TIP handler is a lambda, so OnDisable removes it with the ID-only
    /// RemoveListener overload.
    /// </summary>
    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SKILL_SILENCE, OnSilenceSkill);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SKILL_NUMBER_CHANGED, OnSkillNumChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EMBATTLE_GAME_START, OnEmbattleGameStart);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.LOOK_TARGET_CHANGED, OnLookTargetChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ENABLE_SHOW_TIP, no => 
        { 
            enableShowTip = (bool)no.GetInfo(0); 
        });
        WebSocketClient.instance.onConnect += OnConnect;
    }

    void OnDisable()
    {
        // GameCamera.instance is checked before use. When it exists, its UI camera goes back to
        // SolidColor clearing, which undoes OnEnter.
        if (GameCamera.instance != null)
        {
            GameCamera.instance.uiCamera.clearFlags = CameraClearFlags.SolidColor;
        }

        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SKILL_SILENCE, OnSilenceSkill);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SKILL_NUMBER_CHANGED, OnSkillNumChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EMBATTLE_GAME_START, OnEmbattleGameStart);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.LOOK_TARGET_CHANGED, OnLookTargetChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ENABLE_SHOW_TIP);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);

        if (WebSocketClient.instance)
        {
            WebSocketClient.instance.onConnect -= OnConnect;

            // A running rejoin coroutine is stopped so it does not keep sending JoinRoom while the
            // page is disabled.
            if (rejoinRoom != null)
            {
                StopCoroutine(rejoinRoom);
                rejoinRoom = null;
            }
        }

        TutorialCanvas.Enable(false);
    }

    /// <summary>
    /// 恢复网络
    /// </summary>
    void OnConnect()
    {
        if (!string.IsNullOrEmpty(Singleton<PlayerData>.Instance.playingRoom))
        {
            if (rejoinRoom != null)
            {
                StopCoroutine(rejoinRoom);
                rejoinRoom = null;
            }
            rejoinRoom = StartCoroutine(ReconnectRoom());
        }
        else
        {
            DFE.instance.LeaveGame(false);
        }
    }

    /// <summary>
    /// Handle to the running ReconnectRoom coroutine, so OnConnect and OnDisable can stop it.
    /// </summary>
    Coroutine rejoinRoom;

    /// <summary>
    /// Keeps sending JoinRoom until playingRoom is cleared. The inner loop waits frame by frame for
    /// the callback; a successful join clears playingRoom and ends the outer loop, and a failed one
    /// sends the request again.
    /// </summary>
    IEnumerator ReconnectRoom()
    {
        while (!string.IsNullOrEmpty(Singleton<PlayerData>.Instance.playingRoom))
        {
            bool needRetry = false;
            WebSocketClient.instance.JoinRoom(Singleton<PlayerData>.Instance.playingRoom, s =>
            {
                if (s)
                {
                    Singleton<PlayerData>.Instance.playingRoom = null;
                }
                needRetry = true;
                return true;
            });
            while (!needRetry)
            {
                // Any yielded value without special meaning, -1 here, makes Unity resume the
                // coroutine on the next frame.
                yield return -1;
            }
        }
    }

    /// <summary>
    /// Runs when the watched player changes. In live mode it repeats OnEnter's gift-bar refresh and
    /// makes the camera follow the new look target's position, if that player exists; otherwise the
    /// live board and gift bar are hidden.
    /// </summary>
    void OnLookTargetChanged(Notification no)
    {
        // Live
        if (DFE.instance.liveMode)
        {
            liveBoard.Refresh();
            gift_bar.gameObject.SetActive(true);

            for (int i = 0; i < icon_gift.Length; i++)
            {
                IngameGiftBtn e = icon_gift[i].GetComponent<IngameGiftBtn>();
                e.check = false;
                ItemProperty ip = Singleton<ItemConfig>.Instance.GetItemProperty((int)e.id);
                int num = Singleton<PlayerData>.Instance.GetItemNum(e.id);
                icon_gift[i].SetItemInfo(ip, num, (int)ip.level);
            }

            PlayerSyncData d = DFE.instance.GetPlayerSyncData(Singleton<RoomData>.Instance.look_target_id);
            if (d != null)
            {
                GameCamera.instance.followPos = d.pos;
            }
        }
        else
        {
            liveBoard.Clear();
            gift_bar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the whole HUD for the embattle match that is starting, unsubscribing first so
    /// OnEnter's handlers are not doubled.
    /// </summary>
    void OnEmbattleGameStart(Notification no)
    {
        OnExit();
        OnEnter();
    }

    void OnSilenceSkill(Notification no)
    {
        // The player ID arrives as an ObscuredInt and is converted to int; the second item says
        // whether silence begins or ends.
        int skillPlayerId = (ObscuredInt)no.GetInfo(0);
        bool isSilence = (bool)no.GetInfo(1);

        // Only a silence that affects the local player changes the skill button and troop buttons.
        if (Singleton<PlayerData>.Instance.id.Equals(skillPlayerId))
        {
            PlayerSyncData booger = DFE.instance.GetPlayerSyncData(skillPlayerId);
            // When silence ends and the boss is alive, the button goes to ACTIVE if charges remain
            // and INACTIVE if not. Silence, or a missing or dead boss, shows SILENCE.
            if (!(isSilence) && booger.boss != null && booger.boss.isAlive)
            {
                if (booger.skillTimes > 0)
                {
                    btn_skill.state = SkillBtn.State.ACTIVE;
                }
                else
                {
                    btn_skill.state = SkillBtn.State.INACTIVE;
                }
            }
            else
            {
                btn_skill.state = SkillBtn.State.SILENCE;
            }
            foreach (IngameTroopBtn btn in btnz)
            {
                btn.SetSilence(isSilence);
            }
        }
    }

    /// <summary>
    /// Can only move the skill button to INACTIVE when charges reach zero; it never re-enables it.
    /// </summary>
    void OnSkillNumChanged(Notification no)
    {
        PlayerSyncData booger = PlayerSyncData.self;
        if (booger.skillTimes <= 0)
        {
            btn_skill.state = SkillBtn.State.INACTIVE;
        }
    }

    void OnFinishStartTween()
    {
        gameStart.SetActive(false);
    }

    /// <summary>
    /// Undoes OnEnter's event subscriptions and the TROOP_SIGN_SCALE listener. It also recycles the
    /// emoji children of msgPos from index 1 upward; index 0's scrolling text is cleared by
    /// MsgClear on the next OnEnter.
    /// </summary>
    void OnExit()
    {
        WebSocketClient.instance.onBroadcastGift -= BroadcastGift;
        RoomData.onRoomChat -= MsgOutput;
        Singleton<RoomData>.Instance.onRoomSkill -= onRoomSkill;
        Singleton<RoomData>.Instance.onRoomSkillEntity -= onRoomSkillEntity;
        RoomClient.instance.onRoomSkill -= onRoomSkill;
        RoomClient.instance.onRoomSkillEntity -= onRoomSkillEntity;

        for (int i = 1; i < msgPos.Length; i++)
        {
            GameObjectPool.RecycleChildren(msgPos[i].gameObject);
        }

        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SIGN_SCALE, ScaleTroopSign);
	}

    /// <summary>
    /// Last values written to the labels, so Update touches a label only when its value changes.
    /// </summary>
    float _last_income;
    int _last_money;
    int _last_population;
    float _last_display_time;
    float _last_gametime_since_startup;
    int _last_time_now;

    void Update()
    {
        // In an embattle battle with a LevelManor, a true result from the target's
        // CheckWaitTimeout skips this whole frame's HUD update.
        if (DFE.instance.embattleBattle && DFE.instance.LevelManor != null)
        {
            // 阻止显示
            if (Singleton<PlayerData>.Instance.embattleData.target != null && Singleton<PlayerData>.Instance.embattleData.target.CheckWaitTimeout())
            {
                return;
            }
        }

        // Before the match runs, only edit mode is refreshed: the selection sign, money and
        // population. Income always shows 0 there.
        if (!DFE.instance.gameRunning)
        {
            if (DFE.instance.editMode)
            {
                PlayerSyncData booger = PlayerSyncData.self;

                int selected = Array.IndexOf(troopSelected, booger.selectedId);
                if (selected < 0)
                {
                    // A selection ID missing from troopSelected, such as -1 after deselecting,
                    // parks the sign far off screen.
                    sign.transform.position = Vector3.one * 10000f;
                }
                else
                {
                    sign.transform.position = btnz[selected].transform.position;
                }
                if (_last_money != booger.money)
                {
                    selfMoney.text = booger.money.ToString();
                    _last_money = booger.money;
                }
                if (_last_population != booger.population)
                {
                    selfPopulation.text = booger.population.ToString();
                    _last_population = booger.population;
                }
                selfIncome.text = "0";

                if (Input.GetMouseButtonDown(0))
                {
                    HideTooltip();
                }
            }

            return;
        }

        // Shows gameTime+1, wrapped by RoundTime when it goes over. With RoundTime 60: gameTime
        // 29.5 shows 30, and gameTime 59.2 gives 60.2, wraps to 0.2 and shows 0.
        float left_time = DFE.instance.gameTime + 1f;
        left_time = left_time > DFE.instance.RoundTime ? left_time - DFE.instance.RoundTime : left_time;
        if (_last_display_time != left_time)
        {
            time_txt.text = ((int)left_time).ToString();
            _last_display_time = left_time;
        }
        // Maps elapsed time to a fill between 0.94 and 0.06. With RoundTime 60, gameTime 0 gives
        // 0.94, 30 gives 0.5*0.88+0.06 = 0.5, and 60 gives 0.06.
        time_circle.fillAmount = (1f - DFE.instance.gameTime / Mathf.FloorToInt(DFE.instance.RoundTime)) * 0.88f + 0.06f;

        // Emoji buttons inside the bar are shown to players only, set again every frame.
        for (int i = 0; i < emojis.Length; i++)
        {
            emojis[i].SetActive(PlayerSyncData.isPlayer);
        }

        // Offline, total game time (mm:ss) replaces the ping display; online, the ping is shown
        // and the total time is blanked.
        if (!WebSocketClient.instance.IsConnected)
        {
            if (_last_gametime_since_startup != DFE.instance.gametimeSinceStartup)
            {
                time_total_txt.text = Localization.Format("game-time", TimeDisplay(DFE.instance.gametimeSinceStartup));
                _last_gametime_since_startup = DFE.instance.gametimeSinceStartup;
            }
            ping_txt.text = null;
        }
        else
        {
            time_total_txt.text = string.Empty;
            ping_txt.text = WebSocketClient.instance.ping.ToString();
        }

        if (PlayerSyncData.isPlayer)
        {
            PlayerSyncData booger = PlayerSyncData.self;

            // 追踪当前选中项
            sign.gameObject.SetActive(booger.selected);
            EnetityInfo info = Grid.GetEnetityInfoByID(booger.troopOutId);

            // Mono Troop Mode 复制军队模式
            if (DFE.instance.gameMode == DFE.GameMode.Mono_Troop_Mode && booger.population > info.population && booger.money > info.cost)
            {
                sign.alpha = 0.5f;
                int last_selected = Array.IndexOf(troopSelected, booger.lastSelectedId);
                sign.transform.position = btnz[last_selected].transform.position;
            }
            else
            {
                sign.alpha = 1f;
                // A selected ID not found in troopSelected is replaced with the first troop, so
                // the sign always has a button to sit on.
                int selected = Array.IndexOf(troopSelected, booger.selectedId);
                if (selected < 0)
                {
                    booger.selectedId = troopSelected[0];
                    selected = 0;
                }
                sign.transform.position = btnz[selected].transform.position;
            }

            if (_last_money != booger.money)
            {
                selfMoney.text = booger.money.ToString();
                _last_money = booger.money;
            }
            // An income change also recalculates every troop button's affordability display, not
            // just the label.
            if (_last_income != booger.income)
            {
                selfIncome.text = booger.income.ToString();
                _last_income = booger.income;

                // 刷新btnz
                for (int i = 0; i < btnz.Length; i++)
                {
                    btnz[i].OnIncomeChanged(_last_income);
                }
            }
            if (_last_population != booger.population)
            {
                selfPopulation.text = booger.population.ToString();
                _last_population = booger.population;
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            HideTooltip();
        }

        // Playback progress is measured against Time.time from the playback start. The mm:ss label
        // is rewritten only when the whole second changes.
        if (record_progress.gameObject.activeInHierarchy)
        {
            float now = Time.time - GamePlayback.instance.startTime;
            int _now = (int)now;
            record_progress.value = now / GamePlayback.instance.durationTime;
            if (_now != _last_time_now)
            {
                time_now.text = GetTimeString(now);
                _last_time_now = _now;
            }
        }

        // For the left side, linePosX moves right to the furthest teamA troop, then back left to
        // any teamB troop behind it, and never below the left limit. The right side mirrors this
        // with teamB and the right limit.
        if (DFE.instance.gameMode == DFE.GameMode.Manual_Mode)
        {
            float moveTowards = 0;
            if (GameCamera.instance.isLeft)
            {
                foreach (Troop t in DFE.instance.teamA)
                {
                    if (t.myTransform.position.x > linePosX) linePosX = t.myTransform.position.x;
                }
                foreach (Troop t in DFE.instance.teamB)
                {
                    if (t.myTransform.position.x < linePosX) linePosX = t.myTransform.position.x;
                }
                if (linePosX < left_line_limit_X) linePosX = left_line_limit_X;
            }
            else
            {
                foreach (Troop t in DFE.instance.teamB)
                {
                    if (t.myTransform.position.x < linePosX) linePosX = t.myTransform.position.x;
                }
                foreach (Troop t in DFE.instance.teamA)
                {
                    if (t.myTransform.position.x > linePosX) linePosX = t.myTransform.position.x;
                }
                if (linePosX > right_line_limit_X) linePosX = right_line_limit_X;
            }

            // The line steps toward linePosX without overshooting. Moving toward the enemy uses
            // line_speed and moving back uses twice that: with the default 0.02, a left-side line
            // advances 0.02 per frame and retreats 0.04.
            if (self_line.transform.position.x < linePosX)
            {
                moveTowards = self_line.transform.position.x + (GameCamera.instance.isLeft ? line_speed : line_speed * 2f);
                if (linePosX < moveTowards) moveTowards = linePosX;
                self_line.transform.position = new Vector3(moveTowards, self_line.transform.position.y, self_line.transform.position.z);
            }
            else if (self_line.transform.position.x > linePosX)
            {
                moveTowards = self_line.transform.position.x - (GameCamera.instance.isLeft ? line_speed * 2f : line_speed);
                if (linePosX > moveTowards) moveTowards = linePosX;
                self_line.transform.position = new Vector3(moveTowards, self_line.transform.position.y, self_line.transform.position.z);
            }
        }
    }

    /// <summary>
    /// Formats seconds as mm:ss. For example, 125.7 gives minute 2 and second 125 % 60 = 5, so
    /// "02:05".
    /// </summary>
    string GetTimeString(float t)
    {
        int min = (int)(t / 60f);
        int sec = ((int)t) % 60;
        return string.Format("{0:D2}:{1:D2}", min, sec);
    }

    /// <summary>
    /// The pattern accepts exactly one digit, so only emoji numbers 0 to 9 are recognised.
    /// "[emoji:3]" matches, while "[emoji:12]" fails and MsgOutput treats it as plain text.
    /// </summary>
    public static readonly string EMOJI_FORMAT = "[emoji:{0}]";
    public static readonly Regex EMOJI_PATTERN = new Regex(@"^\[emoji:(\d)\]$");

    /// <summary>
    /// Watchers have no emoji bar, so the button opens the all-players chat input instead.
    /// </summary>
    void ShowEmojiBar()
    {
        if (PlayerSyncData.isPlayer)
        {
            emoji_bar.SetActive(!emoji_bar.activeInHierarchy);
        }
        else
        {
            OnChat(null);
        }
    }

    /// <summary>
    /// Plays the cancel sound and hides the emoji bar.
    /// </summary>
    void CloseEmojiBar()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        emoji_bar.SetActive(false);
    }

    /// <summary>
    /// With one troop or fewer in teamA, it shows hint 1 and recentres the camera instead of
    /// starting. Formation editing checks the team cost against the allowed maximum and then saves
    /// and leaves. Other embattle modes start the game, forcing a non-negative selection first.
    /// </summary>
    void ClickStartEmbattleGame()
    {
        SoundManager.PlaySFX("Sounds/sfx/map_stage_detail");
        if (DFE.instance.teamA.Count <= 1)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.CONTROL_EMBATTLE_HINT, 1);
            GameCamera.instance.targetPosition = PlayerSyncData.self.position + Vector3.right * 1.5f;
        }
        else if (DFE.instance.embattleFormation)
        {
            if (DFE.instance.GetTeamCost(true) > Singleton<PlayerData>.Instance.embattleData.moneyMax)
            {
                Alert.Init(Localization.Get("unknow-type"), null, null);
                return;
            }
            Singleton<PlayerData>.Instance.embattleData.SaveFormation(() => DFE.instance.LeaveGame(true));
        }
        else
        {
            if (PlayerSyncData.self.selectedId < 0)
            {
                PlayerSyncData.self.selectedId = 0;
            }
            if (DFE.instance.embattleBattle && DFE.instance.LevelManor != null)
            {
                int cost = DFE.instance.GetTeamCost(true);
                // In a level battle, the team's starting cost is recorded in the embattle data
                // before the game starts.
                Singleton<PlayerData>.Instance.embattleData.StartCost = cost;
                DFE.instance.StartEmbattleGame(); // Set the embattle data in DFE, using the new embattleData
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.CONTROL_EMBATTLE_HINT, -1);
            }
            else
            {
                DFE.instance.StartEmbattleGame();
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.CONTROL_EMBATTLE_HINT, -1);
            }
        }
    }

    /// <summary>
    /// Toggles the eraser mode and switches the button sprite to match. OnClickTroopIcon also calls
    /// it to turn the eraser off when a troop is picked.
    /// </summary>
    void SwitchRemoveMode(GameObject go)
    {
        EmbattleHelper.RemoveTroopMode = !EmbattleHelper.RemoveTroopMode;
        remove_troop_spr.spriteName = EmbattleHelper.RemoveTroopMode ? "btn_ingame_rubber_in_use" : "btn_ingame_rubber";
    }

    /// <summary>
    /// Heads of special NPCs do not open the player info panel.
    /// </summary>
    void OnClickHead(GameObject go)
    {
        PlayerHUDInfo playerHUDInfo = go.GetComponent<PlayerHUDInfo>();
        if (playerHUDInfo.isSpecialNPC)
        {
            return;
        }

        SoundManager.PlaySFX("Sounds/sfx/decide");
        heroConfigPanel.SetHeroInfo(playerHUDInfo.playerData);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ON_SHOW_INGAME_PLAYER_INFO);
    }

    /// <summary>
    /// In edit mode a click toggles the troop: clicking the selected one clears the selection to
    /// -1, and picking a troop also turns the eraser off. In a match, only a real change is applied
    /// and, online, sent to the server. CHOOSE_TROOP is sent after either branch.
    /// </summary>
    void OnClickTroopIcon(GameObject go)
    {
        if (PlayerSyncData.self == null)
        {
            return;
        }

        IngameTroopBtn btn = GetTroopIcon(go);
        int id = btn.ID;

        if (DFE.instance.editMode)
        {
            PlayerSyncData.self.selectedId = PlayerSyncData.self.selectedId == id ? -1 : id;
            if (EmbattleHelper.RemoveTroopMode)
            {
                SwitchRemoveMode(null);
            }
        }
        else if (PlayerSyncData.self.selectedId != id)
        {
            PlayerSyncData.self.selectedId = id;
            if (RoomData.isOnlineGame)
            {
                RoomClient.instance.SelectTroop(id, Singleton<Game.GTime.GameTimeMgr>.Instance.GetGameTime(), WebSocketClient.instance.ping);
            }
        }

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.CHOOSE_TROOP, id);

    }

    /// <summary>
    /// If the viewer owns none of this gift and has not ticked the dialog's hint toggle earlier, a
    /// confirmation showing the recipient, the gift's morale value and the price appears first.
    /// Confirming stores the toggle value in check, so later clicks skip the dialog.
    /// </summary>
    void OnClickGiftIcon(GameObject go)
    {
        IngameGiftBtn giftBtn = go.GetComponent<IngameGiftBtn>();
        if (!giftBtn.check && Singleton<PlayerData>.Instance.GetItemNum(giftBtn.id) <= 0)
        {
            var p = Grid.GetProduct((int)giftBtn.id);

            string gem = string.Empty;
            var c = p.currency;
            // The price text gets a prefix by currency type; any other currency leaves it empty.
            if (c.category == CurrencyData.Type.crystal)
            {
                gem = "(c)" + c.num;
            }
            else if (c.category == CurrencyData.Type.stone)
            {
                gem = "(stone)" + c.num;
            }
            else if (c.category == CurrencyData.Type.gold)
            {
                gem = "(g)" + c.num;
            }

            int morale = 0;
            ItemProperty itemProperty = Singleton<ItemConfig>.Instance.GetItemProperty((int)giftBtn.id);
            if (itemProperty.type == (ObscuredString)"gift")
            {
                morale = itemProperty.GetValue<int>("morale", 0);
            }
            string text = string.Format("{0}\n{1}: {2}", Localization.Format("send-to", liveBoard.nickname), Localization.Get(p.card), Localization.Format(p.desc, morale));
            string cost = Localization.Format("purchase-cost", gem);

            giftConfirmView.Show((int)giftBtn.id, text, cost, () =>
            {
                giftBtn.check = giftConfirmView.hint_toggle.value;
                _sendGift(giftBtn);
            });
            return;
        }
        _sendGift(giftBtn);
    }

    /// <summary>
    /// When the gift is owned, it is sent and a successful reply refreshes the icon's count.
    /// Otherwise the price is checked against crystal, gold or stone holdings, and the gift is sent
    /// with no callback when affordable or an alert is shown when not.
    /// </summary>
    void _sendGift(IngameGiftBtn giftBtn)
    {
        if (giftBtn == null)
        {
            return;
        }
        var num = Singleton<PlayerData>.Instance.GetItemNum(giftBtn.id);
        if (num > 0)
        {
            WebSocketClient.instance.SendGift(giftBtn.id, s =>
            {
                if (s)
                {
                    IconBase icon = giftBtn.GetComponent<IconBase>();
                    ItemProperty ip = Singleton<ItemConfig>.Instance.GetItemProperty((int)giftBtn.id);
                    int num2 = Singleton<PlayerData>.Instance.GetItemNum(giftBtn.id);
                    icon.SetItemInfo(ip, num2, (int)ip.level);
                    return true;
                }
                return false;
            });
        }
        else
        {
            var p = Grid.GetProduct((int)giftBtn.id);
            bool purchase = false;
            var c = p.currency;
            if (c.category == CurrencyData.Type.crystal)
            {
                purchase = Singleton<PlayerData>.Instance.crystal >= c.num;
            }
            else if (c.category == CurrencyData.Type.gold)
            {
                purchase = Singleton<PlayerData>.Instance.gold >= c.num;
            }
            else if (c.category == CurrencyData.Type.stone)
            {
                int stone = Singleton<PlayerData>.Instance.GetItemNum(ItemID.CrystalStone);
                purchase = stone >= c.num;
            }
            if (purchase)
            {
                WebSocketClient.instance.SendGift(giftBtn.id, null);
            }
            else
            {
                Alert.Init(Localization.Get("not-enough-item"), null, null);
            }
        }
    }

    /// <summary>
    /// Linear search of the 16 troop slots by GameObject; returns null when go is not one of them.
    /// </summary>
    IngameTroopBtn GetTroopIcon(GameObject go)
    {
        for (int i = 0; i < btnz.Length; i++)
        {
            if (go == btnz[i].gameObject)
            {
                return btnz[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Online manual tooltips use the player's own troop stats; auto hints and offline play use the
    /// stats for player ID 0.
    /// </summary>
    void SetTooltip(int id, bool isAutoHint)
    {
        EnetityInfo info;
        if (WebSocketClient.instance.IsConnected && !isAutoHint)
        {
            info = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, id, 1);
        }
        else
        {
            info = Grid.GetBattleEnetityInfo(0, id, 1);
        }

        tip.ShowInfo(info, isAutoHint);
    }

    /// <summary>
    /// Does nothing while tips are disabled, unless force is set. Auto hints sit at y=52 on the
    /// inner side of basePos and slide 20 units inward. Manual tips keep x within ±560 less half
    /// the tip width and rise from 20 units below. Both fade in over 0.2s.
    /// </summary>
    public void ShowTooltip(int troopID, Vector3 basePos, bool isAutoHint = false, bool force = false)
    {
        if (!force && !enableShowTip)
        {
            return;
        }

        int id = troopID;
        SetTooltip(id, isAutoHint);

        Vector3 pos = basePos;

        float width = tip.Width * 0.5f;
        float screen = 560f;

        if (isAutoHint)
        {
            pos.y = 52f;
            if (basePos.x > 0)
            {
                pos.x = basePos.x - width;
                tip.transform.localPosition = pos + new Vector3(20f, 0f, 0f);
            }
            else
            {
                pos.x = basePos.x + width;
                tip.transform.localPosition = pos - new Vector3(20f, 0f, 0f);
            }
            tip.alpha = 0;
        }
        else
        {
            // Example: a tip 200 wide has a half width of 100, so x is clamped to [-460, 460] and
            // a basePos.x of 500 becomes 460.
            pos.x = Mathf.Clamp(pos.x, width - screen, screen - width);
            tip.alpha = 0;
            tip.transform.localPosition = pos - new Vector3(0f, 20f, 0f);
        }
        TweenAlpha.Begin(tip.gameObject, 0.2f, 1f);
        TweenPosition.Begin(tip.gameObject, 0.2f, pos);

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_TROOP_INFO, id);
    }

    /// <summary>
    /// Uses the same enableShowTip gate as ShowTooltip. It hides the tip by zero alpha and by
    /// moving it to 1000 on every axis.
    /// </summary>
    public void HideTooltip(bool force = false)
    {
        if (!force && !enableShowTip)
        {
            return;
        }

        tip.alpha = 0;
        tip.transform.localPosition = Vector3.one * 1000f;
    }

    /// <summary>
    /// Sent as the integer channel ID in RoomChat and compared the same way in MsgOutput.
    /// </summary>
    public enum ChatChannel
    {
        All = 0,
        Team = 1,
    }

    ChatChannel chatChannel;

    /// <summary>
    /// The GameObject argument is ignored; it matches the click delegate signature and lets
    /// ShowEmojiBar pass null.
    /// </summary>
    void OnChat(GameObject emoji)
    {
        chatChannel = ChatChannel.All;
        input.isSelected = true;
    }

    void OnChatTeam(GameObject go)
    {
        chatChannel = ChatChannel.Team;
        input.isSelected = true;
    }

    /// <summary>
    /// Emoji sends are spaced at least 0.15s apart and text chat at least 5s apart.
    /// </summary>
    const float EMOJI_INTERVAL = 0.15f;
    float lastPopEmojiTime = 0f;
    const float CHAT_INTERVAL = 5f;
    float lastChatTime = 0f;

    void EmojiPop(GameObject emoji)
    {
        if (Time.time - lastPopEmojiTime >= EMOJI_INTERVAL)
        {
            // The emoji number is the sixth character of the button's GameObject name, so that
            // character must be a digit or int.Parse throws; a name whose sixth character is 3
            // sends "[emoji:3]" on channel 0.
            int emoji_num = int.Parse(emoji.name.Substring(5, 1));
            RoomClient.instance.RoomChat(0, string.Format(EMOJI_FORMAT, emoji_num));
            lastPopEmojiTime = Time.time;
        }
    }

    void MsgInput()
    {
        // CheckLegal runs before the text is read. The text is cut to 53 characters and prefixed
        // with the nickname. Empty input sends nothing and does not start the 5s cooldown.
        if (Time.time - lastChatTime >= CHAT_INTERVAL)
        {
            input.CheckLegal();
            string str = input.value.Length > 53 ? input.value.Substring(0, 53) : input.value;
            if (str.Length > 0)
            {
                str = Singleton<PlayerData>.Instance.nickname + ": " + str;
                RoomClient.instance.RoomChat((int)chatChannel, str);
                input.value = string.Empty;
                lastChatTime = Time.time;
            }
        }
    }

    /// <summary>
    /// Filters run in order: silenced senders, blacklisted senders, team-channel messages from
    /// anyone but the local teammate, then watchers when noWatchers is set. Emoji messages pop at
    /// the sender's anchor; everything else scrolls as text.
    /// </summary>
    public void MsgOutput(int senderId, string msg, int channelId)
	{
        // 观战模式 "屏蔽对战玩家和自己以外的聊天消息"
        if (silentUserIDs.Contains(senderId))
        {
            return;
        }
        // 黑名单过滤
        if (Singleton<PlayerData>.Instance.InBlacklist(senderId))
        {
            return;
        }

        // 我方频道过滤
        if (channelId == (int)ChatChannel.Team && senderId != Singleton<PlayerData>.Instance.id)
        {
            PlayerSyncData t = DFE.instance.GetTeammateSyncData(Singleton<PlayerData>.Instance.id);
            if (t == null || t.playerUserId != senderId)
            {
                return;
            }
        }

        // 是否屏蔽观众发言
        if (noWatchers && senderId != Singleton<PlayerData>.Instance.id
            && !Singleton<RoomData>.Instance.players.Exists(p => p.id == senderId) && senderId != Singleton<PlayerData>.Instance.id)
        {
            return;
        }

        SoundManager.PlaySFX("Sounds/sfx/se_stamp");

        // 表情
        if (IngamePage.EMOJI_PATTERN.IsMatch(msg))
        {
            // If player quit or changed, skip it
            PlayerSyncData sender = DFE.instance.GetPlayerSyncData(senderId);
            if (sender == null)
            {
                return;
            }
            // msgPos is indexed by the sender's seat position, and index 0 is the text layer, so
            // emoji anchors start at index 1.
            Transform startPos = msgPos[sender.pos];
            if (startPos == null)
            {
                return;
            }

            // Each emoji gets a random vertical offset from -60 to 59, since Random.Next excludes
            // its upper bound, so repeated stamps do not stack exactly.
            EmojiMsg group = GameObjectPool.Instantiate<EmojiMsg>("Prefabs/MsgEmoji", startPos,
            new Vector3(0f, random.Next(-60, 60), 0f));

            group.transform.localScale = Vector3.zero;
            int emoji_num = int.Parse(IngamePage.EMOJI_PATTERN.Match(msg).Groups[1].Value);
            group.sprite.spriteName = "stamp" + emoji_num;
        }
        // 文字
		else
		{
            // Text starts at the right edge (half the UIRoot manual width) at a row chosen by
            // MsgPosGetter. It scrolls for 14 seconds until it is past the left edge by its own
            // width and then goes back to the pool.
            float center = UIRoot.list[0].manualWidth / 2;
            float center_y = Singleton<MsgPosGetter>.Instance.GetPosY(msg);

            MsgText l = GameObjectPool.Instantiate<MsgText>("Prefabs/MsgText", msgPos[0],
                new Vector3(center, center_y, 0f));
            l.Init(senderId, msg, channelId);

            TweenPosition move = TweenPosition.Begin(l.gameObject, 14f,
                new Vector3(-(center + l.msg_txt.width), l.transform.localPosition.y, 0f));
            move.AddOnFinished(() =>
            {
                GameObjectPool.Recycle(l.gameObject, "Prefabs/MsgText");
            });
        }
    }

    /// <summary>
    /// Expects from_name, target_name and gift keys in info. The three names are wrapped in NGUI
    /// colour markup and shown as a line scrolling at fixed y=175, timed like chat text.
    /// </summary>
    public void BroadcastGift(IDictionary<string, object> info)
    {
        string from_name = System.Convert.ToString(info["from_name"]);
        string target_name = System.Convert.ToString(info["target_name"]);
        int gift = System.Convert.ToInt32(info["gift"]);
        ItemProperty ip = Singleton<ItemConfig>.Instance.GetItemProperty(gift);

        SoundManager.PlaySFX("Sounds/sfx/se_stamp");

        string msg = Localization.Format("broadcast-gift", "[FF8800]" + from_name + "[-]", "[FF8800]" + target_name + "[-]", "[FF8800]" + Localization.Get(ip.name) + "[-]");
        float center = UIRoot.list[0].manualWidth / 2;
        float center_y = 175f;

        GiftText l = GameObjectPool.Instantiate<GiftText>("Prefabs/GiftText", msgPos[0], new Vector3(center, center_y, 0f));
        l.Init(msg, ip.icon);

        TweenPosition move = TweenPosition.Begin(l.gameObject, 14f,
            new Vector3(-(center + l.text_lab.width), l.transform.localPosition.y, 0f));
        move.AddOnFinished(() =>
        {
            GameObjectPool.Recycle(l.gameObject, "Prefabs/MsgGift");
        });
    }

    /// <summary>
    /// Recycles the direct children of msgPos[0] but keeps any whose name contains "msgPos". The
    /// root itself is also returned by GetComponentsInChildren, but its parent is not t, so it is
    /// skipped.
    /// </summary>
    void MsgClear()
    {
        if (msgPos == null || msgPos.Length == 0) return;

        Transform t = msgPos[0].transform;
        var children = t.GetComponentsInChildren<Transform>();
        foreach (Transform c in children)
        {
            if (!c.name.Contains("msgPos") && c.parent == t)
            {
                GameObjectPool.Recycle(c.gameObject);
            }
        }
    }

    /// <summary>
    /// Handles a hero skill cast by any player. For the local player it first spends one charge and
    /// sends SKILL_NUMBER_CHANGED, which may set the button to INACTIVE. The skill then runs on the
    /// caster's boss.
    /// </summary>
    public void onRoomSkill(int id)
    {
        PlayerSyncData booger = DFE.instance.GetPlayerSyncData(id);
        if (id == Singleton<PlayerData>.Instance.id)
        {
            booger.skillTimes--;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SKILL_NUMBER_CHANGED);
        }
        Troop owner = booger.boss;
        HeroActiveSkillHelper.DoActiveSkill(owner);
    }

    /// <summary>
    /// Passes the server's skill entity data unchanged to HeroActiveSkillHelper.
    /// </summary>
    void onRoomSkillEntity(int id, int[] targets, int[] troopList, float[] parameters)
    {
        HeroActiveSkillHelper.SyncSkillEntity(id, targets, troopList, parameters);
    }

    /// <summary>
    /// Online spectators outside embattle levels see the win banner labelled result-finish.
    /// Everyone else gets win or lose from DFE.isWin. GVG record rooms relabel the win banner as
    /// finish, and embattle battles settle the attack result before the banner appears.
    /// </summary>
    void OnGameResult()
    {
        if (skill_hud != null)
        {
            skill_hud.Hide();
        }

        bool game_win=false;
        if (!DFE.instance.IsSingleMode() && !RoomData.isRoomPlayer && WebSocketClient.instance.IsConnected
            && !DFE.instance.embattleLevels)
        {
            gameWinResult.GetComponentInChildren<UILabel>().text = Localization.Get("result-finish");
            game_win = true;
        }
        else
        {
            game_win = DFE.instance.isWin;
            if (game_win)
            {
                gameWinResult.GetComponentInChildren<UILabel>().text = Localization.Get("result-win");
            }
            else
            {
                gameLoseResult.GetComponentInChildren<UILabel>().text = Localization.Get("result-lose");
            }
        }

        if(DFE.instance.roomType==DFE.RoomType.GVG_Record)
        {
            gameWinResult.GetComponentInChildren<UILabel>().text = Localization.Get("result-finish");
        }

        if (DFE.instance.embattleBattle)
        {
            Singleton<PlayerData>.Instance.embattleData.HandleAttackResult();
        }

        configPanelObj.SetActive(false);
        heroConfigPanel.gameObject.SetActive(false);
        IngameHint.HideAll();

        ShowGameResult(game_win);
    }

    /// <summary>
    /// In auto-test runs it leaves the room and returns without any banner. Otherwise it drops the
    /// chat input focus, shows the backdrop and the banner, and records gameResult for
    /// OnViewBringToFront. On a win the lose particles are activated too, though only the win
    /// particles are played.
    /// </summary>
    void ShowGameResult(bool isWin)
	{
        if (HUD.instance.isAutoTest)
        {
            WebSocketClient.instance.RoomLeave(
                (_) =>
                {
                    Singleton<RoomData>.Instance.Reset();
                    DFE.instance.LeaveGame(true);
                    return false;
                });
            return;
        }
        if (input.isSelected)
        {
            input.value = string.Empty;
            input.RemoveFocus();
        }
        if (Singleton<PlayerData>.Instance.battleNum <= 5)
        {
            List<object> kvs = new List<object>();
            kvs.Add("isWin");
            kvs.Add(isWin);
            kvs.Add("type");
            kvs.Add(Singleton<RoomData>.Instance.is1V1 ? "1v1" : "2v2");
            kvs.Add("num");
            kvs.Add(Singleton<PlayerData>.Instance.battleNum);
        }

        resultShadow.gameObject.SetActive(true);
        gameWinResult.gameObject.SetActive(false);
        gameLoseResult.transform.parent.gameObject.SetActive(false);
        if (isWin)
        {
            gameResult = 1;
            gameWinResult.gameObject.SetActive(true);
            if (particleWin != null)
            {
                particleWin.gameObject.SetActive(true);
                particleWin.Play();
            }
            if (particleLose != null)
            {
                particleLose.gameObject.SetActive(true);
            }
        }
        else
        {
            gameResult = -1;
            gameLoseResult.transform.parent.gameObject.SetActive(true);
            if (particleWin != null)
            {
                particleWin.gameObject.SetActive(false);
            }
            if (particleLose != null)
            {
                particleLose.gameObject.SetActive(true);
                particleLose.Play();
            }
        }
        // The result bar is shown only for online single-player matches that are not playback.
        if (WebSocketClient.instance.IsConnected
            && DFE.instance.IsSingleMode() && !GamePlayback.IsPlayback())
        {
            // if singlemode, show battle-result-bar
            resultBar.Show(isWin);
        }

    }

    void OnGameStart()
    {
    }

    void OnClickResultBG(GameObject go)
    {
        OnClickResult();
    }

    /// <summary>
    /// Online, the choice is made in this order: playback, then embattle battle, then
    /// single-player, then room participant (who goes to the result screen), and anyone left is a
    /// spectator who leaves the room. Offline, it always leaves the game.
    /// </summary>
    void OnClickResult()
	{
        SoundManager.PlaySFX("Sounds/sfx/decide");

        if (WebSocketClient.instance.IsConnected)
        {
            if (GamePlayback.IsPlayback())
            {
                DFE.instance.LeaveGame(true);
                Singleton<RoomData>.Instance.Reset();
            }
            else if (DFE.instance.embattleBattle)
            {
                DFE.instance.LeaveGame(true);
            }
            else if (DFE.instance.IsSingleMode())
            {
                PveRecordHelper.LevelRecord();
                DFE.instance.LeaveGame(true);
            }
            else if (Singleton<RoomData>.Instance.players.Exists(p => p.id == Singleton<PlayerData>.Instance.id))
            {
                HUD.instance.GotoResult();
                Singleton<MatchingData>.Instance.Reset();
            }
            else // 退出观战房间
            {
                Singleton<PlayerData>.Instance.playingRoom = null;
                DFE.instance.RoomLeave(null);
            }
        }
        else
        {
            DFE.instance.LeaveGame(true);
        }
	}

    /// <summary>
    /// Zero-pads minutes and seconds without capping minutes: 605 gives "10:05" and 3725 gives
    /// "62:05".
    /// </summary>
    string TimeDisplay(float s)
    {
        int _s = (int)s % 60;
        int _m = (int)s / 60;
        string ss = _s < 10 ? "0" + _s : _s.ToString();
        string mm = _m < 10 ? "0" + _m : _m.ToString();
        return (mm + ":" + ss);
    }

    /// <summary>
    /// Plays the confirm sound, opens the config panel and sends ON_SHOW_INGAME_CONFIG.
    /// </summary>
    void ShowConfigPanel()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        configPanelObj.SetActive(true);

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ON_SHOW_INGAME_CONFIG);
    }

    void HideConfigPanel()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        configPanelObj.SetActive(false);

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ON_HIDE_INGAME_CONFIG);
    }

    /// <summary>
    /// Embattle ranges come from the default list when LevelID is negative, and from the level's
    /// data otherwise. Each range is [minX, maxX, minY, maxY], shifted by -7.5 in x and 0.7 in y.
    /// It is drawn as a sprite centred and scaled to that box at z=40 and registered with
    /// EmbattleHelper.
    /// </summary>
    void ScaleEmbattleRange()
    {
        range_container.Reset();
        EmbattleHelper.ClearEmbattleRange();

        List<List<double>> rangeList = null;
        if (DFE.instance.LevelID < 0)
        {
            rangeList = EmbattleConfig.DefaultRangeList;
        }
        else
        {
            LevelData ld = Singleton<EmbattleConfig>.Instance.GetLevelData(DFE.instance.LevelID);
            rangeList = ld.range_list;
        }

        for (int i = 0; i < rangeList.Count; i++)
        {
            List<double> r = rangeList[i];
            tk2dSprite s = range_container.GetObject();
            range_container.MoveNext();

            s.transform.localScale = Vector3.one;
            // Example: r = [0, 3, 1, 2] gives x from -7.5 to -4.5 and y from 1.7 to 2.7, so the
            // sprite sits at (-6, 2.2) with scale (3, 1).
            float _min_w = -7.5f + (float)r[0];
            float _max_w = -7.5f + (float)r[1];
            float _min_h = 0.7f + (float)r[2];
            float _max_h = 0.7f + (float)r[3];
            float _avag_w = (_min_w + _max_w) * 0.5f;
            float _avag_h = (_max_h + _min_h) * 0.5f;
            float _len_w = _max_w - _min_w;
            float _len_h = _max_h - _min_h;

            s.transform.position = new Vector3(_avag_w, _avag_h, 40f);
            s.scale = new Vector3(_len_w, _len_h, 1f);

            s.gameObject.SetActive(true);

            EmbattleHelper.PushEmbattleRange(_min_w, _max_w, _min_h, _max_h);
        }
        range_container.UnifyRest(MoveAway);
    }

    /// <summary>
    /// Callback for the range pool: a sprite that is not used is only deactivated, so it stays in
    /// the pool for the next layout.
    /// </summary>
    void MoveAway(MonoBehaviour unused)
    {
        unused.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the sign's ScaleSelf size to 66 when that component exists; OnEnter registers this
    /// handler and OnExit removes it.
    /// </summary>
    public void ScaleTroopSign(Notification no)
    {
        if (signScale != null)
        {
            signScale.size = 66f;
        }
    }

    /// <summary>
    /// When this page comes to the front, it shows the banner and particles again according to
    /// gameResult, and shows nothing while gameResult is 0. When another view comes to the front,
    /// all banners and particles are hidden.
    /// </summary>
    void OnViewBringToFront(Notification no)
	{
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
        {
            return;
        }

		string viewTitle = (string)no.GetInfo(0);

        if (viewTitle.Equals("IngamePage"))
        {
            if (gameResult > 0)
            {
                gameWinResult.gameObject.SetActive(true);
                if (particleWin != null)
                {
                    particleWin.gameObject.SetActive(true);
                    particleWin.Play();
                }
                if (particleLose != null)
                {
                    particleLose.gameObject.SetActive(true);
                }
            }
            else if (gameResult < 0)
            {
                gameLoseResult.transform.parent.gameObject.SetActive(true);
                if (particleWin != null)
                {
                    particleWin.gameObject.SetActive(false);
                }
                if (particleLose != null)
                {
                    particleLose.gameObject.SetActive(true);
                    particleLose.Play();
                }
            }
        }
        else
        {
            gameLoseResult.transform.parent.gameObject.SetActive(false);
            gameWinResult.gameObject.SetActive(false);
            if (particleWin != null)
            {
                particleWin.gameObject.SetActive(false);
            }
            if (particleLose != null)
            {
                particleLose.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Gates ShowTooltip and HideTooltip. OnEnter sets it to true, and the ENABLE_SHOW_TIP
    /// notification overwrites it.
    /// </summary>
    bool enableShowTip;
}
