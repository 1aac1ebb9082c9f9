using UnityEngine;

/// <summary>
/// 观看直播时当前关注的玩家
/// </summary>
public class IngameLiveBoard : MonoBehaviour
{
    public UISprite hero_spr;
    public UILabel name_txt;
    public UILabel morale_txt;

    [HideInInspector]
    public string nickname = string.Empty;

    public void Refresh()
    {
        PlayerSyncData data = DFE.instance.GetPlayerSyncData(Singleton<RoomData>.Instance.look_target_id);
        if (data == null)
        {
            Clear();
            return;
        }
        gameObject.SetActive(true);
        nickname = data.playerNickName;
        name_txt.text = nickname;
        hero_spr.spriteName = string.Format("troop_{0}_circle", data.currentHero);
        morale_txt.text = data.morale.ToString();
    }

    public void Clear()
    {
        nickname = string.Empty;
        gameObject.SetActive(false);
    }
}
