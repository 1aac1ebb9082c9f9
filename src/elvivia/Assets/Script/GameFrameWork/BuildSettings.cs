using System.Collections.Generic;
using UnityEngine;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class BuildSettings : ScriptableObject
{
    static BuildSettings _instance;
    static bool isInitialized;

    public string BundleVersion;
    public int BundleVersionCode;
    public string BundleIosBuild;
    public string BundleIdentifier;
    public string BundleIDM4399;
    public string BundleIDOPPO;
    public string BundleIDVIVO;
    public string Channel;
    public string Commit;

    public int TargetFrameRate = 60;

    public bool Tracking_Enabled;
    public string TrackingID;
    public bool TrackingDeviceAccount;
    public bool TrackingEnableLog;

    public bool BraneVio_Enabled;
    public string BraneVioID;

    public bool Admob_Enabled;
    public string Admob_iOS_AppId;
    public string Admob_iOS_BannerId;
    public string Admob_iOS_InterstitialId;
    public string Admob_iOS_RewardedVideoId;
    public string Admob_Android_AppId;
    public string Admob_Android_BannerId;
    public string Admob_Android_InterstitialId;
    public string Admob_Android_RewardedVideoId;
    public string Admob_TestDevice;
    public readonly string Admob_Symbol = "Admob";

    public bool UnityAds_Enabled;
    public string UnityAds_iOS_GameId;
    public string UnityAds_Android_GameId;
    public bool UnityAds_isTestMode;
    public string UnityAds_RewardedVideo_ZoneId;
    public readonly string UnityAds_Symbol = "UnityAds";

    public bool QQAd_Enabled;
    public string QQAd_Android_AppID;
    public string QQAd_Android_InterstitialID;
    public string QQAd_Android_RewardVideoID;
    public readonly string QQAd_Symbol = "QQAd";

    public bool OneWay_Enabled;
    public string OneWay_Android_PublishID;
    public string OneWay_iOS_PublishID;
    public bool OneWay_DebugMode;
    public readonly string OneWay_Symbol = "OneWay";

    public bool ToutiaoAd_Enabled;

    public string ToutiaoAd_AppID;
    public string ToutiaoAd_FeedAd_SlotID;
    public string ToutiaoAd_RewardVideoAd_SlotID;

    public string ToutiaoAd_AppID_4399;
    public string ToutiaoAd_RewardVideoAd_SlotID_4399;

    public string ToutiaoAd_AppID_VIVO;
    public string ToutiaoAd_RewardVideoAd_SlotID_VIVO;

    public bool ToutiaoAd_Debug;
    public readonly string ToutiaoAd_Symbol = "ToutiaoAd";

    public bool Ad4399_Enabled;
    public string Ad4399_AppId;
    public string Ad4399_InterstitialAdId;
    public string Ad4399_VideoAdId;
    public bool Ad4399_Debug;
    public readonly string Ad4399_Symbol = "Ad4399";




    public bool IAP_Enabled;
    public string IAP_Android_PublicKey;
    public readonly string IAP_Symbol = "IAP";

    public bool MiPay_Enabled;
    public string MiPay_AppId;
    public string MiPay_AppKey;
    public bool MiPay_DebugMode;
    public readonly string MiPay_Symbol = "MiPay";

    public bool MyPay_Enabled;
    public string WXPay_AppId;
    public readonly string MyPay_Symbol = "MyPay";

    public bool M4399_Enabled;
    public string M4399_AppKey;
    public bool M4399_DebugMode;
    public readonly string M4399_Symbol = "M4399";

    public bool OPPO_Enabled;
    public string OPPO_AppKey;
    public bool OPPO_DebugMode;
    public readonly string OPPO_Symbol = "OPPO";

    public bool VIVO_Enabled;
    public string VIVO_AppId;
    public bool VIVO_DebugMode;
    public readonly string VIVO_Symbol = "VIVO";

    public static BuildSettings instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Resources.Load<BuildSettings>(typeof(BuildSettings).Name);
            }

            if (Application.isPlaying && !isInitialized)
            {
                isInitialized = true;
                var BuildSettingsMonoGO = new GameObject(typeof(BuildSettings).Name);
                var MirageObject = GameObject.Find("[ELVIVIA]") ?? new GameObject("[ELVIVIA]");
                BuildSettingsMonoGO.transform.parent = MirageObject.transform;
                BuildSettingsMonoGO.AddComponent<BuildSettingsMono>();
            }

            return _instance;
        }
    }

    public bool TestBuild
    {
        get { return Channel == "test"; }
    }

    public bool IsChargeEnabled {
        get {
            return IAP_Enabled || MiPay_Enabled || MyPay_Enabled || M4399_Enabled || OPPO_Enabled || VIVO_Enabled;
        }
    }

    public bool IsChinese
    {
        get {
            return 
                Application.systemLanguage == SystemLanguage.Chinese || 
                Application.systemLanguage == SystemLanguage.ChineseSimplified;
        }
    }

    public bool IsThirdPartySignOn
    {
        get
        {
            bool is_elvivia = Channel == "appstore" || Channel == "test" || Channel == "elvivia" || Channel == "googleplay";
            return !is_elvivia;
        }
    }

    public void UpdateDefineSymbols()
    {
        #pragma warning disable 0162
        #pragma warning disable 0168
        #if UNITY_EDITOR
        BuildTargetGroup aa_buildTargetGroup = BuildTargetGroup.Unknown;
        switch (EditorUserBuildSettings.activeBuildTarget)
        {
            case BuildTarget.Android:
                aa_buildTargetGroup = BuildTargetGroup.Android;
                break;
            case BuildTarget.iOS:
                aa_buildTargetGroup = BuildTargetGroup.iOS;
                break;
        }

        // Set-up the build flags for the current target.
        string aa_definitionsAsString;
        PlayerSettings.GetScriptingDefineSymbolsForGroup(aa_buildTargetGroup, out aa_definitionsAsString);
        HashSet<string> aa_definitions = new HashSet<string>(aa_definitionsAsString.Split(';'));
        if (Admob_Enabled) aa_definitions.Add(Admob_Symbol); else aa_definitions.Remove(Admob_Symbol);
        if (UnityAds_Enabled) aa_definitions.Add(UnityAds_Symbol); else aa_definitions.Remove(UnityAds_Symbol);
        if (QQAd_Enabled) aa_definitions.Add(QQAd_Symbol); else aa_definitions.Remove(QQAd_Symbol);
        if (OneWay_Enabled) aa_definitions.Add(OneWay_Symbol); else aa_definitions.Remove(OneWay_Symbol);
        if (ToutiaoAd_Enabled) aa_definitions.Add(ToutiaoAd_Symbol); else aa_definitions.Remove(ToutiaoAd_Symbol);
        if (Ad4399_Enabled) aa_definitions.Add(Ad4399_Symbol); else aa_definitions.Remove(Ad4399_Symbol);
        if (MiPay_Enabled) aa_definitions.Add(MiPay_Symbol); else aa_definitions.Remove(MiPay_Symbol);
        if (MyPay_Enabled) aa_definitions.Add(MyPay_Symbol); else aa_definitions.Remove(MyPay_Symbol);
        if (M4399_Enabled) aa_definitions.Add(M4399_Symbol); else aa_definitions.Remove(M4399_Symbol);
        if (OPPO_Enabled) aa_definitions.Add(OPPO_Symbol); else aa_definitions.Remove(OPPO_Symbol);
        if (VIVO_Enabled) aa_definitions.Add(VIVO_Symbol); else aa_definitions.Remove(VIVO_Symbol);
        PlayerSettings.SetScriptingDefineSymbolsForGroup(aa_buildTargetGroup, string.Join(";", System.Linq.Enumerable.ToArray<string>(aa_definitions)));
        #endif
        #pragma warning restore 0162
        #pragma warning restore 0168
    }
}
