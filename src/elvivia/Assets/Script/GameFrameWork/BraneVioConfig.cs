/*
 * Remote configuration kept in PlayerPrefs. ParseJson takes a JSON object, saves the raw text,
 * copies a few known keys into their own PlayerPrefs entries and may show a promotion. The getters
 * and feature flags later re-read the saved text through GetString, so they reflect the last JSON
 * that parsed. Many flags compare a value with BuildSettings.instance.BundleVersion, so a setting
 * can target the one version being run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

public class BraneVioConfig
{
    static public string configJson
    {
        get { return PlayerPrefs.GetString("BraneVioConfig", string.Empty); }
        set { PlayerPrefs.SetString("BraneVioConfig", value); }
    }

    public static void ParseJson(string json)
    {
        // Parse failures are only logged; dict stays null and the offline branch below runs
        // instead of an exception escaping.
        Dictionary<string, object> dict = null;
        try
        {
            dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }
        catch (Exception e)
        {
            Debug.Log("ParseJson Failed! " + e);
        }

        if (dict != null)
        {
            // Saved only when parsing succeeded, so input that does not parse never replaces the
            // last stored config.
            configJson = json;

            if (dict.ContainsKey("version")) NewestVersion = (string)dict["version"];
            if (dict.ContainsKey("shareurl")) ShareURL = (string)dict["shareurl"];
            if (dict.ContainsKey("countrycode")) CountryCode = (string)dict["countrycode"];
            // Json.NET gives whole numbers as long, so the value is unboxed as long before
            // narrowing to int.
            if (dict.ContainsKey("servertime")) ServerTime = (int)(long)dict["servertime"];
            if (dict.ContainsKey("serverdate")) ServerDate = (string)dict["serverdate"];
            if (dict.ContainsKey("ad")) {
                Promotion.ShowPromotion((string)dict["ad"]);
            }
            
            if (dict.ContainsKey("build")) FullBuild = (string)dict["build"];
            if (dict.ContainsKey("patch")) PatchBuild = (string)dict["patch"];
            // Multi is false when the value is "0" or equals the running BundleVersion. With
            // BundleVersion "1.2.0", "1.2.0" gives false and "1.1.0" gives true; a missing key
            // gives true.
            if (dict.ContainsKey("multi")) {
              string strMulti = (string)dict["multi"];
                Multi = strMulti != "0" && strMulti != BuildSettings.instance.BundleVersion;
            } else {
                Multi = true;
            }
        }
        else
        {
            //无网络时特殊兼容
            var channelId = BuildSettings.instance.Channel;
            // Without a parsable config, Multi is true only for these four channels and false for
            // every other channel.
            Multi = (channelId == "elvivia" || channelId == "appstore" || channelId == "googleplay");
        }
    }

    /// <summary>
    /// Deserialises the stored config on every call. A value that is not a JSON string comes back
    /// as null through the as cast; the default is used only when the key is missing or the text
    /// does not parse.
    /// </summary>
    public static string GetString(string key, string defaultValue = "")
    {
        Dictionary<string, object> dict = null;
        try
        {
            dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(configJson);
        }
        catch (Exception e)
        {
            Debug.Log("ParseJson Failed! " + e);
        }

        if (dict != null && dict.ContainsKey(key))
        {
            return dict[key] as string;
        }
        return defaultValue;
    }

    /// <summary>
    /// Goes through GetString, so a missing key parses the default's text; any value that does not
    /// parse as an int yields 0, not defaultValue.
    /// </summary>
    public static int GetInt(string key, int defaultValue = 0)
    {
        var str = GetString(key, defaultValue.ToString());
        int result;
        int.TryParse(str, out result);
        return result;
    }

    /// <summary>
    /// Same path as GetInt: text that does not parse as a float yields 0, not defaultValue.
    /// </summary>
    public static float GetFloat(string key, float defaultValue = 0)
    {
        var str = GetString(key, defaultValue.ToString());
        float result;
        float.TryParse(str, out result);
        return result;
    }

    static public string NewestVersion
    {
        get { return PlayerPrefs.GetString("NewestVersion", "0.0"); }
        set { PlayerPrefs.SetString("NewestVersion", value); }
    }

    static public string PatchBuild
    {
        get { return PlayerPrefs.GetString("PatchBuild", string.Empty); }
        set { PlayerPrefs.SetString("PatchBuild", value); }
    }

    static public string FullBuild
    {
        get { return PlayerPrefs.GetString("FullBuild", string.Empty); }
        set { PlayerPrefs.SetString("FullBuild", value); }
    }

    static public string ShareURL
    {
        get { return PlayerPrefs.GetString("ShareURL", string.Empty); }
        set { PlayerPrefs.SetString("ShareURL", value); }
    }

    static public string CountryCode
    {
        get { return PlayerPrefs.GetString("CountryCode", "unknow"); }
        // Storing "unknow" is ignored, so a previously saved code survives a config that lacks a
        // real one.
        set { if (value != "unknow") PlayerPrefs.SetString("CountryCode", value); }
    }

    static public int ServerTime
    {
        get { return PlayerPrefs.GetInt("ServerTime", 0); }
        set { PlayerPrefs.SetInt("ServerTime", value); }
    }

    static public string ServerDate
    {
        get { return PlayerPrefs.GetString("ServerDate", "01/01/0001 00:00:00"); }
        set { PlayerPrefs.SetString("ServerDate", value); }
    }

    static public bool Multi
    {
        // Defaults to true when nothing has been stored yet.
        get { return PlayerPrefs.GetInt("multi", 1) == 1; }
        private set { PlayerPrefs.SetInt("multi", value ? 1 : 0); }
    }

    static public string GameServer
    {
        get { return PlayerPrefs.GetString("GameServer"); }
        set { PlayerPrefs.SetString("GameServer", value); }
    }

    /// <summary>
    /// Ads are hidden when noads is "1" or equals the current BundleVersion; a missing key shows
    /// them.
    /// </summary>
    static public bool ShowAds
    {
        get
        {
            var value = GetString("noads", string.Empty);
            return value != "1" && value != BuildSettings.instance.BundleVersion; 
        }
    }

    /// <summary>
    /// Same pattern for the flags below: on unless the value is "0" or the current BundleVersion,
    /// so a missing key means on.
    /// </summary>
    static public bool ShowOfflineAds
    {
        get
        {
            var value = GetString("offlineads", string.Empty);
            return value != "0" && value != BuildSettings.instance.BundleVersion;
        }
    }

    static public bool ShowForcedAds
    {
        get
        {
            var value = GetString("forceads", string.Empty);
            return value != "0" && value != BuildSettings.instance.BundleVersion;
        }
    }

    static public bool ShowExtraBonus
    {
        get
        {
            var value = GetString("extrabonus", string.Empty);
            return value != "0" && value != BuildSettings.instance.BundleVersion;
        }
    }

    static public bool ShowFreeGold
    {
        get
        {
            var value = GetString("freegold", string.Empty);
            return value != "0" && value != BuildSettings.instance.BundleVersion;
        }
    }

    /// <summary>
    /// Opposite sense: shown only when realname equals the current BundleVersion, so a missing key
    /// or any other value hides it.
    /// </summary>
    static public bool ShowRealname
    {
        get
        {
            var value = GetString("realname", string.Empty);
            return value == BuildSettings.instance.BundleVersion;
        }
    }

    static public bool ShareEnable
    {
        get
        {
            var value = GetString("share", "1");
            return !string.IsNullOrEmpty(value) && !value.Equals("0");
        }
    }

    /// <summary>
    /// Goes through GetInt, so a value that does not parse also gives 0 and turns binding off.
    /// </summary>
    static public bool BindAccountEnable
    {
        get
        {
            int value = GetInt("bindaccount", 1);
            return value != 0;
        }
    }

    static public bool WechatShareEnable
    {
        get
        {
            bool value = GetString("wechat", "1").Equals("1");
            return value;
        }
    }
}
