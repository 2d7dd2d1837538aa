// Stands in for UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityEventBase, UnityAction delegates): runtime
// listeners added, removed and invoked in order. Persistent (inspector-set) listeners don't exist without an editor,
// so the persistent-listener queries report none.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();

        public int GetPersistentEventCount() => 0;
        public Object GetPersistentTarget(int index) => throw new ArgumentOutOfRangeException(nameof(index));
        public string GetPersistentMethodName(int index) => throw new ArgumentOutOfRangeException(nameof(index));
        public void RemoveAllListeners() => listeners.Clear();

        internal void Add(Delegate d) => listeners.Add(d);
        internal void Remove(Delegate d)
        {
            int i = listeners.LastIndexOf(d);
            if (i >= 0) listeners.RemoveAt(i);
        }
        internal Delegate[] Snapshot() => listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke()
        {
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
