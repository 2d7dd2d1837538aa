// Stands in for UnityEngine.Component, Behaviour and MonoBehaviour: the component's look-ups through its GameObject, the
// enabled state, the engine messages sent by name (Awake, OnEnable, Start, OnDisable, OnDestroy...) and the coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;
        internal virtual void Attach(GameObject go) => owner = go;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public Component GetComponent(string type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => owner.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => owner.GetComponentsInParent<T>(includeInactive);

        internal void DestroyComponent()
        {
            if (destroyed) return;
            if (this is Behaviour b) b.Deactivated(true);
            if (this is MonoBehaviour mb && mb.awoken) Messages.Send(mb, "OnDestroy");
            owner.components.Remove(this);
            OnObjectDestroyed();
        }
        internal override void OnObjectDestroyed()
        {
            base.OnObjectDestroyed();
            if (this is MonoBehaviour mb) Coroutines.StopAll(mb);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started, onEnableSent;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) Activated(); else Deactivated(false);
            }
        }
        internal void SetEnabledSilently(bool value) => isEnabled = value;
        public bool isActiveAndEnabled => !destroyed && isEnabled && gameObject != null && gameObject.activeInHierarchy;

        // The GameObject became active in the hierarchy (or the behaviour was enabled/added on an active object).
        internal void Activated()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                if (this is MonoBehaviour mb) Messages.Send(mb, "Awake");
            }
            if (isEnabled && !onEnableSent && !destroyed && gameObject.activeInHierarchy)
            {
                onEnableSent = true;
                if (this is MonoBehaviour mb) Messages.Send(mb, "OnEnable");
                HostLoop.Register(this);
            }
        }
        // Disabled, or (objectInactive) its GameObject left the active hierarchy, which also stops its coroutines.
        internal void Deactivated(bool objectInactive)
        {
            if (objectInactive && this is MonoBehaviour owner) Coroutines.StopAll(owner);
            if (!onEnableSent) return;
            onEnableSent = false;
            if (this is MonoBehaviour mb) Messages.Send(mb, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }

    // Finds and calls engine messages by name, private ones and those declared on base classes included.
    internal static class Messages
    {
        static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int args)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + args;
            if (cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == args && !m.ContainsGenericParameters) { found = m; break; }
                if (found != null) break;
            }
            cache[key] = found;
            return found;
        }

        // Calls the message; an exception is logged and the caller goes on, as the engine does. Returns the result.
        internal static object Send(object target, string name, object arg = null)
        {
            MethodInfo m = (arg != null ? Find(target.GetType(), name, 1) : null) ?? Find(target.GetType(), name, 0);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // In this stub, any message whose method returns an IEnumerator is started as a
                // coroutine while the behaviour is active and enabled, Awake and Update included.
                // Unity runs Start and some event messages as coroutines, but it reports an error
                // for Awake or Update declared that way.
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.isActiveAndEnabled) return mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
