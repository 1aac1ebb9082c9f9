// Stand-in for Unity's serializer as Object.Instantiate uses it: the clone of a hierarchy gets copies of the
// serialized fields, and references into the cloned hierarchy point to the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Serial
    {
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        // the fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type
        internal static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out FieldInfo[] fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute))) && Serializable(f.FieldType))
                        list.Add(f);
            return fields[type] = list.ToArray();
        }

        // the element type of an array or List<>
        internal static Type Element(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        static bool Serializable(Type t)
        {
            Type e = Element(t);
            if (e != null) return Element(e) == null && Serializable(e);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || PlainClass(t);
        }

        static bool PlainClass(Type t)
        {
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.ContainsGenericParameters && !typeof(Delegate).IsAssignableFrom(t)
                && !(t.Namespace ?? "").StartsWith("System") && !typeof(Object).IsAssignableFrom(t);
        }

        internal static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // a serialized value as Unity's serializer gives it back: null strings become "", null arrays and lists empty,
        // plain serializable classes an instance; references to objects go through map
        internal static object Copy(object v, Type t, Func<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t)) return map != null && v is Object o ? map(o) : v;
            if (t == typeof(string)) return v ?? "";
            Type e = Element(t);
            if (e != null)
            {
                var from = v as IList;
                int n = from == null ? 0 : from.Count;
                IList to = t.IsArray ? Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < n; i++)
                {
                    object x = Copy(from[i], e, map, depth);
                    if (t.IsArray) to[i] = x; else to.Add(x);
                }
                return to;
            }
            if (!PlainClass(t) || depth > 10) return v;
            object inst = New(t);
            Fill(v ?? inst, inst, map, depth + 1);
            return inst;
        }

        internal static void Fill(object from, object to, Func<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(to.GetType())) f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
        }
    }

    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool withParent)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return original.ShallowCopy();
            var map = new Dictionary<Object, Object>();
            GameObject root = Tree(src, map);
            Func<Object, Object> remap = o => map.TryGetValue(o, out Object c) ? c : o;
            foreach (KeyValuePair<Object, Object> p in map)
                if (p.Key is Component c) Serial.Fill(c, p.Value, remap, 0);
                else ((GameObject)p.Value).active = ((GameObject)p.Key).active;
            root.name = src.name + "(Clone)";
            root.active = false;
            if (withParent) root.transform.SetParent(parent, false);
            else
            {
                root.transform.localPosition = src.transform.position;
                root.transform.localRotation = src.transform.rotation;
            }
            root.SetActive(src.active);
            return map[original];
        }

        // the objects and components of the copy, inactive and not awake, with their parents set
        static GameObject Tree(GameObject o, Dictionary<Object, Object> map)
        {
            var g = new GameObject(o.name, false) { active = false, layer = o.layer };
            map[o] = g;
            map[o.transform] = g.transform;
            foreach (Component c in o.components)
                if (!(c is Transform))
                {
                    Component k = g.Attach(c.GetType());
                    if (c is Behaviour b) ((Behaviour)k).on = b.on;
                    map[c] = k;
                }
            foreach (Transform t in o.transform.children)
            {
                Transform k = Tree(t.gameObject, map).transform;
                k.parentT = g.transform;
                g.transform.children.Add(k);
            }
            return g;
        }
    }
}
