using System.Collections.Generic;
using UnityEngine;

public static class GameObjectExtension
{
    // 销毁所有子节点, keep 里的除外
    public static void DestroyChildren(this GameObject go, HashSet<GameObject> keep = null)
    {
        foreach (Transform child in go.transform)
        {
            if (keep == null || !keep.Contains(child.gameObject))
            {
                Object.Destroy(child.gameObject);
            }
        }
    }

    public static GameObject GetChild(this GameObject go, int index)
    {
        return go.transform.GetChild(index).gameObject;
    }
}
