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
    };

    // the scene's objects that the code finds with FindObjectOfType or that set their instance in Awake
    static readonly Type[] roots = {
        typeof(UIRoot), typeof(DataCenter), typeof(WebSocketClient), typeof(RoomClient), typeof(DFE), typeof(GameCamera),
        typeof(SingleGameManager), typeof(GamePlayback), typeof(MyTracking), typeof(PurchaseBridge), typeof(TutorialManager), typeof(ResourceBar),
    };

    // the pages HUD finds with FindObject<T>
    static readonly string[] pages = {
        "StartPage", "StartWin", "LobbyPage", "BattlePage", "ShopWin", "RoomPage", "ReadyWin", "RewardWin", "RegisterWin",
        "BindAccountWin", "FriendList",
    };

    public static HUD Load()
    {
        foreach (var p in prefabs) Resources.NameComponent(p.name, p.type);
        Parts();
        foreach (Type t in roots) Spawn(t.Name, null);
        GameObject go = Resources.Load<GameObject>("HUD");
        go.AddComponent<MyPage>();
        go.SetActive(false);
        go = UnityEngine.Object.Instantiate(go);
        go.name = "HUD";
        HUD hud = go.GetComponent<HUD>();
        hud.gameObjectGroup = pages.Select(p => Spawn(p, go.transform)).ToArray();
        go.SetActive(true);
        return hud;
    }

    // what prefabs hold beyond their class's fields: the components the code gets with GetComponent, more elements
    static void Parts()
    {
        StartPageRoot title = Resources.Load<StartPageRoot>("StartPage");
        title.btn_single_game.gameObject.AddComponent<UISprite>();
        // the title page's two login selectors (Default, DefaultThirdPart)
        title.selectorView.selectors = new[] { title.selectorView.selectors[0], Resources.Load<SelectorBase>("SelectorBase") };
        title.selectorView.selectors[1].transform.SetParent(title.selectorView.transform, false);
        GameObject hero = Resources.Load<LobbyPage>("LobbyPage").spr_hero.gameObject;
        hero.AddComponent<tk2dSprite>();
        hero.AddComponent<tk2dSpriteAnimator>();
        // the account login panel's button label
        Resources.Load<UILabel>("ok_txt").transform.SetParent(Resources.Load<RegisterWin>("RegisterWin").loginByAccount.ok_btn.transform, false);
        ResourceBar bar = Resources.Load<ResourceBar>("ResourceBar");
        foreach (UIButton b in new[] { bar.gold_btn, bar.crystal_btn, bar.crystal_chip_btn }) b.gameObject.AddComponent<UISprite>();
    }

    static GameObject Spawn(string name, Transform parent)
    {
        GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(name), parent);
        go.name = name;
        return go;
    }
}
