/*
 * Shows the choices for opening a chest: pay crystals (crystal stones cover part of the price
 * first), use key item 52, or watch a rewarded video whose label shows the configured duration
 * with a minus sign. Initial must run with the chest before any button is used, because it sets
 * curChest and the costs the click handlers read. Daily ad use is limited by a counter and a
 * timestamp kept in PlayerPrefs. Each handler hides the window only after a successful server
 * reply.
 */
using System;
using UnityEngine;

public class OpenChestWin : MonoBehaviour
{
	public UIButton btn_crystal;

	public UIButton btn_key;

	public UIButton btn_exit;

	public UIButton btn_ads;

	private UILabel lbl_crystal;

	private UILabel lbl_key;

	private UILabel lbl_ads;

	private int keyNum;

	private int keyCost;

	private int crystallCost;

	private Chest curChest;

	private void Awake()
	{
		btn_crystal.onClick.Clear();
		btn_key.onClick.Clear();
		btn_exit.onClick.Clear();
		btn_crystal.onClick.Add(new EventDelegate(OnClickCrystal));
		btn_key.onClick.Add(new EventDelegate(OnClickKey));
		btn_exit.onClick.Add(new EventDelegate(OnClickExit));
		EventDelegate.Add(btn_ads.onClick, OnClickAds);
		lbl_crystal = btn_crystal.transform.Find("lbl_price").GetComponent<UILabel>();
		lbl_key = btn_key.transform.Find("lbl_price").GetComponent<UILabel>();
		lbl_ads = btn_ads.transform.GetChild(0).GetComponent<UILabel>();
	}

	public void Initial(Chest chest)
	{
		curChest = chest;
		ItemInfo itemInfo = Singleton<PlayerData>.Instance.package.Find((ItemInfo obj) => obj.item == 52);
		// keyNum falls back to 0 when the package has no entry for item 52.
		keyNum = ((itemInfo != null) ? itemInfo.num : 0);
		float value = Singleton<ItemConfig>.Instance.GetItemProperty(52).GetValue("time", 3f);
		// The chest works out the key count from the key item's "time" property, which defaults to
		// 3 when absent.
		keyCost = chest.KeyForOpen(value);
		lbl_key.text = $"(key){keyCost}";
		crystallCost = chest.CrystalForOpen();
		int itemNum = Singleton<PlayerData>.Instance.GetItemNum(ItemID.CrystalStone);
		string text = string.Empty;
		if (itemNum > 0)
		{
			// Stones are spent before crystals. With 5 stones and a cost of 8, the label shows 5
			// stones plus 3 crystals, and crystallCost becomes 3 for OnClickCrystal to check. If
			// the stones cover the whole price, crystallCost becomes 0, so that check passes.
			if (itemNum >= crystallCost)
			{
				text = $"(stone){crystallCost}";
				crystallCost = 0;
			}
			else
			{
				crystallCost -= itemNum;
				text = $"(stone){itemNum}+(c){crystallCost}";
			}
		}
		else
		{
			text = $"(c){crystallCost}";
		}
		lbl_crystal.text = text;
		// The ad button starts hidden with the other two buttons at ±100; they spread to ±200 only
		// when the ad button is shown.
		btn_ads.gameObject.SetActive(false);
		btn_crystal.transform.localPosition = new Vector3(-100f, -258f, 0f);
		btn_key.transform.localPosition = new Vector3(100f, -258f, 0f);
		int chestAdsTimes = GetChestAdsTimes();
		long elapsedSeconds = (long)(DateTime.Now - GetChestAdsDate()).TotalSeconds;
		// The ad button needs a ready video, fewer than chest_ads_times uses today (default 30)
		// and at least chest_ads_cd seconds (default 60) since the last use.
		if (AdBridge.isRewardedVideoReady && chestAdsTimes < Grid.GetGameConfig("chest_ads_times", 30) && elapsedSeconds >= Grid.GetGameConfig("chest_ads_cd", 60))
		{
			int gameConfig = Grid.GetGameConfig("chest_ads_duration", 900);
			// A second is 10,000,000 ticks. The default 900 seconds gives 15 minutes and 0
			// seconds, so the line below picks the "minutes" format and shows at most the two
			// largest units.
			TimeSpan value2 = new TimeSpan(gameConfig * 10000000L);
			string duration = string.Empty;
			duration = ((value2.Days <= 0) ? ((value2.Hours <= 0) ? ((value2.Minutes <= 0) ? Localization.Format("second", value2.Seconds) : ((value2.Seconds <= 0) ? Localization.Format("minutes", value2.Minutes) : Localization.Format("minute-second", value2.Minutes, value2.Seconds))) : ((value2.Minutes <= 0) ? Localization.Format("hours", value2.Hours) : Localization.Format("hour-minute", value2.Hours, value2.Minutes))) : Localization.Format("day-hour", value2.Days, value2.Hours));
			lbl_ads.text = $"-{duration}";
			btn_ads.gameObject.SetActive(true);
			btn_crystal.transform.localPosition = new Vector3(-200f, -258f, 0f);
			btn_key.transform.localPosition = new Vector3(200f, -258f, 0f);
		}
	}

