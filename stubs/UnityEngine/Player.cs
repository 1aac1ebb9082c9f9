// Stand-in for Unity's player and device services: Application, Debug (to standard error), Screen, SystemInfo,
// and the Android bridge (AndroidJavaClass/Object), which does not exist off Android.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public enum SystemLanguage
    {
        Chinese, English, French, German, Indonesian, Italian, Romanian, Russian, Spanish, Vietnamese,
        ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        internal static bool quitting;

        // set by the host; this player is neither a phone nor an editor
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage = Enum.TryParse(CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out SystemLanguage l) ? l : SystemLanguage.Unknown;
        public static int targetFrameRate = -1;
        public static bool isPlaying { get { return true; } }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        // UNITY_PERSISTENT_DATA_PATH, or a folder under the user's local data (or temp) folder
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (!string.IsNullOrEmpty(p)) return p;
                string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, "ArenaClient");
            }
        }

        // no browser here: the address is only logged
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        // The player's side of quitting: EngineLoop sends OnApplicationQuit at the end of this frame and Run() returns.
        public static void Quit() { quitting = true; }
    }

    public static class Debug
    {
        static void Write(string level, object message) { Console.Error.WriteLine(level + message); }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    }

    public static class Screen
    {
        public static int width = 1280, height = 720;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        public static string deviceName = Environment.MachineName;
        // stable for this machine and user
        public static string deviceUniqueIdentifier = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }

    // Java classes exist only on Android: making one here fails plainly
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className) { throw new NotSupportedException("AndroidJavaObject " + className + ": not on Android"); }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void Call(string methodName, params object[] args) { }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }
    }
}
