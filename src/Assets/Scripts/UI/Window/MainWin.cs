/*
 * Drives the mail window: OnEnter asks the player's mail module to fetch, and OnFetchMail fills
 * the list from the server data's mail list. Notifications from elsewhere update the content
 * panel, and their listeners exist only while the object is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainWin : MonoBehaviour {
	
	public MailScrollList mailList;
	public MailContent mailContent;

	UIButton btnClose;

	void Awake() {
		btnClose = transform.Find("window/close_btn").GetComponent<UIButton>();
		btnClose.onClick.Add(new EventDelegate(OnClickClose));
	}

	void OnEnter() {
		// When Fetch returns true, both panels are blanked at once; OnFetchMail is the callback
		// handed to it.
		if(Singleton<PlayerData>.Instance.mailModule.Fetch<object>(OnFetchMail, false)) {
			mailList.SetEmpty();
			mailContent.SetEmpty();
		}
	}

	void OnFetchMail(object obj) {
		List<MailInfo> mListInfo=Singleton<ServerData>.Instance.mailList;
		mailList.Initial(mListInfo);
		mailContent.SetEmpty();
	}

	void OnEnable() {
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MAIL_SELECT,OnNotifyMailSelect);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MAIL_DELETE,OnNotifyMailDelete);
	}

	void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MAIL_SELECT,OnNotifyMailSelect);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MAIL_DELETE,OnNotifyMailDelete);
	}

	void OnNotifyMailSelect(global::Notification no) {
		MailInfo mInfo=no.GetInfo(0) as MailInfo;
		if(mInfo==null)	return;
		mailContent.Refresh(0,mInfo);
	}

	/// <summary>
	/// Any deleted mail clears the content panel, whichever mail it shows; a notification without a
	/// MailInfo is ignored.
	/// </summary>
	void OnNotifyMailDelete(global::Notification no) {
		MailInfo mInfo=no.GetInfo(0) as MailInfo;
		if(mInfo==null)	return;
		mailContent.SetEmpty();
	}

	void OnClickClose() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootPopDown(string.Empty);
	}

}
