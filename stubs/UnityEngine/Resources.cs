// Stand-in for Unity's Resources (prefabs and assets built from the game's classes, no data files) and PlayerPrefs
// (kept in a JSON file under Application.persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> named = new Dictionary<string, Type>();

        // For the host: the asset at a path (or with a name) whose class has another name: a component type makes a
        // prefab holding that component (e.g. "StartPage" -> StartPageRoot), another type an asset of that type.
        // ("Particles/*" names every prefab of a folder)
        public static void NameComponent(string name, Type type) { named[name] = type; }

        // For the host: parts of a prefab that no field of its class names: components on its root or on a child (found or added)
        public static void AddPart(string path, string child, params Type[] types)
        {
            GameObject go = Load<GameObject>(path);
            if (child != null)
                foreach (string part in child.Split('/'))
                {
                    Transform c = go.transform.Find(part);
                    if (c == null) (c = new GameObject(part, true).transform).SetParent(go.transform, false);
                    go = c.gameObject;
                }
            foreach (Type t in types) if (go.GetComponent(t) == null) Build(go, t, new List<Type>());
        }

        // For the host: a prefab's array or list field ("field" or "child/field") holding count elements (the builder gives it one)
        public static void AddElements(string path, string field, int count) { AddElements(path, field, count, null); }

        // For the host: an array field whose elements are of subclasses (tab views): one of each, on a child named after it
        public static void AddElements(string path, string field, params Type[] types) { AddElements(path, field, types.Length, types); }

        static void AddElements(string path, string field, int count, Type[] types)
        {
            GameObject go = Load<GameObject>(path);
            int slash = field.LastIndexOf('/');
            if (slash >= 0)
            {
                go = go.transform.Find(field.Substring(0, slash)).gameObject;
                field = field.Substring(slash + 1);
            }
            foreach (Component c in go.components.ToArray())
            {
                FieldInfo f = c.GetType().GetField(field);
                if (f == null) continue;
                Type e = Serial.Element(f.FieldType);
                var list = new List<Object>((IEnumerable<Object>)f.GetValue(c));
                if (types != null)
                {
                    foreach (Object o in list) Object.DestroyImmediate(o is Component oc ? oc.gameObject : o);
                    list.Clear();
                }
                while (list.Count < count)
                {
                    Type t = types != null ? types[list.Count] : e;
                    var child = new GameObject(types != null ? t.Name : field, true);
                    child.transform.SetParent(c.transform, false);
                    list.Add(t == typeof(GameObject) ? child : t == typeof(Transform) ? child.transform : (Object)Build(child, t, new List<Type>()));
                }
                f.SetValue(c, Serial.Copy(list, f.FieldType, null, 0));
            }
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        // Built the first time, then cached. A prefab is a GameObject named after the path's last part holding the
        // component of that name; it is an asset: nothing of it wakes until a copy is instantiated.
        static Object Load(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Type kind = named.TryGetValue(path, out Type k) || named.TryGetValue(name, out k)
                || named.TryGetValue(path.Substring(0, path.Length - name.Length) + "*", out k) ? k : ClassNamed(name);
            bool component = typeof(Component).IsAssignableFrom(type);
            bool prefab = component || type == typeof(GameObject) || type == typeof(Object) && (kind == null || typeof(Component).IsAssignableFrom(kind));
            Type asset = type == typeof(Object) && kind != null ? kind : type;
            string key = prefab ? path : path + "|" + asset;
            if (!loaded.TryGetValue(key, out Object o))
            {
                if (!prefab)
                {
                    o = (Object)Serial.New(asset);
                    o.name = name;
                    Serial.Fill(o, o, null, 0);
                }
                else
                {
                    var go = new GameObject(name, true);
                    Type root = kind != null && typeof(Component).IsAssignableFrom(kind) ? kind : component && !type.IsAbstract ? type : null;
                    if (root != null) Build(go, root, new List<Type>());
                    o = go;
                }
                loaded[key] = o;
            }
            return component ? ((GameObject)o).GetComponent(type) : o;
        }

        static Type ClassNamed(string name)
        {
            string engine = typeof(Component).Assembly.GetName().Name;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a != typeof(Component).Assembly && !Array.Exists(a.GetReferencedAssemblies(), n => n.Name == engine)) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters) return t;
            }
            return null;
        }

        // the component, and for each serialized reference field a child named after the field holding what it refers to
        static Component Build(GameObject go, Type type, List<Type> path)
        {
            int n = go.components.Count;
            Component c = go.AddInert(type);
            path = new List<Type>(path) { type };
            for (int i = n; i < go.components.Count; i++)
            {
                Component added = go.components[i];
                foreach (FieldInfo f in Serial.Fields(added.GetType()))
                {
                    Type e = Serial.Element(f.FieldType) ?? f.FieldType;
                    object v = f.GetValue(added);
                    // a list its class starts filled (e.g. "= new List<Troop>()") is runtime state: kept as it is
                    if ((e == typeof(GameObject) || typeof(Component).IsAssignableFrom(e)) && !e.IsAbstract && !path.Contains(e) && (e == f.FieldType || v == null)
                        && e != typeof(Component) && e != typeof(Behaviour) && e != typeof(MonoBehaviour))
                    {
                        var child = new GameObject(f.Name, true);
                        child.transform.SetParent(added.transform, false);
                        Object one = e == typeof(GameObject) ? child : e == typeof(Transform) ? child.transform : (Object)Build(child, e, path);
                        v = one;
                        if (e != f.FieldType) v = new List<Object> { one };
                    }
                    f.SetValue(added, Serial.Copy(v, f.FieldType, null, 0));
                }
            }
            return c;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var p in new List<KeyValuePair<string, Object>>(loaded)) if (ReferenceEquals(p.Value, assetToUnload)) loaded.Remove(p.Key);
        }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, object> All
        {
            get
            {
                if (prefs == null)
                    prefs = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
                return prefs;
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(All));
        }
        static void Set(string key, object value) { All[key] = value; Save(); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return All.TryGetValue(key, out object v) && (v is int || v is long) ? Convert.ToInt32(v) : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return All.TryGetValue(key, out object v) && (v is float || v is double) ? Convert.ToSingle(v) : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return All.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return All.ContainsKey(key); }
        public static void DeleteKey(string key) { if (All.Remove(key)) Save(); }
        public static void DeleteAll() { All.Clear(); Save(); }
    }
}
