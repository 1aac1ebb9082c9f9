/// <summary>
/// 关注的玩家的直播; 第一次进入没有时跳到最低的竞技场标签
/// </summary>
public class LiveFollowTab : LiveArenaTab
{
    [UnityEngine.HideInInspector]
    public bool firstEnter;

    public override void Refresh()
    {
        base.Refresh();
        if (firstEnter)
        {
            firstEnter = false;
            if (lbl_empty.gameObject.activeSelf && requestType > 0)
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.LIVE_CHANGE_TAB, Grid.GetArenaConfigs().Length + 1 - requestType);
            }
        }
    }

    protected override bool IsShown(LiveInfo live)
    {
        return Singleton<PlayerData>.Instance.IsFollow(live.id);
    }
}
