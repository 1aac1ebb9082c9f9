using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class FrameworkTests
{
    [Fact]
    public void EachListenerGetsTheNotificationAndMayChangeTheListsWhileItIsDelivered()
    {
        NotificationCenter center = Singleton<NotificationCenter>.Instance;
        NotificationID id = NotificationID.ACHIEVE_CHANGED;
        var heard = new List<string>();
        Action<Notification> late = n => heard.Add("late " + n.GetInfo(0));
        Action<Notification> always = n => heard.Add("always " + n.GetInfo(0) + n.infoLen);
        Action<Notification> once = null;
        once = n => { heard.Add("once " + n.GetInfo(1)); center.RemoveListener(id, once); center.AddListener(id, late); };
        center.AddListener(id, once);
        center.AddListener(id, always);
        center.Notify(id, "a", 1);
        center.Notify(id, "b", 2);
        center.RemoveListener(id, always);
        center.RemoveListener(id, late);
        center.Notify(id, "c");
        Assert.Equal(new[] { "once 1", "always a2", "always b2", "late b" }, heard);
    }

    [Fact]
    public void AListReusesItsCellsAndPutsAwayTheRest()
    {
        var saved = ConfigTests.Saved("vipconfig");
        GameScene.Load();
        ChargeTab tab = Object.Instantiate(Resources.Load<GameObject>("ChargeTab"), HUD.instance.transform).GetComponent<ChargeTab>();
        Transform list = tab.temp_vip_cell.transform.parent;
        try
        {
            DataModelTests.Receive("{playerData: {charge: 150}, configData: {vipconfig: [{id: 1, charge: 10}, {id: 2, charge: 100}, {id: 3, charge: 500}]}}");
            UICamera.Tap(tab.vip_btn);
            VipCell[] shown = list.GetComponentsInChildren<VipCell>();
            Assert.Equal(new[] { false, false, true }, shown.Select(c => c.spr_current.gameObject.activeSelf));

            DataModelTests.Receive("{configData: {vipconfig: [{id: 1, charge: 10}, {id: 2, charge: 100}]}}");
            UICamera.Tap(tab.vip_btn);
            Assert.Equal(shown.Take(2), list.GetComponentsInChildren<VipCell>());
            Assert.Equal(4, list.GetComponentsInChildren<VipCell>(true).Length);
        }
        finally
        {
            Object.Destroy(tab.gameObject);
            Singleton<ConfigManager>.Instance.Update(saved);
        }
    }

    [Fact]
    public void APoolHandsOutNoObjectDestroyedWithItsParent()
    {
        GameScene.Load();
        var parent = new GameObject("parent");
        GameObjectPool.Recycle(GameObjectPool.Instantiate("PooledCell", parent.transform));
        Object.Destroy(parent);
        GameScene.Frames(1);
        GameObject again = GameObjectPool.Instantiate("PooledCell", HUD.instance.transform);
        Assert.True(again != null && again.activeSelf && again.transform.parent == HUD.instance.transform);
        Object.Destroy(again);
    }

    [Fact]
    public void PagesSwitchAndComeBackAndPopupsStackAboveThem()
    {
        GameScene.Load();
        MyPage.RootPopClear();
        string start = MyPage.root.currentPage.name;
        var fronts = new List<string>();
        Action<Notification> front = n => fronts.Add((string)n.GetInfo(0));
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, front);
        try
        {
            GameObject a = MyPage.RootSwitchTo("TestPageA"), b = MyPage.RootSwitchTo("TestPageB");
            Assert.True(!a.activeSelf && b.activeSelf);
            Assert.Same(a, MyPage.RootSwitchBack());
            Assert.True(a.activeSelf && !b.activeSelf);

            GameObject up1 = MyPage.RootPopUp("TestPopup1"), up2 = MyPage.RootPopUp("TestPopup2");
            Assert.True(a.activeSelf && up1.activeSelf && MyUtils.IsTopView("TestPopup2"));
            Assert.Same(up1, MyPage.RootPopDown("TestPopup1"));
            Assert.True(!up1.activeSelf && up2.activeSelf && MyPage.HasPopup("TestPopup2") && !MyPage.HasPopup("TestPopup1"));
            MyPage.RootPopDown();
            Assert.True(!up2.activeSelf && !MyPage.HasPopup() && MyUtils.IsTopView("TestPageA"));
            Assert.Equal(new[] { "TestPageA", "TestPageB", "TestPageA", "TestPopup1", "TestPopup2", "TestPageA" }, fronts);
        }
        finally
        {
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, front);
            MyPage.RootPopClear();
            MyPage.RootSwitchTo(start);
        }
    }

    class ShownView : TabSubviewBase
    {
        public int refreshed, hidden;
        public override void Refresh() { refreshed++; }
        public override void OnHide() { hidden++; }
    }

    [Fact]
    public void ATabShowsItsViewAndRefreshesIt()
    {
        GameScene.Load();
        var page = new GameObject("TestTabWin");
        page.SetActive(false);
        page.transform.SetParent(MyPage.root.transform);
        T Child<T>(string name) where T : Component => new GameObject(name) { transform = { parent = page.transform } }.AddComponent<T>();
        TabPageBase tabs = page.AddComponent<TabPageBase>();
        tabs.tab_group = Child<LeaderboardTabGroup>("tabs");
        tabs.tab_group.spr_tab_array = new[] { Child<UISprite>("tab0"), Child<UISprite>("tab1") };
        tabs.tab_group.btn_tab_array = new UIButton[0];
        tabs.tab_group.particle_tab_array = new ParticleVector[0];
        ShownView[] views = { Child<ShownView>("view0"), Child<ShownView>("view1") };
        tabs.tab_views = views;
        MyPage.root.pages[page.name] = page;
        try
        {
            MyPage.RootPopUp(page.name);
            Assert.True(views[0].gameObject.activeSelf && !views[1].gameObject.activeSelf && views[0].refreshed == 1);

            UICamera.Tap(tabs.tab_group.spr_tab_array[1].gameObject);
            UICamera.Tap(tabs.tab_group.spr_tab_array[1].gameObject);
            Assert.True(!views[0].gameObject.activeSelf && views[1].gameObject.activeSelf);
            Assert.Equal((1, 1, 1, 0), (views[0].refreshed, views[0].hidden, views[1].refreshed, views[1].hidden));
            Assert.Equal("tab_select", tabs.tab_group.spr_tab_array[1].spriteName);
        }
        finally
        {
            MyPage.RootPopDown(page.name);
            MyPage.root.pages.Remove(page.name);
            Object.Destroy(page);
        }
    }

    [Fact]
    public void TheWaitingIndicatorStaysUntilEveryRequestIsAnswered()
    {
        GameScene.Load();
        Loading.Reset();
        Loading.Show(41);
        Loading.Show(42);
        DataModelTests.Receive("{}", 41);
        Assert.NotNull(GameObject.Find("Loading"));
        DataModelTests.Receive("{}", 42);
        Assert.Null(GameObject.Find("Loading"));
    }

    [Fact]
    public void AdCooldownAndTimesLimitFollowTheGameConfig()
    {
        var saved = ConfigTests.Saved("gameconfig");
        CooldownHelper cooldown = Singleton<CooldownHelper>.Instance;
        TimesLimitHelper times = Singleton<TimesLimitHelper>.Instance;
        void Config(int seconds, int max) => DataModelTests.Receive("{configData: {gameconfig: [{id: 'live_arena_limit', value: '1'}, " +
            "{id: 'ads_cooldown', value: '" + seconds + "'}, {id: 'ads_bonus_time_max', value: '" + max + "'}]}}");
        try
        {
            Config(300, 0);
            cooldown.ResetCooldown("Ads");
            Assert.True(cooldown.InCooldown("Ads") && !times.HasTime("Ads"));
            Config(0, 1000);
            Assert.True(!cooldown.InCooldown("Ads") && times.HasTime("Ads"));
        }
        finally
        {
            Singleton<ConfigManager>.Instance.Update(saved);
        }
    }
}
