/*
 * Appends text lines to a log file in the application's data folder through one shared instance,
 * which is created lazily on the first Log call or access to instance.
 */
using UnityEngine;
using System.IO;

public class LogFile
{
    private static LogFile _instance;
    private FileStream file;
    private StreamWriter sw;

    public LogFile()
    {
        // FileMode.Create truncates any earlier log, so each new instance starts with an empty
        // file.
        file = new FileStream(Path.Combine(Application.dataPath, "synclog.txt"), FileMode.Create);
        file.SetLength(0);
        sw = new StreamWriter(file, System.Text.Encoding.Default);
        // AutoFlush sends each WriteLine to the file at once instead of leaving it in the writer's
        // buffer.
        sw.AutoFlush = true;
    }

    public static LogFile instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LogFile();
            }
            return _instance;
        }
    }

    public static void Log(string text)
    {
        instance.Write(text);   
    }

    public void Write(string text)
    {
        sw.WriteLine(text);
    }

    void OnApplicationQuit()
    {
        sw.Flush();
        sw.Close();
        file.Close();
    }
}
