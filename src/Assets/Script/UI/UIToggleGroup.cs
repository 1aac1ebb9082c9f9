/*
 * Turns a row of sprites into a single-choice selector. A click plays a sound, finds the clicked
 * sprite's position in the array and selects that index. Selecting repaints every sprite with the
 * selected or unselected name and fires onSelect only when the index changed.
 */
using UnityEngine;

public class UIToggleGroup : MonoBehaviour {
	public UISprite[] spr_toggles;
	public string selectSpriteName;
	public string unselectSpriteName;

	public System.Action<int> onSelect;

	public int curIndex;

	void Awake(){
		foreach (var toggle in spr_toggles) {
			UIEventListener.Get(toggle.gameObject).onClick = OnClickToggle;
		}
	}

	public void SetCount(int num){
		for (int i = 0; i < spr_toggles.Length; i++) {
			var spr_toggle = spr_toggles [i];
			spr_toggle.gameObject.SetActive (i < num);
		}
	}

	public void SetIndex(int id, bool notify = true){
		// Compared before assigning, so repeating the current index still repaints the sprites but
		// does not notify.
		bool isSameBefore = id == curIndex;
		curIndex = id;
		_refreshToggleSprite ();
		if (notify && !isSameBefore && onSelect != null) {
			onSelect (curIndex);
		}
	}

	void _refreshToggleSprite(){
		for (int i = 0; i < spr_toggles.Length; i++) {
			spr_toggles [i].spriteName = curIndex == i ? selectSpriteName : unselectSpriteName;
		}
	}

	void OnClickToggle(GameObject go){
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		int id = System.Array.FindIndex (spr_toggles, delegate (UISprite spr) {
			return spr.gameObject == go;
		});
		SetIndex (id);
	}
}
