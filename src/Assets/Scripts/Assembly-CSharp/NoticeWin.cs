/*
 * Shows a pooled banner notice that slides down from the top of the current page and closes after
 * ten seconds or when a button is clicked, then slides back up and returns to GameObjectPool. Show
 * and ShowServerClose fill a window for one notice type, attach its OK and cancel actions and
 * centre the two labels. onClick runs the stored action and then calls Close. The static
 * depth_list is shared by all open windows so that newer windows draw above older ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NoticeWin : MonoBehaviour
{
	public enum NoticeType
	{
		notice_friend_request = 0,
		notice_friend_accept = 1,
		notice_game_invite = 2,
		notice_liked = 3,
		notice_friend_declined = 4,
		notice_team_request = 5,
		notice_team_declined = 6,
		notice_guild_match_invite = 7,
		notice_guild_donate = 8,
		notice_gvg_start = 9,
		notice_gvg_end = 10,
		notice_apprentice_invite = 11,
		notice_mertor_accept = 12,
	}

	public UISprite bg;

	public UILabel info_txt;

	public UILabel title_txt;

	public GameObject btn_ok;

	public GameObject btn_close;

	public string friendName = string.Empty;

	public int friendId = 0;

	private float delay = 0f;

	private float startPoint = 0f;

	private float endPoint = 0f;

	private NoticeType crtType = NoticeType.notice_friend_request;

	/// <summary>
	/// onClick runs this before Close; null means the button only closes the window.
	/// </summary>
	private System.Action onClickOk;

	private System.Action onClickCancel;

	/// <summary>
	/// Panel depths of the open windows. A new window appends the last entry plus one, or 100 when
	/// the list is empty, so open windows at [100, 101] give the next one 102. Entries stay unique
	/// and ascending, and Close removes its own entry.
	/// </summary>
	private static List<int> depth_list = new List<int>();

	private UIPanel selfPanel;

	private void Awake()
	{
		UIEventListener.Get(btn_ok).onClick += onClick;
		UIEventListener.Get(btn_close).onClick += onClick;
		selfPanel = GetComponent<UIPanel>();
	}

	/// <summary>
	/// Unless force2Appear is set, game and team invites are dropped while SingleGameManager is
	/// enabled, and every notice is dropped while a game runs outside the Preview room. data must
	/// hold "id", and an id of 0 or a blacklisted sender also drops the notice.
	/// </summary>
	public static void Show(NoticeType type, IDictionary<string, string> data, bool force2Appear = false)
	{
		if (!force2Appear)
		{
			if (SingleGameManager.instance.enabled && (type == NoticeType.notice_game_invite || type == NoticeType.notice_team_request))
			{
				return;
			}
			if (DFE.instance.gameRunning && DFE.instance.roomType != DFE.RoomType.Preview)
			{
				return;
			}
		}
		int senderId = Convert.ToInt32(data["id"]);
		if (senderId == 0 || Singleton<PlayerData>.Instance.InBlacklist(senderId))
		{
			return;
		}
		string senderName = string.Empty;
		if (data.ContainsKey("name"))
		{
			// Line breaks are removed so the name stays on one line in info_txt.
			senderName = data["name"].Replace("\n", string.Empty).Replace("\r", string.Empty);
		}
		int depth = 100;
		if (depth_list.Count == 0)
		{
			depth_list.Add(100);
		}
		else
		{
			int lastDepth = depth_list[depth_list.Count - 1];
			depth_list.Add(lastDepth + 1);
		}
		depth = depth_list[depth_list.Count - 1];
		NoticeWin noticeWin = GameObjectPool.Instantiate<NoticeWin>("NoticeWin", HUD.instance.transform, default(Vector3));
		noticeWin.selfPanel.depth = depth;
		noticeWin.crtType = type;
		noticeWin.friendId = senderId;
		noticeWin.friendName = senderName;
		noticeWin.info_txt.text = noticeWin.friendName;
		// Instances can be reused from the pool, so the OK button and both actions are reset here
		// before the type sets them.
		noticeWin.btn_ok.SetActive(true);
		noticeWin.onClickOk = null;
		noticeWin.onClickCancel = null;
		if (type == NoticeType.notice_friend_request)
		{
			noticeWin.onClickOk = noticeWin.AddFriend;
			noticeWin.onClickCancel = noticeWin.AddFriendDecline;
			noticeWin.title_txt.text = Localization.Get("notice-addfriend");
		}
		else if (type == NoticeType.notice_friend_accept)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("notice-addfriend-succeed");
		}
		else if (type == NoticeType.notice_friend_declined)
		{
			noticeWin.btn_ok.SetActive(false);
			// "second" is parsed as a double and truncated to whole seconds.
			double seconds = Convert.ToDouble(data["second"]);
			noticeWin.title_txt.text = Localization.Format("notice-addfriend-declined", DataParser.GetLeftTime(new TimeSpan(0, 0, (int)seconds)));
		}
		else if (type == NoticeType.notice_team_declined)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("notice-team-declined");
		}
		else if (type == NoticeType.notice_liked)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("notice-liked");
		}
		else if (type == NoticeType.notice_game_invite)
		{
			noticeWin.onClickOk = delegate
			{
				WebSocketClient.instance.JoinPrivateMatch(data["room"], (bool s) => s ? true : false);
			};
			noticeWin.title_txt.text = Localization.Get("notice-game");
		}
		else if (type == NoticeType.notice_team_request)
		{
			noticeWin.onClickOk = delegate
			{
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.ACCEPT_TEAM_INVITE);
				// A "challenge" entry accepts that challenge instead of a plain team invite; both
				// paths report through EnlistCallback.
				if (data.ContainsKey("challenge"))
				{
					WebSocketClient.instance.ChallengeAccept(senderId, int.Parse(data["challenge"]), EnlistCallback);
				}
				else
				{
					WebSocketClient.instance.TeamAccept(senderId, EnlistCallback);
				}
			};
			noticeWin.onClickCancel = delegate
			{
				WebSocketClient.instance.TeamDecline(senderId);
			};
			noticeWin.title_txt.text = Localization.Get("notice-teamrequest");
		}
		else if (type == NoticeType.notice_guild_match_invite)
		{
			noticeWin.onClickOk = delegate
			{
				WebSocketClient.instance.GuildMatchAccept();
			};
			noticeWin.title_txt.text = Localization.Get("notice-game");
		}
		else if (type == NoticeType.notice_guild_donate)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("donated-shards") + " " + string.Format("{0} x {1}", Localization.Get(Grid.GetEnetityInfoByID(int.Parse(data["card"])).name), data["num"]);
		}
		else if (type == NoticeType.notice_gvg_start)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Format("notice-gvg-start", data["name"].Replace("\n", string.Empty).Replace("\r", string.Empty));
		}
		else if (type == NoticeType.notice_gvg_end)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("notice-gvg-over");
		}
		else if (type == NoticeType.notice_apprentice_invite)
		{
			noticeWin.onClickOk = delegate
			{
				// An apprentice invite cannot be accepted within mentor_kick_punish hours (default
				// 24) of kickAt. In that case an alert shows the time left and nothing is sent.
				// Example: a kick 20 hours ago with 24 punish hours shows about 4 hours remaining.
				if (Singleton<PlayerData>.Instance.mentorShip != null && Singleton<PlayerData>.Instance.mentorShip.kickAt != null)
				{
					float punishHours = Grid.GetGameConfig("mentor_kick_punish", 24f);
					Debug.LogError(Singleton<PlayerData>.Instance.mentorShip.kickAt.GetType());
					DateTime dateTime = DataParser.ParseDateTime(Singleton<PlayerData>.Instance.mentorShip.kickAt);
					TimeSpan sinceKick = Singleton<ServerData>.Instance.Now - dateTime;
					double totalHours = sinceKick.TotalHours;
					if (totalHours < (double)punishHours)
					{
						sinceKick = dateTime.AddHours(punishHours) - Singleton<ServerData>.Instance.Now;
						Alert.Init(Localization.Format("mentor-kick-punish", MyUtils.FormatTimeSpan(sinceKick)));
						return;
					}
				}
				WebSocketClient.instance.MentorApprenticeAccept(noticeWin.friendId, delegate(bool s)
				{
					if (s)
					{
						Singleton<NotificationCenter>.Instance.Notify(NotificationID.MENTOR_ALLOW);
						return true;
					}
					return false;
				});
			};
			noticeWin.title_txt.text = Localization.Get("mentor-apprentice");
		}
		else if (type == NoticeType.notice_mertor_accept)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("notice-mentor-accept");
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.MENTOR_ACCEPT);
		}
		// In single mode outside Preview, invites that would join a match keep only the close
		// button.
		if (noticeWin.btn_ok.activeSelf && DFE.instance.IsSingleMode() && DFE.instance.roomType != DFE.RoomType.Preview && (type == NoticeType.notice_game_invite || type == NoticeType.notice_team_request || type == NoticeType.notice_guild_match_invite))
		{
			noticeWin.btn_ok.gameObject.SetActive(false);
		}
		// Centres the label pair between bg's left edge and btn_ok's x with a 10-unit gap:
		// info_txt goes at split - 5 and title_txt at split + 5, and hidden labels count as width
		// 0. Example: bg at x 0 with width 600 and btn_ok at x 200 give left -300 and space 500.
		// Label widths 100 and 200 give a total of 310, so split = -300 + 250 - 155 + 100 = -105.
		Vector3 localPosition = noticeWin.bg.transform.localPosition;
		float left = localPosition.x - noticeWin.bg.localSize.x * 0.5f;
		float x = noticeWin.btn_ok.transform.localPosition.x;
		float space = x - left;
		float infoWidth = (noticeWin.info_txt.isVisible && noticeWin.info_txt.isActiveAndEnabled) ? noticeWin.info_txt.localSize.x : 0f;
		float titleWidth = (noticeWin.title_txt.isVisible && noticeWin.title_txt.isActiveAndEnabled) ? noticeWin.title_txt.localSize.x : 0f;
		float totalWidth = infoWidth + titleWidth + 10f;
		float split = left + space * 0.5f - totalWidth * 0.5f + infoWidth;
		noticeWin.info_txt.transform.localPosition = new Vector3(split - 5f, noticeWin.info_txt.transform.localPosition.y, noticeWin.info_txt.transform.localPosition.z);
		noticeWin.title_txt.transform.localPosition = new Vector3(split + 5f, noticeWin.title_txt.transform.localPosition.y, noticeWin.title_txt.transform.localPosition.z);
	}

	/// <summary>
	/// Server shutdown countdown, shown without Show's filters or id checks and with no OK button.
	/// second / 60 is integer division, so 150 shows 2 minutes, 45 shows 45 seconds, and 0 or less
	/// uses the plain server-close text.
	/// </summary>
	public static void ShowServerClose(int second)
	{
		NoticeWin noticeWin = GameObjectPool.Instantiate<NoticeWin>("NoticeWin", HUD.instance.transform, default(Vector3));
		depth_list.Add(depth_list.Count == 0 ? 100 : depth_list[depth_list.Count - 1] + 1);
		noticeWin.selfPanel.depth = depth_list[depth_list.Count - 1];
		noticeWin.onClickOk = null;
		noticeWin.onClickCancel = null;
		int minutes = second / 60;
		noticeWin.info_txt.text = Localization.Get("system");
		if (minutes > 0)
		{
			noticeWin.title_txt.text = Localization.Format("server-close-minute", minutes);
		}
		else if (second > 0)
		{
			noticeWin.title_txt.text = Localization.Format("server-close-second", second);
		}
		else
		{
			noticeWin.title_txt.text = Localization.Format("server-close", second);
		}
		noticeWin.btn_ok.SetActive(false);
		Vector3 localPosition = noticeWin.bg.transform.localPosition;
		float left = localPosition.x - noticeWin.bg.localSize.x * 0.5f;
		float x = noticeWin.btn_ok.transform.localPosition.x;
		float space = x - left;
		float infoWidth = (noticeWin.info_txt.isVisible && noticeWin.info_txt.isActiveAndEnabled) ? noticeWin.info_txt.localSize.x : 0f;
		float titleWidth = (noticeWin.title_txt.isVisible && noticeWin.title_txt.isActiveAndEnabled) ? noticeWin.title_txt.localSize.x : 0f;
		float totalWidth = infoWidth + titleWidth + 10f;
		float split = left + space * 0.5f - totalWidth * 0.5f + infoWidth;
		noticeWin.info_txt.transform.localPosition = new Vector3(split - 5f, noticeWin.info_txt.transform.localPosition.y, noticeWin.info_txt.transform.localPosition.z);
		noticeWin.title_txt.transform.localPosition = new Vector3(split + 5f, noticeWin.title_txt.transform.localPosition.y, noticeWin.title_txt.transform.localPosition.z);
	}

	/// <summary>
	/// Sizes bg to the page window's width and tweens from startPoint to endPoint over 0.2 s. The
	/// halves use integer division: a 720-high window with an 80-high bg gives startPoint 400 and
	/// endPoint 322.
	/// </summary>
	private void OnEnable()
	{
		UIPanel pagePanel = MyPage.root.currentPage.GetComponent<UIPanel>();
		int height = (int)pagePanel.GetWindowSize().y;
		bg.width = (int)pagePanel.GetWindowSize().x;
		startPoint = (height + bg.height) / 2;
		endPoint = (height - bg.height) / 2 + 2;
		base.transform.localPosition = new Vector2(0f, startPoint);
		TweenPosition.Begin(base.gameObject, 0.2f, new Vector2(0f, endPoint));
		delay = 10f;
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GAME_MODE_CHANGED, OnChangedGameMode);
	}

	private void Update()
	{
		// Once delay goes below zero, Close runs once; delay stays negative, so later frames skip
		// this block.
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
			if (delay < 0f)
			{
				Close();
			}
		}
	}

	private void onClick(GameObject go)
	{
		if (go == btn_ok)
		{
			if (onClickOk != null)
			{
				onClickOk();
			}
			Close();
		}
		if (go == btn_close)
		{
			if (onClickCancel != null)
			{
				onClickCancel();
			}
			Close();
		}
	}

	/// <summary>
	/// Accepts the request only while the friend count is below friendsLimit. Otherwise an alert
	/// quotes Grid.GetAFriendPrice, and confirming it opens PurchaseWin with AddFriend as the
	/// callback.
	/// </summary>
	private void AddFriend()
	{
		if (Singleton<PlayerData>.Instance.friendsInfo.Count < Singleton<PlayerData>.Instance.friendsLimit)
		{
			WebSocketClient.instance.FriendAccept(friendId);
			return;
		}
		Alert.Init(Localization.Format("friend-needmore", Grid.GetAFriendPrice()), delegate
		{
			PurchaseWin.Init(2, AddFriend);
		});
	}

	private void AddFriendDecline()
	{
		WebSocketClient.instance.FriendDecline(friendId);
	}

	/// <summary>
	/// Recycle is scheduled at 0.3 s, after the 0.2 s slide-out ends. The depth leaves depth_list
	/// immediately, so windows opened after this one no longer count it.
	/// </summary>
	private void Close()
	{
		TweenPosition.Begin(base.gameObject, 0.2f, new Vector2(0f, startPoint));
		Invoke("Recycle", 0.3f);
		depth_list.Remove(selfPanel.depth);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GAME_MODE_CHANGED, OnChangedGameMode);
	}

	private void OnChangedGameMode(Notification no)
	{
		// If the mode changes while an invite is showing and DFE.emMode is set, the OK button is
		// hidden.
		if (no.id == NotificationID.GAME_MODE_CHANGED && (crtType == NoticeType.notice_game_invite || crtType == NoticeType.notice_team_request) && DFE.instance.emMode)
		{
			btn_ok.gameObject.SetActive(false);
		}
	}

	private void Recycle()
	{
		GameObjectPool.Recycle(base.gameObject);
	}

	/// <summary>
	/// Shared success callback for team and challenge accepts; on success it calls HUD.OnEnlist(2).
	/// </summary>
	private static bool EnlistCallback(bool s)
	{
		if (s)
		{
			HUD.instance.OnEnlist(2);
			return true;
		}
		return false;
	}

	/// <summary>
	/// force2Appear lets the notice show during a running game, and id "-1" gets past Show's check
	/// that drops id 0.
	/// </summary>
	public static void _onGVGFightStart()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary["name"] = Singleton<GuildData>.Instance.crtBattleData.defender.name;
		dictionary["id"] = "-1";
		Show(NoticeType.notice_gvg_start, dictionary, true);
	}

	public static void _onGVGFightOver()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary["id"] = "-1";
		Show(NoticeType.notice_gvg_end, dictionary, true);
	}
}
