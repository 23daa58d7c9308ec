// Stand-in for the Unity player's loop: the scene's objects, message methods found by name, frames, coroutines, Invoke and Destroy.
// The host (example/ or a test) calls RunFrame once a frame; Reset starts a new empty scene in the same process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly object sync = new object();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> toStart = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Scheduled> invokes = new List<Scheduled>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        class Scheduled { public MonoBehaviour target; public string method; public float due; public float repeat; }

        /// <summary>Frames run so far.</summary>
        public static int FrameCount { get; private set; }

        /// <summary>Set by Application.Quit; the host's loop ends there.</summary>
        public static bool QuitRequested { get; internal set; }

        internal static void Register(GameObject go) { lock (sync) objects.Add(go); }

        internal static GameObject[] SceneObjects() { lock (sync) return objects.Where(o => !o.destroyed).ToArray(); }

        /// <summary>Destroys every object and forgets pending work: a new, empty scene. Engine time starts again.</summary>
        public static void Reset()
        {
            foreach (GameObject go in SceneObjects()) DestroyNow(go);
            lock (sync)
            {
                objects.Clear(); toStart.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
            }
            Time.Reset();
            Input.Clear();
            FrameCount = 0;
            QuitRequested = false;
        }

        /// <summary>One frame: time, pending Starts, Update, coroutines and Invokes, LateUpdate, OnGUI, due Destroys.</summary>
        public static void RunFrame()
        {
            Time.Advance();
            Input.BeginFrame();
            FrameCount++;
            Component[] starting;
            lock (sync) { starting = toStart.ToArray(); toStart.Clear(); }
            foreach (Component c in starting)
            {
                if (c.destroyed) continue;
                if (!IsRunning(c)) { lock (sync) toStart.Add(c); continue; }
                c.started = true;
                Invoke(c, "Start", null, false);
            }
            // This stub's frame never calls FixedUpdate, unlike Unity, which runs FixedUpdate on
            // its fixed physics step.
            ForEachRunning("Update");
            RunCoroutines();
            RunInvokes();
            ForEachRunning("LateUpdate");
            // OnGUI runs once per frame here. Unity calls it several times a frame, once for each
            // GUI event such as layout and repaint.
            ForEachRunning("OnGUI");
            RunDestroys();
        }

        /// <summary>Runs frames until Application.Quit or the given engine seconds, pacing them in real time when asked.</summary>
        public static void Run(float seconds, bool realTime)
        {
            float end = Time.time + seconds;
            while (!QuitRequested && Time.time < end)
            {
                RunFrame();
                if (realTime) System.Threading.Thread.Sleep((int)(Time.deltaTime * 1000));
            }
        }

        static bool IsRunning(Component c)
        {
            return !c.destroyed && c.awoken && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);
        }

        static void ForEachRunning(string method)
        {
            foreach (GameObject go in SceneObjects())
                foreach (Component c in go.components.ToArray())
                    if (c.started && IsRunning(c)) Invoke(c, method, null, false);
        }

        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Invoke(c, "Awake", null, false);
                if (!c.started) lock (sync) toStart.Add(c);
            }
            if (!(c is Behaviour b) || b.enabled) Invoke(c, "OnEnable", null, false);
        }

        internal static void Sleep(Component c)
        {
            if (c.awoken && (!(c is Behaviour b) || b.enabled)) Invoke(c, "OnDisable", null, false);
        }

        /// <summary>A method by name on the class or its bases, private ones included.</summary>
        internal static MethodInfo FindMethod(Type type, string name, bool withArgument)
        {
            string key = type.FullName + ":" + name + ":" + withArgument;
            lock (methodCache)
            {
                if (methodCache.TryGetValue(key, out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        int n = m.GetParameters().Length;
                        if (n == 0 || (withArgument && n == 1)) { found = m; if (n == (withArgument ? 1 : 0)) break; }
                    }
                }
                methodCache[key] = found;
                return found;
            }
        }

        /// <summary>Calls a message method by name; an exception is logged and the frame goes on, as in Unity.</summary>
        internal static void Invoke(Component c, string method, object arg, bool withArgument)
        {
            MethodInfo m = FindMethod(c.GetType(), method, withArgument);
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, method);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine { owner = owner, methodName = methodName };
            if (routine == null) { co.finished = true; return co; }
            co.stack.Push(routine);
            Step(co);
            if (!co.finished) lock (sync) coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            lock (sync)
                foreach (Coroutine co in coroutines)
                    if (co.owner == (object)owner && (methodName == null || co.methodName == methodName)) co.stopped = true;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            lock (sync)
                foreach (Coroutine co in coroutines)
                    if (co.owner == (object)owner && co.stack.Contains(routine)) co.stopped = true;
        }

        /// <summary>Runs a coroutine until its next yield, and records what it waits on.</summary>
        static void Step(Coroutine co)
        {
            while (true)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.finished = true; return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.finished = true; return; }
                    continue;
                }
                object y = top.Current;
                co.waitingOn = null;
                co.resumeFrame = FrameCount + 1;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                else if (y is IEnumerator nested && !(y is CustomYieldInstruction) && !(y is WWW)) { co.stack.Push(nested); continue; }
                else co.waitingOn = y;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (FrameCount < co.resumeFrame || Time.time < co.resumeAt) return false;
            switch (co.waitingOn)
            {
                case WWW www: return www.isDone;
                case Coroutine other: return other.finished || other.stopped;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                default: return true;
            }
        }

        static void RunCoroutines()
        {
            Coroutine[] all;
            lock (sync) all = coroutines.ToArray();
            foreach (Coroutine co in all)
            {
                if (co.stopped || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.stopped = true; continue; }
                if (Ready(co)) { co.resumeAt = 0; Step(co); }
            }
            lock (sync) coroutines.RemoveAll(c => c.finished || c.stopped);
        }

        internal static void ScheduleInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            lock (sync) invokes.Add(new Scheduled { target = target, method = method, due = Time.time + delay, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            lock (sync) invokes.RemoveAll(s => s.target == (object)target && (method == null || s.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            lock (sync) return invokes.Any(s => s.target == (object)target && s.method == method);
        }

        static void RunInvokes()
        {
            Scheduled[] due;
            lock (sync) due = invokes.Where(s => s.due <= Time.time + 1e-4f).ToArray();
            foreach (Scheduled s in due)
            {
                lock (sync)
                {
                    if (s.repeat > 0) s.due += s.repeat; else invokes.Remove(s);
                }
                if (s.target.destroyed) continue;
                if (FindMethod(s.target.GetType(), s.method, false) == null)
                    Debug.LogError("Trying to Invoke method: " + s.target.GetType().Name + "." + s.method + " couldn't be called.");
                else Invoke(s.target, s.method, null, false);
            }
        }

        internal static void ScheduleDestroy(Object obj, float at) { lock (sync) destroys.Add(new KeyValuePair<Object, float>(obj, at)); }

        static void RunDestroys()
        {
            KeyValuePair<Object, float>[] due;
            lock (sync)
            {
                due = destroys.Where(d => d.Value <= Time.time + 1e-4f).ToArray();
                foreach (var d in due) destroys.Remove(d);
            }
            foreach (var d in due) DestroyNow(d.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Children().ToArray()) DestroyNow(child.gameObject);
                if (go.activeInHierarchy) foreach (Component c in go.components.ToArray()) Sleep(c);
                // Every component gets OnDestroy here, even one that was never woken on an object
                // that was never active. Unity calls OnDestroy only on objects that have
                // previously been active.
                foreach (Component c in go.components.ToArray()) { Invoke(c, "OnDestroy", null, false); c.destroyed = true; }
                go.destroyed = true;
                go.transform.SetParentQuiet(null);
                lock (sync) objects.Remove(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is ignored silently here. Unity refuses it with a logged
                // error that says to destroy the GameObject instead.
                if (c is Transform) return;
                if (c.gameObject.activeInHierarchy) Sleep(c);
                Invoke(c, "OnDestroy", null, false);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }
    }
}
