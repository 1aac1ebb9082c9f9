using UnityEngine;

/// <summary>
/// 大厅玩家面板: 名字/称号, 等级, 经验条, 积分
/// </summary>
public class PlayerBoard : MonoBehaviour
{
	public UILabel name_txt;
	public UILabel lv_txt;
	public UILabel score_txt;
	public UISprite exp_bar;

	void OnEnable()
	{
		Singleton<PlayerData>.Instance.onChange += OnDataChange;
	}

	void OnDisable()
	{
		Singleton<PlayerData>.Instance.onChange -= OnDataChange;
	}

	public void OnDataChange()
	{
		PlayerData data = Singleton<PlayerData>.Instance;
		if (data.title > 0)
		{
			name_txt.text = string.Format("[[F0FB31]{0}[-]]{1}", Localization.Get("title" + data.showTitle), data.nickname);
		}
		else
		{
			name_txt.text = data.nickname;
		}
		lv_txt.text = Localization.Format("lv-display", data.lv);
		score_txt.text = data.score.ToString();
		exp_bar.fillAmount = data.GetLvUpPercent(data.exp);
	}
}
