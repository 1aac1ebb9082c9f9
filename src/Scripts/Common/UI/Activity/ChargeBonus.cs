/*
 * One charge-threshold reward row. Initial shows the threshold and reward text and picks between
 * the claim button and the claimed label. The button is enabled only once the player's charge
 * reaches the threshold. OnClickSelf claims the reward for that threshold and, on success, swaps
 * the button for the claimed label.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChargeBonus : MonoBehaviour {
    public UILabel desc_txt;
    public UILabel bonus_txt;
    public UIButton get_btn;
    public UILabel got_txt;
   
    /// <summary>
    /// Stored so that OnClickSelf can send the same threshold.
    /// </summary>
    int _charge;

	void Start () {
	}

	void Update () {
	
	}

    public void Initial(int charge, Dictionary<string, int> bonus, int playerCharge, List<int> getList) {
        _charge = charge;
        desc_txt.text = Localization.Format("charge-reach", charge);

        string reward = string.Empty;
        var enumlators = bonus.GetEnumerator();
        while (enumlators.MoveNext())
        {
            // Entries are joined with no separator, so {"c":100, "g":5} gives "(c)100(g)5" in
            // dictionary order.
            reward += string.Format("({0}){1}", enumlators.Current.Key, enumlators.Current.Value);
        }
        
        bonus_txt.text = reward;
        // A null getList counts as nothing claimed, so the button shows and the claimed label
        // stays hidden.
        get_btn.gameObject.SetActive(getList == null || !getList.Contains(charge));
        got_txt.gameObject.SetActive(getList != null && getList.Contains(charge));
        // For example, a threshold of 500 stays disabled until playerCharge is at least 500.
        get_btn.isEnabled = playerCharge >= charge;
    }

    public void OnClickSelf() {
        WebSocketClient.instance.Activity(8, "charge", _charge, (b) => {
            if (b) {
                get_btn.gameObject.SetActive(false);
                got_txt.gameObject.SetActive(true);
                return true;
            }
            return false;
        });
    }
}
