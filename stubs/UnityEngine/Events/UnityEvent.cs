// Stand-in for UnityEngine.Events (engine not available here): UnityEvent listener lists and UnityAction delegates.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // Clone() gives a copy with its own listener list, so Instantiate's clones don't share listeners.
    [Serializable]
    public abstract class UnityEventBase : ICloneable
    {
        internal List<Delegate> calls = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) calls.Add(d); }
        /// <summary>
        /// Only the last matching registration is removed, so a listener added twice still fires
        /// once. Unity's RemoveListener drops every registration with the same target and method.
        /// </summary>
        protected void Remove(Delegate d) { int i = calls.LastIndexOf(d); if (i >= 0) calls.RemoveAt(i); }
        protected Delegate[] Snapshot() { return calls.ToArray(); }
        public void RemoveAllListeners() { calls.Clear(); }
        public int GetListenerCount() { return calls.Count; }
        public object Clone() { var e = (UnityEventBase)MemberwiseClone(); e.calls = new List<Delegate>(calls); return e; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
}
