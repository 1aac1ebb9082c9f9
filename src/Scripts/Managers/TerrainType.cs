// 战场地形
public enum TerrainType
{
	town = 0,
	snow = 1,
	castle = 2,
}
