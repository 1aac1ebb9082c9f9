/*
 * Shows the current season's remaining time, last season's top ranks, and a list of bonus cells
 * with one cell per SeasonBonusConfig entry. OnEnter fills the views each time, and Update
 * refreshes the countdown text every frame.
 */
using System;
using UnityEngine;

public class SeasonBonusWin : MonoBehaviour
{
	public UILabel season_desc;

	public LeaderboardResult[] top_items;

	public SeasonBonusCell bonus_cell;

	private ListContainer<SeasonBonusCell> bonus_cell_container;

	public UIScrollView scrollview;

	public UIButton btn_exit;

	private void Awake()
	{
		this.bonus_cell_container = new ListContainer<SeasonBonusCell>(this.bonus_cell, true, null);
		this.btn_exit.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.OnClickExit)));
	}

	private void Update()
	{
		this.RefreshSeasonTime();
	}

	private void RefreshSeasonTime()
	{
		this.season_desc.text = Singleton<ServerData>.Instance.SeasonLeftTime();
	}

	/// <summary>
	/// The top slots are filled from lastSeasonTop up to the number of slots; extra entries are
	/// ignored and unused slots are hidden.
	/// </summary>
	private void OnEnter()
	{
		int i;
		for (i = 0; i < Singleton<ServerData>.Instance.lastSeasonTop.Count; i++)
		{
			if (i >= this.top_items.Length)
			{
				break;
			}
			LeaderboardResult leaderboardResult = this.top_items[i];
			leaderboardResult.Init(Singleton<ServerData>.Instance.lastSeasonTop[i], i);
			leaderboardResult.gameObject.SetActive(true);
		}
		while (i < this.top_items.Length)
		{
			this.top_items[i].gameObject.SetActive(false);
			i++;
		}
		this.RefreshSeasonTime();
		this.bonus_cell_container.Reset();
		SeasonBonusConfig[] seasonBonus = Grid.GetSeasonBonus();
		// Lower bound of each bonus rank range, taken as the previous entry's id plus one.
		// Example: ids 1, 3, 10 give Init(1, …), Init(2, 3, …) and Init(4, 10, …).
		int fromRank = 0;
		for (int j = 0; j < seasonBonus.Length; j++)
		{
			SeasonBonusCell cell = this.bonus_cell_container.GetObject();
			this.bonus_cell_container.MoveNext();
			if (seasonBonus[j].id == 1)
			{
				cell.Init(seasonBonus[j].id, seasonBonus[j].bonus);
			}
			else
			{
				cell.Init(fromRank, seasonBonus[j].id, seasonBonus[j].bonus);
			}
			fromRank = seasonBonus[j].id + 1;
			// Cells are stacked 65 units apart from y = 150 down: 150, 85, 20 and so on.
			cell.transform.localPosition = new Vector3(0f, (float)(150 - j * 65), 0f);
			cell.gameObject.SetActive(true);
		}
		// Pooled cells not used this time are hidden through MoveAway.
		this.bonus_cell_container.UnifyRest(new Action<MonoBehaviour>(this.MoveAway));
		// Anchors and the scroll position are recalculated after the content changes, so the list
		// opens at its start.
		this.scrollview.panel.ResetAnchors();
		this.scrollview.panel.UpdateAnchors();
		this.scrollview.ResetPosition();
	}

	private void MoveAway(MonoBehaviour unused)
	{
		unused.gameObject.SetActive(false);
	}

	public void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		base.gameObject.SetActive(false);
	}
}
