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
    /// Plays the scene's part for the screen tests: game panels with their serialized fields set, menu buttons and an event
    /// system.
    /// </summary>
    internal static class ScreenKit
    {
        /// <summary>A component on a new object under parent (inactive when there is no parent, so the caller sets
        /// the fields the panel's Awake reads before activating it).</summary>
        public static T Make<T>(Transform parent, params object[] fieldValues) where T : Component =>
            Set(Add<T>(parent, null, parent != null), fieldValues);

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
    }
}
