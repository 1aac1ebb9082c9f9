/*
 * Shows a scrollable notice built from a list of messages; the OK button, or accepting a team
 * invite, closes it and goes to the lobby. A closed server connection also hides it, without going
 * to the lobby.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StartWin : MonoBehaviour
{
	private static StartWin _instance;

	public UILabel msg;

	public GameObject btn_ok;

	public static bool isInit;

	private static StartWin instance
	{
		get
		{
			if (StartWin._instance == null)
			{
				StartWin._instance = HUD.instance.FindObject<StartWin>();
			}
			return StartWin._instance;
		}
	}

	/// <summary>
	/// Messages are joined with a blank line between them; for example ["A", "B"] becomes "A\n\nB".
	/// The window is placed at the origin, and its scroll view starts at the top.
	/// </summary>
	public static void Init(List<string> msgList)
	{
		StartWin.instance.gameObject.SetActive(true);
		StartWin.instance.transform.localPosition = Vector3.zero;
		string text = string.Empty;
		for (int i = 0; i < msgList.Count; i++)
		{
			if (text.Length > 0)
			{
				text += "\n\n";
			}
			text += msgList[i];
		}
		StartWin.instance.msg.text = text;
		StartWin.instance.msg.ResizeCollider();
		StartWin.instance.GetComponentInChildren<UIScrollView>().ResetPosition();
		StartWin.isInit = true;
	}

	/// <summary>
	/// The invite listener exists only while the window is enabled, so an invite accepted elsewhere
	/// does not send the player to the lobby.
	/// </summary>
	private void OnEnable()
	{
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ACCEPT_TEAM_INVITE, new Action<Notification>(this.OnNoticeAcceptInvite));
	}

	private void OnDisable()
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ACCEPT_TEAM_INVITE, new Action<Notification>(this.OnNoticeAcceptInvite));
	}

	private void Awake()
	{
		UIEventListener.Get(this.btn_ok).onClick += new UIEventListener.VoidDelegate(this.onClick);
		// Subscribed once per object and never removed here.
		WebSocketClient.instance.onConnectClosed += new Action(this.OnConnectClosed);
	}

	private void onClick(GameObject go)
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		StartWin.instance.gameObject.SetActive(false);
		HUD.instance.GotoLobby();
	}

	private void OnConnectClosed()
	{
		StartWin.instance.gameObject.SetActive(false);
	}

	private void OnNoticeAcceptInvite(Notification no)
	{
		StartWin.instance.gameObject.SetActive(false);
		HUD.instance.GotoLobby();
	}
}
