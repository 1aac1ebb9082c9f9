/*
 * Abstract base that gives every arena cell a SetSelect(bool) hook for showing selection.
 */
using UnityEngine;

public abstract class ArenaCellBase : MonoBehaviour {
    public abstract void SetSelect(bool isSelect);
}
