using System;
using System.Collections.Generic;
using UnityEngine;

// 原生插件 (Android/iOS) 接口
public static class MobileNative
{
    // 安装包签名与给定签名一致才通过
    public static bool CheckAppSignature(byte[] signature)
    {
        byte[] current = NativeDevice.GetPackageSignature();
        if (current == null || current.Length != signature.Length)
        {
            return false;
        }
        for (int i = 0; i < current.Length; i++)
        {
            if (current[i] != signature[i])
            {
                return false;
            }
        }
        return true;
    }

    public static bool IsAppDebuggable()
    {
        return NativeDevice.IsDebuggable();
    }

    public static void Alert(string title, string message, string ok, Action onOk, string cancel, Action onCancel)
    {
        NativeDevice.ShowDialog(title, message, ok, onOk, cancel, onCancel);
    }

    public static void ScheduleLocalNotification(int id, string message, DateTime time)
    {
        NativeDevice.notifications[id] = new KeyValuePair<string, DateTime>(message, time);
    }

    public static void ClearLocalNotifications()
    {
        NativeDevice.notifications.Clear();
    }

    public static void SavePhoto(byte[] png, Action<string> onFinish)
    {
        string error = NativeDevice.SavePhoto(png);
        if (onFinish != null)
        {
            onFinish(error);
        }
    }

    public static void SetClipboard(string text)
    {
        NativeDevice.clipboard = text;
    }

    public static void ShareImage(Texture2D image, string text)
    {
        NativeDevice.Share(text);
    }

    public static void ShareMessage(string text)
    {
        NativeDevice.Share(text);
    }

    public static void ShowApp(string url)
    {
        NativeDevice.Open(url);
    }

    public static void StartLogcat()
    {
        NativeDevice.Logcat("start");
    }

    public static void StopLogcat()
    {
        NativeDevice.Logcat("stop");
    }

    public static void SendLogcat()
    {
        NativeDevice.Logcat("send");
    }
}
