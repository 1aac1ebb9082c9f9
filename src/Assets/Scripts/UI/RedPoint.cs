using UnityEngine;

// 按钮上的红点, type 说明它提示哪类待领取/待处理的事
public class RedPoint : MonoBehaviour
{
    public enum PointType
    {
        None,
        LobbyActivity,
        AllFreeBonus,
        LobbyTask,
        MailPending,
    }

    public PointType type;
}
