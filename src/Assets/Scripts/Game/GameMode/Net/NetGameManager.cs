using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// 联机对战(含观战, 回放): 开局创建各玩家的英雄, 房间数据同步来的兵在场上出生或死亡; 房主把兵的死亡, 复活, 自定义等级和英雄血量报给房间
public class NetGameManager : MonoBehaviour
{
    private int[] sentHPs;

    void Awake()
    {
        DFE.instance.onGameStart += OnGameStart;
        DFE.instance.onTroopDie += id => Report(new[] { id }, null, null);
        DFE.instance.onTroopRevive += id => Report(null, new[] { id }, null);
        DFE.instance.onTroopUpdateCustomNum += (id, level) => Report(null, null, new Dictionary<int, int> { { id, level } });
        RoomData.onGameInfo += OnGameInfo;
        RoomData.onGameDeltaInfo += OnGameDeltaInfo;
    }

    void OnGameStart()
    {
        if (!RoomData.isOnlineGame)
        {
            return;
        }
        foreach (PlayerSyncData psd in DFE.instance.playerSyncDataDic.Values)
        {
            DFE.instance.CreateUnit(psd, 0, psd.currentHero);
        }
    }

    static bool IsMaster()
    {
        return RoomData.isRoomPlayer && !DFE.instance.IsSingleMode() && RoomData.isRoomMaster;
    }

    void Report(int[] dead, int[] revived, Dictionary<int, int> customs)
    {
        if (IsMaster())
        {
            RoomClient.instance.ChangeTroops(dead, revived, customs);
        }
    }

    // 对局中英雄血量 (万分比, 按玩家位置) 有变化时报给房间
    void Update()
    {
        if (!DFE.instance.gameRunning || !IsMaster())
        {
            return;
        }
        int[] hps = Singleton<RoomData>.Instance.players.Select(p => DFE.instance.GetPlayerSyncData(p.id)).Select(psd => psd == null ? 0 : Mathf.RoundToInt(psd.hp * 10000)).ToArray();
        if (sentHPs == null || !hps.SequenceEqual(sentHPs))
        {
            sentHPs = hps;
            RoomClient.instance.UpdateHPs(hps);
        }
    }

    void OnGameInfo(dfList<ServerTroop> troops, Dictionary<int, ServerRoomGamer> gamers)
    {
        foreach (ServerTroop st in troops)
        {
            Spawn(st);
        }
    }

    // delta: 新出的兵, 死亡的兵, 复活的兵, 自定义等级的兵
    void OnGameDeltaInfo(dfList<ServerTroop>[] delta, Dictionary<int, ServerRoomGamer> gamers)
    {
        foreach (ServerTroop st in delta[0])
        {
            Spawn(st);
        }
        foreach (ServerTroop st in delta[1])
        {
            Troop t = Find(st.id);
            if (t != null)
            {
                t.die(-1);
            }
        }
        // 击杀计数先于复活: 复活中的兵不接收计数
        foreach (ServerTroop st in delta[3])
        {
            Troop t = Find(st.id);
            if (t != null)
            {
                t.OnCustomNumUpdate(st.custom);
            }
        }
        foreach (ServerTroop st in delta[2])
        {
            Troop t = Find(st.id);
            if (t != null)
            {
                t.die(1);
            }
        }
    }

    void Spawn(ServerTroop st)
    {
        PlayerSyncData psd = DFE.instance.GetPlayerSyncDataByPos(st.position);
        if (psd == null || Find(st.id) != null)
        {
            return;
        }
        Troop t = DFE.instance.CreateUnit(psd, st.id, st.type);
        if (st.manual != null)
        {
            t.x = st.manual[0];
            t.y = st.manual[1];
        }
    }

    Troop Find(int netId)
    {
        return DFE.instance.teamA.Find(t => t.netId == netId && !t.isBoss) ?? DFE.instance.teamB.Find(t => t.netId == netId && !t.isBoss);
    }
}
