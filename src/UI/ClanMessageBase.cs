using UnityEngine;

/// <summary>
/// 军团聊天框里一条消息的格子, Initial 返回格子高度
/// </summary>
public abstract class ClanMessageBase : MonoBehaviour
{
    public abstract float Initial(GuildMessage message);
}
