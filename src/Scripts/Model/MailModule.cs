using System;

//邮件: 登录后第一次打开时向服务器获取邮件列表(ServerData.mailList)
public class MailModule
{
    bool fetched;

    //需要等服务器返回时返回true
    public bool Fetch<T>(Action<T> onFetched, bool force)
    {
        if (fetched && !force)
        {
            onFetched(DataParser.ToObject<T>(Singleton<ServerData>.Instance.mailList));
            return false;
        }
        WebSocketClient.instance.MailList((bool s) =>
        {
            if (s)
            {
                fetched = true;
                onFetched(DataParser.ToObject<T>(Singleton<ServerData>.Instance.mailList));
            }
            return false;
        });
        return true;
    }

    public void Reset()
    {
        fetched = false;
    }
}
