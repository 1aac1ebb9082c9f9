using UnityEngine;

// 记录单机关卡的最高通关难度
public static class PveRecordHelper
{
	private const string KEY = "pve_level_record";

	public static void LevelRecord()
	{
		int level = (int)DFE.instance.roomType;
		if (level > PlayerPrefs.GetInt(KEY, 0))
		{
			PlayerPrefs.SetInt(KEY, level);
		}
	}
}