	private void OnClickCrystal()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		if (Singleton<PlayerData>.Instance.crystal < crystallCost)
		{
			Alert.Init(Localization.Get("not-enough-crystal"), delegate
			{
				base.gameObject.SetActive(false);
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_CHARGE);
			});
		}
		else
		{
			WebSocketClient.instance.OpenChestByCrystal(curChest.index, delegate(bool s)
			{
				if (s)
				{
					curChest.Reset();
					base.gameObject.SetActive(false);
					return true;
				}
				return false;
			});
		}
	}

	private void OnClickKey()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// Both values are snapshots taken in Initial.
		if (keyCost > keyNum)
		{
			Alert.Init(Localization.Get("not-enough-item"));
			return;
		}
		ItemInfo itemInfo = Singleton<PlayerData>.Instance.package.Find((ItemInfo obj) => obj.item == 52);
		WebSocketClient.instance.UseItem(itemInfo.id, curChest.index.ToString(), 1, delegate(bool s)
		{
			if (s)
			{
				base.gameObject.SetActive(false);
				curChest.Reset();
				return true;
			}
			return false;
		});
	}

	private void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		base.gameObject.SetActive(false);
	}

	private void OnClickAds()
	{
		AdBridge.ShowRewardedVideo("ChestAdsDuration", delegate
		{
			WebSocketClient.instance.ChestAdsDuration(curChest.index, delegate(bool s)
			{
				if (s)
				{
					// GetChestAdsTimes returns 0 when the stored date is not today, so the first
					// ad of a new day stores 1.
					int value = GetChestAdsTimes() + 1;
					SetChestAdsDate(DateTime.Now);
					PlayerPrefs.SetInt("chest-ads-times", value);
					btn_ads.gameObject.SetActive(false);
					base.gameObject.SetActive(false);
					LobbyPage.instance.SetChest();
				}
				return false;
			});
		});
	}

	private DateTime GetChestAdsDate()
	{
		string stored = PlayerPrefs.GetString("chest-ads-date");
		// A missing or unparsable value leaves 0, which gives tick 0. The cooldown then counts as
		// elapsed and the daily count resets.
		long.TryParse(stored, out long result);
		long ticks = result * 10000000;
		return new DateTime(ticks);
	}

	private void SetChestAdsDate(DateTime date)
	{
		// The time is stored as whole seconds, so sub-second ticks are dropped; GetChestAdsDate
		// multiplies them back.
		long value = date.Ticks / 10000000;
		PlayerPrefs.SetString("chest-ads-date", value.ToString());
	}

	private int GetChestAdsTimes()
	{
		int times = PlayerPrefs.GetInt("chest-ads-times", 0);
		if (GetChestAdsDate().Date != DateTime.Today)
		{
			times = 0;
		}
		return times;
	}
}
