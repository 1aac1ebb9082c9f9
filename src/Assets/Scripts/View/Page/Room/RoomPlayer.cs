/*
 * Draws one room slot in three forms: an AI player with a localized name and a fixed hero
 * portrait, an empty slot (player id 0) with a transparent icon and a null background, or a human
 * player with the portrait of their hero.
 */
using UnityEngine;

public class RoomPlayer : MonoBehaviour {
	public UISprite icon;
	public UISprite icon_bg;
	public UILabel label;
	public int id;
	public bool ai;

	public int _index;
	void Awake () {

	}

	void Update () {

	}

	public void Show(int index,ServerRoomPlayer player) {
		_index = index;
		ai = player.ai;
		id = player.id;
        bool isOwner = false;
		// AI is checked first, so an AI entry is never drawn as empty even if its id is 0.
		if(ai) {
			label.text = Localization.Get(player.name);
            icon.spriteName = string.Format("troop_{0}_circle",1001);
			icon.alpha = 1;
			icon_bg.spriteName = "player_head_bg";
			icon_bg.width = 86;
			icon_bg.height = 80;
            isOwner = MatchingData.Instance.isMaster;
        } else if(player.id == 0) {
			label.text = string.Empty;
			icon.alpha = 0;
			icon_bg.spriteName = "player_null";
			icon_bg.width = 90;
			icon_bg.height = 90;
            isOwner = MatchingData.Instance.isMaster;
        } else {
			label.text = player.name;
            icon.spriteName = string.Format("troop_{0}_circle",player.hero.id);
			icon.alpha = 1;
			icon_bg.spriteName = "player_head_bg";
			icon_bg.width = 86;
			icon_bg.height = 80;
            isOwner = false;
        }
	}
}
