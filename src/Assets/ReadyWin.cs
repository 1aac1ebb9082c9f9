/*
 * Shows the matchmaking wait window: a timer of the time since the window was enabled, and the
 * arena name derived from the player's score. While enabled, it calls RootPopDown with an empty
 * name if the socket closes. UpdatePlay recolors the team flags from outside, and the close button
 * asks the server to unlist.
 */
using UnityEngine;

public class ReadyWin : MonoBehaviour
{
	static ReadyWin _instance;
	
	/// <summary>
	/// Found through HUD on first use and cached; UpdatePlay returns quietly when no window exists.
	/// </summary>
	public static ReadyWin instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = HUD.instance.FindObject<ReadyWin>();
			}
			
			return _instance;
		}
	}

	float roomReadyStartTime;						// 匹配开始时间
	float roomReadyTime;							// 匹配已经耗费的时间


	public UIButton friend_btn;
	public UILabel info_txt;
	public UILabel arena_txt;
	public UISprite[] flags;
	public UIButton close_btn;

	void Awake()
	{
		close_btn.onClick.Add(new EventDelegate(ClickClose));
        friend_btn.onClick.Add(new EventDelegate(OnClickFriend));
	}

	void Start()
	{
		
	}

	void OnEnable()
	{
		roomReadyStartTime = Time.time;
		ArenaConfig config = Grid.GetArenaByScore(Singleton<PlayerData>.Instance.score);
		arena_txt.text = Localization.Format("arena-level", Localization.Get(config.name));

		// Added on every enable and removed in OnDisable, so repeated opens do not stack handlers.
		WebSocketClient.instance.onConnectClosed += OnDisconnected;
	}

	void OnEnter()
	{

	}

	void OnDisable()
	{
		if ( WebSocketClient.instance != null)
		{
			WebSocketClient.instance.onConnectClosed -= OnDisconnected;
		}
	}

	public void OnDisconnected()
	{
		MyPage.RootPopDown(string.Empty);
	}

	void Update()
	{
		roomReadyTime = Time.time - roomReadyStartTime;
		// Seconds are truncated first; 75.6 seconds shows as 01:15.
		System.TimeSpan ts = new System.TimeSpan(0,0,(int)roomReadyTime);
		string times = ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
		info_txt.text = Localization.Format("enlist-time", "\n" + times);
	}

	/// <summary>
	/// Resets all four flags to gray, then hides the second pair when data is 1 and shows it for
	/// any other value; flags needs at least four entries.
	/// </summary>
	public static void UpdatePlay(int data)
	{
		if (instance == null)
		{
			return;
		}
		instance.flags[0].spriteName = "flag_blue_gray";
		instance.flags[1].spriteName = "flag_red_gray";
		instance.flags[2].spriteName = "flag_blue_gray";
		instance.flags[3].spriteName = "flag_red_gray";
		if (data == 1)
		{
			instance.flags[2].enabled = instance.flags[3].enabled = false;
		}
		else
		{
			instance.flags[2].enabled =  instance.flags[3].enabled = true;
		}
	}

	void ClickClose()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		// Only asks the server to unlist; the window itself is not closed here.
		WebSocketClient.instance.Unlist(null);
	}

    void OnClickFriend()
    {
        ResourceBar._instance.OnClickFriendButton();
    }
}
