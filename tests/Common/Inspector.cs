/*
 * Fills a test scene's serialized references the way editor setup would, with one Inspector per
 * scene. Build adds a component to an inactive holder, and Wire walks that component's fields and
 * those of its base classes. Each empty field gets a child object, a shared asset, an empty
 * collection or a new serializable class, and Wire then recurses into whatever it made. Assets are
 * cached per type in each instance, so every field of one asset type receives the same object.
 * Recursion stops four levels down, at depth 4.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Mortal.Tests
{
    /// <summary>
    /// Plays the inspector's part for a scene: every empty serialized reference gets an object of its own (a child
    /// object holding a component of the field's type, one asset per type, empty arrays and lists, new serializable
    /// classes).
    /// </summary>
    internal class Inspector
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();

        public T Asset<T>() where T : ScriptableObject => (T)Asset(typeof(T), 0);

        ScriptableObject Asset(Type type, int depth)
        {
            if (assets.TryGetValue(type, out ScriptableObject found)) return found;
            var asset = ScriptableObject.CreateInstance(type);
            // The asset is stored before it is wired, so any field that leads back to the same
            // asset type gets this instance, which also ends that recursion.
            assets[type] = asset;
            Wire(asset, null, depth);
            return asset;
        }

        /// <summary>An object holding T with its references wired, inactive unless asked, so the caller can finish
        /// it before it wakes.</summary>
        public T Build<T>(string name, bool active = false) where T : Component
        {
            var holder = new GameObject(name);
            holder.SetActive(false);
            var component = holder.AddComponent<T>();
            // Wire receives the holder's transform, so the objects made for component fields
            // become children of this holder.
            Wire(component, holder.transform, 0);
            holder.SetActive(active);
            return component;
        }

        void Wire(object target, Transform parent, int depth)
        {
            if (depth > 3) return;
            // Only types from assemblies whose names start with "Mortal" are walked, so the loop
            // stops at the first engine or system base class.
            for (Type t = target.GetType(); t != null && t.Assembly.GetName().Name.StartsWith("Mortal"); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    Type ft = f.FieldType;
                    // Fields that are already set, private fields without SerializeField, and
                    // fields of the declaring type itself are left alone. The last rule keeps a
                    // type from building a chain of copies of itself.
                    if (f.GetValue(target) != null || ft == t || (!f.IsPublic && !f.IsDefined(typeof(SerializeField)))) continue;
                    if (ft == typeof(GameObject)) f.SetValue(target, Child(f.Name, parent));
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && parent != null)
                    {
                        // This branch needs a parent. When Wire is reached through an asset, the
                        // parent is null, so component fields stay empty, while GameObject fields
                        // still get a new root object.
                        var child = Child(f.Name, parent);
                        // A Transform field takes the child's own transform, because a second
                        // Transform cannot be added to an object.
                        var component = ft == typeof(Transform) ? child.transform : child.AddComponent(ft);
                        f.SetValue(target, component);
                        Wire(component, child.transform, depth + 1);
                    }
                    else if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(target, Asset(ft, depth + 1));
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft.IsSerializable && ft.GetConstructor(Type.EmptyTypes) != null && ft != typeof(string))
                    {
                        object value = Activator.CreateInstance(ft);
                        f.SetValue(target, value);
                        // A serializable class hangs its component fields under the same parent as
                        // its owner.
                        Wire(value, parent, depth + 1);
                    }
                }
        }

        static GameObject Child(string name, Transform parent)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }
    }
}
