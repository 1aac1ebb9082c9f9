/*
 * Shows the player's chests in a popup with one action button per slot. Depending on the mode
 * passed to Show, each button either spends a chest-crasher item on a chest or opens the chest
 * with keys. Show stores the mode before activating the object, so the Refresh run by OnEnable
 * reads the right mode. Refresh lays out the visible slots, fills each chest, sets the button
 * labels and enables a button only when its slot holds a chest the player can pay for. OnClickDrop
 * maps the clicked button back to its slot and sends a server request whose success callback
 * refreshes again.
 */
using UnityEngine;
using System;

public class ChestCrasherWin : MonoBehaviour {
	public enum ChestOperation {
		ChestCrash = 0,		// 使用破锁槌
		ChestKey = 1,		// 使用钥匙开宝箱
	}

	/// <summary>
	/// Mode set by Show and read by both Refresh and OnClickDrop; chest_arr, drop_arr and btn_text
	/// are indexed in parallel by slot.
	/// </summary>
	private ChestOperation _op;

	public UILabel lbl_title;
	public UIButton btn_exit;
	public UISprite spr_window;

	public Chest[] chest_arr;
	public UIButton[] drop_arr;	

	public UILabel[] btn_text;
	
	/// <summary>
	/// _op is set before SetActive because activation fires OnEnable, which refreshes with the
	/// current _op; if the object is already active, OnEnable does not fire and no refresh happens.
	/// </summary>
	public void Show(ChestOperation op) {
		_op = op;
		gameObject.SetActive(true);
	}

	/// <summary>
	/// All drop buttons share one handler, which finds the slot by matching the clicked GameObject
	/// against drop_arr.
	/// </summary>
	private void Awake() {
		btn_exit.onClick.Add(new EventDelegate(OnClickExit));

		foreach (var bt in drop_arr) {
			UIEventListener.Get(bt.gameObject).onClick = OnClickDrop;
		}
	}

	private void OnEnable() {
		Refresh();
	}

	private void Refresh() {
		switch (_op) {
		case ChestOperation.ChestCrash:
			// Five slots are shown with the chest_5 VIP right and four without it; the window
			// width is 170 per slot, e.g. 5 slots give 850 and 4 give 680.
			int visiableNum = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.chest_5) ?
							5 : 4;
			for (int i = 0; i < chest_arr.Length; ++i) {
				chest_arr[i].transform.parent.gameObject.SetActive(i < visiableNum);
			}
			spr_window.width = 170 * visiableNum;
			spr_window.transform.localPosition = Vector3.zero;

			for (int i = 0; i < chest_arr.Length; ++i) {
				// Slots past the end of the player's chest list get null, so their buttons stay
				// disabled.
				ChestInfo info = i >= Singleton<PlayerData>.Instance.chestList.Count ?
								null : Singleton<PlayerData>.Instance.chestList[i];
				chest_arr[i].SetChestInfo(info);
				btn_text[i].text = Localization.Get("chest-drop");
				drop_arr[i].isEnabled = info != null;
			}

			ItemInfo crasher = Singleton<PlayerData>.Instance.package.Find(obj => obj.item == (int)ItemExType.ChestCrasher);
			// With no crasher item, every button is disabled after the per-slot pass, overriding
			// the enabling done there.
			if (crasher == null || crasher.num <= 0) {
				lbl_title.text = Localization.Get("chest-crash-no-item");
				for (int i = 0; i < drop_arr.Length; ++i) {
					drop_arr[i].isEnabled = false;
				}
			} else {
				lbl_title.text = string.Format("{0} ({1})",
				                               Localization.Get("chest-crash-title"),
				                               Localization.Format("owned-num", crasher.num));
			}
			break;

		case ChestOperation.ChestKey:
			visiableNum = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.chest_5) ?
							5 : 4;
			for (int i = 0; i < chest_arr.Length; ++i) {
				chest_arr[i].transform.parent.gameObject.SetActive(i < visiableNum);
			}
			spr_window.width = 170 * visiableNum;
			spr_window.transform.localPosition = Vector3.zero;

			ItemInfo key = Singleton<PlayerData>.Instance.package.Find(obj => obj.item == (int)ItemExType.ChestKey);
			int keyNum = key == null ? 0 : key.num;
			ItemProperty keyProperty = Singleton<ItemConfig>.Instance.GetItemProperty((int)ItemExType.ChestKey);
			// Key unlock time is read from the key item's config, with 3.0 as the fallback when
			// "time" is missing; KeyForOpen uses it to work out how many keys each chest needs.
			float unlockTime = keyProperty.GetValue<float>("time", 3.0f);

