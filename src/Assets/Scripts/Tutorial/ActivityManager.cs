public static class ActivityManager
{
    public enum ActivityType
    {
        BringFriendToGame = 12,
    }
}
