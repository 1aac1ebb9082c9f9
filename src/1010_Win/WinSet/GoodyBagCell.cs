using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 锦囊格子: 内容, 价格; 已有购买记录的不能再买
/// </summary>
public class GoodyBagCell : MonoBehaviour
{
	public UILabel name_txt;
	public RewardCom rewardCom;
	public UIButton buy_btn;
	public UILabel price_txt;

	[HideInInspector]
	public int id;

	GoodyBagConfig config;

	void Awake()
	{
		EventDelegate.Add(buy_btn.onClick, OnClickBuy);
	}

	public void Initial(GoodyBagConfig cfg, string title, Dictionary<string, object> info)
	{
		config = cfg;
		id = cfg.id;
		name_txt.text = title ?? Localization.Get("goodybag" + cfg.id);
		rewardCom.SetReward(cfg.bonus);
		price_txt.text = string.Format("(c){0}", cfg.price);
		buy_btn.isEnabled = info == null;
	}

	void OnClickBuy()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		if (Singleton<PlayerData>.Instance.crystal < config.price)
		{
			Alert.Init(Localization.Get("not-enough-crystal"), () =>
			{
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_CHARGE);
			});
			return;
		}
		Alert.Init(Localization.Format("purchase-cost", string.Format("(c){0}", config.price)), () =>
		{
			WebSocketClient.instance.Activity(17, config.id.ToString(), config.price, (bool s) =>
			{
				if (s)
				{
					buy_btn.isEnabled = false;
				}
				return false;
			});
		});
	}
}
