/*
 * Runs the ranking screen. A tab group picks a RankType, and SwitchRankView loads that type's
 * cached list and last fetch time from ServerData. It then either redraws at once or asks
 * WebSocketClient for fresh data when the cache is older than REQUEST_INTERVAL seconds. ShowResult
 * turns the current list into rows, reusing pooled LeaderboardResult cells and parking spare ones
 * off screen. Players, guilds and HR ranks live in three separate fields, and GetRankingDataSource
 * clears all three so only the one for crtType is filled. OnEnter subscribes to the season-over
 * event, which sends the page back, and OnDisable removes that subscription.
 */
using System.Collections.Generic;
using UnityEngine;

// 这是排行榜页面的脚本
public class LeaderboardPage : MonoBehaviour
{
	/// <summary>
	/// Template row: it is hidden in Awake and cloned through GameObjectPool once for each ranking
	/// entry beyond the cells already made.
	/// </summary>
	public GameObject leaderboardResult;
	public Transform grid;
	public GameObject btn_close;
	public GameObject btn_season;
	public LeaderboardTabGroup tab_group;
	public UILabel season_txt;

	/// <summary>
	/// Starts as Unknown, so the first type chosen always differs from it and passes the
	/// early-return check in SwitchRankView.
	/// </summary>
	private RankType crtType = RankType.Unknown;
	/// <summary>
	/// True while a ranking request is in flight; OnClickExit skips the close sound while it is
	/// set.
	/// </summary>
	private bool isLoading;
	private List<RankingPlayer> crtList;
	private List<RankingGuild> guildList;
	private List<RankingHR> hrList;
	/// <summary>
	/// Copied per type from ServerData by GetRankingDataSource, then compared with DateTime.Now to
	/// decide whether a new request is needed.
	/// </summary>
	private System.DateTime lastFetchTime;
	/// <summary>
	/// Seconds a cached ranking list counts as fresh; anything older is requested again.
	/// </summary>
	public const float REQUEST_INTERVAL = 150f;

	/// <summary>
	/// Cells created so far, reused by index across tab switches; ShowResult never removes them
	/// from this list.
	/// </summary>
	private List<LeaderboardResult> cellList = new List<LeaderboardResult>();

