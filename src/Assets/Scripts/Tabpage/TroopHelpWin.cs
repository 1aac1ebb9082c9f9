/*
 * Help popup that refreshes its TroopHelpModule on OnEnter and closes itself when a battle ends,
 * listening only between OnEnter and OnDisable.
 */
using UnityEngine;


public class TroopHelpWin : MonoBehaviour {


	public UIButton close_btn;
	public TroopHelpModule module;


	void Awake () {
		close_btn.onClick.Add (new EventDelegate (OnClickClose));        
	}

	void OnEnter(){

		module.Refresh ();
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.BATTLE_GAME_OVER, OnGetMessage);	
	}
	void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.BATTLE_GAME_OVER, OnGetMessage);
	}

	/// <summary>
	/// Pops down by this object's own name, while the close button passes an empty string.
	/// </summary>
	private void OnGetMessage(Notification no) {
		if (no.id == NotificationID.BATTLE_GAME_OVER) {
			MyPage.RootPopDown( this.gameObject.name);
		}
	}

	private void OnClickClose(){
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown( string.Empty );
	}

}
