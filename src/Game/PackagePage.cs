/*
 * Drives the inventory page. A tab group and a handbook toggle choose which items
 * RefreshScrollview lays out as pooled icon cells in a grid. Selecting a cell feeds RefreshInfo,
 * which fills the detail panel and decides which action buttons appear. selectItem, crtTab and
 * showBook are the shared state. Most actions send a WebSocketClient request and rebuild the grid
 * on success, and notifications registered in OnEnter and removed in OnDisable also trigger
 * rebuilds. OnEnter resets the state, and Update does the first build two frames later.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.IO;

public class PackagePage : MonoBehaviour
{
    public SelectIcon icon_cell;
    /// <summary>
    /// Pool built from the icon_cell template; RefreshScrollview resets it and takes one cell per
    /// listed item.
    /// </summary>
    ListContainer<SelectIcon> cell_container;

    public IconBase info_icon;
    public UIScrollView scrollview;
    public UILabel lbl_describtion;
    public UIButton btn_use;
    public UILabel lbl_use;
    public UIButton btn_sale;
    public UILabel lbl_sell;
    public UIButton btn_back;
    public UILabel lbl_capacity;
    public UIWidget drag;
    public UIButton btn_decompose;
    public UILabel lbl_decompose;
    public UIButton btn_upgrade;
    public UIButton btn_book;
    public UILabel lbl_book;
    public LeaderboardTabGroup tab_group;
    public UISprite spr_selected;
    public UISprite spr_icon_bg;
    public UIWidget right_bg;
    IconBase crtIcon;

    public PackageSelectHero hero_view;
    public ChestCrasherWin chest_view;
    public ChatPaintWin chat_paint_view;
    public EquipmentUpgradeWin equip_upgrade_view;
    public EquipmentDecomposeWin equip_decompose_view;
    public PackageDecompose equip_decompose_list;

    /// <summary>
    /// When true, the grid lists every equipment config at levels 1 to 5 instead of the player's
    /// items; OnSelectTab turns it off.
    /// </summary>
    bool showBook;
    /// <summary>
    /// Maps each visible cell to the ItemInfo it shows, so OnSelectItem can look up a clicked cell;
    /// cleared and refilled on every RefreshScrollview.
    /// </summary>
    Dictionary<IconBase, ItemInfo> index_dic = new Dictionary<IconBase, ItemInfo>();
    /// <summary>
    /// Item shown in the detail panel; kept across rebuilds of tabs other than ALL so the same item
    /// can be reselected by id.
    /// </summary>
    ItemInfo selectItem;

    /// <summary>
    /// Values go to and from tab_group as ints, so ALL is 0; NOT_INIT means no tab has been built
    /// yet.
    /// </summary>
    public enum TabType
    {
        NOT_INIT = -1,
        ALL,
        EQUIP,
        CHIP,
        OTHER,
        TRIAL,
    }
    TabType crtTab;

    void Awake()
    {
        cell_container = new ListContainer<SelectIcon>(icon_cell);
        btn_use.onClick.Add(new EventDelegate(OnClickUse));
        btn_sale.onClick.Add(new EventDelegate(OnClickSale));
        btn_decompose.onClick.Add(new EventDelegate(OnClickDecompose));
        btn_upgrade.onClick.Add(new EventDelegate(OnClickUpgrade));
        btn_back.onClick.Add(new EventDelegate(OnClickBack));
        btn_book.onClick.Add(new EventDelegate(OnClickBook));
        // hero_view reports the chosen hero or troop id back here, which completes the use of the
        // selected item.
        hero_view.callback = SelectHeroOrTroopCallback;
        
        // Removed in OnDestroy rather than OnDisable, so language changes still arrive while the
        // page is hidden; OnLocalize then skips the redraw.
        Localization.onLocalize += OnLocalize;
    }

    void OnDestroy()
    {
        Localization.onLocalize -= OnLocalize;
    }

    void OnLocalize()
    {
        if (!gameObject.activeInHierarchy)
            return;
        // With selectItem null this clears the panel, because RefreshInfo(null) hides everything.
        RefreshInfo(selectItem);
    }

    void OnEnter()
    {
        selectItem = null;
        spr_selected.gameObject.SetActive(false);
        spr_selected.transform.SetParent(scrollview.transform);
        crtTab = TabType.NOT_INIT;
        tab_group.SetCallback(OnSelectTab);
        tab_group.SetDefaultValue((int)TabType.ALL);
        // Reset again after SetDefaultValue so that no tab it may have recorded can make the
        // deferred OnSelectTab(ALL) in Update return early on its same-tab check.
        crtTab = TabType.NOT_INIT;
        hero_view.SetEnable(false, string.Empty, PackageSelectHero.Mode.HeroTop);
        chest_view.gameObject.SetActive(false);
        chat_paint_view.gameObject.SetActive(false);
        // Invoke calls InitialScroll by name after 0.1 s, so renaming that method silently stops
        // the reset.
        Invoke("InitialScroll", 0.1f);
        lbl_decompose.text = string.Format("{0}", Localization.Get("decompose"));

        // These four listeners are removed in OnDisable, so OnEnter must run each time the page is
        // shown for refreshes to keep arriving.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnRefreshSelectItem);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.REDPACKAGE_UPDATE, OnRefreshPackage);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_ITEM_IN_SUBVIEW, OnRefreshPackage);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.PACKAGE_UPDATE, OnRefreshPackage);

        // Arms Update to build the ALL tab two frames later.
        inited = false;
    }

    bool inited = false;
    int frame;
    /// <summary>
    /// While not inited, the first Update after OnEnter brings frame to 1. The second passes frame
    /// &gt; 1, marks inited, resets the counter and builds the ALL tab.
    /// </summary>
    void Update()
    {
        if (!inited)
        {
            frame++;
            if (frame > 1)
            {
                inited = true;
                frame = 0;
                OnSelectTab((int)TabType.ALL);
            }
        }
    }

    void OnDisable()
    {
        if (equip_decompose_list.gameObject.activeSelf)
        {
            equip_decompose_list.OnClickCancel();
        }
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnRefreshSelectItem);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.REDPACKAGE_UPDATE, OnRefreshPackage);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GET_ITEM_IN_SUBVIEW, OnRefreshPackage);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.PACKAGE_UPDATE, OnRefreshPackage);
    }

    void OnRefreshPackage(Notification no)
    {
        // Rebuilds the current tab. On ALL this drops the selection; on other tabs the selected
        // item is picked again if it is still listed.
        RefreshScrollview(crtTab);
    }

    void InitialScroll()
    {
        scrollview.ResetPosition();
    }

    /// <summary>
    /// Fills the detail panel for one item and decides which of the use, sale, decompose and
    /// upgrade buttons show. Null hides them all and leaves selectItem untouched.
    /// </summary>
    void RefreshInfo(ItemInfo info)
    {
        if (info == null)
        {
            info_icon.gameObject.SetActive(false);
            info_icon.lbl_name.text = string.Empty;
            btn_use.gameObject.SetActive(false);
            btn_sale.gameObject.SetActive(false);
            lbl_describtion.text = string.Empty;
            spr_icon_bg.gameObject.SetActive(false);
            btn_decompose.gameObject.SetActive(false);
            btn_upgrade.gameObject.SetActive(false);
            return;
        }
        spr_icon_bg.gameObject.SetActive(true);
        selectItem = info;
        info_icon.gameObject.SetActive(true);
        ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(info.item);
        // Use shows whenever useable is not 0 and is enabled only when the stack holds at least
        // that many. For example, useable 3 with num 1 gives a disabled button labelled 1/3; with
        // num 5 it reads 3/3.
        btn_use.gameObject.SetActive(prop.useable != ObscuredInt.Create(0));
        btn_use.isEnabled = info.num >= prop.useable;
        lbl_use.gameObject.SetActive(btn_use.gameObject.activeSelf);
        if(prop.useable > 1)
        {
            int num = Mathf.Min(info.num, prop.useable);
            lbl_use.text = string.Format("{0}/{1}\n{2}", num, prop.useable, Localization.Get("use"));
        }
        else
        {
            lbl_use.text = Localization.Get("use");
        }

        if (prop.type == "trial" && btn_use.gameObject.activeSelf)
        {
            // Trial items map to an entity id by subtracting 30000 (item 30005 gives 5). Use is
            // hidden when that id is not a hero and the player already owns it as a troop.
            int heroId = prop.id - 30000;
            if (!EnetityInfo.IsHero(heroId) && Singleton<PlayerData>.Instance.HasTroop(heroId))
            {
                btn_use.gameObject.SetActive(false);
            }
        }

        if(prop.sale > 0)
        {
            // Equipment never shows a sale button here, even with a sale price; other items show
            // their price above the sell label.
            if (prop.type.Equals("equipment"))
            {
                btn_sale.gameObject.SetActive(false);
            }
            else
            {
                int sale = prop.sale;
                lbl_sell.text = string.Format("{0}\n{1}", string.Format("(g){0}", sale), Localization.Get("glyphs-sell"));
                btn_sale.gameObject.SetActive(true);
            }
        }
        else
        {
            btn_sale.gameObject.SetActive(false);
        }
        // When both buttons are visible they sit side by side at 110x74, use at x -64 and sale at
        // x 60; a lone button is widened to 234 and centred. All rest at 70 - right_bg.height/2,
        // i.e. 70 units above its bottom edge.
        if (btn_sale.gameObject.activeSelf && btn_use.gameObject.activeSelf)
        {
            var spr_left = btn_sale.GetComponent<UISprite>();
            var spr_right = btn_use.GetComponent<UISprite>();
            spr_left.width = 110; spr_left.height = 74;
            spr_right.width = 110; spr_right.height = 74;
            btn_use.transform.localPosition = new Vector3(-64, 70-right_bg.height*.5f, 0);
            btn_sale.transform.localPosition = new Vector3(60, 70 - right_bg.height * .5f, 0);
        }
        else if (btn_sale.gameObject.activeSelf || btn_use.gameObject.activeSelf)
        {
            var active_btn = btn_sale.gameObject.activeSelf ? btn_sale : btn_use;
            var sprite = active_btn.GetComponent<UISprite>();
            sprite.width = 234;
            sprite.height = 74;
            active_btn.transform.localPosition = new Vector3(0, 70 - right_bg.height * .5f, 0);
        }
        // Decompose and upgrade need an equipment item with an id; handbook entries are built
        // without setting one.
        if (prop.type.Equals("equipment") && !string.IsNullOrEmpty(info.id))
        {
            btn_decompose.gameObject.SetActive(true);
            // Below level 5, upgrade is offered and decompose takes upgrade's mirrored x; from
            // level 5 on only decompose shows, at the sale button's x.
            if (selectItem.level < 5)
            {
                btn_upgrade.gameObject.SetActive(true);
                btn_decompose.transform.localPosition = new Vector3(-btn_upgrade.transform.localPosition.x, btn_decompose.transform.localPosition.y, btn_decompose.transform.localPosition.z);
            }
            else
            {
                btn_upgrade.gameObject.SetActive(false);
                btn_decompose.transform.localPosition = new Vector3(btn_sale.transform.localPosition.x,btn_decompose.transform.localPosition.y,btn_decompose.transform.localPosition.z);
            }
        }
        else
        {
            btn_decompose.gameObject.SetActive(false);
            btn_upgrade.gameObject.SetActive(false);
        }

        info_icon.SetItemInfo(info);
        if (prop.type.Equals("coupon"))
        {
            lbl_describtion.text = prop.GetDescribtion();
            // The {1}{0} order puts the level display before the localized name.
            info_icon.lbl_name.text = string.Format("{1}{0}", Localization.Get((string)prop.name), Localization.Format("lv-display", prop.level));
        }
        else if (prop.type.Equals("equipment"))
        {
            string effectVal = prop.GetDescribtion();
            var EC = Singleton<EquipmentConfig>.Instance.GetConfig(info.item);
            if (EC != null)
            {
                lbl_describtion.text = string.Format("[5EB4A9]{1}[-]\n\n[72C5FC]{0}[-]", effectVal, EC.GetEffectDesc(info.level));
            }
            // The colour is indexed by level - 1, so equipment levels are expected to start at 1,
            // as handbook entries do (1 to 5).
            info_icon.lbl_name.text = string.Format("{0}[{2}][-] {1}", MyUtils.quality_colors[info.level - 1], Localization.Get(prop.name), MyUtils.GetQualityDisplay(info.level));
        }
		else if (prop.type.Equals("redpacket"))
        {
            // The template is filled with bonus 0 times red_total. With a code, the claimed count
            // is appended, e.g. red_total 10 with red_num 4 shows 6/10, followed by one line per
            // red_players value.
            lbl_describtion.text = string.Format("[72C5FC]{0}[-]", string.Format((string)prop.GetDescribtion(), info.GetBonusNum(0) * info.red_total));
            if (!string.IsNullOrEmpty(info.code))
            {
                lbl_describtion.text += string.Format("\n{0} {1}/{2}", Localization.Get("has-get"), info.red_total - info.red_num, info.red_total);
            }
            if (info.red_players != null)
            {
                foreach (var kvp in info.red_players)
                {
                    lbl_describtion.text += string.Format("\n{0}", kvp.Value);
                }
            }
        }
        else
        {
			lbl_describtion.text = string.Format("[72C5FC]{0}[-]", prop.GetDescribtion());
        }
        // A positive expire appends the time left, measured against the server clock.
        if(info.expire > 0)
        {
            var expire_t = DataParser.ParseDateTime(info.expire);
            lbl_describtion.text += string.Format("\n[A0C12B]{0}[-]", Localization.Format("coupon-expire", DataParser.GetLeftTime(expire_t - Singleton<ServerData>.Instance.Now)));
        }
    }

    /// <summary>
    /// Rebuilds the grid for a tab: clears the marker, panel, pool and index_dic, gathers the list,
    /// lays cells out row by row, then reselects and resets scrolling. It reads the tab argument,
    /// not crtTab, so callers may set crtTab afterwards.
    /// </summary>
    void RefreshScrollview(TabType tab)
    {
        // Only ALL drops the previous selection; other tabs keep selectItem so the layout loop can
        // find it again by id.
        if(tab == TabType.ALL)
        {
            selectItem = null;
        }
        // Detaches the marker from the old cells before the pool is reset and refilled.
        SetSelectIcon(null);
        RefreshInfo(null);
        cell_container.Reset();
        index_dic.Clear();
        lbl_capacity.text = string.Format("{0}/{1}", Singleton<PlayerData>.Instance.packageCount, Singleton<PlayerData>.Instance.packageSize);
        var scroll_size = scrollview.GetComponent<UIPanel>().GetViewSize();
        var window_size = UIRoot.list[0].GetComponent<UIPanel>().GetWindowSize();
        float cellSize = 120;
        // Columns are the whole cells that fit the view. A 500 wide view gives 4 columns and
        // scrollWidth 330 + (500 - 480) = 350; offsetX and offsetY then place the first cell at
        // the top left relative to the window size.
        int column = (int)(scroll_size.x / cellSize);
        float scrollWidth = 330 + (scroll_size.x - column * cellSize);
        float scrollHeight = 250f;
        float width = window_size.x;
        float height = window_size.y;
        float offsetX = -(width - scrollWidth) * .5f;
        float offsetY = (height - scrollHeight) * .5f;

        var package = Singleton<PlayerData>.Instance.package;
        package.Sort();
        btn_book.gameObject.SetActive(tab == TabType.EQUIP);
        List<ItemInfo> list = new List<ItemInfo>();
        // handbook
        if(showBook)
        {
            // Handbook mode groups equipment configs by their numeric type, sorts the types
            // ascending and adds levels 1 to 5 for each config; two types holding three configs in
            // all give 15 cells.
            List<int> typeList = new List<int>();
            Dictionary<int, List<ItemProperty>> prop_dic = new Dictionary<int, List<ItemProperty>>();
            foreach(var itemkvp in Singleton<ItemConfig>.Instance)
            {
                if (!itemkvp.Value.type.Equals("equipment"))
                    continue;
                var type = itemkvp.Value.GetValue<int>("type");
                if (!prop_dic.ContainsKey(type))
                {
                    prop_dic[type] = new List<ItemProperty>();
                    typeList.Add(type);
                }
                prop_dic[type].Add(itemkvp.Value);
            }
            typeList.Sort();
            foreach(var type in typeList)
            {
                foreach (var prop in prop_dic[type])
                {
                    for (int level = 0; level < 5; level++)
                    {
                        ItemInfo itemInfo = new ItemInfo { item = prop.id, num = 1, level = level + 1 };
                        list.Add(itemInfo);
                    }
                }
            }
        }
        else
        {
            // Skips equipped, expired, item 1 and config-less entries. EQUIP keeps only equipment,
            // TRIAL only trial, and OTHER drops equipment and herochip; CHIP skips this loop
            // entirely.
            if (tab == TabType.ALL || tab == TabType.TRIAL || tab == TabType.EQUIP || tab == TabType.OTHER)
            {
                for (int i = 0; i < package.Count; i++)
                {
                    ItemInfo itemInfo = package[i];
                    if (itemInfo.equipped != 0)
                        continue;
                    if (itemInfo.IsExpire())
                        continue;
                    if (itemInfo.item == 1)
                        continue;
                    var itemProp = Singleton<ItemConfig>.Instance.GetItemProperty(itemInfo.item);
                    if(itemProp == null)
                    {
                        continue;
                    }
                    if(tab == TabType.EQUIP && !itemProp.type.Equals("equipment"))
                    {
                        continue;
                    }
                    if(tab == TabType.TRIAL && !itemProp.type.Equals("trial"))
                    {
                        continue;
                    }
                    if (tab == TabType.OTHER && (itemProp.type.Equals("equipment") || itemProp.type.Equals("herochip")))
                    {
                        continue;
                    }
                    
                    list.Add(itemInfo);
                }
            }
            if (tab == TabType.ALL || tab == TabType.CHIP)
            {
                // Chips are not package entries: ALL and CHIP add one ItemInfo per hero with
                // chips, using the hero id as item and the chip count as num.
                foreach (var heroInfo in Singleton<PlayerData>.Instance.heroList)
                {
                    if (heroInfo.Value.chip <= 0)
                        continue;
                    ItemInfo itemInfo = new ItemInfo { item = heroInfo.Key, num = heroInfo.Value.chip };
                    list.Add(itemInfo);
                }
            }
        }
        // end handbook

        IconBase firstIcon = null;
        ItemInfo firstInfo = null;
        for (int i = 0; i < list.Count; i++)
        {
            var info = list[i];
            var cell = cell_container.GetObject();
            cell_container.MoveNext();
            cell.SetItemInfo(info);
            cell.isSelect = false;
            UIEventListener.Get(cell.gameObject).onClick = OnSelectItem;
            index_dic[cell] = info;
            // Cells fill rows left to right; with 4 columns, index 5 lands in row 1, column 1, at
            // offsetX + 120 and offsetY - 120.
            float y = offsetY - (i / column) * cellSize;
            float x = offsetX + (i % column) * cellSize;
            cell.transform.localPosition = new Vector3(x, y, 0);
            // The first cell is the default selection, but a cell whose id matches selectItem
            // replaces it.
            if (i == 0)
            {
                firstIcon = cell;
                firstInfo = info;
            }
            if (selectItem != null && selectItem.id == info.id)
            {
                firstIcon = cell;
                firstInfo = info;
            }
        }
        drag.width = column * (int)cellSize;
        // Rows round up: 9 items in 4 columns give 3 rows, 360 units.
        drag.height = Mathf.CeilToInt(list.Count/(float)column)* (int)cellSize;
        drag.transform.localPosition = new Vector3(offsetX, offsetY);

        cell_container.UnifyRest(null);

        // With an empty list nothing is selected, and the panel stays as RefreshInfo(null) left
        // it.
        if (firstInfo != null)
        {
            RefreshInfo(firstInfo);
        }
        if (firstIcon != null)
        {
            SetSelectIcon(firstIcon.transform);
        }
        scrollview.panel.ResetAnchors();
        scrollview.panel.UpdateAnchors();
        scrollview.ResetPosition();
    }

    /// <summary>
    /// Puts the packet code, wrapped in stars, into the HUD text and into a clipboard message whose
    /// total is bonus 0 times red_total. It then shows an alert whose confirm action passes the
    /// same message to MobileNative.ShareMessage.
    /// </summary>
    void ShareRedpacket(ItemInfo redpackInfo)
    {
        string desc = Localization.Get("redpacket-desc") + "\n" + string.Format("★{0}★", selectItem.code);
        HUD.instance.red_package_self = desc;
        int totalGlyphs = redpackInfo.GetBonusNum(0) * redpackInfo.red_total;
        string copyMsg = string.Format("{0}\n{1}", Localization.Format("redpacket-desc-copy", totalGlyphs, Singleton<PlayerData>.Instance.nickname), string.Format("★{0}★", selectItem.code));
        MobileNative.SetClipboard(copyMsg);
        Alert.Init(string.Format("{0}\n{1}", desc, Localization.Get("redpacket-share")), delegate
        {
            MobileNative.ShareMessage(copyMsg);
        });
    }

    #region OnClick
    /// <summary>
    /// Routes the use action by item number or type. Numbered items open selection or chest views;
    /// typed items open their own views or pages. Anything else asks for confirmation, then sends
    /// UseItem for one unit and rebuilds on success. Relies on selectItem being set.
    /// </summary>
    void OnClickUse()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Item 6 opens hero_view in HeroTop mode, and the chosen id returns through
        // SelectHeroOrTroopCallback.
        if(selectItem.item == 6)
        {
            ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(selectItem.item);
            hero_view.SetEnable(true, Localization.Get(prop.name), PackageSelectHero.Mode.HeroTop);
        }
        else if (selectItem.item == 30 || selectItem.item == 56)
        {
            // Refused when the player already owns every hero entity in Grid.enetityDic; the loop
            // stops at the first missing hero.
            bool own_all = true;
            foreach (var kvp in Grid.enetityDic)
            {
                if (!kvp.Value.IsHero())
                    continue;
                if (!Singleton<PlayerData>.Instance.HasHero(kvp.Key))
                {
                    own_all = false;
                    break;
                }
            }
            if(own_all)
            {
                Alert.Init(Localization.Get("own-hero-all"), null);
            }
            else
            {
                ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(selectItem.item);
                hero_view.SetEnable(true, Localization.Get(prop.name), PackageSelectHero.Mode.HeroExchange);
            }
        }
        else if (selectItem.item == 57)
        {
            // Same check for troops, except that entities marked hidden never count as missing.
            bool own_all = true;
            foreach (var kvp in Grid.enetityDic)
            {
                if (kvp.Value.IsHero())
                    continue;
                if (!Singleton<PlayerData>.Instance.HasTroop(kvp.Key) && kvp.Value.hidden != true)
                {
                    own_all = false;
                    break;
                }
            }
            if (own_all)
            {
                Alert.Init(Localization.Get("own-troop-all"), null);
            }
            else
            {
                ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(selectItem.item);
                hero_view.SetEnable(true, Localization.Get(prop.name), PackageSelectHero.Mode.TroopExchange);
            }
        }
        else if(selectItem.item == 12)
        {
            chest_view.Show(ChestCrasherWin.ChestOperation.ChestCrash);
        }
        else if (selectItem.item == 52)
        {
            chest_view.Show(ChestCrasherWin.ChestOperation.ChestKey);
        }
        else if (selectItem.type == "redpacket")
        {
            // Without a code, sending needs a guild, and server success returns from this page and
            // opens ClanPage; with a code the packet is shared instead.
            if(string.IsNullOrEmpty(selectItem.code))
            {
                if(Singleton<PlayerData>.Instance.guildId <= 0)
                {
                    var limit_level = (int)(ObscuredInt)Grid.GetGameConfig("guild_limit_level");
                     Alert.Init(Localization.Format("clan-redpacket-limit", limit_level), null);
                }
                else
                {
                    WebSocketClient.instance.RedPacket(selectItem.id, (bool b) =>
                    {
                        if (b)
                        {
                            MyPage.RootSwitchBack();
                            MyPage.RootSwitchTo("ClanPage");
                            return true;
                        }
                        return false;
                    });
                }
            }
            else
            {
                ShareRedpacket(selectItem);
            }
        }
        else if (selectItem.type == "chatpaint")
        {
            chat_paint_view.gameObject.SetActive(true);
        }
        else if (selectItem.type == "treasuremap")
        {
            // Blocked only when chestNum equals chestNumLimit.
            if (Singleton<PlayerData>.Instance.chestNum == Singleton<PlayerData>.Instance.chestNumLimit)
            {
                Alert.Init(Localization.Get("chest-full"), null);
            }
            else
            {
				WebSocketClient.instance.UseItem (selectItem.id, string.Empty, 1, delegate(bool b) {
					if (b)
					{
						RefreshScrollview (crtTab);
						return true;
					}
					return false;
				});
            }
        }
        else if (selectItem.type == "rename")
        {
            // Renaming goes through a purchase window, whose completion callback rebuilds the
            // grid.
            PurchaseWin.Init2(100010, Localization.Get("change-name"), "(rename)", 1, null, delegate
            {
                RefreshScrollview(crtTab);
            });
        }
        else if (selectItem.type == "eticket")
        {
            // Ticket types are not used here; they switch to TroopTabPage on the matching tab.
            var trooptab = MyPage.RootSwitchTo("TroopTabPage").GetComponent<TroopTabPage>();
            trooptab.SetCurTab(TroopTabPage.TabID.EQUIPMENT);
        }
        else if (selectItem.type == "gticket")
        {
            var trooptab = MyPage.RootSwitchTo("TroopTabPage").GetComponent<TroopTabPage>();
            trooptab.SetCurTab(TroopTabPage.TabID.GLYPHS);
        }
        else
        {
            Alert.Init(Localization.Get("item-confirm"), delegate
            {
                WebSocketClient.instance.UseItem(selectItem.id, string.Empty, 1, (bool b) =>
                {
                    if (b)
                    {
                        RefreshScrollview(crtTab);
                        return true;
                    }
                    return false;
                });
            });
        }
    }

    void OnBringToFront(Notification no)
    {
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
            return;
        string target = (string)no.GetInfo(0);
        if (target != gameObject.name)
            return;

        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnRefreshSelectItem);
    }

    void OnRefreshSelectItem(Notification no)
    {
        if (no.id != NotificationID.USE_ITEM_IN_SUBVIEW)
            return;

        // Ignored while nothing is selected, so a subview use rebuilds the grid only while an item
        // is shown.
        if (selectItem == null)
            return;

        RefreshScrollview(crtTab);
    }

    void OnClickSale()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Runs only after CheckSafetyCode calls back. Equipment price is sale times level (sale 10
        // at level 3 asks 30), and other items use sale as is. On success the selection is dropped
        // before rebuilding.
        Singleton<PlayerData>.Instance.CheckSafetyCode(()=> {
            ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(selectItem.item);
            var sale_value = prop.type.Equals("equipment") ? (int)prop.sale * selectItem.level : (int)prop.sale;
            Alert.Init(Localization.Format("confirm-sale", string.Format("(g){0}", sale_value)), delegate
            {
                WebSocketClient.instance.SaleItem(selectItem.id, 1, (bool b) =>
                {
                    if (b)
                    {
                        selectItem = null;
                        RefreshScrollview(crtTab);
                        return true;
                    }
                    return false;
                });
            });
        });
    }

    void OnClickDecompose()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Singleton<PlayerData>.Instance.CheckSafetyCode(() => {
            // Switching to EQUIP rebuilds that tab, which keeps selectItem and puts spr_selected
            // under its cell, so the marker's parent read below is the selected cell.
            if (crtTab != TabType.EQUIP)
            {
                tab_group.SetDefaultValue((int)TabType.EQUIP);
                OnSelectTab((int)TabType.EQUIP);
            }
            equip_decompose_list.Show();
            equip_decompose_list.AddItem(selectItem, spr_selected.transform.parent.GetComponent<SelectIcon>());
        });
    }

    void OnClickUpgrade()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        equip_upgrade_view.gameObject.SetActive(true);
        equip_upgrade_view.Initial(selectItem);
    }

    /// <summary>
    /// The selected item is used once on the chosen hero or troop, whose id is sent as a string,
    /// and the grid rebuilds on success.
    /// </summary>
    void SelectHeroOrTroopCallback(int heroId)
    {
        WebSocketClient.instance.UseItem(selectItem.id, heroId.ToString(), 1, (bool b) =>
        {
            if (b)
            {
                RefreshScrollview(crtTab);
                return true;
            }
            return false;
        });
    }

    void OnClickBack()
    {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        MyPage.RootSwitchBack();
    }

    void OnClickBook()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Toggling rebuilds the current tab in the new mode; opening the handbook also hides the
        // decompose list.
        showBook = !showBook;
        lbl_book.text = Localization.Get(showBook ? "btn-close" : "open") + "\n" + Localization.Get("handbook");
        if (showBook)
        {
            equip_decompose_list.Hide();
        }
        RefreshScrollview(crtTab);
    }
    #endregion

    /// <summary>
    /// Only cells in index_dic react. While the decompose list is open, a click adds the item to it
    /// instead of moving the selection.
    /// </summary>
    void OnSelectItem(GameObject go)
    {
        var cell = go.GetComponent<SelectIcon>();
        if (index_dic.ContainsKey(cell))
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            var info = index_dic[cell];
            if (equip_decompose_list.gameObject.activeSelf)
            {
                equip_decompose_list.AddItem(info, cell);
            }
            else
            {
                SetSelectIcon(go.transform);
                RefreshInfo(info);
            }
        }
    }

    void OnSelectTab(int tabID)
    {
        var tab = (TabType)tabID;
        // Clicking the current tab does nothing unless the handbook is open, in which case the tab
        // is rebuilt with the handbook closed. Any switch also cancels an open decompose list.
        if (crtTab == tab && !showBook)
            return;

        showBook = false;
        lbl_book.text = Localization.Get("open") + "\n" + Localization.Get("handbook");
        if (equip_decompose_list.gameObject.activeSelf)
        {
            equip_decompose_list.OnClickCancel();
        }
        RefreshScrollview(tab);
        crtTab = tab;
    }

    /// <summary>
    /// Parents the marker to the chosen cell at (-12, 12) so it follows that cell as the grid
    /// scrolls; null parks it, hidden, under the page.
    /// </summary>
    void SetSelectIcon(Transform p)
    {
        if(p == null)
        {
            spr_selected.transform.SetParent(transform);
            spr_selected.gameObject.SetActive(false);
        }
        else
        {
            spr_selected.transform.SetParent(p);
            spr_selected.transform.localPosition = new Vector3(-12, 12, 0);
            spr_selected.gameObject.SetActive(true);
        }
    }
}
