using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Xunit;

public class ConfigTests
{
    // the tables a test replaces (those already loaded), put back afterwards for the tests that follow
    internal static Dictionary<string, object> Saved(params string[] names)
    {
        var saved = new Dictionary<string, object>();
        foreach (string name in names)
            if (Singleton<ConfigManager>.Instance.GetConfig(name).Count > 0) saved[name] = Singleton<ConfigManager>.Instance.GetConfig(name);
        return saved;
    }

    [Fact]
    public void TablesFromTheServerReachGridAndTheHolders()
    {
        var saved = Saved("vipconfig", "arenaconfig", "chestbonusconfig_2", "hero_upgrade_cost", "shopproductconfig", "troopconfig");
        saved["hrpointconfig"] = new JArray(); // none at login
        try
        {
            Grid.SortTroopList(new List<int>()); // the troops' costs, as the glyphs bag sorts its troops by them
            DataModelTests.Receive(@"{playerData: {charge: 150}, configData: {
                vipconfig: [{id: 1, charge: 10, type: 'no_ad'}, {id: 3, charge: 500}, {id: 2, charge: 100}],
                arenaconfig: [{id: 1, score: 0, chest_table_id: 1, chest_value: '10|20'}, {id: 2, score: 500, chest_table_id: 2, chest_value: '30|40'}],
                chestbonusconfig_2: [{name: 'gold', pct: 1.5, prob: '0.25|1'}],
                hero_upgrade_cost: [{lv: 1, gold: 100, crystal: 5}, {lv: 2, gold: 250, crystal: 9}],
                shopproductconfig: [{id: 4, type: 'exchange', value: 1, display: 2}, {id: 5, type: 'hero', value: 1001, display: 2}],
                hrpointconfig: [{hr: 1, point: 0}, {hr: 2, point: 100}, {hr: 3, point: 300}],
                troopconfig: [{id: 0, name: 'troop-0', antiType: 1, cost: 50}, {id: 9, name: 'troop-9', antiType: 1, cost: 40}]}}");

            Assert.Equal(2, Singleton<PlayerData>.Instance.vipLv);
            Assert.True(Grid.HasVIPRights(10, "no_ad") && !Grid.HasVIPRights(9, "no_ad"));
            ArenaConfig arena = Grid.GetArenaByScore(620);
            ChestBonusConfig gold = Grid.GetChestBonusConfigByName(arena.chest_table_id, "gold");
            Assert.Equal((1.5f, 0.25f, 40), (gold.pct, gold.GetProbByLv(1), arena.GetValueByLv(2)));
            Assert.Equal((250, 9), (Grid.GetHeroUpgradeGold(2), Grid.GetHeroUpgradeCrystal(2)));
            Assert.Equal(5, ShopProductConfig.GetProductWithValueID("hero", 1001).id);
            Assert.Equal(2, ShopProductConfig.GetShopProduct(2).Count);
            Assert.Equal(3, Grid.GetHrMaxLevel());
            var troops = new List<int> { 0, 9 };
            Grid.SortTroopList(troops); // the new troop's cost too
            Assert.Equal(new[] { 9, 0 }, troops);
        }
        finally
        {
            Singleton<ConfigManager>.Instance.Update(saved);
        }
    }

    [Fact]
    public void ABadRowDoesNotStopTheRestOfTheUpdate()
    {
        var saved = Saved("vipconfig", "hero_upgrade_cost");
        try
        {
            DataModelTests.Receive(@"{configData: {
                vipconfig: [{id: 1, charge: 'ten'}, {id: 2, charge: 100}],
                hero_upgrade_cost: [{lv: 1, gold: 70}]}, playerData: {charge: 100}}");
            Assert.Null(Grid.GetVIPConfig(1));
            Assert.Equal(2, Singleton<PlayerData>.Instance.vipLv);
            Assert.Equal(70, Grid.GetHeroUpgradeGold(1));
        }
        finally
        {
            Singleton<ConfigManager>.Instance.Update(saved);
        }
    }
}
