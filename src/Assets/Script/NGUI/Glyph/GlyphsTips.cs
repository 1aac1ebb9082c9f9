/*
 * Popup next to a glyph seat that names the glyph's troop, states its bonus by troop type, and
 * offers unload and upgrade. Initial must run before any click: it stores the seat and index the
 * handlers use and computes upgradeCost. Unloading asks the server and, on success, hides the
 * popup and resets the seat. Upgrading opens a purchase window with the cached cost and hides the
 * popup.
 */
using UnityEngine;

public class GlyphsTips : MonoBehaviour
{
    public UIButton unload_btn;
    public UIButton upgrade_btn;
    public UILabel name_txt;

    private int seatIndex;
    private GlyphsSeat glyphs_seat;
    private int upgradeCost;

    private void Awake()
    {
        unload_btn.onClick.Clear();
        upgrade_btn.onClick.Clear();
        unload_btn.onClick.Add(new EventDelegate(OnClickUnLoad));
        upgrade_btn.onClick.Add(new EventDelegate(OnClickUpgrade));
    }

    public void Initial(GlyphsSeat seat, int id, int i)
    {
        glyphs_seat = seat;
        seatIndex = i;
        GlyphsConfigExpand config = Grid.GetGlyphsConfig(id);
        // The glyph config's troop field selects the entity whose name and type drive the text.
        EnetityInfo info = Grid.GetEnetityInfoByID((int)config.troop);

        name_txt.text = Localization.Get(info.name) + "[" + Localization.Get("glyphs") + "]";
        // The description key depends on the troop's antiType. {0:p} prints config.value
        // multiplied by 100 with a percent sign in the current culture's format.
        if (info.antiType == AnitType.melee || info.antiType == AnitType.range)
        {
            name_txt.text += "\n" + Localization.Format("skill_des_114", "", string.Format("{0:p}", config.value));
        }
        else if (info.antiType == AnitType.meleeTheat || info.antiType == AnitType.rangeTheat)
        {
            name_txt.text += "\n" + Localization.Format("skill_des_113", "", string.Format("{0:p}", config.value));
        }
        else
        {
            name_txt.text += "\n" + Localization.Format("skill_des_111", "", string.Format("{0:p}", config.value));
        }
        // The popup sits 165 units right of the seat at the seat's height and depth.
        float xPos = seat.transform.localPosition.x + 165;
        gameObject.transform.localPosition = new Vector3(xPos, seat.transform.localPosition.y, seat.transform.localPosition.z);
        gameObject.SetActive(true);

        RefreshUpgradeInfo(config);
        ResetBtnPos();
    }

    private void RefreshUpgradeInfo(GlyphsConfigExpand config)
    {
        int glyphsLimit = Singleton<PlayerData>.Instance.glyphsLimit;
        // At or above the player's glyph limit the upgrade button hides, and upgradeCost is left
        // unchanged.
        if (config.lv >= glyphsLimit)
        {
            upgrade_btn.gameObject.SetActive(false);
        }
        else
        {
            upgrade_btn.gameObject.SetActive(true);
            int factor = (int)Grid.GetGameConfig("glyphs_compose_factor");
            // Cost is the next level's compose amount minus what decomposing the current level
            // returns, scaled by the crystal-to-dust factor. With factor 3, level 2, decompose 0.5
            // and dust factor 2: 27 - (int)(9 * 0.5) = 23, and ceil(2 * 23) = 46.
            int num = (int)Mathf.Pow(factor, config.lv + 1);
            int moveNum = (int)Mathf.Pow(Grid.GetGameConfig("glyphs_compose_factor"), (int)config.lv);
            float decFactor = Grid.GetGameConfig("glyphs_decompose_factor");
            int num2 = (int)(moveNum * decFactor);
            int diff = num - num2;
            float factor2 = Grid.GetGameConfig("glyphs_crystal_2_dust_factor");
            upgradeCost = Mathf.CeilToInt(factor2 * diff);
        }
    }

    private void ResetBtnPos()
    {
        float yPos = -29f;
        float xOffset = 60f;
        // With both buttons visible they sit 60 units either side of centre; a single visible
        // button is centred.
        if (upgrade_btn.gameObject.activeSelf && unload_btn.gameObject.activeSelf)
        {
            unload_btn.transform.localPosition = new Vector3(-xOffset, yPos);
            upgrade_btn.transform.localPosition = new Vector3(xOffset, yPos);
        }
        else if (upgrade_btn.gameObject.activeSelf)
        {
            upgrade_btn.transform.localPosition = new Vector3(0, yPos);
        }
        else if (unload_btn.gameObject.activeSelf)
        {
            unload_btn.transform.localPosition = new Vector3(0, yPos);
        }
    }

    public void OnClickUnLoad()
    {
        WebSocketClient.instance.GlyphsUnload(0, seatIndex, (bool success) =>
        {
            if (success)
            {
                // The popup hides and the seat resets only on a successful reply.
                gameObject.SetActive(false);
                glyphs_seat.Initial(0, false);
                return true;
            }
            return false;
        });
    }

    public void OnClickUpgrade()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // seatIndex goes to the purchase window along with the cached cost.
        PurchaseWin.Init2(100014, Localization.Get("upgrade"), "(stone)", upgradeCost, seatIndex);
        gameObject.SetActive(false);
    }

    public void OnClickExit()
    {
        gameObject.SetActive(false);
    }
}
