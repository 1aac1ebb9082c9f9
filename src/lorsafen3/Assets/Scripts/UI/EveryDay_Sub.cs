/*
 * Computes three strength scores for the current player (glyphs, equipped items and hero progress)
 * and animates each one toward its new value. RefreshValue gathers the data from the player
 * singleton and config lookups. It pushes each score into its own ValueIncrement and shows the
 * signed difference as a fading coloured label with an arrow. Update then advances the three
 * incrementers every frame and redraws the totals. When the player id changes, the incrementers
 * are reset so the next refresh jumps straight to the new values without animating or showing a
 * difference.
 */
using UnityEngine;

public class StrengthModule : MonoBehaviour
{
    public UILabel lbl_hero;
    public UILabel lbl_equipment;
    public UILabel lbl_glyphs;

    public UILabel lbl_hero_addition;
    public UILabel lbl_equipment_addition;
    public UILabel lbl_glyphs_addition;

    /// <summary>
    /// Each incrementer moves its displayed value to a new target over CHANGE_IN_SECS seconds.
    /// </summary>
    private ValueIncrement hero_increment;
    private ValueIncrement equipment_increment;
    private ValueIncrement glyphs_increment;

    /// <summary>
    /// Found in Awake under each addition label, so each addition label needs a UISprite child.
    /// </summary>
    private UISprite spr_hero_arrow;
    private UISprite spr_equipmen_arrow;
    private UISprite spr_glyphs_arrow;

    private const float CHANGE_IN_SECS = 2f;
    private const float DISAPPEAR_TIME = 2f;

    /// <summary>
    /// Remembers whose data was last shown; it starts invalid so the first refresh always resets
    /// the incrementers.
    /// </summary>
    private int _last_player_id = PLAYER_ID_INVALID;
    private const int PLAYER_ID_INVALID = -1;

    void Awake()
    {
        hero_increment = new ValueIncrement(CHANGE_IN_SECS);
        equipment_increment = new ValueIncrement(CHANGE_IN_SECS);
        glyphs_increment = new ValueIncrement(CHANGE_IN_SECS);

        spr_hero_arrow = lbl_hero_addition.GetComponentInChildren<UISprite>();
        spr_equipmen_arrow = lbl_equipment_addition.GetComponentInChildren<UISprite>();
        spr_glyphs_arrow = lbl_glyphs_addition.GetComponentInChildren<UISprite>();
    }

    public void RefreshValue()
    {
        if (_last_player_id != Singleton<PlayerData>.Instance.id)
        {
            // With the flag cleared, the next SetValue sets the value directly and returns 0, so
            // switching players shows no gain or loss label.
            hero_increment.ClearInitFlag();
            equipment_increment.ClearInitFlag();
            glyphs_increment.ClearInitFlag();



            _last_player_id = Singleton<PlayerData>.Instance.id;
        }


        var glyphValue = 0;
        var equipValue = 0;
        var herosValue = 0;
        //glyph 
        //统计分解的得到的龙石
        var count = new System.Collections.Generic.Dictionary<int, int>
        {
            {1,0},
            {2,0},
            {3,0},
            {4,0},
            {5,0},
            {6,0},
            {7,0},
            {8,0},
            {9,0},
            {10,0}
        };
        int[] using_Troops = Singleton<PlayerData>.Instance.troopSelected;
        var glyphslist = Singleton<PlayerData>.Instance.glyphsList[Singleton<PlayerData>.Instance.glyphsPage];
        for (int i = 0; i < glyphslist.Count; i++)
        {
            int id = glyphslist[i];
            if (id > 0)
            {
                GlyphsConfigExpand conf = Grid.GetGlyphsConfig(id);
                if (conf == null)
                {
                    continue;
                }
                // Only glyphs whose troop is in the selected troop list are counted; conf.lv must
                // be one of the keys 1 to 10 seeded above.
                if (System.Array.FindIndex(using_Troops, v => v == conf.troop) >= 0)
                {
                    count[conf.lv]++;
                }
            }
        }

        var factor = (int)Grid.GetGameConfig("glyphs_compose_factor");
        // Each level weighs factor to the power of the level. With a factor of 3, two level-2
        // glyphs and one level-1 glyph give 9*2 + 3*1 = 21.
        foreach (var kv in count)
        {
            //每lv的龙石分解得到假的后得到多少
            glyphValue += (int)Mathf.Pow(factor, kv.Key) * kv.Value;
        }

        //equip
        factor = Grid.GetGameConfig<int>("equip_compose_factor", 3);
        var heroInfo = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
        // Empty slots are skipped, and an item with no matching package entry or no equipment
        // config adds nothing. Each item adds essence * factor^level, truncated to int: essence 10
        // at level 2 with the default factor 3 gives 90.
        foreach (var kv in heroInfo.equip)
        {
            if (string.IsNullOrEmpty(kv.Value))
            {
                continue;
            }
            ItemInfo equip = Singleton<PlayerData>.Instance.package.Find(obj => obj.id.Equals(kv.Value));
            if (equip != null)
            {
                EquipmentEffectData config = Singleton<EquipmentConfig>.Instance.GetConfig(equip.item);
                if (config != null)
                {
                    equipValue += (int)(config.essence * Mathf.Pow(factor, equip.level));
                }
            }
        }

        //hero
        int herolevel = 0;
        int skockSkillLv = 0;
        // Sums the upgrade gold for every level below the current one, so a level-1 hero
        // contributes 0. The skill loop below likewise sums chip costs for levels below skillLV.
        for (int i = 1; i < heroInfo.level; i++)
        {
            herolevel += Grid.GetHeroUpgradeGold(i);
        }
        for (int i = 1; i < heroInfo.skillLV; i++)
        {
            skockSkillLv += Singleton<HeroSkillProperty>.Instance.GetActiveSkillLevelInfo(i).chip;
        }
        var power = Grid.GetGameConfig<float>("herochip_crystal_rate", 6f);
        var factor2 = 0.2f;
        // Example: 500 gold and 10 chips with the default rate 6 give round(500*0.2 + 10*6) = 160.
        herosValue = Mathf.RoundToInt(herolevel * factor2 + skockSkillLv * power);


        // SetValue returns the new target minus the old target, and ShowAddtion turns that into
        // the up or down label.
        var changeValue = hero_increment.SetValue(herosValue);
        ShowAddtion(changeValue, lbl_hero_addition, spr_hero_arrow);
        changeValue = glyphs_increment.SetValue(glyphValue);
        ShowAddtion(changeValue, lbl_glyphs_addition, spr_glyphs_arrow);
        changeValue = equipment_increment.SetValue(equipValue);
        ShowAddtion(changeValue, lbl_equipment_addition, spr_equipmen_arrow);
    }

