public class MentorLevelConfig
{
    public int id;
    public int point;
    public string title;
}
