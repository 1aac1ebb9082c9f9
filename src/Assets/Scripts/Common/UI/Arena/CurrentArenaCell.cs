/*
 * Arena cell for the player's current arena, with two views and a button to switch to the other
 * one. Initial fills the chest view and always starts on the battle view.
 */
using UnityEngine;

public class CurrentArenaCell : ArenaCellBase
{
    public UIButton btnSwitch2Chest;
    public UIButton btnSwitch2Battle;

    public BattleViewInCell battleView;
    public ChestViewInCell chestView;

    void Awake()
    {
        // Clearing first drops any handlers already on the buttons, so each button runs only the
        // switch handler added here.
        btnSwitch2Chest.onClick.Clear();
        btnSwitch2Battle.onClick.Clear();
        btnSwitch2Chest.onClick.Add(new EventDelegate(OnClickSwitch2Chest));
        btnSwitch2Battle.onClick.Add(new EventDelegate(OnClickSwitch2Battle));
    }

    public void Initial(int arenaLv)
    {
        chestView.Initial(arenaLv);
        SwitchView(true);
    }

    /// <summary>
    /// Only the button leading to the hidden view is shown. On the battle view, only the "to chest"
    /// button is visible.
    /// </summary>
    private void SwitchView(bool isBattle)
    {
        btnSwitch2Chest.gameObject.SetActive(isBattle);
        btnSwitch2Battle.gameObject.SetActive(!isBattle);
        battleView.gameObject.SetActive(isBattle);
        chestView.gameObject.SetActive(!isBattle);
    }

    private void OnClickSwitch2Chest()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        SwitchView(false);
    }
    private void OnClickSwitch2Battle()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        SwitchView(true);
    }

    /// <summary>
    /// Selection has no visual effect on this cell.
    /// </summary>
    public override void SetSelect(bool isSelect)
    {
    }
}
