/*
 * Arena cell for arenas other than the current one. Only the arena exactly one above the player's
 * score arena gets a bonus view, and it opens on that view with a button to switch to chests.
 * Every other arena shows only the chest view, with no switch buttons. SetSelect shows the bonus
 * badge on an unselected cell that has a bonus.
 */
using UnityEngine;

public class OtherArenaCell : ArenaCellBase
{
    public UIButton btnSwitch2Chest;
    public UIButton btnSwitch2Bonus;

    public BonusViewInCell bonusView;
    public ChestViewInCell chestView;
    public UISprite sprBonusIcon;

    /// <summary>
    /// Set in Initial and read by SwitchView and SetSelect, so Initial must run before either.
    /// </summary>
    private bool hasBonus;

    void Awake()
    {
        btnSwitch2Chest.onClick.Clear();
        btnSwitch2Bonus.onClick.Clear();
        btnSwitch2Chest.onClick.Add(new EventDelegate(OnClickSwitch2Chest));
        btnSwitch2Bonus.onClick.Add(new EventDelegate(OnClickSwitch2Bonus));
    }

    public void Initial(int arenaLv)
    {
        chestView.Initial(arenaLv);

        int maxArenaLevel = Grid.GetArenaByScore(Singleton<PlayerData>.Instance.score).id;
        // If the player's score maps to arena 3, only the cell for level 4 has a bonus.
        hasBonus = arenaLv == maxArenaLevel + 1 ? true : false;
        if (hasBonus)
        {
            bonusView.Initial(arenaLv);
        }

        SwitchView(hasBonus);
    }

    /// <summary>
    /// When hasBonus is false, both buttons hide and the chest view shows whatever isBonus is.
    /// </summary>
    private void SwitchView(bool isBonus)
    {
        btnSwitch2Chest.gameObject.SetActive(isBonus && hasBonus);
        btnSwitch2Bonus.gameObject.SetActive(hasBonus && !isBonus);
        bonusView.gameObject.SetActive(isBonus && hasBonus);
        chestView.gameObject.SetActive(!isBonus || !hasBonus);
    }
    private void OnClickSwitch2Chest()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        SwitchView(false);
    }
    private void OnClickSwitch2Bonus()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        SwitchView(true);
    }

    public override void SetSelect(bool isSelect)
    {
        // The badge appears only on unselected cells that have a bonus.
        sprBonusIcon.gameObject.SetActive(!isSelect && hasBonus);
    }
}
