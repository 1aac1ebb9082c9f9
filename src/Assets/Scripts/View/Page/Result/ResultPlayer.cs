/*
 * Fills one player row on the result screen, either from a server room player through Init or from
 * sync data through InitFromSyncData, and handles its like and add-friend buttons. Update keeps
 * the friend button and like count in step with PlayerData and RoomData after setup.
 */
using UnityEngine;
public class ResultPlayer : MonoBehaviour {
	public UIButton btn_like;
	public UIButton btn_friend;
	public UILabel name_txt;
	public TroopIcon icon;
	public UILabel score_txt;
	public UILabel like_txt;
	
	public int playerId;

	private bool isAi;

	public static string addgold;
	public static string addexp;
	void Awake () {
		UIEventListener.Get(btn_like.gameObject).onClick += OnClick;
		UIEventListener.Get(btn_friend.gameObject).onClick += OnClick;
	}

	public void Init(ServerRoomPlayer player) {
		// A player id of 0 marks an empty slot, which hides the row.
		if(player.id == 0) {
			gameObject.SetActive(false);
			return;
		}
        playerId = player.id;
		gameObject.SetActive(true);
        isAi = player.ai;
		icon.SetHeroInfo (player.hero);
		score_txt.text = string.Format("(score){0}",player.score);
		name_txt.text = player.name;
		bool isSingle = Singleton<RoomData>.Instance.type == 6;
		bool isPkOfSeason = Singleton<RoomData>.Instance.type == 8;
		// The like button is hidden when the room type matches isSingle or isPkOfSeason, and
		// disabled on the local player's own row.
		btn_like.gameObject.SetActive(!isSingle && !isPkOfSeason);
        if (btn_like.gameObject.activeSelf) {
            btn_like.isEnabled = playerId != PlayerData.Instance.id;
        }
		// The friend button is hidden in isPkOfSeason rooms and for AI players in isSingle rooms;
		// it is enabled only for someone who is neither a friend already nor the local player.
		btn_friend.gameObject.SetActive(!isPkOfSeason && (!player.ai || !isSingle));
        if (btn_friend.gameObject.activeSelf) {
            btn_friend.isEnabled = !PlayerData.Instance.friendsInfo.ContainsKey(playerId) &&
                                    playerId != PlayerData.Instance.id;
        }
	}

	public void InitFromSyncData(PlayerSyncData syncData) {
        if (syncData == null || syncData.playerUserId == 0) {
            gameObject.SetActive(false);
            return;
        }
        playerId = syncData.playerUserId;
        gameObject.SetActive(true);
		HeroInfo heroInfo = new HeroInfo();
		heroInfo.id = syncData.currentHero;
		heroInfo.level = syncData.heroLv;
		heroInfo.skillLevel = syncData.heroSkillLv;
		icon.SetHeroInfo (heroInfo);
		// Only the local player's row shows a real score, taken from PlayerData; other rows show
		// 0.
		score_txt.text = (PlayerData.Instance.id == syncData.playerUserId)?string.Format("(score){0}", PlayerData.Instance.score) : string.Format("(score){0}", 0);
		name_txt.text = syncData.playerNickName;
		btn_like.gameObject.SetActive(false);
		btn_friend.gameObject.SetActive(false);
    }

	void Update () {
        // Disables the friend button once the player appears in the friend list, e.g. after an
        // accepted request.
        if (playerId > 0 && PlayerData.Instance.friendsInfo.ContainsKey(playerId)) {
            btn_friend.isEnabled = false;
        }
        if(RoomData.Instance.like.ContainsKey(playerId)) {
			like_txt.text = string.Format("+{0}",RoomData.Instance.like[playerId].Count);
		} else {
			like_txt.text = string.Empty;
		}
	}

	void OnClick(GameObject go) {
		if(go == btn_like.gameObject) {
			// Disabled before sending, so each like is sent once.
			btn_like.isEnabled = false; 
			RoomClient.instance.Like(playerId);
		}
		//添加为好友
		if(go == btn_friend.gameObject) {
			if(isAi) {
                btn_friend.isEnabled = false;
			} else if(PlayerData.Instance.friendsInfo.Count < PlayerData.Instance.friendsLimit) {
				WebSocketClient.instance.FriendRequest(playerId.ToString(), "id", 
				                                       (bool s)=>{
					if(s) {
                        btn_friend.isEnabled = false;
					}
					return false;
				});
			} else {
				Alert.Init(Localization.Format("friend-needmore",Grid.GetAFriendPrice()), 
				           ()=>{
					PurchaseWin.Init(2,()=>{
						OnClick (btn_friend.gameObject);
					});
				});
			}
		}
	}
}
