/*
 * Lists every configured guild skill with the guild's current level in it, one pooled cell per
 * config, laid out from the top of the scroll panel downward. Each Refresh rebuilds the whole
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClanSkillWin : TabSubviewBase {

	public UIScrollView scroll;
	
	public ClanSkillCell skillCell;
	
	UIPanel panel;
	
	ListContainer<ClanSkillCell> cell_container;
	
	void Awake () {
		panel = scroll.GetComponent<UIPanel>();
		cell_container = new ListContainer<ClanSkillCell> (skillCell, true);
	}

	void OnDisable () {
	}

	public override void Refresh() {
		RefreshSkillView ();
	}

	void RefreshSkillView() {
		cell_container.Reset ();
		
		// The panel is updated first so its height is current before the top row is placed.
		panel.Update ();

		// The first row sits 10 units below half the panel's height and each later row 99 lower,
		// e.g. a 600-high panel puts row 0 at 290 and row 1 at 191.
		float first_y = panel.height * 0.5f - 10;
		GuildSkillConfig[] configs = Grid.GetAllGuildSkill ();
		List<GuildSkill> skills = Singleton<GuildData>.Instance.skillList;
		for (int i = 0; i < configs.Length; ++i) {
			int level = 0;
			// A skill the guild has not learned shows level 0.
			GuildSkill skill = skills.Find (m => { return m.id == configs[i].id; });
			if (skill != null) {
				level = skill.lv;
			}
			
			ClanSkillCell cell = cell_container.GetObject ();
			cell_container.MoveNext ();
			cell.Initial (configs[i], level);
			cell.gameObject.SetActive(true);
			
			cell.transform.localPosition = new Vector3(0, first_y - i * 99, 0);
		}
		
		scroll.panel.ResetAnchors();
		scroll.panel.UpdateAnchors();
		scroll.ResetPosition ();
	}
}
