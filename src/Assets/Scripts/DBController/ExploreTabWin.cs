/*
 * Shows three explore buttons whose labels carry prices from the explore config, and turns a click
 * into either a server explore request or a purchase window. RefreshView fills the price
 * dictionaries and the cached ticket flag, and the click handlers read them back, so RefreshView
 * must have run before any button is pressed. Refresh adds the bring-to-front listener and OnHide
 * removes it; that listener decides whether the decorative particle is visible. Button 1 spends an
 * equipment ticket when one is held, and button 3 skips payment while the player has a free
 * explore.
 */
using UnityEngine;

public class ExploreTabWin : TabSubviewBase
{
    public UIButton btn_explore_1;
    public UIButton btn_explore_2;
    public UIButton btn_explore_3;
    public ParticleVector particle;
    public UITexture big_icon;

    /// <summary>
    /// Each label is the first child of its button and is fetched in Awake; lbl_explore_2 stays
    /// null when btn_explore_2 is not assigned.
    /// </summary>
    UILabel lbl_explore_1;
    UILabel lbl_explore_2;
    UILabel lbl_explore_3;

    /// <summary>
    /// Button number (1 to 3) of the last click; SelectHeroCallback reads it to pick the price
    /// entry.
    /// </summary>
    int id;
    /// <summary>
    /// Cached in RefreshView so that a click on button 1 takes the same path as the label that was
    /// drawn.
    /// </summary>
    bool hasEquipmentTicket;

    /// <summary>
    /// Both dictionaries are keyed by explore config id and rebuilt on every RefreshView;
    /// SelectHeroCallback looks them up by id, so an id with no config entry throws
    /// KeyNotFoundException.
    /// </summary>
    System.Collections.Generic.Dictionary<int, string> priceTypeDic = new System.Collections.Generic.Dictionary<int, string>();
    System.Collections.Generic.Dictionary<int, int> priceDic = new System.Collections.Generic.Dictionary<int, int>();

    void Awake()
    {
        btn_explore_1.onClick.Clear();
        btn_explore_1.onClick.Add(new EventDelegate(OnClickExplore1));
        lbl_explore_1 = btn_explore_1.transform.GetChild(0).GetComponent<UILabel>();

        // The second button is optional, and every use of it or its label checks for null.
        if (btn_explore_2 != null)
        {
            btn_explore_2.onClick.Clear();
            btn_explore_2.onClick.Add(new EventDelegate(OnClickExplore2));
            lbl_explore_2 = btn_explore_2.transform.GetChild(0).GetComponent<UILabel>();
        }

        btn_explore_3.onClick.Clear();
        btn_explore_3.onClick.Add(new EventDelegate(OnClickExplore3));
        lbl_explore_3 = btn_explore_3.transform.GetChild(0).GetComponent<UILabel>();
    }

