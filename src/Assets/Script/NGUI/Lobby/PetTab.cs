/*
 * Lists pets in a grid and reacts to row clicks. Show rebuilds the rows from PetConfig, skipping
 * pets flagged as hidden unless the player owns them, then re-lays out the grid and scroll view.
 * Load and unload go to the server, with unload sending -1, and rebuild the list on success.
 * Purchase opens a purchase window whose callback rebuilds it.
 */
using UnityEngine;

public class PetTab : TabSubviewBase
{
    public PetCell item;
    public Transform gridNode;

    protected ListContainer<PetCell> container;
    protected UIScrollView scrollview;
    protected UIGrid grid;

    void Awake()
    {
        container = new ListContainer<PetCell>(item);
        // gridNode must carry both the scroll view and the grid.
        scrollview = gridNode.GetComponent<UIScrollView>();
        grid = gridNode.GetComponent<UIGrid>();
    }

    public override void Refresh()
    {
        MyPage.ReplaceSubview("TroopTabPage", "PetTab");
        Show();
    }

    public void Show()
    {
        container.Reset();

        PetProperty[] properties = PetConfig.properties;
        PetModule module = Singleton<PlayerData>.Instance.petModule;

        for (int i = 0; i < properties.Length; i++)
        {
            PetProperty property = properties[i];
            // Hidden pets still appear once the player owns them.
            if (property.displayEnable == false && !module.HasPet(property.id))
            {
                continue;
            }

            PetCell cell = container.GetObject();
            container.MoveNext();
            cell.Init(property.id, OnClickCell);
        }

        // Rows beyond this refill are moved away; the grid then repositions the visible ones.
        container.UnifyRest(MyUtils.MoveAway);
        scrollview.panel.ResetAnchors();
        scrollview.panel.UpdateAnchors();
        grid.Reposition();
        scrollview.ResetPosition();
    }


    private void OnClickCell(int petID, PetCell.CMD cmd)
    {
        // None rows, such as pets that cannot be bought, ignore clicks.
        if (cmd == PetCell.CMD.None)
        {
            return;
        }

        if (cmd == PetCell.CMD.Load || cmd == PetCell.CMD.Unload)
        {
            // Unloading sends -1 in place of a pet id.
            int petIDSend = cmd == PetCell.CMD.Unload ? -1 : petID;
            WebSocketClient.instance.SelectPet(petIDSend, s =>
            {
                if (s)
                {
                    Show();
                    return true;
                }
                return false;
            });
        }
        else if (cmd == PetCell.CMD.Purchase)
        {
            PurchaseWin.Init(20000 + petID, () =>
            {
                Show();
            });
        }
    }
}
