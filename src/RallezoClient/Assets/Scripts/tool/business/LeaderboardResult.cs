using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// 排行榜的一行: 名次, 名字, 说明, 分数; 玩家行可点开玩家信息
/// </summary>
public class LeaderboardResult : MonoBehaviour
{
	public UILabel rank_txt;
	public UISprite rank_spr;
	public UILabel name_txt;
	public UILabel info_txt;
	public UILabel score_txt;
	public UISprite country_spr;

	private int playerId;
	static readonly Color SELF_COLOR = new Color(0.94f, 0.98f, 0.19f);

	void Awake()
	{
		UIEventListener.Get(gameObject).onClick = OnClickSelf;
	}

	public void Init(RankingPlayer player, int index, bool clickable = false)
	{
		SetRank(index, clickable ? player.id : 0);
		name_txt.text = player.name;
		info_txt.text = string.IsNullOrEmpty(player.guildName) ? Localization.Format("lv-display", player.lv) : player.guildName;
		score_txt.text = string.Format("(score){0}", player.score);
		country_spr.gameObject.SetActive(true);
		country_spr.spriteName = MyUtils.GetCountrySprite(player.country, country_spr.atlas);
		name_txt.color = player.id == Singleton<PlayerData>.Instance.id ? SELF_COLOR : Color.white;
	}

	public void Init(Dictionary<string, object> player, int index)
	{
		Init(JObject.FromObject(player).ToObject<RankingPlayer>(), index);
	}

	public void Init(RankingGuild guild, int index)
	{
		SetRank(index, 0);
		name_txt.text = guild.name;
		info_txt.text = string.Format("{0}  {1}", Localization.Format("lv-display", guild.level), guild.num);
		score_txt.text = string.Format("(score){0}", guild.score);
		country_spr.gameObject.SetActive(false);
		name_txt.color = guild.id == Singleton<PlayerData>.Instance.guildId ? SELF_COLOR : Color.white;
	}

	public void Init(RankingHR hr, int index)
	{
		SetRank(index, hr.id);
		name_txt.text = hr.name;
		info_txt.text = hr.guildName;
		score_txt.text = Localization.Format("hr-display", hr.hr);
		country_spr.gameObject.SetActive(false);
		name_txt.color = hr.id == Singleton<PlayerData>.Instance.id ? SELF_COLOR : Color.white;
	}

	void SetRank(int index, int id)
	{
		playerId = id;
		rank_spr.gameObject.SetActive(index < 3);
		rank_spr.spriteName = string.Format("rank_{0}", index + 1);
		rank_txt.text = index < 3 ? string.Empty : (index + 1).ToString();
	}

	void OnClickSelf(GameObject go)
	{
		if (playerId > 0 && playerId != Singleton<PlayerData>.Instance.id)
		{
			StatusWin.ShowStatus(playerId);
		}
	}
}
