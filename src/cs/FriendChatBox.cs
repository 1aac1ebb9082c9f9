using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 好友私聊记录
/// </summary>
public class FriendChatBox : MonoBehaviour
{
    public FriendChatMessage self_cell;
    public FriendChatMessage other_cell;
    public UIScrollView scroll_view;

    private ListContainer<FriendChatMessage> self_container;
    private ListContainer<FriendChatMessage> other_container;
    private int playerID = -1;

    private const float CELL_SPACE = 8f;

    public void Initial(int id)
    {
        playerID = id;
        Refresh();
    }

    public void Reset()
    {
        playerID = -1;
        Refresh();
    }

    void Refresh()
    {
        if (self_container == null)
        {
            self_container = new ListContainer<FriendChatMessage>(self_cell, true);
            other_container = new ListContainer<FriendChatMessage>(other_cell, true);
        }
        self_container.Reset();
        other_container.Reset();

        List<ChatInfo> list;
        if (playerID >= 0 && Singleton<PlayerData>.Instance.privateChat.TryGetValue(playerID, out list))
        {
            float offsetY = 0f;
            foreach (ChatInfo info in list)
            {
                bool is_other = info.p != Singleton<PlayerData>.Instance.id;
                ListContainer<FriendChatMessage> container = is_other ? other_container : self_container;
                FriendChatMessage cell = container.GetObject();
                container.MoveNext();
                cell.is_other = is_other;
                Vector3 pos = (is_other ? other_cell : self_cell).transform.localPosition;
                cell.transform.localPosition = new Vector3(pos.x, pos.y + offsetY, 0f);
                offsetY -= cell.Initial(info) + CELL_SPACE;
            }
        }

        self_container.UnifyRest();
        other_container.UnifyRest();
        scroll_view.ResetPosition();
    }
}
