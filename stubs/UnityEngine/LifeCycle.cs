// Stand-in for Unity's player loop: MonoBehaviour (messages, coroutines, Invoke), Time, the yield instructions,
// and EngineLoop, the frame loop that the host and the tests drive (Unity's player does this part).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            EngineLoop.coroutines.Add(c);
            EngineLoop.Step(c);
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { foreach (Coroutine c in EngineLoop.coroutines) if (c.owner == this) c.done = true; }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, due = Time.now + time, rate = repeatRate });
        }
        public void CancelInvoke() { EngineLoop.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { EngineLoop.CancelInvokes(this, methodName); }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    // waits while keepWaiting is true, checked once a frame
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public virtual bool isDone { get { return done; } }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal double resumeAt;
        internal bool done;
    }

    public static class Time
    {
        internal static double now, unscaledNow, fixedNow;
        internal static float delta, smooth;
        internal static bool inFixed;
        static float scale = 1f;

        public static float time { get { return (float)now; } }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta; } }
        public static float smoothDeltaTime { get { return smooth; } }
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; internal set; }
        // the loop's own clock: the sum of the frames' unscaled steps
        public static float realtimeSinceStartup { get { return (float)unscaledNow; } }
        public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledNow += dt;
            delta = dt * scale;
            now += delta;
            smooth = frameCount == 1 ? delta : smooth * 0.8f + delta * 0.2f;
        }
    }

    // The frame loop. The host runs Run() (real time, until Application.Quit); tests run RunFrame/RunFrames.
    public static class EngineLoop
    {
        internal sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float rate;
            public bool cancelled;
        }

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        static bool quitSent;

        // One frame that lasts deltaTime seconds (unscaled): Start for new behaviours, FixedUpdate steps, Update,
        // Invoke timers, coroutines, LateUpdate, WaitForEndOfFrame coroutines, then the deferred Destroys.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            MonoBehaviour[] all = behaviours.ToArray();
            foreach (MonoBehaviour b in all)
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    Life.Call(b, "Start");
                }
            Time.inFixed = true;
            for (; Time.fixedNow + Time.fixedDeltaTime <= Time.now; Time.fixedNow += Time.fixedDeltaTime) Each(all, "FixedUpdate");
            Time.inFixed = false;
            Each(all, "Update");
            foreach (Invocation i in invokes.ToArray())
                if (!i.cancelled && Time.now >= i.due)
                {
                    if (i.rate < 0) i.cancelled = true; else i.due += i.rate;
                    if (!Life.Call(i.owner, i.method)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                }
            invokes.RemoveAll(i => i.cancelled);
            Resume(false);
            Each(all, "LateUpdate");
            Resume(true);
            foreach (var d in destroys.ToArray())
                if (d.at <= Time.time)
                {
                    destroys.Remove(d);
                    Life.DestroyNow(d.obj);
                }
            if (Application.quitting && !quitSent)
            {
                quitSent = true;
                foreach (MonoBehaviour b in behaviours.ToArray()) if (b.isActiveAndEnabled) Life.Call(b, "OnApplicationQuit");
            }
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) RunFrame(deltaTime);
        }

        // Runs frames in real time at Application.targetFrameRate (60 if unset) until Application.Quit is called.
        public static void Run()
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!Application.quitting || !quitSent)
            {
                double now = clock.Elapsed.TotalSeconds;
                RunFrame((float)(now - last));
                last = now;
                double wait = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60) - (clock.Elapsed.TotalSeconds - now);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        static void Each(MonoBehaviour[] all, string message)
        {
            foreach (MonoBehaviour b in all) if (b.started && b.isActiveAndEnabled && !b.destroyed) Life.Call(b, message);
        }

        internal static void CancelInvokes(MonoBehaviour b, string method)
        {
            foreach (Invocation i in invokes) if (i.owner == b && (method == null || i.method == method)) i.cancelled = true;
        }

        static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && Ready(c, endOfFrame)) Step(c);
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (c.wait is Coroutine o) return o.done;
            if (c.wait is AsyncOperation op) return op.isDone;
            return c.waitFrame < Time.frameCount && (!(c.wait is WaitForSeconds) || Time.now >= c.resumeAt);
        }

        // runs a coroutine up to its next yield; a yielded IEnumerator (or CustomYieldInstruction) runs nested
        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception x) { Debug.LogException(x); c.done = true; break; }
                if (c.done) break;
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator n) { c.stack.Push(n); continue; }
                if (y is Coroutine o && o.done) continue;
                c.wait = y;
                c.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.resumeAt = Time.now + w.seconds;
                return;
            }
            // a coroutine that waits for this one goes on at once
            foreach (Coroutine p in coroutines.ToArray()) if (p.wait == c && !p.done) Step(p);
        }
    }

    // how the engine calls a behaviour's messages (by name, private ones too) and wakes, disables and destroys objects
    static class Life
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo> found = new Dictionary<(Type, string), MethodInfo>();

        internal static bool Call(MonoBehaviour b, string name)
        {
            if (!found.TryGetValue((b.GetType(), name), out MethodInfo m))
            {
                for (Type t = b.GetType(); t != null && m == null; t = t.BaseType) m = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                found[(b.GetType(), name)] = m;
            }
            if (m == null) return false;
            Run(b, m, null);
            return true;
        }

        static void Run(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try
            {
                if (m.Invoke(b, args) is IEnumerator e) b.StartCoroutine(e);
            }
            catch (TargetInvocationException x) { Debug.LogException(x.InnerException); }
        }

        // SendMessage: every behaviour of an active object that has the method (no parameter, or one that takes value)
        internal static bool Send(GameObject go, string name, object value)
        {
            if (!go.Live) return false;
            bool got = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed) continue;
                MethodInfo best = null;
                int score = -1;
                for (Type t = b.GetType(); t != null && best == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(Declared))
                    {
                        if (m.Name != name) continue;
                        ParameterInfo[] ps = m.GetParameters();
                        int s = ps.Length == 0 ? 1 : ps.Length > 1 ? -1 : value == null ? (ps[0].ParameterType.IsValueType ? -1 : 0) : ps[0].ParameterType.IsInstanceOfType(value) ? 2 : -1;
                        if (s > score) { score = s; best = m; }
                    }
                if (best == null) continue;
                got = true;
                Run(b, best, best.GetParameters().Length == 1 ? new[] { value } : null);
            }
            return got;
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.on && !b.onEnabled && b.go.Live) SetEnabled(b, true);
        }

        internal static void SetEnabled(MonoBehaviour b, bool on)
        {
            b.onEnabled = on;
            Call(b, on ? "OnEnable" : "OnDisable");
        }

        // go has just become active in the scene
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) if (go.Live) Wake(c);
            foreach (Transform t in go.transform.children.ToArray()) if (t.gameObject.active && go.Live) Activate(t.gameObject);
        }

        // go has just stopped being active in the scene: OnDisable, and its coroutines end
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b)
                {
                    b.StopAllCoroutines();
                    if (b.onEnabled) SetEnabled(b, false);
                }
            foreach (Transform t in go.transform.children.ToArray()) if (t.gameObject.active) Deactivate(t.gameObject);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.Live) Deactivate(go);
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
                Kill(go);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.onEnabled) SetEnabled(b, false);
                End(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Kill(GameObject go)
        {
            foreach (Transform t in go.transform.children.ToArray()) Kill(t.gameObject);
            foreach (Component c in go.components.ToArray()) End(c);
            go.destroyed = true;
            GameObject.scene.Remove(go);
        }

        static void End(Component c)
        {
            if (c is MonoBehaviour b)
            {
                b.StopAllCoroutines();
                EngineLoop.CancelInvokes(b, null);
                EngineLoop.behaviours.Remove(b);
                if (b.awoken) Call(b, "OnDestroy");
            }
            c.destroyed = true;
        }
    }
}
