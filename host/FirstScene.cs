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
        // embattle
        ("IngamePage", "time", new Type[0]), ("EmbattleRecordPanel", "scrollView", new[] { typeof(UIPanel) }),
    };

    // prefab array fields of more than one element: (prefab, [child/]field, count)
    static readonly (string prefab, string field, int count)[] elements = {
        ("StartPage", "selectorView/selectors", 2), // the login selectors Default and DefaultThirdPart
        ("IngamePage", "playerHeads", 4), ("IngamePage", "hero_health_bars", 4), ("Particles/light", "particles", 3),
    };

    // the scene's objects that the code finds with FindObjectOfType or that set their instance in Awake
    static readonly Type[] roots = {
        typeof(UIRoot), typeof(DataCenter), typeof(WebSocketClient), typeof(RoomClient), typeof(DFE), typeof(GameCamera),
        typeof(SingleGameManager), typeof(GamePlayback), typeof(MyTracking), typeof(PurchaseBridge), typeof(TutorialManager),
        typeof(TutorialCanvas), typeof(ResourceBar),
    };

    // the pages HUD finds with FindObject<T>
    static readonly string[] pages = {
        "StartPage", "StartWin", "LobbyPage", "BattlePage", "ShopWin", "RoomPage", "ReadyWin", "RewardWin", "RegisterWin",
        "BindAccountWin", "FriendList", "BattleSingle",
        "IngamePage", // one battle page, its handlers on DFE's events subscribed once
        "EmbattlePage", "PveEntrancePage", // pages of no class of their own: their buttons are set below
    };

    public static HUD Load()
    {
        foreach (var p in prefabs) Resources.NameComponent(p.name, p.type);
        foreach (var p in parts) Resources.AddPart(p.prefab, p.child, p.types);
        foreach (var e in elements) Resources.AddElements(e.prefab, e.field, e.count);
        UnityEngine.Object.DestroyImmediate(Resources.Load<Attack>("Prefabs/Attack").agent.gameObject); // an attack's troop is set at run time
        IngamePage ingame = Resources.Load<IngamePage>("IngamePage"); // the lose result sits in a panel the page shows and hides
        ingame.gameLoseResult.transform.SetParent(ingame.transform.Find("lose"), false);
        ingame.time_txt.transform.SetParent(ingame.transform.Find("time"), false); // the round time, hidden while troops are set up
        foreach (Type t in roots) Spawn(t.Name, null);
        GameObject go = Resources.Load<GameObject>("HUD");
        go.AddComponent<MyPage>();
        go.SetActive(false);
        go = UnityEngine.Object.Instantiate(go);
        go.name = "HUD";
        HUD hud = go.GetComponent<HUD>();
        hud.gameObjectGroup = pages.Select(p => Spawn(p, go.transform)).ToArray();
        // the single-player popup: a button a difficulty, each starting an offline game
        for (int mode = 1; mode <= 4; mode++)
        {
            int m = mode;
            UIButton b = new GameObject("mode" + m).AddComponent<UIButton>();
            b.transform.SetParent(hud.gameObjectGroup.First(p => p.name == "BattleSingle").transform, false);
            b.onClick.Add(new EventDelegate(() => SingleGameManager.instance.StartSingleGame(m)));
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
