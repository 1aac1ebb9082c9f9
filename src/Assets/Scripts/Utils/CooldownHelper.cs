using System;
using System.Collections.Generic;

// 按名字的冷却: SetCooldown 设时长(ticks), ResetCooldown 从现在开始冷却
public class CooldownHelper
{
    private Dictionary<string, long> durations = new Dictionary<string, long>();
    private Dictionary<string, long> starts = new Dictionary<string, long>();

    public void SetCooldown(string key, long ticks)
    {
        durations[key] = ticks;
    }

    public void ResetCooldown(string key)
    {
        starts[key] = DateTime.Now.Ticks;
    }

    public bool InCooldown(string key)
    {
        long start, duration;
        if (!starts.TryGetValue(key, out start) || !durations.TryGetValue(key, out duration))
        {
            return false;
        }
        return DateTime.Now.Ticks - start < duration;
    }
}
