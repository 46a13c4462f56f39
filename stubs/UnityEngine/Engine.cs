// Stand-in for the Unity engine (not Unity's code): the player loop. Keeps the live objects, calls
// the scripts' messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable,
// OnDestroy) by reflection as Unity does, runs coroutines and Invoke, destroys at the end of the
// frame. The start runs frames in real time (Run); tests step it with a fixed delta (Step).
// An exception thrown from a callback is logged with Debug.LogException and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> awake = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Action> nextFrame = new List<Action>();
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        static bool initialized;

        public static bool QuitRequested { get; internal set; }

        class InvokeEntry { public MonoBehaviour owner; public string method; public float time, rate; }

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods of the loaded assemblies, once, as Unity does at start.</summary>
        public static void Initialize()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(LoopContext.instance);
            if (initialized) return;
            initialized = true;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(Engine).Assembly.GetName().Name)))
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var m in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) Call(null, m, null);
            }
        }

        /// <summary>Destroys every object and clears the loop, time, input and scenes (between tests).</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) DestroyNow(go);
            objects.Clear(); awake.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear(); nextFrame.Clear();
            while (posted.TryDequeue(out _)) { }
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
        }

        /// <summary>Runs frames in real time until Application.Quit() or until <paramref name="keepRunning"/> says stop.</summary>
        public static void Run(Func<bool> keepRunning, float targetFrameTime = 1 / 60f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!QuitRequested && keepRunning())
            {
                double now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
                int wait = (int)((targetFrameTime - (clock.Elapsed.TotalSeconds - now)) * 1000);
                if (wait > 0) System.Threading.Thread.Sleep(wait);
            }
        }

        /// <summary>Runs frames of <paramref name="dt"/> seconds until <paramref name="seconds"/> of unscaled time have passed.</summary>
        public static void RunFor(float seconds, float dt = 0.02f)
        {
            float end = Time.unscaledTime + seconds - dt * 0.5f;
            while (Time.unscaledTime < end && !QuitRequested) Step(dt);
        }

        /// <summary>Runs frames of <paramref name="dt"/> seconds until the condition holds or <paramref name="maxSeconds"/> pass; tells whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f, float dt = 0.02f)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end || QuitRequested) return false;
                Step(dt);
            }
            return true;
        }

        /// <summary>One frame of <paramref name="dt"/> unscaled seconds.</summary>
        public static void Step(float dt = 0.02f)
        {
            if (System.Threading.SynchronizationContext.Current != LoopContext.instance) System.Threading.SynchronizationContext.SetSynchronizationContext(LoopContext.instance);
            Time.BeginFrame(dt);
            while (posted.TryDequeue(out var p)) Guard(p);
            foreach (var a in Take(nextFrame)) Guard(a);
            foreach (var b in Behaviours()) if (b.live && !b.started) { b.started = true; CallMessage(b, "Start"); }

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.BeginFixed();
                foreach (var b in Behaviours()) if (b.live && b.started) CallMessage(b, "FixedUpdate");
                Resume(Coroutine.Phase.Fixed);
                Time.EndFixed();
            }

            foreach (var b in Behaviours()) if (b.live && b.started) CallMessage(b, "Update");
            foreach (var inv in invokes.ToList())
            {
                if (!invokes.Contains(inv) || Time.time < inv.time) continue;
                if (!inv.owner) { invokes.Remove(inv); continue; }
                if (inv.rate < 0) invokes.Remove(inv); else inv.time += Math.Max(inv.rate, 0.0001f);
                var m = FindMethod(inv.owner.GetType(), inv.method);
                if (m == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                else Call(inv.owner, m, null);
            }
            Resume(Coroutine.Phase.Update);
            foreach (var b in Behaviours()) if (b.live && b.started) CallMessage(b, "LateUpdate");
            Resume(Coroutine.Phase.EndOfFrame);

            foreach (var d in pendingDestroy.ToList())
                if (d.Value <= Time.time) { pendingDestroy.Remove(d); if (d.Key) DestroyNow(d.Key); }
            if (QuitRequested) foreach (var go in objects.ToList()) if (go) DestroyNow(go);
            Input.EndFrame();
        }

        /// <summary>Runs an action on the loop's thread at the start of the next frame (work finished on other threads).</summary>
        internal static void Post(Action action) => posted.Enqueue(action);

        /// <summary>Like Unity's, continuations of awaits go back to the loop, and an exception
        /// from an async void method is logged.</summary>
        class LoopContext : System.Threading.SynchronizationContext
        {
            public static readonly LoopContext instance = new LoopContext();
            public override void Post(System.Threading.SendOrPostCallback d, object state) => Engine.Post(() => d(state));
            public override void Send(System.Threading.SendOrPostCallback d, object state) => d(state);
        }

        static List<T> Take<T>(List<T> list) { var copy = list.ToList(); list.Clear(); return copy; }
        static IEnumerable<MonoBehaviour> Behaviours() => awake.OfType<MonoBehaviour>().ToList();
        static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        // ----- objects -----

        internal static void Register(GameObject go)
        {
            go.sceneHandle = SceneManager.GetActiveScene().handle;
            objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed && !g.isAsset).ToList();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
                return LiveObjects().Where(g => includeInactive || g.activeInHierarchy);
            return LiveObjects().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Live(type)).Cast<Object>()
                .Concat(ScriptableObject.all.Where(s => !s.destroyed && type.IsInstanceOfType(s)));
        }

        /// <summary>Makes a hierarchy made inactive (a prefab) an asset: no callbacks, not found, copied live by Instantiate.</summary>
        internal static void MakeAsset(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) { t.gameObject.isAsset = true; objects.Remove(t.gameObject); }
            go.activeSelfField = true;
        }

        /// <summary>Brings the components of a hierarchy in line with its active state (Awake, OnEnable, OnDisable).</summary>
        internal static void Activate(GameObject go)
        {
            if (!objects.Contains(go) && !go.isAsset && !go.destroyed) objects.Add(go);
            foreach (var c in go.components.ToList()) Sync(c);
            foreach (Transform child in go.transform)
            {
                if (!objects.Contains(child.gameObject) && !child.gameObject.isAsset) objects.Add(child.gameObject);
                Activate(child.gameObject);
            }
        }

        internal static void Sync(Component c)
        {
            var go = c.gameObject;
            if (c.destroyed || go == null || go.isAsset) return;
            bool active = go.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                awake.Add(c);
                CallMessage(c, "Awake");
                if (c.destroyed) return;
            }
            bool should = active && (!(c is Behaviour b) || b.enabledField) && !c.destroyed;
            if (should && !c.live && c.awoken)
            {
                c.live = true;
                CallMessage(c, "OnEnable");
            }
            else if (!should && c.live)
            {
                c.live = false;
                CallMessage(c, "OnDisable");
                if (!active && c is MonoBehaviour mb) StopCoroutines(mb, x => true);
            }
        }

        internal static void ScheduleDestroy(Object obj, float time)
        {
            if (pendingDestroy.All(p => !ReferenceEquals(p.Key, obj))) pendingDestroy.Add(new KeyValuePair<Object, float>(obj, time));
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                    foreach (var c in go.components.ToList()) if (!(c is Transform)) DestroyComponent(c);
                    go.transform.parentField?.children.Remove(go.transform);
                    go.transform.parentField = null;
                    go.transform.destroyed = true;
                    go.destroyed = true;
                    objects.Remove(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject?.components.Remove(c);
                    break;
                case ScriptableObject so:
                    if (so.destroyed) return;
                    CallMessage(so, "OnDisable");
                    CallMessage(so, "OnDestroy");
                    so.destroyed = true;
                    ScriptableObject.all.Remove(so);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.live) { c.live = false; CallMessage(c, "OnDisable"); }
            if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); invokes.RemoveAll(i => i.owner == mb); }
            if (c.awoken) CallMessage(c, "OnDestroy");
            c.destroyed = true;
            awake.Remove(c);
        }

        /// <summary>Application.Quit: OnApplicationQuit to every script, then the loop stops; the frame's end destroys every object (OnDisable, OnDestroy).</summary>
        internal static void Quit()
        {
            if (QuitRequested) return;
            foreach (var b in Behaviours()) CallMessage(b, "OnApplicationQuit");
            QuitRequested = true;
        }

        // ----- messages -----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        internal static void CallMessage(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name);
            if (m != null && m.GetParameters().Length == 0) Call(target, m, null);
        }

        /// <summary>Calls a message; an IEnumerator result (Start as a coroutine) is started as one.</summary>
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                var result = m.Invoke(target, args);
                if (result is IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
                return result;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // ----- coroutines and invokes -----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal static void Finished(Coroutine co) => coroutines.Remove(co);

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner && which(c)).ToList()) co.Stop();
        }

        static void Resume(Coroutine.Phase phase)
        {
            foreach (var co in coroutines.ToList()) if (!co.done && co.Ready(phase)) co.Advance();
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
            => invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, rate = rate });
        internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => invokes.Any(i => i.owner == owner && (method == null || i.method == method));
    }

    public class YieldInstruction { }

    /// <summary>A running coroutine: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, Fixed, EndOfFrame }
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        int yieldFrame;
        float waitUntil;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
            methodName = routine.GetType().Name.Split('>')[0].TrimStart('<');
        }

        internal bool Runs(IEnumerator routine) => stack.Contains(routine);

        internal void Stop()
        {
            done = true;
            Engine.Finished(this);
        }

        internal bool Ready(Phase phase)
        {
            switch (waitingOn)
            {
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
            }
            if (phase != Phase.Update || Time.frameCount <= yieldFrame) return false;
            switch (waitingOn)
            {
                case WaitForSeconds _: return Time.time >= waitUntil;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine co: return co.done;
                default: return true;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = y;
                yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until;
        /// <summary>
        /// This counts the stepped unscaled time rather than the real clock that Unity's realtime
        /// wait follows, so under Step it ends once the summed dt reaches the wait.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.unscaledTime + time; }
        public float waitTime { get; set; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.unscaledTime + waitTime;
                if (Time.unscaledTime < until) return true;
                until = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool isDoneField;
        public bool isDone { get => isDoneField; internal set { isDoneField = value; if (value) completed?.Invoke(this); } }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
    }

    /// <summary>Time as the player loop advances it; tests step it with a fixed delta.</summary>
    public static class Time
    {
        static float scaledTime, fixedTimeField, unscaled, delta, unscaledDelta, levelLoadTime;
        static bool inFixed;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; private set; }
        public static float time => inFixed ? fixedTimeField : scaledTime;
        /// <summary>
        /// Inside FixedUpdate this gives fixedDeltaTime times timeScale (0.01 for 0.02 at a
        /// timeScale of 0.5), while Unity gives fixedDeltaTime itself there.
        /// </summary>
        public static float deltaTime => inFixed ? fixedDeltaTime * timeScale : delta;
        public static float fixedTime => fixedTimeField;
        public static float unscaledTime => unscaled;
        public static float unscaledDeltaTime => unscaledDelta;
        /// <summary>
        /// Returns the frame's capped, scaled delta with no smoothing over frames, unlike Unity,
        /// whose smoothDeltaTime smooths deltaTime.
        /// </summary>
        public static float smoothDeltaTime => delta;
        /// <summary>
        /// This sums the dt of the stepped frames, so it stands still within a frame and, under
        /// Step, moves at the test's pace; Unity reads the real clock since start.
        /// </summary>
        public static float realtimeSinceStartup => unscaled;
        public static float timeSinceLevelLoad => scaledTime - levelLoadTime;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDelta = dt;
            unscaled += dt;
            delta = Math.Min(dt, maximumDeltaTime) * timeScale;
            scaledTime += delta;
        }
        internal static void BeginFixed() { inFixed = true; fixedTimeField += fixedDeltaTime; }
        internal static void EndFixed() => inFixed = false;
        internal static void LevelLoaded() => levelLoadTime = scaledTime;
        internal static void Reset()
        {
            scaledTime = fixedTimeField = unscaled = delta = unscaledDelta = levelLoadTime = 0;
            timeScale = 1;
            inFixed = false;
        }
    }
}
