// Stand-in for Unity's player loop (real): Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnDisable/OnDestroy
// sent by name to MonoBehaviours, coroutines with Unity's yield instructions, Invoke timers, end-of-frame
// destruction. Host.Frame() runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    /// <summary>
    /// Only isDone is offered here; Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and the completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction { public bool isDone { get; internal set; } }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame, waitFixed, eofFrame;
        internal double until;
        internal bool done;
        internal Coroutine() { }
    }

    // Unity runs these as nested enumerators: MoveNext() is keepWaiting, polled once a frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float wait;
        double until = -1;
        public WaitForSecondsRealtime(float time) { wait = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.ut + wait;
                bool keep = Time.ut + 1e-7 < until;
                if (!keep) until = -1;
                return keep;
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

    internal static class PlayerLoop
    {
        internal sealed class Invocation { public MonoBehaviour owner; public string method; public double due; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Action> sceneOps = new List<Action>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> deferredWake = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, double due)> destroyTimed = new List<(Object, double)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static int deferWake, frame, fixedSteps;
        static bool inEndOfFrame;
        const int Normal = 0, Fixed = 1, EndOfFrame = 2;

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (methods.TryGetValue(key, out var mi)) return mi;
            for (var t = type; mi == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                      .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argc);
            return methods[key] = mi;
        }

        // Calls mi on target; an exception is logged as Unity logs it, and the loop carries on.
        internal static bool Call(object target, MethodInfo mi, object[] args, out object result)
        {
            result = null;
            if (mi == null) return false;
            try { result = mi.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        static void Send(MonoBehaviour mb, string message) => Call(mb, FindMethod(mb.GetType(), message, 0), null, out _);

        // ---- life cycle ----
        // Awake (once, when active in hierarchy) then OnEnable (when enabled); deferred while a scene is being
        // built or a clone made, so that the builder's fields are set first.
        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.go is null) return;
            if (deferWake > 0)
            {
                if (!mb.deferred) { mb.deferred = true; deferredWake.Add(mb); }
                return;
            }
            if (!mb.go.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb.m_Enabled && !mb.onEnabled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.onEnabled = true;
                if (!mb.started) pendingStart.Add(mb);
                Send(mb, "OnEnable");
            }
        }

        internal static void EndDefer()
        {
            if (--deferWake > 0) return;
            var list = deferredWake.ToArray();
            deferredWake.Clear();
            foreach (var mb in list) { mb.deferred = false; Wake(mb); }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Send(mb, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) Wake(mb);
            foreach (var ch in go.tr.children.ToArray()) if (ch.go.active && !ch.go.destroyed) Activate(ch.go);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) { Disable(mb); StopCoroutines(mb); }
            foreach (var ch in go.tr.children.ToArray()) if (ch.go.active && !ch.go.destroyed) Deactivate(ch.go);
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!Object.Alive(obj)) return;
            if (t > 0f) destroyTimed.Add((obj, Time.t + t)); else destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                SendDestroy(go);
                var p = go.tr.p;
                if (!(p is null)) { int i = p.children.FindIndex(x => ReferenceEquals(x, go.tr)); if (i >= 0) p.children.RemoveAt(i); }
                Mark(go);
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) { Disable(mb); StopCoroutines(mb); if (mb.awoken) Send(mb, "OnDestroy"); }
                c.go.components.RemoveAt(c.go.components.FindIndex(x => ReferenceEquals(x, c)));
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void SendDestroy(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
            foreach (var ch in go.tr.children.ToArray()) SendDestroy(ch.go);
        }

        static void Mark(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) { c.destroyed = true; if (c is MonoBehaviour mb) StopCoroutines(mb); }
            foreach (var ch in go.tr.children) Mark(ch.go);
        }

        // ---- coroutines ----
        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines) if (ReferenceEquals(co.owner, mb)) co.done = true;
        }

        // Runs the coroutine until its next yield; nested IEnumerators (and CustomYieldInstructions) run in place.
        internal static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    co.done = true;
                    // Coroutines waiting on this one go on at once, as in Unity.
                    foreach (var w in coroutines.ToArray())
                        if (!w.done && ReferenceEquals(w.wait, co) && frame > w.waitFrame && !w.owner.destroyed && w.owner.go.activeInHierarchy) Step(w);
                    return;
                }
                var cur = top.Current;
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = cur;
                co.waitFrame = frame;
                co.waitFixed = fixedSteps;
                co.eofFrame = inEndOfFrame ? frame + 1 : frame;
                if (cur is WaitForSeconds ws) co.until = Time.t + ws.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, int phase)
        {
            switch (co.wait)
            {
                case WaitForFixedUpdate _: return phase == Fixed && fixedSteps > co.waitFixed;
                case WaitForEndOfFrame _: return phase == EndOfFrame && frame >= co.eofFrame;
            }
            if (phase != Normal || frame <= co.waitFrame) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.t + 1e-7 >= co.until;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        static void RunCoroutines(int phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                if (Ready(co, phase)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- the frame ----
        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var mb in list)
                {
                    if (mb.started || mb.destroyed || !mb.onEnabled) continue;
                    mb.started = true;
                    if (Call(mb, FindMethod(mb.GetType(), "Start", 0), null, out var r) && r is IEnumerator e && mb.go.activeInHierarchy)
                        mb.StartCoroutine(e);
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.onEnabled && !mb.destroyed)
                {
                    var mi = FindMethod(mb.GetType(), message, 0);
                    if (mi != null) Call(mb, mi, null, out _);
                }
        }

        static void RunInvokes()
        {
            var due = invokes.Where(i => Time.t + 1e-7 >= i.due).OrderBy(i => i.due).ToList();
            foreach (var inv in due)
            {
                if (!invokes.Remove(inv) || inv.owner.destroyed) continue;
                var mi = FindMethod(inv.owner.GetType(), inv.method, 0);
                if (mi == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                else Call(inv.owner, mi, null, out _);
            }
        }

        internal static void Frame()
        {
            frame++;
            Input.NextFrame();
            Time.Advance(1f / 60f);
            var ops = sceneOps.ToArray();
            sceneOps.Clear();
            foreach (var op in ops) op();
            RunStarts();
            Time.accum += Time.deltaTime;
            while (Time.accum + 1e-7 >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                Time.accum -= Time.fixedDeltaTime;
                Time.ft += Time.fixedDeltaTime;
                Time.inFixed = true;
                Broadcast("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                fixedSteps++;
                RunCoroutines(Fixed);
                Time.inFixed = false;
            }
            RunStarts();
            Broadcast("Update");
            RunCoroutines(Normal);
            RunInvokes();
            Broadcast("LateUpdate");
            inEndOfFrame = true;
            RunCoroutines(EndOfFrame);
            foreach (var d in destroyTimed.Where(d => Time.t + 1e-7 >= d.due).ToArray())
            {
                destroyTimed.Remove(d);
                destroyQueue.Add(d.obj);
            }
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            inEndOfFrame = false;
            Compact();
        }

        static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(o => o.destroyed);
            bodies.RemoveAll(o => o.destroyed);
            colliders.RemoveAll(o => o.destroyed);
            invokes.RemoveAll(i => i.owner.destroyed);
        }

        internal static void Quit()
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Send(mb, "OnApplicationQuit");
        }

        // Active objects (and their components) of the type, in creation order; all of them with includeInactive.
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || !(includeInactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // Destroys every object (with OnDisable/OnDestroy) and forgets all loop state.
        internal static void Reset()
        {
            for (int pass = 0; pass < 5 && objects.Any(o => !o.destroyed); pass++)
                foreach (var go in objects.ToArray())
                    if (!go.destroyed && go.tr.p is null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); bodies.Clear(); colliders.Clear();
            coroutines.Clear(); invokes.Clear(); sceneOps.Clear(); pendingStart.Clear(); deferredWake.Clear();
            destroyQueue.Clear(); destroyTimed.Clear();
            deferWake = frame = fixedSteps = 0;
            inEndOfFrame = false;
        }
    }
}
