/*
 * Runs the main lobby screen. Awake wires each button to a handler that plays a sound and switches
 * to, or pops up, another page through MyPage. OnEnter refreshes music, the hero display and the
 * chest slots, then either rejoins a saved room or starts an auto test. Update polls every frame
 * for the ping label, slow-ping tutorial checks, the season-over flag and guild donation checks.
 * Notification listeners added in OnEnable and removed in OnDisable drive the activity buttons,
 * the hero icon and the popup chain run when the lobby is brought to the front.
 */
using UnityEngine;
using System;

public class LobbyPage : MonoBehaviour
{
	/// <summary>
	/// Cached on first read of instance; looked up through HUD.FindObject while it is null.
	/// </summary>
	private static LobbyPage _instance;
	public UILabel lag;
	public GameObject flag;
	public UISprite spr_player_icon;
	public LobbyHeroAnim spr_hero;
	public LobbyPetAnim spr_pet;
	public HaloDisplay halo_display;
	public UIButton leaderboard_btn;
	public UIButton shop_btn;
	public UIButton troop_btn;
	public UIButton hero_btn2;
	public UIButton clan_btn;
	public UIButton free_btn;
	public UIButton private_btn;
	public UIButton embattle_btn;
	public UIButton live_btn;
	public UIButton package_btn;
	public UIButton seasonBonus_btn;
	private ListContainer<ActivityCell> cell_container;
	public UIGrid gridActivity;
	public UIScrollView scrollActivity;
	public ActivityCell activityCell;
	public Chest[] chests;
	public ChestWin chest_win;
	public PlayerBoard playerboard;
	public UILabel ad_label;
	public bool debugUI;

