/*
 * Lists every configured halo as a cell in a vertical scroll view and keeps the equipped halo id
 * as static state shared with those cells. Refresh resets both static ids from the player's data
 * and rebuilds the cells. Cells change selectHaloID, whose setter notifies only on a real change.
 * The choice is sent to the server on disable, if it differs from the last confirmed id. Each
 * FixedUpdate copies the panel's clip rectangle into the first cell's hero material.
 */
using UnityEngine;

public class HaloTab : TabSubviewBase
{
	public UIScrollView scrollview;
	public HaloCell temp_cell;


    ////////////////////////////////////////// Fields //////////////////////////////////////////
    private ListContainer<HaloCell> container;

    /// <summary>
    /// Last id the server accepted, or -1 for none. It is set by Refresh and by a successful
    /// SelectHalo reply.
    /// </summary>
    private static int _last_selectID = -1;
    private static int _selectID = -1;
    public static int selectHaloID
    {
        get
        {
            return _selectID;
        }

        set
        {
            if (_selectID != value)
            {
                _selectID = value;
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.HALO_INFO_CHANGED);
            }
        }
    }



    private MeshRenderer tempHeroRenderer;
    /// <summary>
    /// The first cell built. Its hero renderer receives the clip bounds.
    /// </summary>
    private HaloCell activeCell;

    ////////////////////////////////////////// Messages //////////////////////////////////////////

    private void Awake()
	{
        container = new ListContainer<HaloCell>(temp_cell);
    }

    private void OnDisable()
    {
        tempHeroRenderer = null;
        // Cells stop clipping their hero once the tab is hidden.
        foreach(var cell in container.list)
        {
            cell.heroAnim.isClip = false;
        }

        activeCell = null;

        // No request is sent when the selection ends where it started.
        if (_last_selectID != _selectID)
        {
            WebSocketClient.instance.SelectHalo(_selectID, s =>
            {
                if (s)
                {
                    _last_selectID = _selectID;
                    return true;
                }
                return false;
            });
        }
    }

    ////////////////////////////////////////// Refresh //////////////////////////////////////////

    public override void Refresh()
    {
        MyPage.ReplaceSubview("TroopTabPage", "HaloTab");

        HaloInfo sel = Singleton<PlayerData>.Instance.selectHaloInfo;
        _last_selectID = sel == null ? -1 : sel.id;
        // Writes the backing field directly, so no notification fires during Refresh.
        _selectID = _last_selectID;

        RefreshScrollview();
    }
	
    private void _swap(int[] arr, int indexA, int indexB)
    {
        // Indexes at or past the end leave the array unchanged.
        if(indexA >= arr.Length || indexB >= arr.Length || indexA*indexB < 0)
        {
            return;
        }

        int temp = arr[indexA];
        arr[indexA] = arr[indexB];
        arr[indexB] = temp;
    }

    private void RefreshScrollview()
	{
        tempHeroRenderer = null;
        activeCell = null;

        container.Reset();
        Vector3 position = Vector3.zero;

        // Ids run consecutively from 1 to the config count. For example, 3 halos give 1, 2, 3.
        int start = 1;
        int end = start + Singleton<HaloConfig>.Instance.Count;
        int[] ids = new int[Singleton<HaloConfig>.Instance.Count];
        int i = 0;
        for (int id = start; id < end; id++)
        {
            ids[i++] = id;
        }

        // Moves the third halo to the top. With 3 ids the order becomes 3, 2, 1, and fewer than 3
        // halos keep ascending order.
        _swap(ids, 0, 2);

        for (int j = 0; j < ids.Length; j++)
        {
            int id = ids[j];
            HaloEffectData halo = Singleton<HaloConfig>.Instance.GetConfig(id);
            HaloCell cell = container.GetObject();
            container.MoveNext();
            cell.gameObject.SetActive(true);
            cell.heroAnim.isClip = true;
            cell.Refresh(halo);
            if (activeCell == null)
            {
                activeCell = cell;
            }
            cell.transform.localPosition = position;
            // Cells stack downward 265 units apart.
            position.y -= 265f;
        }

        container.UnifyRest(MyUtils.MoveAway);
        // Anchors and scroll position reset after the rows change.
        scrollview.panel.ResetAnchors();
        scrollview.panel.UpdateAnchors();
        scrollview.ResetPosition();
    }

    private void FixedUpdate()
    {
        // The renderer is cached once its material exists; until then each step returns early.
        if(tempHeroRenderer == null)
        {
            MeshRenderer anim_render = activeCell.heroAnim.GetComponent<MeshRenderer>();
            if(anim_render.sharedMaterial != null)
            {
                tempHeroRenderer = anim_render;
            }
            else
            {
                return;
            }
        }

        Vector4 range = scrollview.panel.drawCallClipRange;

        Vector3 scroll_position = this.scrollview.panel.transform.position - this.transform.position;


        // Corners are the clip centre (x, y) minus and plus its extents (z, w), taken to world
        // space relative to the UI root. They are offset by the panel's distance from this tab and
        // become the shader's _MinX/_MinY and _MaxX/_MaxY.
        Vector3 pos = this.transform.TransformPoint(new Vector3(-range.z + range.x, -range.w + range.y)) - scrollview.panel.root.transform.position;
        tempHeroRenderer.sharedMaterial.SetFloat("_MinX", pos.x + scroll_position.x);
        tempHeroRenderer.sharedMaterial.SetFloat("_MinY", pos.y + scroll_position.y);

        Vector3 pos2 = this.transform.TransformPoint(new Vector3(range.z + range.x, range.w + range.y)) - scrollview.panel.root.transform.position;
        tempHeroRenderer.sharedMaterial.SetFloat("_MaxX", pos2.x + scroll_position.x);
        tempHeroRenderer.sharedMaterial.SetFloat("_MaxY", pos2.y + scroll_position.y);
    }
}