			for (int i = 0; i < chest_arr.Length; ++i) {
				ChestInfo info = i >= Singleton<PlayerData>.Instance.chestList.Count ?
								null : Singleton<PlayerData>.Instance.chestList[i];
				chest_arr[i].SetChestInfo(info);
				btn_text[i].text = Localization.Get("open");

				bool active = info != null;
				if (info != null) {
					// Zero or fewer keys needed shows "open"; otherwise the label shows the key
					// count, and the button is disabled when that count exceeds the keys owned,
					// e.g. 3 needed with 2 owned.
					int necessaryKey = chest_arr[i].KeyForOpen(unlockTime);
					if (necessaryKey <= 0) {
						btn_text[i].text = Localization.Get("open");
					} else {
						btn_text[i].text = string.Format("(key){0}", necessaryKey);
					}

					if (necessaryKey > keyNum) {
						active = false;
					}
				}

				drop_arr[i].isEnabled = active;
			}

			lbl_title.text = string.Format("{0} ({1})",
			                               Localization.Get("chest-key-title"),
			                               Localization.Format("owned-num", "(key)" + keyNum));
			break;
		}
	}

	private void OnClickDrop(GameObject go) {
		switch (_op) {
		case ChestOperation.ChestCrash:
			// The slot index is the position of the clicked button in drop_arr; a click from an
			// object not in the array is ignored.
			int index = Array.FindIndex(drop_arr, (UIButton btn) => {
				return btn.gameObject == go;
			});
			if (index < 0) {
				return;
			}

			ItemInfo crasher = Singleton<PlayerData>.Instance.package.Find(obj => obj.item == (int)ItemExType.ChestCrasher);
			if (crasher == null || crasher.num <= 0) {
				return;
			}

			SoundManager.PlaySFX("Sounds/sfx/decide");

			// Sends the crasher's item id with the slot index as a string and count 1; the
			// callback returns true whatever the result and only refreshes and notifies on
			// success.
			WebSocketClient.instance.UseItem(crasher.id, index.ToString(), 1, s => {
				if (s) {
					Refresh();
					Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
				}
				return true;
			});
			break;

		case ChestOperation.ChestKey:
			int index2 = Array.FindIndex(drop_arr, (UIButton btn) => {
				return btn.gameObject == go;
			});
			if (index2 < 0) {
				return;
			}

			ItemInfo key = Singleton<PlayerData>.Instance.package.Find(obj => obj.item == (int)ItemExType.ChestKey);

			// chestList is indexed directly by slot; that slot's button was only enabled when a
			// chest existed there.
			ChestInfo info = Singleton<PlayerData>.Instance.chestList[index2];
			ChestConfig config = Grid.GetChestConfig(info.level);
			// Elapsed seconds since the unlock started, or 0 when unlock is DateTime.MinValue;
			// config.time is in hours, so a 2-hour chest needs 7200 seconds.
			int passedSeconds = info.unlock != DateTime.MinValue ? (int)(Singleton<ServerData>.Instance.Now - info.unlock).TotalSeconds : 0;
			int unockSeconds = (int)(config.time * 3600);

			// The click is ignored only when the player has no key and the chest's timer has not
			// run out.
			if ((key == null || key.num <= 0) && passedSeconds < unockSeconds) {
				return;
			}
			
			SoundManager.PlaySFX("Sounds/sfx/decide");

			// A chest whose timer has finished opens through OpenChest without a key; otherwise
			// one key is spent through UseItem.
			if (passedSeconds >= unockSeconds) {
				WebSocketClient.instance.OpenChest(index2, s => {
					if (s) {
						Refresh();
						Singleton<NotificationCenter>.Instance.Notify(NotificationID.GET_ITEM_IN_SUBVIEW);
						return true;
					}
					return false;
				});
			} else {
				WebSocketClient.instance.UseItem(key.id, index2.ToString(), 1, s => {
					if (s) {
						Refresh();
						Singleton<NotificationCenter>.Instance.Notify(NotificationID.GET_ITEM_IN_SUBVIEW);
					}
					return true;
				});
			}
			break;
		}
	}
	
	private void OnClickExit() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		gameObject.SetActive(false);
	}
}
