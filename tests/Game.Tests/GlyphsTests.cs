using System.Linq;
using UnityEngine;
using Xunit;

// Glyphs, the troop page's glyph tab
public class GlyphsTests
{
    static GlyphsTab Glyphs()
    {
        TroopTabPage page = Army.TroopPage();
        GameScene.Tap(page.tab_group.btn_tab_array[(int)TroopTabPage.TabID.GLYPHS]);
        return (GlyphsTab)page.tab_views[(int)TroopTabPage.TabID.GLYPHS];
    }

    static string[] Shown(GlyphsBagWin bag)
    {
        return Army.Cells(bag.glyphsCell).Select(c => c.name_txt.text.Split('\n')[0].Trim() + " " + c.num_txt.text.Trim()).ToArray();
    }

    [Fact]
    public void ThePlayerLoadsGlyphsOnSeatsSwapsThemFiltersTheBagDecomposesOneAndComposesAnother()
    {
        Localization.LoadCSV("KEY,English");
        GlyphsTab tab = Glyphs();
        GlyphsBagWin bag = tab.glyphsBagWin;
        GameScene.Tap(tab.seat_list[0]);
        Assert.Equal(new[] { "troop-1 [glyphs] num: 2", "troop-1 [glyphs] num: 1", "troop-2 [glyphs] num: 2" }, Shown(bag));
        Assert.Equal("{\"page\":0,\"seat\":0,\"id\":101}", Army.Send("PLAYER_GLYPHS_LOAD", "{\"playerData\":{\"glyphsList\":[[101,0,0,0,0,0]]}}",
            () => GameScene.Tap(Army.Cells(bag.glyphsCell)[0].apply_btn)));
        GameScene.Tap(tab.seat_list[1]);
        Army.Send("PLAYER_GLYPHS_LOAD", "{\"playerData\":{\"glyphsList\":[[101,201,0,0,0,0]]}}", () => GameScene.Tap(Army.Cells(bag.glyphsCell)[2].apply_btn));
        Assert.Equal(new[] { 101, 201, -1 }, tab.seat_list.Take(3).Select(s => s.glyphsId));
        Assert.Equal("{\"page\":0,\"from\":0,\"to\":1}", Army.Send("PLAYER_GLYPHS_SWAP", "{\"playerData\":{\"glyphsList\":[[201,101,0,0,0,0]]}}",
            () => UICamera.Drag(tab.seat_list[1].gameObject, tab.seat_list[0].gameObject, Vector2.left)));
        Assert.Equal(new[] { 201, 101 }, tab.seat_list.Take(2).Select(s => s.glyphsId));

        GameScene.Tap(tab.btn_bag);
        Assert.Equal(new[] { "troop-1 [glyphs] num: 1", "troop-1 [glyphs] num: 1", "troop-2 [glyphs] num: 1" }, Shown(bag));
        GameScene.Tap(Army.Cells(bag.glyphsTroopCell).Single(c => c.troopId == 2));
        Assert.Equal(new[] { "troop-2 [glyphs] num: 1" }, Shown(bag));
        GameScene.Tap(Army.Cells(bag.glyphsTroopCell).Single(c => c.troopId == -1));
        GameScene.Tap(bag.level_btns[1]);
        Assert.Equal(new[] { "troop-1 [glyphs] num: 1" }, Shown(bag));
        GameScene.Tap(Army.Cells(bag.glyphsCell)[0].apply_btn);
        Assert.Equal("{\"id\":102,\"num\":1}", Army.Send("PLAYER_GLYPHS_DECOMPOSE", "{\"playerData\":{\"glyphsBag\":{\"101\":2,\"201\":2}}}",
            () => GameScene.Tap(MyPage.root.currentPopup.GetComponent<DonateWin>().confrim_btn)));
        Assert.Equal(new[] { "troop-1 [glyphs] num: 1", "troop-2 [glyphs] num: 1" }, Shown(bag)); // none of level 2 left: no level filter
        GameScene.Tap(bag.exit_btn);

        GameScene.Tap(tab.btn_compose);
        Assert.Equal("{\"id\":101}", Army.Send("PLAYER_GLYPHS_COMPOSE", null, () => { GameScene.Tap(Army.Cells(bag.glyphsCell)[0].apply_btn); GameScene.AwaitAlerts(); }));
        GameScene.Tap(bag.exit_btn);
    }

    [Fact]
    public void OnlyTheFirstClosedSeatIsForSaleATroopTakesTwoGlyphsAtMostAndASeatsUpgradeCostsStonesThenCrystals()
    {
        Localization.LoadCSV("KEY,English\npurchase-cost,{0}\nglyphs-troop-limit,{0}");
        GlyphsTab tab = Glyphs();
        GlyphsSeat closed = tab.seat_list[2], locked = tab.seat_list[3];
        Assert.Equal(("unlock", "100", "lock"), (closed.glyphs_spr.spriteName, closed.lv_txt.text, locked.glyphs_spr.spriteName));
        GameScene.Tap(locked);
        Assert.Equal("(c)100", Army.Purchase.info_txt.text);
        Assert.Equal("{\"seat\":2}", Army.Send("PLAYER_GLYPHS_SEAT", "{\"playerData\":{\"glyphsSeat\":[1,1,1,0,0,0],\"glyphsList\":[[101,102,0,0,0,0]]}}",
            () => GameScene.Tap(Army.Purchase.btn_ok)));

        GameScene.Tap(closed);
        GameScene.Tap(Army.Cells(tab.glyphsBagWin.glyphsCell)[0].apply_btn);
        Assert.Equal(new[] { "2" }, GameScene.AwaitAlerts());
        GameScene.Tap(tab.glyphsBagWin.exit_btn);

        GameScene.Tap(tab.seat_list[0]);
        GameScene.Tap(tab.glyphs_tips.upgrade_btn);
        Assert.Equal("(stone)8+(c)8", Army.Purchase.info_txt.text); // 2 x (3^2 - 3^1 x 0.5) with 8 stones
        Assert.Equal("{\"seat\":0}", Army.Send("PLAYER_GLYPHS_UPGRADE_ON_SEAT", null, () => GameScene.Tap(Army.Purchase.btn_ok)));
    }
}
