using UnityEngine;

// 每回合随机选一种兵
public class SimpleStrategy : StrategyBase
{
    public SimpleStrategy(int[] troops) : base(troops)
    {
    }

    public override void OnRoundUp(PlayerSyncData player)
    {
        player.selectedId = troops[Random.Range(0, troops.Length)];
    }
}
