/*
 * Shows one halo as a list cell: the current hero previewed with the halo effect, an evolution bar
 * with clickable level pins, effect text for the chosen level, and buttons to equip, repair or
 * charge. Refresh looks up the player's record for the halo, then runs the pin, energy and
 * selection passes in that order. While the cell is enabled, HALO_INFO_CHANGED and
 * CURRENT_HERO_CHANGED notifications rerun parts of this. The equipped halo lives in
 * HaloTab.selectHaloID, whose setter broadcasts HALO_INFO_CHANGED, so a click on one cell redraws
 * each enabled cell.
 */
using UnityEngine;

public class HaloCell : MonoBehaviour
{
    public LobbyHeroAnim heroAnim;
    public HaloDisplay haloDisplay;
    public UILabel lbl_name;
    public UILabel lbl_evo_lv;
    public UILabel lbl_effect;
    public UILabel lbl_effect_pct;
    public UILabel lbl_energy_detail;
    public UILabel lbl_select;
    public UISprite spr_select;
    public UISprite spr_hero_frame;
    public UILabel lbl_select_hint;

    public UISprite process_bar;
    public UIButton btn_charge;
    public UIButton btn_repair;

    public ChargeEnergyWin chargeEnergyWin;
    /// <summary>
    /// Indexed by evolution level minus one. The passes below index it up to energyList.Count, so
    /// it needs at least that many elements.
    /// </summary>
    public ProcessBarPin[] pins;

    private HaloEffectData curHaloData;
    private HaloInfo curInfo;

    /// <summary>
    /// Pin whose level details are shown. _prepareProcessBar clears it and then selects one.
    /// </summary>
    private ProcessBarPin selectPin;

    private const int DURABILITY_VALUE_MAX = 100; //最大耐久值

    /// <summary>
    /// Level seen at the last Refresh or level jump. OnHaloInfoChanged compares against it to move
    /// the selection to a newly reached level.
    /// </summary>
    private int last_evo_lv;

    void Awake()
    {
        UIEventListener listener = UIEventListener.Get(spr_hero_frame.gameObject);
        // Removing before adding keeps the handler attached only once.
        listener.onClick -= OnClickSelect;
        listener.onClick += OnClickSelect;

        // Clearing first leaves these methods as the only click handlers on the buttons.
        btn_repair.onClick.Clear();
        btn_repair.onClick.Add(new EventDelegate(OnClickRepair));

        btn_charge.onClick.Clear();
        btn_charge.onClick.Add(new EventDelegate(OnClickCharge));
    }

    void OnEnable()
    {
        heroAnim.gameObject.SetActive(true);

        // Listeners exist only while enabled and are removed in OnDisable, so hidden cells ignore
        // notifications.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CURRENT_HERO_CHANGED, onNotifyCurrentHeroChanged);
    }

