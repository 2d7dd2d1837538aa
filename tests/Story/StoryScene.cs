using System;
using System.IO;
using System.Reflection;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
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
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly string root = Path.Combine(Path.GetTempPath(), "mortal-story-" + Guid.NewGuid().ToString("N"));
        readonly Action tick = AccessibilityRuntime.TickPanelNavigation;
        public readonly PlayerStatData Stats;

        public StoryScene()
        {
            HostLoop.Reset();
            Directory.CreateDirectory(Path.Combine(root, "Mortal_Data"));
            Application.dataPath = Path.Combine(root, "Mortal_Data");
            foreach (var field in new[] { "_eventPath", "_queuePath" }) SetStatic(field, null);
            SetStatic("_verificationChecked", true);
            SetStatic("_verificationVerified", true);
            AccessibilityRuntime.Reset();

            Stats = ScriptableObject.CreateInstance<PlayerStatData>();
            Set(Stats, "_list", new System.Collections.Generic.List<GameStat>());
            foreach (var type in new[] { GameStatType.銀兩, GameStatType.命運 })
                Stats.List.Add(Set(Set(ScriptableObject.CreateInstance<GameStat>(), "_type", type), "_max", 9999));
            Set(ScriptableObject.CreateInstance<PlayerStatManagerData>(), "_stats", Stats);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            HostLoop.Updating += tick;
        }

        public static T Set<T>(T target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        static void SetStatic(string field, object value)
            => typeof(AccessibilityRuntime).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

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

        /// <summary>One frame with the key down, then one with it up.</summary>
        public void Press(Key key, Key modifier = Key.None)
        {
            if (modifier != Key.None) Keyboard.current.SetKey(modifier, true);
            Keyboard.current.SetKey(key, true);
            HostLoop.Step();
            Keyboard.current.SetKey(key, false);
            if (modifier != Key.None) Keyboard.current.SetKey(modifier, false);
            HostLoop.Step();
        }

        /// <summary>
        /// One frame after the navigators' 300 ms probe pause, so a screen opened now is found even when a probe
        /// just came up empty.
        /// </summary>
        public void Settle()
        {
            System.Threading.Thread.Sleep(310);
            HostLoop.Step();
        }

        /// <summary>The text of the last interrupting announcement ("" when none).</summary>
        public string Spoken()
        {
            string path = Path.Combine(root, "LegendOfMortalAccessibilityRuntime.event");
            return File.Exists(path) ? File.ReadAllText(path).Split(new[] { '\t' }, 3)[2] : "";
        }

        public void Dispose()
        {
            HostLoop.Updating -= tick;
            HostLoop.Reset();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
