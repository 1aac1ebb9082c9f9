public class HrPointConfig
{
    public int hr;
    public int point;
}
