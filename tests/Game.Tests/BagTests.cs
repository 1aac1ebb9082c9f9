using System.Linq;
using Xunit;

// The bag, from the lobby's bag button
public class BagTests
{
    static PackagePage Bag()
    {
        GameScene.Tap(GameScene.ToLobby().package_btn);
        GameScene.Frames(2);
        return MyPage.root.currentPage.GetComponent<PackagePage>();
    }

    static SelectIcon Item(PackagePage bag, string name)
    {
        return Army.Cells(bag.icon_cell).FirstOrDefault(c => c.lbl_name.text == name);
    }

    [Fact]
    public void ThePlayerSellsBehindTheSafetyCodeUpgradesAndDecomposesEquipmentAndUsesAHeroCard()
    {
        Localization.LoadCSV("KEY,English\nequipment-confirm-decompose,{0}");
        PackagePage bag = Bag();
        // a chat paint a row of the paint table; with 2 paints the dearer one's button is off and takes no tap
        Army.Update("{\"items\":[{\"id\":\"it-40\",\"item\":40,\"num\":2}]}", () => Singleton<PlayerData>.Instance.GetItemNum((ItemID)40) == 2);
        GameScene.Tap(Item(bag, "item-name-40"));
        GameScene.Tap(bag.btn_use);
        ChatPaintWin paint = bag.chat_paint_view;
        Assert.Equal(new[] { "(msg)1", "(msg)3" }, paint.lbl_cost_arr.Select(l => l.text));
        int sent = GameScene.server.Requests.Count;
        Army.Send("PLAYER_USE_ITEM", null, () => { GameScene.Tap(paint.btn_use_arr[1]); GameScene.Tap(paint.btn_use_arr[0]); });
        Assert.Equal("{\"id\":\"it-40\",\"param\":\"1\",\"num\":1}", GameScene.server.Requests.Skip(sent).Single(r => r.cmd == "PLAYER_USE_ITEM").json);
        GameScene.Tap(paint.btn_exit);

        Army.Update("{\"safetyCode\":true}", () => Singleton<PlayerData>.Instance.safetyCode);
        GameScene.Tap(Item(bag, "item-name-40"));
        GameScene.Tap(bag.btn_sale);
        InputWin code = MyPage.root.currentPopup.GetComponent<InputWin>();
        code.content_txt.value = "1234";
        Assert.Equal("{\"safetyCode\":\"1234\"}", Army.Send("PLAYER_PASS_SAFETY_CODE", "{\"error\":\"safety-code-error\"}", () => GameScene.Tap(code.btn_ok)));
        Assert.Equal(new[] { "safety-code-error" }, GameScene.AwaitAlerts());
        Army.Send("PLAYER_PASS_SAFETY_CODE", "{\"playerData\":{\"safetyPass\":true}}", () => GameScene.Tap(code.btn_ok));
        Assert.Equal("{\"id\":\"it-40\",\"num\":1}", Army.Send("PLAYER_SALE_ITEM", "{\"playerData\":{\"items\":[{\"id\":\"it-40\",\"item\":40,\"num\":0}]}}",
            () => GameScene.AwaitAlerts()));
        Assert.Null(Item(bag, "item-name-40"));

        GameScene.Tap(Item(bag, "equip-102"));
        GameScene.Tap(bag.btn_upgrade);
        Assert.Equal("(s)90", bag.equip_upgrade_view.lbl_cost.text); // 10 essence x 3^2
        Assert.Equal("{\"id\":\"eq-3\"}", Army.Send("PLAYER_EQUIP_UPGRADE", null, () => GameScene.Tap(bag.equip_upgrade_view.btn_confrim)));
        GameScene.Tap(Item(bag, "equip-101"));
        GameScene.Tap(bag.btn_decompose);
        GameScene.Tap(Item(bag, "equip-102"));
        Assert.Equal("(s)60", bag.equip_decompose_list.title_txt.text); // 10 essence x 3^level x 0.5, levels 2 and 1
        Assert.Equal("{\"ids\":[\"eq-2\",\"eq-3\"]}", Army.Send("PLAYER_EQUIP_DECOMPOSE", "{\"playerData\":{\"items\":[{\"id\":\"eq-2\",\"item\":101,\"num\":0},{\"id\":\"eq-3\",\"item\":102,\"num\":0}]}}",
            () => GameScene.Tap(bag.equip_decompose_list.confirm_btn)));
        Assert.Empty(Army.Cells(bag.icon_cell));

        GameScene.Tap(bag.tab_group.btn_tab_array[0]);
        GameScene.Tap(Item(bag, "item-name-30"));
        GameScene.Tap(bag.btn_use);
        Assert.Equal("{\"id\":\"it-30\",\"param\":\"1002\",\"num\":1}", Army.Send("PLAYER_USE_ITEM", "{\"playerData\":{\"items\":[{\"id\":\"it-30\",\"item\":30,\"num\":0}]}}",
            () => GameScene.Tap(Army.Cells(bag.hero_view.temp_icon).Single())));
        Assert.Null(Item(bag, "item-name-30"));
    }

    [Fact]
    public void TheHeroPickerListsHeroesOrTroopsByItsModeAndTheDecomposeListTogglesAnEquipmentTappedAgain()
    {
        Localization.LoadCSV("KEY,English\nequipment-confirm-decompose,{0}");
        PackagePage bag = Bag();
        PackageSelectHero pick = bag.hero_view;
        System.Func<PackageSelectHero.Mode, int[]> listed = mode =>
        {
            pick.SetEnable(true, "", mode);
            return Army.Cells(pick.temp_icon).Select(i => i.GetTroopID()).ToArray();
        };
        Assert.Equal(new[] { 1001 }, listed(PackageSelectHero.Mode.HeroTop));
        Assert.Equal(new[] { 1002 }, listed(PackageSelectHero.Mode.HeroExchange));
        Assert.Equal(new[] { 7 }, listed(PackageSelectHero.Mode.TroopExchange));
        GameScene.Tap(pick.btn_close);

        GameScene.Tap(Item(bag, "equip-101"));
        GameScene.Tap(bag.btn_decompose);
        SelectIcon other = Item(bag, "equip-102");
        GameScene.Tap(other);
        Assert.True(other.isSelect);
        GameScene.Tap(other);
        Assert.Equal((false, "(s)45"), (other.isSelect, bag.equip_decompose_list.title_txt.text));
    }
}
