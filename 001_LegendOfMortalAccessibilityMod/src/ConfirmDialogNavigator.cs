/*
 * Gives keyboard control and speech to a confirm panel that is located by the type name
 * "Mortal.Core.ConfirmSavePanel". Each Tick finds the panel, lets RuntimeRefreshGate decide
 * whether to rebuild the sorted button list and prompt, and treats a new panel instance as an
 * opening. An opening chooses a starting button and announces the prompt with it. Arrow keys then
 * move a clamped cursor through ConfirmDialogCursor, and Space or Return clicks the current
 * button. ConfirmDialogText composes the spoken line. DiceChoiceAnnouncement is a separate helper
 * that builds deduplicated dice-choice summaries from the same cleaned-text parts.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    internal static class ConfirmDialogCursor
    {
        /// <summary>
        /// Clamps rather than wraps. With count 3: index 2 and direction +1 stays 2, index 0 and
        /// direction -1 stays 0, and no selection (-1) jumps to 0 going forward or 2 going back. A
        /// count of zero or less returns -1.
        /// </summary>
        public static int Move(int currentIndex, int direction, int count)
        {
            if (count <= 0)
                return -1;
            if (currentIndex < 0)
                return direction >= 0 ? 0 : count - 1;

            int next = currentIndex + direction;
            if (next < 0)
                return 0;
            if (next >= count)
                return count - 1;
            return next;
        }
    }

    internal sealed class ConfirmDialogNavigator
    {
        /// <summary>
        /// Kept in reading order, top to bottom then left to right, by CompareByPosition. _index
        /// points into this list.
        /// </summary>
        private readonly List<ButtonItem> _buttons = new List<ButtonItem>();
        private readonly RuntimeRefreshGate _refreshGate = new RuntimeRefreshGate();
        /// <summary>
        /// Instance ID of the panel GameObject being tracked. Zero means no panel, which is what
        /// IsActive and Reset rely on.
        /// </summary>
        private int _rootId;
        /// <summary>
        /// -1 means no button is selected.
        /// </summary>
        private int _index = -1;
        private string _prompt = string.Empty;
        /// <summary>
        /// Timestamp of the last throttled diagnostic, shared by all LogThrottled messages.
        /// </summary>
        private long _lastDiagnosticTicks;

        public bool IsActive
        {
            get { return _rootId != 0; }
        }

        /// <summary>
        /// Returns false and clears state when the panel is missing or hidden. Otherwise it returns
        /// true whether or not a key was pressed, and it handles at most one key action per call.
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
            // Refresh runs before the opened check so that, when the gate lets it through, the
            // first selection and announcement use this panel's buttons and prompt.
            if (_refreshGate.ShouldRefresh(rootId, string.Empty))
                Refresh(root);
            // A different instance ID counts as a fresh dialog. The starting button is whatever
            // the EventSystem already has selected, otherwise the label containing "取消", otherwise
            // the first button.
            bool opened = rootId != _rootId;
            if (opened)
            {
                _rootId = rootId;
                _index = -1;
                SyncFromCurrentSelection();
                if (_index < 0)
                    _index = FindDefaultIndex();
                SelectCurrent();
                // Only the opening announcement carries the prompt, and later moves speak just the
                // button.
                AnnounceCurrent(true);
            }
            LogThrottled("Tick root=" + root.gameObject.name + " buttons=" + DescribeButtons() + " index=" + _index + " prompt=" + Preview(_prompt));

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

        public void Reset()
        {
            if (_rootId != 0)
                Log("Reset");
            _rootId = 0;
            _index = -1;
            _prompt = string.Empty;
            _buttons.Clear();
            // The gate is reset as well, so the next panel seen is not skipped by it.
            _refreshGate.Reset();
        }

        /// <summary>
        /// Rebuilds the prompt and the list of visible buttons. It keeps _index but clamps it to
        /// the new last entry, which becomes -1 when no buttons remain.
        /// </summary>
        private void Refresh(Component root)
        {
            _prompt = ReadPrompt(root.gameObject);
            _buttons.Clear();

            Button[] buttons = root.gameObject.GetComponentsInChildren<Button>(true);
            foreach (Button button in buttons)
            {
                if (button == null || button.gameObject == null || !IsVisible(button.gameObject))
                    continue;
                string label = UiTextReader.GetLabel(button.gameObject);
                // A label equal to the object name is treated as no label, so the inactive-text
                // lookup still gets a chance. The object name is used only as the final fallback.
                if (label == button.gameObject.name)
                    label = string.Empty;
                if (label.Length == 0)
                    label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
                if (label == button.gameObject.name)
                    label = string.Empty;
                if (label.Length == 0)
                    label = button.gameObject.name;
                _buttons.Add(new ButtonItem(
                    button,
                    AccessibleText.Clean(label),
                    GetCenterX(button.gameObject),
                    GetCenterY(button.gameObject)));
            }

            _buttons.Sort(CompareByPosition);
            if (_index >= _buttons.Count)
                _index = _buttons.Count - 1;
        }

        private void Move(int direction)
        {
            if (_buttons.Count == 0)
                return;

            _index = ConfirmDialogCursor.Move(_index, direction, _buttons.Count);
            SelectCurrent();
            AnnounceCurrent(false);
        }

        /// <summary>
        /// An inactive or non-interactable button is re-announced instead of clicked, which tells
        /// the user why nothing happened.
        /// </summary>
        private void SubmitCurrent()
        {
            if (_index < 0 || _index >= _buttons.Count)
                return;
            Button button = _buttons[_index].Button;
            if (button == null || !button.IsActive() || !button.IsInteractable())
            {
                AnnounceCurrent(false);
                return;
            }
            Log("Submit label=" + _buttons[_index].Label + " object=" + ObjectName(button.gameObject));
            InvokePointerClick(button.gameObject);
        }

        private void SelectCurrent()
        {
            if (_index < 0 || _index >= _buttons.Count)
                return;
            Button button = _buttons[_index].Button;
            if (button != null)
                button.Select();
        }

        /// <summary>
        /// Matches when the selected object is a button, sits inside one, or is an ancestor of one.
        /// If nothing matches, _index is left unchanged.
        /// </summary>
        private void SyncFromCurrentSelection()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null)
                return;
            for (int index = 0; index < _buttons.Count; index++)
            {
                Button button = _buttons[index].Button;
                if (button != null && AreRelated(selected.transform, button.transform))
                {
                    _index = index;
                    return;
                }
            }
        }

        /// <summary>
        /// Prefers a button whose label contains "取消" as the default, which returns -1 only when
        /// there are no buttons.
        /// </summary>
        private int FindDefaultIndex()
        {
            for (int index = 0; index < _buttons.Count; index++)
            {
                string label = _buttons[index].Label;
                if (label.IndexOf("取消", StringComparison.Ordinal) >= 0)
                    return index;
            }
            return _buttons.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// The key ends with the current UTC ticks, so each announcement key differs even for the
        /// same button. With no valid index, only the prompt is spoken, and only on opening.
        /// </summary>
        private void AnnounceCurrent(bool includePrompt)
        {
            if (_index < 0 || _index >= _buttons.Count)
            {
                if (includePrompt && _prompt.Length > 0)
                    AccessibilityRuntime.AnnounceReadOnly("confirm-dialog:" + _rootId + ":prompt:" + DateTime.UtcNow.Ticks, _prompt);
                return;
            }
            string text = ConfirmDialogText.Build(includePrompt ? _prompt : string.Empty, _buttons[_index].Label);
            if (text.Length == 0)
                return;
            AccessibilityRuntime.AnnounceReadOnly(
                "confirm-dialog:" + _rootId + ":" + _index + ":" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Gathers visible text outside any Button from both Text and TMP_Text. It sorts the blocks
        /// into reading order, keeps the first occurrence of each string and joins them with a
        /// full-width comma.
        /// </summary>
        private static string ReadPrompt(GameObject root)
        {
            List<TextBlock> blocks = new List<TextBlock>();
            Text[] texts = root.GetComponentsInChildren<Text>(true);
            foreach (Text text in texts)
            {
                if (text == null || !IsVisible(text.gameObject) || IsUnderButton(text.gameObject))
                    continue;
                string value = AccessibleText.Clean(text.text);
                if (value.Length > 0)
                    blocks.Add(new TextBlock(value, GetCenterY(text.gameObject), GetCenterX(text.gameObject)));
            }
            TMP_Text[] textMeshTexts = root.GetComponentsInChildren<TMP_Text>(true);
            foreach (TMP_Text text in textMeshTexts)
            {
                if (text == null || !IsVisible(text.gameObject) || IsUnderButton(text.gameObject))
                    continue;
                string value = AccessibleText.Clean(text.text);
                if (value.Length > 0)
                    blocks.Add(new TextBlock(value, GetCenterY(text.gameObject), GetCenterX(text.gameObject)));
            }
            blocks.Sort(CompareTextBlocks);
            List<string> parts = new List<string>();
            for (int index = 0; index < blocks.Count; index++)
            {
                if (!parts.Contains(blocks[index].Text))
                    parts.Add(blocks[index].Text);
            }
            return string.Join("，", parts.ToArray());
        }

        private static bool IsUnderButton(GameObject gameObject)
        {
            return gameObject != null && gameObject.GetComponentInParent<Button>() != null;
        }

        /// <summary>
        /// World Y grows upward, so the higher item sorts first. Items less than 20 units apart
        /// vertically count as one row and then order left to right, with the label as the last
        /// tiebreak. Example: left.Y 100 and right.Y 150 gives a delta of 50, so the result is 1
        /// and right comes first.
        /// </summary>
        private static int CompareByPosition(ButtonItem left, ButtonItem right)
        {
            float verticalDelta = right.Y - left.Y;
            if (Math.Abs(verticalDelta) > 20f)
                return verticalDelta > 0f ? 1 : -1;
            if (Math.Abs(left.X - right.X) > 1f)
                return left.X < right.X ? -1 : 1;
            return string.Compare(left.Label, right.Label, StringComparison.Ordinal);
        }

        private static int CompareTextBlocks(TextBlock left, TextBlock right)
        {
            float verticalDelta = right.Y - left.Y;
            if (Math.Abs(verticalDelta) > 20f)
                return verticalDelta > 0f ? 1 : -1;
            if (Math.Abs(left.X - right.X) > 1f)
                return left.X < right.X ? -1 : 1;
            return string.Compare(left.Text, right.Text, StringComparison.Ordinal);
        }

        /// <summary>
        /// The midpoint of world corners 0 (bottom-left) and 2 (top-right) is the rect center.
        /// Without a RectTransform the transform position is used, and a null object gives 0.
        /// </summary>
        private static float GetCenterX(GameObject gameObject)
        {
            RectTransform rect = gameObject != null ? gameObject.GetComponent<RectTransform>() : null;
            if (rect == null)
                return gameObject != null ? gameObject.transform.position.x : 0f;
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return (corners[0].x + corners[2].x) / 2f;
        }

        private static float GetCenterY(GameObject gameObject)
        {
            RectTransform rect = gameObject != null ? gameObject.GetComponent<RectTransform>() : null;
            if (rect == null)
                return gameObject != null ? gameObject.transform.position.y : 0f;
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return (corners[0].y + corners[2].y) / 2f;
        }

        /// <summary>
        /// An object counts as hidden when it is inactive, or when it or any ancestor has an active
        /// CanvasGroup with alpha at or below 0.01.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
                return false;
            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            foreach (CanvasGroup group in groups)
            {
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when either transform is the other or one of its ancestors. IsChildOf counts
        /// equality as a match.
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
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sends a pointer click through the current EventSystem when there is one. Only without an
        /// EventSystem does it invoke the Button's onClick directly.
        /// </summary>
        private static void InvokePointerClick(GameObject gameObject)
        {
            if (gameObject == null)
                return;
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                PointerEventData eventData = new PointerEventData(eventSystem);
                ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.pointerClickHandler);
                return;
            }
            Button button = gameObject.GetComponent<Button>();
            if (button != null)
                button.onClick.Invoke();
        }

        /// <summary>
        /// Diagnostic text listing each button's index, label and object name with instance ID.
        /// </summary>
        private string DescribeButtons()
        {
            List<string> parts = new List<string>();
            for (int index = 0; index < _buttons.Count; index++)
                parts.Add(index + ":" + _buttons[index].Label + " object=" + ObjectName(_buttons[index].Button != null ? _buttons[index].Button.gameObject : null));
            return string.Join(" | ", parts.ToArray());
        }

        /// <summary>
        /// Drops any message arriving within one second of the last logged one.
        /// </summary>
        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < TimeSpan.FromSeconds(1).Ticks)
                return;
            _lastDiagnosticTicks = now;
            Log(message);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("ConfirmDialogNavigator " + message);
        }

        private static string Preview(string text)
        {
            string value = AccessibleText.Clean(text);
            // Truncates to 64 characters for log lines.
            return value.Length > 64 ? value.Substring(0, 64) : value;
        }

        private static string ObjectName(UnityEngine.Object value)
        {
            return value != null ? value.name + "#" + value.GetInstanceID() : "<null>";
        }

        /// <summary>
        /// Snapshot taken at refresh time. X and Y are world-space centers used only for sorting.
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
        /// A prompt text fragment with its world-space center, used to sort the fragments into
        /// reading order.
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

    internal static class ConfirmDialogText
    {
        /// <summary>
        /// The prompt is left out when it is empty or identical to the action. Example: prompt "P"
        /// and action "A" give "P，A", while an empty action gives just "P".
        /// </summary>
        public static string Build(string prompt, string selectedAction)
        {
            string cleanPrompt = AccessibleText.Clean(prompt);
            string cleanAction = AccessibleText.Clean(selectedAction);
            if (cleanPrompt.Length == 0 || cleanPrompt == cleanAction)
                return cleanAction;
            if (cleanAction.Length == 0)
                return cleanPrompt;
            return cleanPrompt + "，" + cleanAction;
        }
    }

    internal static class DiceChoiceAnnouncement
    {
        /// <summary>
        /// True only for non-empty current text, and then only when the root changed or the cleaned
        /// text differs from the previous text.
        /// </summary>
        public static bool ShouldAnnounceSummary(bool rootChanged, string previous, string current)
        {
            string clean = AccessibleText.Clean(current);
            return clean.Length > 0 && (rootChanged || clean != AccessibleText.Clean(previous));
        }

        public static string BuildInitialSummary(string title, string fallback)
        {
            string cleanTitle = AccessibleText.Clean(title);
            // The fallback is used only when the title cleans to empty.
            return cleanTitle.Length > 0 ? cleanTitle : AccessibleText.Clean(fallback);
        }

        /// <summary>
        /// Joins title, dice info and outcomes in that order, dropping empty and repeated parts.
        /// </summary>
        public static string BuildSummary(string title, string diceInfo, IEnumerable<string> outcomes, string action)
        {
            List<string> parts = new List<string>();
            AddPart(parts, title);
            AddPart(parts, diceInfo);
            if (outcomes != null)
            {
                foreach (string outcome in outcomes)
                    AddPart(parts, outcome);
            }
            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// A repeated part keeps its first position, so a later duplicate adds nothing.
        /// </summary>
        private static void AddPart(List<string> parts, string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
                return;
            if (!parts.Contains(clean))
                parts.Add(clean);
        }
    }
}
