using UnityEngine;

/// <summary>
/// 英雄释放技能时的横幅: 英雄头像, 技能名, 技能等级; 一会儿后自动收起
/// </summary>
public class SkillHUD : MonoBehaviour
{
    public UISprite hero_spr;
    public UILabel skill_txt;
    public UILabel lv_txt;
    public float showTime = 1.5f;

    public void Init(int heroID, int skillLv)
    {
        ActiveSkillInfo skill = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(heroID);
        hero_spr.spriteName = string.Format("troop_{0}", heroID);
        skill_txt.text = Localization.Get((string)skill.name);
        lv_txt.text = Localization.Format("lv-display", skillLv);
        gameObject.SetActive(true);
        CancelInvoke("Hide");
        Invoke("Hide", showTime);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
