using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 直播标签页: 列出 requestArr 里这些竞技场的直播, 点击观看
/// </summary>
public class LiveArenaTab : TabSubviewBase
{
    public UIButton live_cell;
    public UIScrollView scroll_view;
    public UILabel lbl_empty;

    [HideInInspector]
    public int requestType;
    [HideInInspector]
    public int[] requestArr = new int[0];

    private ListContainer<UIButton> container;
    private Dictionary<GameObject, LiveInfo> cell_dic = new Dictionary<GameObject, LiveInfo>();

    public override void Refresh()
    {
        if (container == null)
        {
            container = new ListContainer<UIButton>(live_cell, true);
        }
        container.Reset();
        cell_dic.Clear();

        AddLives(Singleton<ServerData>.Instance.lives);
        AddLives(Singleton<ServerData>.Instance.sec_lives);

        container.UnifyRest();
        lbl_empty.gameObject.SetActive(container.UsingCount == 0);
        scroll_view.ResetPosition();
    }

    void AddLives(List<LiveInfo> lives)
    {
        if (lives == null)
        {
            return;
        }
        foreach (LiveInfo live in lives)
        {
            if (!IsShown(live))
            {
                continue;
            }
            UIButton cell = container.GetObject();
            container.MoveNext();
            cell.GetComponentInChildren<UILabel>().text = string.Format("{0}  (score){1}  {2}", live.name, live.score, Localization.Format("watch-num", live.num));
            cell.transform.localPosition = live_cell.transform.localPosition + new Vector3(0f, -90f * (container.UsingCount - 1), 0f);
            cell_dic[cell.gameObject] = live;
            UIEventListener.Get(cell.gameObject).onClick = OnClickLive;
        }
    }

    protected virtual bool IsShown(LiveInfo live)
    {
        return Array.IndexOf(requestArr, Grid.GetArenaByScore(live.score).id) >= 0;
    }

    void OnClickLive(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        LiveInfo live = cell_dic[go];
        WebSocketClient.instance.Watch(live.room, live.id, (bool s) =>
        {
            return false;
        });
    }
}
