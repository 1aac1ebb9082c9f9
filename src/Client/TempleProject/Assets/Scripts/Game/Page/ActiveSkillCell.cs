/*
 * Shows one hero's active skill as a cell. Init looks up the skill config and level, then fills
 * the icon, the name with its evolve stage, the star strip and, when an upgrade is possible, the
 * chip progress bar. Clicking the icon opens the description window at the current level. Clicking
 * upgrade checks the hero level gates, then opens the purchase window. Its completion callback
 * reruns Init, so the cell re-reads the stored level after an upgrade.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;


public class ActiveSkillCell : MonoBehaviour
{

	public UIButton upgrade_btn;
	public UISprite icon_spr;
	public UILabel name_text;
	public UISprite star_spr;
	public UISprite progress_bar;
	public UILabel progresss_txt;
	public SkillDescriptionWin skillDescriptionWin;

	private int hero_id;
	private int crt_skill;
	private int crt_level;

	private ActiveSkillInfo skillInfo;
	private const int STAR_WIDTH = 24;

	private void Awake()
	{
		// Setting the handler to null first removes any earlier handler on this listener, so the
		// += below leaves exactly one OnClickIcon subscription.
		UIEventListener.Get(icon_spr.gameObject).onClick = null;
		UIEventListener.Get(icon_spr.gameObject).onClick += OnClickIcon;

		// The upgrade button is optional; when it is null the cell is display-only, and Init skips
		// the button and progress-bar handling.
		if (null != upgrade_btn)
		{
			upgrade_btn.onClick.Clear();
			upgrade_btn.onClick.Add(new EventDelegate(OnClickUpgrade));
		}
	}

	/// <summary>
	/// 初始化信息
	/// </summary>
	/// <param name="heroID"> 英雄ID</param>
	/// <param name="skillID"> 技能ID</param>
	/// <param name="skillLv"> 技能等级, -1表示使用英雄的, 定义此值是由于有多个template使用同一脚本</param>
	public void Init(int heroID, int skillID, int skillLv = -1)
	{
		hero_id		= heroID;
		crt_skill	= skillID;
		skillInfo	= Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(skillID);
		// A negative skillLv means the level stored in PlayerData for this hero is used instead of
		// the argument.
		crt_level = skillLv < 0 ? Singleton<PlayerData>.Instance.GetHeroSkillLevel(heroID) : skillLv;

		icon_spr.spriteName = skillInfo.icon;
		// The evolve stage rounds up per block of SKILL_EVOLVE_LEVEL_NEED levels; with a block of
		// 5, level 5 gives stage 1 and level 7 gives stage 2.
		int evolve = Mathf.CeilToInt((float)crt_level / (float) GlobalConfig.SKILL_EVOLVE_LEVEL_NEED);
		name_text.text = string.Format("{0} - {1}",
			Localization.Get(skillInfo.name), Localization.Format("evolve-display", evolve));

		int maxLevel = Singleton<HeroSkillProperty>.Instance.GetActiveSkillMaxLevel();
		if (null != upgrade_btn)
		{
			// The upgrade button and progress are hidden once the skill reaches the max level, or
			// when the player does not own the hero.
			if ( crt_level >= maxLevel || !Singleton<PlayerData>.Instance.HasHero(heroID))
			{
				upgrade_btn.gameObject.SetActive(false);
				upgrade_btn.isEnabled = false;
				ProgressVisible(false);
			}
			else
			{
				upgrade_btn.gameObject.SetActive(true);
				upgrade_btn.gameObject.SetActive(true);
				upgrade_btn.isEnabled = true;
				ProgressVisible(true);
				RefreshProgress();
			}
		}

		// The stars count levels past the first level of the current stage; with a block of 5,
		// level 7 gives (7-1)%5 = 1 star of width 24, level 6 gives 0 and hides the strip, and
		// level 0 also gives 0.
		int remain = crt_level > 0 ? (crt_level - 1) % GlobalConfig.SKILL_EVOLVE_LEVEL_NEED : 0;
		star_spr.gameObject.SetActive(remain > 0);
		star_spr.width = STAR_WIDTH * remain;
	}

	/// <summary>
	/// 刷新进度条
	/// </summary>
	private void RefreshProgress()
	{
		// The chip cost is looked up by the current level and compared with the hero's chip count;
		// 3 of 10 fills the bar to 0.3, and any count above the cost clamps it to full.
		ActiveSkillLevelInfo skillLevelInfo = Singleton<HeroSkillProperty>.Instance.GetActiveSkillLevelInfo(crt_level);
		int totalNum = skillLevelInfo.chip;
		int hasNum = Singleton<PlayerData>.Instance.ChipNum(hero_id);
		if(null!=progress_bar)
		{
			progress_bar.fillAmount = hasNum > totalNum ? 1f : ((float)hasNum/(float)totalNum);
		}
		if(null!=progresss_txt)
		{
			progresss_txt.text = string.Format("(chip){0}/{1}",hasNum,totalNum);
		}
	}

	private void ProgressVisible(bool visible)
	{
		if(null != progress_bar)
		{
			progress_bar.gameObject.SetActive(visible);
		}
		if(null != progresss_txt)
		{
			progresss_txt.gameObject.SetActive(visible);
		}
	}

	#region Event Handler
	private void OnClickIcon(GameObject go)
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		skillDescriptionWin.gameObject.SetActive(true);
		// Level 0 is passed as 1 so the description window always gets a valid level.
		skillDescriptionWin.Init(crt_skill, crt_level > 0 ? crt_level : 1);
	}

	private void OnClickUpgrade()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");

		int heroLevel = Singleton<PlayerData>.Instance.heroList[hero_id].level;

		// These are hero level gates: from skill level 6 the hero must reach 15, and from level 12
		// it must reach 30. The second check runs only when the first one passes.
		if (crt_level >= 6 && heroLevel < 15)
		{
			Alert.Init(Localization.Format("hero-level-demand", 15));
			return;
		}

		if (crt_level >= 12 && heroLevel < 30)
		{
			Alert.Init(Localization.Format("hero-level-demand", 30));
			return;
		}



		ActiveSkillLevelInfo levelInfo = Singleton<HeroSkillProperty>.Instance.GetActiveSkillLevelInfo(crt_level);

		PurchaseWin.Init2(2000,
		                 Localization.Get(skillInfo.name), "(chip)",
		                 levelInfo.chip, hero_id, OnPurchaseFinished);
	}

	/// <summary>
	/// 当前升级成功时, 刷新界面
	/// </summary>
	private void OnPurchaseFinished()
	{
		// skillLv is omitted, so the level is re-read from PlayerData and reflects the completed
		// upgrade.
		Init(hero_id, crt_skill);
	}
	#endregion
}
