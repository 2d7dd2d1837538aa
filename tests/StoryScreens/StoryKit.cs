using System;
using System.Reflection;
using Mortal.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Tests.StoryScreens
{
    /// <summary>
    /// Plays the scene's part for the story screens: serialized fields set as the inspector would, labelled UI
    /// objects, key presses through the Keyboard stand-in, and the game's SceneController whose Update ticks the hub.
    /// </summary>
    internal static class StoryKit
    {
        public static T Set<T>(T target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>A component on a new object under parent; an inactive object waits for SetActive to wake.</summary>
        public static T Add<T>(Transform parent, string name = null, bool active = true) where T : Component
        {
            var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
            go.SetActive(active);
            if (parent != null) go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        public static Text Label(Transform parent, string text, string name = "Text")
        {
            Text label = Add<Text>(parent, name);
            label.text = text;
            return label;
        }

        public static Button Button(Transform parent, string label, string name = "Button")
        {
            Button button = Add<Button>(parent, name);
            Label(button.transform, label);
            return button;
        }

        public static InputActionAsset Actions(params string[] paths)
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            foreach (string path in paths)
            {
                string[] parts = path.Split('/');
                FindMap(asset, parts[0]).AddAction(parts[1]);
            }
            return asset;
        }

        static InputActionMap FindMap(InputActionAsset asset, string name)
        {
            foreach (InputActionMap map in asset.actionMaps) if (map.name == name) return map;
            return asset.AddActionMap(name);
        }

        /// <summary>The game's scene switcher; its Update is the hub's tick once a frame.</summary>
        public static void Ticker() => Add<SceneController>(null);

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
