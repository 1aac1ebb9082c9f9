/*
 * Drives the shared top resource bar: it holds the player's currency labels and the settings,
 * friend, shop and embattle buttons, and keeps one static instance. The bar's mode is picked
 * mostly from VIEW_BRING_TO_FRONT notifications naming the front view and tab, or set directly by
 * ENABLE_RESOURCE_BAR. SetMode then shows or hides buttons and labels and refreshes the counts it
 * reveals. Currency labels are refreshed by change listeners registered once in Awake, while the
 * purchase, charge and embattle listeners are attached in OnEnable and detached in OnDisable.
 * Clicks open shop tabs, settings, the friend list or a morale refill prompt, gated by the
 * matching state and the mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ResourceBar : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so the last ResourceBar to wake becomes the instance.
	/// </summary>
	public static ResourceBar _instance;

	public enum Mode {
		NOT_INIT = -1,
		DISABLE_ALL = 0,
		CONFIG_AND_RESOURCE_PURCHASE = 1,
		NO_CONFIG_NO_RESOURCE_PURCHASE = 2,
		NORMAL_WITH_DUST = 3,
		NORMAL_WITH_ENERGY = 4,
		NORMAL_WITH_ESSENCE = 5,
		EMBATTLE = 6,
	};

	/// <summary>
	/// Starts as NOT_INIT and changes only through SetMode; EnablePurchase and Update read it.
	/// </summary>
	private Mode crtMode;
	public UIButton config_btn;
	public UIButton friend_btn;
	public UIButton gold_btn;
	public UIButton crystal_btn;
	public UIButton crystal_chip_btn;
	public UIButton glory_btn;
	public UIButton morale_btn;
	public UIButton money_btn;

	public UILabel gold_lbl;
	public UILabel crystal_lbl;     
	public UILabel crystal_chip_lbl;
	public UILabel glory_lbl;
	public UILabel morale_lbl;
	public UILabel money_lbl;

	public UILabel dust_lbl;
	public UILabel essence_lbl;
	public UILabel energy_lbl;

	public UIPanel root_pan;
	public FriendList friend_list_panel;

	/// <summary>
	/// Sprites on the gold, crystal and crystal chip buttons themselves, fetched in Awake; SetMode
	/// toggles them to hide the add icons without deactivating the buttons.
	/// </summary>
	private UISprite add_gold_spr;
	private UISprite add_crystal_spr;
	private UISprite add_crystal_chip_spr;

	/// <summary>
	/// View names are matched exactly against the front view: this list maps to DISABLE_ALL,
	/// MODE_0_VIEWS to CONFIG_AND_RESOURCE_PURCHASE, MODE_EMBATTLE to EMBATTLE, and
	/// MODE_SPECIAL_CURRENCY picks a mode from its tab.
	/// </summary>
	private readonly string[] MODE_DISABLE_VIEWS =
		{"ResultPage", "IngamePage", "StartPage", "RewardWin", "HaloWin"};
	private readonly string[] MODE_0_VIEWS = 
		{"PackagePage", "BattlePage", "LobbyPage", "PurchaseWin", "RoomPage", 
			"ShopPage", "ExchangePage", "ChargePage", "LeaderboardPage", "ClanPage", 
			"ClanListPage", "GlyphsPage", "TroopArrayPage", "ShopWin", "ActivityWin",
			"DailyTaskPage", "SeasonTaskPage"};
	private readonly string[] MODE_SPECIAL_CURRENCY = {"TroopTabPage"};
	private readonly string[] MODE_EMBATTLE = {"EmbattlePage"};

	/// <summary>
	/// Last gold and crystal counts seen, so the bob and the sound play only when a value really
	/// changes.
	/// </summary>
	private int player_gold_num = 0;
	private int player_crystal_num = 0;

	private const string SPRITE_BTN_ADD = "btn_add";
	/// <summary>
	/// Crystal button sprite while a purchase is pending, in place of SPRITE_BTN_ADD.
	/// </summary>
	private const string SPRITE_BTN_BUSY = "btn_busy";

	/// <summary>
	/// Purchase shortcuts work in CONFIG_AND_RESOURCE_PURCHASE, the three NORMAL_WITH modes and
	/// EMBATTLE; they are blocked before any mode is set and in the two modes that hide purchasing.
	/// </summary>
	private bool EnablePurchase()
	{
		return crtMode != Mode.NOT_INIT && 
				crtMode != Mode.DISABLE_ALL &&
				crtMode != Mode.NO_CONFIG_NO_RESOURCE_PURCHASE;
	}

	void Start() {

		// With no panel assigned, the shared FriendList's chat box is reset and the list is cloned
		// under this bar at (3000, 0, 0), with the clone's cover background hidden.
		if(friend_list_panel == null) {

			FriendList.instance.chatBox.Reset();

			friend_list_panel = GameObjectPool.Instantiate<FriendList>(
	                FriendList.instance.gameObject, transform, new Vector3(3000, 0, 0));
	        friend_list_panel.cover_bg.gameObject.SetActive(false);
	    }
	}

	public void Awake() {

		_instance = this;

        // Must run before any SetMode call, which enables and disables these sprites.
        add_gold_spr = gold_btn.GetComponent<UISprite>();
        add_crystal_spr = crystal_btn.GetComponent<UISprite>();
        add_crystal_chip_spr = crystal_chip_btn.GetComponent<UISprite>();

		friend_btn.onClick.Add(new EventDelegate(OnClickFriendButton));
		gold_btn.onClick.Add(new EventDelegate(OnClickExchange));
		crystal_btn.onClick.Add(new EventDelegate(OnClickCharge));
		config_btn.onClick.Add(new EventDelegate(ShowSettings));
		crystal_chip_btn.onClick.Add(new EventDelegate(OnClickCristalChip));
        morale_btn.onClick.Add(new EventDelegate(OnClickMorale));

		// Added once here, so these listeners stay registered while the bar is hidden, unlike the
		// ones in OnEnable.
		NotificationCenter.Instance.AddListener(NotificationID.ENABLE_RESOURCE_BAR, OnNotifyChangeVisible);
		NotificationCenter.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnNotifyFrontViewChanged);
        NotificationCenter.Instance.AddListener(NotificationID.SHOW_CHARGE, (Notification no) => {
            ShowCharge();
        });
        NotificationCenter.Instance.AddListener(NotificationID.SHOW_EXCHANGE, (Notification no) => {
            ShowExchange();
        });

        // The label is rewritten on every notification, but the bob and loot sound play only when
        // gold differs from the cached count and info 0 is true; e.g. cached 100, new 150 with
        // true bobs once, and a repeat with 150 only resets the text.
        NotificationCenter.Instance.AddListener(NotificationID.GOLD_CHANGED, (Notification no) => {
            int crtGold = PlayerData.Instance.gold;
            if (player_gold_num != crtGold) {
                player_gold_num = crtGold;
                if ((bool)no.GetInfo(0)) {
                    MyUtils.Bob(gold_lbl.gameObject, false);
                    SoundManager.PlaySFX ("Sounds/sfx/battle_loot");
                }
            }
            gold_lbl.text = crtGold.ToString();
        });
        NotificationCenter.Instance.AddListener(NotificationID.CRYSTAL_CHANGED, (Notification no) => {
            int crtCrystal = PlayerData.Instance.crystal;
            if (player_crystal_num != crtCrystal) {
                player_crystal_num = crtCrystal;
                if ((bool)no.GetInfo(0)) {
                    MyUtils.Bob(crystal_lbl.gameObject, false);
                    SoundManager.PlaySFX ("Sounds/sfx/battle_loot");
                }
            }
            crystal_lbl.text = crtCrystal.ToString();
        });

        // Dust, essence, energy and crystal stone counts come from PlayerData item counts, with no
        // animation.
        NotificationCenter.Instance.AddListener(NotificationID.DUST_CHANGED, (Notification no) => {
            _changeCurrencyText(dust_lbl, ItemID.GlyphsDust);
        });
        NotificationCenter.Instance.AddListener(NotificationID.ESSENCE_CHANGED, (Notification no) => {
            _changeCurrencyText(essence_lbl, ItemID.Essence);
        });
        NotificationCenter.Instance.AddListener(NotificationID.ENERGY_CHANGED, (Notification no) => {
            _changeCurrencyText(energy_lbl, ItemID.Energy);
        });
        NotificationCenter.Instance.AddListener(NotificationID.CRYSTAL_STONE_CHANGED, (Notification no) => {
            _changeCurrencyText(crystal_chip_lbl, ItemID.CrystalStone);
        });
        
        // With enable false, SetState only hides the bar and skips SetMode, so the bar stays
        // hidden until a notification enables it.
        crtMode = Mode.NOT_INIT;
		SetState(false, Mode.NOT_INIT);
	}

	private void OnEnable() {
		// Purchase results and charges can change the pending purchase, so both refresh the
		// crystal button sprite.
		PurchaseBridge.onPurchaseConsumableProduct += onPurchase;
		WebSocketClient.instance.onCharge += onCharge;
        NotificationCenter.Instance.AddListener(NotificationID.EMBATTLE_STORAGE_CHANGE, OnSilverChange);
        NotificationCenter.Instance.AddListener(NotificationID.EMBATTLE_GLORY_SIGNET_CHANGE, OnSilverChange);
        NotificationCenter.Instance.AddListener(NotificationID.EMBATTLE_MORALE_CHANGE, OnSilverChange);

        // Listeners are detached while the bar is disabled, so the sprite is resynced on each
        // enable.
        UpdateChargeBtn();
    }

	private void OnDisable() {
		PurchaseBridge.onPurchaseConsumableProduct -= onPurchase;
		// Unsubscribes only when the socket client instance still exists.
		if(WebSocketClient.instance != null) {
			WebSocketClient.instance.onCharge -= onCharge;
        }
        NotificationCenter.Instance.RemoveListener(NotificationID.EMBATTLE_STORAGE_CHANGE, OnSilverChange);
        NotificationCenter.Instance.RemoveListener(NotificationID.EMBATTLE_GLORY_SIGNET_CHANGE, OnSilverChange);
        NotificationCenter.Instance.RemoveListener(NotificationID.EMBATTLE_MORALE_CHANGE, OnSilverChange);
    }

	private void onPurchase(bool success, string info) {
		UpdateChargeBtn();
	}
	private void onCharge(IDictionary<string, object> data) {
		if(data.ContainsKey("charge_sender")) {
			//自己充值
		} else {
			//他人充值
			UpdateChargeBtn();
		}
	}

	private void UpdateChargeBtn() {
		// Any non-empty pending purchase ID shows the busy sprite; null or empty shows the add
		// sprite.
		crystal_btn.normalSprite = string.IsNullOrEmpty(PurchaseBridge.pendingPurchaseID) ? SPRITE_BTN_ADD : SPRITE_BTN_BUSY;
	}

	private void SetMode(Mode m)
	{
		crtMode = m;
		// Defaults: settings and friend buttons, add icons, and crystal and chip buttons shown;
		// gold button, extra currency labels and embattle buttons hidden. Each mode branch
		// overrides some of these, and NOT_INIT matches no branch and keeps them.
		bool showView = true;
		bool showAddMore = true;
		bool showAddCrystal = true;
		bool showAddCrystalChip = true;
		bool showGoldBtn = false;
		bool showDustLbl = false;
		bool showEnergyLbl = false;
		bool showEssenceLbl = false;
        bool showGloryBtn = false;
        bool showMoraleBtn = false;
        bool showMoneyBtn = false;
		// Every mode that keeps the crystal chip button visible refreshes its label; DISABLE_ALL
		// and EMBATTLE hide it and skip the refresh.
		if (crtMode == Mode.CONFIG_AND_RESOURCE_PURCHASE)
		{
			showGoldBtn = true;
			_changeCurrencyText(crystal_chip_lbl, ItemID.CrystalStone);
		}
		else if (crtMode == Mode.NORMAL_WITH_DUST || crtMode == Mode.NORMAL_WITH_ENERGY 
			|| crtMode == Mode.NORMAL_WITH_ESSENCE) {
			_changeCurrencyText(crystal_chip_lbl, ItemID.CrystalStone);
			// Only the one extra currency label for this mode is shown and refreshed.
			if (crtMode == Mode.NORMAL_WITH_DUST)
			{
				showDustLbl = true;
				_changeCurrencyText(dust_lbl, ItemID.GlyphsDust);
			}
			else if (crtMode == Mode.NORMAL_WITH_ENERGY)
			{
				showEnergyLbl = true;
				_changeCurrencyText(energy_lbl, ItemID.Energy);
			}
			else if (crtMode == Mode.NORMAL_WITH_ESSENCE)
			{
				showEssenceLbl = true;
				_changeCurrencyText(essence_lbl, ItemID.Essence);
			}
		}
		else if (crtMode == Mode.NO_CONFIG_NO_RESOURCE_PURCHASE)
		{
			// Hides the settings and friend buttons and the add icons but keeps the crystal and
			// chip buttons, so their counts still show.
			showView = false;
			showAddMore = false;
			_changeCurrencyText(crystal_chip_lbl, ItemID.CrystalStone);
		}
		else if (crtMode == Mode.DISABLE_ALL)
		{
			showView = false;
			showAddMore = false;
			showAddCrystal = false;
			showAddCrystalChip = false;
		}
        else if (crtMode == Mode.EMBATTLE) {
            showView = true;
            showAddMore = true;
            showAddCrystal = false;
            showAddCrystalChip = false;
            showGloryBtn = true;
            showMoraleBtn = true;
            showMoneyBtn = true;
        }

		gold_btn.gameObject.SetActive(showGoldBtn);
		crystal_btn.gameObject.SetActive(showAddCrystal);
		crystal_chip_btn.gameObject.SetActive(showAddCrystalChip);
		dust_lbl.gameObject.SetActive(showDustLbl);
		energy_lbl.gameObject.SetActive(showEnergyLbl);
		essence_lbl.gameObject.SetActive(showEssenceLbl);

		glory_btn.gameObject.SetActive(showGloryBtn);
        morale_btn.gameObject.SetActive(showMoraleBtn);
        money_btn.gameObject.SetActive(showMoneyBtn);

		config_btn.gameObject.SetActive(showView);
		friend_btn.gameObject.SetActive(showView);

		// Only the add icons are hidden; the buttons stay active, and their clicks are gated by
		// EnablePurchase.
		add_gold_spr.enabled = showAddMore;
		add_crystal_spr.enabled = showAddMore;
		add_crystal_chip_spr.enabled = showAddMore;
	}

	private void SetState(bool enable, Mode mode)
	{
		// SetActive also fires OnEnable or OnDisable, attaching or detaching the purchase and
		// embattle listeners; the mode changes only when enabling, so hiding keeps crtMode.
		gameObject.SetActive(enable);
		if (enable)
		{
			SetMode(mode);
		}
	}

	private void OnNotifyChangeVisible(Notification no)
	{
		// Info 0 is the visibility; an optional info 1 gives the mode, otherwise the current mode
		// is reapplied.
		bool enable = (bool)no.GetInfo(0);
		Mode newMode = no.infoLen > 1 ? (Mode)no.GetInfo(1) : crtMode;
		SetState(enable, newMode);
	}

	private void OnNotifyFrontViewChanged(Notification no)
	{
		string frontView = no.GetInfo(0) as string;
		string frontTab = no.GetInfo(1) as string;
		// Lists are checked in this order; a view found in none of them leaves the bar as it is.
		if (Array.IndexOf(MODE_0_VIEWS, frontView) >= 0)
		{
			SetState(true, Mode.CONFIG_AND_RESOURCE_PURCHASE);
		}
		else if (Array.IndexOf(MODE_DISABLE_VIEWS, frontView) >= 0)
		{
			SetState(true, Mode.DISABLE_ALL);
		}
        else if (Array.IndexOf(MODE_EMBATTLE, frontView) >= 0) {
            SetState(true, Mode.EMBATTLE);
        } else if (Array.IndexOf(MODE_SPECIAL_CURRENCY, frontView) >= 0)
		{
			// With no tab the page gets the default purchase mode; otherwise the tab picks the
			// extra currency label, e.g. GlyphsTab gives NORMAL_WITH_DUST, and unknown tabs fall
			// back to CONFIG_AND_RESOURCE_PURCHASE.
			if (frontTab == null || string.IsNullOrEmpty(frontTab))
			{
				SetState(true, Mode.CONFIG_AND_RESOURCE_PURCHASE);
			}
			else if (frontView.Equals(MODE_SPECIAL_CURRENCY[0]))
			{
				if (frontTab.Equals("GlyphsTab"))
				{
					SetState(true, Mode.NORMAL_WITH_DUST);
				}
				else if (frontTab.Equals("ExploreTabWin"))
				{
					SetState(true, Mode.NORMAL_WITH_ESSENCE);
				}
				else if (frontTab.Equals("HaloTab"))
				{
					SetState(true, Mode.NORMAL_WITH_ENERGY);
				}
				else
				{
					SetState(true, Mode.CONFIG_AND_RESOURCE_PURCHASE);
				}
			}
		}
	}

	private void _changeCurrencyText(UILabel label, ItemID currencyID)
	{
		int num = PlayerData.Instance.GetItemNum(currencyID);
		label.text = num.ToString();
	}

    private void OnSilverChange(Notification no) {
        embattle_refresh_data();
    }

    /// <summary>
    /// Fills the money, glory and morale labels from the embattle model; called on the embattle
    /// notifications and every frame in EMBATTLE mode.
    /// </summary>
    private void embattle_refresh_data() {
        EmbattlePveModel embattleData = PlayerData.Instance.embattleData;
        money_lbl.text = string.Format("{0}", embattleData.silverInStorage);
        glory_lbl.text = string.Format("{0}", embattleData.glory_signet);
        morale_lbl.text = string.Format("{0}", embattleData.Morale);
    }

    void Update() {
        // Per-frame polling keeps the embattle labels current even when no change notification
        // arrives.
        if (crtMode == Mode.EMBATTLE) {
            embattle_refresh_data();
        }
    }

    public void OnClickFriendButton() {
        // Toggles the cloned friend panel; OPEN_FRIEND_LIST is sent only when opening.
        if(friend_list_panel.IsOpen()) {
            friend_list_panel.CloseView();
            SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        } else {
            friend_list_panel.OpenView();

            NotificationCenter.Instance.Notify(NotificationID.OPEN_FRIEND_LIST);

            SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        }
    }

    private void OnClickExchange() {
		// Both guards must pass: no click in the READY matching state, and none in modes with
		// purchasing off.
		if (IsTouchEnable() && EnablePurchase())
		{
			ShowExchange();
		}
	}

	private void OnClickCristalChip() {
		if (IsTouchEnable() && EnablePurchase())
		{
			ShowGoody();
		}
	}

	private void OnClickCharge() {
		// A pending purchase takes precedence over the touch and mode checks: instead of the shop,
		// an info popup naming the pending ID opens at the crystal button.
		if(!string.IsNullOrEmpty(PurchaseBridge.pendingPurchaseID)) {
			GameObject winObj = MyPage.RootPopUp("ItemInfoWin");
			if(winObj != null) {
				ItemInfoPopup popup = (ItemInfoPopup)winObj.GetComponent<ItemInfoPopup>();
				if(popup != null) {
					string title = Localization.Get("purchase-info-title");
					string content = Localization.Format("purchase-info-content", PurchaseBridge.pendingPurchaseID);
					popup.lbl_content.width = 400;
					popup.Init(title, content, add_crystal_spr.transform.position, true);
				}
			}
		} else if (IsTouchEnable() && EnablePurchase())
		{
			ShowCharge();
		}
	}

	private void ShowGoody()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
		ShowShopTab(ShopTabPage.TabID.GOODY);
	}

	private void ShowExchange()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
		ShowShopTab(ShopTabPage.TabID.EXCHANGE);
	}

	private void ShowCharge()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
		ShowShopTab(ShopTabPage.TabID.CHARGE);
	}

	private void ShowShopTab(ShopTabPage.TabID tabID)
	{
		// If the shop window is already the current popup, only its tab is switched, so a second
		// shop window is not opened.
		MyPage frontView = MyPage.root.currentPopup;
		if (frontView != null && frontView.name.Equals("ShopWin"))
		{
			ShopTabPage frontPage = frontView.GetComponent<ShopTabPage>();
			if (frontPage != null)
			{
				frontPage.SetCurTab(tabID);
			}
		}
		else
		{
			ShopTabPage shopTabPage = MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
			shopTabPage.SetCurTab(tabID);
		}
	}

	private void ShowSettings() {
		if(IsTouchEnable()) {
			SoundManager.PlaySFX("Sounds/sfx/decide");
			MyPage.RootPopUp("SettingsWin");
		}
	}
	
    private bool IsTouchEnable() {
		// Taps are refused only while the matching state equals READY.
		if (MatchingData.Instance.state == MatchingData.READY) {
			return false;
		}
		
		return true;
	}

    private void OnClickMorale() {
        // Offered only below 100 morale; the cost is the missing morale times Grid's per-point
        // glory signet rate, e.g. morale 70 at rate 2 needs 60.
        if (PlayerData.Instance.embattleData.Morale < 100) {
            int nowGloryS = PlayerData.Instance.GetItemNum(ItemID.GLORYS_SIGNET);
            int needGloryS = (100 - PlayerData.Instance.embattleData.Morale) * Grid.embattle_glorysignet_morale();

            Alert.Init(Localization.Get("embattle_morale_use_glorysignet") + "\n\n(medal)" + needGloryS, () => {
                // The signet count was read when the button was clicked, not when the alert is
                // confirmed.
                if (nowGloryS < needGloryS) {
                    Alert.Init(Localization.Get("embattle_less_glorysignet"));
                } else {
                    WebSocketClient.instance.EmbattleFullMorale(needGloryS, null);
                }
            });
        }
    }
}
