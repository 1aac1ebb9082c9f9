using UnityEngine;

/// <summary>
/// 充值优惠券格子
/// </summary>
public class CouponItem : MonoBehaviour
{
	public IconBase icon;
	public UILabel name_txt;
	public UILabel desc_txt;
	public UILabel expire_txt;

	[HideInInspector]
	public ItemInfo item;

	public void Init(ItemInfo info)
	{
		item = info;
		ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(info.item);
		icon.SetItemInfo(info);
		name_txt.text = Localization.Get(prop.name);
		desc_txt.text = prop.GetDescribtion();
		expire_txt.text = info.expire > 0 ? DataParser.ParseDateTime(info.expire).ToString("yyyy-MM-dd HH:mm") : string.Empty;
	}
}
