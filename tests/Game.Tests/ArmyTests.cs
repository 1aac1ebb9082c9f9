using System.Linq;
using UnityEngine;
using Xunit;

// Helpers of the troop, bag and glyph tests
public static class Army
{
    public static TroopTabPage TroopPage()
    {
        GameScene.Tap(GameScene.ToLobby().troop_btn);
        return MyPage.root.currentPage.GetComponent<TroopTabPage>();
    }

    // the cells a list shows: the active copies of its template
    public static T[] Cells<T>(T template) where T : Component
    {
        return template.transform.parent.GetComponentsInChildren<T>().Where(c => c != template && c.gameObject.activeSelf && c.name.StartsWith(template.name)).ToArray();
    }

    public static PurchaseWin Purchase { get { return MyPage.root.currentPopup.GetComponent<PurchaseWin>(); } }

    // what the player does (act), the request cmd it sends, answered with reply (none: acknowledged) and handled: its data
    public static string Send(string cmd, string reply, System.Action act)
    {
        int n = GameScene.server.Requests.Count;
        if (reply != null) GameScene.server.NextReply(cmd, reply);
        act();
        Assert.True(GameScene.FramesUntil(() => GameScene.server.Requests.Skip(n).Any(r => r.cmd == cmd) && GameObject.Find("Loading") == null));
        return GameScene.server.Requests.Skip(n).Last(r => r.cmd == cmd).json;
    }

    // the server's push of player data, applied when done holds
    public static void Update(string playerData, System.Func<bool> done)
    {
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":" + playerData + "}");
        Assert.True(GameScene.FramesUntil(done));
    }
}

// Troops and heroes, from the lobby's troop button
public class ArmyTests : System.IDisposable
{
    public void Dispose() { GameScene.ToLobby(); } // logged in again: the troops chosen here don't stay in the offline games' settings

    [Fact]
    public void ThePlayerChoosesATroopUpgradesTheHeroRenamesAFormationEquipsAHaloAndPutsAwayThePet()
    {
        Localization.LoadCSV("KEY,English\nevolve-display,Evo{0}\nskill_des_1,{0}");
        TroopTabPage page = Army.TroopPage();
        TroopArrayTab army = (TroopArrayTab)page.tab_views[0];
        GameScene.Tap(army.UnselectSet.First(i => i.GetTroopID() == 0));
        GameScene.Tap(army.tab_troop.btn_select);
        Assert.Equal("{\"id\":0,\"index\":0}", Army.Send("PLAYER_CHOOSE_TROOP", "{\"playerData\":{\"troopSelected\":[0,2,3,4,5,6]}}",
            () => GameScene.Tap(army.SelectSet.First(i => i.GetTroopID() == 1))));
        Assert.Equal(new[] { 0, 2, 3, 4, 5, 6 }, army.SelectSet.Select(i => i.GetTroopID()).OrderBy(i => i));

        GameScene.Tap(army.spr_hero_icon);
        HeroInfoTab hero = army.tab_hero;
        Assert.Equal("(g)100\nupgrade", hero.upgrade_single_text.text);
        Singleton<HeroSkillProperty>.Instance.SetHeroSkills(1001, "[{\"id\":1,\"lockLv\":1,\"troop\":0,\"p1\":5},{\"id\":2,\"lockLv\":3,\"troop\":2,\"p1\":5},{\"id\":1,\"lockLv\":1,\"troop\":-1,\"p1\":5}]"); // three passive skills, the last for all troops
        Assert.Equal("{\"id\":1001}", Army.Send("PLAYER_HERO_LEVEL_UP", "{\"playerData\":{\"hero\":{\"id\":1001,\"level\":2,\"skillLevel\":6,\"equip\":{}}}}",
            () => { GameScene.Tap(hero.btn_upgrade_single); GameScene.AwaitAlerts(); }));
        Assert.Equal("(g)200\nupgrade", hero.upgrade_single_text.text);
        Assert.Equal(("troop_2", Color.grey), (hero.buff_sprites[1].spriteName, hero.buff_sprites[1].color)); // the second from level 3
        Assert.Equal(("troop-0", "all_troops"), (hero.buff_des[0].text, hero.buff_des[2].text)); // troop 0 by its name, troop -1: all troops
        Assert.Equal("s1001 - Evo1", hero.skill_cell.name_text.text); // skill level 6: its first evolution
        Singleton<HeroSkillProperty>.Instance.SetHeroSkills(1001, null);

        GameScene.Tap(page.btnFormation);
        FormationCell plan = Army.Cells(page.panFormation.tempCell)[0];
        GameScene.Tap(plan.lbl_name);
        Army.Purchase.input_txt.value = "Rush";
        Assert.Equal("{\"index\":0,\"name\":\"Rush\"}", Army.Send("PLAYER_RENAME_FORMATION", "{\"playerData\":{\"formation\":[{\"used\":true,\"name\":\"Rush\"}]}}",
            () => GameScene.Tap(Army.Purchase.btn_ok)));
        Assert.Equal(("Rush", "Rush(changed)"), (plan.lbl_name.text, page.lbl_formation_name.text));
        GameScene.Tap(page.btnFormation);

        GameScene.Tap(page.tab_group.btn_tab_array[(int)TroopTabPage.TabID.HALO]);
        HaloCell halo = Army.Cells(((HaloTab)page.tab_views[3]).temp_cell)[0];
        Assert.Equal("150/600", halo.lbl_energy_detail.text);
        GameScene.Tap(halo.spr_hero_frame);
        Assert.Equal("unload-halo-text", halo.lbl_select.text);
        Assert.Equal("{\"id\":1}", Army.Send("PLAYER_SELECT_HALO", null, () => GameScene.Tap(page.tab_group.btn_tab_array[(int)TroopTabPage.TabID.PET])));
        PetCell pet = Army.Cells(((PetTab)page.tab_views[4]).item)[0];
        Assert.Equal("{\"id\":-1}", Army.Send("PLAYER_SELECT_PET", "{\"playerData\":{\"effect\":{\"pet\":{\"petID\":-1,\"petList\":[{\"id\":1}]}}}}",
            () => GameScene.Tap(pet.button)));
        Assert.Equal("load-pet-text", pet.button_txt.text);
    }

