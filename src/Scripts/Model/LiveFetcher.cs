//直播列表: 换玩家时清空已获取的直播
public class LiveFetcher : Singleton<LiveFetcher>
{
    public void Reset()
    {
        Singleton<ServerData>.Instance.lives = null;
        Singleton<ServerData>.Instance.sec_lives = null;
    }
}
