using UnityEngine;

/// <summary>
/// 商城的兑换/商店标签页: 列出本页(display)的商品, 点击后通过 PurchaseWin 购买
/// </summary>
public class ShopTab : TabSubviewBase
{
	public int display;
	public ShopItem item;
	public UIGrid grid;

	private ListContainer<ShopItem> container;

	void Awake()
	{
		container = new ListContainer<ShopItem>(item, true, grid.transform);
	}

	public override void Refresh()
	{
		container.Reset();
		foreach (ShopProductInfo product in Grid.GetShopProduct(display))
		{
			ShopItem cell = container.GetObject();
			container.MoveNext();
			cell.Init(product.id, product.icon, product.type + product.value, Localization.Format(product.card, product.value),
				Localization.Get(product.desc), product.currency.symbol, product.currency.num);
			cell.onClick = OnClickItem;
		}
		container.UnifyRest();
		grid.Reposition();
	}

	void OnClickItem(ShopItem cell)
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		PurchaseWin.Init(cell.productId);
	}
}