    public void HideAddition()
    {
        // A transparent colour hides the labels without deactivating them; ShowAddtion restores
        // the colour when a change is shown.
        lbl_hero_addition.color = Color.clear;
        lbl_glyphs_addition.color = Color.clear;
        lbl_equipment_addition.color = Color.clear;
    }

    private void ShowAddtion(float value, UILabel label, UISprite arrow)
    {
        // A zero change leaves the label untouched, with no new text and no tween.
        if (value == 0)
        {
            return;
        }
        // The label shows only the magnitude; the arrow sprite and the colour (green for gains,
        // orange-red for losses) carry the direction.
        label.text = Mathf.RoundToInt(Mathf.Abs(value)).ToString();
        arrow.spriteName = value > 0 ? "arrow_s_green" : "arrow_s_red";
        var animation = label.GetComponent<TweenColor>();
        // The tween runs from the full colour to the same colour at alpha 0, so the number fades
        // out after each change.
        var color = value > 0 ? new Color(124 / 255f, 240 / 255f, 67 / 255f, 1) : new Color(1, 119 / 255f, 22 / 255f, 1);
        animation.from = color;
        label.color = color;
        color.a = 0f;
        animation.to = color;
        animation.ResetToBeginning();
        animation.PlayForward();
    }

    void Update()
    {
        // The incrementers advance before the labels read curValue, so each frame shows the
        // current step.
        hero_increment.Update(Time.deltaTime);
        equipment_increment.Update(Time.deltaTime);
        glyphs_increment.Update(Time.deltaTime);

        // 格礼
        lbl_hero.text = string.Format("{0}: {1}", Localization.Get("hero-strength"), Mathf.RoundToInt(hero_increment.curValue));
        // 龙石
        lbl_glyphs.text = string.Format("{0}: {1}", Localization.Get("glyphs-strength"), Mathf.RoundToInt(glyphs_increment.curValue));
        // 装备
        lbl_equipment.text = string.Format("{0}: {1}", Localization.Get("equipment-strength"), Mathf.RoundToInt(equipment_increment.curValue));
    }
}


/// <summary>
/// 值增量器 该值to的时候会有平滑增量
/// </summary>
public class ValueIncrement
{
    /// <summary>
    /// curValue is the displayed value; targetValue is the last value passed to SetValue.
    /// </summary>
    public float curValue { get; private set; }
    public float targetValue { get; private set; }

    /// <summary>
    /// Units per second, recomputed on every SetValue so each change takes about `time` seconds
    /// whatever its size.
    /// </summary>
    private float speed;
    private float time;

    /// <summary>
    /// False until the first SetValue after construction or ClearInitFlag; while false, SetValue
    /// jumps instead of animating.
    /// </summary>
    private bool isInit;

    public ValueIncrement(float useTime)
    {
        time = useTime;
        isInit = false;
    }

    /// <summary>
    /// 设置目标值
    /// </summary>
    public float SetValue(float value)
    {
        var changedValue = 0f;

        // Speed is taken from the displayed value, so a new target set mid-animation still arrives
        // in `time` seconds. Example: curValue 100, target 160 and time 2 give 30 per second.
        speed = (value - curValue) / time;
        if (isInit)
        {
            // Reports the change between targets, not from the displayed value, so a second
            // refresh before the first animation ends reports only the newest difference.
            changedValue = value - targetValue;
        }
        else
        {
            curValue = value;
            isInit = true;
        }

        targetValue = value;
        return changedValue;
    }

    /// <summary>
    /// 清楚初始化标记
    /// </summary>
    public void ClearInitFlag()
    {
        isInit = false;
    }

    /// <summary>
    /// 刷新（每帧调用）
    /// </summary>
    public void Update(float deltaTime)
    {
        if (curValue == targetValue)
        {
            return;
        }
        //加 curValue不能 超过目标值
        var lastCurValue = curValue;
        curValue = curValue + speed * deltaTime;
        //curValue超过目标值 校正
        if ((lastCurValue - targetValue) * (curValue - targetValue) <= 0)
        {
            curValue = targetValue;
        }
    }
}