    [Fact]
    public void AHeroUpgradeCostsGoldBelowThePlayerLevelThenStonesAndCrystalsAndAtTheLevelLimitOpensHonourMode()
    {
        Localization.LoadCSV("KEY,English\npurchase-cost,{0}\nhero-lv-over-player,{0}");
        TroopArrayTab army = (TroopArrayTab)Army.TroopPage().tab_views[0];
        GameScene.Tap(army.spr_hero_icon);
        HeroInfoTab hero = army.tab_hero;
        PlayerData player = Singleton<PlayerData>.Instance;
        System.Func<string, System.Func<bool>, string[]> upgrade = (data, done) =>
        {
            Army.Update(data, done);
            GameScene.Tap(hero.btn_upgrade_single);
            return GameScene.AwaitAlerts();
        };
        Assert.Equal(new[] { "(g)100" }, upgrade("{\"gold\":100}", () => player.gold == 100));
        Assert.Equal(new[] { "not-enough-gold" }, upgrade("{\"gold\":99}", () => player.gold == 99));
        Assert.Equal(new[] { "(stone)8+(c)122" }, upgrade("{\"hero\":{\"id\":1001,\"level\":10,\"equip\":{}}}", () => player.heroList[1001].level == 10)); // the player's level
        Assert.Equal(new[] { "not-enough-crystal" }, GameScene.AwaitAlerts()); // 120 crystals and 8 stones
        Army.Update("{\"hero\":{\"id\":1001,\"level\":20,\"equip\":{}}}", () => player.heroList[1001].level == 20);
        Assert.Equal("hr-mode", hero.upgrade_single_text.text);
        Assert.Equal("{\"id\":1001}", Army.Send("PLAYER_HERO_LEVEL_UP", null, () => GameScene.Tap(hero.btn_upgrade_single)));
    }

