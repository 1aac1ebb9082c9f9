using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 结算后举报玩家: 列出本局其他真人玩家, 每人可举报一次
/// </summary>
public class ReportView : MonoBehaviour
{
    public UIButton report_cell;
    public UIButton close_btn;

    private ListContainer<UIButton> container;
    private Dictionary<GameObject, int> cell_dic = new Dictionary<GameObject, int>();

    void Awake()
    {
        container = new ListContainer<UIButton>(report_cell, true);
        close_btn.onClick.Add(new EventDelegate(OnClickClose));
    }

    public void Refresh(List<ServerRoomPlayer> players)
    {
        container.Reset();
        cell_dic.Clear();
        foreach (ServerRoomPlayer player in players)
        {
            if (player.id <= 0 || player.ai || player.id == Singleton<PlayerData>.Instance.id)
            {
                continue;
            }
            UIButton cell = container.GetObject();
            container.MoveNext();
            cell.isEnabled = true;
            cell.GetComponentInChildren<UILabel>().text = player.name;
            cell.transform.localPosition = report_cell.transform.localPosition + new Vector3(0f, -80f * (container.UsingCount - 1), 0f);
            cell_dic[cell.gameObject] = player.id;
            UIEventListener.Get(cell.gameObject).onClick = OnClickReport;
        }
        container.UnifyRest();
    }

    void OnClickReport(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        UIButton cell = go.GetComponent<UIButton>();
        WebSocketClient.instance.Report(cell_dic[go], (bool s) =>
        {
            if (s)
            {
                cell.isEnabled = false;
            }
            return false;
        });
    }

    void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown("ReportView");
    }
}
