public class GuildSkillConfig
{
    public int id;
}
