/*
 * Shows the guild's members as a list of pooled cells, with a toggle that switches the donation
 * columns between weekly and total. Refresh fetches the member list from the server at most once
 * per REFRESH_CD seconds and otherwise reuses the data in GuildData. It hides the scroll panel
 * briefly so the new layout shows after a short delay. While enabled, the list listens for member
 * add, delete and update notifications: add and delete rebuild it, and an update to another member
 * reinitializes only that member's cell. cell_container is the pool: Reset rewinds it, GetObject
 * and MoveNext claim cells, and UnifyRest moves unused cells away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClanMemberListWin : TabSubviewBase {

	public UIScrollView scrollview;

	UIPanel scroll_panel;

	public ClanMemberCell source_cell;
	
	public UIButton leave_clan_btn;

	public UILabel lbl_member_num;

	public UIButton btn_weekly;

	public UILabel lbl_weekly;

	public UILabel title_chip_txt;

	public UILabel title_st_txt;

	ListContainer<ClanMemberCell> cell_container;

	/// <summary>
	/// Server time of the last successful fetch; starting at tick 0 makes the first Refresh fetch.
	/// </summary>
	DateTime last_time_data_refreshed;

	/// <summary>
	/// Minimum number of seconds between server fetches of the member list.
	/// </summary>
	const float REFRESH_CD = 60f;

	bool isWeekly = false;
	
	void Awake () {
		scroll_panel = scrollview.GetComponent<UIPanel> ();
		cell_container = new ListContainer<ClanMemberCell> (source_cell, true);
		leave_clan_btn.onClick.Add (new EventDelegate (OnClickLeaveClan));

		last_time_data_refreshed = new DateTime (0);

		btn_weekly.onClick.Clear();
		btn_weekly.onClick.Add(new EventDelegate(OnClickWeekly));
	}

	public override void Refresh() {
		// Every Refresh resets the toggle to weekly.
		isWeekly = true;
		if ((Singleton<ServerData>.Instance.Now - last_time_data_refreshed).TotalSeconds >= REFRESH_CD) {
			strList.Clear ();
			strList.Add ("playerList");
			// Old cells are cleared before the request so no stale rows show while waiting; the
			// list is rebuilt only if the request succeeds.
			ClearScrollview();
			WebSocketClient.instance.GuildRefreshData (strList, (bool success) => {
				if (success) {
					last_time_data_refreshed = Singleton<ServerData>.Instance.Now;
					RefreshScrollview ();
					return true;
				} 
				return false;
			});
		} else {
			RefreshScrollview ();
		}

		// A near-zero alpha hides the panel, and ShowScrollview restores it 0.08 seconds later
		// through Invoke.
		scroll_panel.alpha = 0.01f;
		Invoke ("ShowScrollview", 0.08f);
		lbl_member_num.text = string.Format ("{0}({1}/{2})", Localization.Get ("member-num"),
		                                     Singleton<GuildData>.Instance.playerList.Count, 
		                                     Grid.GetGuildMemberLimit(Singleton<GuildData>.Instance.level));
	}

	void ShowScrollview() {
		scroll_panel.alpha = 1f;
	}

	/// <summary>
	/// Listeners are removed on disable and added back on enable, so only an enabled list reacts to
	/// guild changes.
	/// </summary>
	void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_ADD_MEMBER, OnAddMember);
		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_DELETE_MEMBER, OnDeleteMember);
		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_UPDATE_MEMBER, OnUpdateMember);
		scroll_panel.alpha = 0.01f;
	}

	void OnEnable() {
		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_ADD_MEMBER, OnAddMember);
		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_DELETE_MEMBER, OnDeleteMember);
		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_UPDATE_MEMBER, OnUpdateMember);
	}

	void OnAddMember(Notification no) {
		RefreshScrollview ();
	}

	void OnDeleteMember(Notification no) {
		RefreshScrollview ();
	}

	void OnUpdateMember(Notification no) {
		// The notification carries the updated GuildMember at info index 0.
		GuildMember member = (GuildMember)no.GetInfo (0);

		// An update to the player's own entry rebuilds the whole list. Another member's update
		// reinitializes just that cell, which stays expanded only if it already was and the player
		// can administer that member.
		if (member.id.Equals (Singleton<PlayerData>.Instance.id)) {
			RefreshScrollview();
		} else {
			ClanMemberCell cell = FindCell(member.id);
			if (cell != null) {
				bool expand = cell.is_expand;
				cell.Initial(member);
				cell.is_expand = expand && Singleton<GuildData>.Instance.IsAdministrable(member);
			}
		}
	}

	/// <summary>
	/// Holds the id for _is_member_cell, so the predicate can be handed to Find without a lambda.
	/// </summary>
	int _find_id;

	ClanMemberCell FindCell(int id) {
		_find_id = id;
		return cell_container.Find (_is_member_cell);
	}

	bool _is_member_cell(ClanMemberCell cell) {
		return cell.MemberID.Equals (_find_id);
	}

	/// <summary>
	/// Rewinds the pool without claiming any cells, so UnifyRest moves every cell out of view.
	/// </summary>
	void ClearScrollview() {
		cell_container.Reset ();
		RefreshWeekly ();
		cell_container.UnifyRest (MyUtils.MoveAway);
	}

	void RefreshScrollview() {
		cell_container.Reset ();
		RefreshWeekly ();
		
		List<GuildMember> member_list = Singleton<GuildData>.Instance.playerList;
		// Sorts the shared GuildData list in place by GuildMember's own ordering.
		member_list.Sort ();
		for (int i = 0; i < member_list.Count; ++i) {
			GuildMember member = member_list[i];
			// During a guild battle, only online members get cells.
			if (Singleton<GuildData>.Instance.isBattle && !member.online) {
				continue;
			}

			ClanMemberCell cell = cell_container.GetObject();
			cell_container.MoveNext();
			cell.gameObject.SetActive(true);
			cell.Initial(member);
			cell.SetWeekly(isWeekly);
			// Rows are 50 units apart from y 1145 by list index, e.g. index 2 sits at 1045; a
			// skipped member's slot is left empty.
			cell.transform.localPosition = new Vector3 (0, i * -50 + 1145, 0);
		}
		cell_container.UnifyRest (MyUtils.MoveAway);

		// Anchors and scroll position are reset after layout so the view fits the new content.
		scrollview.panel.ResetAnchors ();
		scrollview.panel.UpdateAnchors ();
		scrollview.ResetPosition ();
	}

	void OnClickLeaveClan() {
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		Alert.Init (Localization.Get ("leave-clan-hint") + "\n" + Localization.Get("guild-signet-clear"), () => {
			WebSocketClient.instance.GuildLeave ();
		});
	}

	void OnClickBattle() {
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		WebSocketClient.instance.GuildMatchStart ((bool success) => {
			if (success) {
				if (ReadyWin.instance.gameObject.activeSelf) {
					Singleton<GuildData>.Instance.isBattle = false;
					MyPage.RootPopDown (string.Empty);
				}
				return true;
			}
			return false;
		});
	}

	void OnClickWeekly() {
		SoundManager.PlaySFX ("Sounds/sfx/decide");

		isWeekly = !isWeekly;

		RefreshWeekly ();
	}

	/// <summary>
	/// Updates the toggle caption and switches the columns of each claimed cell; UsingCount covers
	/// only the cells claimed since the last Reset.
	/// </summary>
	void RefreshWeekly() {
		if (isWeekly) {
			title_chip_txt.text = Localization.Get("chip-donated");
			title_st_txt.text = Localization.Get("signet-donated");
			lbl_weekly.text = Localization.Get ("weekly");
		} else {
			title_chip_txt.text = Localization.Get("chip-donated");
			title_st_txt.text = Localization.Get("signet-donated");
			lbl_weekly.text = Localization.Get ("totally");
		}

		int len = cell_container.UsingCount;
		for (int i = 0; i < len; ++i) {
			ClanMemberCell cell = cell_container.list[i];
			if (cell != null) {
				cell.SetWeekly(isWeekly);
			}
		}
	}

	/// <summary>
	/// Shared request list, cleared and refilled before each fetch.
	/// </summary>
	static List<string> strList = new List<string> ();
}
