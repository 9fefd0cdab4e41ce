// Stand-in for the Unity player loop (what the engine does between the scripts' calls): the object lists, Awake/
// OnEnable/Start/FixedUpdate/Update/coroutines/LateUpdate/end of frame/Destroy, messages found by name (private
// ones too), Time, Debug's log. Engine is the stand-in's own surface, used by the game's start and by tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        // Unscaled length of one frame; Time.deltaTime is this times Time.timeScale.
        public static float FrameStep = 1f / 60f;
        // Where Debug.Log and its kin write (the start may set the console); Logged keeps the last lines too.
        public static TextWriter Log = TextWriter.Null;
        public static readonly List<string> Logged = new List<string>();
        // Exceptions thrown by scripts: logged and kept here, the loop goes on as Unity's does.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        // The project's layer settings (built-in layers, then the game's own).
        public static readonly string[] Layers = new string[32];
        // Set by Application.Quit: the start ends its run.
        public static bool QuitRequested;
        // Application.persistentDataPath; tests point it at a fresh folder.
        public static string DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityPlayer");

        static Engine()
        {
            string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
                "Player", "Planet", "Monster", "Ocean", "CameraClipper", "Shards" };
            Array.Copy(names, Layers, names.Length);
        }

        // A key pressed for the next frame (Input.GetKeyDown), as the start reads it from its user.
        public static void PressKey(KeyCode key)
        {
            if (Input.downFrame != frameCount + 1) Input.down.Clear();
            Input.down.Add(key);
            Input.downFrame = frameCount + 1;
        }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal static float time, unscaledTime, deltaTime, unscaledDelta, fixedTime, fixedDelta = 0.02f, timeScale = 1, accum;
        internal static int frameCount;
        internal static bool inFixed;
        internal static string sceneToLoad;

        // Runs one frame: scene load, Start, fixed steps (FixedUpdate, physics, WaitForFixedUpdate), Update,
        // coroutines, LateUpdate, WaitForEndOfFrame, then the destroys that are due.
        public static void Frame()
        {
            if (sceneToLoad != null) SceneManagement.SceneManager.DoLoad();
            frameCount++;
            unscaledDelta = FrameStep;
            deltaTime = FrameStep * timeScale;
            unscaledTime += unscaledDelta;
            time += deltaTime;
            RunStarts();
            accum += deltaTime;
            while (fixedDelta > 0 && accum >= fixedDelta - 1e-6f)
            {
                accum -= fixedDelta;
                fixedTime += fixedDelta;
                inFixed = true;
                try
                {
                    Each("FixedUpdate");
                    Physics.Step(fixedDelta);
                    Resume(Phase.Fixed);
                }
                finally { inFixed = false; }
                RunStarts();
            }
            Each("Update");
            Resume(Phase.Normal);
            Each("LateUpdate");
            Resume(Phase.EndOfFrame);
            for (int i = 0; i < doomed.Count; i++)
                if (doomed[i].Value <= time)
                {
                    Object o = doomed[i].Key;
                    doomed.RemoveAt(i--);
                    if (!o.destroyed) DestroyNow(o);
                }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            routines.RemoveAll(c => c.done);
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Frame(); }

        // Destroys every object (scene and prefabs) and sets Time back to zero: a fresh start for the next test.
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray()) if (!g.destroyed && g.tr.par == null) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); routines.Clear(); doomed.Clear();
            time = unscaledTime = deltaTime = unscaledDelta = fixedTime = accum = 0;
            fixedDelta = 0.02f; timeScale = 1; frameCount = 0; sceneToLoad = null; QuitRequested = false;
            Random.InitState(0);
            Logged.Clear(); Exceptions.Clear(); Input.down.Clear();
            Physics.Reset();
            SceneManagement.SceneManager.Reset();
        }

        // A prefab: a GameObject that lives outside the scene (no messages, not found by Find), to Instantiate from.
        // Build its children under it before adding components to them, so that no Awake runs on the prefab.
        public static GameObject Prefab(string name) { return new GameObject(name, true, null); }

        // ---- internal: objects and life cycle ----
        internal static void Register(GameObject g) { objects.Add(g); }
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject g in objects.ToArray()) if (!g.destroyed && !g.IsAsset) yield return g;
        }

        internal static void Awaken(MonoBehaviour m)
        {
            if (m.awakened) return;
            m.awakened = true;
            behaviours.Add(m);
            Call(m, "Awake", null);
            Sync(m);
        }

        // Brings a behaviour's OnEnable/OnDisable in line with its object's state; deactivation stops coroutines.
        internal static void Sync(MonoBehaviour m)
        {
            bool alive = !m.destroyed && m.go.Alive;
            if (alive && !m.awakened) { Awaken(m); return; }
            bool want = alive && m.enabled && m.awakened;
            if (want && !m.live) { m.live = true; Call(m, "OnEnable", null); }
            else if (!want && m.live) { m.live = false; Call(m, "OnDisable", null); }
            if (!alive) StopRoutines(m, c => true);
        }

        // After SetActive or a parent change: every behaviour below g catches up, parents before children.
        internal static void Refresh(GameObject g, bool wasAlive)
        {
            if (wasAlive == g.Alive) return;
            RefreshTree(g);
        }
        static void RefreshTree(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
            {
                if (c is MonoBehaviour) Sync((MonoBehaviour)c);
                else SyncAlive(c);
            }
            foreach (Transform t in g.tr.children.ToArray()) RefreshTree(t.gameObject);
        }

        internal static void SyncAlive(Component c)
        {
            bool now = !c.destroyed && c.go.Alive;
            if (now != c.alive) { c.alive = now; c.OnAliveChanged(now); }
        }

        static void RunStarts()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (MonoBehaviour m in behaviours.ToArray())
                    if (!m.started && m.live && !m.destroyed)
                    {
                        m.started = any = true;
                        object r = Call(m, "Start", null);
                        if (r is IEnumerator && m.go.Alive) m.StartCoroutine((IEnumerator)r);
                    }
            }
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
                if (m.started && m.live && !m.destroyed) Call(m, message, null);
        }

        internal static void QueueDestroy(Object o, float delay) { doomed.Add(new KeyValuePair<Object, float>(o, time + delay)); }

        internal static void DestroyNow(Object o)
        {
            GameObject g = o as GameObject;
            if (g != null)
            {
                List<GameObject> all = new List<GameObject>();
                Gather(g, all);
                foreach (GameObject x in all)
                    foreach (Component c in x.components.ToArray())
                        if (c is MonoBehaviour && ((MonoBehaviour)c).live) { ((MonoBehaviour)c).live = false; Call(c, "OnDisable", null); }
                foreach (GameObject x in all)
                    foreach (Component c in x.components.ToArray()) Kill(c);
                foreach (GameObject x in all) x.destroyed = true;
                if (g.tr.par != null) g.tr.par.children.Remove(g.tr);
                return;
            }
            Component cmp = o as Component;
            if (cmp is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            if (cmp != null)
            {
                if (cmp is MonoBehaviour && ((MonoBehaviour)cmp).live) { ((MonoBehaviour)cmp).live = false; Call(cmp, "OnDisable", null); }
                Kill(cmp);
                cmp.go.components.Remove(cmp);
                return;
            }
            o.destroyed = true;
        }
        static void Gather(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform t in g.tr.children) Gather(t.gameObject, all);
        }
        static void Kill(Component c)
        {
            if (c.destroyed) return;
            MonoBehaviour m = c as MonoBehaviour;
            if (m != null)
            {
                StopRoutines(m, r => true);
                if (m.awakened) Call(m, "OnDestroy", null);
            }
            if (c.alive) { c.alive = false; c.OnAliveChanged(false); }
            c.OnRemoved();
            c.destroyed = true;
        }

        // ---- messages by name ----
        // The most derived method of that name (public or not) taking no argument or one; null if none.
        internal static MethodInfo Method(Type t, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(t, name);
            MethodInfo mi;
            if (methods.TryGetValue(key, out mi)) return mi;
            for (Type x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(object) && mi == null; x = x.BaseType)
                foreach (MethodInfo m in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) { mi = m; break; }
            methods[key] = mi;
            return mi;
        }

        // Calls the message if the object has it; exceptions are logged and kept, as Unity's loop goes on.
        internal static object Call(object target, string name, object arg)
        {
            MethodInfo mi = Method(target.GetType(), name);
            if (mi == null) return null;
            return Invoke(target, mi, arg);
        }
        // SendMessage and physics messages: whether the target had the method.
        internal static bool Send(object target, string name, object arg)
        {
            MethodInfo mi = Method(target.GetType(), name);
            if (mi == null) return false;
            Invoke(target, mi, arg);
            return true;
        }
        static object Invoke(object target, MethodInfo mi, object arg)
        {
            try
            {
                return mi.Invoke(target, mi.GetParameters().Length == 0 ? null : new object[] { arg });
            }
            catch (Exception e)
            {
                Fail(e is TargetInvocationException ? e.InnerException : e);
                return null;
            }
        }
        internal static void Fail(Exception e)
        {
            Exceptions.Add(e);
            Write(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }
        internal static void Write(string line)
        {
            Logged.Add(line);
            if (Logged.Count > 2000) Logged.RemoveRange(0, 1000);
            Log.WriteLine(line);
        }

        // ---- coroutines ----
        internal enum Phase { Normal, Fixed, EndOfFrame }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator e)
        {
            Coroutine c = new Coroutine(owner, e);
            routines.Add(c);
            c.Advance();
            return c;
        }
        internal static void StopRoutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in routines) if (c.owner == owner && !c.done && which(c)) c.done = true;
        }
        static void Resume(Phase phase)
        {
            foreach (Coroutine c in routines.ToArray())
                if (!c.done && c.Ready(phase)) c.Advance();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    // Waits in unscaled time (Time.realtimeSinceStartup), so it runs on while Time.timeScale is 0.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    // A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        internal string methodName;
        internal bool done;
        object wait;
        float until;
        int frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator e) { this.owner = owner; Root = e; stack.Push(e); }
        internal void Stop() { done = true; }

        internal bool Ready(Engine.Phase phase)
        {
            if (wait is WaitForEndOfFrame) return phase == Engine.Phase.EndOfFrame;
            if (wait is WaitForFixedUpdate) return phase == Engine.Phase.Fixed;
            if (phase != Engine.Phase.Normal || frame >= Time.frameCount) return false;
            if (wait is WaitForSeconds) return Time.time >= until;
            if (wait is Coroutine) return ((Coroutine)wait).done;
            if (wait is CustomYieldInstruction) return !((CustomYieldInstruction)wait).keepWaiting;
            return true;
        }

        internal void Advance()
        {
            frame = Time.frameCount;
            wait = null;
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Engine.Fail(e); done = true; return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                object cur = top.Current;
                if (cur is CustomYieldInstruction)
                {
                    if (!((CustomYieldInstruction)cur).keepWaiting) continue;
                    wait = cur;
                    return;
                }
                if (cur is IEnumerator) { stack.Push((IEnumerator)cur); continue; }
                if (cur is Coroutine && ((Coroutine)cur).done) continue;
                wait = cur;
                if (cur is WaitForSeconds) until = Time.time + ((WaitForSeconds)cur).seconds;
                return;
            }
            done = true;
        }
    }

    public static class Time
    {
        public static float time { get { return Engine.inFixed ? Engine.fixedTime : Engine.time; } }
        public static float deltaTime { get { return Engine.inFixed ? Engine.fixedDelta : Engine.deltaTime; } }
        public static float unscaledTime { get { return Engine.unscaledTime; } }
        public static float unscaledDeltaTime { get { return Engine.unscaledDelta; } }
        public static float realtimeSinceStartup { get { return Engine.unscaledTime; } }
        public static float fixedTime { get { return Engine.fixedTime; } }
        public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = Math.Max(0, value); } }
        public static int frameCount { get { return Engine.frameCount; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Write(message == null ? "Null" : message.ToString()); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogError(object message) { Engine.Write("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { Engine.Fail(e); }
        // Pauses the editor; there is no editor here.
        public static void Break() { }
    }
}
