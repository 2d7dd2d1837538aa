// Stands in for the engine's object cloning behind Object.Instantiate: a GameObject hierarchy (or a ScriptableObject) is
// copied through its serialized fields (public or [SerializeField], not [NonSerialized]); references to objects inside
// the copied hierarchy point at their copies, other object references are kept, plain serializable values are copied.
// Awake/OnEnable run on the copies once they are in place, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                copy.Initialize();
                return copy;
            }
            if (!(original is GameObject) && !(original is Component)) return original.ShallowCopy();

            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);

            Transform rt = root.transform, st = source.transform;
            rt.localPosition = st.localPosition;
            rt.localRotation = st.localRotation;
            rt.localScale = st.localScale;
            rt.SetParentRaw(parent);
            if (parent != null && worldPositionStays)
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
            }
            if (position.HasValue) rt.position = position.Value;
            if (rotation.HasValue) rt.rotation = rotation.Value;

            root.SendActivation(new List<GameObject>());
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform, parent);
            copy.SetActiveSilently(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.layer = source.layer;
            copy.tag = source.tag;
            if (source.transform is RectTransform srt && copy.transform is RectTransform crt)
            {
                crt.anchorMin = srt.anchorMin;
                crt.anchorMax = srt.anchorMax;
                crt.pivot = srt.pivot;
                crt.sizeDelta = srt.sizeDelta;
            }
            if (parent != null)
            {
                copy.transform.localPosition = source.transform.localPosition;
                copy.transform.localRotation = source.transform.localRotation;
                copy.transform.localScale = source.transform.localScale;
            }
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledSilently(b.enabled);
                copy.AddComponentSilently(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, copy.transform, map);
            copy.SetActiveSilently(source.activeSelf);
            return copy;
        }

        internal static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
               && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        // The fields the engine saves; the stand-ins' own components keep their state in plain fields, all of which count.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type, bool standIns = false)
        {
            for (Type t = type; t != null && !EngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) || (standIns && t.Assembly == typeof(Object).Assembly && !f.IsNotSerialized && !f.IsLiteral)) yield return f;
        }
        static bool EngineBase(Type t)
            => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType(), true))
                if (CanCopy(f.FieldType)) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        /// <summary>
        /// Any struct, and arrays or lists whose elements are themselves arrays or lists, count as
        /// copyable here. Unity serializes only structs marked Serializable and no nested arrays or
        /// lists.
        /// </summary>
        static bool CanCopy(Type t)
            => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType
               || (t.IsArray && CanCopy(t.GetElementType()))
               || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && CanCopy(t.GetGenericArguments()[0]))
               || (t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t));

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a plain serializable class stays null in the copy; Unity's
            // serializer gives such a field a new instance instead.
            if (value == null || depth > 10) return null;
            Type t = value.GetType();
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Array array)
            {
                Array result = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return result;
            }
            if (value is IList list && t.IsGenericType)
            {
                IList result = (IList)Activator.CreateInstance(t);
                foreach (object item in list) result.Add(CopyValue(item, map, depth + 1));
                return result;
            }
            if (!t.IsValueType && !t.IsSerializable) return value;
            object made = t.IsValueType ? value : NewOf(t);
            foreach (FieldInfo f in SerializedFields(t, true))
                if (CanCopy(f.FieldType)) f.SetValue(made, CopyValue(f.GetValue(value), map, depth + 1));
            return made;
        }

        static object NewOf(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
        }
    }
}
