using UnityEngine;

// 战场上技能范围的提示
public class SkillRangeMgr : MonoSingleton<SkillRangeMgr>
{
	public void Hide()
	{
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(false);
		}
	}
}
