using System;

// 广告桥接: 激励视频, 视频插屏, 静态插屏
public class AdBridge
{
    public static readonly AdBridge instance = new AdBridge();

    // 不用于视频广告的广告商, 逗号分隔 (配置 "ads-v")
    public static string blockedVideoBridgeNames = string.Empty;

    // (actionId, 广告类型) 开始展示; (actionId, 广告类型 + "Complete") 看完
    public static event Action<string, string> onShowAd;
    public static event Action<string, string> onAdComplete;

    public bool debugUI;

    public void init(string config)
    {
        AdNetworks.Init(config);
    }

    public static bool IsRewardedVideoSupported()
    {
        return FindNetwork("RewardedVideo", false) != null;
    }

    public static bool IsVideoInterstitialSupported()
    {
        return FindNetwork("VideoInterstitial", false) != null;
    }

    public static bool IsStaticInterstitialSupported()
    {
        return FindNetwork("StaticInterstitial", false) != null;
    }

    public static bool isRewardedVideoReady
    {
        get { return FindNetwork("RewardedVideo", true) != null; }
    }

    public static bool isVideoInterstitialReady
    {
        get { return FindNetwork("VideoInterstitial", true) != null; }
    }

    public static bool isStaticInterstitialReady
    {
        get { return FindNetwork("StaticInterstitial", true) != null; }
    }

    // 看完广告才调用 onComplete
    public static void ShowRewardedVideo(string actionId, Action onComplete)
    {
        string network = FindNetwork("RewardedVideo", true);
        if (network == null)
        {
            return;
        }
        if (onShowAd != null)
        {
            onShowAd(actionId, "RewardedVideo");
        }
        AdNetworks.Show(network, "RewardedVideo", () =>
        {
            if (onAdComplete != null)
            {
                onAdComplete(actionId, "RewardedVideoComplete");
            }
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    private static string FindNetwork(string adType, bool ready)
    {
        string[] blocked = (blockedVideoBridgeNames ?? string.Empty).Split(',');
        foreach (string network in AdNetworks.Networks(adType, ready))
        {
            if (adType == "StaticInterstitial" || Array.IndexOf(blocked, network) < 0)
            {
                return network;
            }
        }
        return null;
    }
}
