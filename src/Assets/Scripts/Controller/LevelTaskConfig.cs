public class LevelTaskConfig
{
    public string id;
    public int level;
    public string bonus;
}
