public class GameConf
{
    public string id;
    public string value;
}
