using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The lobby's chests: unlock one, open it early for crystals (or keys) or when it is ready, and see the rewards.
public class ChestTests
{
    // the lobby as the login leaves it: chest 0 locked (8 hours), chest 1 ready; out of any clan (a clan's skill shortens unlocking)
    static LobbyPage FreshLobby()
    {
        GameScene.ToTitle();
        LobbyPage lobby = GameScene.ToLobby();
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"guildId\":0}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.guildId == 0));
        return lobby;
    }

    // the server's answer to an unlock: these chests, the first one unlocking since 10.5 minutes
    static void UnlockReply(string chests)
    {
        long since = (long)(DateTime.Now - DateTimeConverter.EPOCH).TotalSeconds - 630;
        GameScene.server.NextReply("PLAYER_UNLOCK_CHEST", "{\"playerData\":{\"chestList\":[" + string.Format(chests, since) + "]}}");
    }

    static string LastRequest(string cmd)
    {
        return GameScene.server.Requests.FindLast(r => r.cmd == cmd).json;
    }

    static void AwaitRewardsAndClose(string amount)
    {
        Assert.True(GameScene.FramesUntil(() => MyPage.HasPopup("RewardWin")));
        Assert.Equal(amount, RewardWin.instance.original_icon.lbl_amount.text);
        GameScene.Tap(RewardWin.instance.exit_btn);
    }

    [Fact]
    public void AChestUnlocksAndOpensEarlyForCrystalsAndAReadyOneOpens()
    {
        Localization.LoadCSV("KEY,English\nhour-minute,{0}h {1}m\nhours,{0}h\nchest-unlock-time,unlocks in {0}");
        LobbyPage lobby = FreshLobby();
        GameScene.Tap(lobby.chests[1]._button);
        AwaitRewardsAndClose("100");
        Assert.Equal("{\"index\":1}", LastRequest("PLAYER_OPEN_CHEST"));
        Assert.Equal("5400", ResourceBar._instance.gold_lbl.text);
        Assert.Equal(Chest.ChestState.None, lobby.chests[1].chestState);

        UnlockReply("{{\"level\":1,\"arena\":1,\"unlock\":{0}}}");
        GameScene.Tap(lobby.chests[0]._button);
        Assert.Equal("unlocks in 8h", lobby.chest_win.content_txt.text);
        GameScene.Tap(lobby.chest_win.ok_btn);
        Assert.True(GameScene.FramesUntil(() => lobby.chests[0].statusLab.text == "2h 49m"));
        Assert.Equal("{\"index\":0}", LastRequest("PLAYER_UNLOCK_CHEST"));

        GameScene.Tap(lobby.chests[0]._button);
        GameScene.Tap(lobby.chest_win.ok_btn);
        OpenChestWin open = lobby.chest_win.openChestWin;
        // 170 minutes left: 17 crystals, 8 of them paid with the player's crystal stones
        Assert.Equal("(stone)8+(c)9", open.btn_crystal.transform.Find("lbl_price").GetComponent<UILabel>().text);
        GameScene.Tap(open.btn_crystal);
        AwaitRewardsAndClose("180");
        Assert.Equal("{\"index\":0}", LastRequest("PLAYER_OPEN_CHEST_BY_CRYSTAL"));
        Assert.Equal(("111", Chest.ChestState.None), (ResourceBar._instance.crystal_lbl.text, lobby.chests[0].chestState));
        GameScene.ToTitle();
    }

    [Fact]
    public void WhileOneChestUnlocksAnotherOnlyOpensEarlyAndThatNeedsEnoughKeysOrCrystals()
    {
        LobbyPage lobby = FreshLobby();
        UnlockReply("{{\"level\":1,\"arena\":1,\"unlock\":{0}}},{{\"level\":3,\"arena\":1}}");
        GameScene.Tap(lobby.chests[0]._button);
        GameScene.Tap(lobby.chest_win.ok_btn);
        Assert.True(GameScene.FramesUntil(() => lobby.chests[0].chestState == Chest.ChestState.Unlocking));

        int unlocks = GameScene.server.Requests.FindAll(r => r.cmd == "PLAYER_UNLOCK_CHEST").Count;
        GameScene.Tap(lobby.chests[1]._button);
        Assert.Equal(("other-chest-unlocking", "open-speed-up"), (lobby.chest_win.content_txt.text, lobby.chest_win.ok_text.text));
        GameScene.Tap(lobby.chest_win.ok_btn);
        OpenChestWin open = lobby.chest_win.openChestWin;
        Assert.True(open.gameObject.activeInHierarchy);
        Assert.Equal(unlocks, GameScene.server.Requests.FindAll(r => r.cmd == "PLAYER_UNLOCK_CHEST").Count);

        GameScene.Tap(open.btn_key);
        Assert.Equal(new[] { "not-enough-item" }, GameScene.AwaitAlerts());
        // 24 hours: 144 crystals, 8 of them in stones; the player has 120
        GameScene.Tap(open.btn_crystal);
        Assert.Equal(new[] { "not-enough-crystal" }, GameScene.AwaitAlerts());
        Assert.False(open.gameObject.activeInHierarchy);
        Assert.Equal((int)ShopTabPage.TabID.CHARGE, MyPage.root.currentPopup.GetComponent<ShopTabPage>().tab_group.CrtID);
        GameScene.ToTitle();
    }