    [Fact]
    public void ATroopsInfoOffersUseOrItsPriceAndTheHelpListsEachSelectedTroopWithTheTroopsThatCounterIt()
    {
        Localization.LoadCSV("KEY,English");
        TroopArrayTab army = (TroopArrayTab)Army.TroopPage().tab_views[0];
        TroopInfoTab info = army.tab_troop;
        GameScene.Tap(army.UnselectSet.First(i => i.GetTroopID() == 0));
        Assert.Equal((true, "use", false), (info.btn_select.gameObject.activeSelf, info.select_txt.text, info.btn_upgrade.gameObject.activeSelf));
        GameScene.Tap(army.SelectSet.First(i => i.GetTroopID() == 1));
        Assert.False(info.btn_select.gameObject.activeSelf || info.btn_upgrade.gameObject.activeSelf);
        GameScene.Tap(army.NotOwnSet.First(i => i.GetTroopID() == 7));
        Assert.Equal((false, "(g)500\nbtn-buy"), (info.btn_select.gameObject.activeSelf, info.upgrade_txt.text));
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"package\":[{\"id\":\"tc\",\"item\":57,\"num\":1}]},\"configData\":{\"shopproductconfig\":[]}}"); // a troop card; troop 7 not sold
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.GetItemNum(ItemID.TroopsCard) == 1));
        GameScene.Tap(army.UnselectSet.First(i => i.GetTroopID() == 0));
        GameScene.Tap(army.NotOwnSet.First(i => i.GetTroopID() == 7));
        Assert.Equal((true, "free\nbtn-buy"), (info.btn_select.gameObject.activeSelf, info.select_txt.text));
        var log = new System.IO.StringWriter();
        System.IO.TextWriter was = System.Console.Error;
        System.Console.SetError(log);
        GameScene.Tap(info.btn_select);
        System.Console.SetError(was);
        Assert.DoesNotContain("Exception", log.ToString());

        GameScene.Tap(army.spr_troopHelp);
        TroopHelpModule help = MyPage.root.currentPopup.GetComponent<TroopHelpWin>().module;
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Army.Cells(help.troop_icon).Select(i => i.GetTroopID()));
        Assert.Equal(new[] { 0, 1, 2, 3, 6, 7 }, Army.Cells(help.anti_icon).Select(i => i.GetTroopID()).OrderBy(i => i)); // 1: 2, 2: 3, 3: 0 and 6, 6: 1 and 7
        GameScene.Tap(MyPage.root.currentPopup.GetComponent<TroopHelpWin>().close_btn);
    }

    [Fact]
    public void AHeroHasItsEquippedSlotsTheNextSlotForSaleAndTwoEquipmentsOfATypeAboveItsLimitAreRefused()
    {
        Localization.LoadCSV("KEY,English\npurchase-cost,{0}");
        TroopArrayTab army = (TroopArrayTab)Army.TroopPage().tab_views[0];
        GameScene.Tap(army.spr_hero_icon);
        EquipPos[] slots = army.tab_hero.equipPosList;
        Assert.Equal(new[] { false, false, true }, slots.Select(s => s.lock_obj.activeSelf));
        Assert.Equal("equip-101", slots[0].icon.lbl_name.text);
        GameScene.Tap(slots[2]);
        Assert.Equal("(c)50", Army.Purchase.info_txt.text);
        Assert.Equal("{\"heroId\":1001,\"pos\":\"ring\"}", Army.Send("PLAYER_EQUIP_POS", null, () => GameScene.Tap(Army.Purchase.btn_ok)));

        GameScene.Tap(slots[1]);
        EquipmentBag bag = army.tab_hero.equipment_bag;
        GameScene.Tap(Army.Cells(bag.equipmentIcon).First(i => i.lbl_name.text == "equip-101"));
        Assert.Equal(new[] { "equipment-equip-limit" }, GameScene.AwaitAlerts());
        GameScene.Tap(Army.Cells(bag.equipmentIcon).First(i => i.lbl_name.text == "equip-102"));
        GameScene.Frames(10);
        Assert.Equal("{\"heroId\":1001,\"equips\":{\"weapon\":\"eq-1\",\"armor\":\"eq-3\"}}", Army.Send("PLAYER_EQUIP_SET", null, () => GameScene.Tap(bag.btn_exit)));
    }

    [Fact]
    public void TheSkillPreviewPlaysTheHerosSkillAtTheChosenEvolutionUntilClosed()
    {
        Localization.LoadCSV("KEY,English\nlv-display,Lv.{0}");
        TroopTabPage page = Army.TroopPage();
        TroopArrayTab army = (TroopArrayTab)page.tab_views[0];
        GameScene.Tap(army.spr_hero_icon);
        SkillPreviewWin preview = army.tab_hero.skillPreviewWin;
        GameScene.Tap(army.tab_hero.btn_preview);
        // the hero against the enemy hero and three troops of the preview's row, casting at its third evolution, then the first
        Assert.Equal(4, DFE.instance.teamB.Count);
        Assert.True(GameScene.FramesUntil(() => IngamePage.Instance.skill_hud.lv_txt.text == "Lv.18"));
        GameScene.Tap(preview.btn_skill_1);
        Assert.False(preview.btn_skill_1.isEnabled);
        Assert.True(GameScene.FramesUntil(() => IngamePage.Instance.skill_hud.lv_txt.text == "Lv.6"));
        GameScene.Tap(preview.btn_exit);
        Assert.False(DFE.instance.gameRunning || PreviewManager.Instance.gameObject.activeSelf);
        // the page's exit button: back to the lobby
        GameScene.Tap(page.transform.Find("btn_exit"));
        Assert.Equal("LobbyPage", MyPage.root.currentPage.name);
    }

    [Fact]
    public void AHalosChargeOffersWhatItTakesAndTheBarShowsTheEnergyAfterTheCharge()
    {
        TroopTabPage page = Army.TroopPage();
        GameScene.Tap(page.tab_group.btn_tab_array[(int)TroopTabPage.TabID.HALO]);
        HaloCell halo = Army.Cells(((HaloTab)page.tab_views[3]).temp_cell)[0];
        GameScene.Tap(halo.btn_charge);
        ChargeEnergyWin charge = halo.chargeEnergyWin;
        // 500 energy owned, the halo at 150 of 600 takes 450: all of it at first, and no more
        GameScene.Tap(charge.add_btn);
        Assert.Equal("(item51)450", charge.num2_txt.text);
        GameScene.Tap(charge.dec_btn);
        GameScene.Frames(10);
        Assert.Equal(("(item51)449", 0.998f), (charge.num2_txt.text, (float)System.Math.Round(charge.target_process_bar.fillAmount, 3)));
        Assert.Equal("{\"id\":1,\"num\":449}", Army.Send("PLAYER_ENERGY_HALO", null, () => GameScene.Tap(charge.confrim_btn)));
    }
}
