/*
 * Forwards the NGUI press and drag messages this object receives to a FocusDragScroll. When none
 * is assigned, the messages are ignored.
 */
using UnityEngine;

public class DragScrollCom : MonoBehaviour {
    public FocusDragScroll dragScroll;

    void OnPress(bool pressed)
    {
        if (dragScroll != null)
        {
            dragScroll.OnPress(pressed);
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (dragScroll != null)
        {
            dragScroll.OnDrag(delta);
        }
    }
}
