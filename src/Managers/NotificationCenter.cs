using System;
using System.Collections.Generic;

// 消息中心: 按 NotificationID 把消息发给该 id 的每个监听者
public class NotificationCenter : Singleton<NotificationCenter>
{
    private Dictionary<NotificationID, Action<Notification>> listeners = new Dictionary<NotificationID, Action<Notification>>();

    public void AddListener(NotificationID id, Action<Notification> listener)
    {
        Action<Notification> list;
        listeners.TryGetValue(id, out list);
        listeners[id] = list + listener;
    }

    public void RemoveListener(NotificationID id, Action<Notification> listener)
    {
        Action<Notification> list;
        if (listeners.TryGetValue(id, out list))
        {
            listeners[id] = list - listener;
        }
    }

    public void RemoveListener(NotificationID id)
    {
        listeners.Remove(id);
    }

    // 委托不可变: 发送中增删监听者只影响下一次发送
    public void Notify(NotificationID id, params object[] info)
    {
        Action<Notification> list;
        if (listeners.TryGetValue(id, out list) && list != null)
        {
            list(new Notification(id, info));
        }
    }
}
