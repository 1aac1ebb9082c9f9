/*
 * Lists embattle battle records. Each time the panel is enabled it asks the server for the replay
 * list and, on success, lays out one cell per entry in embattleData._records.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmbattleRecordPanel : MonoBehaviour
{
    public UIButton btnClose;
    public EmbattleRecordCell tempCell;
    ListContainer<EmbattleRecordCell> container;
    public UIScrollView scrollView;

    void Awake()
    {
        // The pool clones tempCell as needed.
        container = new ListContainer<EmbattleRecordCell>(tempCell);
        btnClose.onClick.Add(new EventDelegate(OnClickClose));
    }

    void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootPopDown();
        this.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // get record list
        WebSocketClient.instance.GetEmbattleReplayList(s=>
        {
            if(s)
            {
                _refreshRecord();
            }
            return s;
        });
    }

    void _refresh(ListContainer<EmbattleRecordCell> container, List<EmbattleRecord> records, UIScrollView scrollView)
    {
        // Reset rewinds the pool so existing cells are reused. Each cell is placed 70 units below
        // the previous one, so the third sits at y -140. The scroll view is then re-anchored and
        // moved back to its start position.
        container.Reset();
        var pos = Vector3.zero;

        foreach (var record in records)
        {
            var cell = container.GetObject();
            container.MoveNext();

            cell.Initial(record);
            cell.transform.localPosition = pos;
            pos.y -= 70;
        }

        scrollView.panel.ResetAndUpdateAnchors();
        scrollView.ResetPosition();
    }

    void _refreshRecord()
    {
        _refresh(container, Singleton<PlayerData>.Instance.embattleData._records, scrollView);
    }
}
