using UnityEngine;

// 第三方数据统计
public class Tracking : MonoBehaviour
{
    public void Init(string appId, string channel, bool deviceAccount, bool enableLog)
    {
        AnalyticsSdk.Init(appId, channel, enableLog);
        if (deviceAccount)
        {
            AnalyticsSdk.SignIn(SystemInfo.deviceUniqueIdentifier);
        }
    }

    public static void Event(string eventId, string label)
    {
        AnalyticsSdk.Event(eventId, label);
    }

    public static void ProfileSignIn(string userId)
    {
        AnalyticsSdk.SignIn(userId);
    }
}
