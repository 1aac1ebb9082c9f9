public class Notification
{
    public NotificationID id;
    private object[] info;

    public Notification(NotificationID id, object[] info)
    {
        this.id = id;
        this.info = info;
    }

    public int infoLen
    {
        get { return info == null ? 0 : info.Length; }
    }

    public object GetInfo(int index)
    {
        return info[index];
    }
}
