using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Tests.Screens
{
    /// <summary>
    /// Plays the scene's part for the screen tests: game panels with their serialized fields set, labelled buttons, an
    /// event system, and key presses one frame long.
    /// </summary>
    internal static class ScreenKit
    {
        /// <summary>A component on a new object under parent (inactive when there is no parent, so the caller sets
        /// the fields the panel's Awake reads before activating it).</summary>
        public static T Make<T>(Transform parent, params object[] fieldValues) where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            if (parent == null) go.SetActive(false);
            else go.transform.SetParent(parent, false);
            T component = go.GetComponent<T>() ?? go.AddComponent<T>();
            return Set(component, fieldValues);
        }

        public static T Set<T>(T target, params object[] fieldValues)
        {
            for (int i = 0; i < fieldValues.Length; i += 2)
            {
                FieldInfo field = null;
                for (Type t = target.GetType(); field == null && t != null; t = t.BaseType)
                    field = t.GetField((string)fieldValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field == null) throw new MissingFieldException(target.GetType().Name, (string)fieldValues[i]);
                field.SetValue(target, fieldValues[i + 1]);
            }
            return target;
        }

        /// <summary>A button with its label in a child Text, named as the game names them.</summary>
        public static Button Button(Transform parent, string label, string name = "Button")
        {
            Button button = Make<Button>(parent);
            button.name = name;
            Make<Text>(button.transform).text = label;
            return button;
        }

        public static EventSystem Events() => new GameObject("EventSystem").AddComponent<EventSystem>();

        /// <summary>One frame with the key down, then one with it up.</summary>
        public static void Press(Key key)
        {
            Keyboard.current.SetKey(key, true);
            HostLoop.Step();
            Keyboard.current.SetKey(key, false);
            HostLoop.Step();
        }
    }
}
