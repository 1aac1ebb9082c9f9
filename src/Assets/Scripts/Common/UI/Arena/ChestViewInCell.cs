/*
 * Fills every chest detail cell for one arena level. Cell i gets chest tier i + 1, so array order
 * maps to tiers 1, 2, 3 and so on.
 */
using UnityEngine;

public class ChestViewInCell : MonoBehaviour
{
    public ChestDetailCell[] chestCells;

    public void Initial(int arenaLv)
    {
        for(int i = 0; i < chestCells.Length; ++i)
        {
            chestCells[i].Initial(arenaLv, i + 1);
        }
    }
}
