// Stand-in for the Unity engine's player loop and scene loading: a host builds a scene's objects,
// loads it (every Awake, then every Start), then steps frames on a simulated clock. Written for
// this project; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The scene and its frame loop. Everything runs on the thread that loads and steps it.
    /// </summary>
    public static class EngineHost
    {
        private sealed class FrameContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => EngineHost.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }

        private sealed class Timer
        {
            public float Remaining;
            public bool Unscaled;
            public Action Done;
        }

        private static readonly FrameContext context = new FrameContext();
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Timer> timers = new List<Timer>();
        private static readonly List<Action> nextFrame = new List<Action>();
        private static readonly Queue<Action> posted = new Queue<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static float fixedTime;

        public static bool IsLoaded { get; private set; }

        /// <summary>
        /// Set by Application.Quit; the host ends its frame loop when it sees it.
        /// </summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// True while anything the game awaits is still to come: a start, a delay, a yield, a
        /// posted continuation or a tween with an end. Endless tweens do not count.
        /// </summary>
        public static bool HasPendingWork
        {
            get
            {
                lock (posted)
                {
                    if (posted.Count > 0) return true;
                }
                return startQueue.Count > 0 || timers.Count > 0 || nextFrame.Count > 0 || destroyQueue.Count > 0 || DG.Tweening.DOTween.HasFiniteTweens;
            }
        }

        internal static void Register(GameObject go) => objects.Add(go);

        /// <summary>
        /// Runs Awake on every script of an active object, then Start on each of them.
        /// </summary>
        public static void Load()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            IsLoaded = true;
            foreach (var go in objects.ToList()) Wake(go);
            RunStarts();
            FlushDestroyed();
        }

        /// <summary>
        /// Destroys every object and drops all pending work, so the next scene starts clean.
        /// </summary>
        public static void Unload()
        {
            foreach (var go in objects.ToList()) DestroyNow(go);
            objects.Clear();
            startQueue.Clear();
            destroyQueue.Clear();
            timers.Clear();
            nextFrame.Clear();
            lock (posted) posted.Clear();
            DG.Tweening.DOTween.KillAll();
            Time.timeScale = 1f;
            fixedTime = 0f;
            IsLoaded = false;
            QuitRequested = false;
        }

        /// <summary>
        /// One frame of deltaTime seconds of real time: starts, fixed steps, delays, yields,
        /// posted continuations, tweens, then the destructions asked for during the frame.
        /// </summary>
        public static void Step(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;

            RunStarts();

            fixedTime += Time.deltaTime;
            while (fixedTime >= Time.fixedDeltaTime)
            {
                fixedTime -= Time.fixedDeltaTime;
                foreach (var b in FindObjects<MonoBehaviour>(false))
                {
                    if (b.enabled && b.awoken) Call(b, "FixedUpdate");
                }
            }

            var dueTimers = timers.ToList();
            var resumes = nextFrame.ToList();
            nextFrame.Clear();
            foreach (var timer in dueTimers)
            {
                timer.Remaining -= timer.Unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                if (timer.Remaining <= 0f)
                {
                    timers.Remove(timer);
                    Run(timer.Done);
                }
            }
            foreach (var resume in resumes) Run(resume);

            int count;
            lock (posted) count = posted.Count;
            for (int i = 0; i < count; i++)
            {
                Action action;
                lock (posted) action = posted.Dequeue();
                Run(action);
            }

            DG.Tweening.DOTween.Update(Time.deltaTime, Time.unscaledDeltaTime);
            FlushDestroyed();
        }

        internal static void AddTimer(float seconds, bool unscaled, Action done)
            => timers.Add(new Timer { Remaining = seconds, Unscaled = unscaled, Done = done });

        internal static void AddNextFrame(Action resume) => nextFrame.Add(resume);

        internal static void Post(Action action)
        {
            lock (posted) posted.Enqueue(action);
        }

        private static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ComponentAdded(Component component)
        {
            if (IsLoaded && component is MonoBehaviour behaviour && component.gameObject.activeInHierarchy) Wake(behaviour);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            bool wasActive = go.activeInHierarchy;
            go.isActive = value;
            if (!IsLoaded) return;
            bool nowActive = go.activeInHierarchy;
            if (wasActive && !nowActive)
            {
                foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (b.awoken && b.enabled && IsActiveIgnoring(b.gameObject, go)) Call(b, "OnDisable");
                }
            }
            else if (!wasActive && nowActive)
            {
                Wake(go);
            }
        }

        // Whether the object would be active in the hierarchy if root were active.
        private static bool IsActiveIgnoring(GameObject go, GameObject root)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                if (t.gameObject == root) return true;
                if (!t.gameObject.activeSelf) return false;
            }
            return true;
        }

        private static void Wake(GameObject go)
        {
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(false)) Wake(b);
        }

        private static void Wake(MonoBehaviour behaviour)
        {
            if (behaviour.awoken) return;
            behaviour.awoken = true;
            Call(behaviour, "Awake");
            startQueue.Add(behaviour);
        }

        private static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                var behaviour = startQueue[0];
                startQueue.RemoveAt(0);
                if (behaviour.started || behaviour.destroyed) continue;
                behaviour.started = true;
                Call(behaviour, "Start");
            }
        }

        internal static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null)) return;
            if (IsLoaded) destroyQueue.Add(obj);
            else obj.destroyed = true;
        }

        private static void FlushDestroyed()
        {
            while (destroyQueue.Count > 0)
            {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (obj is GameObject go) DestroyNow(go);
                else obj.destroyed = true;
            }
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.Children.ToList()) DestroyNow(child.gameObject);
            foreach (var c in go.Components.ToList()) DestroyComponent(c);
            go.destroyed = true;
            go.transform.SetParent(null);
            objects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b && b.awoken)
            {
                if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
                Call(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static T[] FindObjects<T>(bool includeInactive) where T : Object
            => objects.Where(go => !go.destroyed && (includeInactive || go.activeInHierarchy))
                .SelectMany(go => go.Components.OfType<T>()).Where(c => !c.destroyed).ToArray();

        /// <summary>
        /// Calls a lifecycle method the script declares, public or not, as Unity does; an exception
        /// is logged and the loop goes on.
        /// </summary>
        private static void Call(MonoBehaviour behaviour, string name)
        {
            var key = (behaviour.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = behaviour.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
