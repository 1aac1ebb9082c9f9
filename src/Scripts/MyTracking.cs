/*
 * Sends analytics records as JSON to CloudNet.instance.trackingServer. Login and Event each build
 * a dictionary, serialize it with DataParser.ObjectToJson, and post it through the TrackingPost
 * coroutine running on the scene's MyTracking component. SetEnable can switch both off.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// 通过火星云的接口来数据统计
/// </summary>
public class MyTracking : MonoBehaviour
{
    private static MyTracking _instance;
    public static MyTracking instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<MyTracking>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Checked at the start of Login and Event; messages are dropped while it is false.
    /// </summary>
    bool enable = true;
    public void SetEnable(bool value)
    {
        enable = value;
    }

    public void Login(int user_id, string channel, string device_id, string account_id,
        string open_info, string login_ip, string country, bool is_new, string ab_test)
    {
        if (!enable) return;

        Dictionary<string, object> msg = new Dictionary<string, object>();
        msg["type"] = "login";
        msg["gameid"] = BuildSettings.instance.BraneVioID;
        msg["userid"] = user_id;
        msg["channel"] = channel;

        msg["device_id"] = device_id;
        msg["account_id"] = account_id;
        msg["open_info"] = open_info;
        msg["login_ip"] = login_ip;
        msg["country"] = country;

        msg["is_new"] = is_new;
        msg["ab_test"] = ab_test;

        msg["imei"] = getIMEI();

        StartCoroutine(TrackingPost(CloudNet.instance.trackingServer, DataParser.ObjectToJson(msg)));
    }

    /// <summary>
    /// Optional label, value and param are included only when non-null. Event returns before
    /// building anything when trackingServer is null or empty.
    /// </summary>
    public void Event(string eventId, string label = null, object value = null, object param = null)
    {
        if (!enable) return;
        if (string.IsNullOrEmpty(CloudNet.instance.trackingServer)) return;

        Dictionary<string, object> msg = new Dictionary<string, object>();
        msg["type"] = "event";
        msg["gameid"] = BuildSettings.instance.BraneVioID;
        msg["userid"] = PlayerData.Instance.id;
        msg["event"] = eventId;
        if (label != null)
        {
            msg["label"] = label;
        }
        if (value != null)
        {
            msg["value"] = value;
        }

        if (param != null)
        {
            msg["param"] = param;
        }
        // Tags each event with the current A/B test group from MyABTest.
        msg["sample"] = MyABTest.Instance.tag;

        StartCoroutine(TrackingPost(CloudNet.instance.trackingServer, DataParser.ObjectToJson(msg)));
    }

    /// <summary>
    /// Posts the JSON as the single form field "content". Failures are only logged, with no retry.
    /// </summary>
    IEnumerator TrackingPost(string url, string content)
    {
        WWWForm form = new WWWForm();

        form.AddField("content", content);

        WWW www = new WWW(url, form);
        yield return www;

        if (www.error != null)
        {
            Debug.LogError("TrackingPost error :" + www.error);
        }
    }

    /// <summary>
    /// Returns null off Android, or when READ_PHONE_STATE has not been granted (checkSelfPermission
    /// returns 0 only when it is granted). Otherwise the value from getDeviceId is returned as
    /// given.
    /// </summary>
    private string getIMEI()
    {
        string IMEI = null;
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jo = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaClass auz = new AndroidJavaClass("android.support.v4.content.ContextCompat");

            if (jo != null && auz != null)
            {
                AndroidJavaObject jo2 = jo.GetStatic<AndroidJavaObject>("currentActivity");
                int selfPermissionId = auz.CallStatic<int>("checkSelfPermission", jo2, "android.permission.READ_PHONE_STATE");//needs to request user permission

                if (selfPermissionId == 0)			// permission is granted
                {
                    AndroidJavaObject c2 = jo2.Call<AndroidJavaObject>("getSystemService", "phone");
                    IMEI = c2.Call<string>("getDeviceId");
                }
            }
        }
        return IMEI;
    }
}
