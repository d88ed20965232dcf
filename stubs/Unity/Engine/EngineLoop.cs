// Stand-in for Unity's player loop: lifecycle calls, frames, coroutines, posted work and deferred destroys.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = EngineLoop.FrameTime;
        /// <summary>
        /// There is no time scale in this stub, so scaled and unscaled frame times are always equal
        /// and WaitForSeconds counts real seconds; in Unity, Time.timeScale separates them.
        /// </summary>
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static int frameCount { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator Root;
        internal string MethodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, endOfFrame;
        internal int yieldFrame;
        internal float waitUntil;
        internal Coroutine waitCoroutine;
        internal CustomYieldInstruction waitCustom;

        internal bool Ready()
        {
            if (endOfFrame || Time.frameCount <= yieldFrame || Time.time < waitUntil) return false;
            if (waitCoroutine != null && !waitCoroutine.done) return false;
            return waitCustom == null || !waitCustom.keepWaiting;
        }

        // Runs the routine until it yields something to wait for, or ends.
        internal void Step()
        {
            waitCoroutine = null;
            waitCustom = null;
            endOfFrame = false;
            waitUntil = 0;
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                IEnumerator e = stack.Peek();
                if (!e.MoveNext()) { stack.Pop(); continue; }
                object cur = e.Current;
                yieldFrame = Time.frameCount;
                switch (cur)
                {
                    case WaitForSeconds w: waitUntil = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: endOfFrame = true; return;
                    case Coroutine c: if (c.done) continue; waitCoroutine = c; return;
                    case CustomYieldInstruction y: waitCustom = y; return;
                    case IEnumerator inner: stack.Push(inner); continue;
                    default: return;
                }
            }
        }
    }

    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<GameObject> prefabs = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly ConcurrentQueue<Action> posts = new ConcurrentQueue<Action>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly LoopContext context = new LoopContext();
        static Thread loopThread;
        static readonly Stopwatch frameClock = new Stopwatch();
        static int suspended;

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { posts.Enqueue(() => d(state)); }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == loopThread) { d(state); return; }
                using (var finished = new ManualResetEventSlim())
                {
                    Exception error = null;
                    posts.Enqueue(() => { try { d(state); } catch (Exception e) { error = e; } finally { finished.Set(); } });
                    finished.Wait();
                    if (error != null) throw error;
                }
            }

            public override SynchronizationContext CreateCopy() { return this; }
        }

        internal static bool OnLoopThread { get { return loopThread == null || Thread.CurrentThread == loopThread; } }

        // Makes the calling thread the loop thread (the one whose context async continuations return to).
        static void Install()
        {
            loopThread = Thread.CurrentThread;
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Installs the loop on this thread and runs the scripts' [RuntimeInitializeOnLoadMethod] methods meant for before the scene loads.</summary>
        public static void Init(Assembly scripts)
        {
            Install();
            foreach (Type t in scripts.GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    // Methods of other load types are not invoked here, whereas Unity runs each
                    // load type at its own point in startup.
                    if (a != null && a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad && m.GetParameters().Length == 0) Guard(() => m.Invoke(null, null));
                }
        }

        /// <summary>
        /// Loads a scene like Unity: build() creates the objects with no Awake/OnEnable yet, FillScene() fills
        /// the unassigned fields, then every active behaviour gets Awake and OnEnable.
        /// </summary>
        public static void LoadScene(Action build)
        {
            Install();
            suspended++;
            try { build(); FillScene(); }
            finally { suspended--; }
            foreach (GameObject root in roots.ToArray()) WakeTree(root);
        }

        public static void FillScene() { SceneFill.Run(); }

        public static IEnumerable<GameObject> AllObjects
        {
            get
            {
                var list = new List<GameObject>();
                foreach (GameObject r in roots.ToArray()) if (!r.destroyed) AddTree(r, list);
                return list;
            }
        }

        internal static void AddTree(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (Transform c in g.tr.children.ToArray()) AddTree(c.gameObject, into);
        }

        /// <summary>Runs a on the loop thread at the next frame (safe from any thread).</summary>
        public static void Post(Action a) { posts.Enqueue(a); }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Tick(); }

        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            do { Tick(); } while (Time.time < end);
        }

        /// <summary>One frame: posted work, Start, FixedUpdate/Update, coroutines, LateUpdate, end of frame, destroys.</summary>
        public static void Tick()
        {
            Install();
            int n = posts.Count;
            for (int i = 0; i < n && posts.TryDequeue(out Action a); i++) Guard(a);

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                object r = Call(mb, "Start");
                if (r is IEnumerator routine && mb.isActiveAndEnabled) StartCoroutine(mb, routine, "Start");
            }
            // FixedUpdate runs exactly once each frame, just before Update, unlike Unity, where it
            // runs zero or more times a frame to keep a fixed timestep.
            Phase("FixedUpdate");
            Phase("Update");

            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!Runs(c)) { c.done = true; continue; }
                if (c.Ready()) Step(c);
            }

            Phase("LateUpdate");

            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || !c.endOfFrame) continue;
                if (!Runs(c)) { c.done = true; continue; }
                Step(c);
            }
            coroutines.RemoveAll(c => c.done);

            float now = Time.time;
            foreach (var p in pendingDestroy.ToArray())
                if (p.Value <= now) { pendingDestroy.Remove(p); DestroyNow(p.Key); }
            behaviours.RemoveAll(b => b.destroyed);

            // As in Unity, game time is the real time since the first frame; frames are paced at 60 a second
            Time.frameCount++;
            if (!frameClock.IsRunning) frameClock.Start();
            double early = Time.time + FrameTime - frameClock.Elapsed.TotalSeconds;
            if (early > 0) Thread.Sleep(TimeSpan.FromSeconds(early));
            float elapsed = (float)frameClock.Elapsed.TotalSeconds;
            // deltaTime is the whole real time the frame took, with no cap, so a two-second stall
            // gives a deltaTime of 2; Unity caps it at Time.maximumDeltaTime.
            Time.deltaTime = elapsed - Time.time;
            Time.time = elapsed;
        }

        /// <summary>
        /// Quits like Unity: Application.wantsToQuit is asked; then every behaviour gets OnApplicationQuit and
        /// every object is destroyed (OnDisable, OnDestroy). Returns false when a handler refused.
        /// </summary>
        public static bool Quit()
        {
            Install();
            bool ok = false;
            Guard(() => ok = Application.AskQuit());
            if (!ok) return false;
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awoken) Call(mb, "OnApplicationQuit");
            foreach (GameObject g in roots.ToArray()) DestroyNow(g);
            return true;
        }

        static void Phase(string name)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Call(mb, name);
        }

        static bool Runs(Coroutine c) { return !c.owner.destroyed && c.owner.gameObject.activeInHierarchy; }

        static void Step(Coroutine c)
        {
            try { c.Step(); }
            catch (Exception e) { c.done = true; Debug.LogException(e); }
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            lock (methods)
            {
                if (methods.TryGetValue(key, out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = found;
                return found;
            }
        }

        // Calls a parameterless message method by name; an exception is logged and the loop goes on.
        static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        // ---- lifecycle ----

        internal static void Added(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            if (suspended == 0 && mb.gameObject.activeInHierarchy) Wake(mb);
        }

        internal static void Registered(MonoBehaviour mb) { behaviours.Add(mb); }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (!mb.destroyed && mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            Call(mb, "OnDisable");
        }

        static void WakeTree(GameObject g)
        {
            if (g.destroyed || !g.activeInHierarchy) return;
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour mb && g.activeInHierarchy) Wake(mb);
            foreach (Transform t in g.tr.children.ToArray()) WakeTree(t.gameObject);
        }

        static void SleepTree(GameObject g)
        {
            if (g.activeInHierarchy) return;
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    Sleep(mb);
                    StopCoroutines(mb, x => true);
                }
            foreach (Transform t in g.tr.children.ToArray()) SleepTree(t.gameObject);
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (suspended > 0 || g.destroyed) return;
            bool now = g.activeInHierarchy;
            if (now == was) return;
            if (now) WakeTree(g); else SleepTree(g);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (suspended > 0 || mb.gameObject == null || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb); else Sleep(mb);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mb.destroyed || !mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, Root = routine, MethodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)mb && !c.done && which(c)) c.done = true;
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object o, float delay)
        {
            if (Object.IsDead(o)) return;
            pendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsDead(o)) return;
            if (o is GameObject g)
            {
                var all = new List<GameObject>();
                AddTree(g, all);
                foreach (GameObject x in all)
                    foreach (Component c in x.components.ToArray())
                        if (c is MonoBehaviour mb) Sleep(mb);
                foreach (GameObject x in all)
                    foreach (Component c in x.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                if (g.tr.parentTransform != null) g.tr.parentTransform.children.Remove(g.tr);
                roots.Remove(g);
                foreach (GameObject x in all)
                {
                    foreach (Component c in x.components)
                    {
                        c.destroyed = true;
                        if (c is MonoBehaviour mb) StopCoroutines(mb, y => true);
                    }
                    x.destroyed = true;
                }
            }
            else if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
            }
            else if (o is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    Sleep(mb);
                    if (mb.awoken) Call(mb, "OnDestroy");
                    StopCoroutines(mb, y => true);
                }
                comp.gameObject?.components.Remove(comp);
                comp.destroyed = true;
            }
            else o.destroyed = true;
        }

        /// <summary>Makes a prefab: an object outside the scene (never active, no lifecycle) for Instantiate to copy.</summary>
        public static GameObject NewPrefab(string name)
        {
            var g = new GameObject(name, true);
            prefabs.Add(g);
            return g;
        }
    }
}
