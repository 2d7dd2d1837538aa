/*
 * Lets the player step through the visible text of a read-only legend panel with the arrow keys
 * and hear each line announced. Attach records a panel root, and Tick is called repeatedly: it
 * finds a visible root, rebuilds the item list when the root changes, and otherwise moves the
 * cursor on Up or Down. Refresh collects both uGUI and TextMeshPro labels, orders them by screen
 * position, and splits them into lines. The list, cursor and last root id persist between ticks
 * and are cleared once no panel is visible.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LegendOfMortalAccessibilityMod
{
    internal sealed class ReadOnlyTextNavigator
    {
        private readonly List<string> _items = new List<string>();
        /// <summary>
        /// The cursor is -1 whenever the list is empty, and it otherwise stays within 0..Count-1.
        /// </summary>
        private int _index = -1;
        private int _lastRootId;
        private string _lastPanelName;
        private GameObject _attachedRoot;

        /// <summary>
        /// Only the two legend panel component types are accepted. Resetting the last root id makes
        /// the next Tick treat the root as new, so it refreshes and announces.
        /// </summary>
        public void Attach(object instance)
        {
            Component component = instance as Component;
            string typeName = instance != null ? instance.GetType().FullName : string.Empty;
            if (component == null || (typeName != "Mortal.Core.LegendInfoPanel" && typeName != "Mortal.Core.LegendStoryPanel"))
            {
                return;
            }

            _attachedRoot = component.gameObject;
            _lastRootId = 0;
            _lastPanelName = string.Empty;
        }

        /// <summary>
        /// Returns false only when no read-only panel is visible, after clearing all state; while a
        /// panel is shown it returns true whether or not a key was pressed.
        /// </summary>
        public bool Tick()
        {
            GameObject root = FindActiveReadOnlyRoot();
            if (root == null)
            {
                _items.Clear();
                _index = -1;
                _lastRootId = 0;
                _lastPanelName = string.Empty;
                _attachedRoot = null;
                return false;
            }

            int rootId = root.GetInstanceID();
            string panelName = GetPanelName(root);
            // A change of root rebuilds the list, places the cursor on the first item and
            // announces it in the same tick, and key input is ignored until the next tick.
            if (rootId != _lastRootId || panelName != _lastPanelName)
            {
                Refresh(root, panelName);
                _lastRootId = rootId;
                _lastPanelName = panelName;
                _index = _items.Count > 0 ? 0 : -1;
                AnnounceCurrent();
                return true;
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
        /// The cursor clamps at the ends instead of wrapping. With 3 items at index 2, Down gives
        /// 3, which is set back to 2, and that last item is announced again.
        /// </summary>
        private void Move(int direction)
        {
            if (_items.Count == 0)
            {
                return;
            }

            _index += direction;
            if (_index < 0)
            {
                _index = 0;
            }
            else if (_index >= _items.Count)
            {
                _index = _items.Count - 1;
            }

            AnnounceCurrent();
        }

        private void AnnounceCurrent()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                return;
            }

            // The key carries the root id, the index and the current UTC ticks, so two
            // announcements of the same item never share a key.
            AccessibilityRuntime.AnnounceReadOnly("readonly:" + _lastRootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, _items[_index]);
        }

        private void Refresh(GameObject root, string panelName)
        {
            _items.Clear();
            List<TextItem> textItems = new List<TextItem>();
            // Passing false skips inactive children, and IsVisible then also drops labels hidden
            // by a transparent CanvasGroup.
            Text[] uiTexts = root.GetComponentsInChildren<Text>(false);
            for (int i = 0; i < uiTexts.Length; i++)
            {
                Text text = uiTexts[i];
                if (text == null || text.gameObject == null || !IsVisible(text.gameObject))
                {
                    continue;
                }

                string value = AccessibleText.Clean(text.text);
                // Labels that read only "X" or "×" are skipped, which keeps close-button glyphs
                // out of the spoken list.
                if (value.Length == 0 || value == "X" || value == "×")
                {
                    continue;
                }

                Vector2 center = GetCenter(text.transform as RectTransform);
                textItems.Add(new TextItem(center.x, center.y, value));
            }

            TMP_Text[] texts = root.GetComponentsInChildren<TMP_Text>(false);
            for (int i = 0; i < texts.Length; i++)
            {
                TMP_Text text = texts[i];
                if (text == null || text.gameObject == null || !IsVisible(text.gameObject))
                {
                    continue;
                }

                string value = AccessibleText.Clean(text.text);
                if (value.Length == 0 || value == "X" || value == "×")
                {
                    continue;
                }

                Vector2 center = GetCenter(text.transform as RectTransform);
                textItems.Add(new TextItem(center.x, center.y, value));
            }

            // Both kinds of label go into one list before sorting, so uGUI and TextMeshPro texts
            // interleave by their positions on screen.
            textItems.Sort(CompareTextItem);
            for (int i = 0; i < textItems.Count; i++)
            {
                AddLines(panelName, textItems[i].Text);
            }
        }

        /// <summary>
        /// Only the lines added by this call, from index start onward, get the panel-name prefix,
        /// and nothing is prefixed when the name is empty.
        /// </summary>
        private void AddLines(string panelName, string text)
        {
            int start = _items.Count;
            ReadOnlyTextItems.AddLines(_items, text);
            if (panelName.Length == 0)
            {
                return;
            }

            for (int i = start; i < _items.Count; i++)
            {
                _items[i] = ReadOnlyTextItems.WithPanelName(panelName, _items[i]);
            }
        }

        /// <summary>
        /// A root given by Attach is used while it stays visible. Once it is hidden it is dropped
        /// for good, and the search falls back to the first active story panel.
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

            Component storyPanel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.LegendStoryPanel");
            if (storyPanel != null && IsVisible(storyPanel.gameObject))
            {
                return storyPanel.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Both branches return an empty string, so the panel-name comparison in Tick only reacts
        /// to a change of root, and AddLines never adds a prefix.
        /// </summary>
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

            Component[] components = root.GetComponents<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                Type type = components[i] != null ? components[i].GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return components[i];
                }
            }

            return null;
        }

        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            // The search walks up the base types because GetField with these flags does not return
            // private fields declared on a base class.
            while (type != null)
            {
                FieldInfo field = type.GetField(
                    fieldName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    try
                    {
                        return field.GetValue(instance);
                    }
                    catch
                    {
                        // A failed read is returned as null, the same result as a field that was
                        // not found.
                        return null;
                    }
                }

                type = type.BaseType;
            }

            return null;
        }

        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }

            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (int i = 0; i < groups.Length; i++)
            {
                // Any active ancestor CanvasGroup with alpha at or below 0.01 hides the object,
                // even if it is active in the hierarchy.
                if (groups[i] != null && groups[i].gameObject.activeInHierarchy && groups[i].alpha <= 0.01f)
                {
                    return false;
                }
            }

            return true;
        }

        private static int CompareTextItem(TextItem left, TextItem right)
        {
            return MenuOrdering.CompareByPosition(
                left.X,
                left.Y,
                left.Text,
                right.X,
                right.Y,
                right.Text);
        }

        private static Vector2 GetCenter(RectTransform rectTransform)
        {
            if (rectTransform == null)
            {
                return Vector2.zero;
            }

            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            // Unity gives the corners in the order bottom-left, top-left, top-right, bottom-right,
            // so averaging the first and third corners gives the centre; corners (0,0) and
            // (100,40) give (50,20).
            Vector3 center = (corners[0] + corners[2]) * 0.5f;
            return new Vector2(center.x, center.y);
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
    }
}
