//万圣节关卡: 玩家对两个电脑
public class HalloweenData
{
    public class EnemyHero
    {
        public int id;
        public EnetityInfo info;

        public void RefreshData()
        {
            info = Grid.GetEnetityInfoByID(id);
        }
    }

    public int levelID;
    public int income;
    public int population;
    public int incomeLimit;

    public EnemyHero enemyHero1;
    public int[] enemyTroop1;
    public int enemyIncome1;
    public int enemyPopulation1;
    public int enemyIncomeLimit1;

    public EnemyHero enemyHero2;
    public int[] enemyTroop2;
    public int enemyIncome2;
    public int enemyPopulation2;
    public int enemyIncomeLimit2;
}
