/*
 * Wires game-wide data handling to config and network events when the component starts. Each
 * config class's handler joins ConfigManager's onConfigUpdating, and the socket and room clients'
 * connect, failure, data and GVG events are routed to the handlers below or to NoticeWin. Data
 * messages from either client go through one handler, which applies each non-null section to its
 * singleton store in a fixed order. Connection changes reset game state.
 */
using UnityEngine;

public class DataCenter : MonoBehaviour
{
    public bool debugLog = false;

    // Use this for initialization
    void Start()
    {
        // A multicast event calls its handlers in the order they were added, so these config
        // classes refresh in the listed order each time ConfigManager raises onConfigUpdating.
        Singleton<ConfigManager>.Instance.onConfigUpdating += Grid.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += HeroUpgradeProperty.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += EmbattleConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += EquipmentConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += ItemConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += ChatPaintConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += SkillPreviewConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += HaloConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += TutorialConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += BattleFieldConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += ABTestConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += PVEConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += SeasonTaskConfig.OnConfigUpdate;
        Singleton<ConfigManager>.Instance.onConfigUpdating += PetConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += HeroSkinConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += ShopProductConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += EmbattlePVEConfig.OnConfigUpdated;
        WebSocketClient.instance.onConnect += OnConnect;
        WebSocketClient.instance.onConnectFailed += OnDisconnect;
        // The main socket and the room client feed the same handler, so a data message is applied
        // the same way whichever connection carries it.
        WebSocketClient.instance.onUpdateData += onUpdateData;
        RoomClient.instance.onUpdateData += onUpdateData;
        WebSocketClient.instance.onGVGFightStart += NoticeWin._onGVGFightStart;
        WebSocketClient.instance.onGVGFightOver += NoticeWin._onGVGFightOver;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// On connect the game is reset unless a game is running and the player has a playing room; for
    /// example, a running game with an empty playingRoom still resets.
    /// </summary>
    private void OnConnect()
    {
        if (!DFE.instance.gameRunning || string.IsNullOrEmpty(Singleton<PlayerData>.Instance.playingRoom))
        {
            DFE.instance.ResetGame();
        }
    }

    /// <summary>
    /// Runs when a connection attempt fails, clearing server, guild, tutorial, game, player and
    /// matching state in that order; account and room data are not reset here.
    /// </summary>
    private void OnDisconnect(ushort code)
    {
        Singleton<ServerData>.Instance.Reset();
        Singleton<GuildData>.Instance.Reset();
        TutorialManager.Instance.Reset();
        DFE.instance.ResetGame();
        Singleton<PlayerData>.Instance.Reset();
        Singleton<MatchingData>.Instance.Reset();
    }

    /// <summary>
    /// Applies one message section by section, and a null section leaves its store untouched.
    /// Player data is applied in two passes: PreUpdate runs before config, server, guild and
    /// account data, and the full Update runs after them. Moving either call changes when player
    /// state is applied relative to the other sections.
    /// </summary>
    private void onUpdateData(MsgData msgData)
    {
        // should pre-update player
        if (msgData.playerData != null)
        {
            Singleton<PlayerData>.Instance.PreUpdate(msgData.playerData);
        }

        if (msgData.configData != null)
        {
            Singleton<ConfigManager>.Instance.Update(msgData.configData);
        }

        if (msgData.serverData != null)
        {
            Singleton<ServerData>.Instance.Update(msgData.serverData);
        }

        if (msgData.guildData != null)
        {
            Singleton<GuildData>.Instance.Update(msgData.guildData);
        }
        if (msgData.accountData != null)
        {
            Singleton<AccountData>.Instance.Update(msgData.accountData);
        }
        if (msgData.playerData != null)
        {
            Singleton<PlayerData>.Instance.Update(msgData.playerData);
        }
        if (msgData.otherPlayer != null)
        {
            OtherPlayer.Update(msgData.otherPlayer);
        }
        if (msgData.matchingData != null)
        {
            Singleton<MatchingData>.Instance.Update(msgData.matchingData);
        }
        if (msgData.roomData != null)
        {
            Singleton<RoomData>.Instance.Update(msgData.roomData);
        }
		
    }
}
