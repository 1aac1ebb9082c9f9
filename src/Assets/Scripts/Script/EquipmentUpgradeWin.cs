/*
 * Shows the current and next quality of one equipment item and upgrades it for essence. Initial
 * computes the essence cost and fills the names and icons for level and level+1. Refresh then
 * enables confirm only when the player holds enough essence. OK sends the upgrade and, on success,
 * broadcasts USE_ITEM_IN_SUBVIEW and closes.
 */
using UnityEngine;

public class EquipmentUpgradeWin : MonoBehaviour
{
	public UIButton btn_confrim;
	public UIButton btn_close;

    public IconBase icon_old;
    public IconBase icon_new;

	public UILabel lbl_old_name;
	public UILabel lbl_new_name;
	public UILabel lbl_title;
	public UILabel lbl_cost;

	private ItemInfo _targetItem;
	private int cost;

	void Awake()
	{
		btn_confrim.onClick.Add(new EventDelegate(OnClickOK));
		btn_close.onClick.Add(new EventDelegate(this.OnClickExit));
	}

	void OnEnable()
	{
		
	}

	void OnDisable()
	{
		_targetItem = null;
	}

	public void Initial(ItemInfo targetItem)
	{
		_targetItem = targetItem;

		var itemInfo = Singleton<ItemConfig>.Instance.GetItemProperty(targetItem.item);
        if (itemInfo != null)
        {
            lbl_title.text = Localization.Get(itemInfo.name, true);
        }

		var equipInfo = Singleton<EquipmentConfig>.Instance.GetConfig(targetItem.item);
		if (equipInfo != null)
		{
			// Cost uses the next level as the exponent: essence 10, compose factor 3 and level 2
			// give 10*3^3 = 270, rounded to an int.
			cost = Mathf.RoundToInt(equipInfo.essence * Mathf.Pow(Grid.GetGameConfig<int>("equip_compose_factor", 3), targetItem.level + 1));
			lbl_cost.text = string.Format("(s){0}", cost);
		}

        icon_old.SetItemInfo(itemInfo, 1, targetItem.level);
        icon_new.SetItemInfo(itemInfo, 1, targetItem.level + 1);


      // quality_colors is indexed by level-1 for the current name and by level for the next one,
      // so item levels are treated as 1-based here.
      lbl_old_name.text = string.Format("{0}[{2}][-] {1}", MyUtils.quality_colors[targetItem.level - 1], Localization.Get(itemInfo.name, true), MyUtils.GetQualityDisplay(targetItem.level));
      lbl_new_name.text = string.Format("{0}[{2}][-] {1}", MyUtils.quality_colors[targetItem.level], Localization.Get(itemInfo.name, true), MyUtils.GetQualityDisplay(targetItem.level + 1));

		Refresh();
	}

	private void Refresh()
	{
					// Runs only from Initial, so the button state reflects the essence held when
					// the window was filled.
					btn_confrim.isEnabled = (cost <= Singleton<PlayerData>.Instance.essence);
	}

	private void OnClickExit()
	{
        SoundManager.PlaySFX("Sounds/sfx/cancel");
		gameObject.SetActive(false);
	}

	private void OnClickOK()
	{
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.EquipUpgrade(_targetItem.id, (b) => 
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

}
