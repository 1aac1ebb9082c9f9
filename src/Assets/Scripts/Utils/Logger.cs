public static class Logger
{
    public static void Debug(string message)
    {
        UnityEngine.Debug.Log(message);
    }
}
