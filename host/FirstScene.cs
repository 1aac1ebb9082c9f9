// The first scene as the Unity player loads it: its root objects, each a copy of the prefab the engine stand-in
// builds from its class, and HUD with MyPage, holding the pages of HUD.gameObjectGroup.
using System;
using System.Linq;
using UnityEngine;

public static class FirstScene
{
    // prefabs named otherwise than their root class
    static readonly (string name, Type type)[] prefabs = {
        ("StartPage", typeof(StartPageRoot)), ("ShopWin", typeof(ShopTabPage)), ("ItemInfoWin", typeof(ItemInfoPopup)),
        ("Particles/*", typeof(ParticleVector)), ("manaExplodeBase", typeof(SlowdownAura)), ("IceBlast_0", typeof(IceBlastAnim)),
        ("IceBlast_1", typeof(IceBlastAnim)), ("IceBlast_2", typeof(IceBlastAnim)), ("arcaneMissileBase_small", typeof(ShurikenTrail)),
        ("arcaneMissileBase_middle", typeof(ShurikenTrail)), ("arcaneMissileBase_big", typeof(ShurikenTrail)),
        ("LivePage", typeof(LiveTabPage)), ("RecordWin", typeof(TabPageBase)),
        // clan, profile, mail
        ("ClanPage", typeof(ClanPage)), ("StatusWin", typeof(PlayerInfoWin)), ("MailWin", typeof(MainWin)),
        ("Prefabs/NewbieCell", typeof(NewbiePackCell)), ("mini_icon", typeof(Texture2D)),
        ("ChestBonusWin", typeof(ChestBonusTabWin)),
        ("Prefabs/GlyphsIcon", typeof(IconBase)),
    };

