using UnityEngine;

/// <summary>
/// 选中好友后的操作板: 名字/备注, 等级, 积分; 查看信息, 修改备注
/// </summary>
public class FriendHandleBoard : MonoBehaviour
{
    public UILabel name_txt;
    public UILabel info_txt;
    public UIButton btn_info;
    public UIButton btn_remark;

    [HideInInspector]
    public int playerID = -1;

    void Awake()
    {
        btn_info.onClick.Add(new EventDelegate(OnClickInfo));
        btn_remark.onClick.Add(new EventDelegate(OnClickRemark));
    }

    public void Initial(int id)
    {
        playerID = id;
        ServerPlayer player = Singleton<PlayerData>.Instance.GetFriendInfo(id);
        if (player == null)
        {
            return;
        }
        name_txt.text = string.IsNullOrEmpty(player.remark) ? player.name : string.Format("{0}({1})", player.remark, player.name);
        info_txt.text = string.Format("{0}  (score){1}", Localization.Format("lv-display", player.lv), player.score);
    }

    void OnClickInfo()
    {
        StatusWin.ShowStatus(playerID);
    }

    void OnClickRemark()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        PurchaseWin.Init2(ShopPage.PRODUCT_FRIEND_REMARK, Localization.Get("friend-remark"), string.Empty, 0, playerID, () =>
        {
            Initial(playerID);
        });
    }
}
