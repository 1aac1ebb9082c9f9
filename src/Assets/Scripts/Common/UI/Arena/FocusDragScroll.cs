/*
 * Paged scroll view that snaps to one cell at a time. Initial stores the cell width, count, start
 * index and callback, then jumps there. Press resets the accumulated drag, and drag adds deltas
 * while pressed. On release, a horizontal total beyond 100 moves one page, and anything less snaps
 * back. SetIndex clamps the page, springs the panel to it and notifies only on a change.
 */
using UnityEngine;
using System;

public class FocusDragScroll : MonoBehaviour {
    public UIScrollView mScroll;
    [NonSerialized]
    private bool mPressed = false;

    private Action<int> onSelectIndex;

    private float cellWidth;
    private int totalIndex;
    /// <summary>
    /// 0-based page index.
    /// </summary>
    private int curIndex;

    /// <summary>
    /// Sum of drag deltas since the last press.
    /// </summary>
    private Vector2 movement;

    public void Initial(float width, int totalIndex, int startIndex, Action<int> callback)
    {
        cellWidth = width;
        this.totalIndex = totalIndex;
        curIndex = startIndex;
        onSelectIndex = callback;

        // The panel's x is -index * width. For example, width 600 and index 2 give x = -1200. The
        // y position is kept, and the spring strength of 10000 makes the move effectively
        // immediate.
        SpringPanel.Begin(mScroll.panel.gameObject, new Vector3(-curIndex * cellWidth, mScroll.panel.transform.localPosition.y, 0), 10000.0f);
    }

    private void SetIndex(int index)
    {
        int lCurIndex = curIndex;
        // Clamps the page to 0..totalIndex-1, so dragging past either end stays on the edge page.
        if (index < 0)
        {
            index = 0;
        }
        else if(index >= totalIndex)
        {
            index = totalIndex - 1;
        }
        curIndex = index;
        SpringPanel.Begin(mScroll.panel.gameObject, new Vector3(-curIndex * cellWidth, mScroll.panel.transform.localPosition.y, 0), 8 );
        // Snapping back to the same page does not invoke the callback.
        if (lCurIndex != curIndex && onSelectIndex != null)
        {
            onSelectIndex(curIndex);
        }
        
    }

    void OnDisable()
    {
        // A held press is released on the scroll view when disabled, unless it has a UIWrapContent
        // child.
        if (mPressed && mScroll != null && mScroll.GetComponentInChildren<UIWrapContent>() == null)
        {
            mScroll.Press(false);
        }
    }

    public void OnPress(bool pressed)
    {
        mPressed = pressed;
        if (mScroll != null)
        {
            mScroll.Press(pressed);
        }

        if(pressed)
        {
            movement = Vector2.zero;
        }
        else
        {
            const float tempSpeed = 100;
            // A rightward drag (positive x) goes back one page. For example, a total of +150
            // selects curIndex - 1, while -80 stays put and just re-snaps.
            if (movement.x > tempSpeed)
            {
                SetIndex(curIndex - 1);
            }
            else if (movement.x < -tempSpeed)
            {
                SetIndex(curIndex + 1);
            }
            else
            {
                SetIndex(curIndex);
            }
        }
    }

    public void OnDrag(Vector2 delta)
    {
        if(mScroll != null)
        {
            mScroll.Drag();
        }
        // The scroll view is told about every drag, but movement only accumulates between a press
        // and its release.
        if (mPressed)
        {
            movement += delta;
        }
    }
}
