using System;
using System.Collections.Generic;
using UnityEngine;

//账号数据: 账号/会话/设备保存在本地
public class AccountData : Singleton<AccountData>
{
    public string email;
    public string phone;
    public string info;

    public static string Account
    {
        get { return PlayerPrefs.GetString("Account", string.Empty); }
        set { PlayerPrefs.SetString("Account", value); }
    }

    public static string Session
    {
        get { return PlayerPrefs.GetString("Session", string.Empty); }
        set { PlayerPrefs.SetString("Session", value); }
    }

    public static string Device
    {
        get { return PlayerPrefs.GetString("Device", string.Empty); }
        set { PlayerPrefs.SetString("Device", value); }
    }

    public static string UserTrust
    {
        get { return PlayerPrefs.GetString("UserTrust", string.Empty); }
        set { PlayerPrefs.SetString("UserTrust", value); }
    }

    //上次登录用过的邮箱/手机
    public static string UsedEmail
    {
        get { return PlayerPrefs.GetString("UsedEmail", string.Empty); }
    }

    public static string UsedPhone
    {
        get { return PlayerPrefs.GetString("UsedPhone", string.Empty); }
    }

    public static string UDID
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    public static bool IsAccountUser
    {
        get { return !string.IsNullOrEmpty(Account); }
    }

    public static bool IsGuestUser
    {
        get { return !IsAccountUser && !string.IsNullOrEmpty(Device); }
    }

    public static bool IsLogin
    {
        get { return IsGuestUser || !string.IsNullOrEmpty(Session); }
    }

    public static bool IsBinded
    {
        get { return !string.IsNullOrEmpty(Instance.email) || !string.IsNullOrEmpty(Instance.phone); }
    }

    public static void Logout()
    {
        Account = string.Empty;
        Session = string.Empty;
        Device = string.Empty;
        Instance.Reset();
    }

    public void Reset()
    {
        email = string.Empty;
        phone = string.Empty;
        info = string.Empty;
    }

    public void Update(IDictionary<string, object> data)
    {
        if (data == null) return;

        if (data.ContainsKey("email"))
        {
            email = Convert.ToString(data["email"]);
            if (!string.IsNullOrEmpty(email))
            {
                PlayerPrefs.SetString("UsedEmail", email);
            }
        }

        if (data.ContainsKey("phone"))
        {
            phone = Convert.ToString(data["phone"]);
            if (!string.IsNullOrEmpty(phone))
            {
                PlayerPrefs.SetString("UsedPhone", phone);
            }
        }

        if (data.ContainsKey("info"))
        {
            info = Convert.ToString(data["info"]);
        }
    }
}
