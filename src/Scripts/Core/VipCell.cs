using UnityEngine;

/// <summary>
/// VIP 特权格子: 等级, 所需充值, 特权; 当前要达成的一级高亮, 最后几级未达成的特权隐藏
/// </summary>
public class VipCell : MonoBehaviour
{
	public UIWidget cell_root;
	public UILabel lbl_vip;
	public UILabel lbl_charge;
	public UILabel lbl_rights;
	public UISprite spr_current;

	public void Initial(VIPConfig config, bool isCurrent, bool isLastPage)
	{
		int charge = Singleton<PlayerData>.Instance.charge;
		lbl_vip.text = string.Format("VIP {0}", config.id);
		lbl_charge.text = string.Format("{0}/{1}", Mathf.Min(charge, config.charge), config.charge);
		lbl_rights.text = isLastPage ? "???" : Localization.Format("vip-" + config.type, config.value);
		lbl_vip.color = charge >= config.charge ? Color.white : Color.gray;
		spr_current.gameObject.SetActive(isCurrent);
	}
}
