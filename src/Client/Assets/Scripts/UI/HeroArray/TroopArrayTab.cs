/*
 * Builds and runs the troop-arrangement tab. A scroll view lists, from top to bottom, the current
 * hero and the selected troops, then owned but unselected entities (including unexpired trial
 * items), then entities the player does not own, each laid out on a grid from fixed spacings.
 * ShowTroopList destroys every rebuildable child and refills the three icon sets. Click handling,
 * shaking and swap animations later search those sets by troop ID. A click opens the hero or troop
 * info tab; in SwitchTroop state, a click on a selected troop sends a ChooseTroop request, and on
 * success the list is rebuilt and icons are animated from their captured old positions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TroopArrayTab : TabSubviewBase {
	/// <summary>
	/// Template icon. It is used as-is for the first selected troop and cloned for every other
	/// icon; it is in keepSet, so list rebuilds never destroy it.
	/// </summary>
	public GameObject go_troopIcon;
	public GameObject go_titleSelected;
	public GameObject go_titleTroopGot;
	public GameObject go_titleComingSoon;
	public UISprite spr_hero_icon;
	public UISprite spr_hero_frame;
	public UIScrollView scrollView;
	public UIWidget widget_dragScrollView;
	public UISprite spr_troopHelp;
	public UISprite spr_buffDetail;
	public HeroInfoTab tab_hero;
	public TroopInfoTab tab_troop;
	public UISprite srcoll_bg;
	public StrengthModule strengthModule;
	public BuffDetailView buffView;
	
	private TroopIcon baseTroopIcon;
	private TroopIcon heroIcon;
	private float titleStartY;
	private float titleStartX;
	private float iconStartX;
	/// <summary>
	/// Troop ID whose info tab is open, or -1 for none. In SwitchTroop state it is also the troop
	/// that takes the slot of a clicked selected icon.
	/// </summary>
	private int crtTroopID = -1;
	private int crtHeroID = -1;

	/// <summary>
	/// Scroll-view children that DestroyChildren spares on each rebuild; any other child of the
	/// scroll view is destroyed by ShowTroopList, so a new static child must be added here in
	/// Awake.
	/// </summary>
	private HashSet<GameObject> keepSet = new HashSet<GameObject> ();
	/// <summary>
	/// These three sets are cleared and refilled by ShowTroopList, so any icon reference taken
	/// before a rebuild must be looked up again afterwards.
	/// </summary>
	private HashSet<TroopIcon> selectSet = new HashSet<TroopIcon> ();
	private HashSet<TroopIcon> unselectSet = new HashSet<TroopIcon> ();
	private HashSet<TroopIcon> notownSet = new HashSet<TroopIcon> ();

	public HashSet<TroopIcon> SelectSet{
		get{
			return selectSet;
		}
	}

	public HashSet<TroopIcon> UnselectSet{
		get{
			return unselectSet;
		}
	}

	public HashSet<TroopIcon> NotOwnSet{
		get{
			return notownSet;
		}
	}

	/// <summary>
	/// Only clears the selected troop ID; the state and any open tab are left as they are.
	/// </summary>
	public void ClearID(){
		crtTroopID = -1;
	}

	/// <summary>
	/// In SwitchTroop, icons in selectSet shake and a click on one of them is treated as the target
	/// of a swap.
	/// </summary>
	public enum State{
		Normal,
		SwitchTroop,
	}

	/// <summary>
	/// Six per row in the selected section, nine per row in the lower two sections; spacings are
	/// local UI units.
	/// </summary>
	private const int NUM_PER_LINE = 6;
	private const int NUM_PER_LINE_TOTAL = 9;
	private const float ICON_DISTANCE_X = 105;
	private const float ICON_DISTANCE_Y = 114;
	private const float TITLE_DISTACE_Y = 40;

	private State _crtState = State.Normal;

	public State crtState{
		get{ return _crtState;}
		private set{ _crtState = value;}
	}

	/// <summary>
	/// Registered once per object; unlike the notification listeners, these handlers stay attached
	/// while the object is disabled.
	/// </summary>
	void Awake(){
		UIEventListener.Get (spr_troopHelp.gameObject).onClick += OnClickHelp;
		UIEventListener.Get (spr_buffDetail.gameObject).onClick += OnClickBufferDetail;

		keepSet.Add (go_troopIcon);
		keepSet.Add (go_titleSelected);
        keepSet.Add (go_titleTroopGot);
		keepSet.Add (go_titleComingSoon);
		keepSet.Add (spr_hero_icon.gameObject);
		keepSet.Add (widget_dragScrollView.gameObject);
		keepSet.Add (srcoll_bg.gameObject);

		baseTroopIcon = go_troopIcon.GetComponent<TroopIcon>();

		heroIcon = spr_hero_icon.GetComponent<TroopIcon>();
		heroIcon.SetClickCallback(OnClickTroopIcon);

        scrollView.ResetPosition();

        // Defers the first list build to the second Update after Awake.
        _init_frame_count = 2;

        Localization.onLocalize += OnLocalize;
    }

    /// <summary>
    /// Only refreshes the info tabs that are open, and only while this object is active; the icon
    /// grid is not rebuilt here.
    /// </summary>
    private void OnLocalize()
    {
        if (gameObject.activeSelf)
        {
            if (tab_troop.IsOpen())
            {
                tab_troop.RefreshInfo(tab_troop.CrtID);
            }
            if (tab_hero.IsOpen())
            {
                tab_hero.RefreshInfo(tab_hero.CrtID);
            }
        }
    }

    /// <summary>
    /// ShowTroopList reads the title position again and overwrites iconStartX, so these values only
    /// matter until the first rebuild.
    /// </summary>
    void Start(){
		titleStartY = go_titleSelected.transform.localPosition.y;
		titleStartX = go_titleSelected.transform.localPosition.x;
		iconStartX = -120;	
	}

    private int _init_frame_count = 2;
    /// <summary>
    /// Counts down once per frame. Starting at 2, the first Update leaves 1 and the second reaches
    /// 0 and builds the list with a position reset; after that, Update does nothing.
    /// </summary>
    void Update() {
        if (_init_frame_count > 0)
        {
            _init_frame_count--;
            if (_init_frame_count == 0)
            {
                ShowTroopList(true);
            }
        }
    }

	/// <summary>
	/// Listeners exist only while enabled and are removed in OnDisable with the same handlers, so
	/// notifications sent while the tab is hidden are not handled.
	/// </summary>
	void OnEnable(){
		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GLYPHS_CHANGE, OnGlyphsChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
	}

	void OnDisable(){
		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GLYPHS_CHANGE, OnGlyphsChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
    }

    /// <summary>
    /// Matches the Awake subscription, which stays in place while the object is only disabled.
    /// </summary>
    void OnDestroy()
    {
        Localization.onLocalize -= OnLocalize;
    }

    /// <summary>
    /// Info slot 0 holds the view name. Only "ShopWin" closes the troop tab and rebuilds the list,
    /// keeping the scroll position.
    /// </summary>
    void OnViewBringToFront(Notification no)
    {
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
        {
            return;
        }

        string viewname = (string)no.GetInfo(0);
        if (viewname.Equals("ShopWin"))
        {
            tab_troop.SuddenClose();
            ShowTroopList(false);
        }
    }

	/// <summary>
	/// Full reset: closes both tabs, returns to Normal (which stops any shaking), clears the
	/// selection, then rebuilds the list, hero frame and strength value in that order.
	/// </summary>
	public override void Refresh(){
		MyPage.ReplaceSubview("TroopTabPage", "TroopArrayTab");
		HeroSkillController.CreateCurrentSkillData();
        buffView.gameObject.SetActive(false);
		tab_hero.SuddenClose();
		tab_troop.SuddenClose();
		SetState(State.Normal);
		crtTroopID = -1;
		strengthModule.HideAddition();

		ShowTroopList();
		RefreshHeroInfo(true);
		RefreshStrength();
    }

    /// <summary>
    /// A no-op for the current state, so shaking is not restarted. Only icons in selectSet shake or
    /// stop, and entering SwitchTroop also resets the scroll position.
    /// </summary>
    public void SetState(State s){
		if(crtState == s){
			return;
		}

		crtState = s;
		foreach(TroopIcon icon in selectSet){
			if(s == State.SwitchTroop){
				icon.Shake();
			}
			else{
				icon.StopShake();
			}
		}

		if(crtState == State.SwitchTroop){
			scrollView.ResetPosition();
		}
	}

    /// <summary>
    /// Set from elsewhere; the next ShowTroopList regenerates skill data once and clears it.
    /// </summary>
    public static bool glyphs_changed;
    /// <summary>
    /// Rebuilds every icon. A y cursor moves down from the top title through the three sections,
    /// and the total height sets the drag area. When resetPos is false, the scroll offset is kept.
    /// </summary>
    public void ShowTroopList(bool resetPos = true) {
        bool needSyncTrial = false;

        /// update skill data
        if (glyphs_changed)
        {
            HeroSkillController.CreateCurrentSkillData();
            glyphs_changed = false;
        }

		GameObjectExtension.DestroyChildren (scrollView.gameObject, keepSet);
        
		// player hero
		titleStartY = go_titleSelected.transform.localPosition.y;
		titleStartX = go_titleSelected.transform.localPosition.x;
        iconStartX = -448;
		Vector3 pos = Vector3.zero;
		int n;

		//title selected
		float y = titleStartY;
		float x;
        pos.x = titleStartX;
		pos.y = titleStartY;
		// This title is parked at the top position here and moved below the selected section later
		// in this method.
		go_titleTroopGot.transform.localPosition = pos;
		y -= TITLE_DISTACE_Y;

        //hero
        spr_hero_icon.spriteName = string.Format("troop_{0}", Singleton<PlayerData>.Instance.currentHero);
        HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
        heroIcon.SetTroopID(heroInfo.id);
        // A maxed skill level takes precedence over a maxed hero level when picking the frame.
        if (heroInfo.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
        {
            spr_hero_frame.spriteName = "hero_frame_big_3";
        }
        else if (heroInfo.level >= GlobalConfig.HERO_LEVEL_MAX)
        {
            spr_hero_frame.spriteName = "hero_frame_big_2";
        }
        else
        {
            spr_hero_frame.spriteName = "hero_frame_big_1";
        }
        spr_hero_frame.height = 158;

        // Drops the cursor by 158 - 26.9 = 131.1 units to the selected-troops row.
        y -= (158 - 26.9f);

		selectSet.Clear();
		// The first selected row starts 60 units right of the grid origin, at x = -388.
		x = iconStartX + 60f;
		
		n = 1;
		foreach(int iconID in Singleton<PlayerData>.Instance.troopSelected){
            EnetityInfo ei = Grid.GetEnetityInfoByID(iconID);
			TroopIcon infoItem;
			// The first slot reuses the template object instead of cloning it, which is why the
			// template is in keepSet.
			if(n == 1){
				infoItem = baseTroopIcon;
			}
			else{
				infoItem = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
            }
            EnetityInfo detailInfo = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, iconID, 1);
            infoItem.SetClickCallback(OnClickTroopIcon);
			infoItem.SetTroopID((int)ei.id);

            /// 试用部队
            if (!Singleton<PlayerData>.Instance.troopsInfo.ContainsKey((int)ei.id))
            {
                foreach (var item in Singleton<PlayerData>.Instance.trialItems)
                {
                    int iid = item.Key;
                    DateTime dt = DataParser.ParseDateTime(item.Value);
                    if (dt <= Singleton<ServerData>.Instance.Now)
                    {
                        needSyncTrial = true;
                    }
                    ItemProperty p = Singleton<ItemConfig>.Instance.GetItemProperty(iid);
                    Dictionary<string, int> v = DataParser.DeserializeObject<Dictionary<string, int>>(p.value);
                    int eid = v["id"];
                    if ((int)ei.id == eid)
                    {
                        infoItem.SetTrial(iid);
                        break;
                    }
                }
            }
            ((TroopDetailIcon)infoItem).SetDetail(detailInfo);

            pos = infoItem.transform.localPosition;
			// Icons 4 to 6 get an extra 210-unit gap. Traced: n = 1..3 at x = -388, -283, -178; n
			// = 4..6 at -73+210 = 137, 242, 347. After n = 6, y drops a row and x returns to -448
			// without the 60 offset.
			if(n > NUM_PER_LINE/2 && n <= NUM_PER_LINE){
				pos.x = x + ICON_DISTANCE_X * 2f;
			}else{
				pos.x = x;
			}
			pos.y = y;
			infoItem.transform.localPosition = pos;
			if(n == NUM_PER_LINE){
				y -= ICON_DISTANCE_Y;
				x = iconStartX;
			}
			else{
				x += ICON_DISTANCE_X;
			}

			infoItem.name = "troop" + ei.id.ToString();
            selectSet.Add(infoItem);
			n++;
		}

		// Net move of -68.4 before the next title.
		y -= ICON_DISTANCE_Y;
		y += 45.6f;

		//title title_troop
        
		pos = go_titleTroopGot.transform.localPosition;
		pos.x = titleStartX;
		pos.y = y;
		go_titleTroopGot.transform.localPosition = pos;
		y -= TITLE_DISTACE_Y;
		
		// 36 * 1.9 = 68.4 units between a title and its first icon row.
		y -= 36*1.9f;
		
		// player troop

		iconStartX = -448;
		unselectSet.Clear();
		x = iconStartX;
		n = 1;
        int total = Grid.eneityInfos.Length;
        // Index of the first hero in eneityInfos, or 0 if none; the not-owned section starts its
        // wrap-around scan there.
        int hero_idx = 0;
        for(int i=0; i<total; ++i) {
            EnetityInfo ei = Grid.eneityInfos[i];
            if (ei.IsHero()) {
                hero_idx = i;
                break;
            }
        }
        List<int> id_keys = new List<int>(Grid.enetityDic.Keys);
        // IDs above 1000 sort first, ascending, then IDs up to 1000, ascending; e.g. {5, 2001,
        // 900, 1500} becomes 1500, 2001, 5, 900.
        id_keys.Sort((a, b) =>
        {
            if (a <= 1000 && b > 1000)
            {
                return 1;
            }

            if (b <= 1000 && a > 1000)
            {
                return -1;
            }

            return a.CompareTo(b);
        });

        // Each ID can add two icons: the owned entity and, separately, a trial version.
        foreach(int id in id_keys){
            EnetityInfo ei = Grid.enetityDic[id];
            bool add = true;
            // Skipped if not owned as a hero or troop, already selected, or the current hero.
            if (!Singleton<PlayerData>.Instance.HasHero((int)ei.id) && !Singleton<PlayerData>.Instance.HasTroop((int)ei.id)) {
                add = false;
            }

            if (add && Array.FindIndex(Singleton<PlayerData>.Instance.troopSelected, m => m == (int)ei.id) >= 0)
            {
                add = false;
            }

            if (add && (int)ei.id == Singleton<PlayerData>.Instance.currentHero)
            {
                add = false;
            }

            if (add) {
				TroopIcon infoItem = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
				infoItem.SetClickCallback(OnClickTroopIcon);
				infoItem.SetTroopID((int)ei.id);
                if (!ei.IsHero())
                {
                    EnetityInfo detailInfo = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, (int)ei.id, 1);
                    ((TroopDetailIcon)infoItem).SetDetail(detailInfo);
                }
                pos = infoItem.transform.localPosition;
				pos.x = x;
				pos.y = y;
				infoItem.transform.localPosition = pos;
				// Nine per row: x runs -448, -343, ... to 392 for the ninth icon, then y drops 114
				// and x wraps.
				if(n % NUM_PER_LINE_TOTAL == 0){
					y -= ICON_DISTANCE_Y;
					x = iconStartX;
				}
				else{
					x += ICON_DISTANCE_X;
				}

				infoItem.name = "troop" + ei.id.ToString();
                unselectSet.Add(infoItem);
                n++;
            }

            // trial
            int tid = id + 30000;
            if (Singleton<PlayerData>.Instance.trialItems.ContainsKey(tid))
            {
                add = true;
                // A trial icon is skipped when the entity is selected, when it is a non-hero troop
                // that is already owned, or when its expiry is at or before server time. An owned
                // hero can therefore appear twice.
                if(Array.FindIndex(Singleton<PlayerData>.Instance.troopSelected, m => m == (int)ei.id) >= 0){
                    add = false;
                }

                if (add && !EnetityInfo.IsHero(id) && Singleton<PlayerData>.Instance.HasTroop(id))
                {
                    add = false;
                }

                if (add)
                {
                    DateTime dt = DataParser.ParseDateTime(Singleton<PlayerData>.Instance.trialItems[tid]);
                    if (dt <= Singleton<ServerData>.Instance.Now)
                    {
                        add = false;
                    }
                }
                if (add)
                {
                    TroopIcon infoItem = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
                    infoItem.SetClickCallback(OnClickTroopIcon);
                    infoItem.SetTroopID((int)ei.id);
                    infoItem.SetTrial(tid);
                    if (!ei.IsHero())
                    {
                        EnetityInfo detailInfo = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, (int)ei.id, 1);
                        ((TroopDetailIcon)infoItem).SetDetail(detailInfo);
                    }
                    pos = infoItem.transform.localPosition;
                    pos.x = x;
                    pos.y = y;
                    infoItem.transform.localPosition = pos;
                    if (n % NUM_PER_LINE_TOTAL == 0)
                    {
                        y -= ICON_DISTANCE_Y;
                        x = iconStartX;
                    }
                    else
                    {
                        x += ICON_DISTANCE_X;
                    }

                    infoItem.name = "troop" + ei.id.ToString();
                    unselectSet.Add(infoItem);
                    n++;
                }
            }
        }
        // n is one past the icon count. If the last row is partial, the cursor drops a row; e.g.
        // 10 icons gives n = 11 and 11 % 9 = 2, so it drops, while 9 icons gives 10 % 9 = 1,
        // already dropped by the wrap.
        if(n % NUM_PER_LINE_TOTAL != 1) {
			y -= ICON_DISTANCE_Y;
		}

		y += 45.6f;

		//title title_comingsoon
        
		pos = go_titleComingSoon.transform.localPosition;
		pos.x = titleStartX;
		pos.y = y;
		go_titleComingSoon.transform.localPosition = pos;
		y -= TITLE_DISTACE_Y;
		
		y -= 36*1.9f;
		// player troop
		notownSet.Clear();
		x = iconStartX;
		n = 1;
		// Scans every entity starting at hero_idx and wrapping; e.g. total 10 and hero_idx 4
		// visits 4..9, then 0..3.
		for(int i = 0; i < total; i++){
            // start at hero
            int idx = (i + hero_idx) % total;
            EnetityInfo ei = Grid.eneityInfos[idx];
            // These two IDs are never listed in this section.
            if ((int)ei.id == 2001 || (int)ei.id == 2002) {
                continue;
            }
            if (ei.hidden)
            {
                continue;
            }
            if (Singleton<PlayerData>.Instance.HasHero((int)ei.id) || Singleton<PlayerData>.Instance.HasTroop((int)ei.id)) {
				continue;
			}

			TroopIcon infoItem = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
			infoItem.SetClickCallback(OnClickTroopIcon);
			infoItem.SetTroopID((int)ei.id, false);
            if (!ei.IsHero())
            {
                EnetityInfo detailInfo = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, (int)ei.id, 1);
                ((TroopDetailIcon)infoItem).SetDetail(detailInfo);
            }
            pos = infoItem.transform.localPosition;
			pos.x = x;
			pos.y = y;
			infoItem.transform.localPosition = pos;
			if(n % NUM_PER_LINE_TOTAL == 0){
				y -= ICON_DISTANCE_Y;
				x = iconStartX;
			}
            else
            {
                x += ICON_DISTANCE_X;
                if (i == Grid.eneityInfos.Length - 1)
                {
                    y -= ICON_DISTANCE_Y;
                }
            }

            infoItem.name = "troop" + ei.id.ToString();
			notownSet.Add(infoItem);
			n++;
		}

		// Content height from the top title down to the cursor, rounded up; e.g. titleStartY 0 and
		// y -1234.5 give 1235.
		widget_dragScrollView.height = Mathf.CeilToInt(titleStartY - y);
        if (resetPos)
        {
            scrollView.ResetPosition();
        }
        // Triggered by an expired trial seen during the selected-section scan. A successful Trial
        // call refreshes the lobby hero icon and rebuilds this list with a position reset.
        if (needSyncTrial)
        {
            WebSocketClient.instance.Trial(0, (s) =>
            {
                if (s)
                {
                    LobbyPage.instance.RefreshHeroIcon();
                    ShowTroopList();
                    return true;
                }
                return false;
            });
        }
    }

    /// <summary>
    /// Static buffers shared across instances, sized to the selection count. They hold each
    /// selected troop's ID and icon position, in troopSelected order, from just before a swap
    /// request.
    /// </summary>
    private static dfList<int> _intBuffer = new dfList<int>(GlobalConfig.TROOP_SELECTED_NUM);
    private static dfList<Vector3> _v3Buffer = new dfList<Vector3>(GlobalConfig.TROOP_SELECTED_NUM); 

	/// <summary>
	/// Updates the hero frame and re-applies each hero icon's troop ID. The trialId is read before
	/// SetTroopID and applied again afterwards. The refreshPainting argument is not read here.
	/// </summary>
	void RefreshHeroInfo(bool refreshPainting = false){

		HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList [Singleton<PlayerData>.Instance.currentHero];

        if (heroInfo.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
        {
            spr_hero_frame.spriteName = "hero_frame_big_3";
        }
        else if (heroInfo.level >= GlobalConfig.HERO_LEVEL_MAX)
        {
            spr_hero_frame.spriteName = "hero_frame_big_2";
        }
        else
        {
            spr_hero_frame.spriteName = "hero_frame_big_1";
        }

        /// trial
        foreach (TroopIcon troop in unselectSet)
        {
            if (EnetityInfo.IsHero(troop.GetTroopID()))
            {
                int tid = troop.trialId;
                troop.SetTroopID(troop.GetTroopID());
                troop.SetTrial(tid);
            }
        }
        foreach (TroopIcon troop in selectSet)
        {
            if (EnetityInfo.IsHero(troop.GetTroopID()))
            {
                int tid = troop.trialId;
                troop.SetTroopID(troop.GetTroopID());
                troop.SetTrial(tid);
            }
        }
    }

    void RefreshStrength(){
		strengthModule.RefreshValue();
	}

	/// <summary>
	/// Closes whichever info tab is open and clears the selection, leaving the state unchanged.
	/// </summary>
	void CloseTabView(){
		if (tab_hero.IsOpen()) {
			tab_hero.CloseView();
		}
		if (tab_troop.IsOpen()) {
			tab_troop.CloseView();
		}
		crtTroopID = -1;
	}

	/// <summary>
	/// Only one info tab is open at a time. The hero tab is opened and then refreshed, while the
	/// troop tab is refreshed and then opened; each sends its own notification.
	/// </summary>
	void OpenTabView(int troopID, int trialId = 0){
		if (EnetityInfo.IsHero (troopID)) {
			if(tab_troop.IsOpen()){
				tab_troop.CloseView();
			}
			tab_hero.OpenView();
			tab_hero.RefreshInfo(troopID);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_HERO_INFO);
		} else {
			if(tab_hero.IsOpen()){
				tab_hero.CloseView();
			}
			tab_troop.RefreshInfo(troopID);
			tab_troop.OpenView();
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_TROOP_INFO);
		}
    }

	/// <summary>
	/// Linear search returning the first icon with the ID, or null; set enumeration order is
	/// undefined when two icons share an ID.
	/// </summary>
	TroopIcon FindTroopIconInSet(HashSet<TroopIcon> iconSet, int troopId){
		foreach(TroopIcon icon in iconSet){
			if(icon.GetTroopID() == troopId){
				return icon;
			}
		}

		return null;
	}

    /// <summary>
    /// Clicking the same non-hero icon again closes the tab. Clicking a selected troop in
    /// SwitchTroop swaps in crtTroopID, and any other click selects the troop and opens its info.
    /// </summary>
    private void OnClickTroopIcon(GameObject go, int troopID)
    {
        if (crtTroopID == troopID && !EnetityInfo.IsHero(troopID))
        {
            if (crtState == State.SwitchTroop) {
				SetState(State.Normal);
			}
            CloseTabView();
            SoundManager.PlaySFX("Sounds/sfx/cancel");
        }
        else
        {
			if(crtState == State.SwitchTroop && Singleton<PlayerData>.Instance.IsTroopSelected(troopID)) {
				TroopIcon iconComponent = go.GetComponent<TroopIcon>();
				// oldID leaves slot idx in troopSelected; newID is the troop picked earlier, which
				// must be in unselectSet for the success callback to find it.
				int oldID = iconComponent.GetTroopID();
				int newID = crtTroopID;
				int idx = Array.IndexOf(Singleton<PlayerData>.Instance.troopSelected, oldID);

                // 计算动画顺向
                _intBuffer.Clear();
                _v3Buffer.Clear();
                foreach (int id in Singleton<PlayerData>.Instance.troopSelected)
                {
                    var tIcon = FindTroopIconInSet(selectSet, id);
                    _intBuffer.Add(id);
                    _v3Buffer.Add(tIcon.transform.localPosition);
                }

				Singleton<NotificationCenter>.Instance.Notify(NotificationID.CHANGE_TROOP);
				// targetPos is read from the old unselectSet before ShowTroopList rebuilds it.
				// After the rebuild, the incoming troop animates from there into its slot, and the
				// outgoing troop animates from the slot to its new unselected position.
				WebSocketClient.instance.ChooseTroop(newID, idx, (s) => {
					if(s) {
						TroopIcon iconToReplace = FindTroopIconInSet(unselectSet, newID);
						Vector3 targetPos = iconToReplace.transform.localPosition;

						tab_troop.RefreshInfo(tab_troop.CrtID);
						SetState(State.Normal);
						ShowTroopList(false);
						RefreshStrength();

						TroopIcon oldInSelected = FindTroopIconInSet(selectSet, newID);
						TroopIcon oldInUnselected = FindTroopIconInSet(unselectSet, oldID);
						Vector3 posInSelected = oldInSelected.transform.localPosition;
						Vector3 posInUnselected = oldInUnselected.transform.localPosition;
						oldInSelected.MovePos(targetPos, posInSelected, .2f);
						oldInUnselected.MovePos(posInSelected, posInUnselected, .2f);

                        // 计算动画反向
                        int[] sels_after = Singleton<PlayerData>.Instance.troopSelected;
                        for (int i = 0; i < _intBuffer.Count; ++i)
                        {
                            int id = _intBuffer[i];
                            var tIcon = FindTroopIconInSet(selectSet, id);
                            if (tIcon != null && tIcon.transform.localPosition != _v3Buffer[i])
                            {
                                tIcon.MovePos(_v3Buffer[i], tIcon.transform.localPosition, .2f);
                            }
                        }

						ClearID();

						// A completed swap marks tutorial step 1102 as finished if it is not
						// already.
						if(!TutorialManager.Instance.IsTutorialFinished(1102)){
							TutorialManager.Instance.ForceRecordTutorialFinish(1102);
						}

						return true;
					}
					return false;
				});
			}
			else{
				// Any other click leaves swap mode before opening the clicked troop's info.
				SetState(State.Normal);
				crtTroopID = troopID;
                TroopIcon iconComponent = go.GetComponent<TroopIcon>();
                OpenTabView(crtTroopID, iconComponent.trialId);
			}

            if(EnetityInfo.IsHero(troopID)){
				SoundManager.PlaySFX ("Sounds/sfx/common_switch_on");
			}
			else{
				SoundManager.PlaySFX("Sounds/sfx/decide");
			}
        }
    }

	void OnClickHelp(GameObject go){
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		MyPage.RootPopUp ("TroopHelpWin");
	}

	void OnClickBufferDetail(GameObject go){
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		buffView.Show();
	}
    
    /// <summary>
    /// Hero changes update only the frame and strength; the grid is not rebuilt.
    /// </summary>
    void OnHeroInfoChanged(Notification no){
		RefreshHeroInfo ();
		RefreshStrength ();
	}

    /// <summary>
    /// Glyph changes regenerate skill data directly and rebuild without resetting the scroll.
    /// </summary>
    void OnGlyphsChanged(Notification no){
		HeroSkillController.CreateCurrentSkillData ();
		ShowTroopList (false);
		RefreshStrength ();
	}

	/// <summary>
	/// Checks run in order: level cap or upgrade block, then gold. A confirmation dialog showing
	/// the cost follows, and a successful level-up refreshes the hero frame.
	/// </summary>
	void OnClickUpgrade(){
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		int heroID = Singleton<PlayerData>.Instance.currentHero;
		HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList [heroID];

		int maxLevel = (int)Grid.GetGameConfig("hero_level_limit");
		if (heroInfo.level >= maxLevel || !HeroInfoTab.UpgradeEnable(heroID)) {
			Alert.Init(Localization.Get("can-not-upgrade-hero"));
			return;
		}

		if (!HeroInfoTab.IsUpgradeAffordable(heroID)) {
            Alert.Init(Localization.Get("not-enough-gold"), () => {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_EXCHANGE);
            });
            return;
		}
		
		string text = string.Format ("{0}", Localization.Format("purchase-cost", "(g)" + HeroInfoTab.GetCost(heroID)));
        Alert.Init(text, () =>
        {
            WebSocketClient.instance.HeroLevelUp(heroID, (s) =>
            {
                if (s)
                {
                    RefreshHeroInfo();
                    return true;
                }
                return false;
            });
        });
    }

	void OnClickHeroBG(GameObject go){
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		OpenTabView(Singleton<PlayerData>.Instance.currentHero);
	}

	public void OpenCurrentHeroView(){
		OpenTabView(Singleton<PlayerData>.Instance.currentHero);
	}

    /// <summary>
    /// Rebuilds the list for the new hero, closes tabs and re-anchors the scroll panel before
    /// starting the delayed swap animation.
    /// </summary>
    public void OnChangeHero(int oldHeroID){
        /// update hero priority
        string hero_key = string.Format("Painting/pic_{0}", crtHeroID);
        ResourceCacheManager.Instance.UpdatePriority(hero_key, 1);

        RefreshHeroInfo(true);
		RefreshStrength();
		ShowTroopList(false);
		CloseTabView();
        scrollView.panel.ResetAnchors();
        scrollView.panel.UpdateAnchors();
        scrollView.ResetPosition();
		StartCoroutine(SwopHero(oldHeroID));
	}

	/// <summary>
	/// After 0.2 s, the hero slot and the old hero's unselected icon animate toward each other's
	/// positions; the old hero must be in unselectSet.
	/// </summary>
	IEnumerator SwopHero(int oldHeroID){
		yield return new WaitForSeconds(0.2f);		// 很蛋疼的小延迟。。。。。
		TroopIcon oldIcon = FindTroopIconInSet(unselectSet, oldHeroID);
		TroopIcon newIcon = heroIcon;
		Vector3 newPos = newIcon.transform.localPosition;
		Vector3 oldPos = oldIcon.transform.localPosition;
		newIcon.MovePos(oldPos, newPos, .2f);
		oldIcon.MovePos(newPos, oldPos, .2f);
	}

	/// <summary>
	/// Rebuilds so ownership changes move icons between sections, keeping the scroll position.
	/// </summary>
	public void OnPurchaseEntity(){
		ShowTroopList (false);
	}
}
