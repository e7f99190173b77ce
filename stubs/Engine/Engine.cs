// Stand-in for the Unity engine's player loop and scene loading. The engine is not rebuilt: this
// runs the scripts' Awake, Start, FixedUpdate and Update, their coroutines, deferred Destroy and
// scene switches, and takes the host's touches. The host (example/) registers a builder for each
// scene, since no scene files are written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal int frame, fixedStep;
        internal float until;
    }

    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(float at, Action action)> timers = new List<(float, Action)>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> receivers = new Dictionary<(Type, string, Type), MethodInfo>();
        static string sceneToLoad;
        static int frameCount, fixedSteps;
        static float fixedTime;

        /// <summary>Every line that the game printed (logs, sounds, adverts, shares, URLs).</summary>
        public static readonly List<string> Printed = new List<string>();
        public static string ActiveScene { get; private set; }

        public static void RegisterScene(string name, Action build) => builders[name] = build;
        internal static void LoadScene(string name) => sceneToLoad = name;

        /// <summary>Runs the given seconds of frames of the steady frame time.</summary>
        public static void Run(float seconds, float frameTime = 0.02f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += frameTime) Frame(frameTime);
        }

        public static void Frame(float frameTime)
        {
            // While a web request is in flight, a frame takes its real time.
            if (WWW.InFlight > 0) System.Threading.Thread.Sleep((int)(frameTime * 1000));
            frameCount++;
            Time.time += frameTime;
            Time.deltaTime = frameTime;
            foreach (var b in Behaviours()) AwakeOne(b);
            foreach (var b in Behaviours().Where(b => !b.started && b.enabled))
            {
                b.started = true;
                // Start is called as a plain method and its return value is dropped, so the body
                // of an IEnumerator Start never runs here, while Unity runs it as a coroutine.
                Call(b, "Start");
            }
            for (fixedTime += frameTime; fixedTime >= Time.fixedDeltaTime - 1e-5f; fixedTime -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                fixedSteps++;
                foreach (var b in Behaviours().Where(b => b.started && b.enabled)) Call(b, "FixedUpdate");
                Resume(r => r.waitFor is WaitForFixedUpdate && fixedSteps > r.fixedStep);
                Time.deltaTime = frameTime;
            }
            foreach (var b in Behaviours().Where(b => b.started && b.enabled)) Call(b, "Update");
            // Here a coroutine resumes only after yielding null, WaitForSeconds, WWW,
            // WaitForFixedUpdate or WaitForEndOfFrame; one that yields another Coroutine never
            // resumes, whereas Unity resumes it once that coroutine finishes.
            Resume(r => r.waitFor == null ? frameCount > r.frame
                : r.waitFor is WaitForSeconds ? Time.time >= r.until - 1e-4f
                : r.waitFor is WWW web && web.isDone);
            foreach (var timer in timers.Where(t => Time.time >= t.at - 1e-4f).ToList())
            {
                timers.Remove(timer);
                Guard(timer.action);
            }
            Resume(r => r.waitFor is WaitForEndOfFrame);
            Input.touch = null;
            foreach (var g in doomed.ToList()) Remove(g);
            doomed.Clear();
            if (sceneToLoad != null) SwitchScene();
        }

        static void SwitchScene()
        {
            string name = sceneToLoad;
            sceneToLoad = null;
            foreach (var root in roots.Where(r => !kept.Contains(r)).ToList()) Remove(root);
            ActiveScene = name;
            builders[name]();
        }

        /// <summary>Ends everything, kept objects too, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var root in roots.ToList()) Remove(root);
            kept.Clear(); doomed.Clear(); routines.Clear(); timers.Clear(); Printed.Clear();
            sceneToLoad = null;
            ActiveScene = null;
            Input.touch = null;
        }

        public static void Touch(TouchPhase phase, Vector2 position) => Input.touch = new Touch { phase = phase, position = position };

        internal static void After(float seconds, Action action) => timers.Add((Time.time + seconds, action));

        static void Remove(GameObject g)
        {
            if (g.destroyed) return;
            if (g.transform.parentTransform != null) g.transform.parentTransform.children.Remove(g.transform);
            roots.Remove(g);
            kept.Remove(g);
            foreach (var o in Tree(g, false).ToList())
            {
                o.destroyed = true;
                foreach (var c in o.components) c.destroyed = true;
            }
        }

        /// <summary>The object and its descendants, in drawing order.</summary>
        internal static IEnumerable<GameObject> Tree(GameObject g, bool activeOnly)
        {
            if (activeOnly && !g.active) yield break;
            yield return g;
            foreach (var child in g.transform.children.ToList())
                foreach (var o in Tree(child.gameObject, activeOnly)) yield return o;
        }

        /// <summary>The active objects of the loaded scene and those that DontDestroyOnLoad keeps.</summary>
        public static IEnumerable<GameObject> Objects() => roots.ToList().SelectMany(r => Tree(r, true));

        static List<MonoBehaviour> Behaviours() => Behaviours(Objects());
        static List<MonoBehaviour> Behaviours(IEnumerable<GameObject> objects) => objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        internal static void AwakeTree(GameObject g)
        {
            foreach (var b in Behaviours(Tree(g, true))) AwakeOne(b);
        }

        static void AwakeOne(MonoBehaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            Call(b, "Awake");
        }

        static void Call(MonoBehaviour b, string method)
        {
            MethodInfo info = Receiver(b.GetType(), method, null);
            if (info != null && info.GetParameters().Length == 0 && !b.destroyed) Invoke(b, info, null);
        }

        /// <summary>The method of that name, public or private, that takes the value or nothing.</summary>
        internal static MethodInfo Receiver(Type type, string method, object value)
        {
            var key = (type, method, value?.GetType());
            if (receivers.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                var named = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == method).ToList();
                found = named.FirstOrDefault(m => m.GetParameters().Length == 1 && (value == null
                        ? !m.GetParameters()[0].ParameterType.IsValueType
                        : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                    ?? named.FirstOrDefault(m => m.GetParameters().Length == 0);
            }
            return receivers[key] = found;
        }

        /// <summary>A script's exception is logged, and the loop goes on.</summary>
        internal static void Invoke(object target, MethodInfo info, object[] args)
        {
            Guard(() =>
            {
                try { info.Invoke(target, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            });
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Coroutine { owner = owner, routine = routine };
            routines.Add(r);
            Step(r);
            return r;
        }

        static void Step(Coroutine r)
        {
            bool more = false;
            Guard(() => more = r.routine.MoveNext());
            if (!more) { routines.Remove(r); return; }
            r.waitFor = r.routine.Current;
            r.frame = frameCount;
            r.fixedStep = fixedSteps;
            if (r.waitFor is WaitForSeconds wait) r.until = Time.time + wait.seconds;
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var r in routines.ToList())
            {
                if (!routines.Contains(r)) continue;
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) { routines.Remove(r); continue; }
                if (ready(r)) Step(r);
            }
        }
    }
}
