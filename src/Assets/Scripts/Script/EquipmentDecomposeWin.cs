/*
 * Lets the player turn one equipment item into either gold or essence, with both yields shown
 * before choosing. Initial stores the item, fills both reward icons and the title, selects essence
 * by default and calls Refresh. Refresh moves the spr_select highlight under the chosen button.
 * OnClickOK passes through the player's safety-code check, then sends a sale or decompose request;
 * on success it broadcasts USE_ITEM_IN_SUBVIEW and hides the window.
 */
using UnityEngine;

public class EquipmentDecomposeWin : MonoBehaviour
{
	public UIButton btn_confrim;
	public UIButton btn_gold;
	public UIButton btn_ess;
	public UIButton btn_close;

	public UISprite spr_select;
	public IconBase icon_gold;
	public IconBase icon_ess;

	public UILabel lbl_title;

	/// <summary>
	/// none hides the highlight and disables confirm; Initial never leaves the window in this
	/// state, since it always selects ess.
	/// </summary>
	enum Case
	{
		none,
		gold,
		ess,
	}

	Case _selectCase;
	private ItemInfo _targetItem;


	void Awake()
	{
		btn_confrim.onClick.Add(new EventDelegate(OnClickOK));
		btn_gold.onClick.Add(new EventDelegate(this.OnClickGold));
		btn_ess.onClick.Add(new EventDelegate(this.OnClickEss));
		btn_close.onClick.Add(new EventDelegate(this.OnClickExit));
	}

	void OnEnable()
	{
		
	}

	void OnDisable()
	{
		// Dropping the target on hide means Initial must run again before the next confirm.
		_targetItem = null;
	}

	public void Initial(ItemInfo targetItem)
	{
		_targetItem = targetItem;

		btn_gold.isEnabled = true;
		btn_ess.isEnabled = true;

		var itemInfo = Singleton<ItemConfig>.Instance.GetItemProperty (targetItem.item);
		if (itemInfo != null) {
			// Gold yield is the configured sale price times the item level, e.g. sale 50 at level
			// 2 shows 100.
			icon_gold.SetIconInfo ("g", itemInfo.sale * targetItem.level, IconBase.Shape.Square);
			lbl_title.text = Localization.Get (itemInfo.name, true);
		}

		var equipInfo = Singleton<EquipmentConfig>.Instance.GetConfig(targetItem.item);
		if (equipInfo != null)
		{
			var baseRecycle = Grid.GetGameConfig<float>("equip_decompose_factor", 0.7f);
			// Essence yield is base essence times the compose factor raised to the item level,
			// scaled by the recycle factor and truncated to an int: essence 10, factor 3, level 2
			// and recycle 0.7 give 10*9*0.7 = 63.
			var essence = (int)(equipInfo.essence * Mathf.Pow(Grid.GetGameConfig<int>("equip_compose_factor", 3), targetItem.level) * baseRecycle);
			icon_ess.SetIconInfo("item31", essence, IconBase.Shape.Square);
		}

		_selectCase = Case.ess;
		Refresh();
	}

	private void Refresh()
	{
		if (_selectCase == Case.none)
		{
			spr_select.gameObject.SetActive(false);
			btn_confrim.isEnabled = false;
		}
		else if (_selectCase == Case.gold)
		{
			spr_select.gameObject.SetActive(true);
			// Reparenting and zeroing localPosition centres the highlight on the chosen button.
			spr_select.transform.SetParent(btn_gold.transform);
			spr_select.transform.localPosition = Vector3.zero;
			btn_confrim.isEnabled = true;
		}
		else if (_selectCase == Case.ess)
		{
			spr_select.gameObject.SetActive(true);
			spr_select.transform.SetParent(btn_ess.transform);
			spr_select.transform.localPosition = Vector3.zero;
			btn_confrim.isEnabled = true;
		}
	}

	private void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		gameObject.SetActive(false);
	}

	private void OnClickGold()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		_selectCase = Case.gold;
		Refresh();
	}

	private void OnClickEss()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		_selectCase = Case.ess;
		Refresh();
	}

	private void OnClickOK()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		if (_selectCase == Case.none)
		{
			return;
		}

		// The selected case is read when the safety check calls back, not when OK was pressed.
		Singleton<PlayerData>.Instance.CheckSafetyCode(() =>
			{
				if (_selectCase == Case.gold)
				{
					// Sells quantity 1; if the server reports failure, the window stays open.
					WebSocketClient.instance.SaleItem(_targetItem.id, 1, (b) => 
						{
							if (b)
							{
								Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
								gameObject.SetActive(false);
								return true;
							}
							return false;
						});
				}
				else if (_selectCase == Case.ess)
				{
					WebSocketClient.instance.EquipDecompose(_targetItem.id, (b) => 
						{
							if (b)
							{
								Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
								gameObject.SetActive(false);
								SoundManager.PlaySFX("Sounds/sfx/battle_loot");
								return true;
							}
							return false;
						});
				}
			});
	}

}
