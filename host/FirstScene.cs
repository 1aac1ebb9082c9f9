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
        ("Prefabs/GlyphsIcon", typeof(IconBase)),
    };

    // prefab parts the code gets with GetComponent or GetChild: (prefab, child or null, components)
    static readonly (string prefab, string child, Type[] types)[] parts = {
        ("Prefabs/Troop", null, new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }), ("Prefabs/Troop", "shadow", new[] { typeof(tk2dSprite) }),
        ("Prefabs/Attack", null, new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }),
        ("Prefabs/AnimObj", null, new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }),
        ("Prefabs/PetObj", null, new[] { typeof(tk2dSprite), typeof(tk2dSpriteAnimator) }),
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
    };

    // prefab array fields of more than one element: (prefab, [child/]field, count)
    static readonly (string prefab, string field, int count)[] elements = {
        ("StartPage", "selectorView/selectors", 2), // the login selectors Default and DefaultThirdPart
        ("IngamePage", "playerHeads", 4), ("IngamePage", "hero_health_bars", 4), ("Particles/light", "particles", 3),
        // troops, bag, glyphs
        ("TroopTabPage", "tab_group/btn_tab_array", 5), ("TroopTabPage", "GlyphsTab/seat_list", 6),
        ("TroopTabPage", "GlyphsTab/glyphsBagWin/level_btns", 3), ("TroopTabPage", "TroopArrayTab/tab_hero/hero_frames", 5),
        ("TroopTabPage", "TroopArrayTab/tab_hero/equipPosList", 3), ("TroopTabPage", "TroopArrayTab/tab_hero/equipment_bag/equipPosList", 3),
        ("TroopTabPage", "HaloTab/temp_cell/pins", 3), ("PackagePage", "tab_group/btn_tab_array", 5),
    };

    // prefab array fields whose elements are of subclasses (tab views): (prefab, [child/]field, classes)
    static readonly (string prefab, string field, Type[] types)[] views = {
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

    // the scene's objects that the code finds with FindObjectOfType or that set their instance in Awake
    static readonly Type[] roots = {
        typeof(UIRoot), typeof(DataCenter), typeof(WebSocketClient), typeof(RoomClient), typeof(DFE), typeof(GameCamera),
        typeof(SingleGameManager), typeof(GamePlayback), typeof(MyTracking), typeof(PurchaseBridge), typeof(TutorialManager),
        typeof(TutorialCanvas), typeof(ResourceBar),
        typeof(PreviewManager),
    };

    // the pages HUD finds with FindObject<T>
    static readonly string[] pages = {
        "StartPage", "StartWin", "LobbyPage", "BattlePage", "ShopWin", "RoomPage", "ReadyWin", "RewardWin", "RegisterWin",
        "BindAccountWin", "FriendList", "BattleSingle",
    };

    public static HUD Load()
    {
        foreach (var p in prefabs) Resources.NameComponent(p.name, p.type);
        foreach (var v in views) Resources.AddElements(v.prefab, v.field, v.types);
        foreach (var p in parts) Resources.AddPart(p.prefab, p.child, p.types);
        foreach (var e in elements) Resources.AddElements(e.prefab, e.field, e.count);
        UnityEngine.Object.DestroyImmediate(Resources.Load<Attack>("Prefabs/Attack").agent.gameObject); // an attack's troop is set at run time
        IngamePage ingame = Resources.Load<IngamePage>("IngamePage"); // the lose result sits in a panel the page shows and hides
        ingame.gameLoseResult.transform.SetParent(ingame.transform.Find("lose"), false);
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
        foreach (var h in hidden) Resources.Load<GameObject>(h.prefab).transform.Find(h.child).gameObject.SetActive(false);
        foreach (Type t in roots) Spawn(t.Name, null);
        GameObject go = Resources.Load<GameObject>("HUD");
        go.AddComponent<MyPage>();
        go.SetActive(false);
        go = UnityEngine.Object.Instantiate(go, UIRoot.list[0].transform); // the interface sits under the UI root
        go.name = "HUD";
        HUD hud = go.GetComponent<HUD>();
        hud.gameObjectGroup = pages.Select(p => Spawn(p, go.transform)).ToArray();
        // the single-player popup: a button a difficulty, each starting an offline game
        for (int mode = 1; mode <= 4; mode++)
        {
            int m = mode;
            UIButton b = new GameObject("mode" + m).AddComponent<UIButton>();
            b.transform.SetParent(hud.gameObjectGroup.Last().transform, false);
            b.onClick.Add(new EventDelegate(() => SingleGameManager.instance.StartSingleGame(m)));
        }
        go.SetActive(true);
        return hud;
    }

    static GameObject Spawn(string name, Transform parent)
    {
        GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(name), parent);
        go.name = name;
        return go;
    }
}
