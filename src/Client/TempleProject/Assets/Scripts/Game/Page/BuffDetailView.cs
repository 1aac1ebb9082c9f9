/*
 * Builds a scrolling summary of the current hero's bonuses in three sections: hero level and
 * skills, equipment effects summed by effect type, and glyph bonuses per selected troop. Each
 * section becomes one pooled title label plus one pooled content label, stacked downward by a
 * running y cursor. One StringBuilder is reused and emptied after each section is placed, so a
 * section shows only when it produced text. Show activates the root and rebuilds, and a click on
 * the cover hides the root again.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Text;
/// <summary>
/// 战斗中英雄的Buff详细的集合
/// </summary>
public class BuffDetailView : MonoBehaviour
{
	public GameObject root_go;
	public Transform cover;
	public UILabel tempTitle;
	public UILabel tempContent;
	public UIScrollView scrollview;

	private ListContainer<UILabel> titleContainer;
	private ListContainer<UILabel> contentContainer;

	private void Awake()
	{
		// Each pool hands out labels based on the template label, so repeated rebuilds reuse the
		// same instances.
		titleContainer = new ListContainer<UILabel>(tempTitle);
		contentContainer = new ListContainer<UILabel>(tempContent);

		UIEventListener.Get(cover.gameObject).onClick += OnClickExit;
	}

	public void Show ()
	{
		this.root_go.SetActive(true);
		RefreshInfo();
		scrollview.ResetPosition();
	}

	private void RefreshInfo()
	{
		// This is the layout cursor: after each section, y drops by the title height plus 5, then
		// by the content height.
		float x = 0;
		float y = 0;
		float titleSpace = 5;
		float contentSpace = 0;

		titleContainer.Reset();
		contentContainer.Reset();
		HeroInfo hero = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
		StringBuilder describeInfo = new StringBuilder();
		//////////////////////////////// 英雄
		describeInfo.AppendLine("[10C0EE]" + Localization.Get("skill_target_hero", true)+Localization.Get("level", true)+"[-] " + Localization.Format("lv-display", hero.level));
		ActiveSkillInfo activeSkill = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(hero.id);
		int evolve = Mathf.CeilToInt((float) hero.skillLV / GlobalConfig.SKILL_EVOLVE_LEVEL_NEED);
		// A hero with skill level 0 would compute stage 0, so the stage is clamped to at least 1.
		evolve = evolve < 1 ? 1 : evolve;
		describeInfo.AppendLine("[10C0EE]" + Localization.Get("skill_target_hero", true) +Localization.Get("guild-skill-tab", true)+ "[-] " + Localization.Format("evolve-display", evolve) + " " + activeSkill.GetDesc(hero.skillLV));
		List<SkillInfo> infos = Singleton<HeroSkillProperty>.Instance.GetHeroSkills(hero.id);
		for(int i=0; i< infos.Count; i++)
		{
			SkillInfo info = infos[i];
			// Only passive skills whose lockLevel the hero has reached are listed.
			if(info.lockLevel <= hero.level)
			{
				describeInfo.AppendLine(Singleton<HeroSkillProperty>.Instance.GetDescription(info, "10C0EE"));
			}
		}
		if(describeInfo.Length > 0)
		{
			UILabel title = GetNewTitle(Localization.Get("skill_target_hero", true));
			title.transform.localPosition = new Vector3(x, y);
			y -= (titleSpace + title.height);

			UILabel content = GetNewContent(describeInfo.ToString());
			content.transform.localPosition = new Vector3(x, y);
			y -= (contentSpace+content.height);
			describeInfo.Remove(0, describeInfo.Length);
		}
		//////////////////////////////// 装备
		Dictionary<int, float> pairsMem = new Dictionary<int, float>();
		// cahce equip
		Dictionary<int, AEquipmentEffect> pairsCahce = new Dictionary<int, AEquipmentEffect>();
		// Effects from all equipped items are merged by effect type. The first effect seen of a
		// type is cached for its target text, and the values of later effects of that type are
		// added to the running total.
		foreach (KeyValuePair<string,string> pair in hero.equip)
		{
			if(string.IsNullOrEmpty(pair.Value))
			{
				continue;
			}
			ItemInfo item = Singleton<PlayerData>.Instance.FindItemByUid(pair.Value);
			if(item == null){
				continue;
			}
			EquipmentEffectData effectData = Singleton<EquipmentConfig>.Instance.GetConfig(item.item);
			foreach(var v in effectData.effectList)
			{
				int effectType = (int) v.type;
				if(pairsCahce.ContainsKey(effectType)){
					// Item levels are 1-based, so level 3 reads valueList[2]; two items at levels
					// 1 and 3 with the same effect type total valueList[0] + valueList[2].
					pairsMem[effectType] += v.valueList[item.level-1];
				}else{
					//第一次缓存
					pairsCahce[effectType] = v;
					pairsMem[effectType] = v.valueList[item.level-1];
				}
			}
		}
		// frush cahce
		foreach(KeyValuePair<int,AEquipmentEffect> pair in pairsCahce)
		{
			// One line is written per effect type, using the summed value and the target text of
			// the first cached effect.
			describeInfo.AppendLine(MyUtils.GetEffectDesc((HeroSkillBase.SkillType)pair.Key, pairsMem[pair.Key], (string)pair.Value.targetString, "10C0EE"));
		}
		if(describeInfo.Length > 0)
		{
			UILabel title = GetNewTitle(Localization.Get("equip", true));
			title.transform.localPosition = new Vector3(x, y);
			y -= (titleSpace + title.height);

			UILabel content = GetNewContent(describeInfo.ToString());
			content.transform.localPosition = new Vector3(x, y);
			y -= (contentSpace+content.height);
			describeInfo.Remove(0, describeInfo.Length);
		}
		//////////////////////////////// 基因
		pairsMem.Clear();
		// init memery
		foreach (var troopID in Singleton<PlayerData>.Instance.troopSelected)
		{
			// Seeding every selected troop with 0 makes the ContainsKey check below ignore glyphs
			// for troops that are not selected.
			pairsMem[troopID] = 0;
		}
		// casting
		List<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> glyphs = Singleton<PlayerData>.Instance.glyphsList[Singleton<PlayerData>.Instance.glyphsPage];
		// Only the active glyph page is read; entries of 0 or less are treated as empty slots.
		for (int i = 0; i < glyphs.Count; i++) {
			int entityID = glyphs[i];
			if (entityID > 0) {
				GlyphsConfigExpand config = Grid.GetGlyphsConfig(entityID);
				if(config == null){
					continue;
				}
				if(pairsMem.ContainsKey(config.troop)){
					pairsMem[config.troop] += config.value;
				}
			}
		}
		// frush memery
		foreach (KeyValuePair<int,float> pair in pairsMem)
		{
			// Selected troops that received no positive glyph total produce no line.
			if(pair.Value<=0)
			{
				continue;
			}
			EnetityInfo entity = Grid.GetEnetityInfoByID(pair.Key);
			// antiType picks the description key: 1 or 2 use one key, 3 or 4 another, and anything
			// else a third. The value is shown as a percentage via {0:p}.
			if((int)entity.antiType == 1 || (int)entity.antiType == 2)
			{
				describeInfo.AppendLine(string.Format("[10C0EE]{0}[-] {1}",Localization.Get(entity.name, true), Localization.Format("skill_des_114", string.Empty, string.Format("{0:p}",pair.Value))));
			}else if((int)entity.antiType == 3 || (int)entity.antiType == 4)
			{
				describeInfo.AppendLine(string.Format("[10C0EE]{0}[-] {1}",Localization.Get(entity.name, true), Localization.Format("skill_des_113", string.Empty, string.Format("{0:p}",pair.Value))));
			}else
			{
				describeInfo.AppendLine(string.Format("[10C0EE]{0}[-] {1}",Localization.Get(entity.name, true), Localization.Format("skill_des_111", string.Empty, string.Format("{0:p}",pair.Value))));
			}
		}
		if(describeInfo.Length > 0)
		{
			UILabel title = GetNewTitle(Localization.Get("glyphs", true));
			title.transform.localPosition = new Vector3(x, y);
			y -= (titleSpace + title.height);

			UILabel content = GetNewContent(describeInfo.ToString());
			content.transform.localPosition = new Vector3(x, y);
			y -= (contentSpace+content.height);
			describeInfo.Remove(0, describeInfo.Length);
		}

		// Pooled labels not used in this build are moved out of view.
		titleContainer.UnifyRest(MyUtils.MoveAway);
		contentContainer.UnifyRest(MyUtils.MoveAway);
		scrollview.ResetPosition();
	}

	private UILabel GetNewTitle(string str)
	{
		// MoveNext advances the pool cursor, so the next call gets a different label.
		UILabel reback = titleContainer.GetObject();
		titleContainer.MoveNext();
		reback.text = str;
		return reback;
	}

	private UILabel GetNewContent(string str)
	{
		UILabel reback = contentContainer.GetObject();
		contentContainer.MoveNext();
		reback.text = str;
		return reback;
	}

	private void OnClickExit(GameObject go)
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		this.root_go.SetActive(false);
	}
}