	void Awake()
	{
		leaderboardResult.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start()
	{
		UIEventListener.Get(btn_close).onClick += OnClickExit;
		UIEventListener.Get(btn_season).onClick += OnClickSeasonBonus;
		tab_group.SetCallback(OnClickTab);

		leaderboardResult.transform.parent = transform;
		leaderboardResult.SetActive(false);
	}

	void Update()
	{
		// Refreshed every frame so the season countdown keeps ticking.
		RefreshSeasonTime();
	}

	void OnEnter()
	{
		isLoading = false;
		tab_group.SetDefaultValue(0);
		// forceToRefresh is true, so coming back to the page redraws Global even when Global was
		// the last type shown.
		SwitchRankView(RankType.Global, true);
		WebSocketClient.instance.onSeasonOver += OnSeasonOver;
	}

	void OnDisable()
	{
		// WebSocketClient.instance is tested as a Unity object, so a destroyed client is skipped
		// during teardown.
		if(WebSocketClient.instance)
		{
			WebSocketClient.instance.onSeasonOver -= OnSeasonOver;
		}
	}

	void OnSeasonOver()
	{
		MyPage.RootSwitchBack();
	}

	void RefreshSeasonTime()
	{
		season_txt.text = $"{Localization.Get("time-left")}{Singleton<ServerData>.Instance.SeasonLeftTime()}";
	}

	private void OnClickExit(GameObject go)
	{
		if (go == btn_close)
		{
			if (!isLoading)
			{
				SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
			}
			MyPage.RootSwitchBack();
		}
	}
	private void OnClickTab(int id)
	{
		// Tab ids start at 0 while RankType values are offset by one: tab 0 maps to RankType value
		// 1, and tab 2 maps to value 3.
		SwitchRankView((RankType)(id + 1));
	}

	private void SwitchRankView(RankType type, bool forceToRefresh = false)
	{
		// Clicking the tab that is already shown does nothing unless a refresh is forced.
		if (crtType == type && !forceToRefresh)
		{
			return;
		}
		crtType = type;

		// Loads the cached list first, so lastFetchTime belongs to the new type before the age
		// check below.
		GetRankingDataSource();

		// Example: a list fetched 200 s ago gives 200 > 150, so it is requested again; one fetched
		// 60 s ago is drawn from the cache.
		var diff = System.DateTime.Now - lastFetchTime;
		var diffSeconds = diff.TotalSeconds;
		if (diffSeconds > REQUEST_INTERVAL)
		{
			isLoading = true;
			// On success the callback reads ServerData again and redraws only if the list for the
			// requested type is non-null; it returns the success flag.
			WebSocketClient.instance.RequestRankingList((RankType)type, s =>
			{
				this.isLoading = false;
				if (s)
				{
					GetRankingDataSource();
					if (type == RankType.HR)
					{
						if (hrList != null)
						{
							ShowResult();
						}
					}
					else if (type == RankType.Guild)
					{
						if (guildList != null)
						{
							ShowResult();
						}
					}
					else if (crtList != null)
					{
						ShowResult();
					}
					return true;
				}
				return false;
			});
		}
		else
		{
			ShowResult();
		}
	}

	/// <summary>
	/// Clears all three lists so that only the list matching crtType is set; a type not handled
	/// here leaves all three null and lastFetchTime unchanged.
	/// </summary>
	private void GetRankingDataSource()
	{
		hrList = null;
		guildList = null;
		crtList = null;
		if (crtType == RankType.Global)
		{
			crtList = Singleton<ServerData>.Instance.globalRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchGlobal;
		}
		else if (crtType == RankType.Local)
		{
			crtList = Singleton<ServerData>.Instance.localRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchLocal;
		}
		else if (crtType == RankType.Kings)
		{
			crtList = Singleton<ServerData>.Instance.kingsPartyList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchAllKings;
		}
		else if (crtType == RankType.Guild)
		{
			guildList = Singleton<ServerData>.Instance.guildRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchGuild;
		}
		else if (crtType == RankType.HR)
		{
			hrList = Singleton<ServerData>.Instance.hrRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchHR;
		}
		else if (crtType == RankType.Charm)
		{
			crtList = Singleton<ServerData>.Instance.charmRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchCharm;
		}
		else if (crtType == RankType.Embattle)
		{
			crtList = Singleton<ServerData>.Instance.embattleRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchEmbattle;
		}
	}

	private void ShowResult()
	{
		// The first lastCount cells are reused and the rest are created: with 12 cells and 20
		// entries, cells 0–11 are re-initialised and 8 new ones are added.
		int lastCount = cellList.Count;
		// The count comes from the list matching crtType, so that list must be non-null here.
		int newCount = crtType == RankType.HR ? hrList.Count : (crtType == RankType.Guild ? guildList.Count : crtList.Count);

		for(int i=0;i< newCount; i++)
		{
			LeaderboardResult rankingCell;
			if (i<lastCount)
			{
				rankingCell = cellList[i];
			}
			else
			{
				rankingCell = GameObjectPool.Instantiate<LeaderboardResult>(leaderboardResult, grid, Vector3.zero);
				cellList.Add(rankingCell);
			}
			rankingCell.gameObject.SetActive(true);
			if (crtType == RankType.HR)
			{
				rankingCell.Init(hrList[i], i);
			}
			else if (crtType == RankType.Guild)
			{
				rankingCell.Init(guildList[i], i);
			}
			else
			{
				// Every player-based type shares crtList, and only these calls pass the extra true
				// argument.
				rankingCell.Init(crtList[i], i,true);
			}
			Vector2 pos = Vector3.zero;
			// Rows stack downward 50 units apart: row 0 sits at y 0 and row 3 at y -150.
			pos.y = -50 * i;
			rankingCell.transform.localPosition = pos;
		}

		// Surplus cells stay active but are moved to x 10000. With 20 old cells and 12 new
		// entries, cells 12–19 are parked there.
		for(int i = newCount; i < lastCount; i++)
		{
			cellList[i].transform.localPosition = new Vector3(10000,0,0);
		}

		// Scrolls back to the top after the contents change.
		grid.GetComponent<UIScrollView>().ResetPosition();
	}

	public void OnClickSeasonBonus(GameObject go)
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// The sound always plays, but the popup opens only when ServerData holds a last-season top
		// entry.
		if(Singleton<ServerData>.Instance.lastSeasonTop != null)
			MyPage.RootPopUp("SeasonBonusWin");
	}
}
