/*
 * Drives one top-bar button of the lobby activity menu. Awake wires the button to OnClickSelf, and
 * Initial must then be called with a TopButtonType to set the icon, label, red-point kind and glow
 * effect for that slot. The stored type is what OnClickSelf later switches on to decide which
 * popup window to open.
 */
using UnityEngine;
using System;

public class ActivityCell : MonoBehaviour 
{
	public enum TopButtonType
	{
		TopActivity = 0,
		TopReward,
		TopTask,
		TopAccount,
		TopNewbiePack,
		TopMail,
		TopCount,
	}
	public UIButton icon_btn;
	public UILabel name_txt;
	public RedPoint point;
	public Transform trans_eff;
	public TweenRotation tween_rot;
	TopButtonType type;

	public System.DateTime expiryTime;
	public TopButtonType GetButtonType() { return type; }

	/// <summary>
	/// Clearing first keeps OnClickSelf as the only click handler, even if the inspector had others
	/// assigned.
	/// </summary>
	void Awake() 
	{
		icon_btn.onClick.Clear();
		icon_btn.onClick.Add(new EventDelegate(OnClickSelf));
	}

	/// <summary>
	/// Resets the red point, effect and tween before the switch, so a reused cell keeps nothing
	/// from its old type. TopAccount sets no red point, and TopCount matches no case, so it keeps
	/// only the reset state with no sprite or label change.
	/// </summary>
	public void Initial(TopButtonType t)
	{
		type = t;
		point.type = RedPoint.PointType.None;
		if (trans_eff != null) trans_eff.gameObject.SetActive(false);
		if (tween_rot != null) tween_rot.enabled = false;
		switch (type)
		{
		case TopButtonType.TopActivity:
			icon_btn.normalSprite = "activity_gift_box";
			name_txt.text = Localization.Get("btn-activity");
			point.type = RedPoint.PointType.LobbyActivity;
			break;
		case TopButtonType.TopReward:
			icon_btn.normalSprite = "activity_charge";
			name_txt.text = Localization.Get("reward");
			point.type = RedPoint.PointType.AllFreeBonus;
			break;
		case TopButtonType.TopTask:
			icon_btn.normalSprite = "activity_checkin";
			name_txt.text = Localization.Get("task");
			point.type = RedPoint.PointType.LobbyTask;
			break;
		case TopButtonType.TopAccount:
			icon_btn.normalSprite = "activity_bind_account";
			name_txt.text = Localization.Get("bind-account");
			break;
		case TopButtonType.TopNewbiePack:
			icon_btn.normalSprite = "activity_newbie_pack";
			name_txt.text = Localization.Get("new-player-pack");
			// Only the newbie pack turns its effect back on after the reset above.
			if (trans_eff != null) trans_eff.gameObject.SetActive(true);
			break;
		case TopButtonType.TopMail:
			name_txt.text = Localization.Get("mail-box-title");
			icon_btn.normalSprite = "activity_mail";
			point.type = RedPoint.PointType.MailPending;
			break;
		}
	}

	/// <summary>
	/// Every branch plays the same confirm sound before opening its window. The notification at the
	/// end is sent for any type, including one that matched no case.
	/// </summary>
	public void OnClickSelf()
	{
		switch (type)
		{
		case TopButtonType.TopActivity:
			SoundManager.PlaySFX("Sounds/sfx/decide");
			MyPage.RootPopUp("ActivityWin");
			break;

		case TopButtonType.TopReward:
			SoundManager.PlaySFX("Sounds/sfx/decide");
			MyPage.RootPopUp("FreeBonusWin");
			break;

		case TopButtonType.TopTask:
			SoundManager.PlaySFX("Sounds/sfx/decide");
			MyPage.RootPopUp("DailyTaskPage").GetComponent<DailyTaskPage>();
			break;

		case TopButtonType.TopAccount:
			SoundManager.PlaySFX("Sounds/sfx/decide");
			// Closes the current popups before opening StatusWin, then moves the player window to
			// tab 3 when it has a PlayerInfoWin component.
			MyPage.RootPopDown("");
			GameObject obj = MyPage.RootPopUp("StatusWin");
			PlayerInfoWin _script = obj.GetComponent<PlayerInfoWin>();
			if (_script != null) _script.SetInitTab(3);
			break;

		case TopButtonType.TopNewbiePack:
			SoundManager.PlaySFX("Sounds/sfx/decide");
			MyPage.RootPopUp("NewhandPackWin");
			break;

		case TopButtonType.TopMail:
			SoundManager.PlaySFX("Sounds/sfx/decide");
			MyPage.RootPopUp("MailWin");
			break;
		}
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.ENTER_ACTIVITY_VIEW);
	}
}
