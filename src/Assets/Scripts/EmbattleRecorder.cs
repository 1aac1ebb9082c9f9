using System.Collections.Generic;
using UnityEngine;

// 布阵战斗的记录: 每条为 [毫秒, 类型, netId, 数值] (类型 0 英雄受伤, 数值为剩余血量; 1 兵种死亡, 数值为兵种id)
public class EmbattleRecorder : Singleton<EmbattleRecorder>
{
    private const int HURT_HERO = 0;
    private const int DEAD_TROOP = 1;

    private bool recording;
    private float time;
    private readonly List<int[]> events = new List<int[]>();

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
            events.Add(new int[] { Mathf.RoundToInt(time * 1000), type, troop.netId, value });
        }
    }
}
