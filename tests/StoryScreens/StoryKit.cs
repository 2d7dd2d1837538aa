using System;
using System.Reflection;
using System.Threading;
using Lean.Localization;
using Mortal.Core;
using Mortal.Tests.Mod;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Tests.StoryScreens
{
    /// <summary>
    /// Plays the scene's part for the story screens: the game's panels and tabs, input actions, and the game's
    /// SceneController whose Update ticks the hub.
    /// </summary>
    internal static class StoryKit
    {
        /// <summary>
        /// The run behind the gate with the story scene's systems: Chinese text (key, text, key, text...), the language
        /// manager, an event system and the ticking scene controller.
        /// </summary>
        public static void Scene(ModWorld world, params string[] zh)
        {
            world.PassGate();
            for (int i = 0; i < zh.Length; i += 2) LeanLocalization.AddTranslation("zh", zh[i], zh[i + 1]);
            LeanLocalization.CurrentLanguage = "zh";
            Add<LocalizationManager>(null);
            Add<EventSystem>(null);
            // the game's scene switcher, whose Update is the hub's tick once a frame; its first frame (Start loads the
            // title scene and kills every tween) is run here, before the screen is built
            Add<SceneController>(null);
            HostLoop.Step();
        }

        /// <summary>
        /// The panel's window (its _commonPanel, with the scroll frame): the panel's Open shows it, and showing it
        /// calls the panel's OnPanelOpen.
        /// </summary>
        public static Transform Window(Component panel, UnityAction opened)
        {
            CommonPanel window = Card(panel.transform, "Window", false);
            var response = new UnityEvent();
            response.AddListener(opened);
            Set(window, "_openResponse", response);
            Set(panel, "_commonPanel", window);
            Set(panel, "_scrollWindow", Add<ScrollWindowBackground>(window.transform));
            return window.transform;
        }

        /// <summary>A scene listener handing each raise of the event asset to the response.</summary>
        public static void Listen<T>(object gameEvent, object response, string eventField = "_itemEvent", string responseField = "_itemResponse")
            where T : Component
        {
            T listener = Add<T>(null, typeof(T).Name, false);
            Set(listener, eventField, gameEvent);
            Set(listener, responseField, response);
            listener.gameObject.SetActive(true);
        }

        /// <summary>A fading panel that raises no events and stays as it is at start.</summary>
        public static CommonPanel Card(Transform parent, string name, bool active)
        {
            CommonPanel card = Add<CommonPanel>(parent, name, active);
            Set(card, "_openEvent", new GameEvent[0]);
            Set(card, "_closeEvent", new GameEvent[0]);
            Set(card, "_hideWhenStart", false);
            return card;
        }

        public static MenuToggleButton Tab(Transform parent, string label)
        {
            MenuToggleButton tab = Add<MenuToggleButton>(parent, label, false);
            tab.gameObject.AddComponent<Button>();
            Label(tab.transform, label);
            Set(tab, "_normal", Add<RectTransform>(tab.transform, "Normal").gameObject);
            Set(tab, "_enable", Add<RectTransform>(tab.transform, "Enable").gameObject);
            tab.gameObject.SetActive(true);
            return tab;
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
    }
}
