/*
 * Fills each chest detail cell with the given arena level and its 1-based position in the array.
 */
using UnityEngine;

public class ChestBonusTabView : TabSubviewBase
{
    public ChestDetailCell[] cells;

    public void Initial(int arenaLv)
    {
        for (int i = 0; i < this.cells.Length; i++)
        {
            this.cells[i].Initial(arenaLv, i + 1);
        }
    }

    public override void Refresh()
    {
    }
}
