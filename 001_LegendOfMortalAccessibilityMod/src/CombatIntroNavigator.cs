/*
 * Watches the combat UI manager and speaks the ready text shown before a fight. Tick finds the
 * active CombatUIManager and reads its private _readyText object by reflection. While that object
 * is visible, Tick gathers all visible Unity and TextMeshPro strings beneath it at most every 250
 * ms. CombatIntroText.BuildReadyText filters and joins them, and the result is queued for speech
 * only when it differs from the last spoken text. Reset clears all state when the manager is gone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LegendOfMortalAccessibilityMod
{
    internal sealed class CombatIntroNavigator
    {
        private int _lastRootId;
        private string _lastText = string.Empty;
        private long _lastDiagnosticTicks;
        private long _lastReadyTextScanTicks;
        private const int ReadyTextScanIntervalMs = 250;

        public void Tick()
        {
            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Combat.CombatUIManager");
            if (panel == null || panel.gameObject == null || !panel.gameObject.activeInHierarchy)
            {
                Reset();
                return;
            }

            int rootId = panel.gameObject.GetInstanceID();
            // A different manager instance clears the last spoken text, so the same intro can be
            // spoken again for it.
            if (rootId != _lastRootId)
            {
                _lastRootId = rootId;
                _lastText = string.Empty;
                Log("Attach root=" + ObjectName(panel));
            }

            GameObject readyTextObject = GetFieldValue(panel, "_readyText") as GameObject;
            if (!IsVisible(readyTextObject))
            {
                // Stay attached to CombatUIManager while the ready text is hidden,
                // so it is read again as soon as it becomes visible.
                return;
            }

            long now = DateTime.UtcNow.Ticks;
            // Scanning is rate limited through RuntimeScanPolicy with the 250 ms interval, and
            // refused ticks do nothing.
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastReadyTextScanTicks, ReadyTextScanIntervalMs))
            {
                return;
            }

            List<string> visibleTexts = ReadVisibleTexts(readyTextObject);
            string current = CombatIntroText.BuildReadyText(visibleTexts, "·");
            if (current.Length == 0)
            {
                // Visible but unusable text is logged at most once per second, with up to 80
                // characters of the joined candidates.
                LogThrottled(
                    "ReadyText visible but no readable intro. root=" +
                    ObjectName(readyTextObject) +
                    " candidates=" +
                    Preview(string.Join("|", visibleTexts.ToArray())));
                return;
            }

            // _lastText is kept while the ready object is hidden, so only text that differs from
            // the last spoken one is queued.
            if (current == _lastText) return;
            _lastText = current;
            Log("Announce readyText=" + Preview(current));
            // The ticks suffix gives each queued announcement its own id.
            AccessibilityRuntime.AnnounceQueued(
                "combat-ready-text:" + readyTextObject.GetInstanceID() + ":" + current + ":" +
                DateTime.UtcNow.Ticks,
                current);
        }

        public void Reset()
        {
            if (_lastRootId != 0) Log("Reset");
            _lastRootId = 0;
            _lastText = string.Empty;
            _lastDiagnosticTicks = 0;
            _lastReadyTextScanTicks = 0;
        }

        /// <summary>
        /// Collects legacy Text strings first, then TextMeshPro strings. The search includes
        /// inactive children but keeps only visible ones, and BuildReadyText joins the strings in
        /// this order.
        /// </summary>
        private static List<string> ReadVisibleTexts(GameObject root)
        {
            List<string> result = new List<string>();
            if (root == null) return result;

            Text[] unityTexts = root.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < unityTexts.Length; i++)
            {
                Text unityText = unityTexts[i];
                if (unityText == null || !IsVisible(unityText.gameObject)) continue;
                Add(result, unityText.text);
            }

            TMP_Text[] tmpTexts = root.GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                TMP_Text tmpText = tmpTexts[i];
                if (tmpText == null || !IsVisible(tmpText.gameObject)) continue;
                Add(result, tmpText.text);
            }
            return result;
        }

        private static void Add(List<string> result, string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length > 0) result.Add(cleaned);
        }

        /// <summary>
        /// Hidden means inactive in the hierarchy, or under an active CanvasGroup on the object or
        /// a parent with alpha at or below 0.01.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy) return false;
            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (int i = 0; i < groups.Length; i++)
            {
                CanvasGroup group = groups[i];
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks base types because GetField does not return private fields declared in base
        /// classes; a throwing read gives null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type current = instance != null ? instance.GetType() : null;
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            while (current != null)
            {
                FieldInfo field = current.GetField(fieldName, flags);
                if (field != null)
                {
                    try { return field.GetValue(instance); } catch { return null; }
                }
                current = current.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Drops messages that arrive within one second (10,000,000 ticks) of the last logged one.
        /// </summary>
        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < 10000000L) return;
            _lastDiagnosticTicks = now;
            Log(message);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("CombatIntroNavigator " + message);
        }

        /// <summary>
        /// Unity objects are shown as name#instanceId, null as "&lt;null&gt;", and anything else by
        /// its full type name.
        /// </summary>
        private static string ObjectName(object value)
        {
            UnityEngine.Object unityObject = value as UnityEngine.Object;
            if (unityObject != null) return unityObject.name + "#" + unityObject.GetInstanceID();
            Component component = value as Component;
            if (component != null && component.gameObject != null)
                return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();
            return value == null ? "<null>" : value.GetType().FullName;
        }

        /// <summary>
        /// Caps log previews at the first 80 characters of the cleaned text.
        /// </summary>
        private static string Preview(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            return cleaned.Length <= 80 ? cleaned : cleaned.Substring(0, 80);
        }
    }
}
