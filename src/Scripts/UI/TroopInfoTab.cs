/*
 * Detail tab for one troop, built on EntityInfoTab. RefreshInfo combines static and battle stats
 * with the player's usage records, then decides which buttons to show. An owned troop offers "use"
 * unless it is already selected. An unowned troop offers a free buy when the player holds a troop
 * card, or a paid buy when a shop product exists. It then fills a horizontal strip of related
 * troops from a pooled ListContainer and resizes the background depending on whether the skill
 * cell is active. The button handlers switch the parent page's state or start a purchase, and
 * panel depths react to VIEW_BRING_TO_FRONT only while the tab is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class TroopInfoTab : EntityInfoTab
{
    public UILabel resource_txt;
    public UILabel usestat_txt;
    public PropertyCell category_property;

    public UIScrollView scroll_view;
    public TroopIcon anti_icon;

    /// <summary>
    /// Pool of TroopIcon copies of anti_icon, reused on every refresh. It is built in Awake, or
    /// lazily in RefreshAntiTroop if still null.
    /// </summary>
    private ListContainer<TroopIcon> container;
    /// <summary>
    /// Panel whose depth OnViewBringToFront changes, together with the scroll view's panel.
    /// </summary>
    private UIPanel cur_panel;
    public UISprite spr_bg;
    public UIWidget wid_container_up;
    public UIWidget wid_container_down;
    public PropertyCell skill_property;
    public UISprite sprAdjust;

    protected override void Awake()
    {
        base.Awake();
        cur_panel = GetComponent<UIPanel>();
        if (container == null)
        {
            container = new ListContainer<TroopIcon>(anti_icon, true);
        }
        if (sprAdjust != null) {
            // Uses assignment rather than +=, so this is the only press handler on the adjust
            // sprite.
            UIEventListener.Get(sprAdjust.gameObject).onPress = OnPressAdjustIcon;
        }
    }

    protected override EnetityInfo GetBattleEntityInfo(int id)
    {
        return Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, id, 1);
    }

    void OnEnable()
    {
        // Subscribed on enable and removed on disable, so depth changes reach only an active tab
        // and no handler outlives it.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
    }

    public override void RefreshInfo(int troopID)
    {
        base.RefreshInfo(troopID);

        EnetityInfo ent_info = GetEntityInfo(troopID);
        EnetityInfo battle_info = GetBattleEntityInfo(troopID);
        // Ownership chooses the branch for the usage text and for every button below.
        bool inPlayerData = Singleton<PlayerData>.Instance.troopsInfo.ContainsKey(troopID);
        bool selected = Singleton<PlayerData>.Instance.IsTroopSelected(troopID);

        // The adjust marker shows only while Grid reports this troop as being in adjust.
        sprAdjust.gameObject.SetActive(Grid.InTroopAdjust(troopID));
        // The format receives cost, population and income, in that order.
        resource_txt.text = Localization.Format("trooptip-short",ent_info.cost,ent_info.population,ent_info.income);
        category_property.SetTroop(battle_info, ent_info);

        // Only a TroopDetailIcon receives the battle stats.
        if (icon is TroopDetailIcon)
            (icon as TroopDetailIcon).SetDetail(battle_info);

        if (usestat_txt != null)
        {
            if (inPlayerData)
            {
                usestat_txt.text = Localization.Get("use-total", true) + Singleton<PlayerData>.Instance.troopsInfo[troopID].total;
                usestat_txt.text += "\n";
                usestat_txt.text += Localization.Get("use-recent", true) + Singleton<PlayerData>.Instance.troopsInfo[troopID].recent_sum;
            }
            else
            {
                usestat_txt.text = string.Empty;
            }
        }
        
        if (inPlayerData)
        {
            btn_upgrade.gameObject.SetActive(false);
            // A troop already selected needs no "use" button.
            if (selected)
            {
                btn_select.gameObject.SetActive(false);
            }
            else
            {
                btn_select.normalSprite = "friends_btn_watch";
                btn_select.gameObject.SetActive(true);
                select_txt.text = Localization.Get("use", true);
                // Centres the select button horizontally and keeps its height.
                btn_select.transform.localPosition = new Vector3(0, btn_select.transform.localPosition.y, 0);
            }
        }
        else
        {
            ShopProductInfo productInfo = Grid.GetProductWithValueID("troop", troopID);
            // The card is checked before the product. A player holding a card sees the free buy on
            // btn_select, and the gold price on btn_upgrade appears only without a card.
            if (Singleton<PlayerData>.Instance.GetItemNum(ItemID.TroopsCard) > 0)
            {
                btn_select.gameObject.SetActive(true);
                select_txt.text = string.Format("{0}\n{1}", Localization.Get("free", true), Localization.Get("btn-buy", true));
                btn_upgrade.gameObject.SetActive(false);
            }
            else if (productInfo != null)
            {
                CurrencyData cost = productInfo.currency;
                btn_upgrade.gameObject.SetActive(true);
                upgrade_txt.text = string.Format("(g){0}\n{1}", cost.num, Localization.Get("btn-buy", true));

                btn_select.gameObject.SetActive(false);
            }
            else
            {
                // Not owned, no card and no product: both buttons are hidden.
                btn_upgrade.gameObject.SetActive(false);
                btn_select.gameObject.SetActive(false);
            }
        }
        
        RefreshAntiTroop();
        RefreshSize();
    }

    void RefreshSize()
    {
        // The layout depends on whether the skill cell is active.
        bool skillOn = skill_property.gameObject.activeSelf;
        
        if (skillOn)
        {
            // Height beyond 40 on the skill title grows the layout. For a title height of 80,
            // extend is 40, giving a background of 606, an upper container at y 14, a lower one at
            // -213 and a cell of 94. Titles of 40 or less give 566, -6, -193 and 54.
            float extend = Mathf.Max(skill_property.title_lbl.height - 40, 0);
            spr_bg.height = 566 + (int)extend;

            Vector3 p1 = wid_container_up.transform.localPosition;
            p1.y = extend * 0.5f - 6f;

            Vector3 p2 = wid_container_down.transform.localPosition;
            p2.y = -193 - extend * 0.5f;

            wid_container_up.transform.localPosition = p1;
            wid_container_down.transform.localPosition = p2;

            var trans = skill_property.transform.Find("cell_bg");
            var spr2 = trans.GetComponent<UISprite>();

            spr2.height = 54 + (int)extend;
        }
        else
        {
            // Fixed layout when there is no skill cell.
            spr_bg.height = 526;

            Vector3 p1 = wid_container_up.transform.localPosition;
            p1.y = -32;

            Vector3 p2 = wid_container_down.transform.localPosition;
            p2.y = -174;

            wid_container_up.transform.localPosition = p1;
            wid_container_down.transform.localPosition = p2;
        }
    }

    void RefreshAntiTroop()
    {
        if(container == null){
            container = new ListContainer<TroopIcon>(anti_icon, true);
        }
        // Rewinds the pool so icons from the previous troop are reused from the start.
        container.Reset();

        float posx = 0f;
        float posy = 0f;
        float posxstep = 50f;

        List<int> list = GetAntiTroopList(crt_id);
        for (int i = 0; i < list.Count; i++)
        {
            TroopIcon icon = container.GetObject();
            container.MoveNext();

            // Strip icons are always shown enabled, that is, white.
            icon.SetTroopID(list[i], true);
            // Moves the icon's sprite rather than its root, 50 units apart, so the third icon sits
            // at x 100.
            icon.spr_icon.transform.localPosition = new Vector3(posx, posy, 0);
            posx += posxstep;
        }

        // Applies MoveAway to the pooled icons not used this time, which hides leftovers from a
        // longer earlier list.
        container.UnifyRest(MoveAway);

        // Scrolls the strip back to its start after its content changes.
        scroll_view.ResetPosition();
    }

    void MoveAway(MonoBehaviour unused){
        unused.gameObject.SetActive(false);
    }

    protected override void OnClickSelect()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        bool contains = Singleton<PlayerData>.Instance.troopsInfo.ContainsKey(crt_id);
        if (contains)
        {
            // From Normal, this notifies, enters SwitchTroop and closes the view. From any other
            // state, it returns to Normal and leaves the view open.
            if (parent_page.crtState == TroopArrayTab.State.Normal)
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.TRY_TO_CHANGE_TROOP);
                parent_page.SetState(TroopArrayTab.State.SwitchTroop);
                CloseView();
            }
            else
            {
                parent_page.SetState(TroopArrayTab.State.Normal);
            }
        }
        else
        {
            ShopProductInfo productInfo = Grid.GetProductWithValueID("troop", crt_id);
            // A troop with no shop product cannot be bought here, so the click does nothing.
            if (productInfo == null)
                return;
            int product_id = productInfo.id;

            // Only the troop card path is handled here. Without a card, the click does nothing.
            if (Singleton<PlayerData>.Instance.GetItemNum(ItemID.TroopsCard) > 0)
            {
                WebSocketClient.instance.Purchase(product_id, "(c)", (s) =>
                {
                    if (s)
                    {
                        // OnPurchaseFinished runs only when the purchase callback reports success.
                        OnPurchaseFinished();
                        return true;
                    }
                    return false;
                });
            }
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
        // CLOSE_TROOP_INFO is sent after the base close has run.
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.CLOSE_TROOP_INFO);
    }

    protected override void OnClickUpgrade()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        bool contains = Singleton<PlayerData>.Instance.troopsInfo.ContainsKey(crt_id);
        if (!contains)
        {
            ShopProductInfo productInfo = Grid.GetProductWithValueID("troop", crt_id);

            // Opens the purchase with the gold currency string, then sends TRY_TO_BUY_TROOP right
            // away, before the purchase completes.
            ShowPurchase(productInfo, "(g)");

            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TRY_TO_BUY_TROOP);
        }
    }

    void ShowPurchase(ShopProductInfo product, string currency)
    {
        // The product's value holds the troop ID, which is compared with the check-in reward
        // troop.
        int troopID = product.value;

        int checkInDay = -1;
        int checkInTroopID = Grid.GetCheckInRewardTroop(out checkInDay);

        // If this troop is also the check-in reward, an alert naming the day is shown first, and
        // the purchase window opens only from the alert's callback.
        if (troopID == checkInTroopID)
        {
            Alert.Init(Localization.Format("hint-rewarded-by-checkin", checkInDay), () =>
            {
                PurchaseWin.Init(product.id, OnPurchaseFinished, currency);
            });
        }
        else
        {
            PurchaseWin.Init(product.id, OnPurchaseFinished, currency);
        }
    }

    /// <summary>
    /// Returns non-hero troops whose antiType equals a number mapped from this troop's antiType,
    /// with population within 1 after both sides are capped at 3. Missing troops, and those of type
    /// INVALID or SKILL, give an empty list. Troops with the same capped population come first. For
    /// a population-2 troop, population-2 matches lead, followed by population 1, 3 and higher
    /// matches in scan order.
    /// </summary>
    public static List<int> GetAntiTroopList(int troopID)
    {
        List<int> results = new List<int>();
        EnetityInfo troop = Grid.GetEnetityInfoByID(troopID);
        if (troop == null)
            return results;

        if (troop.antiType == WeaponUnityType.INVALID || troop.antiType == WeaponUnityType.SKILL)
            return results;

        int antiType = 0;
        int crtPopu = troop.population;
        crtPopu = crtPopu > 3 ? 3 : crtPopu;

        // ARCHER maps to 2, TANK to 3, ASSASSIN to 4 and INFANTRY to 1. Any other type leaves 0.
        if (troop.antiType == WeaponUnityType.ARCHER)
            antiType = 2;
        else if (troop.antiType == WeaponUnityType.TANK)
            antiType = 3;
        else if (troop.antiType == WeaponUnityType.ASSASSIN)
            antiType = 4;
        else if (troop.antiType == WeaponUnityType.INFANTRY)
            antiType = 1;

        int sameCount = 0;

        foreach (EnetityInfo info in Grid.eneityInfos)
        {
            if (info.id == troopID)
                continue;

            // Compares the candidate's enum cast to int, so the match depends on the enum's
            // numeric values.
            if ((int)info.antiType != antiType)
                continue;

            if (info.IsHero())
                continue;

            // A population of 5 counts as 3, so it matches troops of population 2 or more.
            int popu = info.population > 3 ? 3 : info.population;
            if ((int)Mathf.Abs(crtPopu - popu) > 1)
                continue;

            //if population is the same, put these in the front
            if (crtPopu == popu)
            {
                // Inserting at sameCount keeps the equal-population entries in scan order ahead of
                // the others. With a current population of 2 and a scan order of A (1), B (2), C
                // (2), the result is B, C, A.
                results.Insert(sameCount, info.id);
                sameCount++;
            }
            else
            {
                results.Add(info.id);
            }
        }

        return results;
    }

    /// <summary>
    /// Same filter and ordering as GetAntiTroopList, but with a different mapping: ARCHER to 4,
    /// TANK to 1, ASSASSIN to 2 and INFANTRY to 3.
    /// </summary>
    public static List<int> GetAntiByTroopList(int troopID)
    {
        List<int> results = new List<int>();
        EnetityInfo troop = Grid.GetEnetityInfoByID(troopID);
        if (troop == null)
            return results;

        if (troop.antiType == WeaponUnityType.INVALID || troop.antiType == WeaponUnityType.SKILL)
            return results;

        int antiType = 0;
        int crtPopu = troop.population;
        crtPopu = crtPopu > 3 ? 3 : crtPopu;

        if (troop.antiType == WeaponUnityType.ARCHER)
            antiType = 4;
        else if (troop.antiType == WeaponUnityType.TANK)
            antiType = 1;
        else if (troop.antiType == WeaponUnityType.ASSASSIN)
            antiType = 2;
        else if (troop.antiType == WeaponUnityType.INFANTRY)
            antiType = 3;

        int sameCount = 0;

        foreach (EnetityInfo info in Grid.eneityInfos)
        {
            if (info.id == troopID)
                continue;

            if ((int)info.antiType != antiType)
                continue;

            if (info.IsHero())
                continue;

            int popu = info.population > 3 ? 3 : info.population;
            if ((int)Mathf.Abs(crtPopu - popu) > 1)
                continue;

            //if population is the same, put these in the front
            if (crtPopu == popu)
            {
                results.Insert(sameCount, info.id);
                sameCount++;
            }
            else
            {
                results.Add(info.id);
            }
        }

        return results;
    }

    void OnViewBringToFront(Notification no)
    {
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
            return;

        // Slot 0 holds the name of the view brought to front. "ShopWin" drops this tab to depths
        // 25 and 28, and anything else raises it to 41 and 42. Either way, the scroll panel stays
        // above the tab's own panel.
        string receipt = (string)no.GetInfo(0);
        if (receipt.Equals("ShopWin"))
        {
            cur_panel.depth = 25;
            scroll_view.panel.depth = 28;
        }
        else
        {
            cur_panel.depth = 41;
            scroll_view.panel.depth = 42;
        }
    }

    void OnPressAdjustIcon(GameObject go, bool press) {
        // Presses are ignored once the troop is no longer in adjust.
        if (!Grid.InTroopAdjust(CrtID))
            return;

        if (press) {
            // Press shows the expiry popup at the pressed object, and release removes it.
            var root = MyPage.RootPopUp("ItemInfoWin");
            var item = root.GetComponent<ItemInfoPopup>();
            if (item != null) {
                item.Init(Localization.Get("balance-tweak", true), MyUtils.AdjustExpireFormat(Grid.GetAdjustExpire(CrtID)), go.transform.position, false);
            }
        }
        else {
            MyPage.RootPopDown("ItemInfoWin");
        }
    }
}
