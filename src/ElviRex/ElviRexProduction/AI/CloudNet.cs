using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

// 账号服务 (HTTP) 和各服务器地址
public class CloudNet : MonoSingleton<CloudNet>
{
    // 服务器 host:port, 由启动方的环境变量 ELVIVIA_SERVER 给出, 默认本机
    private static string Server
    {
        get { return Environment.GetEnvironmentVariable("ELVIVIA_SERVER") ?? "127.0.0.1:8080"; }
    }

    // 账号服务的协议 (密码和验证码经它发送), 默认 https; 本机的服务器替身只讲 http, 由环境变量 ELVIVIA_ACCOUNT_SCHEME 给出
    private static string AccountScheme
    {
        get { return Environment.GetEnvironmentVariable("ELVIVIA_ACCOUNT_SCHEME") ?? "https"; }
    }

    public string gameServer = "ws://" + Server + "/";
    public string iapServer = "http://" + Server + "/iap/";
    public string trackingServer = "http://" + Server + "/tracking";
    public bool hasServerPath;

    public static CloudNet instance
    {
        get { return Instance; }
    }

    public bool hasServerData
    {
        get { return !string.IsNullOrEmpty(BraneVioConfig.GetString("GameServerList")); }
    }

    public bool IsDev
    {
        get { return BuildSettings.instance.TestBuild; }
    }

    // 取服务器配置 (BraneVioConfig)
    public static void GetServerPath(Action onSuccess, Action onError, bool showLoading)
    {
        string url = string.Format("http://{0}/serverpath?channel={1}&version={2}", Server,
            Uri.EscapeDataString(BuildSettings.instance.Channel ?? string.Empty), Uri.EscapeDataString(BuildSettings.instance.BundleVersion ?? string.Empty));
        instance.StartCoroutine(Send(UnityWebRequest.Get(url), showLoading, (data) =>
        {
            BraneVioConfig.ParseJson(data);
            instance.hasServerPath = true;
            if (onSuccess != null) onSuccess();
        }, (error) =>
        {
            if (onError != null) onError();
        }));
    }

    public static void FindAccount(Action<string> onSuccess, Action<string> onError)
    {
        Post("account/find", onSuccess, onError, "device", AccountData.UDID);
    }

    public static void Login(string account, string password, Action<string> onSuccess, Action<string> onError)
    {
        Post("account/login", onSuccess, onError, "account", account, "password", password, "device", SystemInfo.deviceUniqueIdentifier, "trust", AccountData.UserTrust);
    }

    public static void CheckEmail(string email, Action<string> onSuccess, Action<string> onError)
    {
        Post("account/check-email", onSuccess, onError, "account", email);
    }

    public static void CheckPhone(string phone, Action<string> onSuccess, Action<string> onError)
    {
        Post("account/check-phone", onSuccess, onError, "account", phone);
    }

    public static void RegisterByEmail(string email, string password, string code, Action<string> onSuccess, Action<string> onError)
    {
        Post("account/register-email", onSuccess, onError, "account", email, "password", password, "code", code);
    }

    public static void RegisterByPhone(string phone, string password, string code, Action<string> onSuccess, Action<string> onError)
    {
        Post("account/register-phone", onSuccess, onError, "account", phone, "password", password, "code", code);
    }

    public static void ResetPasswordByEmail(string email, string password, string code, Action<string> onSuccess, Action<string> onError)
    {
        Post("account/reset-email", onSuccess, onError, "account", email, "password", password, "code", code);
    }

    public static void ResetPasswordByPhone(string phone, string password, string code, Action<string> onSuccess, Action<string> onError)
    {
        Post("account/reset-phone", onSuccess, onError, "account", phone, "password", password, "code", code);
    }

    public static void VerifyTrustDevice(string deviceName, string deviceId, string code, int type, Action<string> onSuccess, Action<string> onError)
    {
        Post("account/trust", onSuccess, onError, "account", AccountData.Account, "name", deviceName, "device", deviceId, "code", code, "type", type.ToString());
    }

    public static void RequestSmsCode(string phone, int type, Action<string> onSuccess, Action<string> onError)
    {
        Post("code/sms", onSuccess, onError, "account", phone, "type", type.ToString());
    }

    public static void RequestEmailCode(string email, string type, string lang, Action<string> onSuccess, Action<string> onError)
    {
        Post("code/email", onSuccess, onError, "account", email, "type", type, "lang", lang);
    }

    // 下载安装包, 交给系统安装
    public static IEnumerator DownloadBuild(string url)
    {
        url = url.Replace("#apk", string.Empty);
        Loading.Show();
        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            yield return req.SendWebRequest();
            Loading.Hide();
            if (req.isNetworkError || req.isHttpError)
            {
                Alert.Init(Localization.Get("network-error"));
                yield break;
            }
            string path = Path.Combine(Application.persistentDataPath, Path.GetFileName(new Uri(url).AbsolutePath));
            File.WriteAllBytes(path, req.downloadHandler.data);
            MobileNative.ShowApp(path);
        }
    }

    // 服务器公布的最新版本达到 version 而本包更旧时, 强制升级
    public static bool UpgradeTest(string version)
    {
        Version newest, current;
        if (!Version.TryParse(BraneVioConfig.NewestVersion, out newest) || !Version.TryParse(BuildSettings.instance.BundleVersion, out current)
            || newest < new Version(version) || current >= newest)
        {
            return false;
        }
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.FORCE_UPGRADE_APP);
        return true;
    }

    private static void Post(string path, Action<string> onSuccess, Action<string> onError, params string[] fields)
    {
        WWWForm form = new WWWForm();
        for (int i = 0; i < fields.Length; i += 2)
        {
            form.AddField(fields[i], fields[i + 1] ?? string.Empty);
        }
        instance.StartCoroutine(Send(UnityWebRequest.Post(string.Format("{0}://{1}/{2}", AccountScheme, Server, path), form), true, onSuccess, onError));
    }

    // 成功时回传应答正文; 失败时回传错误键 (服务器应答正文, 无应答时 "network-error")
    private static IEnumerator Send(UnityWebRequest req, bool showLoading, Action<string> onSuccess, Action<string> onError)
    {
        if (showLoading) Loading.Show();
        yield return req.SendWebRequest();
        if (showLoading) Loading.Hide();
        string text = req.isNetworkError ? null : req.downloadHandler.text;
        bool failed = req.isNetworkError || req.isHttpError;
        req.Dispose();
        if (!failed)
        {
            if (onSuccess != null) onSuccess(text);
        }
        else if (onError != null)
        {
            onError(string.IsNullOrEmpty(text) ? "network-error" : text);
        }
    }
}
