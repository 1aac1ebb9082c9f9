// Stand-in for the phone's native plugin (Android/iOS) behind the game's MobileNative. This machine is no phone and
// runs no signed package: it has no package signature and is not debuggable. The clipboard and the local notifications
// are kept as a device keeps them and a saved photo is written to a file; dialogs, sharing, the store and the log
// capture have no screen or service here and do nothing.
using System;
using System.Collections.Generic;
using System.IO;

public static class NativeDevice
{
    public static string clipboard;
    public static readonly Dictionary<int, KeyValuePair<string, DateTime>> notifications = new Dictionary<int, KeyValuePair<string, DateTime>>();

    public static byte[] GetPackageSignature()
    {
        UnityEngine.Debug.LogWarning("MobileNative: no signed package on this machine, so the app signature check fails.");
        return null;
    }

    public static bool IsDebuggable()
    {
        return false;
    }

    // null when saved, else the error
    public static string SavePhoto(byte[] png)
    {
        try
        {
            File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "photo-" + DateTime.Now.Ticks + ".png"), png);
            return null;
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }

    public static void ShowDialog(string title, string message, string ok, Action onOk, string cancel, Action onCancel)
    {
    }

    public static void Share(string text)
    {
    }

    public static void Open(string url)
    {
    }

    public static void Logcat(string command)
    {
    }
}