    public override void Refresh()
    {
        RefreshView();
        // The particle is switched on and played first, then its active state is set to the
        // opposite of the tutorial flag, so it stays hidden during the tutorial.
        particle.gameObject.SetActive(true);
        particle.Play();
        particle.gameObject.SetActive(!TutorialManager.Instance.InTutorial);
        MyPage.ReplaceSubview("TroopTabPage", "ExploreTabWin");
        NotificationCenter.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnNotification);
    }

    void RefreshView()
    {
        priceTypeDic.Clear();
        priceDic.Clear();
        hasEquipmentTicket = PlayerData.Instance.GetItemNum(ItemID.EquipmentTicket) > 0;
        var config = Grid.GetExploreConfig();
        string priceType = string.Empty;
        int priceNum = 0;

        // For each config entry, the currency category picks the price prefix. An item currency
        // shows its font glyph in parentheses when one is set, and otherwise its localized name;
        // an unmatched category leaves the prefix empty. Example: gold with num 100 gives "(g)"
        // and 100, drawn as "(g)100" above the explore-num line.
        foreach (var item in config)
        {
            priceType = string.Empty;
            if (item.currency.category == CurrencyData.Type.item)
            {
                var itemInfo = ItemConfig.Instance.GetItemProperty(item.currency.id);
                if (!string.IsNullOrEmpty(itemInfo.font))
                {
                    priceType = string.Format("({0})",itemInfo.font);
                }
                else
                {
                    priceType = Localization.Get(itemInfo.name);
                }
            }
            else if (item.currency.category == CurrencyData.Type.gold)
            {
                priceType = "(g)";
            }
            else if (item.currency.category == CurrencyData.Type.stone)
            {
                priceType = "(stone)";
            }
            else if (item.currency.category == CurrencyData.Type.crystal)
            {
                priceType = "(c)";
            }
            priceNum = item.currency.num;

            if (priceType.StartsWith("item"))
            {
                var itemId = item.id;
                var itemInfo = ItemConfig.Instance.GetItemProperty(itemId);
                if (!string.IsNullOrEmpty(itemInfo.font))
                {
                    priceType = string.Format("({0})", itemInfo.font);
                }
                else
                {
                    priceType = Localization.Get(itemInfo.name);
                }
            }

            // The prefix and price are stored for every config id, not only ids 1 to 3, so the
            // purchase path can read them later.
            priceTypeDic[item.id] = priceType;
            priceDic[item.id] = priceNum;

            if (item.id == 1)
            {
                // With a ticket, the label advertises item 53 and a free explore instead of the
                // price.
                if (hasEquipmentTicket)
                {
                    var itemEquData = ItemConfig.Instance.GetItemProperty(53);
                    lbl_explore_1.text = string.Format("{0} {1}\n{2}", Localization.Get("use"), Localization.Get(itemEquData.name), Localization.Get("free")+Localization.Format("explore-num", item.num));
                }
                else
                {
                    lbl_explore_1.text = string.Format("{0}{1}\n{2}", priceType, priceNum, Localization.Format("explore-num", item.num));
                }
            }
            else if(item.id == 2)
            {
                if (lbl_explore_2 != null)
                {
                    lbl_explore_2.text = string.Format("{0}{1}\n{2}\n{3}", priceType, priceNum, Localization.Format("explore-num", item.num), Localization.Get("explore-desc"));
                }
            }
            else if (item.id == 3)
            {
                // This free-explore check matches the one in SelectHeroCallback, so the label and
                // the click agree.
                if (PlayerData.Instance.HasFreeExplore())
                {
                    lbl_explore_3.text = string.Format("{0}\n{1}", Localization.Get("free"), Localization.Format("explore-num", item.num));
                }
                else
                {
                    lbl_explore_3.text = string.Format("{0}{1}\n{2}", priceType, priceNum, Localization.Format("explore-num", item.num));
                }
            }
        }
    }

    void OnClickExplore1()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        id = 1;
        particle.gameObject.SetActive(false);

        // Ticket path: after the notify, a confirmation alert shows one unit of item 53. On
        // confirm, the server Explore call is sent with 4 as its first argument, and the labels
        // are redrawn only when the callback reports success. The callback returns the same flag
        // it received.
        if (hasEquipmentTicket)
        {
            NotificationCenter.Instance.Notify(NotificationID.TRY_TO_USE_EQUIPMENT_TICKET);
            var itemInfo = new ItemInfo();
            itemInfo.item = 53;
            itemInfo.num = 1;
            Alert.Init(Localization.Get("hint-use-ticket"), () =>
            {
                WebSocketClient.instance.Explore(4, false, (bool b) =>
                {
                    if (b)
                    {
                        RefreshView();
                    }
                    return b;
                });
            }, null, 0, itemInfo);
        }
        else
        {
            SelectHeroCallback(1001);
        }
    }

    void OnClickExplore2()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        id = 2;
        particle.gameObject.SetActive(false);
        SelectHeroCallback(1001);
    }

    void OnClickExplore3()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        id = 3;
        particle.gameObject.SetActive(false);
        SelectHeroCallback(1001);
    }

    void SelectHeroCallback(int heroId)
    {
        // A free explore on button 3 goes straight to the server without opening the purchase
        // window.
        if (id == 3 && PlayerData.Instance.HasFreeExplore())
        {
            WebSocketClient.instance.Explore(id, false, (bool b) =>
            {
                if (b)
                {
                    RefreshView();
                }
                return b;
            });
            return;
        }

        string priceType = priceTypeDic[id];
        int price = priceDic[id];
        ExploreConfig conf = Grid.GetExploreConfig(id);
        
        // For this prefix the essence count is checked first; if there is too little essence, an
        // alert is shown and the method stops before the purchase window opens.
        if (priceType.Equals("(s)"))
        {
            int have = PlayerData.Instance.GetItemNum(ItemID.Essence);
            if (have < price)
            {
                Alert.Init(Localization.Get("not-enough-item"), null, null);
                return;
            }
        }

        // The purchase window receives the explore count text from the config entry, the stored
        // prefix and price, and the button id.
        PurchaseWin.Init2(12, Localization.Format("explore-num", conf.num), priceType, price, id);
    }

    public override void OnHide()
    {
        base.OnHide();
        particle.gameObject.SetActive(false);
        NotificationCenter.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnNotification);
    }

    void OnNotification(Notification no)
    {
        // The particle is shown only when the front subview is TroopTabPage and the front view is
        // not "Formation", the name FormationPan registers when it opens; the tutorial still keeps
        // it hidden. Info slot 0 holds the subview name and slot 1 the view name.
        if (no.id == NotificationID.VIEW_BRING_TO_FRONT)
        {
            string subviewName = no.GetInfo(0) as string;
            string viewName = no.GetInfo(1) as string;
            if (subviewName.Equals("TroopTabPage") && !viewName.Equals("Formation"))
            {
                particle.gameObject.SetActive(true && !TutorialManager.Instance.InTutorial);
            }
            else
            {
                particle.gameObject.SetActive(false);
            }
        }
    }

    public void OnLeavePage()
    {
        // Replaces the big icon's texture with Unity's built-in black texture when the page is
        // left.
        big_icon.mainTexture = Texture2D.blackTexture;
    }
}
