/*
 * Shows a slide-in detail panel for one chest, with its name, arena, unlock status and a context
 * button. Show counts the other chests that are unlocking against the VIP-dependent limit, picks
 * the notice and button text from the chest's state, aligns the panel with the chest and tweens it
 * in. Update keeps the remaining-time text current while the chest unlocks. ClickOK either asks
 * the server to start unlocking or hands the chest to openChestWin. ClickCancel tweens the panel
 * out, and OnTweenFinished deactivates it once isShow is false.
 */
using UnityEngine;
using System;

public class ChestWin : MonoBehaviour {
	public UILabel title_txt;
	public UILabel content_txt;
	public UILabel arena_txt;
	public UIButton ok_btn;
	public GameObject cancel_btn;
	public UILabel ok_text;
	
	public UISprite win_spr;

	public OpenChestWin openChestWin;
	
	TweenPosition tween;
	System.Action ok_action;

	private Chest _chest;
	private bool isShow;
	public bool IsShow{
		get{ return isShow; }
	}

	/// <summary>
	/// Set by Show once the count of other unlocking chests reaches the allowed number; ClickOK
	/// reads it to choose between unlocking and the open window.
	/// </summary>
	private bool isOtherUnlocking = false;

	void Awake () {
		Localization.onLocalize += OnLocalize;
	}

	void OnDestroy () {
		Localization.onLocalize -= OnLocalize;
	}

	/// <summary>
	/// Redraws the texts in the new language, but only while the panel is active and holds a chest.
	/// </summary>
	void OnLocalize() {
		if (gameObject.activeInHierarchy && _chest != null) {
			Show(_chest);
		}
	}
	
	void Start () {
		ok_btn.onClick.Add(new EventDelegate(ClickOK));
		UIEventListener.Get(cancel_btn).onClick+=ClickCancel;
		tween = GetComponent<TweenPosition> ();
	}

	void Update() {
		if (_chest == null) {
			return;
		}
		// Rewrites the notice every frame with the remaining time while the chest is unlocking; in
		// other states the text Show set is kept.
		if (_chest.chestState == Chest.ChestState.Unlocking) {
			string str = Localization.Get ("unlocking") + " " + _chest.GetLeftTime ();
			content_txt.text = str;
		}
	}

	public void Show(Chest chest) {
		_chest = chest;

		string noticeString = string.Empty;
		string btnString = string.Empty;

		// 判断一下是不是已经有解锁中的宝箱
		isOtherUnlocking = false;
		// One concurrent unlock is allowed by default and two with the unlock_2 VIP right; the
		// count stops as soon as the limit is reached.
		int canUnlockNum = 1;
		if (Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.unlock_2)) {
			canUnlockNum = 2;
		}
		int unlockingNum = 0;

		for (int i = 0; i < LobbyPage.instance.chests.Length; ++i) {
			if (LobbyPage.instance.chests[i] == this) continue;
			if (LobbyPage.instance.chests[i].chestState == Chest.ChestState.Unlocking) {
				unlockingNum++;
			
				if (unlockingNum >= canUnlockNum) {
					isOtherUnlocking = true;
					break;
				}
			}
		}

		if(chest.chestState == Chest.ChestState.Unlocking) {
			noticeString = Localization.Get ("unlocking");
			btnString = Localization.Get ("open-speed-up");
		} else if (chest.chestState == Chest.ChestState.Locked){
			if (isOtherUnlocking) {
				noticeString = Localization.Get ("other-chest-unlocking");
				btnString = Localization.Get ("open-speed-up");
			} else {
				// Shows the unlock duration in its two largest units: 26 hours gives "day-hour"
				// with 1 and 2, 3 hours gives "hours" with 3, and 0.5 hours gives "minutes" with
				// 30.
				float time = _chest.config.time; // in hour
				TimeSpan span = TimeSpan.FromHours(time);
				string intervalString = string.Empty;
				if (span.Days > 0) {
					intervalString = Localization.Format("day-hour", span.Days, span.Hours);
				} else if (span.Hours > 0) {
					if (span.Minutes > 0) {
						intervalString = Localization.Format("hour-minute", span.Hours, span.Minutes);
					} else {
						intervalString = Localization.Format("hours", span.Hours);
					}
				} else if (span.Minutes > 0) {
					if (span.Seconds > 0) {
						intervalString = Localization.Format("minute-second", span.Minutes, span.Seconds);
					} else {
						intervalString = Localization.Format("minutes", span.Minutes);
					}
				} else {
					intervalString = Localization.Format("second", span.Seconds);
				}
				noticeString = Localization.Format("chest-unlock-time", intervalString);
				btnString = Localization.Get ("unlock");
			}
		} else {
			// For any other chest state, Show returns without filling, moving or showing the
			// panel.
			return;
		}

		title_txt.text = Localization.Get(_chest.config.name);
		// Arena values of 0 or less fall back to arena 1.
		var arena = Grid.GetArenaConfig(_chest.arena > 0?_chest.arena: 1);
		arena_txt.text = Localization.Format("arena-level", Localization.Get(arena.name));
		content_txt.text = noticeString;
		ok_text.text = btnString;

		//restet position y
		win_spr.transform.position = new Vector3(win_spr.transform.position.x, chest.transform.position.y, win_spr.transform.position.z);

		gameObject.SetActive (true);
		isShow = true;
		tween = TweenPosition.Begin(win_spr.gameObject, 0.2f, new Vector3(320, win_spr.gameObject.transform.localPosition.y, win_spr.gameObject.transform.localPosition.z));
		tween.AddOnFinished (OnTweenFinished);
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_CHEST_VIEW);
	}
	
	/// <summary>
	/// After a show tween, isShow is still true, so this does nothing; only the hide tween leads to
	/// deactivation.
	/// </summary>
	public void OnTweenFinished() {
		//关闭
		if (!isShow) {
			gameObject.SetActive(false);
		}
	}
	
	void ClickOK() {
		SoundManager.PlaySFX ("Sounds/sfx/decide");

		// An unlock starts only for a locked chest while an unlock slot is free; an unlocking
		// chest, or a locked one while others hold the slots, goes to openChestWin instead.
		if (_chest.chestState == Chest.ChestState.Locked && !isOtherUnlocking) {
			WebSocketClient.instance.UnlockChest(_chest.index, s => {
				if (s) {
					LobbyPage.instance.SetChest();
					ClickCancel();
					return true;
				}
				return false;
			});
		} else {
			openChestWin.gameObject.SetActive(true);
			openChestWin.Initial(_chest);
			ClickCancel();
		}
	}
	
	/// <summary>
	/// The optional argument lets this method serve both as the cancel button listener and as a
	/// direct call. A visible panel slides to x -390 and is deactivated by OnTweenFinished;
	/// otherwise it is deactivated at once.
	/// </summary>
	public void ClickCancel(GameObject go = null) {
		if (isShow) {
			isShow = false;
			tween = TweenPosition.Begin(win_spr.gameObject, 0.2f, new Vector3(-390, win_spr.gameObject.transform.localPosition.y, win_spr.gameObject.transform.localPosition.z));
			tween.AddOnFinished (OnTweenFinished);
		} else {
			gameObject.SetActive(false);
		}
	}
}
