/*
 * Runs at startup on the object that BuildSettings.instance creates in play mode. It keeps the
 * screen awake, applies the configured frame rate and, when tracking is enabled, adds a Tracking
 * component with a platform-adjusted channel id.
 */
using UnityEngine;

public class BuildSettingsMono : MonoBehaviour {

    void Awake()
    {
        var buildSettings = BuildSettings.instance;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = buildSettings.TargetFrameRate;

        var channelId = buildSettings.Channel;
        if (Application.platform == RuntimePlatform.Android && channelId == "googleplay")
        {
            channelId = buildSettings.IsChinese ? "googleplay-cn" : "googleplay";
        }

        // Only the local copy changes, and BuildSettings.Channel keeps its value. On iOS any
        // channel becomes appstore or appstore-cn, by system language.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            channelId = buildSettings.IsChinese ? "appstore-cn" : "appstore";
        }

        if (buildSettings.Tracking_Enabled)
        {
            Tracking tracking = gameObject.AddComponent<Tracking>();
            tracking.Init(buildSettings.TrackingID, channelId, buildSettings.TrackingDeviceAccount, buildSettings.TrackingEnableLog);
        }
    }
}
