// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, Transform and the
// serialization attributes): a scene of plain objects whose MonoBehaviours the frame loop (EngineLoop) drives.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    // "partial @": shared/scaffold/filter.py must not see these two (it would leave their scaffold twins' attribute lines behind)
    public sealed partial class @SerializeFieldAttribute : Attribute { }
    public sealed partial class @HideInInspectorAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponentAttribute : Attribute
    {
        public readonly Type[] types;
        public RequireComponentAttribute(params Type[] types) { this.types = types; }
    }

    public class Object
    {
        string objName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject.name : objName; }
            set { if (this is Component c) c.gameObject.name = value; else objName = value; }
        }

        static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        // Unity's equality: a destroyed object equals null
        public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !Dead(o); }
        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true); }

        // destroyed at the end of the frame (or t seconds later), as in Unity
        public static void Destroy(Object obj, float t = 0f) { if (obj) EngineLoop.destroys.Add((obj, Time.time + t)); }
        public static void DestroyImmediate(Object obj) { Life.DestroyNow(obj); }
        // no scene is ever unloaded here
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { var a = FindObjectsOfType(type); return a.Length > 0 ? a[0] : null; }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.scene)
                if (go.activeInHierarchy)
                {
                    if (type.IsInstanceOfType(go)) found.Add(go);
                    foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
                }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool asset, active = true;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            if (!asset) scene.Add(this);
            AddInert(typeof(Transform));
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        // in the scene and active: its behaviours wake and run
        internal bool Live { get { return !asset && !destroyed && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (value == active || destroyed) return;
            bool was = Live;
            active = value;
            if (was != Live) { if (was) Life.Deactivate(this); else Life.Activate(this); }
        }

        // adds a component (and those it requires) without waking it
        internal Component AddInert(Type type)
        {
            foreach (RequireComponentAttribute r in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
                foreach (Type t in r.types) if (t != null && GetComponent(t) == null) AddInert(t);
            return Attach(type);
        }
        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb && !asset) EngineLoop.behaviours.Add(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            int n = components.Count;
            Component c = AddInert(type);
            if (Live) for (int i = n; i < components.Count; i++) Life.Wake(components[i]);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.Find(c => type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray(); }

        // the object itself first, active or not; then its children, active ones unless includeInactive
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T c = GetComponent<T>();
            if (c != null) return c;
            foreach (Transform child in transform.children)
            {
                T[] all = child.gameObject.GetComponentsInChildren<T>(includeInactive);
                if (all.Length > 0) return all[0];
            }
            return default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components) if (c is T t) list.Add(t);
            foreach (Transform child in transform.children) child.gameObject.Collect(list, includeInactive);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null && t.gameObject.activeInHierarchy) return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Life.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool got = false;
            foreach (Transform t in GetComponentsInChildren<Transform>()) got |= Life.Send(t.gameObject, methodName, value);
            if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        // an active scene object by name, or by path from a root ("a/b")
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in scene)
                if (go.name == parts[0] && go.activeInHierarchy && (parts.Length == 1 || go.transform.parent == null))
                {
                    Transform t = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.BroadcastMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool on = true;
        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value || destroyed) return;
                on = value;
                if (this is MonoBehaviour mb && go.Live && mb.awoken) Life.SetEnabled(mb, value);
            }
        }
        public bool isActiveAndEnabled { get { return on && go.Live; } }
    }

    public class ScriptableObject : Object { }

    // positions, rotations and scales are plain values; the world position follows the parents' positions and
    // scales (a parent's rotation is not applied to its children)
    public sealed class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get { return parentT; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Vector3 lossyScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }
        public Vector3 position
        {
            get { return TransformParent(localPosition); }
            set { localPosition = parentT == null ? value : Vector3.Unscale(value - parentT.position, parentT.lossyScale); }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } }
        Vector3 TransformParent(Vector3 p) { return parentT == null ? p : parentT.TransformPoint(p); }
        public Vector3 TransformPoint(Vector3 p) { return TransformParent(localPosition) + Vector3.Scale(lossyScale, p); }
        public void Translate(Vector3 translation) { position += rotation * translation; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = gameObject.Live;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = p == null ? scale : Vector3.Unscale(scale, p.lossyScale);
            }
            bool now = gameObject.Live;
            if (was != now) { if (was) Life.Deactivate(gameObject); else Life.Activate(gameObject); }
        }

        // a direct child by name, or a path of names ("a/b")
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }
}
