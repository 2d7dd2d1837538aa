/*
 * Turns the visible text of a read-only game panel into a list of spoken lines that the user steps
 * through with the arrow keys. ReadOnlyTextNavigator picks a root panel: the one passed to Attach,
 * or else the first active story panel. It gathers the visible uGUI and TextMeshPro labels under
 * that root, sorts them by screen position, and splits each into cleaned, de-duplicated lines
 * through ReadOnlyTextItems. Tick is meant to run every frame: it rebuilds the list when the root
 * changes or InvalidateText was called, announces the current line, and handles Up and Down.
 * PositionOptionText builds and compares option texts using the same cleaning.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    internal static class PositionOptionText
    {
        /// <summary>
        /// Blank parts are skipped, so Build("Sword", "", "Sharp") yields "Sword，Sharp" with no
        /// doubled separator.
        /// </summary>
        public static string Build(string title, string type, string description)
        {
            return JoinWithComma(title, type, description);
        }

        /// <summary>
        /// Both sides are cleaned before they are compared. An option whose cleaned description is
        /// empty never matches, not even an empty story text.
        /// </summary>
        public static bool MatchesDescription(string optionDescription, string storyText)
        {
            var clean = AccessibleText.Clean(optionDescription);
            var story = AccessibleText.Clean(storyText);
            return clean.Length > 0 && clean == story;
        }

        /// <summary>
        /// Joins the cleaned, non-empty parts with a full-width comma; if every part cleans to
        /// nothing, the result is an empty string.
        /// </summary>
        private static string JoinWithComma(params string[] parts)
        {
            var value = string.Empty;
            for (var i = 0; i < parts.Length; i++)
            {
                var part = AccessibleText.Clean(parts[i]);
                if (part.Length == 0)
                {
                    continue;
                }

                if (value.Length > 0)
                {
                    value += "，";
                }

                value += part;
            }

            return value;
        }
    }

    internal static class ReadOnlyTextItems
    {
        /// <summary>
        /// Splits text into lines and appends each cleaned, non-empty line that is not already in
        /// items, so a line repeated across several labels is listed once. Null items, or text that
        /// cleans to nothing, adds nothing.
        /// </summary>
        public static void AddLines(IList<string> items, string text)
        {
            if (items == null)
            {
                return;
            }

            var clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return;
            }

            // Carriage returns become newlines, so CR, LF and CRLF endings all split; the empty
            // entry that a CRLF leaves between its two newlines is dropped by RemoveEmptyEntries.
            var split = text.Replace("\r", "\n");
            foreach (var line in split.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var value = AccessibleText.Clean(line);
                if (value.Length > 0 && !items.Contains(value))
                {
                    items.Add(value);
                }
            }
        }

        public static string WithPanelName(string panelName, string item)
        {
            return AnnouncementText.JoinDistinct(panelName, item);
        }
    }

    /// <summary>
    /// Holds the line list and the cursor for one read-only panel at a time; _index is -1 when the
    /// list is empty and otherwise points inside it.
    /// </summary>
    internal sealed class ReadOnlyTextNavigator
    {
        private readonly List<string> _items = new List<string>();
        private int _index = -1;
        private int _lastRootId;
        private string _lastPanelName;
        private GameObject _attachedRoot;
        /// <summary>
        /// Set by InvalidateText and cleared by the next Tick, which rebuilds the list while
        /// keeping the cursor near its old place.
        /// </summary>
        private bool _textDirty;

        public void InvalidateText()
        {
            _textDirty = true;
        }

        /// <summary>
        /// Only components whose runtime type is one of the two named panel types are accepted;
        /// anything else, including null, is ignored. Zeroing _lastRootId and the panel name makes
        /// the next Tick see a changed root and rebuild.
        /// </summary>
        public void Attach(object instance)
        {
            var component = instance as Component;
            var typeName = instance != null ? instance.GetType().FullName : string.Empty;
            if (component == null || (typeName != "Mortal.Core.LegendInfoPanel" && typeName != "Mortal.Core.LegendStoryPanel"))
            {
                return;
            }

            _attachedRoot = component.gameObject;
            _lastRootId = 0;
            _lastPanelName = string.Empty;
        }

        /// <summary>
        /// Returns false when no read-only panel is visible, after dropping all state, and true
        /// otherwise, whether or not a key was handled.
        /// </summary>
        public bool Tick()
        {
            var root = FindActiveReadOnlyRoot();
            if (root == null)
            {
                _items.Clear();
                _index = -1;
                _lastRootId = 0;
                _lastPanelName = string.Empty;
                _attachedRoot = null;
                return false;
            }

            var id = root.GetInstanceID();
            var panelName = GetPanelName(root);
            // A new root restarts the cursor at the first line. GetPanelName returns an empty
            // string for every root, so only the instance id decides this comparison.
            if (id != _lastRootId || panelName != _lastPanelName)
            {
                _textDirty = false;
                Refresh(root, panelName);
                _lastRootId = id;
                _lastPanelName = panelName;
                _index = _items.Count > 0 ? 0 : -1;
                AnnounceCurrent();
                return true;
            }

            if (_textDirty)
            {
                _textDirty = false;
                Refresh(root, panelName);
                // Clamps the old cursor to the rebuilt list: with _index 5 and 3 new lines, the
                // cursor lands on index 2, the last line.
                _index = _items.Count > 0 ? Math.Max(0, Math.Min(_index, _items.Count - 1)) : -1;
                AnnounceCurrent();
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Move(-1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Move(1);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Moves the cursor one step and stops at either end rather than wrapping, so pressing Up
        /// on the first line announces that line again.
        /// </summary>
        private void Move(int direction)
        {
            if (_items.Count == 0)
            {
                return;
            }

            _index += direction;
            if (_index < 0) _index = 0;
            if (_index >= _items.Count) _index = _items.Count - 1;
            AnnounceCurrent();
        }

        private void AnnounceCurrent()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                return;
            }

            // The key combines the root id, the index and the current UTC tick count, so repeated
            // announcements of the same line carry different keys.
            AccessibilityRuntime.AnnounceReadOnly("readonly:" + _lastRootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, _items[_index]);
        }

        /// <summary>
        /// Collects uGUI Text and TextMeshPro labels that are active and not hidden by a faded
        /// CanvasGroup. It skips labels that clean to nothing or to a bare X or ×, sorts the rest
        /// by on-screen center, and adds their lines in that order.
        /// </summary>
        private void Refresh(GameObject root, string panelName)
        {
            _items.Clear();
            var texts = new List<TextItem>();
            var uiTexts = root.GetComponentsInChildren<Text>(false);
            for (var i = 0; i < uiTexts.Length; i++)
            {
                var text = uiTexts[i];
                if (text == null || text.gameObject == null || !IsVisible(text.gameObject))
                {
                    continue;
                }

                var value = AccessibleText.Clean(text.text);
                if (value.Length == 0 || value == "X" || value == "×")
                {
                    continue;
                }

                var center = GetCenter(text.transform as RectTransform);
                // The raw text, not the cleaned value, is stored so that
                // ReadOnlyTextItems.AddLines can still split it on its line breaks.
                texts.Add(new TextItem(center.x, center.y, text.text));
            }

            var tmpTexts = root.GetComponentsInChildren<TMPro.TMP_Text>(false);
            for (var i = 0; i < tmpTexts.Length; i++)
            {
                var text = tmpTexts[i];
                if (text == null || text.gameObject == null || !IsVisible(text.gameObject))
                {
                    continue;
                }

                var value = AccessibleText.Clean(text.text);
                if (value.Length == 0 || value == "X" || value == "×")
                {
                    continue;
                }

                var center = GetCenter(text.transform as RectTransform);
                texts.Add(new TextItem(center.x, center.y, text.text));
            }

            texts.Sort(CompareTextItem);
            for (var i = 0; i < texts.Count; i++)
            {
                AddLines(panelName, texts[i].Text);
            }
        }

        /// <summary>
        /// Records the list length first so that only the lines this call adds get the panel name
        /// prefix; with an empty panel name nothing is prefixed.
        /// </summary>
        private void AddLines(string panelName, string text)
        {
            var count = _items.Count;
            ReadOnlyTextItems.AddLines(_items, text);
            if (panelName.Length == 0)
            {
                return;
            }

            for (var i = count; i < _items.Count; i++)
            {
                _items[i] = ReadOnlyTextItems.WithPanelName(panelName, _items[i]);
            }
        }

        /// <summary>
        /// Prefers the attached panel while it stays visible. Once it is hidden it is forgotten,
        /// and the first active story panel is used instead, or null if none is visible.
        /// </summary>
        private GameObject FindActiveReadOnlyRoot()
        {
            if (_attachedRoot != null)
            {
                if (IsVisible(_attachedRoot))
                {
                    return _attachedRoot;
                }

                _attachedRoot = null;
            }

            var storyPanel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.LegendStoryPanel");
            if (storyPanel != null && IsVisible(storyPanel.gameObject))
            {
                return storyPanel.gameObject;
            }

            return null;
        }

        private static string GetPanelName(GameObject root)
        {
            if (root == null)
            {
                return string.Empty;
            }

            return string.Empty;
        }

        private static Component GetComponentByType(GameObject root, string fullTypeName)
        {
            if (root == null)
            {
                return null;
            }

            var components = root.GetComponents<Component>();
            for (var i = 0; i < components.Length; i++)
            {
                var component = components[i];
                var type = component != null ? component.GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks from the instance's type up through its base types and returns the value of the
        /// first instance field with that name. Returns null when no such field is found or when
        /// reading it throws.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            for (var type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field == null)
                {
                    continue;
                }

                try
                {
                    return field.GetValue(instance);
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// An object counts as hidden when it is inactive in the hierarchy or sits under an active
        /// CanvasGroup whose alpha is at most 0.01, so faded-out panels count as hidden even while
        /// active.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }

            var groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (var i = 0; i < groups.Length; i++)
            {
                var group = groups[i];
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f)
                {
                    return false;
                }
            }

            return true;
        }

        private struct TextItem
        {
            public readonly float X;
            public readonly float Y;
            public readonly string Text;

            public TextItem(float x, float y, string text)
            {
                X = x;
                Y = y;
                Text = text;
            }
        }

        private static int CompareTextItem(TextItem left, TextItem right)
        {
            return MenuOrdering.CompareByPosition(left.X, left.Y, left.Text, right.X, right.Y, right.Text);
        }

        /// <summary>
        /// Returns the world-space midpoint of the bottom-left and top-right corners; corners (0,0)
        /// and (100,40) give (50,20). Labels without a RectTransform get (0,0).
        /// </summary>
        private static Vector2 GetCenter(RectTransform rectTransform)
        {
            if (rectTransform == null)
            {
                return Vector2.zero;
            }

            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            var center = (corners[0] + corners[2]) * 0.5f;
            return new Vector2(center.x, center.y);
        }
    }
}
