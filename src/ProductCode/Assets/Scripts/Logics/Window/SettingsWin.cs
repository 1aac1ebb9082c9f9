/*
 * A settings popup showing the contact email, version, language picker, game server selector, an
 * optional upgrade button and a quit-to-lobby button. Awake wires the buttons and keeps the
 * localized text current through Localization.onLocalize. OnEnable decides on each opening what is
 * visible from the connection state and the build settings. Start builds one language entry per
 * known language from a pooled template. The server label is refreshed when the window opens and
 * again when GameServerListWin completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SettingsWin : MonoBehaviour
{
	private const string BETA = "(beta)";

	public UIButton close_btn;

	public UIButton quit_btn;

	public UIButton language_btn;

	public GameObject languages;

	public UISprite languagesBG;

	public UIGrid languagesGrid;

	public GameObject language_template;

	public GameObject servers;

	public UIButton servers_btn;

	public UILabel email;

	public UISprite sprFlag;

	public UILabel versionLabel;

	public UIButton upgradeBtn;

	private UILabel language_txt;

	private UILabel server_txt;

	/// <summary>
	/// Set in Awake to the most recently awakened settings window.
	/// </summary>
	public static SettingsWin _instance;

	private void Awake()
	{
		SettingsWin._instance = this;
		// Both button captions are the first child label of their button.
		this.language_txt = this.language_btn.transform.GetChild(0).GetComponent<UILabel>();
		this.server_txt = this.servers_btn.transform.GetChild(0).GetComponent<UILabel>();
		this.close_btn.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.CloseBtn)));
		this.quit_btn.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.QuitBtn)));
		EventDelegate.Add(this.language_btn.onClick, new EventDelegate.Callback(this.OnClickLanguages));
		UIEventListener.Get(this.languagesBG.gameObject).onClick += new UIEventListener.VoidDelegate(this.OnClickLanguagesBG);
		EventDelegate.Add(this.servers_btn.onClick, new EventDelegate.Callback(this.OnClickServers));
		EventDelegate.Add(this.upgradeBtn.onClick, new EventDelegate.Callback(this.OnClickUpgrade));
		// Subscribed here and removed in OnDestroy, so a destroyed window is not called when the
		// language changes.
		Localization.onLocalize += new Localization.OnLocalizeNotification(this.OnLocalize);
		this.OnLocalize();
	}

	private void OnDestroy()
	{
		Localization.onLocalize -= new Localization.OnLocalizeNotification(this.OnLocalize);
	}

	private void OnLocalize()
	{
		this.email.text = Localization.Get("email", true) + ": info@studio.example";
		this.versionLabel.text = Localization.Format("current-version", new object[]
		{
			MyUtils.GetVersionText()
		});
	}

	private void OnEnable()
	{
		// Quit shows only while connected and outside the page named "RoomPage".
		this.quit_btn.gameObject.SetActive(WebSocketClient.instance.IsConnected && MyPage.root.currentPage.gameObject.name != "RoomPage");
		this.languages.gameObject.SetActive(false);
		this.language_txt.text = Localization.language;
		// The server row is hidden in Chinese builds unless debugUI is on, and whenever there is
		// no connection.
		if ((BuildSettings.instance.IsChinese && !AdBridge.instance.debugUI) || !WebSocketClient.instance.IsConnected)
		{
			this.servers.SetActive(false);
		}
		else
		{
			this.servers.SetActive(true);
			this.ShowServer();
		}
		this.upgradeBtn.gameObject.SetActive(false);
		// A bundle or config version string that Version cannot parse throws here; the exception
		// is logged, and the upgrade button stays hidden.
		try
		{
			string bundleVersion = BuildSettings.instance.BundleVersion;
			Version current = new Version(bundleVersion);
			string upgrade = BraneVioConfig.GetString("upgrade", string.Empty);
			// When no "upgrade" value is configured, 0.0 is used, which no parsed bundle version
			// is lower than, so no button appears.
			Version version = string.IsNullOrEmpty(upgrade) ? new Version("0.0") : new Version(upgrade);
			if (current < version)
			{
				string text = string.Empty;
				// The "(beta)" marker on the configured build string is shown after the offered
				// version number.
				if (BraneVioConfig.GetString("build", string.Empty).IndexOf("(beta)") > -1)
				{
					text = "(beta)";
				}
				this.upgradeBtn.gameObject.SetActive(true);
				this.upgradeBtn.transform.GetChild(0).GetComponent<UILabel>().text = Localization.Format("upgrade-version", new object[]
				{
					upgrade + text
				});
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
		}
	}

	/// <summary>
	/// The template is recycled to the pool, and each known language gets its own copy; the copy's
	/// name stores the language and is later matched against Localization.language.
	/// </summary>
	private void Start()
	{
		GameObjectPool.Recycle(this.language_template.gameObject);
		for (int i = 0; i < Localization.knownLanguages.Length; i++)
		{
			GameObject item = GameObjectPool.Instantiate(this.language_template.gameObject, this.languagesGrid.transform, default(Vector3));
			UILabel component = item.transform.GetChild(0).GetComponent<UILabel>();
			string text = Localization.knownLanguages[i];
			component.text = text;
			item.name = text;
			UIEventListener.Get(item.gameObject).onClick += new UIEventListener.VoidDelegate(this.OnClickLanguageBtn);
		}
		this.languagesGrid.Reposition();
	}

	private void OnEnter()
	{
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_SETTING, new object[0]);
	}

	private void CloseBtn()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown(string.Empty);
	}

	private void QuitBtn()
	{
		this.CloseBtn();
		HUD.instance.LeaveLobby();
	}

	private void OnClickLanguages()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		this.languages.gameObject.SetActive(true);
		List<Transform> childList = this.languagesGrid.GetChildList();
		for (int i = 0; i < childList.Count; i++)
		{
			UIButton component = childList[i].GetComponent<UIButton>();
			// Disables the entry for the language already in use, so only a different language can
			// be picked.
			component.isEnabled = (component.gameObject.name != Localization.language);
		}
	}

	private void OnClickLanguagesBG(GameObject go)
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		this.languages.gameObject.SetActive(false);
	}

	private void OnClickLanguageBtn(GameObject go)
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// Sets the global language from the clicked entry's name and shows it on the button.
		this.language_txt.text = (Localization.language = go.gameObject.name);
		this.languages.gameObject.SetActive(false);
	}

	/// <summary>
	/// Does nothing when no build string is configured; beta builds ask for confirmation first.
	/// </summary>
	private void OnClickUpgrade()
	{
		string build = BraneVioConfig.GetString("build", string.Empty);
		if (!string.IsNullOrEmpty(build))
		{
			if (build.IndexOf("(beta)") > -1)
			{
				Alert.Init(Localization.Get("beta-notice", true), delegate
				{
					this.DoUpgrade(build);
				}, null, 0, null);
			}
			else
			{
				this.DoUpgrade(build);
			}
		}
	}

	/// <summary>
	/// A string ending in "#apk" is downloaded by a coroutine on this window; any other string goes
	/// to MobileNative.ShowApp.
	/// </summary>
	private void DoUpgrade(string url)
	{
		if (url.EndsWith("#apk"))
		{
			base.StartCoroutine(CloudNet.DownloadBuild(url));
		}
		else
		{
			MobileNative.ShowApp(url);
		}
	}

	/// <summary>
	/// The configured GameServer tag wins. Otherwise, while connected, the tag of the list entry
	/// keyed by the current host is used. If neither is found, the "choose server" text is shown
	/// without a flag. If the server list is null, hasServer stays true, and GetCountrySprite
	/// receives a null flag.
	/// </summary>
	private void ShowServer()
	{
		string serverTag = BraneVioConfig.GameServer;
		bool hasServer = true;
		IDictionary<string, GameServerInfo> serverList = GameServerListWin.ServerList;
		if (serverList != null && string.IsNullOrEmpty(serverTag))
		{
			bool found = false;
			if (WebSocketClient.instance.IsConnected)
			{
				string serverHost = WebSocketClient.instance.GetServerHost();
				GameServerInfo current = null;
				if (!string.IsNullOrEmpty(serverHost) && serverList.TryGetValue(serverHost, out current))
				{
					serverTag = current.tag;
					found = true;
				}
			}
			if (!found)
			{
				serverTag = Localization.Get("btn-choose-server", true);
				hasServer = false;
			}
		}
		if (hasServer)
		{
			this.sprFlag.gameObject.SetActive(true);
			GameServerInfo selected = (serverList != null) ? serverList.Values.FirstOrDefault((GameServerInfo info) => info.tag == serverTag) : null;
			this.sprFlag.spriteName = MyUtils.GetCountrySprite((selected != null) ? selected.flag : null, this.sprFlag.atlas);
		}
		else
		{
			this.sprFlag.gameObject.SetActive(false);
		}
		this.server_txt.text = serverTag;
	}

	private void OnClickServers()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		GameServerListWin component = MyPage.RootPopUp("GameServerListWin").GetComponent<GameServerListWin>();
		// The server label is refreshed when the server list window reports completion.
		component.onComplete = new Action(this.ShowServer);
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_SELECT_SERVER, new object[0]);
	}
}
