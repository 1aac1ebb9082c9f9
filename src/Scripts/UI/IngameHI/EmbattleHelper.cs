using System.Collections.Generic;
using UnityEngine;

// 布阵编辑: 可以放兵的区域, 以及是否处于移除兵种模式
public static class EmbattleHelper
{
	public static bool RemoveTroopMode = false;

	private static List<Rect> ranges = new List<Rect>();

	public static void ClearEmbattleRange()
	{
		ranges.Clear();
	}

	public static void PushEmbattleRange(float minX, float maxX, float minY, float maxY)
	{
		ranges.Add(new Rect(minX, minY, maxX - minX, maxY - minY));
	}
}
