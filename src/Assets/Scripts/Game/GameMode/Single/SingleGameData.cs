//单机模式的初始数据: 玩家与电脑的收入和人口
public class SingleGameData
{
    public int income;
    public int population;
    public int com_income;
    public int com_population;

    public SingleGameData(int income, int population, int com_income, int com_population)
    {
        this.income = income;
        this.population = population;
        this.com_income = com_income;
        this.com_population = com_population;
    }
}
