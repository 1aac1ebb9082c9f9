// 敏感词检查
public static class Utility
{
    private static readonly string[] sensitiveWords = { "fuck", "shit", "傻逼", "操你", "他妈的" };

    public static bool IsSensitiveWord(string text)
    {
        string lower = text.ToLower();
        foreach (string word in sensitiveWords)
        {
            if (lower.Contains(word))
            {
                return true;
            }
        }
        return false;
    }

    // 敏感词换成同样长度的 *
    public static string ReplaceSensitiveWords(string text)
    {
        foreach (string word in sensitiveWords)
        {
            int index;
            while ((index = text.ToLower().IndexOf(word)) >= 0)
            {
                text = text.Substring(0, index) + new string('*', word.Length) + text.Substring(index + word.Length);
            }
        }
        return text;
    }
}
