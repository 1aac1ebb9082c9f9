/*
 * Shows a player profile popup, filled either from the local PlayerData or from a cached
 * OtherPlayer record. ShowStatus sets the static isOther and otherPlayer fields, asking the server
 * for the player first when nothing is cached. It then opens the "StatusWin" popup. Refresh reads
 * those statics and passes one set of fields into Load, which writes every label. Refresh also
 * subscribes to the CHANGE_TITLE notification and the bind-account event, and OnDisable removes
 * both. The title list view is rebuilt from PlayerData.titleList by RefreshTitle each time it is
 * opened.
 */
using UnityEngine;
using System;


public class StatusWin : TabSubviewBase {

	/// <summary>
	/// Static, so ShowStatus can set it before the popup instance exists; Refresh later reads it to
	/// choose between otherPlayer and PlayerData.
	/// </summary>
	public static bool isOther;
	public static OtherPlayer otherPlayer;

	public UILabel name_txt;
	public UILabel id_txt;
	
	public UILabel liked_text;
	public UILabel charm_text;
	public UILabel lv_text;
	public UILabel score_text;
	public UILabel arena_text;
	
	public UISprite country_img;
	public UISprite player_icon_spr;
	public UIButton rename_btn;
	public UIButton close_btn;

	public UISprite level_progress_spr;

	public UIButton title_btn;

	public UILabel win1v1_txt;
	public UILabel win2v2_txt;
	public UILabel maxAllWin_txt;
	public UILabel maxScore_txt;
	public UILabel numHeroes_txt;
	public UILabel numTroops_txt;

	public GameObject title_view;
	public UIScrollView title_scroll;
	public UIGrid title_grid;
	public UIButton playback_btn;

	public GameObject info;

	public UIButton account_btn;
	public UILabel warning_txt;


    private Vector3 node_base_pos;
    private Vector3 node_offset;

    protected int playerScore;

