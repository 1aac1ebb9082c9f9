/*
 * Builds the in-app charge (purchase) panel: a three-column grid of purchasable products, an
 * optional activity banner on top, a VIP level list, and a side panel where the buyer picks a
 * friend or guild member to gift to, or spends a coupon. Show is the single rebuild path; Refresh,
 * SetGiftTarget, SetCoupon, OnHide and OnCharge all end up calling it, so the grid always reflects
 * the current gift_target. Purchases go through ShopTabPage.Purchase with a payload string whose
 * format depends on gift_target and coupon. OnCharge reacts to the server's charge result and
 * chains alerts in order: success message, then coupon use, then account-binding advice.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class ChargeTab:TabSubviewBase
{
	public ChargeItem item;
	public Transform gridNode;
	public GameObject loading;
	public UILabel loading_txt;

	public GameObject option_btn;
	public GameObject vip_btn;

	public UILabel vip_lab;
	public UILabel gift_txt;
	public UILabel gift_to_txt;
	public GameObject charge_option;
	public GameObject charge_vip;
	public UILabel lbl_no_gift_target;
	public LeaderboardTabGroup tab_group;
	public Transform subGridNode;
	public UIButton btn_option_close;
	public UIButton btn_vip_close;
	public FriendGiftItem friendCell;
	public CouponItem couponCell;
	public UILabel lbl_charge_amount;
	public VipCell temp_vip_cell;
	public UITexture bar_texture;
	public UILabel lbl_activity_desc;

	/// <summary>
	/// The friend and coupon lists share subGridNode, so each refresh of one list resets and
	/// empties the other first.
	/// </summary>
	private ListContainer<FriendGiftItem> friend_cell_container;
	private ListContainer<CouponItem> coupon_cell_container;

	private ListContainer<ChargeItem> container;
	private ListContainer<VipCell> vip_cell_container;
	private UIScrollView scrollview;
	private UIScrollView sub_scrollview;
	public UIScrollView vip_scrollview;

	/// <summary>
	/// Grid spacing for product cells; Show places three per row, stepping x by the width and y by
	/// the height.
	/// </summary>
	const float CELL_WIDTH = 314;
	const float CELL_HEIGHT = 267;
	/// <summary>
	/// Crystal count captured just before a coupon is used, so the gained amount can be shown as a
	/// difference.
	/// </summary>
	int last_crystal = 0;
	/// <summary>
	/// Player id of the gift recipient; 0 means the purchase is for the current player, and the
	/// branches below test it that way.
	/// </summary>
	int gift_target = 0;
	String gift_target_name;
	ItemInfo coupon;
	String productId;
	String productInfo;
	/// <summary>
	/// Captured from CanNewhandPack on every Show and cleared by OnCharge once its special alert
	/// path has run.
	/// </summary>
	bool newPlayerPack = false;
	/// <summary>
	/// Set once the bind-account advice has been shown, so needBindAccoutAdvice stays false for the
	/// rest of this object's life.
	/// </summary>
	bool hintBindAccount= false;

	/// <summary>
	/// Each ListContainer wraps a prototype cell and hands out pooled copies; the scroll views are
	/// looked up on the grid nodes, so both nodes must carry a UIScrollView.
	/// </summary>
	void Awake ()
	{
		container = new ListContainer<ChargeItem> (item, true);
		coupon_cell_container = new ListContainer<CouponItem> (couponCell, true);
		friend_cell_container = new ListContainer<FriendGiftItem> (friendCell, true);
		vip_cell_container = new ListContainer<VipCell> (temp_vip_cell, true);

		scrollview = gridNode.GetComponent<UIScrollView> ();
		sub_scrollview = subGridNode.GetComponent<UIScrollView> ();

		UIEventListener.Get (charge_option).onClick += OnChargeOptionClose;
		btn_option_close.onClick.Add (new EventDelegate (OnChargeOptionClose2));
		btn_vip_close.onClick.Add (new EventDelegate (OnChargeVIPClose));
		UIEventListener.Get (option_btn).onClick += OnOptionClick;
		UIEventListener.Get (vip_btn).onClick += OnVIPClick;

		tab_group.SetCallback (OnSelectTab, null);
	}

	public override void OnHide ()
	{
		base.OnHide ();
		// The shop counts as open only when the remote "pay" value is 1; 1 is also the value
		// passed in as the default.
		bool isShopOpen = BraneVioConfig.GetInt ("pay", 1) == 1;
		// When closed, the coming-soon overlay is shown and the method returns before the texture
		// reset and unsubscriptions below.
		if (!isShopOpen) {
			loading_txt.text = Localization.Get ("coming-soon");
			loading.SetActive (true);
			return;
		} else {
			loading.SetActive (false);
			Show();
		}
		bar_texture.mainTexture = Texture2D.blackTexture;
		// Detaches the handlers that Refresh attached, so a hidden tab no longer reacts to charges
		// or store initialisation.
		WebSocketClient.instance.onCharge -= OnCharge;
		PurchaseBridge.onInit -= Show;

		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.CLOSE_REWARD_WIN, OnCloseRewardHandler);
		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.CLOSE_REWARD_WIN, OnCloseRewardNoCoupon);
	}

	public void OnDisable()
	{
		// Disabling the tab clears any chosen gift target; SetGiftTarget with no arguments also
		// rebuilds the grid.
		SetGiftTarget ();
	}

	public override void Refresh ()
	{
		gift_txt.text = Localization.Get ("gift-others");
		gift_to_txt.text = "";

		// Removing before adding keeps exactly one subscription, even when Refresh runs several
		// times without a matching OnHide.
		WebSocketClient.instance.onCharge -= OnCharge;
		WebSocketClient.instance.onCharge += OnCharge;
		PurchaseBridge.onInit -= Show;
		PurchaseBridge.onInit += Show;
		charge_option.gameObject.SetActive (false);

		Show ();
	}

	public void Show ()
	{
		// Returns all pooled cells to the container so they can be handed out again in order by
		// GetObject and MoveNext.
		container.Reset ();

		// 首冲活动N倍奖励排在上面
		var activity = Grid.GetActivityByType (18);
		Vector3 startPos = Vector3.zero;
		// The activity banner is shown only when buying for oneself; with a gift target set, the
		// grid starts at the top instead of 120 units lower.
		if (activity != null && gift_target == 0) {
			bar_texture.gameObject.SetActive (true);
			LoadBarTexture ();

			bar_texture.transform.localPosition = startPos;
			startPos.y -= 120;

			ActivityInfo actInfo = Grid.GetActivityByType (18);
			// value1 is parsed as a name-to-number map that must contain "times" and "ratio"; for
			// example times 2.3 becomes 3, and ratio 0.5 is shown as "50%".
			Dictionary<string,float> rewardInfo = DataParser.DeserializeObject<Dictionary<string,float>> (actInfo.value1);
			int times = Mathf.CeilToInt (rewardInfo ["times"]);
			float ratio = rewardInfo ["ratio"];
			lbl_activity_desc.text = Localization.Format ("activity-charge-desc", times, string.Format ("{0}%", ratio * 100));
		} else {
			bar_texture.gameObject.SetActive (false);
		}

		int itemIndex = 0;
		newPlayerPack = Singleton<PlayerData>.Instance.CanNewhandPack();

		// Products not flagged shopped are skipped and take no grid slot. With the banner, cells
		// go to (0,-120), (314,-120), (628,-120), then (0,-387) and so on.
		foreach (PurchaseProduct product in PurchaseBridge.products) {
			if (!product.shopped)continue;

			ChargeItem item = container.GetObject ();
			container.MoveNext ();
			// The current gift_target is passed to each cell, so every cell is rebuilt whenever
			// the recipient changes.
			item.Init (product, gift_target);
			item.onClick = OnChargeClick;
			item.transform.localPosition = startPos;

			itemIndex++;
			if (itemIndex % 3 == 0) {
				startPos.x = 0;
				startPos.y -= CELL_HEIGHT;
			} else {
				startPos.x += CELL_WIDTH;
			}
		}

		// Pooled cells not used in this pass are moved out of view rather than destroyed.
		container.UnifyRest (MyUtils.MoveAway);
		scrollview.panel.ResetAnchors ();
		scrollview.panel.UpdateAnchors ();
		scrollview.ResetPosition ();

		// VIP label text is "VIP " followed by the level number, for example "VIP 3".
		vip_lab.text = string.Format ("VIP {0}", Singleton<PlayerData>.Instance.vipLv);
	}

	void LoadBarTexture ()
	{
		String resName = "activity_charge_bar.jpg";
		ResourceCacheManager.Instance.CacheResAsync (resName, ResourceType.Texture, bar_texture);
	}

	void RefreshVIP ()
	{
		int charge = Singleton<PlayerData>.Instance.charge;
		// Shows the player's total charged amount above the VIP list.
		lbl_charge_amount.text = Localization.Format ("title-desc-3", charge);

		float positionX = 0;
		float positionY = -29.0f;
		vip_cell_container.Reset ();

		bool hasFindCurrent = false;
		VIPConfig[] vipConfigs = Grid.GetVIPConfigs ();
		for (int i = 0; i < vipConfigs.Length; i++) {
			VIPConfig config = vipConfigs [i];
			bool isCurrent = false;
			bool isLastPage = false;

			// Only levels whose charge threshold is above the player's total are candidates; the
			// first such level is marked current.
			if (charge < config.charge) {
				if (!hasFindCurrent) {
					isCurrent = true;
					hasFindCurrent = true;
				}

				// Unreached levels among the last three entries are flagged last-page; with 10
				// configs this means indexes 7 to 9, excluding the one marked current.
				if (i + 3 >= vipConfigs.Length && !isCurrent) {
					isLastPage = true;
				}
			}

			VipCell cell = vip_cell_container.GetObject ();
			vip_cell_container.MoveNext ();
			cell.Initial (config, isCurrent, isLastPage);
			cell.transform.localPosition = new Vector3 (positionX, positionY, 0);

			// Cells are stacked downward from y = -29, each moving down by the height of the
			// previous cell's root widget, so cells may differ in height.
			positionY -= cell.cell_root.height;
		}

		vip_cell_container.UnifyRest (MyUtils.MoveAway);
		vip_scrollview.panel.ResetAnchors ();
		vip_scrollview.panel.UpdateAnchors ();
		vip_scrollview.ResetPosition ();
	}

	private void OnSelectTab (int tabID)
	{
		if (tabID == 0) {
			RefreshFriend ();
		} else if (tabID == 1) {
			RefreshCoupon ();
		}
	}

	private void RefreshFriend ()
	{
		// Clears the coupon list before filling friends, since both share the same grid.
		coupon_cell_container.Reset ();
		coupon_cell_container.UnifyRest (null);

		friend_cell_container.Reset ();

		float positionY = 250.0f;
		// Friends are listed first, then guild members, 93 units apart starting at y = 250; every
		// cell's click selects that player as gift target.
		foreach (var friend in Singleton<PlayerData>.Instance.friendsInfo.Values) {
			FriendGiftItem cell = friend_cell_container.GetObject ();
			friend_cell_container.MoveNext ();

			cell.Init (friend);
			UIEventListener.Get (cell.gameObject).onClick = this.OnClickFriend;

			cell.transform.localPosition = new Vector3 (0, positionY, 0);
			positionY -= 93.0f;

			cell.gameObject.SetActive (true);
		}

		if (Singleton<GuildData>.Instance.id > 0) {
			List<GuildMember> list = Singleton<GuildData>.Instance.playerList;
			// Sorts the guild's own member list in place, using GuildMember's ordering.
			list.Sort ();

			for (int i = 0; i < list.Count; i++) {
				// The player is skipped, so they never appear as their own gift target.
				if (list [i].id == Singleton<PlayerData>.Instance.id)
					continue;

				FriendGiftItem cell = friend_cell_container.GetObject ();
				friend_cell_container.MoveNext ();

				cell.Init (list [i]);
				UIEventListener.Get (cell.gameObject).onClick = this.OnClickFriend;

				cell.transform.localPosition = new Vector3 (0, positionY, 0);
				positionY -= 93.0f;

				cell.gameObject.SetActive (true);
			}
		}

		// The "no gift target" label is shown only when no friend or guild member cell was used.
		lbl_no_gift_target.gameObject.SetActive (friend_cell_container.UsingCount == 0);

		friend_cell_container.UnifyRest (null);

		sub_scrollview.panel.ResetAnchors ();
		sub_scrollview.panel.UpdateAnchors ();
		sub_scrollview.ResetPosition ();
	}

	private void RefreshCoupon ()
	{
		friend_cell_container.Reset ();
		friend_cell_container.UnifyRest (null);

		coupon_cell_container.Reset ();
		lbl_no_gift_target.gameObject.SetActive (false);

		float positionY = 250.0f;
		// Lists package items that are not expired, have a known item property and whose property
		// type is "coupon".
		foreach (ItemInfo item in Singleton<PlayerData>.Instance.package) {
			if (item.IsExpire ())
				continue;

			ItemProperty property = Singleton<ItemConfig>.Instance.GetItemProperty (item.item);
			if (property == null)
				continue;

			if (property.type != (ObscuredString)"coupon")
				continue;

			CouponItem cell = coupon_cell_container.GetObject ();
			coupon_cell_container.MoveNext ();

			cell.Init (item);
			UIEventListener.Get (cell.gameObject).onClick = OnClickCoupon;

			cell.transform.localPosition = new Vector3 (0, positionY, 0);
			positionY -= 93.0f;

			cell.gameObject.SetActive (true);
		}

		coupon_cell_container.UnifyRest (null);
		sub_scrollview.ResetPosition ();
	}

	private void OnClickFriend (GameObject go)
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		FriendGiftItem friendCell = go.GetComponent<FriendGiftItem> ();
		SetGiftTarget (friendCell.playerId, friendCell.name_txt.text);
		charge_option.gameObject.SetActive (false);
	}

	private void OnClickCoupon (GameObject go)
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		CouponItem couponCell = go.GetComponent<CouponItem> ();
		// Crystal count before the item is used; for example 300 before and 350 after shows
		// "(c)50" in the alert.
		last_crystal = Singleton<PlayerData>.Instance.crystal;
		// The callback returns true on success, which closes the option panel and shows the gained
		// crystals, then the bind-account advice once the alert is closed.
		WebSocketClient.instance.UseItem (couponCell.item.id, String.Empty, 1, b => {
			if (b) {
				charge_option.gameObject.SetActive (false);
				Alert.Init (Localization.Format ("coupon-crystal", string.Format ("(c){0}",Singleton<PlayerData>.Instance.crystal - last_crystal)), DoBindAcountAdvice);
				return true;
			} else {
				return false;
			}
		});
	}

	private void OnChargeOptionClose (GameObject go)
	{
		OnChargeOptionClose2 ();
	}

	private void OnChargeOptionClose2 ()
	{
		SoundManager.PlaySFX ("Sounds/sfx/cancel");
		charge_option.gameObject.SetActive (false);
		SetGiftTarget ();
	}

	private void OnChargeVIPClose ()
	{
		SoundManager.PlaySFX ("Sounds/sfx/cancel");
		charge_vip.gameObject.SetActive (false);
	}

	private void OnOptionClick (GameObject go)
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		charge_option.gameObject.SetActive (true);
		tab_group.SetDefaultValue (0);
		OnSelectTab (0);
	}

	private void OnVIPClick (GameObject go)
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		charge_vip.gameObject.SetActive (true);

		RefreshVIP ();
	}

	/// <summary>
	/// Calling it with no arguments clears the recipient. Any call drops the selected coupon and
	/// rebuilds the grid through Show.
	/// </summary>
	void SetGiftTarget (int playerId = 0, String name = "")
	{
		coupon = null;
		gift_target = playerId;
		gift_target_name = name;
		if (gift_target == 0) {	
			gift_txt.text = Localization.Get ("gift-others");
			gift_to_txt.text = "";
			gift_target_name = "";
		} else {
			// With a recipient, the header reads as "gift to" plus a line break, and the second
			// label holds the recipient's name.
			gift_txt.text = Localization.Format ("gift-to", "\n");
			gift_to_txt.text = name;
		}

		Show ();
	}

	/// <summary>
	/// Selecting a coupon clears any gift recipient, so at most one of the two is active at a time.
	/// </summary>
	void SetCoupon (ItemInfo item, String name, String desc)
	{
		gift_target = 0;
		gift_target_name = "";
		coupon = item;
		if (item == null) {	
			gift_txt.text = Localization.Get ("gift-others");
			gift_to_txt.text = "";
			gift_target_name = "";
		} else {
			gift_txt.text = name + "\n";
			gift_to_txt.text = desc;
		}

		Show ();
	}

	/// <summary>
	/// The purchase payload encodes the case: a gift uses "recipient_buyer" (recipient 42, buyer 7
	/// gives "42_7"), a coupon uses "buyer$couponId", and a plain purchase uses the player's id
	/// string.
	/// </summary>
	private void OnChargeClick (ChargeItem chargeItem)
	{
		if (gift_target > 0) {
			// A gift is confirmed first; on confirm the recipient's info is requested and the
			// purchase starts only if that call succeeds, while cancelling clears the gift target.
			Alert.Init (Localization.Format ("gift-confirm", gift_target_name), () => {
				WebSocketClient.instance.PlayerInfo (gift_target, b => {
					if (b) {
						ShopTabPage.Purchase (string.Format ("{0}_{1}", gift_target, Singleton<PlayerData>.Instance.id), chargeItem.product);
						return true;
					}
					return false;
				});
			}, () => {
				SetGiftTarget ();
			});
		} else if (coupon != null) {
			ShopTabPage.Purchase (string.Format ("{0}${1}",Singleton<PlayerData>.Instance.id, coupon.id), chargeItem.product);
		} else {
			ShopTabPage.Purchase (Singleton<PlayerData>.Instance.id_str, chargeItem.product);
		}
	}

	private void OnCharge (IDictionary<string, object> data)
	{
		// The grid is rebuilt first so product states reflect the charge, even when no alert
		// follows.
		Show ();

		// A message carrying "charge_sender" gets no success alert and keeps the current gift
		// target.
		if (data.ContainsKey ("charge_sender")) {
			return;
		}

		int charge = 0;
		if (data.ContainsKey ("charge")) {
			charge = Convert.ToInt32 (data ["charge"]);
		}
		String message = Localization.Get ("purchase-success");


		int gainCrystal = 0;
		int gainStone = 0;
		if (data.ContainsKey ("add_crystal")) {
			gainCrystal = Convert.ToInt32 (data ["add_crystal"]);
		}
		if (data.ContainsKey ("crystal_stone")) {
			gainStone = Convert.ToInt32 (data ["crystal_stone"]);
		}
		if (gainCrystal > 0) {
			// Bonus crystals are what the server added beyond the charged amount: add_crystal 120
			// with charge 100 shows a gain of 100 and 20 free.
			int freeGold = gainCrystal - charge;
			message += string.Format ("\n{0}(c){1}", Localization.Get ("title-gain"), charge);
			if (freeGold > 0) {
				message += string.Format ("\n{0}", Localization.Format ("shop-free-gold", string.Format ("(c){0}", freeGold)));
			}
		}

		if (gainStone > 0) {
			message += '\n';
			message += Localization.Format ("stone-crystal", string.Format ("(c){0}", gainStone));
		}
		// 钻石礼包
		if (data.ContainsKey ("red_packet")) {
			message += '\n';
			int redPacket = Convert.ToInt32 (data ["red_packet"]);
			message += Localization.Format ("shop-crystal-packet", redPacket);
		}

		// With the newcomer pack, the alert's close triggers, through a CLOSE_REWARD_WIN listener,
		// either coupon use (self-purchase) or bind advice. Otherwise the alert callback goes to
		// TryUseCoupon, bind advice, or the daily-task page for membership charges.
		if (newPlayerPack) {
			Alert.Init (message);
			if (charge > 0 && gift_target == 0) {
				Singleton<NotificationCenter>.Instance.AddListener (NotificationID.CLOSE_REWARD_WIN, OnCloseRewardHandler);
			} else {
				Singleton<NotificationCenter>.Instance.AddListener (NotificationID.CLOSE_REWARD_WIN, OnCloseRewardNoCoupon);
			}
			newPlayerPack = false;
		} else if (charge > 0 && gift_target == 0) {
			Alert.Init (message, TryUseCoupon);
		} else if (needBindAccoutAdvice) {
			Alert.Init (message, DoBindAcountAdvice);
		}else if(data.ContainsKey("memberExAt")||data.ContainsKey("memberAt")||data.ContainsKey("memberYearAt")){
			Alert.Init (message, ()=>{
				MyPage.RootPopClear();
				MyPage.RootPopUp("DailyTaskPage");
			});
		}else {
			Alert.Init (message);
		}


		// After any handled charge the gift target and coupon are cleared and the VIP label is
		// updated to the new level.
		SetGiftTarget ();
		coupon = null;
		gift_txt.text = Localization.Get ("gift-others");
		gift_to_txt.text = "";
		vip_lab.text = string.Format ("VIP {0}", Singleton<PlayerData>.Instance.vipLv);
	}

	/// <summary>
	/// Runs once: the handler removes itself after offering coupon use.
	/// </summary>
	void OnCloseRewardHandler (Notification no)
	{
		TryUseCoupon ();
		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.CLOSE_REWARD_WIN, OnCloseRewardHandler);
	}

	void OnCloseRewardNoCoupon (Notification no)
	{
		DoBindAcountAdvice ();
		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.CLOSE_REWARD_WIN, OnCloseRewardNoCoupon);
	}

	void TryUseCoupon ()
	{
		// Unlike RefreshCoupon, this check reads the type field on the package item itself and
		// does not filter expired items.
		List<ItemInfo> coupons = Singleton<PlayerData>.Instance.package.FindAll(m => m.type == "coupon"); 
		if (coupons.Count > 0) {
			// Opens the option panel and shows the coupon list; if there are no coupons, it goes
			// straight to bind advice.
			charge_option.gameObject.SetActive (true);
			tab_group.SetDefaultValue (0);
			OnSelectTab (1);
		} else {
			DoBindAcountAdvice ();
		}
	}

	/// <summary>
	/// True only while the account is unbound, the advice has not been shown yet, and the build
	/// does not use third-party sign-on.
	/// </summary>
	bool needBindAccoutAdvice{
		get{
			return !AccountData.IsBinded && !hintBindAccount&&!BuildSettings.instance.IsThirdPartySignOn;
		}
	}

	void DoBindAcountAdvice ()
	{
		if (needBindAccoutAdvice) {
			// Confirming the advice opens the status window on tab 3; hintBindAccount is set when
			// the alert is raised, not when it is confirmed.
			Alert.Init (Localization.Get ("bind-account-advise"), ()=>{
				GameObject infoGo = MyPage.RootPopUp ("StatusWin");
				PlayerInfoWin infoWin = infoGo.GetComponent<PlayerInfoWin> ();
				if (infoWin != null) {
					infoWin.SetInitTab (3);
				}
			});
			hintBindAccount = true;
		}
	}
}
