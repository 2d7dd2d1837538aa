using System;
using System.Reflection;
using Mortal.Core;
using OBB.Framework.ScriptableEvent;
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

        /// <summary>A button with its label in a child Text.</summary>
        public static Button Button(Transform parent, string label)
        {
            Button button = Make<Button>(parent);
            Make<Text>(button.transform).text = label;
            return button;
        }

        /// <summary>A button with the game's MenuToggleButton look on it.</summary>
        public static Button MenuButton(Transform parent, string label)
        {
            Button button = Button(parent, label);
            Set(button.gameObject.AddComponent<MenuToggleButton>(), "_normal", new GameObject(), "_enable", new GameObject());
            return button;
        }

        /// <summary>A panel the game shows and hides through CommonPanel (no open or close events wired).</summary>
        public static CommonPanel Panel(Transform parent) =>
            Make<CommonPanel>(parent, "_openEvent", new GameEvent[0], "_closeEvent", new GameEvent[0]);

        /// <summary>The game's persistent scene controller, whose Update ticks the hub each frame.</summary>
        public static void Ticker() => Make<SceneController>(null).gameObject.SetActive(true);

        /// <summary>The game's localization object, with the given key/text pairs as the current language.</summary>
        public static void Localize(params string[] pairs)
        {
            Lean.Localization.LeanLocalization.CurrentLanguage = "zh";
            for (int i = 0; i < pairs.Length; i += 2) Lean.Localization.LeanLocalization.AddTranslation("zh", pairs[i], pairs[i + 1]);
            new GameObject("Localization").AddComponent<LocalizationManager>();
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
