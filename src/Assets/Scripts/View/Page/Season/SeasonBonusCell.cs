/*
 * One season reward row: Init writes the rank or rank range text, and InitBonus turns the bonus
 * string, parsed by Grid.GetDic, into a reward text and an optional title.
 */
using UnityEngine;
public class SeasonBonusCell : MonoBehaviour {
    public UILabel desc_txt;
    public UILabel bonus_txt;
	public UILabel lbl_title;
	void Start () {
	
	}
	
	void Update () {
	
	}

    public void Init(int rank, string bonus) {
        desc_txt.text = Localization.Format("season-rank", rank);
        InitBonus(bonus);
    }

    public void Init(int rank1, int rank2, string bonus) {
        desc_txt.text = Localization.Format("season-rank-range", rank1, rank2);
        InitBonus(bonus);
    }

    private void InitBonus(string bonus) {
        var bonuslist = Grid.GetDic(bonus);
        string _bonus = string.Empty;
		string _title = string.Empty;
        foreach (var kvp in bonuslist) {
			// Key "t" names a title shown in its own label; every other key appends "(key)value",
			// e.g. gold 100 gives "(gold)100".
			if(kvp.Key == "t") {
				_title = Localization.Get(string.Format("title{0}_1",kvp.Value));
			} else {
                _bonus += string.Format("({0}){1}", kvp.Key, kvp.Value);
			}
        }
        bonus_txt.text = _bonus;
		if(string.IsNullOrEmpty(_title)) {
			lbl_title.gameObject.SetActive(false);
		} else {
			lbl_title.gameObject.SetActive(true);
			// Anchors are reset and updated after the text changes, so the layout follows the new
			// title width.
			lbl_title.text = _title + " ";
			lbl_title.ResetAnchors();
			lbl_title.UpdateAnchors();
		}
    }
}
