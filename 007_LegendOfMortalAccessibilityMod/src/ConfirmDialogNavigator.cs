/*
 * Drives keyboard navigation and speech for the game's save-confirmation panel, polled through
 * Tick. Tick finds the visible panel and, when the refresh gate allows, rebuilds the button list
 * and prompt through Refresh. On first seeing a new panel it picks a starting button, from the
 * current UI selection or a default, and announces the prompt with that button. Arrow keys then
 * move a cursor over buttons sorted in reading order, and Space or Return clicks the current one.
 * The button list, cursor index and tracked panel id are shared state that Reset clears when the
 * panel disappears.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    internal sealed class ConfirmDialogNavigator
    {
        /// <summary>
        /// Visible buttons of the current panel in reading order, rebuilt by Refresh; _index points
        /// into this list.
        /// </summary>
        private readonly List<ButtonItem> _buttons = new List<ButtonItem>();
        /// <summary>
        /// Decides when Refresh rescans the panel; it is keyed by the panel's instance id and reset
        /// together with the rest of the state.
        /// </summary>
        private readonly RuntimeRefreshGate _refreshGate = new RuntimeRefreshGate();
        /// <summary>
        /// Instance id of the tracked panel, or 0 when none is tracked; a change of id triggers the
        /// initial selection and announcement.
        /// </summary>
        private int _rootId;
        /// <summary>
        /// Cursor into _buttons, or -1 when no button is chosen, for example after Refresh finds
        /// none.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// UTC ticks of the last throttled diagnostic; starting at 0 lets the first message
        /// through.
        /// </summary>
        private long _lastDiagnosticTicks;
        /// <summary>
        /// Text outside the buttons, spoken before the button label only on a panel's first
        /// announcement.
        /// </summary>
        private string _prompt = string.Empty;

        public bool IsActive
        {
            get { return _rootId != 0; }
        }

        /// <summary>
        /// Returns false only when no visible confirm panel exists; otherwise it returns true even
        /// if no key was pressed.
        /// </summary>
        public bool Tick()
        {
            Component root = StoryHudReader.FindFirstActiveComponent("Mortal.Core.ConfirmSavePanel");
            if (root == null || !IsVisible(root.gameObject))
            {
                Reset();
                return false;
            }

            int rootId = root.gameObject.GetInstanceID();
            // Refresh runs before the new-panel check below, so when the gate allows it the cursor
            // is placed against freshly read buttons.
            if (_refreshGate.ShouldRefresh(rootId, string.Empty))
            {
                Refresh(root);
            }

            // First frame for this panel: prefer the button the EventSystem already has selected,
            // else the default, then select it and speak the prompt with its label.
            if (rootId != _rootId)
            {
                _rootId = rootId;
                _index = -1;
                SyncFromCurrentSelection();
                if (_index < 0)
                {
                    _index = FindDefaultIndex();
                }

                SelectCurrent();
                AnnounceCurrent(true);
            }

            LogThrottled(
                "Tick root=" + root.gameObject.name +
                " buttons=" + DescribeButtons() +
                " index=" + _index +
                " prompt=" + Preview(_prompt));

            // Left/Up and Right/Down step the cursor by one; ConfirmDialogCursor.Move decides the
            // result past either end.
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow))
            {
                Move(-1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                Move(1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            {
                SubmitCurrent();
                return true;
            }

            return true;
        }

        /// <summary>
        /// Clears all tracked state so that the next visible panel is treated as new; logs only if
        /// a panel was being tracked.
        /// </summary>
        public void Reset()
        {
            if (_rootId != 0)
            {
                Log("Reset");
            }

            _rootId = 0;
            _index = -1;
            _prompt = string.Empty;
            _buttons.Clear();
            _refreshGate.Reset();
        }

        /// <summary>
        /// Buttons hidden by inactivity or by a transparent CanvasGroup are left out of the list.
        /// </summary>
        private void Refresh(Component root)
        {
            _prompt = ReadPrompt(root.gameObject);
            _buttons.Clear();

            Button[] buttons = root.gameObject.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                if (button == null || button.gameObject == null || !IsVisible(button.gameObject))
                {
                    continue;
                }

                // A label equal to the object's name counts as missing, so active text is tried
                // first, then text including inactive children, and the object name is the last
                // resort.
                string label = UiTextReader.GetLabel(button.gameObject);
                if (label == button.gameObject.name)
                {
                    label = string.Empty;
                }
                if (label.Length == 0)
                {
                    label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
                    if (label == button.gameObject.name)
                    {
                        label = string.Empty;
                    }
                }
                if (label.Length == 0)
                {
                    label = button.gameObject.name;
                }

                _buttons.Add(new ButtonItem(button, AccessibleText.Clean(label), GetCenterX(button.gameObject), GetCenterY(button.gameObject)));
            }

            // Sorting into reading order lets the arrow keys follow the on-screen layout.
            _buttons.Sort(CompareByPosition);
            // Keeps the cursor inside a shrunken list: with 3 buttons and _index 4 it becomes 2,
            // and with no buttons it becomes -1.
            if (_index >= _buttons.Count)
            {
                _index = _buttons.Count - 1;
            }
        }

        /// <summary>
        /// Does nothing without buttons; otherwise it moves the cursor, selects the button and
        /// speaks its label without the prompt.
        /// </summary>
        private void Move(int direction)
        {
            if (_buttons.Count == 0)
            {
                return;
            }

            _index = ConfirmDialogCursor.Move(_index, direction, _buttons.Count);
            SelectCurrent();
            AnnounceCurrent(false);
        }

        /// <summary>
        /// A button that is gone, inactive or not interactable is not clicked; its label is spoken
        /// again instead.
        /// </summary>
        private void SubmitCurrent()
        {
            if (_index < 0 || _index >= _buttons.Count)
            {
                return;
            }

            Button button = _buttons[_index].Button;
            if (button == null || !button.IsActive() || !button.IsInteractable())
            {
                AnnounceCurrent(false);
                return;
            }

            Log("Submit label=" + _buttons[_index].Label + " object=" + ObjectName(button.gameObject));
            InvokePointerClick(button.gameObject);
        }

        /// <summary>
        /// Moves the EventSystem selection to the current button, keeping UI focus and the cursor
        /// in step.
        /// </summary>
        private void SelectCurrent()
        {
            if (_index < 0 || _index >= _buttons.Count)
            {
                return;
            }

            Button button = _buttons[_index].Button;
            if (button != null)
            {
                button.Select();
            }
        }

        /// <summary>
        /// Matches the selected object against buttons in both hierarchy directions, so a selected
        /// child or parent of a button also counts; the first match in reading order wins, and
        /// _index is unchanged when nothing matches.
        /// </summary>
        private void SyncFromCurrentSelection()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null)
            {
                return;
            }

            for (int i = 0; i < _buttons.Count; i++)
            {
                Button button = _buttons[i].Button;
                if (button != null && AreRelated(selected.transform, button.transform))
                {
                    _index = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Starts on the first button whose label contains 取消; otherwise it starts on the first
        /// button, or returns -1 when there are none.
        /// </summary>
        private int FindDefaultIndex()
        {
            for (int i = 0; i < _buttons.Count; i++)
            {
                string label = _buttons[i].Label;
                if (label.IndexOf("取消", StringComparison.Ordinal) >= 0)
                {
                    return i;
                }
            }

            return _buttons.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// With no valid cursor, only the prompt is spoken, and only when includePrompt is set;
        /// otherwise ConfirmDialogText combines the prompt with the label.
        /// </summary>
        private void AnnounceCurrent(bool includePrompt)
        {
            if (_index < 0 || _index >= _buttons.Count)
            {
                if (includePrompt && _prompt.Length > 0)
                {
                    // The tick suffix gives every announcement a distinct key, even when the same
                    // text is repeated.
                    AccessibilityRuntime.AnnounceReadOnly("confirm-dialog:" + _rootId + ":prompt:" + DateTime.UtcNow.Ticks, _prompt);
                }

                return;
            }

            string spoken = ConfirmDialogText.Build(includePrompt ? _prompt : string.Empty, _buttons[_index].Label);
            if (spoken.Length == 0)
            {
                return;
            }

            AccessibilityRuntime.AnnounceReadOnly("confirm-dialog:" + _rootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, spoken);
        }

        /// <summary>
        /// Collects text from legacy Text and TextMeshPro components outside any button, orders it
        /// top-to-bottom then left-to-right, drops exact duplicates and joins the rest with
        /// full-width commas.
        /// </summary>
        private static string ReadPrompt(GameObject root)
        {
            var blocks = new List<TextBlock>();

            Text[] legacyTexts = root.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < legacyTexts.Length; i++)
            {
                Text text = legacyTexts[i];
                if (text == null || !IsVisible(text.gameObject) || IsUnderButton(text.gameObject))
                {
                    continue;
                }

                string spoken = AccessibleText.Clean(text.text);
                if (spoken.Length > 0)
                {
                    blocks.Add(new TextBlock(spoken, GetCenterY(text.gameObject), GetCenterX(text.gameObject)));
                }
            }

            TMP_Text[] tmpTexts = root.GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                TMP_Text text = tmpTexts[i];
                if (text == null || !IsVisible(text.gameObject) || IsUnderButton(text.gameObject))
                {
                    continue;
                }

                string spoken = AccessibleText.Clean(text.text);
                if (spoken.Length > 0)
                {
                    blocks.Add(new TextBlock(spoken, GetCenterY(text.gameObject), GetCenterX(text.gameObject)));
                }
            }

            blocks.Sort(CompareTextBlocks);
            var parts = new List<string>();
            for (int i = 0; i < blocks.Count; i++)
            {
                if (!parts.Contains(blocks[i].Text))
                {
                    parts.Add(blocks[i].Text);
                }
            }

            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// GetComponentInParent also checks the object itself, so text sitting on a button object
        /// is excluded too.
        /// </summary>
        private static bool IsUnderButton(GameObject gameObject)
        {
            return gameObject != null && gameObject.GetComponentInParent<Button>() != null;
        }

        /// <summary>
        /// Rows come first: centres more than 20 units apart in Y put the higher one first, so Y
        /// 200 sorts before Y 100. Within a row, X values more than 1 unit apart sort left to
        /// right. Otherwise labels are compared ordinally.
        /// </summary>
        private static int CompareByPosition(ButtonItem left, ButtonItem right)
        {
            float dy = right.Y - left.Y;
            if (Math.Abs(dy) > 20f)
            {
                return dy > 0f ? 1 : -1;
            }

            if (Math.Abs(left.X - right.X) > 1f)
            {
                return left.X < right.X ? -1 : 1;
            }

            return string.Compare(left.Label, right.Label, StringComparison.Ordinal);
        }

        /// <summary>
        /// Uses the same ordering as CompareByPosition, applied to prompt text blocks.
        /// </summary>
        private static int CompareTextBlocks(TextBlock left, TextBlock right)
        {
            float dy = right.Y - left.Y;
            if (Math.Abs(dy) > 20f)
            {
                return dy > 0f ? 1 : -1;
            }

            if (Math.Abs(left.X - right.X) > 1f)
            {
                return left.X < right.X ? -1 : 1;
            }

            return string.Compare(left.Text, right.Text, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns the world-space midpoint of the bottom-left and top-right corners. Without a
        /// RectTransform it returns the transform's position, and for a null object it returns 0.
        /// </summary>
        private static float GetCenterX(GameObject gameObject)
        {
            RectTransform rectTransform = gameObject != null ? gameObject.GetComponent<RectTransform>() : null;
            if (rectTransform == null)
            {
                return gameObject != null ? gameObject.transform.position.x : 0f;
            }

            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            return (corners[0].x + corners[2].x) * 0.5f;
        }

        /// <summary>
        /// Vertical counterpart of GetCenterX.
        /// </summary>
        private static float GetCenterY(GameObject gameObject)
        {
            RectTransform rectTransform = gameObject != null ? gameObject.GetComponent<RectTransform>() : null;
            if (rectTransform == null)
            {
                return gameObject != null ? gameObject.transform.position.y : 0f;
            }

            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            return (corners[0].y + corners[2].y) * 0.5f;
        }

        /// <summary>
        /// Visible means active in the hierarchy, with no active CanvasGroup on the object or above
        /// it at alpha 0.01 or lower.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }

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
        /// True when either transform is the other or one of its ancestors.
        /// </summary>
        private static bool AreRelated(Transform left, Transform right)
        {
            return left != null && right != null && (IsChildOf(left, right) || IsChildOf(right, left));
        }

        private static bool IsChildOf(Transform child, Transform parent)
        {
            for (Transform current = child; current != null; current = current.parent)
            {
                if (current == parent)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends a pointer click through the EventSystem so that click handlers on the object
        /// respond; without an EventSystem it falls back to the Button's onClick.
        /// </summary>
        private static void InvokePointerClick(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                var eventData = new PointerEventData(eventSystem);
                ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.pointerClickHandler);
                return;
            }

            Button button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }

        /// <summary>
        /// Builds a debug line of index:label object=name#id entries separated by bars.
        /// </summary>
        private string DescribeButtons()
        {
            var parts = new List<string>();
            for (int i = 0; i < _buttons.Count; i++)
            {
                parts.Add(i + ":" + _buttons[i].Label + " object=" + ObjectName(_buttons[i].Button != null ? _buttons[i].Button.gameObject : null));
            }

            return string.Join(" | ", parts.ToArray());
        }

        /// <summary>
        /// Logs at most once per second, since 10,000,000 ticks of 100 ns make one second.
        /// </summary>
        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < 10000000L)
            {
                return;
            }

            _lastDiagnosticTicks = now;
            Log(message);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("ConfirmDialogNavigator " + message);
        }

        /// <summary>
        /// Returns the cleaned text cut to its first 64 characters for log lines.
        /// </summary>
        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            return clean.Length <= 64 ? clean : clean.Substring(0, 64);
        }

        private static string ObjectName(UnityEngine.Object value)
        {
            return value != null ? value.name + "#" + value.GetInstanceID() : "<null>";
        }

        /// <summary>
        /// Snapshot of a button with its cleaned label and centre, taken during Refresh; the
        /// position stays fixed until the next refresh.
        /// </summary>
        private struct ButtonItem
        {
            public readonly Button Button;
            public readonly string Label;
            public readonly float X;
            public readonly float Y;

            public ButtonItem(Button button, string label, float x, float y)
            {
                Button = button;
                Label = label;
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Prompt text with its centre; the constructor takes Y before X.
        /// </summary>
        private struct TextBlock
        {
            public readonly string Text;
            public readonly float Y;
            public readonly float X;

            public TextBlock(string text, float y, float x)
            {
                Text = text;
                Y = y;
                X = x;
            }
        }
    }
}
