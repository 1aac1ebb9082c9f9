// Stand-in for the ad network SDKs behind the game's AdBridge (rewarded videos, video and static interstitials):
// none is installed on this machine, so no network offers or has an ad of any type, and nothing is shown.
using System;

public static class AdNetworks
{
    public static void Init(string config)
    {
    }

    // the networks that support (or, when ready, have loaded) an ad of this type
    public static string[] Networks(string adType, bool ready)
    {
        return new string[0];
    }

    public static void Show(string network, string adType, Action onComplete)
    {
    }
}
