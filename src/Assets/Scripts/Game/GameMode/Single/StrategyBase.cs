// 单机电脑的出兵策略: 每回合开始时从可用兵种中选出下回合要出的兵
public abstract class StrategyBase
{
    protected int[] troops;

    public StrategyBase(int[] troops)
    {
        this.troops = troops;
    }

    public abstract void OnRoundUp(PlayerSyncData player);
}