    [Fact]
    public void RewardsThatComeWhileTheRewardWindowIsOpenWaitTillItCloses()
    {
        LobbyPage lobby = FreshLobby();
        GameScene.server.NextReply("PLAYER_OPEN_CHEST", "{\"playerData\":{\"showreward\":{\"gold\":100},\"attachreward\":{\"crystal\":7}}}");
        GameScene.Tap(lobby.chests[1]._button);
        AwaitRewardsAndClose("100");
        AwaitRewardsAndClose("7");
        Assert.False(MyPage.HasPopup("RewardWin"));
        GameScene.ToTitle();
    }

    [Fact]
    public void TheArenaChestWindowListsAChestsCertainDropsThenItsProbableOnes()
    {
        GameScene.Tap(FreshLobby().free_btn);
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"score\":1000}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.score == 1000));
        GameScene.Tap(MyPage.root.currentPage.GetComponent<BattlePage>().btnChest);
        ChestBonusTabWin win = MyPage.root.currentPopup.GetComponent<ChestBonusTabWin>();
        ChestDetailCell[] chests = win.mainView.cells;
        // the top arena's tab shows its chests: their gold is 1.5 times the chest's value, 30 for the first
        Assert.Equal(("tab_select", "drop-certainly\n(g) 36 - 54\ndrop-probably\n(c) 2 - 3\nequipment-from-chest-pr"), (win.tab_group.spr_tab_array[2].spriteName, chests[0].detail_txt.text));
        Assert.Equal(new[] { "chest1", "chest2", "chest3", "chest4" }, Array.ConvertAll(chests, c => c.icon.spriteName));
        GameScene.Tap(win.tab_group.spr_tab_array[0]); // the first arena's: 10 for the first
        Assert.Equal("drop-certainly\n(g) 12 - 18\ndrop-probably\n(c) 1\nequipment-from-chest-pr", chests[0].detail_txt.text);
        GameScene.ToTitle();
    }

    [Fact]
    public void FromTheBagACrasherDropsAChestAndAKeyOpensALockedOneEarly()
    {
        GameScene.Tap(FreshLobby().package_btn);
        PackagePage bag = MyPage.root.currentPage.GetComponent<PackagePage>();
        Army.Update("{\"items\":[{\"id\":\"it-12\",\"item\":12,\"num\":1},{\"id\":\"it-52\",\"item\":52,\"num\":1}]}", () => Singleton<PlayerData>.Instance.GetItemNum((ItemID)ItemExType.ChestKey) == 1);
        GameScene.Tap(Army.Cells(bag.icon_cell).First(c => c.lbl_name.text == "item-name-12"));
        GameScene.Tap(bag.btn_use);
        ChestCrasherWin win = bag.chest_view;
        // the two chests may be dropped; four slots without the VIP's fifth
        Assert.Equal(new[] { true, true, false, false }, win.drop_arr.Take(4).Select(d => d.isEnabled));
        Assert.False(win.drop_arr[4].gameObject.activeInHierarchy);
        Assert.Equal("{\"id\":\"it-12\",\"param\":\"1\",\"num\":1}", Army.Send("PLAYER_USE_ITEM",
            "{\"playerData\":{\"chestList\":[{\"level\":1,\"arena\":1}],\"items\":[{\"id\":\"it-12\",\"item\":12,\"num\":0}]}}", () => GameScene.Tap(win.drop_arr[1])));
        Assert.Equal("chest-crash-no-item", win.lbl_title.text);
        Assert.DoesNotContain(win.drop_arr, d => d.isEnabled);
        GameScene.Tap(win.btn_exit);

        // the locked 3-hour chest takes one key (3 hours a key)
        GameScene.Tap(Army.Cells(bag.icon_cell).First(c => c.lbl_name.text == "item-52"));
        GameScene.Tap(bag.btn_use);
        Assert.Equal(("(key)1", true), (win.btn_text[0].text, win.drop_arr[0].isEnabled));
        // the last key used, a chest unlocked a day ago (its 3 hours passed) opens for free
        long dayAgo = (long)(DateTime.Now - DateTimeConverter.EPOCH).TotalSeconds - 86400;
        Assert.Equal("{\"id\":\"it-52\",\"param\":\"0\",\"num\":1}", Army.Send("PLAYER_USE_ITEM", "{\"playerData\":{\"chestList\":[{\"level\":1,\"arena\":1,\"unlock\":" + dayAgo + "}],\"items\":[{\"id\":\"it-52\",\"item\":52,\"num\":0}]}}", () => GameScene.Tap(win.drop_arr[0])));
        Assert.Equal("{\"index\":0}", Army.Send("PLAYER_OPEN_CHEST", "{\"playerData\":{\"chestList\":[]}}", () => GameScene.Tap(win.drop_arr[0])));
        GameScene.Tap(win.btn_exit);
        GameScene.ToTitle();
    }
}