    // prefab parts the code gets with GetComponent or GetChild: (prefab, child or null, components)
    static readonly (string prefab, string child, Type[] types)[] parts = {
        ("Prefabs/Troop", null, new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }), ("Prefabs/Troop", "shadow", new[] { typeof(tk2dSprite) }),
        ("Prefabs/Attack", null, new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }),
        ("Prefabs/AnimObj", null, new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }),
        ("Prefabs/PetObj", null, new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }), ("Prefabs/PetObj", "shadow", new[] { typeof(tk2dSprite) }),
        ("NewTerrain/Prefab/TileObj", null, new[] { typeof(MeshFilter), typeof(MeshRenderer) }), // a piece of the ground
        ("StartPage", "btn_single_game", new[] { typeof(UISprite) }),
        ("LobbyPage", "spr_hero", new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }),
        ("RegisterWin", "loginByAccount/ok_btn/ok_txt", new[] { typeof(UILabel) }),
        ("ResourceBar", "gold_btn", new[] { typeof(UISprite) }), ("ResourceBar", "crystal_btn", new[] { typeof(UISprite) }),
        ("ResourceBar", "crystal_chip_btn", new[] { typeof(UISprite) }),
        ("TutorialCanvas", null, new[] { typeof(UIPanel) }), ("TutorialCanvas", "spr_hint_arrow", new[] { typeof(TweenScale) }),
        ("TutorialCanvas", "spr_hint_arrow_shake", new[] { typeof(TweenPosition) }),
        ("IngamePage", "gameStart", new[] { typeof(TweenScale) }), ("IngamePage", "selfMoney/money_icon", new[] { typeof(UISprite) }),
        ("IngamePage", "gameWinResult", new[] { typeof(UILabel) }), ("IngamePage", "gameLoseResult", new[] { typeof(UILabel) }),
        ("IngamePage", "lose", new Type[0]),
        ("IngamePage", "resultBar/sprBar", new[] { typeof(UIWidget) }), ("IngamePage", "resultBar/sprBar/sprBG", new[] { typeof(UIWidget) }),
        ("IngamePage", "resultBar/sprBar/btn_continue", new[] { typeof(UIButton) }),
        ("IngamePage", "resultBar/sprBar/btn_continue/Label_txt", new[] { typeof(UILabel) }),
        ("IngamePage", "resultBar/sprBar/btn_extra_bonus", new[] { typeof(UIButton), typeof(ParticleVector), typeof(BoxCollider) }),
        ("IngamePage", "resultBar/sprBar/btn_extra_bonus/effectNode/text/Label_txt", new[] { typeof(UILabel) }),
        // arena, room, leaderboard, result
        ("LeaderboardPage", "leaderboardResult", new[] { typeof(LeaderboardResult) }), ("LeaderboardPage", "grid", new[] { typeof(UIScrollView) }),
        ("LivePage", "follow", new[] { typeof(LiveFollowTab) }), ("LivePage", "follow/live_cell/label", new[] { typeof(UILabel) }),
        ("LivePage", "arena3", new[] { typeof(LiveArenaTab) }), ("LivePage", "arena2", new[] { typeof(LiveArenaTab) }),
        ("LivePage", "arena1", new[] { typeof(LiveArenaTab) }), ("LivePage", "arena1/live_cell/label", new[] { typeof(UILabel) }),
        ("LivePage", "arena2/live_cell/label", new[] { typeof(UILabel) }), ("LivePage", "arena3/live_cell/label", new[] { typeof(UILabel) }),
        ("RecordWin", "records", new[] { typeof(RecordWin) }), ("RoomPage", "arena_list", new[] { typeof(UIButton) }),
        ("RoomPage", "start_btn", new[] { typeof(BoxCollider) }), ("RoomPage", "leave_btn", new[] { typeof(BoxCollider) }),
        ("RoomPage", "playerIcon1", new[] { typeof(UISprite) }), ("RoomPage", "playerIcon2", new[] { typeof(UISprite) }),
        ("RoomPage", "playerIcon3", new[] { typeof(UISprite) }), ("RoomPage", "playerIcon4", new[] { typeof(UISprite) }),
        ("RoomPage", "kick_btn", new[] { typeof(UISprite) }), ("ResultPage", "spr_exp_bar/particle", new[] { typeof(ParticleVector) }),
        ("ResultPage", "btn_continue", new[] { typeof(TweenPosition) }), ("ResultPage", "btn_share", new[] { typeof(TweenPosition) }),
        ("ResultPage", "btn_extra_bonus", new[] { typeof(TweenScale) }), ("RewardWin", "original_icon", new[] { typeof(UIWidget) }),
        ("IngamePage", "icon_gift", new[] { typeof(IngameGiftBtn), typeof(UIButton) }),
        ("ReportView", "report_cell", new[] { typeof(BoxCollider) }), ("ReportView", "report_cell/label", new[] { typeof(UILabel) }),
        ("BattlePage", "btnLeft", new[] { typeof(TweenAlpha) }), ("BattlePage", "btnRight", new[] { typeof(TweenAlpha) }),
        ("BattlePrivate", "room_cell/label", new[] { typeof(UILabel) }), ("ResultPage", "pan_strengthen", new[] { typeof(StrengthenWin) }),
        // clan, friends, notices, profile, mail
        ("NoticeWin", null, new[] { typeof(UIPanel) }),
        ("ClanPage", "ClanChipTab/chat_box", new[] { typeof(UIPanel) }), ("ClanPage", "ClanMemberListWin/scrollview", new[] { typeof(UIPanel) }),
        ("ClanPage", "ClanSkillWin/scroll", new[] { typeof(UIPanel) }), ("ClanPage", "ClanSettingWin/limit_txt", new[] { typeof(BoxCollider) }),
        ("ClanPage", "ClanChipTab/chat_box/ClanDonateMessage/donate_btn/label", new[] { typeof(UILabel) }),
        ("StatusWin", "MentorRootTab/selfWin/MentorMasterView/scrollview", new[] { typeof(UIGrid) }),
        ("StatusWin", "MentorRootTab/selfWin/MentorApprenticeView/scrollview", new[] { typeof(UIGrid) }),
        ("MailWin", "window/close_btn", new[] { typeof(UIButton) }), ("FriendList", "grid", new[] { typeof(UIScrollView) }),
        ("FriendList", "chatBox", new[] { typeof(UIWidget) }), ("FriendList", "handlerBoard", new[] { typeof(UIWidget) }),
        ("PurchaseWin", "input_txt", new[] { typeof(UISprite) }),
        // lobby, chests, shop, tasks
        ("LobbyPage", "chest_win/openChestWin/btn_crystal/lbl_price", new[] { typeof(UILabel) }),
        ("LobbyPage", "chest_win/openChestWin/btn_key/lbl_price", new[] { typeof(UILabel) }),
        ("LobbyPage", "chest_win/openChestWin/btn_ads/lbl_time", new[] { typeof(UILabel) }),
        ("SettingsWin", "language_btn/lbl", new[] { typeof(UILabel) }), ("SettingsWin", "servers_btn/lbl", new[] { typeof(UILabel) }),
        ("SettingsWin", "upgradeBtn/lbl", new[] { typeof(UILabel) }), ("SettingsWin", "language_template", new[] { typeof(UIButton) }),
        ("SettingsWin", "language_template/lbl", new[] { typeof(UILabel) }),
        ("ShopWin", "ChargeTab/gridNode", new[] { typeof(UIScrollView) }), ("ShopWin", "ChargeTab/subGridNode", new[] { typeof(UIScrollView) }),
        ("HUD", "speaker_bar/msg_txt", new[] { typeof(NoticeMsg) }),
        ("DailyTaskPage", "DailyTaskWin/cell", new[] { typeof(UISprite) }), ("DailyTaskPage", "CheckInTaskWin/cell", new[] { typeof(UISprite) }),
        // troops, bag, glyphs
        ("UIRoot", null, new[] { typeof(UIPanel) }),
        ("LobbyPage", "spr_pet/anim", new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }),
        ("TroopTabPage", "panFormation", new[] { typeof(UIPanel) }),
        ("PackagePage", "btn_use", new[] { typeof(UISprite) }), ("PackagePage", "btn_sale", new[] { typeof(UISprite) }),
        ("TroopTabPage", "GlyphsTab/glyphsBagWin/glyphsTroopCell", new[] { typeof(UIButton) }),
        ("PreviewManager", null, new[] { typeof(PreviewGameManager), typeof(tk2dCamera) }),
        ("TroopTabPage", "TroopArrayTab/go_troopIcon", new[] { typeof(TroopDetailIcon) }),
        ("TroopTabPage", "TroopArrayTab/spr_hero_icon", new[] { typeof(TroopIcon) }),
        ("TroopTabPage", "TroopArrayTab/strengthModule/lbl_hero_addition", new[] { typeof(TweenColor) }),
        ("TroopTabPage", "TroopArrayTab/strengthModule/lbl_hero_addition/arrow", new[] { typeof(UISprite) }),
        ("TroopTabPage", "TroopArrayTab/strengthModule/lbl_equipment_addition", new[] { typeof(TweenColor) }),
        ("TroopTabPage", "TroopArrayTab/strengthModule/lbl_equipment_addition/arrow", new[] { typeof(UISprite) }),
        ("TroopTabPage", "TroopArrayTab/strengthModule/lbl_glyphs_addition", new[] { typeof(TweenColor) }),
        ("TroopTabPage", "TroopArrayTab/strengthModule/lbl_glyphs_addition/arrow", new[] { typeof(UISprite) }),
        ("TroopTabPage", "TroopArrayTab/tab_troop", new[] { typeof(UIPanel) }),
        ("TroopTabPage", "TroopArrayTab/tab_troop/skill_property/cell_bg", new[] { typeof(UISprite) }),
        ("TroopTabPage", "TroopArrayTab/tab_hero/btn_crystal_purchase/Label_txt", new[] { typeof(UILabel) }),
        ("TroopTabPage", "TroopArrayTab/tab_hero/btn_gold_purchase/Label_txt", new[] { typeof(UILabel) }),
        ("TroopTabPage", "TroopArrayTab/tab_hero/heroSkinWin/gridNode", new[] { typeof(UIScrollView), typeof(UIGrid) }),
        ("TroopTabPage", "TroopArrayTab/tab_hero/skillPreviewWin/btn_skill_1/Label_txt", new[] { typeof(UILabel) }),
        ("TroopTabPage", "TroopArrayTab/tab_hero/skillPreviewWin/btn_skill_2/Label_txt", new[] { typeof(UILabel) }),
        ("TroopTabPage", "TroopArrayTab/tab_hero/skillPreviewWin/btn_skill_3/Label_txt", new[] { typeof(UILabel) }),
        ("TroopTabPage", "HaloTab/temp_cell/heroAnim", new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }),
        ("TroopTabPage", "PetTab/gridNode", new[] { typeof(UIScrollView), typeof(UIGrid) }),
        ("TroopTabPage", "ExploreTabWin/btn_explore_1/Label_txt", new[] { typeof(UILabel) }),
        ("TroopTabPage", "ExploreTabWin/btn_explore_2/Label_txt", new[] { typeof(UILabel) }),
        ("TroopTabPage", "ExploreTabWin/btn_explore_3/Label_txt", new[] { typeof(UILabel) }),
        // embattle
        ("IngamePage", "time", new Type[0]), ("EmbattleRecordPanel", "scrollView", new[] { typeof(UIPanel) }),
        // account: the code request button's countdown, inputs' colliders, the notice's scroll view, the account tab's buttons,
        // the activity window's bind cell
        ("VerifyCodeWin", "requestSmsCode_btn/label", new[] { typeof(UILabel) }),
        ("RegisterWin", "loginByAccount/password_input", new[] { typeof(BoxCollider) }),
        ("StartWin", "scroll_view", new[] { typeof(UIScrollView) }),
        ("BindAccountWin", "account_txt", new[] { typeof(BoxCollider) }), ("BindAccountWin", "password_txt", new[] { typeof(BoxCollider) }),
        ("StatusWin", "BindAccountTab/BindEmail", new[] { typeof(UIButton) }), ("StatusWin", "BindAccountTab/BindPhone", new[] { typeof(UIButton) }),
        ("StatusWin", "BindAccountTab/SetSafetyCode", new[] { typeof(UIButton) }), ("ActivityWin", null, new[] { typeof(BindAccountCom) }),
    };

    // prefab array fields of more than one element: (prefab, [child/]field, count)
    static readonly (string prefab, string field, int count)[] elements = {
        ("StartPage", "selectorView/selectors", 2), // the login selectors Default and DefaultThirdPart
        ("IngamePage", "playerHeads", 4), ("IngamePage", "hero_health_bars", 4), ("Particles/light", "particles", 3),
        // arena, room, leaderboard, result
        ("ReadyWin", "flags", 4), ("LeaderboardPage", "tab_group/spr_tab_array", 7), ("LivePage", "tab_group/spr_tab_array", 4),
        ("RecordWin", "records/recordCell1v1/lblPlayers", 2), ("RecordWin", "records/recordCell2v2/lblPlayers", 4), ("IngamePage", "emojis", 4), ("IngamePage", "msgPos", 5),
        ("ResultPage", "spr_exp_bar/particle/particles", 2),
        // clan, profile, mail
        ("ClanPage", "tab_group/spr_tab_array", 4), ("StatusWin", "tab_group/spr_tab_array", 4),
        ("StatusWin", "MentorRootTab/selfWin/tab_group/spr_tab_array", 3),
        ("StatusWin", "MentorRootTab/selfWin/MentorInfoView/task_desc_txt", 2), ("StatusWin", "MentorRootTab/selfWin/MentorInfoView/task_process_txt", 2),
        ("MailWin", "mailContent/uitoggleGroup/spr_toggles", 9), // a poll's choices: its content's "vote:N", N a digit
        // lobby, chests, shop, tasks
        ("LobbyPage", "chests", 5), ("ShopWin", "tab_group/btn_tab_array", 5), ("DailyTaskPage", "tab_group/spr_tab_array", 4),
        ("FreeBonusWin", "tab_group/spr_tab_array", 5),
        ("ShopWin", "ChargeTab/tab_group/btn_tab_array", 2), ("ChestBonusWin", "mainView/cells", 4),
        ("ShopWin", "ChargeTab/item/lblCharges", 3), // the first charge offer: its label, the times left, its label
        // reward strips, four icons each (a title task's shows one reward a level: its one icon)
        ("NewhandPackWin", "newbieCell/goods/icons", 4), ("Prefabs/NewbieCell", "goods/icons", 4),
        ("Prefabs/GoodyBagCell", "rewardCom/icons", 4), ("OfflineRewardWin", "rewardCom/icons", 4),
        ("MailWin", "mailContent/rewards/icons", 4), ("StatusWin", "MentorRootTab/selfWin/MentorInfoView/rewardCom/icons", 4),
        ("DailyTaskPage", "DailyTaskWin/cell/rewardCom/icons", 4), ("DailyTaskPage", "CheckInTaskWin/cell/rewardCom/icons", 4),
        ("DailyTaskPage", "UserLevelTaskWin/cell/rewardCom/icons", 4),
        ("BattlePage", "moduleSeason/rewards/icons", 4), ("BattlePage", "moduleSeason/riseRewards/icons", 4),
        ("ChestBonusWin", "tab_group/spr_tab_array", 3), // a tab an arena
        // troops, bag, glyphs
        ("TroopTabPage", "tab_group/btn_tab_array", 5), ("TroopTabPage", "tab_group/spr_tab_array", 5), ("TroopTabPage", "GlyphsTab/seat_list", 6),
        ("TroopTabPage", "GlyphsTab/glyphsBagWin/level_btns", 3), ("TroopTabPage", "TroopArrayTab/tab_hero/hero_frames", 5),
        ("TroopTabPage", "TroopArrayTab/tab_hero/equipPosList", 3), ("TroopTabPage", "TroopArrayTab/tab_hero/equipment_bag/equipPosList", 3),
        ("TroopTabPage", "TroopArrayTab/tab_hero/buff_sprites", 3), ("TroopTabPage", "TroopArrayTab/tab_hero/buff_des", 3), // a passive skill each
        ("TroopTabPage", "HaloTab/temp_cell/pins", 3), ("PackagePage", "tab_group/btn_tab_array", 5),
        ("PackagePage", "chat_paint_view/spr_color_arr", 2), ("PackagePage", "chat_paint_view/lbl_cost_arr", 2), // a paint each
        ("PackagePage", "chat_paint_view/btn_use_arr", 2),
        // the bag's chest crasher: a slot a lobby chest
        ("PackagePage", "chest_view/chest_arr", 5), ("PackagePage", "chest_view/drop_arr", 5), ("PackagePage", "chest_view/btn_text", 5),
        // embattle: a building's level a building type
        ("EmbattlePage", "lblLevels", 5),
    };

    // tab pages' views in tab order: (prefab, its children holding a view each)
    static readonly (string prefab, string[] views)[] tabViews = {
        ("LivePage", new[] { "follow", "arena3", "arena2", "arena1" }), ("RecordWin", new[] { "records" }),
    };

    // prefab array fields whose elements are of subclasses (tab views): (prefab, [child/]field, classes)
    static readonly (string prefab, string field, Type[] types)[] views = {
        // clan, profile (the clan feed's cells by kind: chats, lines of text, chip requests, room invites)
        ("ClanPage", "tab_views", new[] { typeof(ClanChipTab), typeof(ClanMemberListWin), typeof(ClanSettingWin), typeof(ClanSkillWin) }),
        ("ClanPage", "ClanChipTab/chat_box/typesOfCell", new[] { typeof(ClanChatMessage), typeof(ClanChatMessage), typeof(ClanLabelMessage),
            typeof(ClanLabelMessage), typeof(ClanLabelMessage), typeof(ClanDonateMessage), typeof(ClanLabelMessage), typeof(ClanDonateDetailMessage),
            typeof(ClanLabelMessage), typeof(ClanLabelMessage), typeof(ClanLabelMessage), typeof(ClanChatMessage) }),
        ("StatusWin", "tab_views", new[] { typeof(StatusWin), typeof(ArenaStatusWin), typeof(MentorRootTab), typeof(BindAccountTab) }),
        ("StatusWin", "MentorRootTab/selfWin/tab_views", new[] { typeof(MentorInfoView), typeof(MentorMasterView), typeof(MentorApprenticeView) }),
        // lobby, chests, shop, tasks
        ("ShopWin", "tab_views", new[] { typeof(ChargeTab), typeof(ShopTab), typeof(ShopTab), typeof(GoodyBagWin), typeof(TabSubviewBase) }),
        ("DailyTaskPage", "tab_views", new[] { typeof(DailyTaskWin), typeof(CheckInTaskWin), typeof(UserLevelTaskWin), typeof(TitleTaskWin) }),
        ("FreeBonusWin", "tab_views", new[] { typeof(TabSubviewBase), typeof(ShareWin), typeof(TabSubviewBase), typeof(TabSubviewBase), typeof(GoodyBagWin) }),
        // troops
        ("TroopTabPage", "tab_views", new[] { typeof(TroopArrayTab), typeof(GlyphsTab), typeof(ExploreTabWin), typeof(HaloTab), typeof(PetTab) }),
    };

    // prefab parts kept inactive until the code shows them: (prefab, child)
    static readonly (string prefab, string child)[] hidden = {
        // troops, bag, glyphs
        ("TroopTabPage", "panFormation"), ("TroopTabPage", "GlyphsTab/glyphsBagWin"), ("TroopTabPage", "GlyphsTab/glyphs_tips"),
        ("TroopTabPage", "TroopArrayTab/tab_hero/skillPreviewWin"), ("TroopTabPage", "TroopArrayTab/tab_hero/skill_cell/skillDescriptionWin"),
        ("TroopTabPage", "HaloTab/temp_cell/chargeEnergyWin"), ("PackagePage", "equip_upgrade_view"), ("PackagePage", "equip_decompose_list"),
    };

    // list templates, each under the grid that lays out its copies: (prefab, template, grid)
    static readonly (string prefab, string cell, string grid)[] templates = {
        // lobby, chests, shop, tasks
        ("LobbyPage", "activityCell", "gridActivity"), ("DailyTaskPage", "DailyTaskWin/cell", "DailyTaskWin/grid"),
        ("DailyTaskPage", "CheckInTaskWin/cell", "CheckInTaskWin/grid"), ("DailyTaskPage", "UserLevelTaskWin/cell", "UserLevelTaskWin/grid"),
        ("DailyTaskPage", "TitleTaskWin/titleCell", "TitleTaskWin/grid"),
        // arena, room, result
        ("BattlePrivate", "room_cell", "grid"), ("ResultPage", "tempRewardIcon", "grid"),
    };

    // the scene's objects that the code finds with FindObjectOfType or that set their instance in Awake
    static readonly Type[] roots = {
        typeof(UIRoot), typeof(DataCenter), typeof(WebSocketClient), typeof(RoomClient), typeof(DFE), typeof(GameCamera),
        typeof(SingleGameManager), typeof(GamePlayback), typeof(MyTracking), typeof(PurchaseBridge), typeof(TutorialManager),
        typeof(TutorialCanvas), typeof(ResourceBar), typeof(NetGameManager), typeof(PreviewManager), typeof(TerrainMgr),
    };

    // the pages HUD finds with FindObject<T>
    static readonly string[] pages = {
        "StartPage", "StartWin", "LobbyPage", "BattlePage", "ShopWin", "RoomPage", "ReadyWin", "RewardWin", "RegisterWin",
        "BindAccountWin", "FriendList", "BattleSingle", "BattlePrivate",
        "IngamePage", // one battle page, its handlers on DFE's events subscribed once; woken at start for the skill preview
        "EmbattlePage", "PveEntrancePage", // their buttons are set below (the PvE entrance has no class of its own)
        // account
        "VerifyCodeWin",
    };

    public static HUD Load()
    {
        foreach (var p in prefabs) Resources.NameComponent(p.name, p.type);
        foreach (var v in views) Resources.AddElements(v.prefab, v.field, v.types);
        foreach (var p in parts) Resources.AddPart(p.prefab, p.child, p.types);
        foreach (var e in elements) Resources.AddElements(e.prefab, e.field, e.count);
        foreach (string p in new[] { "StartPage", "LobbyPage", "BattlePage", "RoomPage", "IngamePage", "ResultPage", "LeaderboardPage", "PackagePage",
            "TroopTabPage", "LivePage", "ClanPage", "ClanListPage", "EmbattlePage", "PveEntrancePage", "SeasonTaskPage" })
            Resources.AddPart(p, null, typeof(UIPanel)); // each page's root is its panel, as NGUI's pages are
        // each tab page's exit button
        foreach (string p in new[] { "ShopWin", "DailyTaskPage", "FreeBonusWin", "ChestBonusWin", "LivePage", "RecordWin", "ClanPage", "StatusWin", "TroopTabPage" })
        {
            Resources.AddPart(p, "btn_exit", typeof(UIButton));
            TabPageBase page = Resources.Load<TabPageBase>(p);
            page.transform.Find("btn_exit").GetComponent<UIButton>().onClick.Add(new EventDelegate(page, "OnClickExit"));
        }
        foreach (var t in tabViews)
        {
            TabPageBase page = Resources.Load<TabPageBase>(t.prefab);
            page.tab_views = t.views.Select(v => page.transform.Find(v).GetComponent<TabSubviewBase>()).ToArray();
        }
        BuildSettings build = Resources.Load<BuildSettings>("BuildSettings"); // the build's version, id at the game's services, channel
        build.BundleVersion = "1.0";
        build.BraneVioID = build.Channel = "elvivia"; // the studio's own build: players sign on with its accounts
        Chest[] chests = Resources.Load<LobbyPage>("LobbyPage").chests; // the lobby's chest slots, numbered
        for (int i = 0; i < chests.Length; i++) chests[i].index = i;
        Resources.Load<HUD>("HUD").speaker_bar.msg_txt.GetComponent<NoticeMsg>().v = 200; // the speaker bar's text scrolls by
        UnityEngine.Object.DestroyImmediate(Resources.Load<Attack>("Prefabs/Attack").agent.gameObject); // an attack's troop is set at run time
        IngamePage ingame = Resources.Load<IngamePage>("IngamePage"); // the lose result sits in a panel the page shows and hides
        ingame.gameLoseResult.transform.SetParent(ingame.transform.Find("lose"), false);
        for (int i = 0; i < ingame.emojis.Length; i++) ingame.emojis[i].name = "emoji" + i; // a stamp's number is in its name
        ingame.icon_gift[0].GetComponent<IngameGiftBtn>().id = (ItemID)60; // the gift a spectator sends: its icon is its button
        ingame.btn_gift = new[] { ingame.icon_gift[0].GetComponent<UIButton>() };
        ingame.game_quit_btn.onClick.Add(new EventDelegate(ingame, "OnClickResult")); // leaves a game watched (a replay, a live one) or played alone
        UnityEngine.Object.DestroyImmediate(Resources.Load<ResourceBar>("ResourceBar").friend_list_panel.gameObject); // a copy of the scene's, made at Start
        ShopTabPage shop = Resources.Load<ShopTabPage>("ShopWin"); // the exchange and shop tabs: each lists the products shown on it (its tab id)
        for (int i = (int)ShopTabPage.TabID.EXCHANGE; i <= (int)ShopTabPage.TabID.SHOP; i++)
        {
            ((ShopTab)shop.tab_views[i]).display = i;
            ((ShopTab)shop.tab_views[i]).item.gameObject.AddComponent<BoxCollider>(); // a product cell is tapped
        }
        ClanChatBox feed = Resources.Load<GameObject>("ClanPage").GetComponentInChildren<ClanChatBox>(true); // the clan's feed shows all kinds
        feed.target_type = ClanChatBox.CellType.ALL_TYPE;
        ((ClanChatMessage)feed.typesOfCell[1]).is_other = true;
        StatusWin status = (StatusWin)Resources.Load<PlayerInfoWin>("StatusWin").tab_views[0]; // the profile's record button
        status.playback_btn.onClick.Add(new EventDelegate(status, "PlayBack"));
        foreach (StatusWin view in Resources.Load<PlayerInfoWin>("StatusWin").tab_views.OfType<StatusWin>()) // its tabs' close buttons
            view.close_btn.onClick.Add(new EventDelegate(view, "CloseWin"));
        ClanMemberCell member = Resources.Load<GameObject>("ClanPage").GetComponentInChildren<ClanMemberListWin>(true).source_cell; // a member's tap: his profile
        member.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(member, "OnClickMember"));
        ChestCrasherWin crasher = Resources.Load<PackagePage>("PackagePage").chest_view; // a slot a chest: the chest, numbered, and its button
        for (int i = 0; i < crasher.chest_arr.Length; i++)
        {
            Resources.AddPart("PackagePage", "chest_view/slot" + i);
            crasher.chest_arr[i].index = i;
            crasher.chest_arr[i].transform.SetParent(crasher.transform.Find("slot" + i), false);
            crasher.drop_arr[i].transform.SetParent(crasher.transform.Find("slot" + i), false);
        }
        TroopTabPage troops = Resources.Load<TroopTabPage>("TroopTabPage");
        TroopArrayTab army = (TroopArrayTab)troops.tab_views[0];
        GlyphsTab glyphs = (GlyphsTab)troops.tab_views[1]; // a seat shows the tab's tips; its bag is set at run time
        foreach (GlyphsSeat seat in glyphs.seat_list)
        {
            UnityEngine.Object.DestroyImmediate(seat.glyphsBagWin.gameObject);
            UnityEngine.Object.DestroyImmediate(seat.glyphs_tips.gameObject);
            seat.glyphs_tips = glyphs.glyphs_tips;
        }
        GlyphsBagWin bag = glyphs.glyphsBagWin; // its cells' buttons
        bag.glyphsCell.apply_btn.onClick.Add(new EventDelegate(bag.glyphsCell, "OnClickButton"));
        bag.glyphsTroopCell.GetComponent<UIButton>().onClick.Add(new EventDelegate(bag.glyphsTroopCell, "OnClickSelf"));
        HeroInfoTab hero = army.tab_hero;
        foreach (EquipPos[] slots in new[] { hero.equipPosList, hero.equipment_bag.equipPosList }) // a hero's equipment slots
            for (int i = 0; i < slots.Length; i++) slots[i].pos = new[] { "weapon", "armor", "ring" }[i];
        Resources.AddPart("TroopTabPage", "TroopArrayTab/tab_hero/skill_cell/skillDescriptionWin/skill_root", typeof(ActiveSkillCell));
        hero.skill_cell.skillDescriptionWin.skill_root = hero.skill_cell.skillDescriptionWin.transform.Find("skill_root").GetComponent<ActiveSkillCell>(); // the description shows its own skill cell
        FormationPan pan = troops.panFormation; // a grid of cells and an unlock row
        Resources.AddPart("TroopTabPage", "panFormation/grid_bg/unlock", typeof(UIWidget));
        Resources.AddPart("TroopTabPage", "panFormation/grid_bg", typeof(UIWidget));
        pan.grid.transform.SetParent(pan.transform.Find("grid_bg"), false);
        pan.tempCell.transform.SetParent(pan.grid.transform, false);
        pan.btnUnlockFormation.transform.SetParent(pan.grid.transform.parent.Find("unlock"), false);
        UnityEngine.Object.DestroyImmediate(army.buffView.root_go);
        army.buffView.root_go = army.buffView.gameObject; // the view shows and hides itself
        GameServerListWin servers = Resources.Load<GameServerListWin>("GameServerListWin"); // servers and regions listed in the scroll view
        servers.templateCell.transform.SetParent(servers.scroll_view.transform, false);
        servers.tempContinentLbl.transform.SetParent(servers.scroll_view.transform, false);
        BindAccountTab bind = Resources.Load<GameObject>("StatusWin").GetComponentInChildren<BindAccountTab>(true); // each button calls its method
        foreach (UIButton b in bind.GetComponentsInChildren<UIButton>(true)) b.onClick.Add(new EventDelegate(bind, b.name));
        foreach (var t in templates)
        {
            Transform page = Resources.Load<GameObject>(t.prefab).transform;
            page.Find(t.cell).SetParent(page.Find(t.grid), false);
        }
        foreach (string p in new[] { "ShopWin", "FreeBonusWin" }) // the goody bags' scroll view is their grid: their cells go under it
        {
            GoodyBagWin goody = Resources.Load<GameObject>(p).GetComponentInChildren<GoodyBagWin>(true);
            UnityEngine.Object.DestroyImmediate(goody.grid.gameObject);
            goody.grid = goody.scrollview.gameObject.AddComponent<UIGrid>();
        }
        foreach (var h in hidden) Resources.Load<GameObject>(h.prefab).transform.Find(h.child).gameObject.SetActive(false);
        ingame.time_txt.transform.SetParent(ingame.transform.Find("time"), false); // the round time, hidden while troops are set up
        foreach (Type t in roots) Spawn(t.Name, null);
        UnityEngine.Object.DestroyImmediate(Resources.Load<HUD>("HUD").verifyCodeWin.gameObject); // the code window is a page of the scene
        GameObject go = Resources.Load<GameObject>("HUD");
        go.AddComponent<MyPage>();
        go.SetActive(false);
        go = UnityEngine.Object.Instantiate(go, UIRoot.list[0].transform); // the interface sits under the UI root
        go.name = "HUD";
        HUD hud = go.GetComponent<HUD>();
        hud.gameObjectGroup = pages.Select(p => Spawn(p, go.transform)).ToArray();
        foreach (GameObject page in hud.gameObjectGroup) page.SetActive(false); // the pages wait hidden until shown
        hud.verifyCodeWin = hud.FindObject<VerifyCodeWin>();
        hud.gameObjectInitial = hud.gameObjectGroup.Where(p => p.name == "FriendList" || p.name == "IngamePage").ToArray(); // woken once at start: their instances
        // the single-player popup: a button a difficulty, each starting an offline game
        for (int mode = 1; mode <= 4; mode++)
        {
            int m = mode;
            UIButton b = new GameObject("mode" + m).AddComponent<UIButton>();
            b.transform.SetParent(hud.gameObjectGroup.First(p => p.name == "BattleSingle").transform, false);
            b.onClick.Add(new EventDelegate(() => SingleGameManager.instance.StartSingleGame(m)));
        }
        // the private match popup: a button a game mode, each creating a room of that mode
        foreach (int mode in new[] { 0, 1, 11 })
        {
            UIButton b = new GameObject("mode" + mode).AddComponent<UIButton>();
            b.transform.SetParent(hud.gameObjectGroup.First(p => p.name == "BattlePrivate").transform, false);
            b.onClick.Add(new EventDelegate(() => LobbyPage.instance.CreatePrivateGame(mode)));
        }
        // the embattle page: a button a building, the enemy search and the records, each popping up its window
        Transform em = hud.gameObjectGroup.First(p => p.name == "EmbattlePage").transform;
        for (var bt = BuildingType.BUILDING_TYPE_MINE; bt <= BuildingType.BUILDING_TYPE_MONEY; bt++)
        {
            var b = bt;
            Button(em, b.ToString(), () => { Singleton<PlayerData>.Instance.embattleData.SetCurBuilding(b); MyPage.RootPopUp("EmbattleLevel"); });
        }
        Button(em, "btn_search", () => MyPage.RootPopUp("EmbattleSearch"));
        Button(em, "btn_records", () => MyPage.RootPopUp("EmbattleRecordPanel"));
        Button(em, "btn_back", () => MyPage.RootSwitchBack());
        // the PvE entrance: a game against the computer a difficulty
        Transform pve = hud.gameObjectGroup.First(p => p.name == "PveEntrancePage").transform;
        for (int mode = 1; mode <= 4; mode++)
        {
            int m = mode;
            Button(pve, "mode" + m, () => SingleGameManager.instance.StartNetSingleGame(m));
        }
        Button(pve, "btn_back", () => MyPage.RootSwitchBack());
        go.SetActive(true);
        return hud;
    }

    static void Button(Transform page, string name, EventDelegate.Callback click)
    {
        UIButton b = new GameObject(name).AddComponent<UIButton>();
        b.transform.SetParent(page, false);
        b.onClick.Add(new EventDelegate(click));
    }

    static GameObject Spawn(string name, Transform parent)
    {
        GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(name), parent);
        go.name = name;
        return go;
    }
}