    void OnDisable()
    {
        haloDisplay.Clear();

        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CURRENT_HERO_CHANGED, onNotifyCurrentHeroChanged);
    }


    ////////////////////////////////////////// Refresh //////////////////////////////////////////

    public void Refresh(HaloEffectData haloData)
    {
        if (haloData == null)
        {
            return;
        }

        curHaloData = haloData;

        // curInfo stays null when the player has no record of this halo. The passes then treat
        // energy as 0 and durability as full.
        curInfo = Singleton<PlayerData>.Instance.haloList != null ? Singleton<PlayerData>.Instance.haloList.Find(e => e.id == (int)haloData.id) : null;

        heroAnim.SetHeroID(Singleton<PlayerData>.Instance.currentHero, LobbyHeroAnim.View.Halo);
        lbl_name.text = Localization.Get(string.Format("halo-name-{0}", curHaloData.id));

        int energy = curInfo != null ? curInfo.energy : 0;
        // Sets the baseline that OnHaloInfoChanged uses to detect a level change.
        last_evo_lv = curHaloData.GetEvoLv(energy);

        // Pins are initialised before _refreshEnergy toggles them. Selecting the level pin inside
        // this call already draws the evo details.
        _prepareProcessBar();
        _refreshEnergy();
        _refreshSelected();
    }

    // 准备进度条和进阶信息，仅在光环更新进度时调用
    private void _prepareProcessBar()
    {
        // Clearing selectPin makes onSelectEvoTab treat the chosen pin as new, so details redraw
        // even if the same pin was selected before.
        selectPin = null;

        int energy = curInfo != null ? curInfo.energy : 0;
        int evo_lv = curHaloData.GetEvoLv(energy);
        // Level 0, where no threshold is reached, still shows level 1's details so that some pin
        // is selected.
        int selected_evo_lv = Mathf.Max(1, evo_lv);

        int count = curHaloData.energyList.Count;

        int id_max = (int)curHaloData.energyList[curHaloData.energyList.Count - 1];
        int width = process_bar.width;

        for (int i = 0; i < count; i++)
        {
            int evo = (int)curHaloData.energyList[i];
            ProcessBarPin pin = pins[i];
            pin.gameObject.SetActive(true);
            pin.Initial(evo, energy, i + 1, onSelectEvoTab);
            pin.isSelected = false;

            if(selected_evo_lv == i + 1)
            {
                // Selects the pin and fills in the effect text and halo preview for that level.
                onSelectEvoTab(pin, selected_evo_lv);
            }
        }
    }

    // 刷新进度条，仅在光环更新进度时调用
    private void _refreshEnergy()
    {
        int energy = curInfo != null ? curInfo.energy : 0;
        int evo_lv = curHaloData.GetEvoLv(energy);
        // The repair button appears only from evolution level 1 upward.
        bool showRepair = evo_lv > 0;

        int count = curHaloData.energyList.Count;

        int id_max = (int)curHaloData.energyList[curHaloData.energyList.Count - 1];

        float width_px = 0.0f;
        bool is_progressing = false;
        int last_evo_num = 0;
        // The bar has fixed segments: 30 px up to the first threshold and 195 px between each
        // later pair. Full segments are added until the first threshold that energy does not
        // exceed, which adds a proportional share, and later entries add nothing. Example with
        // thresholds 100, 300 and energy 200: 30 + 195 * (200 - 100) / (300 - 100) = 127.5, which
        // rounds to 128.
        for (int i = 0; i < count; i++)
        {
            int evo = (int)curHaloData.energyList[i];
            ProcessBarPin pin = pins[i];
            // A pin turns active only once energy strictly exceeds its threshold.
            pin.SetActive(energy > evo);
            
            if (!is_progressing)
            {
                float interval = i == 0 ? 30f : 195f;
                if (energy <= evo)
                {
                    width_px += interval * (energy - last_evo_num) / (evo - last_evo_num);
                    is_progressing = true;
                }
                else
                {
                    width_px += interval;
                }

                last_evo_num = evo;
            }
        }

        process_bar.width = Mathf.RoundToInt(width_px);

        btn_repair.gameObject.SetActive(showRepair);
        lbl_energy_detail.text = string.Format("{0}/{1}", energy, id_max);
    }

    private void _refreshSelected()
    {
        int energy = curInfo != null ? curInfo.energy : 0;
        int evo_lv = curHaloData.GetEvoLv(energy);
        bool showRepair = evo_lv > 0;
        // This cell counts as equipped when its id equals the tab's static selection.
        bool isSelected = (int)curHaloData.id == HaloTab.selectHaloID;

        // spr & lbl
        if (isSelected)
        {
            spr_hero_frame.spriteName = "halo_hero_bg";
            spr_select.gameObject.SetActive(true);
            lbl_select.text = Localization.Get("unload-halo-text");
        }
        else
        {
            spr_hero_frame.spriteName = "halo_hero_bg_inactive";
            spr_select.gameObject.SetActive(false);
            // An unequipped cell offers equip only if the halo has reached a level; otherwise it
            // shows the unactivated text.
            lbl_select.text = showRepair ? Localization.Get("equip-halo-text") : Localization.Get("unactivated-word");
        }

        // effect
        haloDisplay.isPause = false;
        // Only the equipped halo's cell keeps its hero animation running.
        if (isSelected)
        {
            heroAnim.Resume();
        }
        else
        {
            heroAnim.Pause();
        }
    }

    // 刷新光环进阶详细信息，仅在选择进阶时调用
    private void _refreshEvoInfo(int evoLv)
    {
        int energy = curInfo != null ? curInfo.energy : 0;
        int evo_lv = curHaloData.GetEvoLv(energy);
        // Without a record, durability counts as full, so values print in the normal colour.
        int dur = curInfo != null ? curInfo.dur : DURABILITY_VALUE_MAX;
        bool isSelectedEvo = evoLv == evo_lv;

        // evo lv
        lbl_evo_lv.text = string.Format("{0}", Localization.Format("evolve-display", evoLv));

        // effect detail
        string effectDesc = string.Empty;
        // Effect values turn red while durability is below the maximum.
        string valueColor = dur < DURABILITY_VALUE_MAX ?  "FF0000" : "FFFFFF";
        for (int i = 0; i < curHaloData.effectList.Count; i++)
        {
            AHaloEffect halo = curHaloData.effectList[i];
            // The player's current level uses actual energy; any other level uses its own
            // threshold. For example, level 2 with thresholds 100, 300 uses 300.
            int energyNow = isSelectedEvo ? energy : (int)curHaloData.energyList[evoLv - 1];
            // Scale is energy / 1000 times durability / 100. For example, 300 energy at 80
            // durability gives 0.24, which multiplies each effect's baseValue.
            float value = energyNow * 0.001f * dur * 0.01f;
            effectDesc = string.Format("{0}{1}  ", effectDesc, "[279e24]" + MyUtils.GetDetailEffectDesc((HeroSkillBase.SkillType)halo.type, (float)halo.baseValue * value, halo.targetString, string.Empty, valueColor) + "[-]");
        }

        lbl_effect.text = string.Format("{0}", effectDesc);
        lbl_effect_pct.text = Localization.Format("skill_added_detail_des", dur.ToString() + "%");

        // switch halo
        SwitchHalo(curHaloData, evoLv);
    }


    ////////////////////////////////////////// Routines //////////////////////////////////////////

    private void SwitchHalo(HaloEffectData haloData, int evoLevel)
    {
        // stop last halo effect
        if(evoLevel > 0)
        {
            string path = HaloConfig.GetHaloPrefabPath((int)haloData.id, evoLevel);
            haloDisplay.Display(path, 0);
        }
        else
        {
            haloDisplay.Clear();
        }
    }

    private void OnHaloInfoChanged(Notification no)
    {
        // Ignores notifications with any other id delivered to this handler.
        if (no.id != NotificationID.HALO_INFO_CHANGED)
        {
            return;
        }

        // A cell that was never refreshed has no halo to redraw.
        if (curHaloData == null)
        {
            return;
        }

        curInfo = Singleton<PlayerData>.Instance.haloList != null ? Singleton<PlayerData>.Instance.haloList.Find(e => e.id == (int)curHaloData.id) : null;

        // Pins are not rebuilt here; only their active state, the bar width and the equip state
        // refresh.
        _refreshEnergy();
        _refreshSelected();

        int energy = curInfo != null ? curInfo.energy : 0;
        int evo_lv = curHaloData.GetEvoLv(energy);
        // Reaching a new nonzero level moves the selection to that level's pin. Otherwise the
        // selected pin's details redraw with the new energy or durability.
        if(evo_lv != 0 && evo_lv != last_evo_lv)
        {
            selectActivePin(evo_lv);
            last_evo_lv = evo_lv;
        }
        else if(selectPin != null)
        {
            _refreshEvoInfo(selectPin.curID);
        }
    }

    ////////////////////////////////////////// Events //////////////////////////////////////////

    private void OnClickSelect(GameObject go)
    {
        int energy = curInfo != null ? curInfo.energy : 0;
        int evo_lv = curHaloData.GetEvoLv(energy);
        bool showRepair = evo_lv > 0;
        // Halos that have not reached level 1 cannot be equipped.
        if (!showRepair)
        {
            return;
        }

        SoundManager.PlaySFX("Sounds/sfx/decide");

        // Clicking the equipped halo unequips it (-1); clicking any other equips it. Both go
        // through the setter, which notifies every listening cell.
        if (HaloTab.selectHaloID == (int)curHaloData.id)
        {
            HaloTab.selectHaloID = -1;
        }
        else
        {
            HaloTab.selectHaloID = (int)curHaloData.id;
        }
    }

    private void OnClickRepair()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        // energy here holds durability points, not halo energy.
        int energy = curInfo.dur;
        int max = DURABILITY_VALUE_MAX;
        if (max <= energy)
        {
            Alert.Init(Localization.Get("full-of-durability"));
            return;
        }

        // Price per durability point comes from game config, defaulting to 50.
        int repair_price = Grid.GetGameConfig<int>("halo-repair-price", 50);       //energy per point
        int max_repairable_point = max - energy;
        int total_cost = max_repairable_point * repair_price;

        // Example at price 50 with durability 60: a full repair of 40 points costs 2000. With 1230
        // energy owned, floor(1230 / 50) = 24 points costing 1200. With under 50 owned, the count
        // becomes 1 and the check below shows the not-enough alert.
        int repair_point = max_repairable_point;
        int owned_energy = Singleton<PlayerData>.Instance.GetItemNum(ItemID.Energy);
        if (owned_energy < total_cost)
        {
            // not enough for max-point repair, try smaller point amount
            repair_point = Mathf.FloorToInt(((float)owned_energy / (float)repair_price));
            repair_point = repair_point < 1 ? 1 : repair_point;
        }

        int cost = repair_point * repair_price;
        if (owned_energy < cost)
        {
            Alert.Init(Localization.Get("not-enough-item"));
        }
        else
        {
            PurchaseWin.Init2(100011, Localization.Get("halo-charge-energy"), "(item51)", cost, (int)curHaloData.id);
        }
    }

    private void OnClickCharge()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        int energy = curInfo != null ? curInfo.energy : 0;
        // The last energy-list entry is the cap for charging.
        int max = (int)curHaloData.energyList[curHaloData.energyList.Count - 1];

        // halo is full
        if (energy >= max)
        {
            Alert.Init(Localization.Get("full-of-energy"));
            return;
        }

        int itemNum = Singleton<PlayerData>.Instance.GetItemNum(ItemID.Energy);

        if (itemNum <= 0)
        {
            Alert.Init(Localization.Get("out-of-morale"));
            return;
        }

        // The slider cap is the lesser of owned energy and room left. For example, 500 owned with
        // 150 room allows 150.
        int charge = Mathf.Min(itemNum, max - energy);
        chargeEnergyWin.gameObject.SetActive(true);
        chargeEnergyWin.Initial(Localization.Get("inject-txt"), "(item51)", charge, 1, num =>
        {
            // Only a positive chosen amount is sent to the server.
            if (num > 0)
            {
                WebSocketClient.instance.EnergyHalo((int)curHaloData.id, num, s =>
                {
                    if (s)
                    {
                        return true;
                    }
                    return false;
                });
            }
        }, 1f, string.Empty);

        // Runs after Initial. InitHaloInfo ends with OnSliderChanged, which reads the base
        // window's slider value.
        chargeEnergyWin.InitHaloInfo(curHaloData, energy);
    }

    private void onNotifyCurrentHeroChanged(Notification no)
    {
        heroAnim.SetHeroID(Singleton<PlayerData>.Instance.currentHero, LobbyHeroAnim.View.Halo);
    }

    private void selectActivePin(int evoLv)
    {
        // Stops at the first pin whose id matches the level.
        foreach(ProcessBarPin pin in pins)
        {
            if(pin.curID == evoLv)
            {
                onSelectEvoTab(pin, evoLv);
                break;
            }
        }
    }

    private void onSelectEvoTab(ProcessBarPin pin, int evoLv)
    {
        // Reselecting the current pin is ignored, so details are not redrawn.
        if(selectPin == pin)
        {
            return;
        }

        if(selectPin != null)
        {
            selectPin.isSelected = false;
        }

        selectPin = pin;
        selectPin.isSelected = true;


        _refreshEvoInfo(evoLv);
    }
}
