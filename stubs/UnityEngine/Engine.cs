// Stand-in for the Unity engine's player loop: Awake/OnEnable/Start/Update, Invoke by method name and
// coroutines, run at a fixed frame step of simulated time. The host drives it with Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        public static float frameStep = 1f / 30f;
        /// <summary>Simulated seconds per real second; 0 runs as fast as the machine can.</summary>
        public static float speed = 0f;
        public static string loadedScene;
        public static readonly List<Exception> exceptions = new List<Exception>();

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>(), started = new HashSet<MonoBehaviour>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly List<(float due, long seq, Object target, string method, Action action)> timers = new List<(float, long, Object, string, Action)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static long sequence;

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            else if (c is Collider2D col) colliders.Add(col);
        }

        internal static T Find<T>() where T : Object => All<T>().FirstOrDefault();

        internal static T[] All<T>() where T : Object => behaviours.OfType<T>().Where(b => b != null).ToArray();

        static readonly HashSet<Object> kept = new HashSet<Object>();
        static bool unloadScene;

        internal static void Keep(Object target) => kept.Add(target);

        internal static void LoadScene(string sceneName)
        {
            loadedScene = sceneName;
            unloadScene = true;
        }

        /// <summary>Enabled behaviours of the scene get OnDisable, and the scene's objects are dropped.</summary>
        static void Unload(bool everything)
        {
            // Scene objects get OnDisable but no OnDestroy here, which Unity also calls when it
            // unloads a scene.
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b != null && (everything || !kept.Contains(b)) && awoken.Contains(b) && b.enabled) Call(b, "OnDisable");
            behaviours.RemoveAll(b => everything || !kept.Contains(b));
            colliders.Clear();
            // Invokes and coroutines are cleared for kept objects too; in Unity those on objects
            // kept across scene loads go on running.
            timers.Clear();
            coroutines.Clear();
            unloadScene = false;
        }

        /// <summary>Unloads everything, as when the program ends.</summary>
        public static void Reset()
        {
            Unload(true);
            kept.Clear();
            awoken.Clear(); started.Clear();
            exceptions.Clear();
            loadedScene = null;
            Time.time = 0f;
        }

        /// <summary>Runs one frame: lifecycle calls, Update, due invokes and coroutines.</summary>
        public static void Step()
        {
            if (unloadScene) Unload(false);
            Input.NextFrame();
            Time.deltaTime = frameStep;
            Time.time += frameStep;
            // Awake runs here even when the GameObject is inactive; Unity calls Awake only once
            // the GameObject is active.
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b != null && awoken.Add(b)) { Call(b, "Awake"); if (b.enabled) Call(b, "OnEnable"); }
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Live(b) && started.Add(b)) Call(b, "Start");
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Live(b) && started.Contains(b)) Call(b, "Update");
            foreach (var timer in timers.Where(t => t.due <= Time.time).OrderBy(t => t.due).ThenBy(t => t.seq).ToArray())
            {
                if (!timers.Remove(timer) || timer.target == null) continue;
                Guard(timer.action);
            }
            foreach (Coroutine co in coroutines.ToArray()) co.Resume();
            coroutines.RemoveAll(co => co.done);
            behaviours.RemoveAll(b => b == null);
            colliders.RemoveAll(c => c == null);
            if (speed > 0f) Thread.Sleep(TimeSpan.FromSeconds(frameStep / speed));
        }

        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - frameStep / 2f) Step();
        }

        static bool Live(MonoBehaviour b) => b != null && b.enabled && b.gameObject.activeInHierarchy;

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(Object target, string method)
        {
            if (!methods.TryGetValue((target.GetType(), method), out MethodInfo m))
                methods[(target.GetType(), method)] = m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            // A Start or other method that returns IEnumerator is called, but its enumerator is
            // not run; Unity runs such a Start as a coroutine.
            if (m != null) Guard(() => m.Invoke(target, null));
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                exceptions.Add(inner);
                Debug.LogException(inner);
            }
        }

        internal static void Schedule(Object target, string method, float delay, Action action) =>
            timers.Add((Time.time + delay, sequence++, target, method, action));

        internal static void Cancel(Object target, string method) =>
            timers.RemoveAll(t => ReferenceEquals(t.target, target) && (method == null || t.method == method));

        internal static void DestroyLater(Object obj, float delay) => Schedule(obj, null, delay, () => Object.Destroy(obj));

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Resume();
            return co;
        }
    }

    public class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        float resumeAt;
        CustomYieldInstruction waiting;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal void Resume()
        {
            if (done || Time.time < resumeAt || (waiting != null && waiting.keepWaiting)) return;
            // Only a destroyed owner ends the coroutine; Unity also stops it when the GameObject
            // is deactivated.
            if (owner == null) { done = true; return; }
            bool more = false;
            Engine.Guard(() => more = routine.MoveNext());
            if (!more) { done = true; return; }
            // A yielded Coroutine is not waited for, and the routine goes on at the next frame;
            // Unity waits until that coroutine finishes.
            waiting = routine.Current as CustomYieldInstruction;
            resumeAt = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) => Engine.Schedule(this, methodName, time, () => Engine.Call(this, methodName));
        public void CancelInvoke(string methodName) => Engine.Cancel(this, methodName);
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}
