using System.Collections.Generic;
using UnityEngine;

// 等待提示: 有请求(按请求 id)在等回复时显示
public static class Loading
{
    private static HashSet<long> waiting = new HashSet<long>();
    private static GameObject indicator;
    private static UILabel label;

    public static void Show(long id = 0)
    {
        Show(id, string.Empty);
    }

    public static void Show(string text)
    {
        Show(0, text);
    }

    private static void Show(long id, string text)
    {
        waiting.Add(id);
        if (indicator == null)
        {
            indicator = new GameObject("Loading");
            label = indicator.AddComponent<UILabel>();
        }
        label.text = text;
        indicator.SetActive(true);
    }

    public static void Hide(long id)
    {
        waiting.Remove(id);
        if (waiting.Count == 0)
        {
            Reset();
        }
    }

    public static void Hide()
    {
        Reset();
    }

    // 隐藏并忘掉所有在等的请求
    public static void Reset()
    {
        waiting.Clear();
        if (indicator != null)
        {
            indicator.SetActive(false);
        }
    }
}
