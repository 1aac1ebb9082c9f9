using System;
using UnityEngine;
using Xunit;

// The shop: crystals through the billing stand-in (which answers unpaid here), goody bags for crystals,
// the VIP list and the charge coupons.
public class ShopTests
{
    static ShopTabPage Shop { get { return MyPage.root.currentPopup.GetComponent<ShopTabPage>(); } }

    // the active cells of a list (its template among them unless the list hides it)
    static T[] Cells<T>(Component inList) where T : Component
    {
        return inList.transform.parent.GetComponentsInChildren<T>();
    }

    [Fact]
    public void CrystalsGoThroughBillingWhichAnswersUnpaidAndGoodyBagsSellForCrystals()
    {
        Localization.LoadCSV("KEY,English"); // texts show their keys
        GameScene.ToTitle();
        GameScene.Tap(GameScene.ToLobby().shop_btn);
        Assert.Equal((int)ShopTabPage.TabID.SHOP, Shop.tab_group.CrtID);
        ShopItem[] products = ((ShopTab)Shop.tab_views[2]).grid.GetComponentsInChildren<ShopItem>(); // the shop's own, not the exchange's
        Assert.Equal(new[] { "rename-card (c)60" }, Array.ConvertAll(products, c => c.itemName_txt.text + " " + c.price_txt.text));
        GameScene.Tap(products[0]);
        Assert.Equal("{\"id\":1,\"currency\":\"(c)\"}", Army.Send("PLAYER_PURCHASE", null, () => GameScene.Tap(Army.Purchase.btn_ok)));
        Assert.False(MyPage.HasPopup("PurchaseWin"));

        GameScene.Tap(Shop.tab_group.btn_tab_array[0]);
        ChargeItem[] offers = Array.FindAll(Cells<ChargeItem>(((ChargeTab)Shop.tab_views[0]).item), c => c.product != null);
        Assert.Equal(new[] { "6元", "30元" }, Array.ConvertAll(offers, c => c.price_txt.text));
        Assert.Equal(("[b]2", true), (offers[0].lblCharges[1].text, offers[0].firstCharge.gameObject.activeSelf)); // a first charge doubled twice
        GameScene.Tap(offers[1]);
        Assert.Equal(new[] { "purchase-error\nUnpaid" }, GameScene.AwaitAlerts());

        GameScene.Tap(Shop.tab_group.btn_tab_array[3]);
        GoodyBagCell[] bags = ((GoodyBagWin)Shop.tab_views[3]).scrollview.GetComponentsInChildren<GoodyBagCell>();
        Assert.Equal(new[] { "(c)50", "(c)200" }, Array.ConvertAll(bags, c => c.price_txt.text));
        GameScene.Tap(bags[1].buy_btn);
        Assert.Equal(new[] { "not-enough-crystal" }, GameScene.AwaitAlerts());
        Assert.Equal((int)ShopTabPage.TabID.CHARGE, Shop.tab_group.CrtID);

        GameScene.Tap(Shop.tab_group.btn_tab_array[3]);
        bags = ((GoodyBagWin)Shop.tab_views[3]).scrollview.GetComponentsInChildren<GoodyBagCell>();
        GameScene.server.NextReply("PLAYER_ACTIVITY", "{\"playerData\":{\"crystal\":70,\"activity\":{\"17\":{\"1\":{}}}}}");
        GameScene.Tap(bags[0].buy_btn);
        Assert.Equal(new[] { "purchase-cost" }, GameScene.AwaitAlerts());
        Assert.True(GameScene.FramesUntil(() => ResourceBar._instance.crystal_lbl.text == "70"));
        Assert.Equal("{\"id\":17,\"key\":\"1\",\"value\":50}", GameScene.server.Requests.FindLast(r => r.cmd == "PLAYER_ACTIVITY").json);
        Assert.False(bags[0].buy_btn.isEnabled);
        // a player who never charged is offered the newbie pack, bought with money
        GameScene.Tap(((GoodyBagWin)Shop.tab_views[3]).scrollview.GetComponentInChildren<NewbiePackCell>().purchase_btn);
        Assert.Equal((int)ShopTabPage.TabID.CHARGE, Shop.tab_group.CrtID);
        GameScene.Tap(MyPage.root.currentPopup.transform.Find("btn_exit"));
    }

