public class TitleConfig
{
    public int id;
    public string type;
    public string condition;
    public string desc;
    public string bonus;
}
