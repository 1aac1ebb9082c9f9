/*
 * Window that replays a troop's skill preview at skill level 6, 12 or 18, one button per level.
 * Showing it hides the main GameCamera. Hiding it stops the preview and shows the camera again.
 * SetPreviewInfo starts at level 18. SwitchSkillLevel disables the button for the active level and
 * restarts PreviewManager with the chosen level.
 */
using UnityEngine;

public class SkillPreviewWin : MonoBehaviour
{
    public UIButton btn_skill_1;
    public UIButton btn_skill_2;
    public UIButton btn_skill_3;

    public UIButton btn_exit;

    private UILabel lbl_skill_1;
    private UILabel lbl_skill_2;
    private UILabel lbl_skill_3;

    /// <summary>
    /// -1 matches no button level, so the first SwitchSkillLevel call always restarts the preview.
    /// </summary>
    private int curLevel = -1;
    private int curHeroID = 1001; // Default fake

    private void Awake()
    {
        // Clearing before Add leaves each button with only the handler added here.
        btn_exit.onClick.Clear();
        btn_exit.onClick.Add(new EventDelegate(OnClickExit));

        btn_skill_1.onClick.Clear();
        btn_skill_1.onClick.Add(new EventDelegate(OnClickSkill1));

        btn_skill_2.onClick.Clear();
        btn_skill_2.onClick.Add(new EventDelegate(OnClickSkill2));

        btn_skill_3.onClick.Clear();
        btn_skill_3.onClick.Add(new EventDelegate(OnClickSkill3));

        lbl_skill_1 = btn_skill_1.GetComponentInChildren<UILabel>();
        lbl_skill_2 = btn_skill_2.GetComponentInChildren<UILabel>();
        lbl_skill_3 = btn_skill_3.GetComponentInChildren<UILabel>();
    }

    void OnDisable()
    {
        PreviewManager.Instance.Stop();
        GameCamera.instance.gameObject.SetActive(true);
    }

    void OnEnable()
    {
        GameCamera.instance.gameObject.SetActive(false);
    }

    public void SetPreviewInfo(int troopID)
    {
        // Without this reset, reopening for a troop last viewed at 18 would hit the early return
        // in SwitchSkillLevel and play nothing.
        curLevel = -1;
        curHeroID = troopID;
        SwitchSkillLevel(18);

        // Labels read 1, 2 and 3 for levels 6, 12 and 18.
        lbl_skill_1.text = Localization.Format("evolve-display", 1);
        lbl_skill_2.text = Localization.Format("evolve-display", 2);
        lbl_skill_3.text = Localization.Format("evolve-display", 3);
    }

    void OnClickExit()
    {
		SoundManager.PlaySFX("Sounds/sfx/decide");
        PreviewManager.Instance.Stop();
        this.gameObject.SetActive(false);
    }
    void OnClickSkill1()
    {
		SoundManager.PlaySFX("Sounds/sfx/decide");
        SwitchSkillLevel(6);
    }
    void OnClickSkill2()
    {
		SoundManager.PlaySFX("Sounds/sfx/decide");
        SwitchSkillLevel(12);
    }
    void OnClickSkill3()
    {
		SoundManager.PlaySFX("Sounds/sfx/decide");
        SwitchSkillLevel(18);
    }

    void SwitchSkillLevel(int skillLv)
    {
        // Choosing the level already shown does nothing, which also avoids restarting the
        // demonstration.
        if (curLevel == skillLv)
            return;

        curLevel = skillLv;

        btn_skill_1.isEnabled = (skillLv != 6);
        btn_skill_2.isEnabled = (skillLv != 12);
        btn_skill_3.isEnabled = (skillLv != 18);

        // Stop runs Clear, which empties the troop lists. Without it PushTroops would append
        // again, so an enemy count of 5 would become 10.
        PreviewManager.Instance.Stop();
        PreviewManager.Instance.Play(curHeroID, curLevel);
    }
}
