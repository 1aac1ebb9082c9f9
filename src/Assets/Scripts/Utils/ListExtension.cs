using System;
using System.Collections.Generic;

public static class ListExtension
{
    public static int KLastOrDefault(this List<int> list)
    {
        return list.Count > 0 ? list[list.Count - 1] : 0;
    }

    public static bool KContains(this int[] array, int value)
    {
        return array != null && Array.IndexOf(array, value) >= 0;
    }
}
