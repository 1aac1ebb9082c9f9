using System.Collections.Generic;
using UnityEngine;

// 布阵战斗的记录: 每条是回放 (GamePlayback) 在 t 秒交给 RoomData.Update 的房间数据:
// 英雄受伤 {t, gamers: {玩家id: {hp: 万分比}}}, 兵种死亡 {t, troops: [[], [netId << 16 | 兵种id << 3 | 位置]]}
public class EmbattleRecorder : Singleton<EmbattleRecorder>
{
    private bool recording;
    private float time;
    private readonly List<Dictionary<string, object>> events = new List<Dictionary<string, object>>();

    //最近一场战斗的记录(json)
    public string LatestRecord { get; private set; }

    public void OnStartGame()
    {
        recording = true;
        time = 0;
        events.Clear();
        LatestRecord = null;
    }

    public void OnUpdateGame()
    {
        if (recording && DFE.instance.gameRunning)
        {
            time += Time.deltaTime;
        }
    }

    public void OnHurtHero(Troop hero)
    {
        var hp = new Dictionary<string, object> { { "hp", Mathf.CeilToInt(hero.hp / hero.maxHp * 10000) } };
        Add("gamers", new Dictionary<string, object> { { hero.playerID.ToString(), hp } });
    }

    public void OnDeadTroop(Troop troop)
    {
        Add("troops", new[] { new int[0], new[] { troop.netId << 16 | troop.troopId << 3 | troop.playerPosID } });
    }

    public void OnFinishGame()
    {
        if (recording)
        {
            recording = false;
            LatestRecord = DataParser.ObjectToJson(events);
        }
    }

    private void Add(string key, object value)
    {
        if (recording)
        {
            events.Add(new Dictionary<string, object> { { "t", time }, { key, value } });
        }
    }
}
