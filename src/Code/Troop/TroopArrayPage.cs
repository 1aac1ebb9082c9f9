/*
 * Builds and runs the troop arrangement screen, where a scroll view shows the current hero and
 * selected troops, then owned or trial troops that are not selected, then entities the player does
 * not own yet, each under its own title. ShowTroopList rebuilds that whole layout from PlayerData
 * and Grid: two frames after Awake, after a swap, after a purchase, and after the server answers a
 * trial expiry. Clicking an icon opens the hero or troop info tab. In SwitchTroop state, clicking
 * a selected troop sends ChooseTroop; on success the list is rebuilt and the moved icons are
 * animated from their old positions. selectSet and unselectSet hold the icons from the last
 * rebuild, and the refresh and swap code reads them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TroopArrayPage : MonoBehaviour {

	/// <summary>
	/// In SwitchTroop, the selected icons shake, and clicking a selected troop swaps it with the
	/// troop whose tab is open (crtTroopID).
	/// </summary>
	public enum State {
		Normal,
		SwitchTroop,
	}

	/// <summary>
	/// Being static, these flags are shared by every instance; when either is set, the next
	/// ShowTroopList rebuilds the hero skill data and clears both.
	/// </summary>
	public static bool glyphs_changed = false;
	public static bool equip_changed = false;

	public UIScrollView scrollView;
	
	public GameObject go_troopIcon;
	public GameObject go_titleSelected;
	public GameObject go_titleTroopGot;
	public GameObject go_titleComingSoon;

	public UISprite spr_hero_icon;
	public UISprite spr_hero_frame;
	public UIWidget widget_dragScrollView;
	
	public UIButton btn_exit;
	public UIButton btn_upgrade;
	public UISprite spr_troopHelp;
	public UISprite spr_buffDetail;

	public UIWidget wid_hero_bg;

	public HeroInfoTab tab_hero;
	public TroopInfoTab tab_troop;

	/// <summary>
	/// ID of the icon whose info tab is open, or -1 for none; in SwitchTroop it is the troop that
	/// gets moved into the selected row.
	/// </summary>
	private int crtTroopID = -1;

	public UISprite[] buff_sprites;
	public ActiveSkillCell skill_cell;

	public UILabel level_txt;
	public UILabel name_txt;
	public UITexture ui_texture;
	public UISprite[] sprite_frame;
	public UISprite srcoll_bg;
	public StrengthModule strengthModule;
	public BuffDetailView buffView;
	private TroopIcon baseTroopIcon;
	private TroopIcon heroIcon;
	
	/// <summary>
	/// Objects that DestroyChildren spares when the scroll content is rebuilt; go_troopIcon is both
	/// the pooling template and the first selected slot (baseTroopIcon).
	/// </summary>
	private HashSet<GameObject> keepSet = new HashSet<GameObject>();
	/// <summary>
	/// selectSet holds the selected-row icons and unselectSet the owned and trial icons; icons for
	/// entities not yet owned go into neither.
	/// </summary>
	private HashSet<TroopIcon> selectSet = new HashSet<TroopIcon>();
	private HashSet<TroopIcon> unselectSet = new HashSet<TroopIcon>();
	public HashSet<TroopIcon> SelectSet
	{
		get{ return selectSet;}
	}

	public HashSet<TroopIcon> UnselectSet
	{
		get{ return unselectSet;}
	}
	private float titleStartY;
	private float titleStartX;
	private float iconStartX;
	private const int NUM_PER_LINE = 6;
	private const int NUM_PER_LINE_TOTAL = 9;
	/// <summary>
	/// Spacing in local units between icon columns, between icon rows, and below a section title.
	/// </summary>
	private const float ICON_DISTANCE_X = 110f;
	private const float ICON_DISTANCE_Y = 114f;
	private const float TITLE_DISTACE_Y = 40f;

	/// <summary>
	/// Reset to -1, so the next click on the same troop opens its tab again instead of closing it.
	/// </summary>
	public void ClearID()// tab页关闭时调用
	{
		crtTroopID = -1;
	}
	
	private State _crtState;
	public State crtState
	{
		get { return _crtState; }
		private set { _crtState = value; }
	}
	
	/// <summary>
	/// Handlers added here (the localization one is removed in OnDestroy) and the frame countdown
	/// that makes Update build the list once.
	/// </summary>
	private void Awake()
	{
		btn_exit.onClick.Add(new EventDelegate(OnClickExit));

		UIEventListener.Get(spr_troopHelp.gameObject).onClick += OnClickHelp;
		UIEventListener.Get(spr_buffDetail.gameObject).onClick += OnClickBufferDetail;

		keepSet.Add(go_troopIcon);
		keepSet.Add(go_titleSelected);
		keepSet.Add(go_titleTroopGot);
		keepSet.Add(go_titleComingSoon);
		keepSet.Add(spr_hero_icon.gameObject);
		keepSet.Add(widget_dragScrollView.gameObject);
		keepSet.Add(srcoll_bg.gameObject);

		baseTroopIcon = go_troopIcon.GetComponent<TroopIcon>();
		heroIcon = spr_hero_icon.GetComponent<TroopIcon>();
		heroIcon.SetClickCallback(OnClickTroopIcon);
		scrollView.ResetPosition();

		_init_frame_count = 2;
		Localization.onLocalize += OnLocalize;
	}

	private void OnDestroy()
	{
		Localization.onLocalize -= OnLocalize;
	}
	
	/// <summary>
	/// Re-renders whichever info tab is open with its current ID so its text follows the new
	/// language; nothing happens while the page is inactive.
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
	
	void Start()
	{
		// ShowTroopList re-reads these positions and resets iconStartX to -442, so these values
		// hold only until the first build.
		titleStartY = go_titleSelected.transform.localPosition.y;
		titleStartX = go_titleSelected.transform.localPosition.x;
		iconStartX = -120f;
	}

	private int _init_frame_count = 2;

	/// <summary>
	/// The list is built when the countdown reaches zero, on the second Update after Awake. After
	/// that the counter stays at 0 and Update does nothing.
	/// </summary>
	void Update()
	{
		if (_init_frame_count > 0)
		{
			_init_frame_count--;
			if ((0 == _init_frame_count))
			{
				ShowTroopList();
			}
		}
	}
	
	/// <summary>
	/// This pairs with OnDisable, so only an active page reacts to hero info changes.
	/// </summary>
	void OnEnable()
	{
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
	}
	
	void OnDisable()
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
	}

	/// <summary>
	/// Puts the page in a fresh state: the buff view is hidden, both tabs close at once, the state
	/// is Normal, no troop is current, the list is rebuilt with the scroll reset, and the hero and
	/// strength are refreshed.
	/// </summary>
	private void OnEnter()
	{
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
	/// Setting the state it already has does nothing. Shaking applies only to selectSet icons.
	/// Entering SwitchTroop scrolls back to the start, where the selected row is laid out first.
	/// </summary>
	public void SetState(State s)
	{
		if (crtState == s)
			return;
		crtState = s;
		foreach (TroopIcon icon in selectSet)
		{
			if (s == State.SwitchTroop)
				icon.Shake();
			else
				icon.StopShake();
		}
		if (crtState == State.SwitchTroop)
			scrollView.ResetPosition();
	}

	/// <summary>
	/// Lays out three sections by walking posY downward from the first title; the final posY sets
	/// the drag area height. With resetPos false the scroll offset is kept.
	/// </summary>
	private void ShowTroopList(bool resetPos = true)
	{
		bool trialChanged = false;

		if (glyphs_changed || equip_changed) {
			HeroSkillController.CreateCurrentSkillData ();
			glyphs_changed = false;
			equip_changed = false;
		}

		// This destroys every icon from the previous build except keepSet, which is why both icon
		// sets are cleared below before they are refilled.
		GameObjectExtension.DestroyChildren(scrollView.gameObject, keepSet);
		
		//Selected troop
		titleStartY = go_titleSelected.transform.localPosition.y;
		titleStartX = go_titleSelected.transform.localPosition.x;
		iconStartX = -442f;
		
		Vector3 pos = Vector3.zero;
		float iconPosX;
		float posY = titleStartY;

		pos.x = titleStartX;
		pos.y = titleStartY;
		go_titleTroopGot.transform.localPosition = pos;
		posY -= TITLE_DISTACE_Y;

		// The hero icon always shows PlayerData.currentHero, and heroList is indexed by that ID.
		spr_hero_icon.spriteName = string.Format("troop_{0}", Singleton<PlayerData>.Instance.currentHero);
		var heroInfo = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
		heroIcon.SetTroopID(heroInfo.id, true);

		{
			// Maximum skill level takes precedence over maximum hero level when the frame is
			// chosen.
			if (heroInfo.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
				spr_hero_frame.spriteName = "hero_frame_big_3";
			else if (heroInfo.level >= GlobalConfig.HERO_LEVEL_MAX)
				spr_hero_frame.spriteName = "hero_frame_big_2";
			else  
				spr_hero_frame.spriteName = "hero_frame_big_1";
			spr_hero_frame.height = 158;
		}

		posY -= (ICON_DISTANCE_Y - 5.7f);

		selectSet.Clear();
		// Selected icons start 60 units right of -442, at x = -382.
		iconPosX = iconStartX + 60f;
		int iconCount = 1;
		
		int[] selectedTroops = Singleton<PlayerData>.Instance.troopSelected;
		for (int i = 0; i < selectedTroops.Length; i++)
		{
			int troopID = selectedTroops[i];

			EnetityInfo info = Grid.GetEnetityInfoByID(troopID);
			// The first selected troop reuses the kept template icon; every other one comes from
			// the pool.
			TroopIcon item = (i == 0) ? baseTroopIcon : GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
			EnetityInfo battleInfo = Grid.GetBattleEnetityInfo (Singleton<PlayerData>.Instance.id, selectedTroops [i], 1);
			item.SetClickCallback(OnClickTroopIcon);
			item.SetTroopID(info.id, true);

			// A selected troop the player does not own is matched to the trial item whose property
			// JSON "id" equals it. While scanning, any expired entry sets trialChanged, but the
			// loop stops at the match, so entries after it are not checked.
			if( !Singleton<PlayerData>.Instance.troopsInfo.ContainsKey(info.id) )
			{
				foreach( var kv in Singleton<PlayerData>.Instance.trialItems)
				{
					int itemID = kv.Key;
					DateTime endTime = DataParser.ParseDateTime(kv.Value);
					if(  endTime <= Singleton<ServerData>.Instance.Now )
					{
						trialChanged = true;
					}

					var itemProperty = Singleton<ItemConfig>.Instance.GetItemProperty(itemID);
					var tmp_dict =  DataParser.DeserializeObject<Dictionary<string, int>>(itemProperty.value);
					if( info.id == tmp_dict["id"] )
					{
						item.SetTrial(itemID);
						break;
					}
				}
			}

			(item as TroopDetailIcon).SetDetail(battleInfo);

			pos = item.transform.localPosition;
			// Counts 1 to 3 sit at x = -382, -272 and -162. Counts 4 to 6 get +220, so they sit at
			// 168, 278 and 388. After count 6 a new row starts at -442 with no offset.
			if(iconCount > 3 && iconCount <= 6)
				pos.x = iconPosX + 220f;
			else
				pos.x = iconPosX;
			pos.y = posY;
			item.transform.localPosition = pos;

			if(iconCount == 6)
			{
				posY -= (ICON_DISTANCE_Y);
				iconPosX = iconStartX;
			}
			else
			{
				iconPosX += ICON_DISTANCE_X;
			}


			item.name = "troop" + info.id.ToString();
			selectSet.Add(item);
			iconCount++;
		}
		// After the last selected row, posY drops one row, then rises 45.6 to place the "got"
		// title, then drops 40 + 68.4 to the first owned row.
		posY -= (ICON_DISTANCE_Y);


		posY += 45.6f;
		pos = go_titleTroopGot.transform.localPosition;
		pos.x = titleStartX;
		pos.y = posY;
		go_titleTroopGot.transform.localPosition = pos;
		
		posY -= TITLE_DISTACE_Y;
		
		posY -= 68.4f;
		
		iconStartX = -442f;
		unselectSet.Clear();
		iconPosX = iconStartX;
		iconCount = 1;

		// Index of the first hero in Grid.eneityInfos, or 0 when there is none; the coming-soon
		// loop starts from it.
		int x = Grid.eneityInfos.Length;
		int firstHeroIndex = 0;
		for (int i = 0; i < x; i++)
		{
			EnetityInfo info = Grid.eneityInfos[i];
			if(info.IsHero())
			{
				firstHeroIndex = i;
				break;
			}
		}

		List<int> keys = new List<int>(Grid.enetityDic.Keys);
		// IDs above 1000 sort before IDs of 1000 or less, and each group is ascending: {5, 1002,
		// 20, 1001} becomes 1001, 1002, 5, 20.
		keys.Sort((int a, int b) => {
			if(a <= 1000 && b > 1000) return 1;
			if(b <= 1000 && a > 1000) return -1;
			return a.CompareTo(b);
		});

		foreach(int k in keys)
		{
			EnetityInfo info = Grid.enetityDic[k];
			bool get_troop = true;

			// An owned icon is shown only when the entity is owned as a hero or troop, is not in
			// troopSelected, and is not the current hero.
			if(!Singleton<PlayerData>.Instance.HasHero(info.id) && !Singleton<PlayerData>.Instance.HasTroop(info.id))
			{
				get_troop = false;
			}

			if(get_troop)
			{
				if(System.Array.FindIndex<int>(Singleton<PlayerData>.Instance.troopSelected, (int m) => { return m == info.id;}) >= 0)
					get_troop = false;
			}

			if(get_troop)
			{
				if(info.id == Singleton<PlayerData>.Instance.currentHero)
					get_troop = false;
			}

			if(get_troop)
			{
				TroopIcon item = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
				item.SetClickCallback(OnClickTroopIcon);
				item.SetTroopID(info.id, true);
				
				if(!info.IsHero())
				{
					EnetityInfo battleInfo = Grid.GetBattleEnetityInfo (Singleton<PlayerData>.Instance.id, info.id, 1);
					(item as TroopDetailIcon).SetDetail(battleInfo);
				}
				
				pos = item.transform.localPosition;
				pos.x = iconPosX;
				pos.y = posY;
				item.transform.localPosition = pos;
				
				// Wraps after every ninth icon; owned and trial icons share iconCount, so they
				// fill one grid.
				if(iconCount % (9) == 0)//(NUM_PER_LINE_TOTAL)
				{
					posY -= (ICON_DISTANCE_Y);
					iconPosX = iconStartX;
				}
				else
				{
					iconPosX += ICON_DISTANCE_X;
				}
				
				
				item.name = string.Format("troop{0}", info.id);
				unselectSet.Add(item);
				iconCount++;
			}

			// The trial item key is the entity key plus 30000, so entity 1001 uses 31001. A trial
			// icon needs a non-expired entry and an entity that is not selected. It is added on
			// its own, even when an owned icon was already placed for the same entity.
			int trialTroopID = k + 30000;
			if(Singleton<PlayerData>.Instance.trialItems.ContainsKey( trialTroopID ))
			{
				get_troop = true;

				if(System.Array.FindIndex<int>(Singleton<PlayerData>.Instance.troopSelected, (int m) => { return m == info.id;}) >= 0)
					get_troop = false;

				if(get_troop)
				{
					DateTime endTime = DataParser.ParseDateTime(Singleton<PlayerData>.Instance.trialItems[trialTroopID]);
					if(  endTime <= Singleton<ServerData>.Instance.Now )
					{
						get_troop = false;
					}
				}

				if(get_troop)
				{
					TroopIcon item = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
					item.SetClickCallback(OnClickTroopIcon);
					item.SetTroopID(info.id, true);

					item.SetTrial(trialTroopID);

					if(!info.IsHero())
					{
						EnetityInfo battleInfo = Grid.GetBattleEnetityInfo (Singleton<PlayerData>.Instance.id, info.id, 1);
						(item as TroopDetailIcon).SetDetail(battleInfo);
					}

					pos = item.transform.localPosition;
					pos.x = iconPosX;
					pos.y = posY;
					item.transform.localPosition = pos;
					
					if(iconCount % (9) == 0)//(NUM_PER_LINE_TOTAL)
					{
						posY -= (ICON_DISTANCE_Y);
						iconPosX = iconStartX;
					}
					else
					{
						iconPosX += ICON_DISTANCE_X;
					}
					
					
					item.name = string.Format("troop{0}", info.id);
					unselectSet.Add(item);
					iconCount++;
				}
			}
		}

		// A remainder of 1 means the last row was full and posY has already dropped. For example,
		// 9 icons leave iconCount at 10. With no icons, iconCount stays 1 and no row is added.
		if(iconCount%9 != 1)
			posY -= (ICON_DISTANCE_Y);
		
		posY += 45.6f;
		pos = go_titleComingSoon.transform.localPosition;
		pos.x = titleStartX;
		pos.y = posY;
		go_titleComingSoon.transform.localPosition = pos;
		
		posY -= TITLE_DISTACE_Y;

		posY -= 68.4f;
		
		iconPosX = iconStartX;
		iconCount = 1;

		// Starts at firstHeroIndex and wraps around the array. Hidden and owned entities are
		// skipped, and these icons are built with the owned flag false and are not added to either
		// set.
		for (int i = 0; i < x; i++)
		{
			int index = (i + firstHeroIndex) % x;
			EnetityInfo info = Grid.eneityInfos[index];
			if(info.id == 2001 || info.id == 2002) continue;//污染术士 和 狼人在美术资源网站没有资源
			if ((bool)info.hidden) continue;
			if(Singleton<PlayerData>.Instance.HasHero(info.id) || Singleton<PlayerData>.Instance.HasTroop(info.id))
				continue;
			
			TroopIcon item = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
			item.SetClickCallback(OnClickTroopIcon);
			item.SetTroopID(info.id, false);
			
			if(!info.IsHero())
			{
				EnetityInfo battleInfo = Grid.GetBattleEnetityInfo (Singleton<PlayerData>.Instance.id, info.id, 1);
				(item as TroopDetailIcon).SetDetail(battleInfo);
			}
			
			pos = item.transform.localPosition;
			pos.x = iconPosX;
			pos.y = posY;
			item.transform.localPosition = pos;
			
			if(iconCount % (9) == 0)//(NUM_PER_LINE_TOTAL)
			{
				posY -= (ICON_DISTANCE_Y);
				iconPosX = iconStartX;
			}
			else
			{
				iconPosX += ICON_DISTANCE_X;

				// On the final array index, a row that has not just wrapped still gets one row of
				// drop, so the height below covers the partial row.
				if(i == Grid.eneityInfos.Length - 1)
				{
					posY -= (ICON_DISTANCE_Y);
				}
			}
			
			
			item.name = string.Format("troop{0}", info.id);
			iconCount++;
		}
		
		// Height is the distance from the first title down to the final posY, rounded up.
		widget_dragScrollView.height = Mathf.CeilToInt(titleStartY - posY);
		if (resetPos)
			scrollView.ResetPosition();

		// If any expired trial was seen, Trial(0) is sent. On success the lobby hero icon is
		// refreshed and the list is rebuilt with the scroll reset.
		if (trialChanged)
		{
			WebSocketClient.instance.Trial(0, (bool s) => {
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
	/// These static buffers are shared by all instances and sized to TROOP_SELECTED_NUM. Before a
	/// swap request they record each selected ID and its icon position so icons that moved can be
	/// animated afterwards.
	/// </summary>
	private static dfList<int> _intBuffer = new dfList<int>(GlobalConfig.TROOP_SELECTED_NUM);
	private static dfList<Vector3> _v3Buffer = new dfList<Vector3>(GlobalConfig.TROOP_SELECTED_NUM);

	/// <summary>
	/// Reapplies the frame and re-sets every hero icon in both sets through SetTroopID; each icon's
	/// trialId is read first and restored afterwards.
	/// </summary>
	private void RefreshHeroInfo(bool refreshPainting = false)
	{
		var hero = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
		{
			if (hero.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
				spr_hero_frame.spriteName = "hero_frame_big_3";
			else if (hero.level >= GlobalConfig.HERO_LEVEL_MAX)
				spr_hero_frame.spriteName = "hero_frame_big_2";
			else  
				spr_hero_frame.spriteName = "hero_frame_big_1";
		}
		//需要刷新已经选中的英雄icon
		foreach(TroopIcon ti in unselectSet)
		{
			if(EnetityInfo.IsHero(ti.GetTroopID()))
				{
					int trailItemId = ti.trialId;
					ti.SetTroopID(ti.GetTroopID(), true); 
					ti.SetTrial(trailItemId);
				}
		}
		//需要刷新已经选中的英雄icon
		foreach(TroopIcon ti in selectSet)
		{
			if(EnetityInfo.IsHero(ti.GetTroopID()))
			{
				int trailItemId = ti.trialId;
				ti.SetTroopID(ti.GetTroopID(), true); 
				ti.SetTrial(trailItemId);
			}
		}
	}

	private void RefreshStrength()
	{
		strengthModule.RefreshValue();
	}

	#region Click

	private void CloseTabView()
	{
		if (tab_hero.IsOpen())
		{
			tab_hero.CloseView();
		}
		if (tab_troop.IsOpen())
		{
			tab_troop.CloseView();
		}
		crtTroopID = -1;
	}
	
	/// <summary>
	/// Opening either tab closes the other. The hero tab is opened before it is filled, and the
	/// troop tab is filled before it is opened.
	/// </summary>
	private void OpenTabView(int troopID, int trialId = 0)
	{
		if (EnetityInfo.IsHero(troopID))
		{
			if (tab_troop.IsOpen())
			{
				tab_troop.CloseView();
			}
			tab_hero.OpenView();
			tab_hero.RefreshInfo(troopID);
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_HERO_INFO);
		}
		else
		{
			if (tab_hero.IsOpen())
			{
				tab_hero.CloseView();
			}
			tab_troop.RefreshInfo(troopID);
			tab_troop.OpenView();
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_TROOP_INFO);
		}
	}

	/// <summary>
	/// Linear search that returns the first icon with that ID, or null.
	/// </summary>
	private TroopIcon FindTroopIconInSet(HashSet<TroopIcon> iconSet, int troopId)
	{
		foreach(TroopIcon it in iconSet)
		{
			if(it.GetTroopID() == troopId)
				return it;
		}
		return null;
	}

	private void OnClickTroopIcon(GameObject go , int troopID)
	{
		// A repeat click on a non-hero closes its tab and leaves SwitchTroop; a repeat click on a
		// hero falls through and reopens the hero tab.
		if (crtTroopID == troopID && !EnetityInfo.IsHero(troopID))
		{
			if (crtState == State.SwitchTroop)
			{
				SetState(State.Normal);
			}
			CloseTabView();
			SoundManager.PlaySFX("Sounds/sfx/cancel");
		}
		else
		{
			// Swap case: oldID is the clicked selected troop, newID is the troop whose tab is
			// open, and index is oldID's slot in troopSelected.
			if (crtState == State.SwitchTroop && Singleton<PlayerData>.Instance.IsTroopSelected(troopID))
			{
				TroopIcon troopIcon = go.GetComponent<TroopIcon>();
				int oldID = troopIcon.GetTroopID();
				int newID = crtTroopID;
				int index = Array.IndexOf(Singleton<PlayerData>.Instance.troopSelected, oldID);

				_intBuffer.Clear();
				_v3Buffer.Clear();
				int[] selectedTroops = Singleton<PlayerData>.Instance.troopSelected;
				for (int i = 0; i < selectedTroops.Length; i++)
				{
					TroopIcon item = FindTroopIconInSet(selectSet, selectedTroops[i]);
					_intBuffer.Add(selectedTroops[i]);
					_v3Buffer.Add(item.transform.localPosition);
				}
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.CHANGE_TROOP);

				// ti_new's position is read before ShowTroopList destroys the old icons. After the
				// rebuild, ti_a is the new troop in the selected row and ti_b is the old troop
				// among the unselected icons. Each MovePos call gets the earlier position first
				// and the rebuilt position second.
				WebSocketClient.instance.ChooseTroop(newID, index, (bool s) => {
					if (s)
					{

						//选中新的图标移到老的坐标
						TroopIcon ti_new = FindTroopIconInSet(unselectSet,  newID);
						Vector3 oldPos = ti_new.transform.localPosition;

						tab_troop.RefreshInfo(tab_troop.CrtID);
						SetState(State.Normal);
						ShowTroopList(false);
						RefreshStrength();

						TroopIcon ti_a = FindTroopIconInSet(selectSet, crtTroopID);
						TroopIcon ti_b = FindTroopIconInSet(unselectSet, oldID);
						Vector3 oPos = ti_a.transform.localPosition;
						Vector3 ooPos = ti_b.transform.localPosition;

						//交换ti_a ti_b 的坐标
						ti_a.MovePos(oldPos, oPos);
						ti_b.MovePos(oPos, ooPos);

						//在选中队列中变换坐标的图标处理
						selectedTroops = Singleton<PlayerData>.Instance.troopSelected;
						// Any other selected icon whose slot differs from the snapshot is moved
						// from its recorded position over 0.2.
						for (int i = 0; i < _intBuffer.Count; i++)
						{
							int id = _intBuffer[i];
							TroopIcon item = FindTroopIconInSet(selectSet, id);
							if (item != null && item.transform.localPosition != _v3Buffer[i])
							{
								item.MovePos(_v3Buffer[i], item.transform.localPosition, 0.2f);
							}
						}

						ClearID();
						// Tutorial step 1102 is recorded as finished only if it is not finished
						// already.
						if (!TutorialManager.Instance.IsTutorialFinished(1102))
						{
							TutorialManager.Instance.ForceRecordTutorialFinish(1102);
						}

						return true;
					}
					return false;
				});
			}
			else
			{
				SetState(State.Normal);
				crtTroopID = troopID;
				TroopIcon item_1 = go.GetComponent<TroopIcon>();
				OpenTabView(crtTroopID, item_1.trialId);
			}

			if (EnetityInfo.IsHero(troopID))
				SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
			else
				SoundManager.PlaySFX("Sounds/sfx/decide");
		}
	}

	#endregion
   
	#region Notification

	private void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
		// After switching back, cached resources are released through ReleaseCachedLowerPriority
		// with TroopPage priority, then unused assets are unloaded.
		MyPage.RootSwitchBack();

		
   		ResourceCacheManager.Instance.ReleaseCachedLowerPriority(ResourceCacheManager.CachePriority.TroopPage);
   		Resources.UnloadUnusedAssets();
	}
	
	private void OnClickHelp(GameObject go)
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootPopUp("TroopHelpWin");
	}
   
	private void OnClickBufferDetail(GameObject go)
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		buffView.Show();
	}

	#endregion

	private void OnClickUpgrade()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		int heroID = Singleton<PlayerData>.Instance.currentHero;
		HeroInfo hero = Singleton<PlayerData>.Instance.heroList[heroID];
		int level_limit = (int)Grid.GetGameConfig("hero_level_limit");
		// The upgrade is refused when the hero is at the configured level limit or UpgradeEnable
		// is false. Lack of gold shows an alert whose callback opens the exchange. Otherwise the
		// cost is confirmed before HeroLevelUp, and the hero is refreshed on success.
		if (hero.level >= level_limit || !HeroInfoTab.UpgradeEnable(heroID))
		{
			Alert.Init(Localization.Get("can-not-upgrade-hero"), null);
		}
		else
		{
			if (!HeroInfoTab.IsUpgradeAffordable(heroID))
			{
				Alert.Init(Localization.Get("not-enough-gold"), delegate {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_EXCHANGE);
				});
			}
			else
			{
				string text = string.Format("{0}", Localization.Format("purchase-cost", new object[] { "(g)" + HeroInfoTab.GetCost(heroID)}));
				Alert.Init(text, delegate {
					WebSocketClient.instance.HeroLevelUp(heroID, (bool s) => {
                        if (s)
                        {
                            RefreshHeroInfo();
							return true;
                        }
						return false;
					});
				});
			}
		}
	}

   /// <summary>
   /// The hero background opens the current hero's tab with no trial item.
   /// </summary>
   private void OnClickHeroBG(GameObject go)
   {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        OpenTabView(Singleton<PlayerData>.Instance.currentHero, 0);
    }
    
    public void OpenCurrentHeroView()
    {
        OpenTabView(Singleton<PlayerData>.Instance.currentHero, 0);
    }

	private void OnHeroInfoChanged(Notification no)
	{
		RefreshHeroInfo();
		RefreshStrength();
	}

    /// <summary>
    /// Rebuilds the list after a purchase and keeps the current scroll offset.
    /// </summary>
    public void OnPurchaseEntity()
    {
        ShowTroopList(false);
    }
}
