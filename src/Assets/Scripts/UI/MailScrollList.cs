/*
 * Lays out one MailCell per mail from a ListContainer, from the last list entry to the first, in
 * rows CELL_HEIGHT apart going down. Mails flagged "del" are skipped. While enabled it listens for
 * notifications posted by MailCell and MailContent: select moves the highlight frame, get-bonus
 * redraws the matching cell, and delete hides that cell and moves the later cells up.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class MailScrollList : MonoBehaviour {
    public MailCell tempCell;
    public UIScrollView scrollview;
    public UIWidget selectFrame;
    public UIWidget emptyCell;
    ListContainer<MailCell> container;
    /// <summary>
    /// The vertical spacing between cells in local units. The delete handler uses the same step to
    /// close the gap.
    /// </summary>
    const float CELL_HEIGHT = 82f;
    void Awake()
    {
        container = new ListContainer<MailCell>(tempCell, true);
    }

    public void Initial(List<MailInfo> list)
    {
        selectFrame.gameObject.SetActive(true);
        selectFrame.transform.localPosition = Vector3.zero;
        container.Reset();
        var flagDict = Singleton<PlayerData>.Instance.mailFlag;
        Vector3 pos = Vector3.zero;
        // The list is read from the end, so the last entry appears at the top. For example, three
        // visible mails sit at y = 0, -82 and -164.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            MailInfo info = list[i];
            bool isDel = flagDict != null && flagDict.ContainsKey(info.idle) && flagDict[info.idle].ContainsKey("del");
            if (isDel) {
                continue;
            }
            MailCell cell = container.GetObject();
            cell.gameObject.SetActive(true);
            container.MoveNext();
            cell.Refresh(0, info);
            cell.SetSelect(false);
            cell.transform.localPosition = pos;
            pos.y -= CELL_HEIGHT;
        }
        container.UnifyRest(MyUtils.MoveAway);
        // Shows the empty placeholder when every mail was skipped or the list is empty.
        emptyCell.gameObject.SetActive(container.UsingCount == 0);
        scrollview.panel.ResetAndUpdateAnchors();
        scrollview.ResetPosition();
        // The frame stays hidden until the first MAIL_SELECT notification.
        selectFrame.gameObject.SetActive(false);
    }

    public void SetEmpty()
    {
        emptyCell.gameObject.SetActive(true);
        selectFrame.gameObject.SetActive(false);
        container.Reset();
        container.UnifyRest(MyUtils.MoveAway);
        scrollview.panel.ResetAndUpdateAnchors();
        scrollview.ResetPosition();
        selectFrame.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MAIL_SELECT, OnNotifyMailSelect);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MAIL_DELETE, OnNotifyMailDelete);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MAIL_GET_BONUS, OnNotifyMailGetBonus);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MAIL_SELECT, OnNotifyMailSelect);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MAIL_DELETE, OnNotifyMailDelete);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MAIL_GET_BONUS, OnNotifyMailGetBonus);
    }

    /// <summary>
    /// Only cells that are active and filled can match (see MailCell.IsThis). The frame takes that
    /// cell's position, and the highlight colours are removed from all other cells.
    /// </summary>
    void OnNotifyMailSelect(Notification no)
    {
        MailInfo info = no.GetInfo(0) as MailInfo;
        if (info == null) return;
        var list = container.list;
        foreach (var item in list)
        {
            if (item.IsThis(info))
            {
                selectFrame.gameObject.SetActive(true);
                selectFrame.transform.localPosition = item.transform.localPosition;
                item.SetSelect(true);
            }
            else
            {
                item.SetSelect(false);
            }
        }
    }

    void OnNotifyMailGetBonus(Notification no)
    {
        MailInfo info = no.GetInfo(0) as MailInfo;
        if (info == null) return;
        var list = container.list;
        foreach (var item in list)
        {
            if (item.IsThis(info))
            {
                item.Refresh(0, info);
                break;
            }
        }
    }

    /// <summary>
    /// Hides the deleted cell and the frame, then moves each later cell, in container.list order,
    /// into the slot above it. For example, with cells at 0, -82 and -164, deleting the one at -82
    /// moves the cell at -164 to -82.
    /// </summary>
    void OnNotifyMailDelete(Notification no)
    {
        MailInfo info = no.GetInfo(0) as MailInfo;
        if (info == null) return;
        bool ready = false;
        Vector3 pos = Vector3.zero;
        var list = container.list;
        foreach (var item in list)
        {
            if (item.IsThis(info))
            {
                item.gameObject.SetActive(false);
                selectFrame.gameObject.SetActive(false);
                pos = item.transform.localPosition;
                ready = true;
            }
            else if (ready)
            {
                item.transform.localPosition = pos;
                pos.y -= CELL_HEIGHT;
            }
        }
    }
}
