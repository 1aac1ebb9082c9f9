public class AchievementConfig
{
    public string id;
    public string type;
    public string icon;
    public string desc;
    public string bonus;
}
