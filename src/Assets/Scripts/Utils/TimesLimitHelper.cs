using System.Collections.Generic;

// 按名字的次数限制: SetMax 设上限, Use 用掉次数
public class TimesLimitHelper
{
    private Dictionary<string, int> maxTimes = new Dictionary<string, int>();
    private Dictionary<string, int> usedTimes = new Dictionary<string, int>();

    public void SetMax(string key, int max)
    {
        maxTimes[key] = max;
    }

    public void Use(string key, int times = 1)
    {
        int used;
        usedTimes.TryGetValue(key, out used);
        usedTimes[key] = used + times;
    }

    public bool HasTime(string key)
    {
        int max, used;
        maxTimes.TryGetValue(key, out max);
        usedTimes.TryGetValue(key, out used);
        return used < max;
    }
}
