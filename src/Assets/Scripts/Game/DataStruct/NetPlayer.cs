using UnityEngine;

// 联机时本地玩家的资源预测: 服务器同步后, 按回合把收入计入金钱, 用于布兵判断
public class NetPlayer
{
	public int playerId;
	public int money;
	public float income;
	public int population;
	private int refreshTime;

	public void Refresh(int playerId, int money, float income, int population)
	{
		this.playerId = playerId;
		this.money = money;
		this.income = income;
		this.population = population;
		refreshTime = Singleton<Game.GTime.GameTimeMgr>.Instance.GetGameTime();
	}

	public void Update()
	{
		int roundMS = Mathf.RoundToInt(DFE.ROUNT_TIME * 1000);
		int now = Singleton<Game.GTime.GameTimeMgr>.Instance.GetGameTime();
		while (now - refreshTime >= roundMS)
		{
			refreshTime += roundMS;
			money += (int)income;
			population = DFE.instance.populationLimit;
		}
	}
}
