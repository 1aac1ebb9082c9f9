using UnityEngine;

/// <summary>
/// 军团聊天框里一行文字的格子: 插入的时间, 成员加入/离开/踢出/升降, 公告, 升级, 申请等消息
/// </summary>
public class ClanLabelMessage : ClanMessageBase
{
    public UILabel label_txt;

    public override float Initial(GuildMessage message)
    {
        label_txt.text = (message.tp == (int)GuildMessage.Type.CREATE_TIME) ? message.msg
            : Localization.Format("guild-message-" + message.tp, message.pn, message.op, message.msg);
        return label_txt.localSize.y;
    }
}
