/*
 * List row for one pet whose button action depends on ownership. It offers unload for the pet in
 * use and load for another owned pet. An unowned pet shows purchase when a shop product exists and
 * buying is enabled; otherwise it shows None with a cannot-purchase label. Init works out that
 * command and label. A click passes the pet id and the command to the callback given to Init.
 */
using UnityEngine;

public class PetCell : MonoBehaviour
{
	public UISprite icon;
	public UILabel itemName_txt;
	public UILabel itemDes_txt;
	public UILabel button_txt;
	public UIButton button;

	private int petID;
	private System.Action<int, CMD> onClick;

    public enum CMD
	{
		None,
		Purchase,
		Load,
        Unload,
	}
	private CMD cmd;

	void Awake()
	{
		button.onClick.Clear();
		button.onClick.Add(new EventDelegate(OnClickButton));
	}

	public void Init(int petID, System.Action<int, CMD> callback)
	{
		onClick = callback;
		this.petID = petID;

		PetProperty property = PetConfig.GetProperty(petID);
		icon.spriteName = string.Format("pet_{0}", petID);
		itemName_txt.text = Localization.Get(property.name);
		itemDes_txt.text = Localization.Get("pet-title");

		// 过渡
		button.isEnabled = false;

		// refresh logic
		bool hasPet = Singleton<PlayerData>.Instance.petModule.HasPet(petID);
		// Being in use is checked before ownership, so the equipped pet shows unload.
		bool isLoad = Singleton<PlayerData>.Instance.petModule.petID == petID;

		cmd = CMD.None;
		if (isLoad)
		{
			cmd = CMD.Unload;
			button.normalSprite = "friends_btn_del";
            button_txt.text = Localization.Get("unload-pet-text");
        }
        else if (hasPet)
		{
			cmd = CMD.Load;
			button.normalSprite = "friends_btn_watch";
            button_txt.text = Localization.Get("load-pet-text");
        }
		else
		{
			button.normalSprite = "friends_btn_invite";

			// The price label is the product's currency symbol followed directly by its amount.
			ShopProductInfo product = Grid.GetProduct(20000 + petID);
			bool enablePurchase = property.purchaseEnable;
			if (product != null && enablePurchase)
			{
				cmd = CMD.Purchase;
				string gemStr = string.Empty;
				int num = 0;
				CurrencyData price = product.currency;
				gemStr = price.symbol;
				num = price.num;
                button_txt.text = gemStr + num;
            }
			else
			{
				button_txt.text = Localization.Get("can-not-purchase");
            }
        }
        // The button is re-enabled once the command and label are set.
        button.isEnabled = true;
    }

	private void OnClickButton()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// A row with no callback still plays the click sound but does nothing else.
		if (onClick != null)
		{
			onClick(petID, cmd);
		}
	}
}
