/*
 * Polls for the character-intro panel and speaks its title, name and intro. Tick finds the panel
 * through a cached reference or a throttled scene probe, then reads the panel's private
 * _currentKey by reflection. It builds text from localization lookups, or from the panel's visible
 * text fields when those come back empty, and announces it through AccessibilityRuntime when the
 * content signature accepts it. NotifyShown seeds the cache with a shown panel and clears both
 * throttles so the next Tick reads at once. Tick calls Reset whenever FindActivePanel returns
 * null.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>Announces the read-only character intro opened from character selection or statistics.</summary>
    internal sealed class CharacterIntroNavigator
    {
        private const int ProbeIntervalMs = 300;

        private string _lastKey = string.Empty;
        private int _lastRootId;
        private Component _cachedPanel;
        private long _nextProbeTicks;
        private long _nextReadTicks;
        private readonly RuntimeContentSignature _contentSignature = new RuntimeContentSignature();
        private readonly RuntimeContentSignature _fallbackSignature = new RuntimeContentSignature();

        /// <summary>
        /// Returns false only when no visible panel is found. Once a panel is found it returns true
        /// even when nothing is spoken this tick, because the read is throttled or the key is still
        /// empty.
        /// </summary>
        public bool Tick()
        {
            Component panel = FindActivePanel();
            if (panel == null)
            {
                Reset();
                return false;
            }

            GameObject root = GetVisibleRoot(panel);

            long now = DateTime.UtcNow.Ticks;
            if (now < _nextReadTicks)
            {
                return true;
            }
            // Reads happen at most every 250 ms; InvalidateText sets this deadline to 0 so the
            // next tick reads immediately.
            _nextReadTicks = now + (250L * TimeSpan.TicksPerMillisecond);

            string key = AccessibleText.Clean(GetFieldValue(panel, "_currentKey") as string);
            if (key.Length == 0)
            {
                return true;
            }

            // Identity falls back to the panel's own object when no visible root is found. Both
            // signatures are keyed by this id plus the character key.
            int rootId = root != null
                ? root.GetInstanceID()
                : panel.gameObject.GetInstanceID();
            _lastRootId = rootId;
            _lastKey = key;

            bool visibleFallback;
            string announcement = ReadAnnouncement(panel, key, out visibleFallback);
            // Text taken from the visible fields goes through the separate fallback signature
            // first. When that Update returns true, this tick ends before the content signature is
            // consulted or anything is announced.
            if (visibleFallback && _fallbackSignature.Update(rootId + ":" + key, announcement, string.Empty))
            {
                return true;
            }
            if (announcement.Length > 0 && _contentSignature.Update(rootId + ":" + key, announcement, string.Empty))
            {
                Log("Read root=" + RootName(root) + " key=" + key + " textLength=" + announcement.Length);
                // The id ends with the current ticks, so each announcement gets a distinct id even
                // for the same root and key.
                AccessibilityRuntime.AnnounceReadOnly(
                    "character-intro:" + rootId + ":" + key + ":" + DateTime.UtcNow.Ticks,
                    announcement);
            }
            return true;
        }

        /// <summary>Consumes the native panel's show event.</summary>
        public void NotifyShown(object instance)
        {
            Component panel = instance as Component;
            if (panel == null)
            {
                return;
            }

            _cachedPanel = panel;
            // Clearing the probe throttle and the read throttle lets the next Tick find and read
            // this panel without waiting.
            _nextProbeTicks = 0;
            InvalidateText();
            Log("NativeShow panel=" + panel.gameObject.name + " key=" + GetFieldValue(panel, "_currentKey"));
        }

        public void InvalidateText()
        {
            _contentSignature.Reset();
            _fallbackSignature.Reset();
            _nextReadTicks = 0;
        }

        /// <summary>
        /// Looks up title, name and intro under three localization key prefixes built from the
        /// character key. Returns an empty string when only the header would remain, so Tick speaks
        /// nothing for a character with no text.
        /// </summary>
        private static string ReadAnnouncement(Component panel, string key, out bool visibleFallback)
        {
            string title = GetLocalizedText("CharacterTitle/" + key);
            string name = GetLocalizedText("Character/" + key);
            string intro = GetLocalizedText("CharacterIntro0/" + key);
            visibleFallback = false;

            // Some data-driven roles do not use a localization key. Reading the
            // panel's own visible fields is equivalent to the text a sighted
            // player receives and keeps this feature independent of role ids.
            if (name.Length == 0 && intro.Length == 0)
            {
                title = ReadTextField(panel, "_titleText");
                name = ReadTextField(panel, "_nameText");
                intro = ReadTextField(panel, "_introText");
                visibleFallback = true;
            }

            title = StoryHudReader.ResolveCharacterTitle(title);
            string announcement = CharacterIntroAnnouncement.Build(title, name, intro);
            return announcement == "人物介绍" ? string.Empty : announcement;
        }

        /// <summary>
        /// Reaches the game's localization resolver by reflection on every call: the static
        /// Instance, then LocaleResolver, then GetString(key). A missing type or member at any step
        /// yields null, which is passed on to LocalizedValue.
        /// </summary>
        private static string GetLocalizedText(string key)
        {
            Type managerType = FindType("Mortal.Core.LocalizationManager");
            object manager = GetPropertyValue(managerType, "Instance");
            object resolver = GetPropertyValue(manager, "LocaleResolver");
            object value = InvokeMethod(resolver, "GetString", key);
            return CharacterIntroAnnouncement.LocalizedValue(key, value as string);
        }

        /// <summary>
        /// The field may hold either a legacy UI Text or a TextMeshPro text; anything else reads as
        /// empty.
        /// </summary>
        private static string ReadTextField(Component panel, string fieldName)
        {
            object value = GetFieldValue(panel, fieldName);
            Text unityText = value as Text;
            if (unityText != null)
            {
                return AccessibleText.Clean(unityText.text);
            }
            TMP_Text tmpText = value as TMP_Text;
            return tmpText != null ? AccessibleText.Clean(tmpText.text) : string.Empty;
        }

        /// <summary>
        /// A cached panel is reused while its root stays visible. Otherwise the cache is dropped
        /// and a scene search runs at most every 300 ms, returning null between probes.
        /// </summary>
        private Component FindActivePanel()
        {
            if (_cachedPanel != null && GetVisibleRoot(_cachedPanel) != null)
            {
                return _cachedPanel;
            }
            _cachedPanel = null;

            long now = DateTime.UtcNow.Ticks;
            if (now < _nextProbeTicks)
            {
                return null;
            }
            _nextProbeTicks = now + (300L * TimeSpan.TicksPerMillisecond);

            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.CharacterIntroPanel");
            if (panel == null || GetVisibleRoot(panel) == null)
            {
                return null;
            }

            _cachedPanel = panel;
            return _cachedPanel;
        }

        /// <summary>
        /// When the panel has a _commonPanel, that object alone decides visibility. A hidden common
        /// panel makes the whole panel count as hidden, even if the panel object itself is active.
        /// </summary>
        private static GameObject GetVisibleRoot(Component panel)
        {
            Component commonPanel = GetFieldValue(panel, "_commonPanel") as Component;
            if (commonPanel != null)
            {
                return IsVisible(commonPanel.gameObject) ? commonPanel.gameObject : null;
            }
            return panel != null && IsVisible(panel.gameObject) ? panel.gameObject : null;
        }

        public void Reset()
        {
            if (_lastRootId != 0 || _lastKey.Length > 0)
            {
                Log("Reset key=" + _lastKey);
            }
            _lastRootId = 0;
            _lastKey = string.Empty;
            _cachedPanel = null;
            InvalidateText();
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("CharacterIntroNavigator " + message);
        }

        private static string RootName(GameObject root)
        {
            return root != null ? root.name : "null";
        }

        /// <summary>
        /// Visible means active in the hierarchy and not faded out by any active CanvasGroup, on
        /// the object or its parents, with alpha at or below 0.01.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }
            foreach (CanvasGroup group in gameObject.GetComponentsInParent<CanvasGroup>(true))
            {
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f)
                {
                    return false;
                }
            }
            return true;
        }

        private static Type FindType(string fullTypeName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullTypeName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the type and its base types and invokes the first method whose name and parameter
        /// count match; parameter types are not compared. An exception from the call yields null.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] arguments)
        {
            Type type = instance != null ? instance.GetType() : null;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            while (type != null)
            {
                foreach (MethodInfo method in type.GetMethods(flags))
                {
                    if (method.Name != methodName)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == arguments.Length)
                    {
                        try
                        {
                            return method.Invoke(instance, arguments);
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// A Type argument reads a static property with a null target, and any other object reads
        /// an instance property. Base types are searched, and a throwing getter yields null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance as Type ?? (instance != null ? instance.GetType() : null);
            object target = instance is Type ? null : instance;
            while (type != null)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null)
                {
                    try
                    {
                        return property.GetValue(target, null);
                    }
                    catch
                    {
                        return null;
                    }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Base types are walked because GetField on a derived type does not return private fields
        /// declared in its base classes.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, flags);
                if (field != null)
                {
                    try
                    {
                        return field.GetValue(instance);
                    }
                    catch
                    {
                        return null;
                    }
                }
                type = type.BaseType;
            }
            return null;
        }
    }
}
