global using static Mortal.Tests.TestKit;
using System;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Tests
{
    /// <summary>
    /// What every part's tests do in place of the editor and the player: serialized fields set as the inspector would,
    /// labelled UI objects, key presses one frame long, and a wait for the navigators' probes.
    /// </summary>
    internal static class TestKit
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Sets each named field (field, value, field, value...), looked up through the base types.</summary>
        public static T Set<T>(T target, params object[] fieldValues)
        {
            for (int i = 0; i < fieldValues.Length; i += 2) Field(target, (string)fieldValues[i]).SetValue(target, fieldValues[i + 1]);
            return target;
        }

        public static object Get(object target, string field) => Field(target, field).GetValue(target);

        static FieldInfo Field(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields);
                if (f != null) return f;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>A component on a new object under parent; an inactive object waits for SetActive to wake.</summary>
        public static T Add<T>(Transform parent, string name = null, bool active = true) where T : Component
        {
            var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
            go.SetActive(active);
            if (parent != null) go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        public static Text Label(Transform parent, string text, string name = "Text")
        {
            Text label = Add<Text>(parent, name);
            label.text = text;
            return label;
        }

        /// <summary>A button with its label in a child Text.</summary>
        public static Button Button(Transform parent, string label, string name = "Button")
        {
            Button button = Add<Button>(parent, name);
            Label(button.transform, label);
            return button;
        }

        /// <summary>One frame with the keys down, then one with them up.</summary>
        public static void Press(params Key[] keys)
        {
            foreach (Key key in keys) Keyboard.current.SetKey(key, true);
            HostLoop.Step();
            foreach (Key key in keys) Keyboard.current.SetKey(key, false);
            HostLoop.Step();
        }

        /// <summary>
        /// A frame after the navigators' 300 ms scene probes have come round again, so a screen opened now is found
        /// even when a probe just came up empty.
        /// </summary>
        public static void Settle()
        {
            Thread.Sleep(310);
            HostLoop.Step();
        }
    }
}
