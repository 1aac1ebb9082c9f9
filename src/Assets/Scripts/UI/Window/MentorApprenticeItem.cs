/*
 * One row in the mentor lists: Init fills it from a MentorPlayerInfo and keeps that info for the
 * buttons. On success, the button server calls broadcast MENTOR_KICK or MENTOR_AWAY, which
 * MentorRootWin listens for to rebuild.
 */
using UnityEngine;

public class MentorApprenticeItem : MonoBehaviour
{
	public UILabel name_txt;
	public UISprite icon_spr;
	public UIButton kick_btn;
	public UIButton away_btn;
	public UILabel state_txt;
	public UILabel relationship_txt;
	public UILabel level_txt;

	MentorPlayerInfo _info;

	void Awake() {
		// Drops any handlers already on the buttons, so each click runs only the one added here.
		kick_btn.onClick.Clear();
		away_btn.onClick.Clear();
		kick_btn.onClick.Add(new EventDelegate(OnClockKick));
		away_btn.onClick.Add(new EventDelegate(OnClockAway));
	}

	public void Init(MentorPlayerInfo info) {
		_info=info;
		name_txt.text=info.nickname;
		// Hero values below 1000 fall back to the troop_1001_circle sprite.
		if(info.currentHero<1000) {
			icon_spr.spriteName=$"troop_{1001}_circle";
		} else {
			icon_spr.spriteName=$"troop_{info.currentHero}_circle";
		}
		// Type 0 shows only kick, type 1 only away, and type 2 neither.
		kick_btn.gameObject.SetActive(info.type==0);
		away_btn.gameObject.SetActive(info.type==1);

		level_txt.text=Localization.Format("lv-display",info.lv);
		if(info.type==0) {
			relationship_txt.text=Localization.Get("apprentice");
			state_txt.text=info.finish==1?Localization.Get("mentor-finish"):Localization.Get("mentor-unfinish");
		} else if(info.type==1) {
			relationship_txt.text=Localization.Get("mentor");
			state_txt.text=string.Empty;
		} else if(info.type==2) {
			relationship_txt.text=Localization.Get("fellow-apprentice");
			state_txt.text=info.finish==1?Localization.Get("mentor-finish"):Localization.Get("mentor-unfinish");
		}
	}

	void OnClockKick() {
		// Uses the id kept by Init, so Init must run before a click; on failure the callback
		// returns false without notifying.
		WebSocketClient.instance.MentorKick(_info.id, (b) => {
			if(b) {
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.MENTOR_KICK);
				return true;
			}
			return false;
		});
	}

	void OnClockAway() {
		WebSocketClient.instance.MentorAway((b) => {
			if(b) {
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.MENTOR_AWAY);
				return true;
			}
			return false;
		});
	}
}