    [Fact]
    public void TheVipListMarksTheNextLevelAndHidesTheRightsOfTheLastOnesAndACouponTurnsIntoCrystals()
    {
        GameScene.ToLobby();
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"charge\":100,\"package\":[{\"id\":\"c-1\",\"item\":70,\"num\":1,\"expire\":4102444800}]}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.charge == 100));
        GameScene.Tap(ResourceBar._instance.crystal_btn);
        ChargeTab charge = (ChargeTab)Shop.tab_views[0];
        GameScene.Tap(charge.vip_btn.transform);
        VipCell[] vips = Cells<VipCell>(charge.temp_vip_cell);
        Assert.Equal(new[] { "VIP 1 60/60 vip-charge_extra ", "VIP 2 100/300 vip-chest_5 current", "VIP 3 100/1000 ??? " },
            Array.ConvertAll(vips, v => v.lbl_vip.text + " " + v.lbl_charge.text + " " + v.lbl_rights.text + " " + (v.spr_current.gameObject.activeSelf ? "current" : "")));
        GameScene.Tap(charge.btn_vip_close);

        GameScene.Tap(charge.option_btn.transform);
        GameScene.Tap(charge.tab_group.btn_tab_array[1]);
        CouponItem coupon = Cells<CouponItem>(charge.couponCell)[0];
        Assert.Equal(("item-70", "2100-01-01 00:00"), (coupon.name_txt.text, coupon.expire_txt.text));
        GameScene.server.NextReply("PLAYER_USE_ITEM", "{\"playerData\":{\"crystal\":180,\"package\":[]}}");
        GameScene.Tap(coupon);
        Assert.Equal(new[] { "coupon-crystal" }, GameScene.AwaitAlerts());
        Assert.Equal("{\"id\":\"c-1\",\"param\":\"\",\"num\":1}", GameScene.server.Requests.FindLast(r => r.cmd == "PLAYER_USE_ITEM").json);
        GameScene.ToTitle();
    }

    [Fact]
    public void ExploringAndAFormationSlotAreBoughtWithCrystalsThroughThePurchaseWindow()
    {
        Localization.LoadCSV("KEY,English\npurchase-cost,{0}");
        GameScene.ToTitle(); // the login's 120 crystals
        TroopTabPage page = Army.TroopPage();
        GameScene.Tap(page.tab_group.btn_tab_array[2]); // explore
        GameScene.Tap(((ExploreTabWin)page.tab_views[2]).btn_explore_2);
        Assert.Equal("(c)100", Army.Purchase.info_txt.text);
        Assert.Equal("{\"id\":2,\"free\":false}", Army.Send("PLAYER_EXPLORE", null, () => GameScene.Tap(Army.Purchase.btn_ok)));
        Assert.False(MyPage.HasPopup("PurchaseWin"));
        GameScene.Tap(page.transform.Find("btn_exit")); // left from the explore tab, the page opens again and says so to the tutorials
        bool opened = false;
        System.Action<Notification> open = no => opened = true;
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_TROOP_LIST, open);
        page = Army.TroopPage();
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_TROOP_LIST, open);
        Assert.True(opened);

        GameScene.Tap(page.tab_group.btn_tab_array[0]);
        GameScene.Tap(page.btnFormation);
        GameScene.Tap(page.panFormation.btnUnlockFormation);
        Assert.Equal("(c)100", Army.Purchase.info_txt.text); // the third formation's price
        Assert.Equal("{\"index\":2}", Army.Send("PLAYER_UNLOCK_FORMATION", null, () => GameScene.Tap(Army.Purchase.btn_ok)));
        Assert.False(MyPage.HasPopup("PurchaseWin"));
    }
}
