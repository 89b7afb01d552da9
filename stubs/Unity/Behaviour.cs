// Stand-in for the Unity engine (UnityEngine): Behaviour, MonoBehaviour (messages found by reflection,
// called by UnityStandIn.Step) and coroutines (yield null/int, WaitForSeconds, nested IEnumerator/Coroutine, WWW, ResourceRequest).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool en = true;
        public bool enabled
        {
            get => en;
            set { if (en == value) return; en = value; (this as MonoBehaviour)?.Refresh(); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, on, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, frame = Time.frameCount };
            c.stack.Push(routine);
            UnityStandIn.routines.Add(c);
            c.Advance();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { foreach (var c in UnityStandIn.routines) if (c.owner == this) c.done = true; }

        // Awake once when first active in the hierarchy; on while enabled and active.
        internal void Refresh()
        {
            if (dead || !go.live) return;
            if (!awoken && gameObject.activeInHierarchy) { awoken = true; Send("Awake"); if (dead) return; }
            bool act = gameObject.activeInHierarchy;
            if (!act) StopAllCoroutines();
            on = act && enabled;
        }

        static readonly Dictionary<(Type, string), MethodInfo> msgs = new();
        internal bool Has(string m) => Find(GetType(), m) != null;
        static MethodInfo Find(Type t, string m)
        {
            if (msgs.TryGetValue((t, m), out var mi)) return mi;
            for (var b = t; mi == null && b != typeof(MonoBehaviour); b = b.BaseType)
                mi = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == m && x.GetParameters().Length <= 1);
            return msgs[(t, m)] = mi;
        }
        internal object Send(string m, object arg = null)
        {
            var mi = Find(GetType(), m);
            if (mi == null) return null;
            try { return mi.Invoke(this, mi.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
    }

    public class YieldInstruction { internal virtual bool Waiting => false; }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new();
        internal object wait;
        internal double until;
        internal int frame;
        internal bool done;
        internal override bool Waiting => !done;

        internal void Advance()
        {
            if (done || UnityStandIn.now < until - 1e-6 || wait is YieldInstruction y && y.Waiting) return;
            wait = null;
            while (stack.Count > 0)
            {
                var e = stack.Peek();
                try { if (!e.MoveNext()) { stack.Pop(); continue; } }
                catch (Exception x) { Debug.LogException(x); break; }
                if (done) return;
                if (e.Current is IEnumerator inner) { stack.Push(inner); continue; }
                if (e.Current is WaitForSeconds w) until = UnityStandIn.now + w.seconds;
                else wait = e.Current;
                return;
            }
            done = true;
        }
    }
}