	public static LobbyPage instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = HUD.instance.FindObject<LobbyPage>();
			}
			return _instance;
		}
	}

	void Awake()
	{
		UIEventListener.Get(this.flag).onClick += this.ShowStatus;
		shop_btn.onClick.Add(new EventDelegate(ShowShop));
		leaderboard_btn.onClick.Add(new EventDelegate(ShowLeaderboard));
		package_btn.onClick.Add(new EventDelegate(ShowPackage));
		hero_btn2.onClick.Add(new EventDelegate(ShowTroopInfo));
		// Both the hero button and the troop button open the same troop page.
		troop_btn.onClick.Add(new EventDelegate(ShowTroopInfo));
		live_btn.onClick.Add(new EventDelegate(ShowLive));
        clan_btn.onClick.Add(new EventDelegate(ShowClan));
		free_btn.onClick.Add(new EventDelegate(ShowFreeBattle));
		private_btn.onClick.Add(new EventDelegate(ShowEmbattlePvePage));
		embattle_btn.onClick.Add(new EventDelegate(ShowPVEEntrance));
		seasonBonus_btn.onClick.Add(new EventDelegate(ShowSeasonBonus));

		// Pool of activity cells built from the template and refilled by RefreshActivityView.
		cell_container = new ListContainer<ActivityCell>(activityCell);
		// Paired with the removal in OnDestroy so the static event stops calling this page once it
		// is destroyed.
		Localization.onLocalize += OnLocalize;
	}

	void OnDestroy()
	{
		Localization.onLocalize -= OnLocalize;
	}

	private void OnEnter()
	{
		// Closes any chest window left open from earlier.
		chest_win.ClickCancel(null);
		PlayBGM();
		// Assigns rather than adds the callback, so a change of the classic setting restarts the
		// lobby music.
		SoundManager.onClassicChanged = PlayBGM;
		free_btn.isEnabled = private_btn.isEnabled = true;

		if (Singleton<PlayerData>.Instance != null)
		{
			RefreshHeroIcon();
			SetChest();
		}

		OnLocalize();
		RoomPage.RoomSettingInit();
		// 正常模式情况下的邀请码恢复创建
		if(!string.IsNullOrEmpty(Singleton<PlayerData>.Instance.playingRoom))
		{
			WebSocketClient.instance.JoinRoom(Singleton<PlayerData>.Instance.playingRoom, null);
			return;
		}
		if (HUD.instance.isAutoTest)
		{
			int autoGameMode = 1;
			string[] args = System.Environment.GetCommandLineArgs();
			// The third command-line argument, index 2, picks the GameMode; without it the mode
			// value is 1.
			if (args.Length > 2)
			{
				autoGameMode = System.Convert.ToInt32(args[2]);
			}
			WebSocketClient.instance.AutoTest((GameMode)autoGameMode);
		}
	}

	/// <summary>
	/// Fills each chest slot from chestList in order, giving null to slots past the end of the
	/// list. It finds the earliest unlocking time among the slots and schedules local notification
	/// 1 for it if that time is still ahead.
	/// </summary>
	public void SetChest()
	{
		DateTime earliestDateTime = new DateTime();
		Chest earliestChest = null;

		for (int i = 0; i < chests.Length; ++i)
		{
			var chestObj = chests[i];
			ChestInfo chestInfo = i >= Singleton<PlayerData>.Instance.chestList.Count ? null : Singleton<PlayerData>.Instance.chestList[i];
			chestObj.SetChestInfo(chestInfo);
			DateTime chestUnlockingTime = chestObj.GetUnlockingTime();
			// earliestChest starts null, so the first chest always seeds the minimum and the
			// default DateTime is never compared.
			if (earliestChest == null || chestUnlockingTime < earliestDateTime)
			{
				earliestDateTime = chestUnlockingTime;
				earliestChest = chestObj;
			}
		}
		// Example: at 09:00, chests unlocking at 10:30 and 09:15 schedule a notice for 09:15. If
		// the earliest time has already passed, nothing is scheduled, even when other chests are
		// still locked.
		if (earliestDateTime > DateTime.Now)
		{
			MobileNative.ScheduleLocalNotification(1, Localization.Get("notif-chest-opened"), earliestDateTime);
		}
	}

	void ShowShop()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
		// The shop tab is selected only if the popped-up object carries a ShopTabPage.
		var tabPage = MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
		if (tabPage != null)
		{
			tabPage.SetCurTab(ShopTabPage.TabID.SHOP);
		}
	}

	void ShowLeaderboard()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
		MyPage.RootSwitchTo("LeaderboardPage");
	}

	public void ShowPackage()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
		MyPage.RootSwitchTo("PackagePage");
	}

	public void ShowTroopInfo()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
		MyPage.RootSwitchTo("TroopTabPage");
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_HERO_LIST);        //界面切换后发送通知
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_TROOP_LIST);        //界面切换后发送通知
	}

	public void ShowLive()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootSwitchTo("LivePage");
	}

	public void ShowClan()
	{
		// A maintenance flag of 1 blocks clan access with an alert.
		if (Singleton<ServerData>.Instance.guildMaintenance == 1)
		{
			Alert.Init(Localization.Get("guild-maintenance"), null);
			return;
		}
		if (Singleton<GuildData>.Instance.InGuild)
		{
			SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
			MyPage.RootSwitchTo("ClanPage");
		}
		else
		{
			var limitLevel = (int)Grid.GetGameConfig("guild_limit_level");
			// Below guild_limit_level, players who are not in a guild get an alert and a tutorial
			// notification instead of the clan list.
			if (Singleton<PlayerData>.Instance.lv < limitLevel)
			{
				Alert.Init(Localization.Format("feature-limit-level", limitLevel) + "\n\n" + Localization.Get("clan-feature-hint"), null);
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_ONCLICK_LOBBY_GUILD);
				return;
			}
			SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
			MyPage.RootSwitchTo("ClanListPage");
		}
    }

	public void ShowFreeBattle()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");

		if (TutorialManager.Instance.InTutorial)
		{
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.SELECT_FREE_MATCH);
		}

		// Players with fewer battles than newhand_battle_range go straight into 1v1 matchmaking.
		// For example, with a range of 5, a player with 3 battles is enlisted, while one with 5
		// sees the battle page.
		int value = (int)Grid.GetGameConfig("newhand_battle_range");
		if (Singleton<PlayerData>.Instance.battleNum < value)
		{
			WebSocketClient.instance.Enlist(GameMode.MODE_1V1);
		}
		else
		{
			MyPage.RootSwitchTo("BattlePage");
		}
	}

	void ShowEmbattlePvePage()
	{
		if (Singleton<ServerData>.Instance.guildMaintenance == 1)
		{
			Alert.Init(Localization.Get("guild-maintenance"), null);
			return;
		}
		EmbattlePveModel em = Singleton<PlayerData>.Instance.embattleData;
		var limitLevel = (int)Grid.GetGameConfig("open_embattle_level");
		if (Singleton<PlayerData>.Instance.lv < limitLevel)
		{
			Alert.Init(Localization.Format("feature-limit-level", limitLevel), null);
		}
		else if (!em.IsUnlockOpenEmbattle())
		{
			WebSocketClient.instance.EmbattleUnlock(s =>
			{
				if (s)
				{
					em.SetUnlockOpenEmbattle();
					em.SetGetData();
					SoundManager.PlaySFX("Sounds/sfx/decide");
					MyPage.RootSwitchTo("EmbattlePage");
					return true;
				}
				return false;
			});
		}
		else
		{
			WebSocketClient.instance.GetEmbattleData(s =>
			{
				if (s)
				{
					em.SetGetData();
					SoundManager.PlaySFX("Sounds/sfx/decide");
					MyPage.RootSwitchTo("EmbattlePage");
					return true;
				}
				return false;
			});
		}
	}

	public void ShowPVEEntrance()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootSwitchTo("PveEntrancePage");
	}

	public void ShowSeasonBonus()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		var obj = MyPage.RootSwitchTo("SeasonTaskPage");
		var taskpage = obj.GetComponent<SeasonTaskPage>(); 
	}

	public void ShowStatus(GameObject go = null)
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		StatusWin.isOther = false;
		MyPage.RootPopUp("StatusWin");
	}

	public void ShowDailyTask()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		var obj = MyPage.RootPopUp("DailyTaskPage");
		var taskpage = obj.GetComponent<DailyTaskPage>();
	}
	public void ShowNewbiePack()
	{
		MyPage.RootPopUp("NewhandPackWin");
	}

	// Update is called once per frame
	void Update()
	{
		lag.text = Localization.Format("ping", WebSocketClient.instance.ping);

		// The slow-ping tutorial check runs only in non-Chinese builds and only until the
		// server-select tutorial is finished.
		if (!BuildSettings.instance.IsChinese && WebSocketClient.instance.IsPingSlow())
		{
		    if (!TutorialManager.Instance.IsTutorialFinished(TutorialSelectServer.TUTORIALID))
		    {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_CHECK, TutorialManager.CONDITION_PING);
            }
		}


		// 季节结束
		if (Singleton<ServerData>.Instance.isSeasonOver)
		{
			// The flag is cleared before the request, so the season bonus is asked for once per
			// season end.
			Singleton<ServerData>.Instance.isSeasonOver = false;
			WebSocketClient.instance.SeasonBonus();
		}

		Singleton<GuildData>.Instance.CheckDonateCard();
    }

	public void CreateFreeGame(int num)
	{
		// num 2 maps to GameMode value 1, and any other num maps to value 2.
		GameMode createMode = (GameMode)(num == 2 ? 1 : 2);
		WebSocketClient.instance.Enlist(createMode);
	}

	public void CreatePrivateGame(int mode, System.Action onComplete = null)
	{
		// onComplete runs only on success; the callback returns the success flag.
		WebSocketClient.instance.CreatePrivateMatch(mode, s =>
		{
			if (s)
			{
				if (onComplete != null)
					onComplete();
				return true;
			}
			return false;
		});
	}

	void OnEnable()
	{
		WebSocketClient.instance.onRewardList += OnRewardList;
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ENTER_ACTIVITY_VIEW, OnEnterActivityView);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ACTIVITY, OnActivityUpdate);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FRIEND_TAB_CLOSE, OnFriendViewClose);
	}

	void OnDisable()
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ENTER_ACTIVITY_VIEW, OnEnterActivityView);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ACTIVITY, OnActivityUpdate);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FRIEND_TAB_CLOSE, OnFriendViewClose);

		// The client may already be gone during teardown, so the unsubscribe is guarded.
		if (WebSocketClient.instance != null)
		{
			WebSocketClient.instance.onRewardList -= OnRewardList;
		}
	}

	private void OnFriendViewClose(Notification no)
	{
	}

	void OnHaloInfoChanged(Notification no)
	{
		RefreshHeroIcon();
	}

	void OnEnterActivityView(Notification no)
	{
	}
	void OnActivityUpdate(Notification no)
	{
		RefreshActivityView();
	}

	void OnRewardList()
	{
		// The reward popup opens only when this page is the top view.
		if (Singleton<PlayerData>.Instance.rewardList.Count > 0 && MyUtils.IsTopView(gameObject.name))
		{
			MyPage.RootPopUp("OfflineRewardWin");
		}
	}

	public void JoinPrivateGame(string roomName)
	{
		// Success closes the top popup; failure asks for a refreshed private room list.
		WebSocketClient.instance.JoinPrivateMatch(roomName, delegate (bool s)
		{
			if (s)
			{
				MyPage.RootPopDown();
				return true;
			}
			else
			{
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.GET_PRIVATE_LIST);
				return false;
			}
		});
	}

	void PlayBGM()
	{
		SoundManager.PlayBGM(string.Format("Sounds/bgm/{0}", SoundManager.isClassic ? "sd_title" : "15-wein"));
	}

	public void CheckIn()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		var checkinWin = MyPage.RootPopUp("FreeBonusWin");
		var fettle = checkinWin.GetComponent<FreeBonusWin>() as FreeBonusWin;
		if (fettle != null)
		{
			fettle.SetInitTab(0);
		}
	}

	public void OnLobbyIdle()
	{
		// Pending offline rewards come first. Otherwise the tutorial is checked and, outside the
		// tutorial, mail is fetched.
		if (Singleton<PlayerData>.Instance.rewardList.Count > 0)
		{
			MyPage.RootPopUp("OfflineRewardWin");
		}
		else
		{
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_CHECK);
			if(!TutorialManager.Instance.InTutorial)
			{
				Singleton<PlayerData>.Instance.mailModule.Fetch<object>(obj =>
				{
				}, false);
			}
		}
	}

	public void RefreshHeroIcon()
	{
		int id = Singleton<PlayerData>.Instance.currentHero;

		spr_hero.SetHeroID(id, LobbyHeroAnim.View.Lobby);
		// The icon sprite name is built from the hero id: hero 12 gives "troop_12_circle".
		spr_player_icon.spriteName = string.Format("troop_{0}_circle", id);

		HaloInfo info = Singleton<PlayerData>.Instance.selectHaloInfo;
		// With no halo selected, the display is cleared.
		if (info != null)
		{
			string pathStr = HaloConfig.GetHaloPrefabPath(info);
			halo_display.Display(pathStr);
		}
		else
		{
			halo_display.Clear();
		}

		//萌宠
		spr_pet.SetPet(Singleton<PlayerData>.Instance.petModule.petID);
	}


	/// <summary>
	/// Acts only when the view brought to the front is this lobby. A required rename comes first.
	/// Otherwise, when mess popups are allowed, an unshown newbie pack takes precedence, then an
	/// unshown check-in, then the idle step.
	/// </summary>
	void OnChangeView(Notification no)
	{
		string view = (string)no.GetInfo(0);
		if (view.Equals(gameObject.name))
		{
			if (Singleton<PlayerData>.Instance.needRename)
			{
				PurchaseWin.Init2(100010, Localization.Get("change-name"), "(rename)", 1, null, () =>
				{
				});
			}
			else if(_isMessPopupEnable())
			{
				if(Singleton<PlayerData>.Instance.CanNewhandPack() && !Singleton<PlayerData>.Instance._has_newbie_shown)
				{
				}
				else if (PlayerData.CanCheckIn && !Singleton<PlayerData>.Instance._has_checkin_shown)
				{
					CheckIn();
				}
				else
				{
					OnLobbyIdle();
				}
			}
			else
			{
				// Both popups are marked shown so they stay skipped while mess popups are off.
				Singleton<PlayerData>.Instance._has_newbie_shown = true;
				Singleton<PlayerData>.Instance._has_checkin_shown = true;
				OnLobbyIdle();
			}
		}
	}

	/// <summary>
	/// Returns false for players with no battles. With battles, it returns true when the per-player
	/// key is missing, when the stored time has passed (the key is then deleted) or when the value
	/// cannot be parsed. It returns false while the stored time is still ahead.
	/// </summary>
	private bool _isMessPopupEnable()
	{
		if(Singleton<PlayerData>.Instance.battleNum > 0)
		{
			string key = string.Format("{0}_ban_mess_popup", Singleton<PlayerData>.Instance.id);
			if(PlayerPrefs.HasKey(key))
			{
				//检查禁止弹框时间
				try
				{
					// The stored string is a DateTime tick count, compared with
					// ServerData.LocalNow.
					DateTime t = new DateTime(long.Parse(PlayerPrefs.GetString(key)));
					DateTime now = Singleton<ServerData>.Instance.LocalNow;
					if(now >= t)
					{
						PlayerPrefs.DeleteKey(key);
						return true;
					}
				}
				catch
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}
		return false;
	}

	private void RefreshActivityView()
	{
		cell_container.Reset();
		// Walks every TopButtonType below TopCount. The task button is skipped when there is
		// neither a check-in task nor a level task, and the newbie pack button when CanNewhandPack
		// is false.
		for (int i = 0; i < (int)ActivityCell.TopButtonType.TopCount; i++)
		{
			if (i == (int)ActivityCell.TopButtonType.TopTask && 
				!Singleton<PlayerData>.Instance.HasCheckinTask() && 
				!Singleton<PlayerData>.Instance.HasLevelTask())
			{
				continue;
			}

			if(i == (int)ActivityCell.TopButtonType.TopNewbiePack && !Singleton<PlayerData>.Instance.CanNewhandPack())
			{
				continue;
			}

			// Takes the next pooled cell and advances the container before initialising the cell
			// for this button type.
			ActivityCell cell = cell_container.GetObject();
			cell_container.MoveNext();
			cell.Initial((ActivityCell.TopButtonType)i);
		}
		cell_container.UnifyRest();
		// The grid is repositioned after the cell count changes, then the scroll view resets.
		gridActivity.Reposition();
		scrollActivity.ResetPosition();
	}

	//刷新玩家面板
	void OnLocalize()
	{
		playerboard.OnDataChange();
		RefreshActivityView();
		var launchDate = new DateTime(2015, 1, 9);
		// Whole days from a fixed start date to the server's Now; the cast truncates, so 10.9 days
		// shows as 10.
		var diff = Singleton<ServerData>.Instance.Now - launchDate;
		ad_label.text = Localization.Format("ad_label", (int)diff.TotalDays);
	}
}
