/*
 * Tabbed page for free rewards. It decides which tab buttons are visible from the online state,
 * build config, VIP rights and ad support, picks the first tab to open, and sets the title for
 * each tab. While enabled, it also listens for hint-word notifications and shows each one on a
 * label with a short rise-and-fade animation.
 */
using UnityEngine;


public class FreeBonusWin : TabPageBase
{
	public UILabel lbl_save_qr_info;
    public UILabel lbl_title;

	TweenPosition save_info_pos_tween;
	TweenAlpha save_info_alpha_tween;



	/// <summary>
	/// Returns the tab to open first, in the priority check-in (only when the player can check in),
	/// free gold, invite, WeChat, or -1 if none is visible. Tab index 4 is toggled but never
	/// chosen. The free gold tab needs an offline game, its config flag, no no-ad VIP right and at
	/// least one supported ad type.
	/// </summary>
	protected override int RefreshTabButtonVisibility()
	{
		int firstTabIndex = -1;
		
		UISprite spr_checkin = tab_group.spr_tab_array[0];
		UISprite spr_invite = tab_group.spr_tab_array[1];
		UISprite spr_freegold = tab_group.spr_tab_array[2];
		UISprite spr_wechat = tab_group.spr_tab_array[3];
		UISprite spr_gb = tab_group.spr_tab_array[4];
		
		spr_freegold.gameObject.SetActive( !RoomData.isOnlineGame && BraneVioConfig.ShowFreeGold && (!Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.no_ad)) && (AdBridge.IsRewardedVideoSupported() || AdBridge.IsVideoInterstitialSupported() || AdBridge.IsStaticInterstitialSupported()) );
		
		spr_checkin.gameObject.SetActive( !RoomData.isOnlineGame );
		spr_invite.gameObject.SetActive( BraneVioConfig.ShareEnable );
		
		spr_wechat.gameObject.SetActive( BraneVioConfig.WechatShareEnable );
		// Tab index 4 is shown exactly when the WeChat tab is hidden.
		spr_gb.gameObject.SetActive(!BraneVioConfig.WechatShareEnable);
		
		if( PlayerData.CanCheckIn && spr_checkin.gameObject.activeSelf ) 
		{
			firstTabIndex = 0;
		}
		else if( spr_freegold.gameObject.activeSelf ) 
		{
			firstTabIndex = 2;
		}
		else if( spr_invite.gameObject.activeSelf ) 
		{
			firstTabIndex = 1;
		}
		else if( spr_wechat.gameObject.activeSelf )
		{
			firstTabIndex = 3;
		}
		
		return firstTabIndex;
	}
	
	public void SetInitTab( int tabID )
	{
		// Marks the tab as the group's default, then runs the same handling as a click on it.
		tab_group.SetDefaultValue( tabID );
		OnClickTab( tabID );
	}
	
	protected override void OnEnter()
	{
		base.OnEnter();
	}
	
	protected override string GetTabById(int tabID)
	{
		if( tabID == 0 )
			return "checkin";
		else if( tabID == 1 )
			return "invite";
		else if( tabID == 2 )
			return "free-gold";
		else if( tabID == 3 )
			return "wechat";
		
		return string.Empty;
	}
	
	protected override void OnClickTab(int tabID)
	{
		base.OnClickTab(tabID);
		
		if (tabID == 0)
		{
			lbl_title.text = Localization.Get("checkin");
		}
		else if (tabID == 1)
		{
			lbl_title.text = Localization.Get("invite");
		}
		else if (tabID == 2)
		{
			lbl_title.text = Localization.Get("free-gold");
		}
		else if (tabID == 3)
		{
			lbl_title.text = BuildSettings.instance.IsChinese ? Localization.Get("wechat") : Localization.Get("wechat-foreign");
		}
	}


	void OnEnable()
	{
        var label = this.tab_group.spr_tab_array[3].GetComponentInChildren<UILabel>();
		if (label != null) {
			label.text = BuildSettings.instance.IsChinese ? Localization.Get("wechat") : Localization.Get("wechat-foreign");
		}
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_HINT_WORDS, OnNotification);
	}

	void OnDisable()
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_HINT_WORDS, OnNotification);
	}

	void OnNotification(Notification no)
	{
		if(no.id == NotificationID.SHOW_HINT_WORDS)
		{
			string str = (string)no.GetInfo(0);
			ShowHintWord(str);
		}
	}

	void ShowHintWord(string text)
	{
		lbl_save_qr_info.gameObject.SetActive(true); 
		lbl_save_qr_info.text = text;
		// The tweens are added once and reused. Their from and to values are captured on the first
		// call, so later calls start from that original position.
		if (save_info_pos_tween == null)
		{
			save_info_pos_tween = lbl_save_qr_info.gameObject.AddComponent<TweenPosition>();
			save_info_pos_tween.from = lbl_save_qr_info.transform.localPosition;
			save_info_pos_tween.to = lbl_save_qr_info.transform.localPosition+new Vector3(0.0f,50.0f,0);
			save_info_pos_tween.duration = 0.5f;
			save_info_pos_tween.delay =0.5f;
		}
		
		
		if (save_info_alpha_tween == null)
		{
			save_info_alpha_tween = lbl_save_qr_info.gameObject.AddComponent<TweenAlpha>();
			save_info_alpha_tween.from = 1.0f;
			save_info_alpha_tween.to = 0.01f;
			save_info_alpha_tween.duration = 0.3f;
			save_info_alpha_tween.delay = 0.7f;
		}
		
		// Both tweens restart on each call. The label rises 50 units over 0.5 s after a 0.5 s
		// delay and fades to 0.01 alpha over 0.3 s after a 0.7 s delay, so both end at 1.0 s. The
		// label stays active afterwards.
		save_info_pos_tween.ResetToBeginning();
		save_info_alpha_tween.ResetToBeginning();
		
		save_info_pos_tween.PlayForward();
		save_info_alpha_tween.PlayForward();
	}
}
