/*
 * Newbie pack cell: Initial shows the rewards from value1 of the NEWBIE_PACK activity. The
 * purchase button closes the current root popup before opening ShopWin on its charge tab.
 */
using UnityEngine;

public class NewbiePackCell : MonoBehaviour {
	public UIButton purchase_btn;
	public RewardCom goods;

	void Awake() {
		purchase_btn.onClick.Add(new EventDelegate(OnClickPurchase));
	}

	public void Initial() {
		ActivityInfo info=Grid.GetActivityByType(ActivityInfo.ActivityType.NEWBIE_PACK);
		goods.SetReward(info.value1);
	}

	void OnClickPurchase() {
		SoundManager.PlaySFX ("Sounds/sfx/common_switch_on");
		MyPage.RootPopDown(string.Empty);
		var shopWin=MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
		shopWin.SetCurTab(ShopTabPage.TabID.CHARGE);
	}
}
