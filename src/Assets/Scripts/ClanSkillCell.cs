using UnityEngine;

/// <summary>
/// 军团技能格子
/// </summary>
public class ClanSkillCell : MonoBehaviour {
	public UISprite icon_spr;
	public UILabel name_txt;
	public UILabel lv_txt;
	public UILabel desc_txt;

	public void Initial(GuildSkillConfig config, int level) {
		icon_spr.spriteName = string.Format("guild_skill_{0}", config.id);
		name_txt.text = Localization.Get(string.Format("guild-skill-{0}", config.id));
		lv_txt.text = Localization.Format("lv-display", level);
		desc_txt.text = Localization.Format(string.Format("guild-skill-{0}-desc", config.id), Singleton<GuildData>.Instance.GetSkillValue((GuildSkill.SkillID)config.id));
		icon_spr.color = level > 0 ? Color.white : Color.gray;
	}
}
