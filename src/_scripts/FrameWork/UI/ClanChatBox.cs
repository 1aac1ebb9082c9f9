/*
 * Lays out the guild chat feed as a vertical stack of pooled message cells. Refresh merges the
 * guild message list and the donation list by creation time. It routes each message through
 * GetTargetList to the pool for its cell type, filtered by target_type, and inserts time separator
 * cells when needed. Cells are stacked downward from offsetY 30, while unused pooled cells are
 * parked 12000 units to the right. PushMessage appends one cell at the current offsetY. Both set
 * is_scroll_changed, and Update then resets the scroll view once and may restore a saved panel
 * position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClanChatBox : MonoBehaviour
{
    public enum CellType
    {
        ALL_TYPE = -1,
        CHAT_SELF = 0,
        CHAT_OTHER,
        SELECTION_CELL,
        INFO_WIDGET_CELL,
        LABEL_CELL,
        DONATE_CELL,
        SHARE_CELL,
        DONATE_DETAIL_CELL,
        CONGRATULATION_CELL,
        REDPACKAGE_CELL_SELF,
        REDPACKAGE_CELL_OTHER,
        INVITE_ROOM,
    };

    /// <summary>
    /// One prefab per cell type; each array index must equal its CellType value, because
    /// GetTargetList indexes the pools by (int)CellType. A null entry leaves that type without a
    /// pool.
    /// </summary>
    public ClanMessageBase[] typesOfCell;
    public UIScrollView scroll_view;

    [HideInInspector]
    public UIPanel box_panel;
    public UIWidget widget_dragScrollView;
    public CellType target_type;
    ListContainer<ClanMessageBase>[] cellContainers;
    /// <summary>
    /// Y position of the next cell; Refresh starts it at 30, and each cell lowers it by its height
    /// plus CELL_SPACE.
    /// </summary>
    float offsetY;
    Vector3 old_box_local_pos;
    bool use_old_pos;

    /// <summary>
    /// Creation time of the message that last received a time separator.
    /// </summary>
    DateTime last_time;
    bool is_scroll_changed = true;

    private float CELL_SPACE = 8f;

    /// <summary>
    /// Set by PushMessage when it does not save the position and cleared at the end of every
    /// Update, so a later push in the same frame cannot save the position.
    /// </summary>
    private bool already_no_old_pos = true;

    private void Awake()
    {
        is_scroll_changed = false;
        cellContainers = new ListContainer<ClanMessageBase>[typesOfCell.Length];

        for (int i = 0; i < cellContainers.Length; i++)
        {
            if (typesOfCell[i] == null) continue;
            cellContainers[i] = new ListContainer<ClanMessageBase>(typesOfCell[i], true);
        }
        box_panel = GetComponent<UIPanel>();
    }

    public void OnEnter()
    {
        Refresh(false);
    }

    public void Refresh(bool keepPos = false)
    {
        last_time = new DateTime(0);

        use_old_pos = keepPos;
        // The position is captured before the rebuild, but Update restores it only when keepPos
        // was true.
        old_box_local_pos = box_panel.transform.localPosition;

        for (int i = 0; i < cellContainers.Length; i++)
        {
            if (cellContainers[i] == null) continue;
            cellContainers[i].Reset();
        }

        box_panel.Update();

        float width = box_panel.width;
        offsetY = 30;

        List<GuildMessage> msgList = Singleton<GuildData>.Instance.messageList;
        List<GuildMessage> donateList = Singleton<GuildData>.Instance.donateList;

        int mgIndex = 0;
        int dIndex = 0;

        // Two-pointer merge by ca; e.g. message times 1,4 and donation times 2,3 come out 1,2,3,4.
        // On equal times the donation goes first because the comparison is strict.
        while (mgIndex < msgList.Count || dIndex < donateList.Count)
        {
            GuildMessage msg = null;

            if (mgIndex >= msgList.Count)
            {
                msg = donateList[dIndex++];
            }
            else if (dIndex >= donateList.Count)
            {
                msg = msgList[mgIndex++];
            }
            else
            {
                GuildMessage msg1 = msgList[mgIndex];
                GuildMessage msg2 = donateList[dIndex];
                if (msg1.ca < msg2.ca)
                {
                    msg = msg1;
                    mgIndex++;
                }
                else
                {
                    msg = msg2;
                    dIndex++;
                }
            }

            GuildMessage.Type type = (GuildMessage.Type)msg.tp;
            if (type == GuildMessage.Type.MESSAGE_SHARE)
            {
                // Share messages whose record was created more than three days ago are skipped
                // before any cell or separator is used.
                if (DataParser.ParseDateTime(msg.record.created).AddDays(3) < Singleton<ServerData>.Instance.Now)
                {
                    continue;
                }
            }

            ClanMessageBase cell = null;
            ListContainer<ClanMessageBase> target_list = GetTargetList(msg);
            // A message that GetTargetList rejects gets neither a cell nor a time separator.
            if (target_list == null) continue;
            else
            {
                TryToInsertTimeInfo(msg);
                cell = target_list.GetObject();
                target_list.MoveNext();
            }

            // An x above 10000 marks a parked cell, and subtracting 12000 returns it to its own
            // column; e.g. 12050 becomes 50.
            float fx = cell.transform.localPosition.x > 10000f ? cell.transform.localPosition.x - 12000f : cell.transform.localPosition.x;

            if (type == GuildMessage.Type.MESSAGE_CHAT)
            {
                if (msg.pi.Equals(Singleton<PlayerData>.Instance.id))
                {
                    // The player's own chat goes on the right and others on the left, inset 20 and
                    // 27 units from the panel edges.
                    cell.transform.localPosition = new Vector3(width * 0.5f - 20, offsetY, 0);
                }
                else
                {
                    cell.transform.localPosition = new Vector3(-width * 0.5f + 27f, offsetY, 0);
                }
            }
            else
            {
                cell.transform.localPosition = new Vector3(fx, offsetY, 0);

            }

            // Initial returns the cell's height, which moves offsetY down for the next cell.
            float cell_height = cell.Initial(msg);

            offsetY -= cell_height + CELL_SPACE;
        }

		for (int i = 0; i < cellContainers.Length; ++i)
        {
            if (cellContainers[i] == null) continue;
            // Pooled cells not used in this pass are handed to MoveCellAway.
            cellContainers[i].UnifyRest(MoveCellAway);
        }

        // The drag area spans from 30 down to the last offsetY; e.g. an offsetY of -470 gives a
        // height of 500.
        widget_dragScrollView.height = Mathf.CeilToInt(30f - offsetY);

        widget_dragScrollView.transform.localPosition = new Vector3(widget_dragScrollView.transform.localPosition.x, 30f, 0);

        is_scroll_changed = true;
    }

    void MoveCellAway(MonoBehaviour target)
    {
        // 12000 is added only when the cell is not already parked, so parking twice keeps it in
        // the same place; y is reset to 0.
        float fx = target.transform.localPosition.x > 10000f ? target.transform.localPosition.x : target.transform.localPosition.x + 12000f;
        target.transform.localPosition = new Vector3(fx, 0, 0);
    }

    ListContainer<ClanMessageBase> GetTargetList(GuildMessage msg)
    {
        GuildMessage.Type type = (GuildMessage.Type)(msg.tp);

        ListContainer<ClanMessageBase> targetList = null;

        if (type == GuildMessage.Type.MESSAGE_CHAT)
        {
            if (target_type != CellType.ALL_TYPE &&
                target_type != CellType.CHAT_SELF &&
                target_type != CellType.CHAT_OTHER)
            {
                // Every branch returns null when target_type is a filter that excludes this
                // message type; ALL_TYPE accepts them all.
                return null;
            }

            if (msg.pi.Equals(Singleton<PlayerData>.Instance.id))
            {
                targetList = cellContainers[(int)CellType.CHAT_SELF];
            }
            else
            {
                targetList = cellContainers[(int)CellType.CHAT_OTHER];
            }
        }
        else if (type == GuildMessage.Type.MESSAGE_ROOM_INVITE)
        {
            if (target_type != CellType.ALL_TYPE &&
                target_type != CellType.INVITE_ROOM)
            {
                return null;
            }
            targetList = cellContainers[(int)CellType.INVITE_ROOM];
        }
        else if (type == GuildMessage.Type.MESSAGE_APPLY)
        {
            if (target_type != CellType.ALL_TYPE &&
                target_type != CellType.SELECTION_CELL)
            {
                return null;
            }
            // Apply messages get a selection cell only when op is empty and joining is allowed;
            // otherwise targetList stays null and the message is dropped.
            if (string.IsNullOrEmpty(msg.op) && Singleton<GuildData>.Instance.EnableAllowJoin)
            {
                targetList = cellContainers[(int)CellType.SELECTION_CELL];
            }
        }
        else if (!(type == GuildMessage.Type.MESSAGE_DEMOTE && msg.pe == GuildMember.Permission.Co_Leader) &&
                (type == GuildMessage.Type.MESSAGE_LEAVE ||
                type == GuildMessage.Type.MESSAGE_JOIN ||
                type == GuildMessage.Type.MESSAGE_PROMOTE ||
                type == GuildMessage.Type.MESSAGE_DEMOTE ||
                type == GuildMessage.Type.MESSAGE_KICK ||
                type == GuildMessage.Type.MESSAGE_ALLOW ||
                type == GuildMessage.Type.MESSAGE_REFUSE ||
                type == GuildMessage.Type.MESSAGE_SIGNET ||
                type == GuildMessage.Type.MESSAGE_BASIC ||
                type == GuildMessage.Type.MESSAGE_GVG_START ||
                type == GuildMessage.Type.MESSAGE_FIGHT_RESULT ||
                type == GuildMessage.Type.MESSAGE_FIGHT_OVER ||
                type == GuildMessage.Type.CREATE_TIME ||
                type == GuildMessage.Type.MESSAGE_FIGHT_DEFEATED ||
                type == GuildMessage.Type.MESSAGE_RED_PACKET_REC))
        {
            if (target_type != CellType.ALL_TYPE &&
                target_type != CellType.LABEL_CELL && type != GuildMessage.Type.CREATE_TIME)
            {
                return null;
            }

            targetList = cellContainers[(int)CellType.LABEL_CELL];
        }
        else if (type == GuildMessage.Type.MESSAGE_NOTICE)
        {
            if (target_type != CellType.ALL_TYPE &&
                target_type != CellType.INFO_WIDGET_CELL)
            {
                return null;
            }

            targetList = cellContainers[(int)CellType.INFO_WIDGET_CELL];
        }
        else if (type == GuildMessage.Type.MESSAGE_LEVELUP ||
                 type == GuildMessage.Type.MESSAGE_SKILL)
        {
            if (target_type != CellType.ALL_TYPE &&
                target_type != CellType.CONGRATULATION_CELL)
            {
                return null;
            }
            targetList = cellContainers[(int)CellType.CONGRATULATION_CELL];
        }
        else if (type == GuildMessage.Type.MESSAGE_DONATE)
        {
            if (target_type != CellType.ALL_TYPE &&
                target_type != CellType.DONATE_CELL)
            {
                return null;
            }

            // Donations show only while si is above 0 and num is below sc; under the DONATE_CELL
            // filter, the player's own requests use the detail cell.
            if (msg.si > 0 && msg.num < msg.sc)
            {

                if (target_type == CellType.DONATE_CELL
                    && msg.pi == Singleton<PlayerData>.Instance.id)
                {
                    targetList = cellContainers[(int)CellType.DONATE_DETAIL_CELL];
                }
                else
                {
                    targetList = cellContainers[(int)CellType.DONATE_CELL];
                }
            }
        }
        else if (type == GuildMessage.Type.MESSAGE_SHARE)
        {
            if (target_type != CellType.ALL_TYPE &&
                target_type != CellType.SHARE_CELL)
            {
                return null;
            }

            targetList = cellContainers[(int)CellType.SHARE_CELL];
        }
        else if (type == GuildMessage.Type.MESSAGE_RED_PACKET)
        {
            if (target_type != CellType.ALL_TYPE &&
                target_type != CellType.REDPACKAGE_CELL_SELF &&
                target_type != CellType.REDPACKAGE_CELL_OTHER)
            {
                return null;
            }
            if (msg.pi.Equals(Singleton<PlayerData>.Instance.id))
                targetList = cellContainers[(int)CellType.REDPACKAGE_CELL_SELF];
            else
                targetList = cellContainers[(int)CellType.REDPACKAGE_CELL_OTHER];
        }

        return targetList;
    }

    /// <summary>
    /// Appends after the last laid-out cell without resetting last_time, so separators continue
    /// from the last Refresh.
    /// </summary>
    public void PushMessage(GuildMessage msg)
    {
        ClanMessageBase cell = null;
        ListContainer<ClanMessageBase> target_list = GetTargetList(msg);

        if (target_list == null) return;

        TryToInsertTimeInfo(msg);

        cell = target_list.GetObject();
        target_list.MoveNext();

        float fx = cell.transform.localPosition.x > 10000f ? cell.transform.localPosition.x - 12000f : cell.transform.localPosition.x;

        if (msg.tp == (int)GuildMessage.Type.MESSAGE_CHAT)
        {
            float width = box_panel.width;

            if (msg.pi.Equals(Singleton<PlayerData>.Instance.id))
            {
                cell.transform.localPosition = new Vector3(width * 0.5f - 20, offsetY, 0);
            }
            else
            {
                cell.transform.localPosition = new Vector3(-width * 0.5f + 27f, offsetY, 0);
            }
        }
        else
        {
            cell.transform.localPosition = new Vector3(fx, offsetY, 0);
        }

        float cell_height = cell.Initial(msg);

        offsetY -= cell_height + CELL_SPACE;

        widget_dragScrollView.height = Mathf.CeilToInt(30f - offsetY);

        // For the player's own chat no position is saved, so Update resets the view without
        // restoring a newly saved position.
        if (msg.tp == (int)GuildMessage.Type.MESSAGE_CHAT
            && msg.pi.Equals(Singleton<PlayerData>.Instance.id))
        {
            is_scroll_changed = true;
            return;
        }

        float py = Mathf.Abs(box_panel.transform.localPosition.y);
        float offy = Mathf.Abs(offsetY);

        // If the panel's scroll offset differs from the new content bottom by more than the view
        // height, the current position is saved so Update restores it after ResetPosition.
        if (!already_no_old_pos && Mathf.Abs(py - offy) > box_panel.GetViewSize().y)
        {
            old_box_local_pos = box_panel.transform.localPosition;
            use_old_pos = true;
        }
        else
        {
            already_no_old_pos = true;
        }

        is_scroll_changed = true;
    }

    private void TryToInsertTimeInfo(GuildMessage msg)
    {
        string info = MyUtils.CheckTimeInfo(msg.ca, last_time);

        // An empty result means no separator is needed for this message.
        if (!string.IsNullOrEmpty(info))
        {
            GuildMessage gm = new GuildMessage();
            // The separator is a synthetic message with tp 10000, routed through GetTargetList
            // like any other message.
            gm.tp = 10000;
            gm.msg = info;
            ListContainer<ClanMessageBase> _target_list = GetTargetList(gm);
            if (_target_list == null) return;
            ClanMessageBase _cell = _target_list.GetObject();
            _target_list.MoveNext();
            float _fx = _cell.transform.localPosition.x > 10000f ? _cell.transform.localPosition.x - 12000f : _cell.transform.localPosition.x;

            _cell.transform.localPosition = new Vector3(_fx, offsetY, 0);

            float _cell_height = _cell.Initial(gm);

            offsetY -= _cell_height + CELL_SPACE;

            // last_time moves forward only when a separator is actually inserted.
            last_time = msg.ca;

        }
    }


    private void Update()
    {
        if (is_scroll_changed)
        {
            // The reset is deferred to Update, so several pushes in one frame cause a single
            // ResetPosition.
            is_scroll_changed = false;
            scroll_view.ResetPosition();
            if (use_old_pos)
            {
                box_panel.transform.localPosition = old_box_local_pos;
                use_old_pos = false;
            }
            box_panel.depth = 11;
        }

        // Cleared every frame, so the PushMessage guard only spans pushes made within the same
        // frame.
        already_no_old_pos = false;
    }
}
