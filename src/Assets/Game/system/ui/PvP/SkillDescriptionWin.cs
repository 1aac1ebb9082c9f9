/*
 * Popup that shows an active skill's cell and its description for a given level. While enabled, it
 * re-reads the player's level for the same skill on every hero-info change and redraws. A
 * go-to-shop notification makes it close itself through MyPage. Listeners are added in OnEnable
 * and removed in OnDisable, so a hidden window ignores notifications.
 */
using UnityEngine;

public class SkillDescriptionWin : MonoBehaviour
{
    public ActiveSkillCell skill_root;
    public UILabel des_text;
    public UIButton exit_btn;

    int curSkillID;

    private void Awake()
    {
        exit_btn.onClick.Add(new EventDelegate(OnClickExit));
    }

    private void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GOTO_SHOP_PAGE, OnNotifyGotoShop);
    }

    private void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GOTO_SHOP_PAGE, OnNotifyGotoShop);
    }

    public void Init(int skillID, int level)
    {
        curSkillID = skillID;
        skill_root.Init(skillID, skillID, level);
        var skillInfo = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(skillID);
        des_text.text = skillInfo.GetDesc(level, true);
    }

    void OnClickExit()
    {
		SoundManager.PlaySFX("Sounds/sfx/cancel");
        this.gameObject.SetActive(false);
    }

    void OnHeroInfoChanged(Notification no)
    {
        if (no.id != NotificationID.HERO_INFO_CHANGED)
            return;

        // Uses the skill id stored by the last Init, so Init must have run before this
        // notification arrives.
        var level = Singleton<PlayerData>.Instance.GetHeroSkillLevel(curSkillID);
        Init(curSkillID, level);
    }

    void OnNotifyGotoShop(Notification no)
    {
        MyPage.RootPopDown("SkillDescriptionWin");
    }
}
