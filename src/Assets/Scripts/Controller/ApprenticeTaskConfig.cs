public class ApprenticeTaskConfig
{
    public int id;
    public string cond;
    public string bonus;
}
