// Stand-in for UnityEngine.Events: the delegates and the events that UI components raise; a
// listener added in code is called on Invoke, in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> _listeners = new List<Delegate>();

        public void RemoveAllListeners() { _listeners.Clear(); }
        /// <summary>
        /// Always 0 in this stub, which has no listeners set in the inspector; in Unity it counts
        /// those persistent listeners.
        /// </summary>
        public int GetPersistentEventCount() { return 0; }

        protected void Add(Delegate d) { if (d != null) _listeners.Add(d); }
        protected void Remove(Delegate d) { _listeners.Remove(d); }

        protected void Raise(params object[] args)
        {
            foreach (var d in _listeners.ToArray()) d.DynamicInvoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (var d in _listeners.ToArray()) ((UnityAction)d)(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (var d in _listeners.ToArray()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var d in _listeners.ToArray()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var d in _listeners.ToArray()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); }
    }
}
