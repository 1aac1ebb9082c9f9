/*
 * Shows a popup of reward icons, or a single title, in response to GET_REWARD and GET_TITLE
 * notifications sent through NotificationCenter. The static listen methods keep a count, so nested
 * BeginListen/StopListen pairs register OnGetReward only once. An intercept callback set by
 * BeginIntercept keeps the popup from opening and receives the notification in its place. While
 * the window is visible, PushReward queues further reward lists, and OnClickExit replays them one
 * at a time, each time the window is closed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RewardWin : MonoBehaviour
{
	public UIButton exit_btn;

	public Transform grid;

	public IconBase original_icon;

	public UILabel title_txt;

	public UIWidget title_node;

	public LobbyHeroAnim heroAnim;

	private static RewardWin _instance = null;

	/// <summary>
	/// Objects that RefreshGrid must not destroy when it clears the grid; it holds the template
	/// icon, which is reused as the first slot.
	/// </summary>
	private HashSet<GameObject> keepSet = new HashSet<GameObject>();

	/// <summary>
	/// Number of open BeginListen calls; the listener is added when it rises from 0 and removed
	/// when it falls back to 0.
	/// </summary>
	private static int _listenCount;

	/// <summary>
	/// When it is not null, OnGetReward does nothing, and OnInterceptGetReward forwards the
	/// notification here.
	/// </summary>
	private static Action<Notification> _intercept_callback;

	/// <summary>
	/// Reward lists that arrived while the window was open, waiting for the next exit click.
	/// </summary>
	private List<List<object>> attach_list = new List<List<object>>();

	private const float ICON_DISTANCE_Y = 40f;

	private const float ICON_DISTANCE_X = 20f;

	private const float ICON_WIDTH = 96f;

	private const float ICON_HEIGHT = 96f;

	private const float ICON_START_Y_2_LINE = 140f;

	private const float ICON_START_Y = 76f;

	public static RewardWin instance
	{
		get
		{
			if (RewardWin._instance == null)
			{
				RewardWin._instance = HUD.instance.FindObject<RewardWin>();
			}
			return RewardWin._instance;
		}
	}

	/// <summary>
	/// If the window is hidden, listening is switched on just long enough to send the notification,
	/// so OnGetReward opens the popup at once.
	/// </summary>
	public void PushReward(List<object> list)
	{
		if (base.gameObject.activeSelf)
		{
			this.attach_list.Add(list);
		}
		else
		{
			RewardWin.BeginListen();
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.GET_REWARD, list.ToArray());
			RewardWin.StopListen();
		}
	}

	private void Awake()
	{
		this.exit_btn.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.OnClickExit)));
		if (this.original_icon != null)
		{
			this.keepSet.Add(this.original_icon.gameObject);
		}
	}

	public void OnEnter()
	{
	}

	public static void BeginListen()
	{
		if (RewardWin._listenCount == 0)
		{
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_REWARD, new Action<Notification>(RewardWin.OnGetReward));
		}
		RewardWin._listenCount++;
	}

	/// <summary>
	/// Calls must pair with BeginListen; an extra call moves the count below zero, and the listener
	/// will not be removed again.
	/// </summary>
	public static void StopListen()
	{
		RewardWin._listenCount--;
		if (RewardWin._listenCount == 0)
		{
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GET_REWARD, new Action<Notification>(RewardWin.OnGetReward));
		}
	}

	/// <summary>
	/// One callback at a time: a second call overwrites the first.
	/// </summary>
	public static void BeginIntercept(Action<Notification> callback)
	{
		RewardWin._intercept_callback = callback;
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_REWARD, new Action<Notification>(RewardWin.OnInterceptGetReward));
	}

	public static void StopIntercept()
	{
		RewardWin._intercept_callback = null;
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GET_REWARD, new Action<Notification>(RewardWin.OnInterceptGetReward));
	}

	public static void BeginListenTitle()
	{
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_TITLE, new Action<Notification>(RewardWin.OnGetTitle));
	}

	public static void StopListenTitle()
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GET_TITLE, new Action<Notification>(RewardWin.OnGetTitle));
	}

	/// <summary>
	/// Rewards are dropped here while an intercept is active, because the intercept listener
	/// handles them.
	/// </summary>
	public static void OnGetReward(Notification no)
	{
		if (no.id != NotificationID.GET_REWARD)
		{
			return;
		}
		if (RewardWin._intercept_callback != null)
		{
			return;
		}
		GameObject gameObject = MyPage.RootPopUp("RewardWin");
		if (gameObject != null)
		{
			RewardWin component = gameObject.GetComponent<RewardWin>();
			component.Init(no);
		}
	}

	public static void OnInterceptGetReward(Notification no)
	{
		if (RewardWin._intercept_callback != null)
		{
			RewardWin._intercept_callback(no);
		}
	}

	/// <summary>
	/// Reuses the reward popup, hides the icon grid and shows the title text from info slot 0,
	/// together with the current hero's animation.
	/// </summary>
	public static void OnGetTitle(Notification no)
	{
		GameObject gameObject = MyPage.RootPopUp("RewardWin");
		if (gameObject != null)
		{
			RewardWin component = gameObject.GetComponent<RewardWin>();
			component.title_node.gameObject.SetActive(true);
			component.grid.gameObject.SetActive(false);
			string label = (string)no.GetInfo(0);
			component.title_txt.text = label;
			component.heroAnim.SetHeroID(Singleton<PlayerData>.Instance.currentHero, LobbyHeroAnim.View.Reward);
		}
	}

	private void Init(Notification no)
	{
		this.exit_btn.isEnabled = true;
		this.RefreshGrid(no);
	}

	/// <summary>
	/// The notification's info holds pairs of (item, amount), so count is half of infoLen. Up to 5
	/// icons sit in one row; more than 5 split into two rows of ceil(count/2). The step of 116
	/// equals ICON_WIDTH plus ICON_DISTANCE_X, and 136 equals ICON_HEIGHT plus ICON_DISTANCE_Y.
	/// </summary>
	private void RefreshGrid(Notification no)
	{
		this.title_node.gameObject.SetActive(false);
		this.grid.gameObject.SetActive(true);
		this.grid.gameObject.DestroyChildren(this.keepSet);
		int count = (int)((float)no.infoLen * 0.5f);
		// Example: 7 rewards give perRow 4; 3 rewards give perRow 3.
		int perRow = (count <= 5) ? count : Mathf.CeilToInt((float)count * 0.5f);
		float startX = -116f * (float)Mathf.FloorToInt((float)perRow * 0.5f);
		// With perRow 3, startX is -116, which gives x values -116, 0, 116. With perRow 4, startX
		// is -232 + 48 = -184.
		startX = ((perRow % 2 != 0) ? startX : (startX + 0.5f * 96f));
		float startY = (float)((count <= 5) ? 76 : 140);
		float x = startX;
		float y = startY;
		float delay = 0.3f;
		for (int i = 0; i < no.infoLen; i += 2)
		{
			object info = no.GetInfo(i);
			int amount = (int)no.GetInfo(i + 1);
			IconBase iconBase = null;
			// The first pair reuses the template icon, kept alive by keepSet; every later pair
			// gets a pooled copy under the grid.
			if (i == 0)
			{
				iconBase = this.original_icon;
			}
			else
			{
				iconBase = GameObjectPool.Instantiate<IconBase>(this.original_icon.gameObject, this.grid, default(Vector3));
			}
			iconBase.SetIconInfo(info, amount, IconBase.Shape.Square);
			iconBase.transform.localPosition = new Vector3(x, y, 0f);
			// The row breaks only after the last icon of the first row, so there are at most two
			// rows; with 7 rewards the fifth icon starts at (startX, 4).
			if (i == (perRow - 1) * 2)
			{
				y = startY - 136f;
				x = startX;
			}
			else
			{
				x += 116f;
			}
			// Starts almost invisible. Each icon's tweens start 0.2 s after the previous one (0.3,
			// 0.5, 0.7 …), so the icons pop in one at a time.
			iconBase.GetComponent<UIWidget>().alpha = 0.01f;
			this.AddAutoScale(iconBase.gameObject, delay);
			this.AddAlphaTween(iconBase.gameObject, delay);
			delay += 0.2f;
		}
	}

	public void AddAutoScale(GameObject go, float delay)
	{
		TweenScale tweenScale = go.GetComponent<TweenScale>();
		if (tweenScale == null)
		{
			tweenScale = go.AddComponent<TweenScale>();
		}
		tweenScale.from = new Vector3(3f, 3f, 0f);
		tweenScale.to = new Vector3(1f, 1f, 0f);
		tweenScale.delay = delay;
		tweenScale.duration = 0.3f;
		tweenScale.style = UITweener.Style.Once;
		tweenScale.ResetToBeginning();
		tweenScale.PlayForward();
	}

	/// <summary>
	/// The 0.01 s duration makes the icon appear almost instantly once its delay ends, while the
	/// scale tween shrinks it from 3 to 1 over 0.3 s.
	/// </summary>
	public void AddAlphaTween(GameObject go, float delay)
	{
		TweenAlpha tweenAlpha = go.GetComponent<TweenAlpha>();
		if (tweenAlpha == null)
		{
			tweenAlpha = go.AddComponent<TweenAlpha>();
		}
		tweenAlpha.from = 0.01f;
		tweenAlpha.to = 1f;
		tweenAlpha.delay = delay;
		tweenAlpha.duration = 0.01f;
		tweenAlpha.style = UITweener.Style.Once;
		tweenAlpha.ResetToBeginning();
		tweenAlpha.PlayForward();
	}

	/// <summary>
	/// After the popup closes, the oldest queued list is sent again, which reopens the window. Only
	/// when the queue is empty are the tutorial check and the close notification sent.
	/// </summary>
	private void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown("RewardWin");
		if (this.attach_list.Count > 0)
		{
			RewardWin.BeginListen();
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.GET_REWARD, this.attach_list[0].ToArray());
			RewardWin.StopListen();
			this.attach_list.RemoveAt(0);
		}
		else
		{
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_CHECK, new object[0]);
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.CLOSE_REWARD_WIN, new object[0]);
		}
	}
}
