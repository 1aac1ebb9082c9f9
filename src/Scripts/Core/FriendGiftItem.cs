using UnityEngine;

/// <summary>
/// 充值赠送对象格子(好友或军团成员)
/// </summary>
public class FriendGiftItem : MonoBehaviour
{
	public UISprite icon_spr;
	public UILabel name_txt;
	public UILabel info_txt;

	[HideInInspector]
	public int playerId;

	public void Init(ServerPlayer player)
	{
		playerId = player.id;
		name_txt.text = string.IsNullOrEmpty(player.remark) ? player.name : player.remark;
		info_txt.text = Localization.Get("friend");
		icon_spr.gameObject.SetActive(true);
		icon_spr.spriteName = string.Format("troop_{0}_circle", player.currentHero);
	}

	public void Init(GuildMember member)
	{
		playerId = member.id;
		name_txt.text = member.name;
		info_txt.text = MyUtils.GetGuildPermissionString(member.pe);
		icon_spr.gameObject.SetActive(false);
	}
}
