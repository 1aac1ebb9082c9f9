/*
 * Name-keyed object pools: each name maps to a Pool holding a template and a stack of inactive
 * instances. Instantiate reuses a pushed instance or clones the template, naming clones with the
 * key so Recycle(go) can find the pool again from go.name. Recycle deactivates and pushes.
 * Templates come from Resources on first use of a name, or from the object passed in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public static class GameObjectPool
{
    private static readonly Dictionary<string,Pool> dict = new Dictionary<string, Pool>();

    public static bool IsLoaded(string name)
    {
        return dict.ContainsKey(name);
    }

    public static T Instantiate<T>(string name, Transform parent = null, Vector3 localPosition = default(Vector3)) where T : MonoBehaviour
    {
        GameObject go = Instantiate(name, parent, localPosition);
        return go.GetComponent<T>();
    }

    public static T Instantiate<T>(GameObject gameObject, Transform parent = null, Vector3 localPosition = default(Vector3)) where T : MonoBehaviour
    {
        GameObject go = Instantiate(gameObject, parent, localPosition);
        return go.GetComponent<T>();
    }

    public static GameObject Instantiate(string name, Transform parent = null, Vector3 localPosition = default(Vector3))
    {
        if (!dict.ContainsKey(name))
        {
            dict[name] = new Pool(Resources.Load<GameObject>(name), name);
        }

        Pool pool = dict[name];
        return GameObjectFromPool(pool, parent, localPosition);
    }

    public static GameObject Instantiate(GameObject gameObject, Transform parent = null, Vector3 localPosition = default(Vector3))
    {
        // Keyed by name only: the first object seen under a name stays the template for every
        // later call with that name.
        string name = gameObject.name;
        if (!dict.ContainsKey(name))
        {
            dict[name] = new Pool(gameObject, name);
        }

        Pool pool = dict[name];
        return GameObjectFromPool(pool, parent, localPosition);
    }

    private static GameObject GameObjectFromPool(Pool pool, Transform parent = null, Vector3 localPosition = default(Vector3))
    {
        GameObject result;

        while (pool.stack.Count > 0 && pool.stack.Peek() == null) pool.stack.Pop();
        if (pool.stack.Count == 0)
        {
            // The template is moved to where the clone will appear and restored afterwards. A
            // parent at (10,0,0) with localPosition (1,2,0) places it at (11,2,0) during
            // Instantiate.
            Vector3 oldPosition = pool.gameObject.transform.position;
            if (parent != null)
            {
                pool.gameObject.transform.position = parent.transform.position + localPosition;
            }
            result = GameObject.Instantiate(pool.gameObject);
            // Renamed to the key, without Unity's "(Clone)" suffix, so Recycle(go) returns it to
            // this pool.
            result.name = pool.key;
            result.transform.SetParent(parent, false);
            result.transform.localPosition = localPosition;
            result.SetActive(true);
            pool.gameObject.transform.position = oldPosition;
        }
        else
        {
            result = pool.stack.Pop();
            result.transform.SetParent(parent, false);
            result.transform.localPosition = localPosition;
            result.SetActive(true);
        }
        return result;
    }

    public static void Recycle(GameObject go)
    {
        Recycle(go, go.name);
    }

    public static void Recycle(GameObject go, string name)
    {
        // With no pool yet, the recycled object itself becomes the template for that name.
        if (!dict.ContainsKey(name))
        {
            dict[name] = new Pool(go, name);
        }

        Pool pool = dict[name];
        // Linear check, so recycling the same object twice leaves one entry.
        var contains = pool.stack.Contains(go);
        if (!contains)
        {
            go.SetActive(false);
            pool.stack.Push(go);
        }
    }

    public static void RecycleChildren(GameObject go)
    {
        // Recycle does not reparent, so childCount stays fixed and the index walk sees every
        // child.
        for (int i = 0; i < go.transform.childCount; i++)
        {
            Recycle(go.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Only forgets pools and references; pooled objects are not destroyed and stay inactive in the
    /// scene.
    /// </summary>
    public static void ReleaseAll()
    {
        foreach (var key in dict.Keys)
        {
            Pool pool = dict[key];
            pool.stack.Clear();
        }
        dict.Clear();
    }
}

public class Pool
{
    public GameObject gameObject;
    public string key;
    public Stack<GameObject> stack = new Stack<GameObject>();

    public Pool(GameObject gameObject, string key)
    {
        this.gameObject = gameObject;
        this.key = key;
    }
}
