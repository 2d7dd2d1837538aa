// Stands in for the engine's coroutine scheduler and yield instructions (YieldInstruction, Coroutine, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, CustomYieldInstruction, WaitUntil, AsyncOperation). A coroutine
// runs to its first yield when started and then advances in HostLoop.Step; a yielded IEnumerator runs nested.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        readonly float waitTime;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    // A piece of work that finishes later (scene loads, unloads); the stand-in that starts it calls Complete.
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only completion is kept here; Unity's AsyncOperation also has progress,
        /// allowSceneActivation and a completed event.
        /// </summary>
        public bool isDone { get; private set; }
        internal void Complete() => isDone = true;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c == null) return;
            c.done = true;
            running.Remove(c);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.ToArray()) if (ReferenceEquals(c.owner, owner)) Stop(c);
        }
        internal static void Clear() => running.Clear();

        // One pass over the running coroutines: those whose wait is over move on to their next yield.
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done) continue;
                if (ReferenceEquals(c.owner, null) || c.owner.destroyed) { Stop(c); continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.wait)
            {
                case null: return !endOfFrame;
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= c.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return !endOfFrame;
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Stop(c); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = current;
                if (current is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                if (current is Coroutine other && other.done) continue;
                if (current is AsyncOperation op && op.isDone) continue;
                return;
            }
        }
    }
}
