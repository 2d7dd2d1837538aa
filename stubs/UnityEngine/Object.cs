// Stands in for UnityEngine.Object: identity, names, the "fake null" of destroyed objects, Destroy, Instantiate and the
// Find* look-ups over the live objects held by the stand-in's GameObjects and ScriptableObjects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // Destroy acts at once (the object compares equal to null right after the call); a delay waits scaled time.
        public static void Destroy(Object obj) => DestroyImmediate(obj);
        /// <summary>
        /// A delay of zero or less destroys the object at once here. Unity's Destroy always waits
        /// at least until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            if (t <= 0f) DestroyImmediate(obj);
            else HostLoop.DestroyLater(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyGameObject();
            else if (obj is Transform tr) Debug.LogError("Can't destroy Transform component of '" + tr.gameObject.name + "'.");
            else if (obj is Component c) c.DestroyComponent();
            else obj.OnObjectDestroyed();
        }
        internal virtual void OnObjectDestroyed() => destroyed = true;
        // A field-by-field copy with an identity of its own (Instantiate of an asset such as a Material).
        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            copy.name = name + "(Clone)";
            return copy;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // For a child object, its root is marked here without complaint. Unity applies
            // DontDestroyOnLoad only to root GameObjects or their components, and warns for
            // others.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T), false).OfType<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Live(type, false).ToArray();
        /// <summary>
        /// The sort mode is ignored: results always come in the order of GameObject.all and then
        /// ScriptableObject.all. Unity sorts by instance ID when asked for InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
        // Live objects of a type: components on (active) GameObjects, the GameObjects themselves, ScriptableObjects.
        internal static IEnumerable<Object> Live(Type type, bool includeInactive)
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (ScriptableObject so in ScriptableObject.all.ToArray())
                if (!so.destroyed && type.IsInstanceOfType(so)) yield return so;
        }
    }
}
