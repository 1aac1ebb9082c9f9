/*
 * Builds the description for one chest tier at one arena level. The icon sprite name comes from
 * the tier number. The text then lists the arena's chest-table entries in two sections: certain
 * drops first, then probable drops.
 */
using UnityEngine;

public class ChestDetailCell : MonoBehaviour
{
    public UISprite icon;
    public UILabel detail_txt;
    
    public void Initial(int areaLv, int chestLv)
    {
        icon.spriteName = string.Format("chest{0}", chestLv);
        ArenaConfig ac = Grid.GetArenaConfig(areaLv);
        ChestBonusConfig[] chestCfgs = Grid.GetChestBonusConfig(ac.chest_table_id);
        int equipLv = ac.equipment_lv;
        detail_txt.text = Localization.Get("drop-certainly");
        // This value is computed once per chest tier and shared by every GetDropText call below.
        int baseLv = ac.GetValueByLv(chestLv);
        for (int i = 0; i < chestCfgs.Length; ++i)
        {
            var cfg = chestCfgs[i];
            if (!ArenaChestDetail.IsCertainlyDrop(cfg, chestLv))
            {
                continue;
            }
            detail_txt.text += ArenaChestDetail.GetDropText(cfg, baseLv, equipLv, chestLv);
        }
        detail_txt.text += "\n" + Localization.Get("drop-probably");
        // Holds the last index whose entry is named "equipment", or -1 if there is none. That
        // entry is left out of the probable loop and appended after it, so it ends the text.
        int equipIdx = -1;
        for (int i = 0; i < chestCfgs.Length; ++i)
        {
            var cfg = chestCfgs[i];
            if (cfg.name.Equals("equipment"))
            {
                equipIdx = i;
                continue;
            }
            if (ArenaChestDetail.IsCertainlyDrop(cfg, chestLv))
            {
                continue;
            }
            detail_txt.text += ArenaChestDetail.GetDropText(cfg, baseLv, equipLv, chestLv);
        }
        if (equipIdx >= 0)
        {
            detail_txt.text += ArenaChestDetail.GetDropText(chestCfgs[equipIdx], baseLv, equipLv, chestLv);
        }
    }
}
