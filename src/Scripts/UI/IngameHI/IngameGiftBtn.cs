using UnityEngine;

/// <summary>
/// 观战时的礼物按钮: 送的道具, 以及"不再确认"的勾选
/// </summary>
public class IngameGiftBtn : MonoBehaviour
{
    public ItemID id;

    [HideInInspector]
    public bool check;
}
