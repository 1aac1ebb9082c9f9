using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 离线奖励弹窗: 显示 PlayerData.rewardList 的奖励, 确定后关闭
/// </summary>
public class OfflineRewardWin : MonoBehaviour
{
	public UILabel name_txt;
	public UILabel desc_txt;
	public RewardCom rewardCom;
	public UIButton btn_ok;

	void Awake()
	{
		btn_ok.onClick.Add(new EventDelegate(OnClickOK));
	}

	void OnEnter()
	{
		List<string> names = new List<string>(), descs = new List<string>(), values = new List<string>();
		foreach (SystemReward reward in Singleton<PlayerData>.Instance.rewardList)
		{
			names.Add(Localization.Get(reward.name));
			descs.Add(Localization.Get(reward.desc));
			foreach (KeyValuePair<string, int> kv in reward.GetDic())
			{
				values.Add(kv.Key + "|" + kv.Value);
			}
		}
		name_txt.text = string.Join("\n", names);
		desc_txt.text = string.Join("\n", descs);
		rewardCom.SetReward(string.Join("#", values));
	}

	void OnClickOK()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		Singleton<PlayerData>.Instance.rewardList.Clear();
		MyPage.RootPopDown("OfflineRewardWin");
	}
}
