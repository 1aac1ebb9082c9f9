using UnityEngine;

/// <summary>
/// 战斗中飘过的聊天文字: 自己的和队伍频道的换色
/// </summary>
public class MsgText : MonoBehaviour
{
    public UILabel msg_txt;

    public void Init(int senderId, string msg, int channelId)
    {
        msg_txt.text = msg;
        if (senderId == Singleton<PlayerData>.Instance.id)
        {
            msg_txt.color = new Color(1f, 0.74f, 0.17f);
        }
        else if (channelId == (int)IngamePage.ChatChannel.Team)
        {
            msg_txt.color = new Color(0.29f, 0.71f, 0.29f);
        }
        else
        {
            msg_txt.color = Color.white;
        }
    }
}
