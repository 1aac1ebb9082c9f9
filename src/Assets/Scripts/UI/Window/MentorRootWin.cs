/*
 * Root of the mentor window. When the player has no mentor and no apprentices, OnEnter shows the
 * introduce view and hides every tab. Otherwise it runs the base tab setup and subscribes to the
 * away, kick and allow notifications, which OnDisable removes. Each notification runs OnEnter
 * again, so the window rebuilds after membership changes.
 */
using UnityEngine;

public class MentorRootWin : TabPageBase
{
	public MentorIntroduceView introduceView;

	public void Refresh() {
		OnEnter();
	}

	protected override int RefreshTabButtonVisibility() {
		// Same test as OnEnter: mentorship is present and there is either a mentor or at least one
		// apprentice.
		bool enabled=Singleton<PlayerData>.Instance.mentorShip!=null 
			&& (Singleton<PlayerData>.Instance.mentorShip.mentorInfo!=null || 
			(Singleton<PlayerData>.Instance.mentorShip.apprentices!=null && Singleton<PlayerData>.Instance.mentorShip.apprentices.Count>0));
		if(enabled) {
			// In this branch tab 0 always shows; tab 1 needs a mentor and tab 2 needs an
			// apprentice.
			tab_group.spr_tab_array[0].gameObject.SetActive(true);
			tab_group.spr_tab_array[1].gameObject.SetActive(true);
			tab_group.spr_tab_array[2].gameObject.SetActive(true);

			if(Singleton<PlayerData>.Instance.mentorShip.mentorInfo==null) {
				tab_group.spr_tab_array[1].gameObject.SetActive(false);
			}
			if(Singleton<PlayerData>.Instance.mentorShip.apprentices==null||Singleton<PlayerData>.Instance.mentorShip.apprentices.Count==0) {
				tab_group.spr_tab_array[2].gameObject.SetActive(false);
			}

			// Matches MentorInfoView's task test, so the tab 0 title names the panel that view
			// will show.
			var enabled_task=Singleton<PlayerData>.Instance.mentorShip.mentorInfo!=null && Singleton<PlayerData>.Instance.mentorShip.finish==0;
			tab_group.lbl_title_array[0].text=enabled_task?Localization.Get("apprentice-task"):Localization.Get("mentor-info");
		} else {
			tab_group.spr_tab_array[0].gameObject.SetActive(false);
			tab_group.spr_tab_array[1].gameObject.SetActive(false);
			tab_group.spr_tab_array[2].gameObject.SetActive(false);
		}
		return -1;
	}

	protected override void OnEnter() {
		bool enabled=Singleton<PlayerData>.Instance.mentorShip!=null 
			&& (Singleton<PlayerData>.Instance.mentorShip.mentorInfo!=null || 
			(Singleton<PlayerData>.Instance.mentorShip.apprentices!=null && Singleton<PlayerData>.Instance.mentorShip.apprentices.Count>0));
		if(enabled) {
			introduceView.gameObject.SetActive(false);
			base.OnEnter();

			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MENTOR_AWAY,OnLeaveNotification);
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MENTOR_KICK,OnKickNotification);
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MENTOR_ALLOW,OnAllowNotification);
		} else {
			introduceView.gameObject.SetActive(true);
			introduceView.Refresh();
			// Hides every tab button and tab view, not only the first three that
			// RefreshTabButtonVisibility handles.
			for(int i = 0; i < tab_group.spr_tab_array.Length; i++) {
				tab_group.spr_tab_array[i].gameObject.SetActive(false);
			}
			for(int i = 0; i < tab_views.Length; i++) {
				tab_views[i].gameObject.SetActive(false);
			}
		}
	}

	void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MENTOR_AWAY,OnLeaveNotification);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MENTOR_KICK,OnKickNotification);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MENTOR_ALLOW,OnAllowNotification);
	}

	void OnLeaveNotification(global::Notification no) {//nothing from the ntfc;
		// Each handler checks the notification id, although each is registered for one id only.
		if(no.id!=NotificationID.MENTOR_AWAY) {
			return;
		}
		OnEnter();
	}

	void OnAllowNotification(global::Notification no) {//nothing from the ntfc;
		if(no.id!=NotificationID.MENTOR_ALLOW) {
			return;
		}
		OnEnter();
		// After an allow or kick, tab 2 is opened only when the tabs are in use and tab 2's button
		// is active.
		if(!introduceView.gameObject.activeSelf && tab_group.spr_tab_array[2].gameObject.activeSelf) {
			OnClickTab(2);
		}
	}

	void OnKickNotification(global::Notification no) {//nothing from the ntfc;
		if(no.id!=NotificationID.MENTOR_KICK) {
			return;
		}
		OnEnter();
		if(!introduceView.gameObject.activeSelf && tab_group.spr_tab_array[2].gameObject.activeSelf) {
			OnClickTab(2);
		}
	}
}
