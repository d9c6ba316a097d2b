// Stand-in for Unity's coroutines and yield instructions: a coroutine runs to its first yield at
// once, then resumes in the frame loop when what it waits for (a frame, simulated seconds, the
// end of the frame, a condition, a nested coroutine, an AsyncOperation) is done.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;
        public WaitForSecondsRealtime(float time) { _until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < _until; } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Unlike Unity, which resumes a coroutine that yields this after the next FixedUpdate, Ready
    /// here has no case for it, so it resumes on the next frame's tick, as a null yield does.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return _predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object waitFor;
        internal float resumeAt;
        internal int frame;
        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        /// <summary>
        /// Complete runs whatever allowSceneActivation says. Unity holds a scene load at progress
        /// 0.9 while allowSceneActivation is false.
        /// </summary>
        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            var c = completed;
            if (c != null) c(this);
        }
    }
}

namespace UnityEngine.StandIn
{
    internal static class Coroutines
    {
        private static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static void Clear() { Running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            Running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, object key)
        {
            foreach (var co in Running.ToArray())
            {
                if (!ReferenceEquals(co.owner, owner) || co.done) continue;
                if (ReferenceEquals(co, key) || ReferenceEquals(co.routine, key) || (key is string s && co.methodName == s))
                    co.done = true;
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in Running) if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        internal static void StopAllOn(GameObject go)
        {
            foreach (var co in Running) if (co.owner != null && ReferenceEquals(co.owner._gameObject, go)) co.done = true;
        }

        /// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
        private static void Advance(Coroutine co)
        {
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Engine.ReportException(e);
                more = false;
            }
            if (!more || co.done)
            {
                co.done = true;
                return;
            }
            var y = co.routine.Current;
            if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                y = co.owner.StartCoroutine(nested);
            co.waitFor = y;
            co.frame = Time.frameCount;
            if (y is WaitForSeconds w) co.resumeAt = Time.time + w._seconds;
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            var y = co.waitFor;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || co.frame == Time.frameCount) return false;
            if (y is WaitForSeconds) return Time.time >= co.resumeAt - 1e-5f;
            if (y is Coroutine c) return c.done;
            if (y is AsyncOperation op) return op.isDone;
            if (y is CustomYieldInstruction cy)
            {
                try { return !cy.keepWaiting; }
                catch (Exception e) { Engine.ReportException(e); co.done = true; return false; }
            }
            return true;
        }

        /// <summary>Resumes every coroutine whose wait is over; called once after Update and once
        /// at the end of the frame.</summary>
        internal static void Tick(bool endOfFrame)
        {
            var snapshot = Running.ToArray();
            foreach (var co in snapshot)
            {
                if (co.done) continue;
                if (co.owner == null) { co.done = true; continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
            Running.RemoveAll(c => c.done);
        }
    }
}
