// 每回合选当前金钱买得起的最贵的兵, 都买不起时选最便宜的
public class NormalStrategy : StrategyBase
{
    public NormalStrategy(int[] troops) : base(troops)
    {
    }

    public override void OnRoundUp(PlayerSyncData player)
    {
        int best = -1, bestCost = -1, cheap = troops[0], cheapCost = int.MaxValue;
        for (int i = 0; i < troops.Length; i++)
        {
            int cost = Grid.GetBattleEnetityInfo(player.playerUserId, troops[i], 1).cost;
            if (cost <= player.money && cost > bestCost)
            {
                best = troops[i];
                bestCost = cost;
            }
            if (cost < cheapCost)
            {
                cheap = troops[i];
                cheapCost = cost;
            }
        }
        player.selectedId = best >= 0 ? best : cheap;
    }
}
