// Stands in for UnityEngine.ScriptableObject: a data object kept among the live objects, created by CreateInstance
// (Awake and OnEnable sent as the engine does) and removed by Destroy (OnDisable, OnDestroy).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> all = new List<ScriptableObject>();

        public ScriptableObject()
        {
            all.Add(this);
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Initialize();
            return so;
        }
        internal void Initialize()
        {
            Messages.Send(this, "Awake");
            Messages.Send(this, "OnEnable");
        }

        internal override void OnObjectDestroyed()
        {
            if (destroyed) return;
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
            all.Remove(this);
            base.OnObjectDestroyed();
        }

    }
}
