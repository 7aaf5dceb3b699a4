// Stand-in for UnityEngine.MonoBehaviour and coroutines: lifecycle flags, StartCoroutine and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, live;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException("routine");
            if (go == null || !go.activeInHierarchy || destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(co);
            co.Advance();
            return co;
        }
        public void StopAllCoroutines() { foreach (var c in EngineLoop.coroutines) if (c.owner == this) c.Stop(); }
    }

    public partial class YieldInstruction { }
    public sealed partial class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A running coroutine: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        readonly List<IEnumerator> stack = new List<IEnumerator>();
        object wait;
        int waitFrame;
        float waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Add(routine); }

        internal void Stop() { done = true; stack.Clear(); }

        /// <summary>Which frame phase may resume this coroutine now (0 update, 1 fixed, 2 end of frame).</summary>
        internal bool Ready(int phase)
        {
            if (done) return false;
            if (wait is WaitForFixedUpdate) return phase == 1;
            if (wait is WaitForEndOfFrame) return phase == 2;
            if (phase != 0) return false;
            if (wait is Coroutine) return ((Coroutine)wait).done;
            if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
            if (wait is WWW) return ((WWW)wait).isDone;
            if (wait is WaitForSeconds) return Time.frameCount > waitFrame && Time.time >= waitUntil - 1e-5f;
            return Time.frameCount > waitFrame;
        }

        internal void Advance()
        {
            wait = null;
            while (stack.Count > 0 && !done)
            {
                IEnumerator e = stack[stack.Count - 1];
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (done) return;   // it stopped its owner's coroutines, itself among them
                if (!moved) { stack.RemoveAt(stack.Count - 1); continue; }
                object cur = e.Current;
                if (cur is IEnumerator) { stack.Add((IEnumerator)cur); continue; }
                wait = cur;
                waitFrame = Time.frameCount;
                if (cur is WaitForSeconds) waitUntil = Time.time + ((WaitForSeconds)cur).seconds;
                return;
            }
            done = true;
            // A coroutine waiting on this one resumes right away, in the same frame.
            foreach (var co in EngineLoop.coroutines.ToArray())
                if (co.wait == this && !co.done && co.owner && co.owner.go.activeInHierarchy) co.Advance();
        }
    }

    /// <summary>Finds and calls the messages the engine sends by name (any access, inherited, 0 or 1 parameter).</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Find(Type type, string name)
        {
            MethodInfo m;
            if (cache.TryGetValue((type, name), out m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var mi in t.GetMethods(All))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; if (mi.GetParameters().Length == 0) break; }
            cache[(type, name)] = m;
            return m;
        }

        /// <summary>An engine message: without an argument only a parameterless method is called; with one, either form.</summary>
        internal static void Send(MonoBehaviour mb, string name) { Send(mb, name, null, false); }
        internal static void Send(MonoBehaviour mb, string name, object arg) { Send(mb, name, arg, true); }
        static void Send(MonoBehaviour mb, string name, object arg, bool hasArg)
        {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null) return;
            bool takesArg = m.GetParameters().Length == 1;
            if (takesArg && !hasArg) return;
            Invoke(mb, m, takesArg ? new[] { arg } : null);
        }

        internal static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                // Here a message of any name that returns an IEnumerator becomes a coroutine.
                // Unity accepts the coroutine form only for some messages, such as Start, and
                // reports a script error for Update.
                object r = m.Invoke(mb, args);
                var e = r as IEnumerator;
                if (e != null && mb.go != null && mb.go.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (Exception ex) { Debug.LogException(ex); }
        }
    }
}
