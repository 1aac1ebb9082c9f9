public class GuildLevelConfig
{
    public int level;
    public int donatecd;
    public int signet;
    public int memberlimit;
}
