public class CheckInTaskConfig
{
    public string id;
    public int value;
    public string icon;
    public string desc;
    public string bonus;
}
