// Stand-in for Unity's engine: EngineLoop is the stand-in's host entry; the host calls Step() once per frame and Quit() at the end.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly ConcurrentDictionary<string, MethodInfo> messageCache = new ConcurrentDictionary<string, MethodInfo>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static Thread mainThread;
        private static double lastFrameStart = -1;
        private static bool quitRequested;
        private static bool hasQuit;
        internal static int fixedStepCount;

        /// <summary>Runs one frame. Returns false once Application.Quit was called (OnApplicationQuit has then been sent).</summary>
        public static bool Step()
        {
            mainThread = Thread.CurrentThread;
            if (hasQuit) return false;
            Throttle();
            double now = clock.Elapsed.TotalSeconds;
            float dt = lastFrameStart < 0 ? 0.02f : (float)Math.Min(now - lastFrameStart, Time.maximumDeltaTime);
            lastFrameStart = now;
            Time.BeginFrame(dt);
            Debug.DeliverQueued();

            RunPendingStarts();
            while (Time.fixedTimeValue + Time.fixedDeltaTime <= Time.timeValue && Time.fixedDeltaTime > 0)
            {
                Time.fixedTimeValue += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                fixedStepCount++;
                try
                {
                    Broadcast("FixedUpdate");
                    Coroutine.Resume(Coroutine.Phase.Fixed);
                }
                finally { Time.inFixedStep = false; }
            }
            RunPendingStarts();
            Broadcast("Update");
            Coroutine.Resume(Coroutine.Phase.Update);
            Broadcast("LateUpdate");
            // WaitForEndOfFrame routines resume right after LateUpdate. No rendering step comes
            // between them here, whereas Unity resumes them only after all cameras and GUI have
            // been rendered.
            Coroutine.Resume(Coroutine.Phase.EndOfFrame);
            ProcessDestroys();
            if (quitRequested)
            {
                Quit();
                return false;
            }
            return true;
        }

        /// <summary>Sends OnApplicationQuit, then destroys every object (OnDisable, OnDestroy) and saves PlayerPrefs.</summary>
        public static void Quit()
        {
            if (hasQuit) return;
            hasQuit = true;
            foreach (var mb in behaviours.ToArray())
                if (mb.Alive && mb.awoken && mb.gameObject.activeInHierarchy) SendMessage(mb, "OnApplicationQuit");
            foreach (var go in gameObjects.Where(g => g.transform.parent == null).ToArray())
                DestroyNow(go);
            PlayerPrefs.Save();
        }

        internal static void RequestQuit() => quitRequested = true;

        internal static bool IsMainThread => mainThread == null || Thread.CurrentThread == mainThread;

        // As in Unity, the scene may only be changed from the main thread.
        internal static void AssertMainThread(string what)
        {
            if (!IsMainThread) throw new InvalidOperationException(what + " can only be called from the main thread.");
        }

        private static void Throttle()
        {
            int fps = Application.targetFrameRate;
            if (fps <= 0 || lastFrameStart < 0) return;
            double wait = lastFrameStart + 1.0 / fps - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }

        internal static float Realtime => (float)clock.Elapsed.TotalSeconds;

        internal static IEnumerable<GameObject> AllGameObjects() => gameObjects.ToArray();

        internal static void Register(GameObject go)
        {
            AssertMainThread("Creating a GameObject");
            if (mainThread == null) mainThread = Thread.CurrentThread;
            gameObjects.Add(go);
        }

        private static void Broadcast(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) SendMessage(mb, message);
        }

        private static void RunPendingStarts()
        {
            while (pendingStart.Count > 0)
            {
                var batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var mb in batch)
                {
                    if (mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    SendMessage(mb, "Start");
                }
            }
        }

        internal static void RegisterBehaviour(MonoBehaviour mb) => behaviours.Add(mb);

        internal static void Added(Component c)
        {
            AssertMainThread("AddComponent");
            if (c is MonoBehaviour mb && mb.gameObject.activeInHierarchy) Wake(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.Alive || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                SendMessage(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableSent && mb.Alive && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableSent = true;
                SendMessage(mb, "OnEnable");
                if (!mb.started) pendingStart.Add(mb);
            }
        }

        private static void Sleep(MonoBehaviour mb)
        {
            if (mb.onEnableSent)
            {
                mb.onEnableSent = false;
                SendMessage(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb);
            else Sleep(mb);
        }

        private static List<GameObject> ActiveSubtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(GameObject go)
            {
                list.Add(go);
                foreach (var child in go.transform.children.ToArray())
                    if (child.gameObject.activeSelf) Walk(child.gameObject);
            }
            Walk(root);
            return list;
        }

        internal static void Activate(GameObject root)
        {
            AssertMainThread("Activating a GameObject");
            foreach (var go in ActiveSubtree(root))
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb) Wake(mb);
        }

        internal static void Deactivate(GameObject root)
        {
            foreach (var go in ActiveSubtree(root))
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        Coroutine.StopAll(mb);
                        Sleep(mb);
                    }
        }

        internal static void QueueDestroy(Object obj)
        {
            AssertMainThread("Destroy");
            destroyQueue.Add(obj);
        }

        private static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                var due = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var obj in due) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    GameObject.Collect(go, all);
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is MonoBehaviour mb)
                            {
                                Coroutine.StopAll(mb);
                                Sleep(mb);
                            }
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) SendMessage(mb, "OnDestroy");
                    go.transform.SetParentSilently(null);
                    foreach (var g in all)
                    {
                        foreach (var c in g.components)
                        {
                            c.destroyed = true;
                            if (c is MonoBehaviour mb) behaviours.Remove(mb);
                        }
                        g.destroyed = true;
                        gameObjects.Remove(g);
                    }
                    break;
                case Component comp:
                    if (comp is MonoBehaviour b)
                    {
                        Coroutine.StopAll(b);
                        Sleep(b);
                        if (b.awoken) SendMessage(b, "OnDestroy");
                        behaviours.Remove(b);
                    }
                    comp.gameObject.components.Remove(comp);
                    comp.destroyed = true;
                    break;
                default:
                    SendMessage(obj, "OnDisable");
                    SendMessage(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
            }
        }

        internal static void SendMessage(Object target, string message)
        {
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.Alive) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            return messageCache.GetOrAdd(type.AssemblyQualifiedName + ":" + message, _ =>
            {
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
                    if (m != null) return m;
                }
                return null;
            });
        }
    }
}
