/*
 * Shows one arena chest with its gold amount. Pressing or releasing it reports the stored chest
 * values through a notification, together with the chest's world position and the press state.
 */
using UnityEngine;

public class ArenaChest : MonoBehaviour 
{
	public UISprite icon;
	public UILabel text1;
	int lv;
	int chestValue;
	int equipmentLv;
	int chestTableID;

	void Start()
	{
		// onPress fires on both press and release, so listeners get press true and then false.
		UIEventListener.Get(gameObject).onPress = OnClickChest;
	}

	void Update()
	{
	}

	public void Initial(int lv, int value, int equipmentLv, int chestTableID)
	{
		this.lv = lv;
		this.chestValue = value;
		this.equipmentLv = equipmentLv;
		this.chestTableID = chestTableID;

		// Gold shown is pct times value, truncated: pct 0.5 and value 301 give 150.
		ChestBonusConfig config = Grid.GetChestBonusConfigByName(chestTableID, "gold");
		int min = (int)(config.pct * value);
		text1.text = string.Format("(g){0}", DataParser.GetValueRange(min));
	}

	void OnClickChest(GameObject go, bool press)
	{ 
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.ARENA_CHEST_DETAIL, lv, chestValue, equipmentLv, transform.position, press, chestTableID);
	}
}
