using UnityEngine;

// 公会页: 聊天, 成员, 设置, 技能标签; 离开或被踢出公会后回到大厅
public class ClanPage : TabPageBase
{
    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GUILD_LEAVE, OnLeaveGuild);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GUILD_LEAVE, OnLeaveGuild);
    }

    void OnLeaveGuild(Notification no)
    {
        MyPage.RootSwitchBack();
    }

    protected override void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        MyPage.RootSwitchBack();
    }
}
