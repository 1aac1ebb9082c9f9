/*
 * Troop filter button in the glyph bag. Id -1 shows an all-troops entry; any other id shows that
 * troop's icon and name. A static selectCell tracks the one highlighted cell across instances.
 * Clicking another cell moves the highlight and asks bag_win to refilter.
 */
using UnityEngine;

public class GlyphsTroopCell : MonoBehaviour
{
    public static GlyphsTroopCell selectCell;
    public UILabel name_txt;
    public UISprite icon_spr;
    public UISprite bg_spr;

    public int troopId;
    public GlyphsBagWin bag_win;

    /// <summary>
    /// Restores the old cell's sprite before highlighting the new one; cell must not be null.
    /// </summary>
    public static void SetSelectCell(GlyphsTroopCell cell)
    {
        if (selectCell != null)
        {
            selectCell.bg_spr.spriteName = "btn_1";
        }
        selectCell = cell;
        selectCell.bg_spr.spriteName = "btn_1_orange";
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public void Initial(int id)
    {
        troopId = id;
        // Initial resets this cell's highlight without changing selectCell.
        bg_spr.spriteName = "btn_1";
        if (troopId == -1)
        {
            icon_spr.spriteName = "icon_troop";
            name_txt.text = Localization.Get("all");
        }
        else
        {
            icon_spr.spriteName = "troop_" + troopId;
            EnetityInfo info = Grid.GetEnetityInfoByID(troopId);
            name_txt.text = Localization.Get(info.name);
        }
    }

    public void OnClickSelf()
    {
        // Clicking the already selected cell does nothing.
        if (selectCell != this)
        {
            SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
            SetSelectCell(this);
            bag_win.SelectTroop();
        }
    }
}
