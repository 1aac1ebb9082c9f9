/*
 * Lists the player's battle records as pooled cells, newest first, with 1v1 and 2v2 games taken
 * from separate templates and stacked in one scroll view. Refresh fetches records from the server
 * when PlayerData marks them as updated, and otherwise lays out the cached ones. Clicking a cell
 * plays the record back, either from cached data or after fetching and caching it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RecordWin : TabSubviewBase
{
public RecordItem recordCell1v1;
public RecordItem recordCell2v2;
public UILabel lblEmpty;
private ListContainer<RecordItem> record_1v1_container;
private ListContainer<RecordItem> record_2v2_container;
public UIScrollView record_scrollview;
public UIWidget drag_view;
/// <summary>
/// Running y position for the next cell; after layout it equals minus the total list height.
/// </summary>
private float offsetY;

private void Awake()
{
this.record_1v1_container = new ListContainer<RecordItem>(this.recordCell1v1, true, null);
this.record_2v2_container = new ListContainer<RecordItem>(this.recordCell2v2, true, null);
}

public override void Refresh()
{
if (Singleton<PlayerData>.Instance.recordUpdate)
{
	// Hides every pooled cell before the request so old rows do not show while waiting;
	// RefreshRecord runs in the callback whether or not the request succeeded.
	this.record_1v1_container.Reset();
	this.record_2v2_container.Reset();
	this.record_1v1_container.UnifyRest(new Action<MonoBehaviour>(this.MoveAway));
	this.record_2v2_container.UnifyRest(new Action<MonoBehaviour>(this.MoveAway));
	WebSocketClient.instance.Record(delegate(bool b)
	{
		this.RefreshRecord();
		return b;
	});
}
else
{
	this.RefreshRecord();
}
}

private void RefreshRecord()
{
this.record_1v1_container.Reset();
this.record_2v2_container.Reset();
float height1v1 = 82f;
float height2v2 = 82f;
this.offsetY = 0f;
bool enableRecord = Grid.GetGameConfig("enable_battle_record") != 0f;
// Ids are sorted ascending and walked from the end, so the highest id is placed at the top.
List<int> ids = new List<int>(Singleton<PlayerData>.Instance.record.Keys);
ids.Sort();
for (int i = ids.Count - 1; i >= 0; i--)
{
	bool is1v1 = true;
	int recordId = ids[i];
	Dictionary<string, object> data = Singleton<PlayerData>.Instance.record[recordId];
	List<Dictionary<string, object>> players = DataParser.ToObject<List<Dictionary<string, object>>>(data["players"]);
	List<Dictionary<string, object>> results = DataParser.ToObject<List<Dictionary<string, object>>>(data["result"]);
	DateTime createAt = DataParser.ParseDateTime(data["createAt"]);
	// A game counts as 2v2 only when it has more than two players and positive ids in both the
	// first and third entries.
	if (players.Count > 2)
	{
		int firstId = Convert.ToInt32(players[0]["id"]);
		int thirdId = Convert.ToInt32(players[2]["id"]);
		if (firstId > 0 && thirdId > 0)
		{
			is1v1 = false;
		}
	}
	RecordItem item;
	if (is1v1)
	{
		item = this.record_1v1_container.GetObject();
		this.record_1v1_container.MoveNext();
	}
	else
	{
		item = this.record_2v2_container.GetObject();
		this.record_2v2_container.MoveNext();
	}
	item.Init(recordId, enableRecord, createAt, players, results);
	UIEventListener.Get(item.gameObject).onClick = new UIEventListener.VoidDelegate(this.OnClickRecord);
	item.gameObject.SetActive(true);
	item.transform.localPosition = new Vector3(0f, this.offsetY, 0f);
	// Each cell moves the next one down 82 units; three records leave offsetY at -246, and the
	// drag area becomes 246 tall.
	this.offsetY = ((!is1v1) ? (this.offsetY - height2v2) : (this.offsetY - height1v1));
}
// Hides the pooled cells this pass did not use.
this.record_1v1_container.UnifyRest(new Action<MonoBehaviour>(this.MoveAway));
this.record_2v2_container.UnifyRest(new Action<MonoBehaviour>(this.MoveAway));
if (this.record_1v1_container.UsingCount <= 0 && this.record_2v2_container.UsingCount <= 0)
{
	this.lblEmpty.gameObject.SetActive(true);
}
else
{
	this.lblEmpty.gameObject.SetActive(false);
}
this.record_scrollview.ResetPosition();
this.drag_view.height = Mathf.CeilToInt(-this.offsetY);
}

private void MoveAway(MonoBehaviour unused)
{
unused.gameObject.SetActive(false);
}

private void OnClickRecord(GameObject go)
{
bool enableRecord = Grid.GetGameConfig("enable_battle_record") != 0f;
// While enable_battle_record is 0, clicks do nothing.
if (!enableRecord)
{
	return;
}
RecordItem cell = go.GetComponent<RecordItem>();
// A RecordTest entry in PlayerPrefs overrides the clicked record: it is decompressed from Base64,
// deserialized and played with type 100.
if (PlayerPrefs.HasKey("RecordTest"))
{
	string s = MyUtils.DecompressStringFromBase64String(PlayerPrefs.GetString("RecordTest"));
	Dictionary<string, object> data = DataParser.DeserializeObject<Dictionary<string, object>>(s);
	GamePlayback.BeginPlayback(data, 100);
	MyPage.RootPopDown(string.Empty);
}
else if (Singleton<PlayerData>.Instance.record[cell.recordId].ContainsKey("record"))
{
	GamePlayback.BeginPlayback(Singleton<PlayerData>.Instance.record[cell.recordId], Convert.ToInt32(Singleton<PlayerData>.Instance.record[cell.recordId]["type"]));
	MyPage.RootPopDown(string.Empty);
}
else
{
	// With no cached data, the record is fetched, and its record field is copied into the cache so
	// the next click plays without a request.
	WebSocketClient.instance.Playback(cell.recordId, (bool b) => {
		if (b)
		{
			Singleton<PlayerData>.Instance.record[cell.recordId]["record"] = GamePlayback.instance.recordData["record"].ToString();
			GamePlayback.BeginPlayback(Singleton<PlayerData>.Instance.record[cell.recordId], Convert.ToInt32(Singleton<PlayerData>.Instance.record[cell.recordId]["type"]));
			MyPage.RootPopDown(string.Empty);
			return true;
		}
		return false;
	});
}
}
}
