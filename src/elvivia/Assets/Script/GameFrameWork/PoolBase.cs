using System.Collections.Generic;

// 普通对象的对象池
public static class PoolBase<T> where T : new()
{
    private static Stack<T> pool = new Stack<T>();

    public static T Obtain()
    {
        return pool.Count > 0 ? pool.Pop() : new T();
    }

    public static void Release(T obj)
    {
        pool.Push(obj);
    }
}
