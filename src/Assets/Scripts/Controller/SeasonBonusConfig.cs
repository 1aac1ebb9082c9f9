public class SeasonBonusConfig
{
    public int id;
    public string bonus;
}