    /// <summary>
    /// Uses the cached OtherPlayer when GetPlayer finds one. Otherwise it requests the player from
    /// the server, and only a successful callback re-reads the cache and opens the popup. On
    /// failure nothing opens, and the callback returns the status unchanged.
    /// </summary>
    public static void ShowStatus(int targetId)
    {
        otherPlayer = OtherPlayer.GetPlayer(targetId);
        
        if (otherPlayer != null)
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            // The statics must be set before RootPopUp, because Refresh on the opened popup reads
            // them.
            isOther = true;
            MyPage.RootPopUp("StatusWin");
        }
        else
        {
            WebSocketClient.instance.PlayerInfo(targetId, (bool s) =>
            {
                if (s)
                {
                    SoundManager.PlaySFX("Sounds/sfx/decide");
                    isOther = true;
                    // Looked up again because the first lookup returned null and the successful
                    // request is expected to have filled the cache.
                    otherPlayer = OtherPlayer.GetPlayer(targetId);
                    MyPage.RootPopUp("StatusWin");
                }
                return s;
            });
        }
    }

    /// <summary>
    /// Wires the buttons and creates the title cell pool from the titleCell template; RefreshTitle
    /// depends on this pool, so Awake must run before the title view is shown.
    /// </summary>
    protected virtual void Awake()
    {
        rename_btn.onClick.Add(new EventDelegate(Rename));
        title_btn.onClick.Add(new EventDelegate(ShowTitle));

        account_btn.onClick.Add(new EventDelegate(ShowAccountInfo));


        // title BG, title close buton/os
        UIEventListener.Get(titleCloseBtn.gameObject).onClick = HideTitle;
        UIEventListener.Get(titleBG.gameObject).onClick = HideTitle;

        cell_container = new ListContainer<TitleCell>(titleCell);
    }

    /// <summary>
    /// With at least one rename item, opens the purchase dialog with a callback that redraws
    /// name_txt after the rename. With none, an alert offers the shop: confirming closes StatusWin
    /// and opens ShopWin on its SHOP tab.
    /// </summary>
    private void Rename()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

		int itemNum = Singleton<PlayerData> .Instance.GetItemNum( ItemID.Rename );
		if( itemNum > 0 ) 	PurchaseWin.Init2( 100010, Localization.Get("change-name"), "(rename)", 1, null, delegate() {
				// The title prefix is drawn only when PlayerData.title is above zero, with the
				// text taken from showTitle; for example, showTitle "3" looks up the localization
				// key "title3".
				if(Singleton<PlayerData> .Instance.title>0){
				string title = Localization.Get("title"+Singleton<PlayerData> .Instance.showTitle);
				name_txt.text = string.Format("[[F0FB31]{0}[-]]{1}", title, Singleton<PlayerData> .Instance.nickname);
			} else {
				name_txt.text = Singleton<PlayerData> .Instance.nickname ;
			}
		}, null);

		else Alert.Init( Localization.Get("no-rename-card-quest") , delegate{
			MyPage.RootPopDown("StatusWin");
			ShopTabPage shopTab = MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
			shopTab.SetCurTab(ShopTabPage.TabID.SHOP );
		});



    }


    /// <summary>
    /// The list is rebuilt before the view is made visible, so it reflects the titles held right
    /// now.
    /// </summary>
    private void ShowTitle() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        RefreshTitle();
        title_view.SetActive(true);
    }
    public void HideTitle(GameObject go) {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        title_view.SetActive(false);
    }

    /// <summary>
    /// For another player it passes a fill of 0 and isOther true, so the level bar is empty and the
    /// own-profile controls are hidden. For the local player it uses showTitle and the level-up
    /// percentage computed from exp.
    /// </summary>
    public override void Refresh()
    {
        if (isOther)
        {

            Load(otherPlayer.id, otherPlayer.title, otherPlayer.nickname, otherPlayer.country,
                    otherPlayer.currentHero,otherPlayer.lv, otherPlayer.good, otherPlayer.charm,
                    otherPlayer.score,
                    otherPlayer.win1v1, otherPlayer.lose1v1, otherPlayer.win2v2, otherPlayer.lose2v2, otherPlayer.maxAllWin, otherPlayer.maxScore,
                    otherPlayer.heroCount,otherPlayer.troopCount,
                    0, true);
        }
        else
        {

            Load(Singleton<PlayerData>.Instance.id, Singleton<PlayerData>.Instance.showTitle, Singleton<PlayerData>.Instance.nickname, Singleton<PlayerData>.Instance.country,
                            Singleton<PlayerData>.Instance.currentHero,Singleton<PlayerData>.Instance.lv, Singleton<PlayerData>.Instance.good, Singleton<PlayerData>.Instance.charm,
                            Singleton<PlayerData>.Instance.score,
                            Singleton<PlayerData>.Instance.win1v1, Singleton<PlayerData>.Instance.lose1v1,Singleton<PlayerData>.Instance.win2v2, Singleton<PlayerData>.Instance.lose2v2,
                            Singleton<PlayerData>.Instance.maxAllWin, Singleton<PlayerData>.Instance.maxScore,
                            Singleton<PlayerData>.Instance.HeroCount, Singleton<PlayerData>.Instance.troopsInfo.Count,
                            Singleton<PlayerData>.Instance.GetLvUpPercent(Singleton<PlayerData>.Instance.exp), false);
        }

        // These subscriptions are undone in OnDisable; Reset is the virtual hook run after all
        // data is loaded.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CHANGE_TITLE, OnChangeTitle);
		WebSocketClient wsc = WebSocketClient.instance ;
		if( wsc != null ) WebSocketClient.instance.onBindAccount += this.onBindAccount ;
        Reset();
    }

    #region Title
    public TitleCell titleCell;
    public UIWidget titleBG;
    public UIButton titleCloseBtn;
    private ListContainer<TitleCell> cell_container;
    /// <summary>
    /// Always adds one fixed cell, Init(0, 1), first, then one cell per titleList entry with a
    /// positive "lv". An entry whose "lv" is "2" gives Init(key, 2); "0" is skipped. UnifyRest
    /// receives MoveAway, which hides any cell passed to it, before the grid is laid out.
    /// </summary>
    private void RefreshTitle() {
        cell_container.Reset();
        TitleCell cell;
        cell = cell_container.GetObject();
        cell.Init(0, 1);
        cell_container.MoveNext();
        cell.gameObject.SetActive(true);
        var e = Singleton<PlayerData>.Instance.titleList.GetEnumerator();
        while (e.MoveNext()) {
            int lv = Convert.ToInt32(e.Current.Value["lv"]);
            if (lv > 0) {
                cell = cell_container.GetObject();
                cell.Init(e.Current.Key, lv);
                cell_container.MoveNext();
                cell.gameObject.SetActive(true);
            }
        }
        cell_container.UnifyRest(MoveAway);
        title_grid.Reposition();
        title_scroll.ResetPosition();
    }
    #endregion Title

    protected virtual void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CHANGE_TITLE, OnChangeTitle);
		WebSocketClient wsc = WebSocketClient.instance ;
		if( wsc != null ) WebSocketClient.instance.onBindAccount -= this.onBindAccount ;
    }

    /// <summary>
    /// Always redraws name_txt from the local PlayerData, using the same prefix rule as the rename
    /// callback.
    /// </summary>
    private void OnChangeTitle(Notification no) {
        if (Singleton<PlayerData>.Instance.title > 0) {
            string title = Localization.Get("title" + Singleton<PlayerData>.Instance.showTitle);
            name_txt.text = string.Format("[[F0FB31]{0}[-]]{1}", title, Singleton<PlayerData>.Instance.nickname);
        } else {
            name_txt.text = Singleton<PlayerData>.Instance.nickname;
        }
    }

    private void MoveAway(MonoBehaviour unused) {
        unused.gameObject.SetActive(false);
    }

    /// <summary>
    /// Id of the player currently shown, kept so onBindAccount can rebuild the id text without
    /// reloading everything.
    /// </summary>
    int crtID;
    /// <summary>
    /// The isOther parameter hides the static field inside this method; it decides whether rename,
    /// title and info controls are visible.
    /// </summary>
    private void Load(int id,string titleIndex ,string name, string country, int hero, int lv, int good, int charm, int score, int win1v1, int lose1v1,int win2v2, int lose2v2,
                        int maxAllWin, int maxScore, int heroCount, int troopCount, float fillAmount,bool isOther  ) {
        crtID = id;

        rename_btn.gameObject.SetActive(!isOther);
        title_btn.gameObject.SetActive(!isOther);

        // A null or empty title index shows the bare name with no prefix.
        if (!string.IsNullOrEmpty( titleIndex)) {
            string title = Localization.Get("title"+titleIndex);
            name_txt.text = string.Format("[[F0FB31]{0}[-]]{1}", title, name); ; 
        } else {
            name_txt.text = name;
        }

		// The guest tag appears only on the local player's own profile while signed in as a guest.
		if( !isOther && AccountData.IsGuestUser )
			id_txt.text = string.Format("[11EE00][{2}][-] [0062A2]{0}: {1}[-]", Localization.Get("player-id"), crtID,Localization.Get("guest") );
		else id_txt.text = string.Format("[0062A2]{0}: {1}[-]", Localization.Get("player-id"), crtID);

        // Icon sprite name is built from the hero id; hero 12 gives "troop_12_circle".
        player_icon_spr.spriteName = "troop_"+hero+"_circle";
        country_img.spriteName = MyUtils.GetCountrySprite(country, country_img.atlas);
        country_img.MakePixelPerfect();


        charm_text.text = "[b]"+charm;

        lv_text.text = string.Format("[b]{0}", lv);

        score_text.text = "[b]" + score;
        this.playerScore = score;
        // The arena config is picked from the score, and its name is used as a localization key.
        var cfg = Grid.GetArenaByScore(score);

		arena_text.text = Localization.Format("arena-level", Localization.Get(cfg.name));

        int battleCount = win1v1 + lose1v1;
        // Win rate in percent: 3 wins and 1 loss give 75.0; with no battles it shows 100 instead
        // of dividing by zero.
        float winRate = battleCount > 0 ? ((float)win1v1 / battleCount) * 100 : 100;
        win1v1_txt.text = string.Format("[b]{0}[/b] [3470A2][sub]({1:F1}%)", win1v1, winRate);

        battleCount = win2v2 + lose2v2;
        winRate = battleCount > 0 ? ((float)win2v2 / battleCount) * 100 : 100;
        win2v2_txt.text = string.Format("[b]{0}[/b] [3470A2][sub]({1:F1}%)", win2v2, winRate);

        maxAllWin_txt.text = "[b]" + maxAllWin;
        maxScore_txt.text = "[b]" + maxScore;
        numHeroes_txt.text = "[b]" + heroCount;
        numTroops_txt.text = "[b]" + troopCount;
        liked_text.text = "[b]" + good;

        level_progress_spr.fillAmount = fillAmount;


        // The warning depends on the local AccountData even when another player is shown; there
        // the info panel holding it is hidden anyway at the next step.
        bool is_email = !string.IsNullOrEmpty(Singleton<AccountData>.Instance.email);
        bool is_phone = !string.IsNullOrEmpty(Singleton<AccountData>.Instance.phone);
        bool is_bind = is_email || is_phone;

        if (is_bind)
        {
            warning_txt.text = string.Empty;
        }
        else
        {
            warning_txt.text = Localization.Get("bind-account-warning");
        }

        info.SetActive(!isOther);

        // With third-party sign-on, an enabled bind option clears the warning; otherwise the whole
        // info panel is hidden, even on the local profile.
        if (BuildSettings.instance.IsThirdPartySignOn)
        {
            if (BraneVioConfig.BindAccountEnable)
            {
                warning_txt.text = string.Empty;
            }
            else
            {
                info.SetActive(false);
            }
        }






    }

    /// <summary>
    /// Empty virtual hook called at the end of each Refresh for derived windows.
    /// </summary>
    protected virtual void Reset() { }


	/// <summary>
	/// After an account bind, rewrites the id text without the guest tag and clears the warning;
	/// ignored while another player is shown.
	/// </summary>
	private void onBindAccount (){
		if( isOther )return;
		id_txt.text = string.Format("[0062A2]{0}: {1}[-]", Localization.Get("player-id"), crtID);
        warning_txt.text = string.Empty;
		title_scroll.ResetPosition();
	}


    /// <summary>
    /// Only acts when the topmost popup carries a PlayerInfoWin, which is then told which tab to
    /// open on.
    /// </summary>
    private void ShowAccountInfo()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        PlayerInfoWin pi = MyPage.root.popups.Peek().GetComponent<PlayerInfoWin>();
        if( pi != null )pi.SetInitTab(3);
    }


	private void CloseWin() {
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown(string.Empty);
	}	

	public void PlayBack(){
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootPopUp("RecordWin");
	}

	public void ShowArena(){
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootPopUp("ArenaLevelWin");
	}
}
