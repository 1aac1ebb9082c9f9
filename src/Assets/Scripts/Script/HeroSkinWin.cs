/*
 * Lists the skins configured for one hero in a scrollable grid, reusing pooled SkinCell objects
 * from a ListContainer.
 */
using UnityEngine;

public class HeroSkinWin : MonoBehaviour
{
    public SkinCell item;
    public Transform gridNode;

    protected ListContainer<SkinCell> container;
    protected UIScrollView scrollview;
    protected UIGrid grid;

    void Awake()
    {
        this.container = new ListContainer<SkinCell>(this.item, true);
        this.scrollview = this.gridNode.GetComponent<UIScrollView>();
        this.grid = this.gridNode.GetComponent<UIGrid>();
    }

    public void RefreshInfo(int id)
    {
        var heroInfo = HeroSkinConfig.GetPropertyByHeroId(id);

        // Each skin takes the next pooled cell; any cells left unused after the loop are passed to
        // MyUtils.MoveAway.
        container.Reset();
        for (int i=0; i<heroInfo.Length; ++i)
        {
            var karmaInfo = heroInfo[i];
            var item = container.GetObject();
            item.Init(karmaInfo);
            container.MoveNext();
        }
        container.UnifyRest(MyUtils.MoveAway);

        // Anchors, grid layout and scroll position are redone after filling, so the layout matches
        // the new cell count.
        this.scrollview.panel.ResetAnchors();
        this.scrollview.panel.UpdateAnchors();

        this.grid.Reposition();
        this.scrollview.ResetPosition();
    }
}
