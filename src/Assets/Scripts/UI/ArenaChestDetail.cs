/*
 * Fills and places the arena chest drop popup. Show reads every bonus config of the chest table
 * and uses IsCertainlyDrop to split them into a guaranteed list and a possible list. GetDropText
 * turns each config into one line, and the panel pivot is then set by the chest's position on
 * screen.
 */
using UnityEngine;

public class ArenaChestDetail : MonoBehaviour 
{
	public UIWidget root;
	public UILabel detail_txt;

	void Start()
	{
	}
	void Update()
	{
	}

	/// <summary>
	/// Returns an empty string when pct is zero or below. Named currencies show the truncated pct
	/// times value, and equipment shows its chance at lv as a percentage.
	/// </summary>
	public static string GetDropText(ChestBonusConfig config, int value, int equipmentLv, int lv)
	{
		string text = string.Empty;
		if (config.pct <= 0)
		{
			return text;
		}

		int bonus = (int)(config.pct * value);
		if (config.name == "gold")
		{
			text = string.Format("\n(g) {0}", DataParser.GetValueRange(bonus));
		}
		else if(config.name == "crystal")
		{
			text = string.Format("\n(c) {0}", DataParser.GetValueRange(bonus));
		}
		else if(config.name == "herochip")
		{
			text = string.Format("\n(chip) {0}", DataParser.GetValueRange(bonus));
		} 
		else if(config.name == "equipment")
		{
			text = "\n" + Localization.Format("equipment-from-chest-pr", config.GetProbByLv(lv)*100f);
		}
		else if(config.name == "coupon")
		{
			text = "\n(giftc)" + Localization.Get("coupon");
		}

		// A name like item12 loses its item prefix and gives item id 12. Guild signet items are
		// hidden from players with no guild.
		if(config.name.StartsWith("item"))
		{
			int itemID = System.Convert.ToInt32(config.name.Replace("item", string.Empty));
			ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(itemID);
			if(prop.type == "guildsignet" && Singleton<PlayerData>.Instance.guildId <= 0)
				return text;
			
			if(string.IsNullOrEmpty(prop.font))
				text = string.Format("\n(item{0}) {1}", prop.id, DataParser.GetValueRange(bonus));
			else
				text = string.Format("\n({0}) {1}", prop.font, DataParser.GetValueRange(bonus));
		}

		return text;
	}

	/// <summary>
	/// A config counts as certain only if its chance at lv is at least 1, its type is not 2 and it
	/// is not equipment.
	/// </summary>
	public static bool IsCertainlyDrop(ChestBonusConfig config, int lv)
	{
		if (config.GetProbByLv(lv) < 1)
			return false;
		if (config.type == 2)
			return false;

		if(config.name == "equipment")
			return false;
		return true;
	}

	/// <summary>
	/// Drops are listed in config order, with equipment held back to the end of the possible
	/// section. For example, gold at chance 1, equipment and crystal at 0.3 give gold under
	/// certain, then crystal and equipment under possible.
	/// </summary>
	public void Show(int lv, int value, int equipmentLv, Vector3 pos, int chestTableID)
	{
		ChestBonusConfig[] configs = Grid.GetChestBonusConfig(chestTableID);

		detail_txt.text = Localization.Get("drop-certainly");
		foreach(ChestBonusConfig config in configs)
		{
			if (!IsCertainlyDrop(config, lv) || config.name.Equals("equipment"))
				continue;

			detail_txt.text += GetDropText(config, value, equipmentLv, lv);
		}


		detail_txt.text += "\n" + Localization.Get("drop-probably");
		int equipIndex = -1;
		for (int i = 0; i < configs.Length; ++i)
		{
			ChestBonusConfig config = configs[i];
			if(config.name.Equals("equipment"))
			{
				equipIndex = i;
				continue;
			}
			if (IsCertainlyDrop(config, lv))
				continue;
			
			detail_txt.text += GetDropText(config, value, equipmentLv, lv);
		}

		if(equipIndex >= 0)
			detail_txt.text += GetDropText(configs[equipIndex], value, equipmentLv, lv);

		// Screen width in UI units, so 1280 pixels at adjustment 1 gives a threshold of 256.
		float scale = UIRoot.list[0].pixelSizeAdjustment * GameCamera.instance.uiCamera.pixelWidth;
		root.pivot = UIWidget.Pivot.Center;
		// Setting the world position and reading localPosition gives the chest's place in UI
		// coordinates. The x test picks the left or right pivot, and the y sign picks top or
		// bottom.
		root.transform.position = pos;
		pos = root.transform.localPosition;
		if (pos.x < 0.2f * scale)
			root.pivot = UIWidget.Pivot.Right;
		else
			root.pivot = UIWidget.Pivot.Left;
		
		if(pos.y > 0)
			root.pivot = (root.pivot == UIWidget.Pivot.Right ? UIWidget.Pivot.BottomRight : UIWidget.Pivot.BottomLeft);
		else
			root.pivot = (root.pivot == UIWidget.Pivot.Right ? UIWidget.Pivot.TopRight : UIWidget.Pivot.TopLeft);
		
		gameObject.SetActive(true);
	}
}
