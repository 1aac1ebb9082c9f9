using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 战报记录: 时间, 双方玩家, 自己这边的胜负; 不能回放时灰掉回放图标
/// </summary>
public class RecordItem : MonoBehaviour
{
public UILabel lblTime;
public UILabel lblResult;
public UILabel[] lblPlayers;
public UISprite sprPlay;

[HideInInspector]
public int recordId;

public void Init(int id, bool enableRecord, DateTime createAt, List<Dictionary<string, object>> players, List<Dictionary<string, object>> results)
{
	this.recordId = id;
	this.lblTime.text = createAt.ToString("yyyy-MM-dd HH:mm");
	this.sprPlay.gameObject.SetActive(enableRecord);
	int selfIndex = -1;
	for (int i = 0; i < this.lblPlayers.Length; i++)
	{
		if (i < players.Count && Convert.ToInt32(players[i]["id"]) > 0)
		{
			this.lblPlayers[i].text = Convert.ToString(players[i]["name"]);
			if (Convert.ToInt32(players[i]["id"]) == Singleton<PlayerData>.Instance.id)
			{
				selfIndex = i;
			}
		}
		else
		{
			this.lblPlayers[i].text = string.Empty;
		}
	}
	bool win = selfIndex >= 0 && selfIndex < results.Count && results[selfIndex].ContainsKey("win") && Convert.ToBoolean(results[selfIndex]["win"]);
	this.lblResult.text = Localization.Get(win ? "result-win" : "result-lose");
}
}
