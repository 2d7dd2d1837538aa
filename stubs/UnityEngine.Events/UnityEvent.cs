// Stands in for UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityEventBase, UnityAction delegates): runtime
// listeners added, removed and invoked in order. Persistent (inspector-set) listeners are wired by the host with
// AddPersistentListener, as the editor would; they are serialized (Instantiate keeps them), reported by the
// persistent-listener queries and invoked first.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();
        readonly List<PersistentCall> persistent = new List<PersistentCall>();

        [Serializable]
        struct PersistentCall { public Object target; public string methodName; }

        public void AddPersistentListener(Object target, string methodName) => persistent.Add(new PersistentCall { target = target, methodName = methodName });
        public int GetPersistentEventCount() => persistent.Count;
        public Object GetPersistentTarget(int index) => persistent[index].target;
        public string GetPersistentMethodName(int index) => persistent[index].methodName;
        public void RemoveAllListeners() => listeners.Clear();

        internal void Add(Delegate d) => listeners.Add(d);
        internal void Remove(Delegate d)
        {
            int i = listeners.LastIndexOf(d);
            if (i >= 0) listeners.RemoveAt(i);
        }
        internal Delegate[] Snapshot() => listeners.ToArray();

        // Each persistent call whose target lives: the named method taking the event's argument, else taking none.
        internal void InvokePersistent(object arg, bool hasArg)
        {
            foreach (var call in persistent.ToArray())
            {
                if (call.target == null) continue;
                MethodInfo m = (hasArg ? Messages.Find(call.target.GetType(), call.methodName, 1) : null) ?? Messages.Find(call.target.GetType(), call.methodName, 0);
                m?.Invoke(call.target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke()
        {
            InvokePersistent(null, false);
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
            InvokePersistent(arg0, true);
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
