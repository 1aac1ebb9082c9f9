using UnityEngine;

namespace TroopGrid
{
	// 战场网格: 世界坐标所在的格子
	public class TroopGrid : Singleton<TroopGrid>
	{
		private const float CELL_SIZE = Troop.spacing * 2;

		public void GetCoord(Vector3 pos, out int x, out int y)
		{
			x = Mathf.FloorToInt(pos.x / CELL_SIZE);
			y = Mathf.FloorToInt(pos.y / CELL_SIZE);
		}
	}
}
