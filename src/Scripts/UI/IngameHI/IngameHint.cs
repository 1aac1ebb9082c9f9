using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 战斗中的提示; HideAll 收起所有提示
/// </summary>
public class IngameHint : MonoBehaviour
{
    static List<IngameHint> hints = new List<IngameHint>();

    void Awake()
    {
        hints.Add(this);
    }

    void OnDestroy()
    {
        hints.Remove(this);
    }

    public static void HideAll()
    {
        foreach (IngameHint hint in hints)
        {
            hint.gameObject.SetActive(false);
        }
    }
}
