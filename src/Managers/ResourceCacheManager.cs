using System.Collections.Generic;
using UnityEngine;

// 大图缓存: 按路径(去掉扩展名)缓存贴图, 数字越大越要留着
public class ResourceCacheManager : Singleton<ResourceCacheManager>
{
    public static class CachePriority
    {
        public const int TroopPage = 3;
    }

    private class CachedRes
    {
        public Texture2D texture;
        public int priority;
    }

    private Dictionary<string, CachedRes> cache = new Dictionary<string, CachedRes>();

    private static string Key(string path)
    {
        int dot = path.LastIndexOf('.');
        return dot < 0 ? path : path.Substring(0, dot);
    }

    public void CacheResAsync(string path, int priority, UITexture target)
    {
        string key = Key(path);
        CachedRes res;
        if (!cache.TryGetValue(key, out res))
        {
            res = new CachedRes();
            res.texture = Resources.Load<Texture2D>(key);
            cache[key] = res;
        }
        res.priority = priority;
        target.mainTexture = res.texture;
    }

    // 旧的调用形式: 第二个参数是资源类型(ResourceType), 按最低优先级缓存
    public void CacheResAsync(string path, System.Enum resourceType, UITexture target)
    {
        CacheResAsync(path, 0, target);
    }

    public void UpdatePriority(string path, int priority)
    {
        CachedRes res;
        if (cache.TryGetValue(Key(path), out res))
        {
            res.priority = priority;
        }
    }

    // 释放优先级不高于 priority 的缓存
    public void ReleaseCachedLowerPriority(int priority)
    {
        List<string> keys = new List<string>(cache.Keys);
        foreach (string key in keys)
        {
            if (cache[key].priority <= priority)
            {
                Resources.UnloadAsset(cache[key].texture);
                cache.Remove(key);
            }
        }
    }
}
