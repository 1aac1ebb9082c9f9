// 单机对战中双方玩家的方位
public enum BattlePos
{
	LEFT_POS = 1,
	RIGHT_POS = 2,
}
