// Stand-in for Unity's player loop, Time and coroutines. Time is simulated: each Host.Frame() is one
// frame of Host.FrameTime seconds; FixedUpdate runs for each fixed step due, then Update, coroutines,
// LateUpdate and the pending destroys, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static bool inFixedStep;
        internal static float scaledTime, fixedStepTime, frameDelta;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Outside fixed steps this is the full FrameTime times timeScale, with no cap from
        /// maximumDeltaTime, though Frame does cap how far time moves. With FrameTime 0.5, time
        /// grows by about 0.333 while deltaTime reports 0.5. Unity caps deltaTime itself.
        /// </summary>
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta * timeScale;
        public static float unscaledDeltaTime => frameDelta;
        public static float time => inFixedStep ? fixedStepTime : scaledTime;
        public static float fixedTime => fixedStepTime;
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// This is simulated and moves only when Frame runs, by FrameTime each time. Unity's value
        /// is real elapsed time and also changes within a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => scaledTime;
    }

    /// <summary>Stand-in only: the host's side of the player loop.</summary>
    public static class Host
    {
        public static float FrameTime = 1f / 60f;
        /// <summary>Exceptions thrown by game code inside messages and coroutines (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Console.Error.WriteLine(e);
        }

        static List<Behaviour> Live() => GameObject.InScene().Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<Behaviour>()).ToList();

        static void Each(string message, Func<Behaviour, bool> filter = null)
        {
            foreach (Behaviour b in Live())
            {
                if (b.destroyed || !b.isActiveAndEnabled || !b.awoken) continue;
                if (!b.started) { b.started = true; Lifecycle.Call(b, "Start"); }
                if (filter == null || filter(b)) Lifecycle.Call(b, message);
            }
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.frameDelta = FrameTime;
            Time.unscaledTime += FrameTime;
            Time.scaledTime += Math.Min(FrameTime, Time.maximumDeltaTime) * Time.timeScale;
            InControl.InputManager.Update();
            Each("Start", b => false);
            while (Time.timeScale > 0f && Time.fixedStepTime + Time.fixedDeltaTime <= Time.scaledTime + 1e-6f)
            {
                Time.fixedStepTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Each("FixedUpdate");
                    Resume(c => c.waiting is WaitForFixedUpdate);
                }
                finally { Time.inFixedStep = false; }
            }
            Each("Update");
            RunInvokes();
            Resume(c => c.Ready());
            Each("LateUpdate");
            Resume(c => c.waiting is WaitForEndOfFrame);
            foreach (var d in destroys.Where(d => d.at <= Time.time).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.obj);
            }
            Input.EndFrame();
        }

        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }
        public static void Seconds(float seconds) => Frames(Mathf.CeilToInt(seconds / FrameTime));

        static void RunInvokes()
        {
            foreach (MonoBehaviour mb in Live().OfType<MonoBehaviour>())
                foreach (var inv in mb.invokes.Where(i => i.at <= Time.time).ToList())
                {
                    mb.invokes.Remove(inv);
                    if (inv.repeat >= 0f) mb.invokes.Add((inv.method, inv.at + Math.Max(inv.repeat, 0.0001f), inv.repeat));
                    // A method name with no match is skipped silently here, since Lifecycle.Call
                    // returns false. Unity logs an error that the method couldn't be called.
                    if (!mb.destroyed) Lifecycle.Call(mb, inv.method);
                }
        }

        static void Resume(Func<Coroutine, bool> due)
        {
            foreach (MonoBehaviour mb in Live().OfType<MonoBehaviour>())
                foreach (Coroutine c in mb.coroutines.ToList())
                    if (!c.done && !mb.destroyed && mb.gameObject.activeInHierarchy && due(c)) c.Step();
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj != null) destroys.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            // Destroying a Transform is ignored here without any message; Unity refuses it too but
            // logs an error.
            if (obj is Transform) return;
            if (obj is Component c)
            {
                if (c is Behaviour b && b.gameObject.activeInHierarchy && !b.gameObject.IsAsset)
                {
                    if (b.enabled) Lifecycle.Disable(b);
                    if (b.awoken) Lifecycle.Call(b, "OnDestroy");
                }
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy && !go.IsAsset;
                foreach (Component comp in go.components.ToList())
                {
                    if (comp is Behaviour b && active && b.enabled) Lifecycle.Disable(b);
                    if (comp is MonoBehaviour mb) mb.StopAllCoroutines();
                }
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component comp in go.components.ToList())
                    if (comp is Behaviour b && b.awoken && !go.IsAsset) Lifecycle.Call(b, "OnDestroy");
                go.transform.parentTransform?.children.Remove(go.transform);
                foreach (Component comp in go.components) comp.destroyed = true;
                go.destroyed = true;
                GameObject.all.Remove(go);
                return;
            }
            obj.destroyed = true;
        }

        /// <summary>Brings objects built in asset mode into the scene, as a scene load does: Awake and OnEnable run.</summary>
        public static void LoadIntoScene(params GameObject[] roots)
        {
            foreach (GameObject root in roots) Mark(root);
            foreach (GameObject root in roots) Lifecycle.Enter(root);
        }

        static void Mark(GameObject go)
        {
            go.asset = false;
            foreach (Transform child in go.transform.children) Mark(child.gameObject);
        }

        /// <summary>Destroys every object, kept ones and assets too, and resets time: a fresh process for a new boot.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.Where(g => g.transform.parent == null && !g.IsAsset).ToList()) DestroyNow(go);
            foreach (GameObject go in GameObject.all) go.destroyed = true;
            GameObject.all.Clear();
            Resources.Clear();
            destroys.Clear();
            Exceptions.Clear();
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Time.scaledTime = Time.fixedStepTime = Time.unscaledTime = 0f;
            Time.frameCount = 0;
            Input.EndFrame();
            InControl.InputManager.Clear();
            Application.QuitRequested = false;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        float until = -1f;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        /// <summary>Counts from its first check and starts over once done, so one instance can be yielded again.</summary>
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + seconds;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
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

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal bool done;
        float waitStart;
        int waitFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        internal bool Ready()
        {
            switch (waiting)
            {
                case WaitForSeconds w: return Time.time >= waitStart + w.seconds;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case Coroutine c: return c.done;
                case WaitForFixedUpdate _: return false;
                case WaitForEndOfFrame _: return false;
                default: return Time.frameCount > waitFrame;
            }
        }

        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Host.Report(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { stack.Push(nested); continue; }
                if (current is Coroutine c && c.done) continue;
                waiting = current;
                waitStart = Time.time;
                waitFrame = Time.frameCount;
                return;
            }
        }
    }
}
