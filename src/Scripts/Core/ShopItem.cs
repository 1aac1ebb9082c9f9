/*
 * A single shop cell: Init stores the product's id, name and price and fills the icon, name,
 * description, price and quantity labels, each optional label only if it is assigned. An item
 * product, whose type string starts with "item", also gets a quality frame. SetPurchased replaces
 * the price with a purchased label and disables the collider, so the cell stops taking clicks
 * until Init enables it again. Clicks are forwarded to the onClick delegate.
 */
using UnityEngine;
using System;

public class ShopItem : MonoBehaviour
{
	public int productId = 0;
	public String productName;
	public String priceType;
	public int priceInt = 0;

	public UISprite icon;
	public UILabel itemName_txt;
	public UILabel itemDes_txt;
	public UILabel price_txt;
	public UILabel num_txt;
	public UISprite sprFrame;

	public System.Action<ShopItem> onClick;

	BoxCollider boxCollider;

	void Awake ()
	{
		// Cached in Awake, so Init and SetPurchased need a BoxCollider on this object and must run
		// after Awake.
		boxCollider = transform.GetComponent<BoxCollider> ();
	}

	public void Init (int id, String iconName, string typeStr, String itemName, String itemDes, string pricetype, int priceint, int itemNum = 1)
	{
		productId = id;
		productName = itemName;
		priceType = pricetype;
		priceInt = priceint;

		icon.spriteName = iconName;
		if (itemName_txt != null) {
			itemName_txt.text = itemName;
		}

		if (itemDes_txt != null) {
			itemDes_txt.text = itemDes;
		}

		price_txt.text = pricetype + priceint;

		if (num_txt != null) {
			// A quantity of 1 or less shows no number.
			num_txt.text = itemNum <= 1 ? string.Empty : itemNum.ToString ();
		}

		if (sprFrame != null) {
			// For type "item123", Substring(4) yields "123"; the frame sprite becomes
			// icon_quality_ followed by the item's level. A failed parse leaves itemId at 0.
			if (typeStr.IndexOf ("item", StringComparison.Ordinal) == 0) {
				int itemId = 0;
				int.TryParse (typeStr.Substring (4), out itemId);
				ItemProperty property = Singleton<ItemConfig>.Instance.GetItemProperty (itemId);
				if (property != null) {
					sprFrame.spriteName = string.Format ("icon_quality_{0}", property.level);
				}
			}
		}

		boxCollider.enabled = true;
	}

	public void SetPurchased ()
	{
		price_txt.text = Localization.Get ("has-purchased",true);
		boxCollider.enabled = false;
	}

	void OnClick ()
	{
		// Called as a click message on this object; with no delegate set, the click does nothing.
		if (onClick != null) {
			onClick (this);
		}
	}
}
