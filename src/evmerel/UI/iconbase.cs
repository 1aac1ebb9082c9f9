/*
 * Fills one NGUI item slot (icon sprite, background, quality frame, fragment mark, name, amount
 * and trial labels) from one of three inputs: a loose type token or numeric id through
 * SetIconInfo, an inventory record through SetItemInfo(ItemInfo), or a config record plus count
 * and level through the other SetItemInfo. Each setter records info_tag, and some also record
 * info_level, which OnClickIcon passes to the item info popup while the icon is held down. The
 * press handler is attached in Awake only if EnableInfo is already true by then. The icon's base
 * size is cached on first use, so repeated calls with different shapes do not keep shrinking it.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Most widget references may be left unassigned, since most steps check for null first.
/// SetIconInfo writes spr_icon without such a check, so the icon sprite is required whenever that
/// method is used.
/// </summary>
public class IconBase : MonoBehaviour {

    /// <summary>
    /// 枚举子类型
    /// </summary>
    private enum ItemType
    {
        /// <summary>
        /// The kind chosen by SetIconInfo's parsing decides its naming, frame, amount and trial
        /// branches. Other is kept when a string token matches no prefix, such as "c", "gold" or
        /// "generalchip".
        /// </summary>
        Other=0,        //其它
        Troop=1,        //兵种
        Hero=2,         //英雄
        Item=3,         //道具
        Glyphs=4,       //纹章
        Chip=5,         //碎片
        Title=6,        //头衔
        Equipment=7,    //装备
        Chest=8,        //宝箱
        Pet=9,          //宠物
    }

    /// <summary>
    /// 形状
    /// </summary>
    public enum Shape
    {
        /// <summary>
        /// Passed to SetIconInfo, although glyph tokens force Hexagon whatever the caller passed.
        /// </summary>
        Square=0,       //正方形
        Circle=1,       //圆形
        Hexagon=2,      //六边形
    }

    /// <summary>
    /// 图标背景
    /// </summary>
    public UISprite spr_icon_bg;        //图标背景
    public UISprite spr_mark;           //碎片图标右上角的碎片符号
    /// <summary>
    /// 图标实体
    /// </summary>
    public UISprite spr_icon;
    /// <summary>
    /// 数量
    /// </summary>
    public UILabel lbl_amount;
    public UILabel lbl_name;
    /// <summary>
    /// 图标品质边框
    /// </summary>
    public UISprite spr_icon_frame;
    /// <summary>
    /// 纹章等级 适用于纹章背景
    /// </summary>
    public UILabel lbl_glyphs_level;
    /// <summary>
    /// 代金券标识 适用于道具
    /// </summary>
    public UILabel lbl_trial;
    /// <summary>
    /// 是否启用图标点击后产生的物品显示(点击图标触发)
    /// </summary>
    public bool EnableInfo;

    /// <summary>
    /// Original local position of lbl_amount, captured on the first SetIconInfo call and applied
    /// again on every call after it. Vector3.zero means "not captured yet", so a label that really
    /// sits at the origin is simply read again each time.
    /// </summary>
    private Vector3 amount_pos;

    /// <summary>
    /// 物品信息标签
    /// itemid|generalchip0000|c|g|glyphsdust|pet100001
    /// 注:若为碎片 则是兵种id
    /// </summary>
    private object info_tag;
    /// <summary>
    /// 物品等级(道具为品质|纹章为品质|其它为0)
    /// </summary>
    private int info_level;

    /// <summary>
    /// _icon_width and _icon_height hold the icon's base size. Zero or less means unset, and the
    /// getters below then copy spr_icon's current size on first use. A positive value assigned from
    /// outside takes precedence over the sprite's own size.
    /// </summary>
    [HideInInspector]
    public int _icon_width = 0;
    [HideInInspector]
    public int _icon_height = 0;
    /// <summary>
    /// The cache matters because the Hexagon path writes 85% of this value back into
    /// spr_icon.width. With a cached 100, a hexagon call gives 85 and a later square call restores
    /// 100; reading spr_icon.width each time would instead give 85, then 73, and so on.
    /// </summary>
    private int icon_width {
        get {
            if (_icon_width <= 0)
            {
                _icon_width = spr_icon.width;
            }
            return _icon_width;
        }
    }
    /// <summary>
    /// Same lazy cache as icon_width but for height; both are first read in SetIconInfo's shape
    /// step.
    /// </summary>
    private int icon_height {
        get {
            if (_icon_height <= 0)
            {
                _icon_height = spr_icon.height;
            }
            return _icon_height;
        }
    }

    /// <summary>
    /// Resets the amount position so the first SetIconInfo call captures the label's layout
    /// position. Because the method is virtual, an override has to call this base to keep that
    /// reset and the press hook.
    /// </summary>
    protected virtual void Awake()
    {
        amount_pos = Vector3.zero;
        // EnableInfo is read only here, so changing it after Awake neither adds nor removes the
        // handler. onPress fires with true on press and false on release, and OnClickIcon relies
        // on that pair.
        if (EnableInfo && spr_icon != null)
        {
            UIEventListener.Get(spr_icon.gameObject).onPress = OnClickIcon;
        }
    }

    /// <summary>
    /// Hides the mark, icon and quality frame and blanks the amount, name and glyph level texts.
    /// spr_icon_bg, lbl_trial, info_tag and info_level are left as they were. A later SetIconInfo
    /// or SetItemInfo reactivates the widgets it needs.
    /// </summary>
    public void SetEmpty()
    {
        if (spr_mark != null)
        {
            spr_mark.gameObject.SetActive(false);
        }
        if (spr_icon != null)
        {
            spr_icon.gameObject.SetActive(false);
        }
        if (lbl_amount != null)
        {
            lbl_amount.text = string.Empty;
        }
        if (lbl_name != null)
        {
            lbl_name.text = string.Empty;
        }
        if(spr_icon_frame != null)
        {
            spr_icon_frame.gameObject.SetActive(false);
        }
        if(lbl_glyphs_level != null)
        {
            lbl_glyphs_level.text = string.Empty;
        }
    }

    /// <summary>
    /// 设置图标信息 
    /// </summary>
    /// <param name="type">类型(参数) itemid|generalchip0000|c|g|glyphsdust|pet100001</param>
    /// <param name="amount">数量</param>
    /// <param name="shape">图标外形</param>
    public void SetIconInfo(object type, int amount = 1, Shape shape = Shape.Square)
    {
        // The tag starts as null, and the branches below set it only for some kinds. Chests,
        // score, titles, offlineReward, adfree and unknown tokens therefore leave it null, and
        // pressing those icons opens nothing.
        info_tag = null;
        bool sprIconMarkActive = false;                 //碎片符号激活状态控制
        bool sprIconActive = true;                      //spr_icon激活状态控制
        bool sprIconBgActive = false;                   //spr_icon_bg激活状态控制
        string titleKey = string.Empty;                 //称号名称(暂无称号类型)
        ItemType itemType = ItemType.Other;             //物品类型
        // Only the value written by the Glyphs branch is read later, where it picks
        // glyphs_frame_N. The Hero branch also writes it, but the hero frame reads HeroInfo
        // directly.
        int plyHeroLevel = 1;                           //玩家英雄等级(绘制英雄图标使用的边框需读取英雄等级)
        // Set only by the double-card tokens. In this method it only changes the amount step,
        // which then always shows at least "1".
        bool changeToSmall = false;                     //代金券使用的icon需要调整大小

        // String tokens are matched with Contains, so test order matters: "herochip" is tried
        // before "hero" and "glyphsdust" before "glyphs", because each longer name contains the
        // shorter one. Each matched branch strips its prefix and replaces type with the parsed
        // int; for example, "hero10001" becomes 10001 with itemType Hero. If the remainder is not
        // a plain integer, int.Parse throws.
        if(type is string)
        {
            string type_str = (string)type;
            // Any token containing "title" wins this test first. The whole token is kept in
            // titleKey, and type becomes "title" so that the string branch below can build the
            // "title: name" text.
            if(type_str.Contains("title"))                               
            {
                titleKey = (string)type;
                type = "title";                         //称号处理
                itemType = ItemType.Title;
            }
            else if (type_str.Contains("herochip"))//英雄碎片
            {
                // Fragments get the corner mark. The id parsed here is later looked up as a unit
                // id for the sprite and name, and as an ItemConfig id for the frame.
                string num_str = type_str.Replace("herochip", string.Empty);
                type = int.Parse(num_str);
                itemType = ItemType.Chip;
                sprIconMarkActive = true;
            }
            else if (type_str.Contains("hero"))//英雄
            {
                string num_str = type_str.Replace("hero", string.Empty);
                type = int.Parse(num_str);
                itemType = ItemType.Hero;
            }
            else if (type_str.Contains("troop"))//兵种
            {
                string num_str = type_str.Replace("troop", string.Empty);
                type = int.Parse(num_str);
                itemType = ItemType.Troop;
            }
            else if (type_str.Contains("generalchip"))//兵种碎片获取到的通用碎片数量
            {
                //ignore
            }
            else if(type_str.Contains("glyphsdust"))//纹章粉末数量
            {
                //ignore
            }
            else if(type_str.Contains("glyphs"))//纹章
            {
                // Glyphs force the hexagon shape and keep the whole token as the popup tag; for
                // example, "glyphs12" gives tag "glyphs12" and id 12. The "generalchip" and
                // "glyphsdust" tests above match first and leave those tokens as strings for the
                // currency branch.
                info_tag = type_str;
                itemType = ItemType.Glyphs;
                string num_str = type_str.Replace("glyphs", string.Empty);
                type = int.Parse(num_str);
                shape = Shape.Hexagon;
            }
            else if (type_str.StartsWith("item"))
            {
                // This is the only branch that uses StartsWith, so "item" must lead the token. An
                // item id that EnetityInfo.IsHero accepts is shown with the fragment mark but
                // still takes every Item path below.
                string num_str = type_str.Replace("item", string.Empty);
                type = int.Parse(num_str);
                itemType = ItemType.Item;

                //物品如果是英雄碎片
                if (EnetityInfo.IsHero((int)type))
                {
                    sprIconMarkActive = true;
                }
            }
            else if(type_str.Contains("chest"))
            {
                string num_str = type_str.Replace("chest", string.Empty);
                type = int.Parse(num_str);
                itemType = ItemType.Chest;
            }
            else if(type_str.Contains("pet"))
            {
                string num_str = type_str.Replace("pet", string.Empty);
                type = int.Parse(num_str);
                itemType = ItemType.Pet;
            }
        }
        else if(type is int)
        {
            // A bare int is always treated as a unit: a hero if IsHero accepts it, otherwise a
            // troop. It never reaches the item, chest or pet branches.
            int itemID = (int)type;
            if (EnetityInfo.IsHero(itemID))
            {
                itemType = ItemType.Hero;
            }
            else
            {
                itemType = ItemType.Troop;
            }
        }

        // The mark is set on every call, so a mark left by an earlier fragment is cleared when the
        // new token is not a fragment.
        if (spr_mark != null)
        {
            spr_mark.gameObject.SetActive(sprIconMarkActive);
        }

        //图标名称设置
        if (type is int)
        {
            int itemID = (int)type;
            if (itemType == ItemType.Equipment || itemType == ItemType.Item)
            {
                // info_tag is set even when the config lookup fails. The frame step below then
                // still takes its info_tag-is-int branch and falls back to icon_quality_1.
                ItemProperty info = Singleton<ItemConfig>.Instance.GetItemProperty(itemID);
                info_tag = itemID;
                if (info != null)
                {
                    spr_icon.spriteName = (string)info.icon;
                    if (lbl_name != null)
                    {
                        lbl_name.text = Localization.Get((string)info.name);
                    }
                }
            }
            else if(itemType == ItemType.Glyphs)
            {
                // A glyph shows its troop's sprite and name with a localized glyph suffix. info.lv
                // feeds both the level label and, through plyHeroLevel, the frame choice.
                GlyphsConfigExpand info = Grid.GetGlyphsConfig(itemID);
                spr_icon.spriteName = "troop_" + info.troop;  
                EnetityInfo entity = Grid.GetEnetityInfoByID((int)info.troop);
                if (lbl_name != null)
                {
                    lbl_name.text = string.Format("{0} [{1}]", Localization.Get((string)entity.name), Localization.Get("glyphs"));
                }
                if(lbl_glyphs_level != null)
                {
                    lbl_glyphs_level.text = Localization.Format("lv-display",info.lv);
                }
                plyHeroLevel = (int)info.lv;

            }
            else if (itemType == ItemType.Troop || itemType == ItemType.Hero)
            {
                // Units, heroes included, are tagged with the string "troop<id>", so the popup
                // receives that string instead of the int id.
                info_tag = string.Format("troop{0}", itemID);
                spr_icon.spriteName = string.Format("troop_{0}", itemID);
                if (lbl_name != null)
                {
                    EnetityInfo entity = Grid.GetEnetityInfoByID(itemID);
                    lbl_name.text = entity != null ? Localization.Get((string)entity.name) : string.Empty;
                }

                // 如果英雄有皮肤,换成皮肤图标
                if (itemType == ItemType.Hero)
                {
                    // Owned heroes with a nonzero skinId use the skin sprite; for example, hero
                    // 10001 with skin 2 gives "troop_10001_2". Heroes the player does not own keep
                    // the base sprite.
                    if (Singleton<PlayerData>.Instance.HasHero(itemID))
                    {
                        if (Singleton<PlayerData>.Instance.heroList[itemID].skinId != 0)
                        {
                            spr_icon.spriteName = string.Format("troop_{0}_{1}", itemID, Singleton<PlayerData>.Instance.heroList[itemID].skinId);
                        }
                        plyHeroLevel = Singleton<PlayerData>.Instance.heroList[itemID].level;
                    }
                }
            }
            else if(itemType == ItemType.Chip)
            {
                // Fragments are tagged with the bare int id, so the frame step looks that id up in
                // ItemConfig as it does for an item.
                info_tag = itemID;
                spr_icon.spriteName = string.Format("troop_{0}", itemID);
                if(lbl_name != null)
                {
                    EnetityInfo entity = Grid.GetEnetityInfoByID(itemID);
                    lbl_name.text = entity != null ? string.Format("{0} [{1}]", Localization.Get((string)entity.name), Localization.Get("chip")) : string.Empty;
                }
            }
            else if(itemType == ItemType.Chest)
            {
                // The chest sprite name has no underscore; for example, id 3 gives "chest3".
                spr_icon.spriteName = string.Format("chest{0}", itemID);
                if(lbl_name != null)
                {
                    ChestConfig config_ = Grid.GetChestConfig(itemID);
                    lbl_name.text = Localization.Get(config_.name);
                }
            }
            else if(itemType == ItemType.Pet)
            {
                info_tag = string.Format("pet{0}", itemID);
                spr_icon.spriteName = string.Format("pet_{0}", itemID);
                if(lbl_name != null)
                {
                    PetProperty  config_ = PetConfig.GetProperty(itemID);
                    lbl_name.text = Localization.Get(config_.name);
                }
            }
            else
            {
                spr_icon.spriteName = string.Empty;
                if (lbl_name != null)
                {
                    lbl_name.text = string.Empty;
                }
            }
        }
        else if (type is string)
        {
            string types = (string)type;
            // This branch handles currency and special tokens. The aliases for "c", "g" and "e"
            // all set a one-letter tag, so "gold" and "(g)" both reach the popup as "g". The
            // integer tags set by several branches below send the frame step into its ItemConfig
            // lookup, using that number as an item id.
            if (types.Equals("c") || types.Equals("(c)") || types.Equals("crystal"))
            {
                spr_icon.spriteName = "icon_crystal";
                info_tag = "c";
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Format("shop-gold", string.Empty);
                }
            }         
            else if(types.Equals("g") || types.Equals("(g)") || types.Equals("gold"))
            {
                spr_icon.spriteName = "icon_gold2";
                info_tag = "g";
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Get("gold");
                }
            }
            else if(types.Equals("e") || types.Equals("exp"))
            {
                spr_icon.spriteName = "icon_exp";
                info_tag = "e";
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Get("exp");
                }
            }
            else if(types.Equals("crystalstone"))
            {
                spr_icon.spriteName = "icon_crystal2";
                info_tag = 1;
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Get("crystal-chip");
                }
            }
            else if (types.Equals("blackcard") || types.Equals("b"))
            {
                spr_icon.spriteName = "icon_blackcard";
                info_tag = 4;
                if(lbl_name != null)
                {
                    lbl_name.text = Localization.Get("black-card");
                }
            }
            else if(types.Equals("guildsignet"))
            {
                spr_icon.spriteName = "icon_signet";
                info_tag = 3;
                if(lbl_name != null)
                {
                    lbl_name.text = Localization.Get("guild-signet");
                }
            }
            else if(types.Equals("generalchip"))
            {
                spr_icon.spriteName = "icon_chip";
                info_tag = 3;
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Get("item-name-5");
                }
            }
            else if (types.Equals("glyphsdust"))
            {
                spr_icon.spriteName = "icon_glyphs_powder";
                info_tag = 3;
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Get("glyphs-dust");
                }
            }
            else if(types.Equals("hc"))
            {
                spr_icon.spriteName = "icon_chip";
                info_tag = 5;
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Get("hero-chip");
                }
            }
            else if (types.Equals("dexp3"))
            {
                // The double cards keep their token as the tag and set changeToSmall.
                info_tag = "dexp3";
                spr_icon.spriteName = "shop_dexp3";
                changeToSmall = true;
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Format("double-exp-card", 3);
                }
            }
            else if (types.Equals("dgold3"))
            {
                info_tag = "dgold3";
                spr_icon.spriteName = "shop_dgold";
                changeToSmall = true;
                if(lbl_name != null)
                {
                    lbl_name.text = Localization.Format("double-gold-card", 3);
                }
            }
            else if(types.Equals("title"))
            {
                spr_icon.spriteName = "icon_hero";
                if (lbl_name != null)
                {
                    // titleKey still holds the whole original token, which is used here as the
                    // localization key.
                    lbl_name.text = Localization.Get("title") + ":" + Localization.Get(titleKey);
                }
            }
            else if(types.Equals("dust"))
            {
                info_tag = 2;
                spr_icon.spriteName = "glyphs_powder";
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Get("glyphs-dust");
                }               
            }
            else if(types.Equals("score"))
            {
                spr_icon.spriteName = "icon_trophy2";
                if(lbl_name != null)
                {
                    lbl_name.text = Localization.Get("trophies");
                }
            }
            else if (types.Equals("offlineReward"))
            {
                spr_icon.spriteName = "icon_gold2";
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Get("offline-reward");
                }
            }
            else if (types.Equals("adfree"))
            {
                spr_icon.spriteName = "icon_blackcard";
                if (lbl_name != null)
                {
                    lbl_name.text = Localization.Get("total-checkin-adfree-task");
                }
            }
            else
            {
                // Any string without an exact match ends here with a blank sprite and name, while
                // the shape, frame and amount steps below still run.
                spr_icon.spriteName = string.Empty;
                if (lbl_name != null)
                {
                    lbl_name.text = string.Empty;
                }
            }
        }

        //调整图标边框
        if (shape == Shape.Hexagon)
        {
            // Hexagon, which glyphs force: the icon is raised 5 units and shrunk to 85% of the
            // cached size, rounded up, so 96 gives ceil(81.6) = 82. The position is left alone
            // when spr_icon sits on this same GameObject, so the whole slot does not move.
            if(transform != spr_icon.transform)
            {
                spr_icon.transform.localPosition = new Vector3(0,5,0);
            }
            spr_icon.width = Mathf.CeilToInt(0.85f * icon_width);
            spr_icon.height = Mathf.CeilToInt(0.85f * icon_height);
            if (spr_icon_bg != null)
            {
                sprIconBgActive = true;
                spr_icon_bg.spriteName = "glyphs_bg";
            }           
        }
        else if (shape == Shape.Circle)
        {
            // Circle hides the icon sprite. The background instead shows the icon's sprite name
            // plus "_circle", for example "icon_gold2_circle", so it depends on spriteName already
            // set above.
            sprIconActive = false;
            if (spr_icon_bg != null)
            {
                sprIconBgActive = true;
                spr_icon_bg.spriteName = spr_icon.spriteName + "_circle";
            }
        }
        else
        {
            // Square restores the cached base size and centred position, which undoes an earlier
            // hexagon call on a reused slot.
            if(transform != spr_icon.transform)
            {
                spr_icon.transform.localPosition = Vector3.zero;
            }          
            spr_icon.width = icon_width;
            spr_icon.height = icon_height;
            sprIconBgActive = true;
        }

        //spr_icon_bg
        if (spr_icon_bg != null)
        {
            // This block rewrites the background name after the shape step. The default is
            // "icon_background", circle and hexagon get the same names again, and every square
            // non-troop icon gets "equipment_bg". Square troop icons keep "icon_background", while
            // heroes, whose itemType is Hero, get "equipment_bg".
            spr_icon_bg.spriteName = "icon_background";
            if (shape == Shape.Circle)
            {
                sprIconActive = false;
                sprIconBgActive = true;
                spr_icon_bg.spriteName = spr_icon.spriteName + "_circle";
            }
            else if (shape == Shape.Hexagon)
            {
                sprIconBgActive = true;
                spr_icon_bg.spriteName = "glyphs_bg";
            }
            else
            {
                if (itemType != ItemType.Troop)
                {
                    spr_icon_bg.spriteName = "equipment_bg";
                }
            }
        }

        // Visibility is applied once here, after both shape blocks have settled the flags.
        if (spr_icon != null)
        {
            spr_icon.gameObject.SetActive(sprIconActive);
        }
        if (spr_icon_bg != null)
        {
            spr_icon_bg.gameObject.SetActive(sprIconBgActive);
        }

        //纹章背景纹章等级末属于语言文档中的内容
        if (lbl_glyphs_level != null)
        {
            // The level label shows only for glyphs, which also hides text left over from a
            // previous glyph call.
            lbl_glyphs_level.gameObject.SetActive(itemType == ItemType.Glyphs);
        }

        //边框设置
        if (spr_icon_frame != null)
        {
            // Height is first made equal to width, undoing the tall hero ratio an earlier call may
            // have left. Only the glyph branch changes the width itself.
            spr_icon_frame.height = spr_icon_frame.width;
            if(itemType == ItemType.Hero)
            {
                spr_icon_frame.gameObject.SetActive(true);
                // The frame tier follows the owned hero: maximum skill level gives frame 3,
                // otherwise maximum hero level gives frame 2, otherwise frame 1. Heroes the player
                // does not own get frame 1. type is an int here because every Hero path above
                // stored the parsed id.
                HeroInfo info = Singleton<PlayerData>.Instance.HasHero((int)type)  ? Singleton<PlayerData>.Instance.heroList[(int)type] : null;
                if(info != null)
                {
                    if(info.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
                    {
                        spr_icon_frame.spriteName = "icon_frame_3";
                    }
                    else if(info.level >= GlobalConfig.HERO_LEVEL_MAX)
                    {
                        spr_icon_frame.spriteName = "icon_frame_2";
                    }
                    else
                    {
                        spr_icon_frame.spriteName = "icon_frame_1";
                    }
                }
                else
                {
                    spr_icon_frame.spriteName = "icon_frame_1";
                }
                // Hero frames are 13/11 as tall as they are wide, rounded; a width of 88 gives a
                // height of 104.
                spr_icon_frame.height = Mathf.RoundToInt(spr_icon_frame.width * 13f/11f);
            }
            else if(itemType == ItemType.Glyphs)
            {
                spr_icon_frame.gameObject.SetActive(true);
                // The glyph level is capped at 6, so level 8 uses "glyphs_frame_6", and the frame
                // is fixed at 96 by 96.
                spr_icon_frame.spriteName = string.Format("glyphs_frame_{0}", plyHeroLevel <= 6 ? plyHeroLevel : 6);
                spr_icon_frame.width = 96;
                spr_icon_frame.height = 96;
            }
            else if (itemType == ItemType.Troop)
            {
                spr_icon_frame.gameObject.SetActive(true);
                spr_icon_frame.spriteName = "icon_frame";
            }
            else if(itemType == ItemType.Pet)
            {
                spr_icon_frame.gameObject.SetActive(true);
                spr_icon_frame.spriteName = string.Format("icon_quality_{0}", 1);//有的宠物没有等级信息,使用默认的1级图标框
            }
            else if (info_tag is int)
            {
                spr_icon_frame.gameObject.SetActive(true);
                ItemProperty info = Singleton<ItemConfig>.Instance.GetItemProperty((int)info_tag);
                if (info != null)
                {
                    if(info.type.Equals("equipment"))
                    {
                        spr_icon_frame.spriteName = string.Format("icon_quality_{0}", amount);
                        info_level = amount;
                    }
                    else
                    {
                        spr_icon_frame.spriteName = string.Format("icon_quality_{0}", info.level);
                    } 
                }
                else
                {
                    spr_icon_frame.spriteName = "icon_quality_1";
                }
            }
            else
            {
                // The remaining kinds, with a string tag or a null tag, get the lowest quality
                // frame.
                spr_icon_frame.gameObject.SetActive(true);
                spr_icon_frame.spriteName = "icon_quality_1";
            }          
        }

        //数量描述文字设置
        if (lbl_amount != null)
        {
            lbl_amount.gameObject.SetActive(true);
            // The captured position is reapplied on every call, so any move made to the label in
            // between is undone.
            if(amount_pos == Vector3.zero)
            {
                amount_pos = lbl_amount.transform.localPosition;
            }
            lbl_amount.transform.localPosition = amount_pos;
            // Double cards, and items whose config max is above zero, always show a count of at
            // least "1". Heroes show no count. Everything else shows the count only when it is
            // above one, so 1 gold is blank and 250 gold shows "250".
            if (changeToSmall)
            {
                lbl_amount.text = amount > 1 ? amount.ToString() : "1";
            }
            else if (itemType == ItemType.Hero)
            {
                lbl_amount.text = string.Empty;
            }
            else if (itemType == ItemType.Item)
            {
                ItemProperty info = Singleton<ItemConfig>.Instance.GetItemProperty((int)type);
                if ((int)info.max > 0)
                {
                    lbl_amount.text = amount > 1 ? amount.ToString() : "1";
                }
                else
                {
                    lbl_amount.text = string.Empty;
                }
            }
            else
            {
                lbl_amount.text = amount > 1 ? amount.ToString() : string.Empty;
            }
        }

        //代金券标识
        if(lbl_trial != null)
        {
            // The trial badge is hidden first so a reused slot does not keep it; only the Item
            // kind can show it again.
            lbl_trial.gameObject.SetActive(false);
            if(itemType == ItemType.Item)
            {
                ItemProperty info = Singleton<ItemConfig>.Instance.GetItemProperty((int)type);
                if(info.type == "trial")
                {
                    lbl_trial.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// 设置物品图标信息
    /// </summary>
    /// <param name="info"></param>
    public void SetItemInfo(ItemInfo info)
    {
        // A null record draws an empty bag slot and returns early. The amount, mark, trial label
        // and info_tag keep whatever the previous call left.
        if(info == null)
        {
            if(lbl_name != null)
            {
                lbl_name.text = Localization.Get("empty");
            }
            if(spr_icon != null)
            {
                spr_icon.spriteName = "bag_left_frame";
            }
            if(spr_icon_frame != null)
            {
                spr_icon_frame.gameObject.SetActive(true);
                spr_icon_frame.spriteName = "icon_quality_1";
            }
            return;
        }
        // info_level is set before the config lookup, so it changes even when an unknown item id
        // makes the method return with nothing else updated.
        info_level = info.level;
        var propertyInfo = Singleton<ItemConfig>.Instance.GetItemProperty(info.item);
        if(propertyInfo == null)
        {
            return;
        }
        if(lbl_amount != null)
        {
            lbl_amount.gameObject.SetActive(true);
            // Stackable items, those whose config max is above zero, show at least "1". Other
            // items show the count only when it is above one.
            if ((int)propertyInfo.max > 0)
            {
                lbl_amount.text = info.num > 1 ? info.num.ToString() : "1";
            }
            else
            {
                lbl_amount.text = info.num > 1 ? info.num.ToString() : string.Empty;
            }
        }
        if(spr_icon != null)
        {
            spr_icon.gameObject.SetActive(true);
            spr_icon.spriteName = (string)propertyInfo.icon;
        }
        if(spr_mark != null)
        {
            spr_mark.gameObject.SetActive(propertyInfo.type.Equals("herochip"));
        }
        if(spr_icon_frame != null)
        {
            spr_icon_frame.gameObject.SetActive(true);
            // An instance level of zero or less falls back to the configured level; level 0 with
            // config level 3 gives "icon_quality_3".
            if(info.level <= 0)
            {
                spr_icon_frame.spriteName = string.Format("icon_quality_{0}", propertyInfo.level);
            }
            else
            {
                spr_icon_frame.spriteName = string.Format("icon_quality_{0}", info.level);
            }
        }
        if(lbl_name != null)
        {
            // Hero fragments and trial items get a localized suffix in brackets after the name.
            if(propertyInfo.type.Equals("herochip"))
            {
                lbl_name.text = string.Format("{0} [{1}]", Localization.Get((string)propertyInfo.name), Localization.Get("chip"));
            }
            else if(propertyInfo.type.Equals("trial"))
            {
                lbl_name.text = string.Format("{0} [{1}]", Localization.Get((string)propertyInfo.name), Localization.Get("trial"));
            }
            else
            {
                lbl_name.text = Localization.Get((string)propertyInfo.name);
            }
        }
        if(lbl_trial != null)
        {
            lbl_trial.gameObject.SetActive(propertyInfo.type.Equals("trial"));
        }

        // The tag is set last and is the config id, so a later press opens the popup for that id
        // together with info_level.
        info_tag = (int)propertyInfo.id;
    }

    /// <summary>
    /// 设置物品图标信息
    /// 开启此方法后物品点击会显示物品信息窗口(确保info_tag不为null)
    /// </summary>
    /// <param name="property">道具配置信息</param>
    /// <param name="num">数量</param>
    /// <param name="level"></param>
    public void SetItemInfo(ItemProperty property, int num, int level)
    {
        // The layout matches the ItemInfo overload, except that a stackable count below one shows
        // "0" instead of "1", and lbl_trial and the trial name suffix are never touched.
        info_level = level;
        if (lbl_amount != null)
        {
            lbl_amount.gameObject.SetActive(true);
            if ((int)property.max > 0)
            {
                // For example, num 0 gives "0", num 1 gives "1" and num 5 gives "5".
                lbl_amount.text = num >= 1 ? num.ToString() : "0";
            }
            else
            {
                lbl_amount.text = num > 1 ? num.ToString() : string.Empty;
            }
        }
        if (spr_icon != null)
        {
            spr_icon.gameObject.SetActive(true);
            spr_icon.spriteName = (string)property.icon;
        }
        if (spr_mark != null)
        {
            spr_mark.gameObject.SetActive(property.type.Equals("herochip"));
        }
        if (spr_icon_frame != null)
        {
            spr_icon_frame.gameObject.SetActive(true);
            // As in the other overload, a level of zero or less falls back to the config's own
            // level.
            if (level <= 0)
            {
                spr_icon_frame.spriteName = string.Format("icon_quality_{0}", property.level);
            }
            else
            {
                spr_icon_frame.spriteName = string.Format("icon_quality_{0}", level);
            }
        }
        if (lbl_name != null)
        {
            if (property.type.Equals("herochip"))
            {
                lbl_name.text = string.Format("{0} [{1}]", Localization.Get((string)property.name), Localization.Get("chip"));
            }
            else
            {
                lbl_name.text = Localization.Get((string)property.name);
            }
        }

        info_tag = (int)property.id;
    }

    /// <summary>
    /// 图标点击
    /// </summary>
    /// <param name="go"></param>
    /// <param name="press"></param>
    private void OnClickIcon(GameObject go, bool press)
    {
        // Works as press-and-hold: the popup opens on press when a tag exists and is closed on
        // release. The release path calls RootPopDown whether or not a popup was opened.
        if(press)
        {
            if (info_tag != null)
            {
                GameObject window = MyPage.RootPopUp("ItemInfoWin");
                ItemInfoPopup popup = window.GetComponent<ItemInfoPopup>();
                if (popup != null)
                {
                    // Passes the last recorded tag and level and the icon's world position. For
                    // kinds that never set info_level, the level comes from an earlier call.
                    popup.Init(info_tag, info_level, spr_icon.transform.position);
                }
            }
        }
        else
        {
            MyPage.RootPopDown("ItemInfoWin");
        }
    }


}
