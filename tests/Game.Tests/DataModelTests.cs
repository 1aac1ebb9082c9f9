using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class DataModelTests
{
    // a frame from the server, read as WebSocketClient reads what its socket receives
    internal static void Receive(string json, ushort cid = 0)
    {
        GameScene.Load();
        byte[] frame = new SocketMsg(SocketCmd.NOTICE_UPDATE, JObject.Parse(json), cid).Serialize();
        typeof(MyWebSocket).GetMethod("ReadMsg", BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(byte[]) })
            .Invoke(WebSocketClient.instance, new object[] { frame });
    }

    [Fact]
    public void ServerUpdateFillsTheModelsAndASessionFailureEmptiesThem()
    {
        var heard = new List<Notification>();
        Action<Notification> listener = heard.Add;
        NotificationID[] ids = { NotificationID.GOLD_CHANGED, NotificationID.GUILD_ADD_MEMBER, NotificationID.GUILD_NOTICE_CHANGED };
        foreach (NotificationID id in ids) Singleton<NotificationCenter>.Instance.AddListener(id, listener);
        Receive(@"{accountData: {email: 'a@b.cn'},
            playerData: {id: 7, nickname: 'Ann', gold: 120, guildId: 3},
            guildData: {id: 3, name: 'Owls', notice: 'hi', playerList: [{id: 7, name: 'Ann', pe: 5}], 'member+': {id: 8, name: 'Bo', pe: 1}},
            matchingData: {name: 'r', master: 7, max: 2, bet: 1, players: [{id: 7, ready: true}, {id: 8}]},
            otherPlayer: {id: 9, nickname: 'Cy', score: 40}}");
        foreach (NotificationID id in ids) Singleton<NotificationCenter>.Instance.RemoveListener(id, listener);

        PlayerData player = Singleton<PlayerData>.Instance;
        GuildData guild = Singleton<GuildData>.Instance;
        MatchingData matching = Singleton<MatchingData>.Instance;
        Assert.Equal(("Ann", 120), (player.nickname, player.gold));
        Assert.True(guild.InGuild && guild.selfInfo.pe == GuildMember.Permission.Leader && guild.playerList.Count == 2);
        Assert.True(matching.isMaster && matching.is1v1 && matching.selfReady && !matching.isReady);
        Assert.Equal(40, OtherPlayer.GetPlayer(9).score);
        Assert.True(AccountData.IsBinded);
        Assert.Equal(new[] { NotificationID.GUILD_NOTICE_CHANGED, NotificationID.GUILD_ADD_MEMBER, NotificationID.GOLD_CHANGED }, heard.ConvertAll(n => n.id));
        Assert.Equal(8, ((GuildMember)heard[1].GetInfo(0)).id);

        // 4005: the session is no longer valid; the client logs out and forgets the state
        typeof(MyWebSocket).GetMethod("OnDisconnect", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(WebSocketClient.instance, new object[] { (ushort)4005, string.Empty });
        Assert.Equal((0, 0), (player.id, player.gold));
        Assert.True(!guild.InGuild && guild.playerList.Count == 0 && matching.master == 0 && !AccountData.IsBinded);
    }

    [Fact]
    public void GuildRightsFollowTheTableAndTheRanks()
    {
        GameScene.ToLobby(); // a logged-in player's clan
        var saved = ConfigTests.Saved("guildpermissionconfig");
        GuildData guild = Singleton<GuildData>.Instance;
        try
        {
            Receive(@"{playerData: {id: 7, guildId: 3}, configData: {guildpermissionconfig: [
                {id: 2, allow: 1}, {id: 3, notice: 1, allow: 1, kick: 1}, {id: 4, rename: 1, notice: 1, allow: 1, kick: 1}]},
                guildData: {id: 3, playerList: [{id: 7, pe: 3}, {id: 8, pe: 1}, {id: 9, pe: 4}, {id: 10, pe: 3}]}}");
            Assert.True(guild.EnableChangeNotice && guild.EnableAllowJoin && !guild.EnableRename && !guild.EnableUpgradeGuild);
            Assert.Equal(new[] { false, true, false, false }, guild.playerList.ConvertAll(guild.IsAdministrable));

            Receive("{guildData: {member: {id: 7, pe: 2}}}");
            Assert.True(!guild.EnableChangeNotice && guild.EnableAllowJoin && !guild.IsAdministrable(guild.playerList[1]));
        }
        finally
        {
            Singleton<ConfigManager>.Instance.Update(saved);
            GameScene.ToTitle(); // logged out: the models it changed are emptied
        }
    }
}
