using System;
using System.IO;
using System.Reflection;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Tests.Story
{
    /// <summary>
    /// A story scene for one test: the player's stats, an event system, the accessibility hub past its gate (test code
    /// only) ticked each frame as the game's scene controller does, and what the hub speaks.
    /// </summary>
    internal sealed class StoryScene : IDisposable
    {
        readonly ModWorld mod = new ModWorld();
        readonly Action tick = AccessibilityRuntime.TickPanelNavigation;
        public readonly PlayerStatData Stats;

        public StoryScene()
        {
            mod.PassGate();
            Stats = ScriptableObject.CreateInstance<PlayerStatData>();
            Set(Stats, "_list", new System.Collections.Generic.List<GameStat>());
            foreach (var type in new[] { GameStatType.銀兩, GameStatType.命運 })
                Stats.List.Add(Set(Set(ScriptableObject.CreateInstance<GameStat>(), "_type", type), "_max", 9999));
            Set(ScriptableObject.CreateInstance<PlayerStatManagerData>(), "_stats", Stats);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            HostLoop.Updating += tick;
        }

        public static GameObject Node(string name, Transform parent, float y = 0f)
        {
            var node = new GameObject(name, typeof(RectTransform));
            node.transform.SetParent(parent, false);
            node.transform.localPosition = new Vector3(0f, y, 0f);
            return node;
        }

        public static Text Label(string name, Transform parent, string text, float y = 0f)
        {
            var label = Node(name, parent, y).AddComponent<Text>();
            label.text = text;
            return label;
        }

        public static Button Button(string name, Transform parent, string text, float y = 0f)
        {
            var button = Node(name, parent, y).AddComponent<Button>();
            Label("Text", button.transform, text);
            return button;
        }

        /// <summary>The text of the last interrupting announcement ("" when none).</summary>
        public string Spoken() => mod.Spoken();

        public void Dispose()
        {
            HostLoop.Updating -= tick;
            mod.Dispose();
        }
    }
}
