// Stands in for UnityEngine.GameObject: holds its components and (through its Transform) its children, keeps the active
// state and sends Awake/OnEnable/OnDisable/OnDestroy by name as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad, destroying;
        internal Scene sceneOf;
        bool active = true;
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, null) { }
        public GameObject(string name, params Type[] components) : this(name, false, null)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect, Transform parent)
        {
            this.name = name;
            sceneOf = SceneManager.GetActiveScene();
            all.Add(this);
            tr = rect ? new RectTransform() : new Transform();
            tr.Attach(this);
            components.Add(tr);
            if (parent != null) tr.SetParentRaw(parent);
        }

        public GameObject gameObject => this;
        public Transform transform => tr;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Scene scene => transform.root.gameObject.sceneOf;
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);

        internal void SetActiveSilently(bool value) => active = value;
        public void SetActive(bool value)
        {
            // On a destroyed object this returns silently here, while Unity throws
            // MissingReferenceException when a destroyed GameObject is used.
            if (active == value || destroyed) return;
            List<GameObject> before = Hierarchy(true).Where(g => g.activeInHierarchy).ToList();
            active = value;
            SendActivation(before);
        }

        // Compares the subtree's activeInHierarchy with what it was and sends the messages for the changes.
        internal void SendActivation(List<GameObject> wasActive)
        {
            foreach (GameObject g in Hierarchy(true))
            {
                bool was = wasActive.Contains(g), now = g.activeInHierarchy;
                if (was == now) continue;
                foreach (Component c in g.components.ToArray())
                    if (c is Behaviour b) { if (now) b.Activated(); else b.Deactivated(true); }
            }
        }

        // This object and its descendants, depth first.
        internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in tr.children.ToArray())
                foreach (GameObject g in child.gameObject.Hierarchy(includeInactive)) yield return g;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return tr;
            if (componentType == typeof(RectTransform))
            {
                if (tr is RectTransform) return tr;
                RectTransform rt = new RectTransform();
                rt.CopyFrom(tr);
                tr = rt;
                rt.Attach(this);
                components[0] = rt;
                return rt;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            // Only the first type named by each RequireComponent is added here. Unity's attribute
            // can name up to three types and adds any that are missing before the new component.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            AddComponentSilently(c);
            if (c is Behaviour b && activeInHierarchy) b.Activated();
            return c;
        }
        internal void AddComponentSilently(Component c)
        {
            c.Attach(this);
            components.Add(c);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (!c.destroyed && (c.GetType().FullName == type || c.GetType().Name == type)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Hierarchy(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            for (Transform t = tr; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (GameObject root in all.Where(g => g.tr.parent == null && g.activeInHierarchy && g.name == parts[0]).ToArray())
                {
                    Transform t = parts.Length == 1 ? root.tr : root.tr.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return all.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        internal void DestroyGameObject()
        {
            if (destroyed || destroying) return;
            List<GameObject> subtree = Hierarchy(true).ToList();
            foreach (GameObject g in subtree) g.destroying = true;
            if (activeInHierarchy)
            {
                List<GameObject> before = subtree.Where(g => g.activeInHierarchy).ToList();
                active = false;
                SendActivation(before);
            }
            tr.SetParentRaw(null);
            subtree.Reverse();
            foreach (GameObject g in subtree)
            {
                all.Remove(g);
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken) Messages.Send(mb, "OnDestroy");
                    c.OnObjectDestroyed();
                }
                g.OnObjectDestroyed();
            }
        }
    }
}
