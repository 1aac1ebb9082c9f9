using System.Collections.Generic;
using UnityEngine;

// 布阵战斗的记录: 每条为 {t: 秒, type, id: netId, v: 数值} (type 0 英雄受伤, v 为剩余血量; 1 兵种死亡, v 为兵种id); 回放 (GamePlayback) 读 t
public class EmbattleRecorder : Singleton<EmbattleRecorder>
{
    private const int HURT_HERO = 0;
    private const int DEAD_TROOP = 1;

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
        Add(HURT_HERO, hero, Mathf.CeilToInt(hero.hp));
    }

    public void OnDeadTroop(Troop troop)
    {
        Add(DEAD_TROOP, troop, troop.troopId);
    }

    public void OnFinishGame()
    {
        if (recording)
        {
            recording = false;
            LatestRecord = DataParser.ObjectToJson(events);
        }
    }

    private void Add(int type, Troop troop, int value)
    {
        if (recording)
        {
            events.Add(new Dictionary<string, object> { { "t", time }, { "type", type }, { "id", (int)troop.netId }, { "v", value } });
        }
    }
}
