/*
 * Drives the glyph tab. It lays out the seats of the first glyph formation from PlayerData, shows
 * the free-explore counter and countdown, and labels the three explore buttons with their price.
 * Refresh registers notification listeners that re-run RefreshGlyphs or RefreshExpore, and
 * OnDisable removes them, so the tab only reacts while it is shown. Update polls the countdown
 * every frame and calls RefreshExpore once the wait has run out. Each seat's drag callbacks come
 * back here: a floating tempCell icon follows the drag, and a drop asks the server to swap two
 * seats.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class GlyphsTab : TabSubviewBase
{

    public UILabel explore_num;
    public UILabel explore_cd;
    public UILabel explore_1;
    public UILabel explore_10;
    public UILabel explore_10_ex;
    public UIButton btn_explore_1;
    public UIButton btn_explore_10;
    public UIButton btn_explore_10_ex;
    public UIButton btn_bag;
    public UIButton btn_compose;
    public GlyphsBagWin glyphsBagWin;

    /// <summary>
    /// Set only by RefreshExpore. It is true when free explores remain and the cooldown since the
    /// last free one has passed, and it decides whether the single explore button sends a free
    /// request.
    /// </summary>
    private bool hasFreeExplore;

    public GlyphsSeat[] seat_list ;
    public GlyphsTips glyphs_tips;

    /// <summary>
    /// Cached by RefreshExpore from item counts; when it is set, the matching ten-explore button
    /// spends a ticket instead of opening a purchase.
    /// </summary>
    private bool has10Ticket;
    private bool has10exTicket;

    /// <summary>
    /// Floating icon shown while a seat is dragged and hidden again when the drag ends.
    /// </summary>
    public IconBase tempCell;

    void Awake()
    {
        // The ten-explore buttons map to explore config ids 7 and 8 through OnClickExplore3 and
        // OnClickExplore4; the single explore uses id 5.
        btn_explore_1.onClick.Add(new EventDelegate(OnClickExplore1));
        btn_explore_10.onClick.Add(new EventDelegate(OnClickExplore3));
        btn_explore_10_ex.onClick.Add(new EventDelegate(OnClickExplore4));
        btn_bag.onClick.Add(new EventDelegate(OnClickBag));
        btn_compose.onClick.Add(new EventDelegate(OnClickCompose));

        // Every seat reports its drags back to this tab, so swaps for all seats are handled in one
        // place.
        for (int i = 0; i < seat_list.Length; i++)
        {
            seat_list[i].OnSwap = OnSwap;
            seat_list[i].OnMouseUp = OnMouseUp;
            seat_list[i].OnMouseDown = OnMouseDown;
            seat_list[i].OnMouseMove = OnMouseMove;
            seat_list[i].glyphsBagWin = glyphsBagWin;
        }
        // Unsubscribed in OnDestroy, not OnDisable; while the tab is inactive the
        // activeInHierarchy check simply skips the redraw.
        Localization.onLocalize += OnLocalize;
    }

    void OnLocalize()
    {
        if (gameObject.activeInHierarchy)
        {
            RefreshGlyphs();
            RefreshExpore();
        }
    }

    /// <summary>
    /// Recomputes the countdown text every frame. With free explores left, it counts down to
    /// exploreFreeAt plus free_explore_cd minutes on server time; with none left, it counts to the
    /// next local midnight. Example: a cooldown of 30, a last free explore at 12:00 and a server
    /// time of 12:10 give 20 minutes, shown through minute-second as 20 and 0.
    /// </summary>
    void Update()
    {
        string cdTime = string.Empty;
        TimeSpan duration;
        if (Singleton<PlayerData>.Instance.exploreNum > 0)
        {
            DateTime exploreFreeAt = Singleton<PlayerData>.Instance.exploreFreeAt;
            int cd = (int)Grid.GetGameConfig("free_explore_cd");
            duration = exploreFreeAt.AddMinutes(cd) - Singleton<ServerData>.Instance.Now;
        }
        else
        {
            //离明天还有多久
            duration = Singleton<ServerData>.Instance.LocalNow.Date.AddDays(1) - Singleton<ServerData>.Instance.LocalNow;
        }

        // A positive duration means the wait is still running, so the method returns before
        // RefreshExpore. The largest non-zero unit among hours, minutes and seconds picks the
        // format.
        if (duration.TotalSeconds > 0)
        {
            if (duration.Hours > 0)
            {
                cdTime = Localization.Format("hour-minute", duration.Hours, duration.Minutes);
            }
            else if (duration.Minutes > 0)
            {
                cdTime = Localization.Format("minute-second", duration.Minutes, duration.Seconds);
            }
            else
            {
                cdTime = Localization.Format("second", duration.Seconds);
            }
            explore_cd.text = Localization.Format("next-free-explore-time", cdTime);
            return;
        }
        else
        {
            explore_cd.text = string.Empty;
        }

        // Reached only once the wait is over. RefreshExpore sets hasFreeExplore when a free
        // explore is due, and that stops this call from repeating every frame.
        if (!hasFreeExplore)
        {
            RefreshExpore();
        }
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so they exist only while the tab is
    /// shown.
    /// </summary>
    public override void Refresh()
    {
        MyPage.ReplaceSubview("TroopTabPage", "GlyphsTab");
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_SEAT, OnOpenSeat);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_SELECT, OnSelectGlyphs);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_EXPLORE, OnExplore);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_CHANGE, OnGlyphsChanged);

        RefreshGlyphs();
        RefreshExpore();
    }

    void OnDisable()
    {
        // Closes any open glyph tips so they do not linger when the tab is shown again.
        glyphs_tips.gameObject.SetActive(false);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_SEAT, OnOpenSeat);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_SELECT, OnSelectGlyphs);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_EXPLORE, OnExplore);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_CHANGE, OnGlyphsChanged);
    }

    void OnDestroy()
    {
        Localization.onLocalize -= OnLocalize;
    }

    private void MoveAway(MonoBehaviour unused)
    {
        unused.gameObject.SetActive(false);
    }

    private void OnSelectGlyphs(Notification no)
    {
        RefreshGlyphs();
    }

    private void OnOpenSeat(Notification no)
    {
        RefreshGlyphs();
    }

    private void OnExplore(Notification no)
    {
        RefreshExpore();
    }

    private void OnGlyphsChanged(Notification no)
    {
        RefreshGlyphs();
    }

    /// <summary>
    /// Binds each seat to formation 0. Seats beyond the formation length are hidden. A seat whose
    /// glyphsSeat flag is positive shows the stored id; otherwise it is locked, and only the first
    /// locked seat is marked as the one that can be bought. Example: glyphsSeat 1,1,0,0 over four
    /// slots gives two glyph seats, seat 2 purchasable and seat 3 plainly locked.
    /// </summary>
    public void RefreshGlyphs()
    {
        bool isPreemption = false;
        List<ObscuredInt> playerForm = Singleton<PlayerData>.Instance.glyphsList[0];
        for (int i = 0; i < seat_list.Length; i++)
        {
            // Index is set before Initial because GlyphsSeat.Initial looks up its seat config by
            // index.
            seat_list[i].glyphs_tips = glyphs_tips;
            seat_list[i].index = i;

            if (i >= playerForm.Count)
            {
                seat_list[i].gameObject.SetActive(false);
                continue;
            }

            seat_list[i].gameObject.SetActive(true);
            if (Singleton<PlayerData>.Instance.glyphsSeat[i] > 0)
            {
                seat_list[i].Initial(playerForm[i]);
            }
            else
            {
                // !isPreemption is true only for the first locked seat the loop meets.
                seat_list[i].Initial(-1, !isPreemption);
                isPreemption = true;
            }
        }
    }

    public void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        MyPage.RootSwitchBack();
    }

    public void OnClickBag()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        GlyphsBagWin.state = GlyphsBagWin.BagState.Bag;
        glyphsBagWin.gameObject.SetActive(true);
    }

    public void OnClickCompose()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        GlyphsBagWin.state = GlyphsBagWin.BagState.Compose;
        glyphsBagWin.gameObject.SetActive(true);
    }

    /// <summary>
    /// A free explore sends id 5 straight to the server; otherwise Explore(5) takes the paid path.
    /// </summary>
    public void OnClickExplore1()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (hasFreeExplore)
        {
            Explore(5, true);
            return;
        }

        Explore(5);
    }

    public void OnClickExplore3()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Explore(7);
    }
    public void OnClickExplore4()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Explore(8);
    }

    /// <summary>
    /// Asks the player to confirm spending one ticket, showing item 55 for explore id 9 and item 54
    /// for any other id. It then sends the explore with its free flag false and refreshes the
    /// buttons on success, because ticket counts have changed.
    /// </summary>
    private void UseTicket(int exploreID)
    {
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TRY_TO_USE_GLYPHS_TICKET);
        ItemInfo item = new ItemInfo();
        item.item = exploreID == 9 ? 55 : 54;
        item.num = 1;
        Alert.Init(Localization.Get("hint-use-ticket"), () =>
        {
            WebSocketClient.instance.Explore(exploreID, false,
                s =>
                {
                    if (s)
                    {
                        RefreshExpore();
                    }
                    return s;
                }
                );
        }, null, 0, item);
    }

    /// <summary>
    /// Paid explores never reach the server from here. Ids 7 and 8 use a ticket when one is held;
    /// otherwise the config currency picks the purchase window, opened with the config cost and id.
    /// A currency other than crystal, stone or gold opens nothing. Only the free path calls
    /// WebSocketClient.Explore directly.
    /// </summary>
    private void Explore(int id, bool isFree = false)
    {
        ExploreConfig config = Grid.GetExploreConfig(id);
        if (!isFree)
        {
            if (id == 7 && has10Ticket)
            {
                UseTicket(9);
            }
            else if (id == 8 && has10exTicket)
            {
                UseTicket(10);
            }
            else if (config.currency.category == CurrencyData.Type.crystal)
            {
                PurchaseWin.Init2(12, Localization.Format("explore-num", config.num), "(c)", config.currency.num, id);
            }
            else if (config.currency.category == CurrencyData.Type.stone)
            {
                PurchaseWin.Init2(12, Localization.Format("explore-num", config.num), "(stone)",
                    config.currency.num, id);
            }
            else if (config.currency.category == CurrencyData.Type.gold)
            {
                PurchaseWin.Init2(12, Localization.Format("explore-num", config.num), "(g)",
                    config.currency.num, id);
            }
            return;
        }

        // On success the loot and confirm sounds play and the labels are redrawn, which also
        // recomputes hasFreeExplore for the next click.
        WebSocketClient.instance.Explore(id, true,
                s =>
                {
                    if (s)
                    {
                        if (isFree)
                        {
                            SoundManager.PlaySFX("Sounds/sfx/battle_loot");
                        }
                        SoundManager.PlaySFX("Sounds/sfx/decide");
                        RefreshExpore();
                    }
                    return s;
                }
                );
    }

    /// <summary>
    /// Rebuilds the counter and all three button labels. It also recomputes hasFreeExplore,
    /// has10Ticket and has10exTicket, which the click handlers read. The cap is free_explore_max
    /// plus one with the VIP right, so a max of 5 with 3 explores left shows "  3/6".
    /// </summary>
    public void RefreshExpore()
    {
        int max = (int)Grid.GetGameConfig("free_explore_max");
        if (Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.glyphs_explore))
        {
            max++;
        }
        explore_num.text = Localization.Format("explore-free-times", string.Format("  {0}/{1}", Singleton<PlayerData>.Instance.exploreNum, max));

        ExploreConfig explore1 = Grid.GetExploreConfig(5);
        ExploreConfig explore3 = Grid.GetExploreConfig(7);
        ExploreConfig explore4 = Grid.GetExploreConfig(8);

        hasFreeExplore = false;
        if (Singleton<PlayerData>.Instance.exploreNum > 0)
        {
            // A default exploreFreeAt means no cooldown is running, so a free explore is available
            // at once.
            if (Singleton<PlayerData>.Instance.exploreFreeAt == default(DateTime))
            {
                hasFreeExplore = true;
            }
            else
            {
                DateTime exploreFreeAt = Singleton<PlayerData>.Instance.exploreFreeAt;
                int cd = (int)Grid.GetGameConfig("free_explore_cd");
                if (exploreFreeAt.AddMinutes(cd) < Singleton<ServerData>.Instance.Now)
                {
                    hasFreeExplore = true;
                }
            }
        }

        if (hasFreeExplore)
        {
            explore_1.text = Localization.Get("free") + Localization.Format("explore-num", 1);
        }
        else if (explore1.currency.category == CurrencyData.Type.crystal)
        {
            explore_1.text = string.Format("(c){0}\n{1}",  explore1.currency.num, Localization.Format("explore-num", explore1.num));
        }
        else if (explore1.currency.category == CurrencyData.Type.stone)
        {
            explore_1.text = string.Format("(stone){0}\n{1}", explore1.currency.num, Localization.Format("explore-num", explore1.num));
        }
        else if (explore1.currency.category == CurrencyData.Type.gold)
        {
            explore_1.text = string.Format("(g){0}\n{1}", explore1.currency.num, Localization.Format("explore-num", explore1.num));
        }

        // The ticket flags are refreshed before the labels so that each label and the next click
        // agree.
        has10Ticket = Singleton<PlayerData>.Instance.GetItemNum(ItemID.GlyphsTicket) > 0;
        has10exTicket = Singleton<PlayerData>.Instance.GetItemNum(ItemID.GlyphsTicketEx) > 0;

        // The ten-explore ticket label reads its name from item 55, and the ex label reads its
        // name from item 54.
        if (has10Ticket)
        {
            ItemProperty itemPro = Singleton<ItemConfig>.Instance.GetItemProperty(55);
            explore_10.text = string.Format("{0} {1}\n{2}", Localization.Get("use"), Localization.Get(itemPro.name), Localization.Get("free") + Localization.Format("explore-num", 10));
        }
        else if (explore3.currency.category == CurrencyData.Type.crystal)
        {
            explore_10.text = string.Format("(c){0}\n{1}", explore3.currency.num, Localization.Format("explore-num", explore3.num));
        }
        else if (explore3.currency.category == CurrencyData.Type.stone)
        {
            explore_10.text = string.Format("(stone){0}\n{1}", explore3.currency.num, Localization.Format("explore-num", explore3.num));
        }
        else if (explore3.currency.category == CurrencyData.Type.gold)
        {
            explore_10.text = string.Format("(g){0}\n{1}", explore3.currency.num, Localization.Format("explore-num", explore3.num));
        }

        if (has10exTicket)
        {
            ItemProperty itemPro = Singleton<ItemConfig>.Instance.GetItemProperty(54);
            explore_10_ex.text = string.Format("{0} {1}\n{2}", Localization.Get("use"), Localization.Get(itemPro.name), Localization.Get("free") + Localization.Format("explore-num", 10));
        }
        else if (explore4.currency.category == CurrencyData.Type.crystal)
        {
            explore_10_ex.text = string.Format("(c){0}\n{1}", explore4.currency.num, Localization.Format("explore-num", explore4.num));
        }
        else if (explore4.currency.category == CurrencyData.Type.stone)
        {
            explore_10_ex.text = string.Format("(stone){0}\n{1}", explore4.currency.num, Localization.Format("explore-num", explore4.num));
        }
        else if (explore4.currency.category == CurrencyData.Type.gold)
        {
            explore_10_ex.text = string.Format("(g){0}\n{1}", explore4.currency.num, Localization.Format("explore-num", explore4.num));
        }
        // The extend note is appended after whichever branch ran, so it shows on the ex button in
        // every case.
        explore_10_ex.text += "\n" + Localization.Format("explore-extend", 3);
    }

    /// <summary>
    /// Swaps two seats of formation 0 on the server and redraws the seats only on success, so a
    /// failed swap leaves the layout as it was.
    /// </summary>
    private void OnSwap(int lSeatIndex, int rSeatIndex)
    {
        WebSocketClient.instance.GlyphsSwap(0, lSeatIndex, rSeatIndex, s =>
        {
            if (s)
            {
                RefreshGlyphs();
            }
            return s;
        });
    }

    private void OnMouseUp(int seatIndex)
    {
        tempCell.gameObject.SetActive(false);
    }

    /// <summary>
    /// The icon is parked at 100000 on both axes so it stays out of view until the first drag move
    /// sets its position.
    /// </summary>
    private void OnMouseDown(int seatIndex)
    {
        tempCell.gameObject.SetActive(true);
        tempCell.transform.localPosition = Vector3.one * 100000;
        GlyphsSeat seat = seat_list[seatIndex];
        tempCell.SetIconInfo(string.Format("glyphs{0}", seat.glyphsId), 1, IconBase.Shape.Square);

    }

    /// <summary>
    /// localPos is the dragged seat's local position plus the accumulated drag offset, computed by
    /// GlyphsSeat.
    /// </summary>
    private void OnMouseMove(int seatIndex, Vector2 localPos)
    {
        tempCell.transform.localPosition = localPos;
    }
}
