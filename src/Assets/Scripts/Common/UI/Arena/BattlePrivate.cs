using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 私人房间弹窗: 列出 ServerData.privateMatchDic 的房间, 点击加入; 加入失败(GET_PRIVATE_LIST)时重新获取列表
/// </summary>
public class BattlePrivate : MonoBehaviour
{
    public UIGrid grid;
    public UIButton room_cell;

    private ListContainer<UIButton> container;
    private Dictionary<GameObject, string> room_dic = new Dictionary<GameObject, string>();

    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_PRIVATE_LIST, OnGetPrivateList);
        Refresh();
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GET_PRIVATE_LIST, OnGetPrivateList);
    }

    void OnGetPrivateList(Notification no)
    {
        WebSocketClient.instance.PrivateMatchList((b) => {
            Refresh();
            return false;
        });
    }

    void Refresh()
    {
        if (container == null)
        {
            container = new ListContainer<UIButton>(room_cell, true);
        }
        container.Reset();
        room_dic.Clear();
        string[] betArray = Grid.GetGameConfig("private_bet_list", "(c)10|(g)500").Split('|');
        foreach (PrivateMatchInfo info in Singleton<ServerData>.Instance.privateMatchDic.Values)
        {
            UIButton cell = container.GetObject();
            container.MoveNext();
            ArenaConfig arena = Grid.GetArenaConfig(info.arena);
            string mode = info.mode == (int)DFE.GameMode.Mono_Troop_Mode ? "mono-troop-mode" : (info.mode == (int)DFE.GameMode.Manual_Mode ? "manual-mode" : "normal-mode");
            cell.GetComponentInChildren<UILabel>().text = string.Format("{0}  {1}  {2}  {3}  {4}/{5}  {6}", info.name, info.master,
                arena != null ? Localization.Get(arena.name) : string.Empty, Localization.Get(mode), info.num, info.max, info.bet > 0 ? betArray[info.bet - 1] : string.Empty);
            room_dic[cell.gameObject] = info.name;
            UIEventListener.Get(cell.gameObject).onClick = OnClickRoom;
        }
        container.UnifyRest();
        grid.Reposition();
    }

    void OnClickRoom(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        LobbyPage.instance.JoinPrivateGame(room_dic[go]);
    }
}
