// Stand-in for the analytics SDK behind the game's Tracking: on this machine it records nothing.
public static class AnalyticsSdk
{
    public static void Init(string appId, string channel, bool log)
    {
    }

    public static void SignIn(string account)
    {
    }

    public static void Event(string eventId, string label)
    {
    }
}
