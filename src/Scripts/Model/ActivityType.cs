//活动种类(activityconfig的type)
public static class ActivityType
{
    public const int CheckinTask = 14;
    public const int LevelTask = 15;
    public const int NewHandPack = 16;
    public const int ArenaBonusSeason = 19;
    public const int Season = 20;
}
