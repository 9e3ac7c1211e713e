// Stand-in for the Unity engine's player loop (UnityEngine.CoreModule): Awake when a component
// wakes in an active object, Start before its first frame, Update and LateUpdate every frame,
// coroutines, and the clock. Engine.Run is this stand-in's own: the host calls it to run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartRoutine(this, routine); }
        public void StopCoroutine(Coroutine routine) { Engine.routines.Remove(routine); }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int resumeFrame;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float deltaTime { get { return Engine.FrameTime; } }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        /// <summary>From min up to, but not including, max; min when the range is empty.</summary>
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }

    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static int frame;

        /// <summary>Runs frames until the given time has passed: at least one.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            do Frame(); while (Time.time < end);
        }

        static void Frame()
        {
            frame++;
            Time.time += FrameTime;
            Time.realtimeSinceStartup += FrameTime;
            var running = Object.live.OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in running)
                if (Runs(b) && !b.started) { b.started = true; Send(b, "Start"); }
            foreach (MonoBehaviour b in running) if (Runs(b)) Send(b, "Update");
            foreach (Coroutine c in routines.ToArray())
                if (c.resumeFrame <= frame && c.resumeAt <= Time.time && routines.Contains(c)) Step(c);
            foreach (MonoBehaviour b in running) if (Runs(b)) Send(b, "LateUpdate");
            foreach (Object o in doomed.ToArray()) Object.DestroyImmediate(o);
            doomed.Clear();
        }

        static bool Runs(MonoBehaviour b) { return b != null && b.enabled && b.gameObject.activeInHierarchy; }

        internal static void Awake(Component c)
        {
            var b = c as MonoBehaviour;
            if (b == null || b.awoken) return;
            b.awoken = true;
            Send(b, "Awake");
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.GetComponentsInChildren<Component>(false)) Awake(c);
        }

        // Calls the message the script declares, public or not, as the engine does. An exception
        // is logged and the frame goes on.
        static void Send(MonoBehaviour b, string message)
        {
            string key = b.GetType().FullName + "." + message;
            if (!messages.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return;
            try
            {
                var routine = m.Invoke(b, null) as IEnumerator;
                if (routine != null) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            routines.Add(c);
            Step(c);
            return c;
        }

        // Runs the routine to its next yield: null waits for the next frame, WaitForSeconds for
        // its time as well. It ends with its owner.
        static void Step(Coroutine c)
        {
            bool more = false;
            try { more = c.owner != null && c.owner.gameObject.activeInHierarchy && c.routine.MoveNext(); }
            catch (Exception e) { Console.Error.WriteLine(e); }
            if (!more) { routines.Remove(c); return; }
            var wait = c.routine.Current as WaitForSeconds;
            c.resumeAt = Time.time + (wait != null ? wait.seconds : 0f);
            c.resumeFrame = frame + 1;
        }
    }
}
