/*
 * Shows one login-bonus reward. Init parses the reward, marks the current entry and enables
 * claiming only for it. OnClickBtn sends the claim and, on success, disables the button and shows
 * the label.
 */
using UnityEngine;

public class BonusItem : MonoBehaviour {
    public IconBase icon;
    public UIButton btn;
    public UILabel lab;
    public UISprite spr;
    
	void Start () {
	
	}
	
	void Update () {
	
	}

    public void Init(string value, bool isGodBonus, bool isCurrent) {
        // Expects "id|count". Without a '|', strs[1] throws, and a non-numeric count makes
        // int.Parse throw.
        string[] strs = value.Split('|');
        icon.SetIconInfo(strs[0], int.Parse(strs[1]), IconBase.Shape.Square);

        // The button works only on the current entry that is not a god bonus. The label is shown
        // for god bonuses.
        btn.enabled = !isGodBonus && isCurrent;
        lab.gameObject.SetActive(isGodBonus);
        // Only the current entry gets the "choose" sprite.
        btn.normalSprite = isCurrent ? "choose" : string.Empty;
    }

    public void OnClickBtn() {
        WebSocketClient.instance.Activity(8, "login", 0, (b) => {
            if (b) {
                btn.enabled = false;
                lab.gameObject.SetActive(true);
                return true;
            }
            return false;
        });
    }
}
