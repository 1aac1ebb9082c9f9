/*
 * Represents one formation seat, whose glyphsId means locked at -1, empty at 0 and holding that
 * glyph above 0. Initial, called by GlyphsTab after it sets index, draws the lock, price or icon.
 * OnClick then buys the seat, opens the bag in load mode or shows tips. Drags are turned into the
 * OnSwap, OnMouseDown, OnMouseMove and OnMouseUp delegates the tab assigns, and the static
 * selectIndex records the last clicked seat for GlyphsCell's load request.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class GlyphsSeat : MonoBehaviour
{
    private int _index;

    public UISprite glyphs_spr;
    public UILabel lv_txt;
    public GlyphsTips glyphs_tips;

    public int glyphsId;
    private GlyphsSeatConfig seatConfig;

    protected IconBase glyphsIcon;

    private Vector2 touchOffset;

    public Action<int, int> OnSwap;
    public Action<int> OnMouseUp;
    public Action<int> OnMouseDown;
    public Action<int, Vector2> OnMouseMove;

    public GlyphsBagWin glyphsBagWin;
    private bool isPreemption;

    public int index
    {
        get { return _index; }
        set { _index = value; }
    }

    private void Awake()
    {
        // Removing each handler before adding it keeps it attached only once if Awake runs again
        // on the same listener.
        UIEventListener listener = UIEventListener.Get(gameObject);
        listener.onDrop -= _onDrop;
        listener.onDragStart -= _onDragStart;
        listener.onDragEnd -= _onDragEnd;
        listener.onDrag -= _onDrag;

        listener.onDrop += _onDrop;
        listener.onDragStart += _onDragStart;
        listener.onDragEnd += _onDragEnd;
        listener.onDrag += _onDrag;
    }

    /// <summary>
    /// Shared by all seats; stays -1 until some seat is clicked.
    /// </summary>
    public static int selectIndex = -1;

    public void OnClick()
    {
        selectIndex = index;

        if (glyphsId == -1)
        {
            if (isPreemption)
            {
                // The price string holds a type character at index 0 and the number from index 2
                // onward, so a string like "x,120" opens the purchase window with type (x) and
                // price 120.
                char priceType = seatConfig.price[0];
                int price = int.Parse(seatConfig.price.Substring(2, seatConfig.price.Length - 2));
                PurchaseWin.Init2(100001, Localization.Get("glyphs-seat"),
                    string.Format("({0})", priceType), price);
            }
            else
            {
                // A locked seat that is not the purchasable one broadcasts instead, and the
                // purchasable seat answers through OnNoticePreemption with its own purchase.
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_POS_PREEMPTION);
            }

        }
        else if (glyphsId == 0)
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            
            GlyphsBagWin.state = GlyphsBagWin.BagState.Load;
            glyphsBagWin.gameObject.SetActive(true);
        }
        else
        {
            glyphs_tips.Initial(this, glyphsId, index);
        }
    }

    private void _onDrop(GameObject go, GameObject target)
    {
        // A swap is requested only when this seat is not locked, the other object is a seat, and
        // that seat holds a glyph.
        if (glyphsId < 0)
        {
            return;
        }
        GlyphsSeat seat = target.GetComponent<GlyphsSeat>();
        if (seat == null)
        {
            return;
        }
        if (seat.glyphsId <= 0)
        {
            return;
        }
        if (OnSwap != null)
        {
            OnSwap(this.index, seat.index);
        }
    }

    private void _onDragStart(GameObject go)
    {
        if (glyphsId <= 0)
        {
            return;
        }
        // The offset restarts at each drag so the floating icon starts from this seat.
        touchOffset = Vector2.zero;
        if (OnMouseDown != null)
        {
            OnMouseDown(index);
        }
    }

    private void _onDragEnd(GameObject go)
    {
        if (glyphsId <= 0)
        {
            return;
        }
        if (OnMouseUp != null)
        {
            OnMouseUp(index);
        }
    }

    private void _onDrag(GameObject go, Vector2 offset)
    {
        if (glyphsId <= 0)
        {
            return;
        }
        touchOffset += offset;
        if (OnMouseMove != null)
        {
            OnMouseMove(index, new Vector2(transform.localPosition.x + touchOffset.x, transform.localPosition.y + touchOffset.y));
        }
    }

    public void Initial(int id, bool isPreemption = false)
    {
        // Removed on every call so that re-initialising never leaves an old listener behind; it is
        // added back only for the purchasable seat.
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_POS_PREEMPTION, OnNoticePreemption);

        this.isPreemption = isPreemption;
        lv_txt.gameObject.SetActive(false);

        glyphsId = id;
        // Looks up by index, so index must be set before this call.
        seatConfig = Grid.GetGlyphsSeat(index);

        if (id == 0)
        {
            glyphs_spr.gameObject.SetActive(false);

        }
        else if (id == -1)
        {
            glyphs_spr.gameObject.SetActive(true);
            if (isPreemption)
            {
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_POS_PREEMPTION, OnNoticePreemption);

                glyphs_spr.spriteName = "unlock";
                lv_txt.gameObject.SetActive(true);

                // Uses the same price parsing as OnClick and shows the number on the seat.
                int needExp = int.Parse(seatConfig.price.Substring(2, seatConfig.price.Length - 2));
                lv_txt.text = string.Format("{0}", needExp);
            }
            else
            {
                glyphs_spr.spriteName = "lock";
                lv_txt.gameObject.SetActive(false);
            }
        }
        else
        {
            glyphs_spr.gameObject.SetActive(false);
        }

        


        SetGlyphsIcon(id);
    }

    private void OnNoticePreemption(Notification no)
    {
        if (isPreemption)
        {
            OnClick();
        }
    }

    private void SetGlyphsIcon(int id)
    {
        if (id == 0 || id == -1)
        {
            if (glyphsIcon != null)
            {
                glyphsIcon.gameObject.SetActive(false);
            }
            return;
        }

        // The icon is taken from the pool once and reused on later calls.
        if (glyphsIcon == null)
        {
            glyphsIcon = GameObjectPool.Instantiate<IconBase>("Prefabs/GlyphsIcon", transform);
        }
        glyphsIcon.gameObject.SetActive(true);
        glyphsIcon.SetIconInfo(string.Format("glyphs{0}", id),1, IconBase.Shape.Square);
    }
}
