/*
 * Gives keyboard and screen-reader access to the legend pages of the game's library panel. Tick
 * runs each frame. It finds the panel by type name, reads its private fields through reflection,
 * and then serves one of three views in priority order: the export result, the legend story, or
 * the legend detail with its buttons. Each view announces its text only when a signature built
 * from the root's instance id and the text changes. All cached state is cleared whenever the panel
 * changes or disappears.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Component = UnityEngine.Component;
using GameObject = UnityEngine.GameObject;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Holds the attached panel, the throttle deadlines, the current detail buttons and story
    /// lines, and the cursor into each list.
    /// </summary>
    internal sealed class LibraryLegendDetailNavigator
    {
        /// <summary>
        /// Both intervals are in milliseconds and are multiplied by 10000 to get DateTime ticks, so
        /// 300 ms is 3,000,000 ticks.
        /// </summary>
        private const int ProbeIntervalMs = 300;
        private const int RefreshIntervalMs = 300;

        private Component _panel;
        private GameObject _panelRoot;
        private int _panelRootId;
        /// <summary>
        /// Earliest time, in UTC ticks, at which FindPanel may run another scene search after the
        /// cached panel has been lost.
        /// </summary>
        private long _nextProbeTicks;
        /// <summary>
        /// One deadline shared by story and detail refreshes, since only one of the two views is
        /// served in a given Tick; Reset and SubmitAction set it to zero to force an immediate
        /// refresh.
        /// </summary>
        private long _nextRefreshTicks;
        private long _lastDiagnosticTicks;
        /// <summary>
        /// Detail buttons rebuilt on every refresh; _actionIndex points into this list, and -1
        /// means focus is on the entry text rather than on a button.
        /// </summary>
        private readonly List<ActionItem> _actions = new List<ActionItem>();
        private readonly List<string> _storyItems = new List<string>();
        private int _actionIndex = -1;
        /// <summary>
        /// The three signatures suppress repeat announcements; Tick clears each one when its view
        /// is hidden, so reopening the view announces it again.
        /// </summary>
        private string _lastDetailSignature = string.Empty;
        private string _lastExportSignature = string.Empty;
        private string _lastStorySignature = string.Empty;
        private int _storyIndex = -1;

        /// <summary>
        /// True while the panel is visible and its export or story sub-panel is also visible.
        /// </summary>
        public bool IsModalActive
        {
            get
            {
                Component panel = _panel;
                return panel != null &&
                       panel.gameObject != null &&
                       IsVisible(panel.gameObject) &&
                       (IsVisible(GetExportRoot(panel)) || IsVisible(GetLegendStoryRoot(panel)));
            }
        }

        /// <summary>
        /// With a modal view open, accepts any object that is an ancestor or descendant of the
        /// panel root; otherwise accepts only objects related to a visible detail root, so the rest
        /// of the library panel is not claimed.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            GameObject obj = ResolveGameObject(instance);
            if (obj == null || _panelRoot == null || !IsVisible(_panelRoot))
            {
                return false;
            }

            if (IsModalActive)
            {
                return AreRelated(obj.transform, _panelRoot.transform);
            }

            GameObject detail = GetDetailRoot(_panel);
            return detail != null &&
                   IsVisible(detail) &&
                   AreRelated(obj.transform, detail.transform);
        }

        /// <summary>
        /// Returns true when this navigator claims the frame. That is always the case while export
        /// or story is visible, and in detail view it is the case when a key was consumed or a
        /// button is focused.
        /// </summary>
        public bool Tick()
        {
            Component panel = FindPanel();
            if (panel == null)
            {
                Reset();
                return false;
            }

            // A new instance id means a different panel object, so cursors and signatures tied to
            // the old one are dropped.
            int panelId = panel.gameObject.GetInstanceID();
            if (panelId != _panelRootId)
            {
                _panel = panel;
                _panelRoot = panel.gameObject;
                _panelRootId = panelId;
                _actionIndex = -1;
                _lastDetailSignature = string.Empty;
                _lastExportSignature = string.Empty;
                _lastStorySignature = string.Empty;
                _storyIndex = -1;
                Log("Attach panel=" + ObjectName(panel) + " root=" + ObjectName(panel.gameObject));
            }

            // Export takes precedence over story, and story over detail, so only one view reacts
            // to keys in a frame.
            GameObject exportRoot = GetExportRoot(panel);
            if (exportRoot != null && IsVisible(exportRoot))
            {
                return TickExport(panel, exportRoot);
            }
            // Leaving export clears its signature, so the same result is announced again when
            // export next opens.
            _lastExportSignature = string.Empty;

            GameObject storyRoot = GetLegendStoryRoot(panel);
            if (storyRoot != null && IsVisible(storyRoot))
            {
                return TickStory(storyRoot);
            }
            _lastStorySignature = string.Empty;
            _storyItems.Clear();
            _storyIndex = -1;

            GameObject detailRoot = GetDetailRoot(panel);
            if (detailRoot == null || !IsVisible(detailRoot))
            {
                _actionIndex = -1;
                _lastDetailSignature = string.Empty;
                _actions.Clear();
                return false;
            }

            // The refresh must come before key handling so that the keys act on this frame's
            // rebuilt button list and clamped index.
            RefreshDetail(panel, detailRoot);
            bool consumed = HandleDetailKeys(panel);
            // Keeping focus on a button claims the frame even when no key was pressed.
            return consumed || _actionIndex >= 0;
        }

        public void Reset()
        {
            // An id of 0 means nothing is attached, so no reset is logged.
            if (_panelRootId != 0)
            {
                Log("Reset panel=" + ObjectName(_panelRoot));
            }
            _panel = null;
            _panelRoot = null;
            _panelRootId = 0;
            _actionIndex = -1;
            _lastDetailSignature = string.Empty;
            _lastExportSignature = string.Empty;
            _lastStorySignature = string.Empty;
            _storyIndex = -1;
            _actions.Clear();
            _storyItems.Clear();
            _nextRefreshTicks = 0;
            _lastDiagnosticTicks = 0;
        }

        private bool TickExport(Component panel, GameObject exportRoot)
        {
            string text = LibraryLegendText.ExportResult(
                ReadVisibleText(exportRoot));
            // The current tick count is added to the announcement key, so each change gets a
            // distinct key even when the same text comes back.
            string signature = exportRoot.GetInstanceID() + "|" + text;
            if (text.Length > 0 && signature != _lastExportSignature)
            {
                _lastExportSignature = signature;
                Log("AnnounceExport root=" + ObjectName(exportRoot) +
                    " text=" + Preview(text));
                AccessibilityRuntime.AnnounceReadOnly(
                    "library-legend-export:" + signature + ":" +
                    DateTime.UtcNow.Ticks,
                    text);
            }
            LogThrottled("TickExport root=" + ObjectName(exportRoot) +
                         " text=" + Preview(text));

            // Space, Enter, keypad Enter and Escape all close the panel through its
            // CloseExportPanel method. Both paths return true, so export keeps every key while it
            // is open.
            if (Input.GetKeyDown(KeyCode.Space) ||
                Input.GetKeyDown(KeyCode.Return) ||
                Input.GetKeyDown(KeyCode.KeypadEnter) ||
                Input.GetKeyDown(KeyCode.Escape))
            {
                Log("CloseExport key root=" + ObjectName(exportRoot));
                InvokeMethod(panel, "CloseExportPanel");
                return true;
            }

            return true;
        }

        private bool TickStory(GameObject storyRoot)
        {
            long now = DateTime.UtcNow.Ticks;
            // Rescans the story text at most every 300 ms; the arrow keys still respond on every
            // frame in between.
            if (now >= _nextRefreshTicks)
            {
                _nextRefreshTicks = now + (long)RefreshIntervalMs * 10000;
                RefreshStory(storyRoot);
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                MoveStory(-1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                MoveStory(1);
                return true;
            }

            // The story view claims the frame even when no arrow key was pressed.
            return true;
        }

        private void RefreshStory(GameObject storyRoot)
        {
            List<string> items = new List<string>();
            // Passing false skips inactive children; IsVisible then also drops texts hidden by a
            // fully transparent CanvasGroup.
            Text[] texts = storyRoot.GetComponentsInChildren<Text>(false);
            for (int i = 0; i < texts.Length; i++)
            {
                Text candidate = texts[i];
                if (candidate == null ||
                    candidate.gameObject == null ||
                    !IsVisible(candidate.gameObject))
                {
                    continue;
                }

                ReadOnlyTextItems.AddLines(items, candidate.text);
            }

            TMPro.TMP_Text[] tmpTexts =
                storyRoot.GetComponentsInChildren<TMPro.TMP_Text>(false);
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                TMPro.TMP_Text candidate = tmpTexts[i];
                if (candidate == null ||
                    candidate.gameObject == null ||
                    !IsVisible(candidate.gameObject))
                {
                    continue;
                }

                ReadOnlyTextItems.AddLines(items, candidate.text);
            }

            // Plain Text lines come before TextMeshPro lines in both the signature and the list,
            // so the line order follows that grouping and not the on-screen order.
            string signature = storyRoot.GetInstanceID() + "|" +
                               string.Join("|", items.ToArray());
            if (signature == _lastStorySignature)
            {
                return;
            }

            _lastStorySignature = signature;
            _storyItems.Clear();
            _storyItems.AddRange(items);
            // Changed content moves the cursor back to the first line, or to -1 when there is
            // nothing to read, and announces that line.
            _storyIndex = _storyItems.Count > 0 ? 0 : -1;
            Log("AnnounceStory root=" + ObjectName(storyRoot) +
                " lines=" + _storyItems.Count +
                " first=" + Preview(CurrentStoryText()));
            AnnounceStory();
        }

        private void MoveStory(int direction)
        {
            if (_storyItems.Count == 0)
            {
                return;
            }

            // Clamps instead of wrapping: with 3 lines at index 2, Down gives 3, which is clamped
            // to 2, and the last line is announced again.
            _storyIndex += direction;
            if (_storyIndex < 0)
            {
                _storyIndex = 0;
            }
            else if (_storyIndex >= _storyItems.Count)
            {
                _storyIndex = _storyItems.Count - 1;
            }

            Log("MoveStory direction=" + direction +
                " index=" + _storyIndex + " text=" + Preview(
                    CurrentStoryText()));
            AnnounceStory();
        }

        private void AnnounceStory()
        {
            string text = CurrentStoryText();
            // Nothing is announced when the index is -1 or the line is empty.
            if (text.Length == 0)
            {
                return;
            }

            AccessibilityRuntime.AnnounceReadOnly(
                "library-legend-story:" + _panelRootId + ":" + _storyIndex +
                ":" + DateTime.UtcNow.Ticks,
                text);
        }

        private string CurrentStoryText()
        {
            if (_storyIndex < 0 || _storyIndex >= _storyItems.Count)
            {
                return string.Empty;
            }

            return _storyItems[_storyIndex];
        }

        private void RefreshDetail(Component panel, GameObject detail)
        {
            long now = DateTime.UtcNow.Ticks;
            // Throttled to one rebuild every 300 ms; between rebuilds the button list and index
            // from the last refresh stay in use.
            if (now < _nextRefreshTicks)
            {
                return;
            }
            _nextRefreshTicks = now + (long)RefreshIntervalMs * 10000;

            string title = ReadTextObject(
                GetFieldValue(panel, "_legendDetaillName"));
            string time = ReadTextObject(GetFieldValue(panel, "_legendDetailTime"));
            string text = LibraryLegendText.Detail(title, time);
            _actions.Clear();
            Button[] buttons = detail.GetComponentsInChildren<Button>(false);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                // Keeps only buttons that are visible, active and interactable and whose label is
                // not empty; labels "X" and "×" are also skipped.
                if (button == null ||
                    button.gameObject == null ||
                    !IsVisible(button.gameObject) ||
                    !button.IsActive() ||
                    !button.IsInteractable())
                {
                    continue;
                }

                string label = UiTextReader.GetLabel(button.gameObject);
                if (label.Length == 0 || label == "X" || label == "×")
                {
                    continue;
                }

                _actions.Add(new ActionItem(button, label));
            }

            // Keeps the cursor inside the new list. If the list shrinks from 5 to 3 with index 4,
            // the index becomes 2; an empty list gives -1.
            if (_actionIndex >= _actions.Count)
            {
                _actionIndex = _actions.Count - 1;
            }

            // The action labels are part of the signature, so a change in the buttons alone also
            // re-announces the entry and moves focus back to the text.
            string signature = detail.GetInstanceID() + "|" + text + "|" +
                               DescribeActions();
            // When the text is empty, the signature is not stored and no announcement is made, so
            // the entry is announced as soon as the text appears.
            if (text.Length > 0 && signature != _lastDetailSignature)
            {
                _lastDetailSignature = signature;
                _actionIndex = -1;
                Log("AnnounceDetail root=" + ObjectName(detail) +
                    " title=" + Preview(title) +
                    " time=" + Preview(time) +
                    " actions=" + DescribeActions() +
                    " text=" + Preview(text));
                AccessibilityRuntime.AnnounceReadOnly(
                    "library-legend-detail:" + signature + ":" +
                    DateTime.UtcNow.Ticks,
                    text);
            }
        }

        private bool HandleDetailKeys(Component panel)
        {
            if (_actions.Count == 0)
            {
                return false;
            }

            // Right arrow works from the text or from a button; Down, Left, Up and submit only
            // work once a button is focused, so other key handling keeps those keys while the
            // focus is on the text.
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                return MoveAction(1);
            }

            if (_actionIndex >= 0 && Input.GetKeyDown(KeyCode.DownArrow))
            {
                return MoveAction(1);
            }

            if (_actionIndex >= 0 &&
                (Input.GetKeyDown(KeyCode.LeftArrow) ||
                 Input.GetKeyDown(KeyCode.UpArrow)))
            {
                return MoveAction(-1);
            }

            if (_actionIndex >= 0 &&
                (Input.GetKeyDown(KeyCode.Space) ||
                 Input.GetKeyDown(KeyCode.Return) ||
                 Input.GetKeyDown(KeyCode.KeypadEnter)))
            {
                SubmitAction(panel);
                return true;
            }

            return false;
        }

        private bool MoveAction(int direction)
        {
            if (_actions.Count == 0)
            {
                return false;
            }

            // Entering from the text goes to the last button when moving back and to the first
            // button when moving forward.
            if (_actionIndex < 0)
            {
                _actionIndex = direction < 0 ? _actions.Count - 1 : 0;
            }
            else if (direction < 0 && _actionIndex <= 0)
            {
                _actionIndex = -1;
                Log("LeaveAction buttons=" + DescribeActions());
                AccessibilityRuntime.AnnounceReadOnly(
                    "library-legend-action-leave:" + _panelRootId + ":" +
                    DateTime.UtcNow.Ticks,
                    "返回活侠传条目");
                return true;
            }
            else
            {
                // Otherwise moves one step and clamps at the ends without wrapping.
                _actionIndex += direction;
                if (_actionIndex < 0)
                {
                    _actionIndex = 0;
                }
                else if (_actionIndex >= _actions.Count)
                {
                    _actionIndex = _actions.Count - 1;
                }
            }

            ActionItem item = _actions[_actionIndex];
            if (item.Button != null)
            {
                // Also selects the button in Unity's UI, so the game's own highlight follows the
                // spoken focus.
                item.Button.Select();
            }

            Log("MoveAction direction=" + direction + " index=" + _actionIndex +
                " label=" + item.Label + " button=" + ObjectName(item.Button));
            AccessibilityRuntime.AnnounceReadOnly(
                "library-legend-action:" + _panelRootId + ":" + _actionIndex +
                ":" + DateTime.UtcNow.Ticks,
                item.Label);
            return true;
        }

        private void SubmitAction(Component panel)
        {
            if (_actionIndex < 0 || _actionIndex >= _actions.Count)
            {
                return;
            }

            ActionItem item = _actions[_actionIndex];
            Log("SubmitAction index=" + _actionIndex + " label=" + item.Label +
                " button=" + ObjectName(item.Button));
            InvokePointerClick(item.Button != null ? item.Button.gameObject : null);
            // Zeroing the deadline makes the next Tick rebuild the detail at once, so the result
            // of the click is picked up without the 300 ms wait.
            _nextRefreshTicks = 0;
        }

        private Component FindPanel()
        {
            // A cached panel is reused for as long as it stays visible, which avoids a scene
            // search every frame.
            if (_panel != null &&
                _panel.gameObject != null &&
                IsLibraryPanelVisible(_panel))
            {
                return _panel;
            }

            // Only the panel references are cleared here; _panelRootId is kept so Tick can tell
            // whether a panel found later is the same object.
            _panel = null;
            _panelRoot = null;

            long now = DateTime.UtcNow.Ticks;
            if (now < _nextProbeTicks)
            {
                return null;
            }
            // Scene searches run at most once per 300 ms while no panel is attached.
            _nextProbeTicks = now + (long)ProbeIntervalMs * 10000;

            Component panel = StoryHudReader.FindFirstActiveComponent(
                "Mortal.Core.LibraryPanel");
            if (IsLibraryPanelVisible(panel))
            {
                _panel = panel;
                _panelRoot = panel.gameObject;
                return panel;
            }

            return null;
        }

        private static bool IsLibraryPanelVisible(Component panel)
        {
            if (panel == null ||
                panel.gameObject == null ||
                !IsVisible(panel.gameObject))
            {
                return false;
            }

            // If there is no _commonPanel field, or its value is neither a GameObject nor a
            // Component, the resolved object is null, and the panel counts as visible on its own
            // visibility alone.
            GameObject commonPanel = ResolveGameObject(
                GetFieldValue(panel, "_commonPanel"));
            return commonPanel == null || IsVisible(commonPanel);
        }

        private static GameObject GetDetailRoot(Component panel)
        {
            return GetFieldValue(panel, "_legendDetailObj") as GameObject;
        }

        private static GameObject GetExportRoot(Component panel)
        {
            return GetFieldValue(panel, "_exportPanel") as GameObject;
        }

        private static GameObject GetLegendStoryRoot(Component panel)
        {
            Component story = GetFieldValue(panel, "_legendStoryPanel") as
                              Component;
            return story != null ? story.gameObject : null;
        }

        private static string ReadVisibleText(GameObject root)
        {
            List<string> parts = new List<string>();
            Text[] texts = root != null ?
                root.GetComponentsInChildren<Text>(false) : null;
            if (texts != null)
            {
                for (int i = 0; i < texts.Length; i++)
                {
                    Text text = texts[i];
                    if (text == null || !IsVisible(text.gameObject))
                    {
                        continue;
                    }
                    AddTextPart(parts, text.text);
                }
            }

            TMPro.TMP_Text[] tmpTexts = root != null ?
                root.GetComponentsInChildren<TMPro.TMP_Text>(false) : null;
            if (tmpTexts != null)
            {
                for (int i = 0; i < tmpTexts.Length; i++)
                {
                    TMPro.TMP_Text text = tmpTexts[i];
                    if (text == null || !IsVisible(text.gameObject))
                    {
                        continue;
                    }
                    AddTextPart(parts, text.text);
                }
            }

            // Parts are cleaned, deduplicated, stripped of close-button glyphs and joined with a
            // full-width comma.
            return string.Join("，", parts.ToArray());
        }

        private static void AddTextPart(List<string> parts, string value)
        {
            string text = AccessibleText.Clean(value);
            if (text.Length == 0 || text == "X" || text == "×" ||
                parts.Contains(text))
            {
                return;
            }

            parts.Add(text);
        }

        private static string ReadTextObject(object value)
        {
            Text text = value as Text;
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }

            TMPro.TMP_Text tmpText = value as TMPro.TMP_Text;
            return tmpText != null ? AccessibleText.Clean(tmpText.text) : string.Empty;
        }

        private static object GetFieldValue(object instance, string fieldName)
        {
            // Walks up the base types, because GetField with NonPublic does not return private
            // fields declared on a base class. Any exception while reading the value gives null.
            for (Type type = instance != null ? instance.GetType() : null;
                 type != null;
                 type = type.BaseType)
            {
                FieldInfo field = type.GetField(
                    fieldName,
                    BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic);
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

        private static object InvokeMethod(
            object instance,
            string methodName,
            params object[] args)
        {
            // Takes the first method with a matching name and parameter count, without checking
            // parameter types. Exceptions from the invoked method are swallowed and give null.
            for (Type type = instance != null ? instance.GetType() : null;
                 type != null;
                 type = type.BaseType)
            {
                MethodInfo[] methods = type.GetMethods(
                    BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic);
                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo method = methods[i];
                    if (method.Name != methodName ||
                        method.GetParameters().Length != args.Length)
                    {
                        continue;
                    }

                    try
                    {
                        return method.Invoke(instance, args);
                    }
                    catch
                    {
                        return null;
                    }
                }
            }

            return null;
        }

        private static void InvokePointerClick(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            // With an EventSystem present, sends a synthetic pointer click to the object's
            // pointer-click handler; without one, falls back to invoking the Button's onClick
            // directly.
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                PointerEventData data = new PointerEventData(eventSystem);
                ExecuteEvents.Execute(
                    gameObject,
                    data,
                    ExecuteEvents.pointerClickHandler);
                return;
            }

            Button button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }

        private static GameObject ResolveGameObject(object value)
        {
            GameObject gameObject = value as GameObject;
            if (gameObject != null)
            {
                return gameObject;
            }

            Component component = value as Component;
            return component != null ? component.gameObject : null;
        }

        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }

            // Also hidden when any active ancestor CanvasGroup, including one on the object
            // itself, has an alpha at or below 0.01.
            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (int i = 0; i < groups.Length; i++)
            {
                CanvasGroup group = groups[i];
                if (group != null &&
                    group.gameObject.activeInHierarchy &&
                    group.alpha <= 0.01f)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when either transform is an ancestor of the other, or when both are the same
        /// transform.
        /// </summary>
        private static bool AreRelated(Transform left, Transform right)
        {
            return left != null && right != null &&
                   (IsChildOf(left, right) || IsChildOf(right, left));
        }

        private static bool IsChildOf(Transform child, Transform parent)
        {
            for (Transform current = child; current != null;
                 current = current.parent)
            {
                if (current == parent)
                {
                    return true;
                }
            }

            return false;
        }

        private string DescribeActions()
        {
            List<string> items = new List<string>();
            for (int i = 0; i < _actions.Count; i++)
            {
                items.Add(i + ":" + _actions[i].Label +
                          " button=" + ObjectName(_actions[i].Button));
            }
            return string.Join(" | ", items.ToArray());
        }

        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            // Writes a log entry only when RuntimeScanPolicy.TryMarkProbe accepts the current time
            // against _lastDiagnosticTicks with an interval of 2000, so the per-frame export
            // message does not flood the log.
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastDiagnosticTicks, 2000))
            {
                return;
            }

            Log(message);
        }

        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            // Cuts cleaned text to its first 80 characters for log lines.
            return clean.Length <= 80 ? clean : clean.Substring(0, 80);
        }

        private static string ObjectName(object value)
        {
            UnityEngine.Object unityObject = value as UnityEngine.Object;
            if (unityObject != null)
            {
                // Unity objects are logged as their name followed by the instance id, which tells
                // apart objects that share a name.
                return unityObject.name + "#" + unityObject.GetInstanceID();
            }

            Component component = value as Component;
            if (component != null && component.gameObject != null)
            {
                return component.GetType().FullName + ":" +
                       component.gameObject.name + "#" +
                       component.gameObject.GetInstanceID();
            }

            return value == null ? "<null>" : value.GetType().FullName;
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic(
                "LibraryLegendDetailNavigator " + message);
        }

        private struct ActionItem
        {
            public readonly Button Button;
            public readonly string Label;

            public ActionItem(Button button, string label)
            {
                Button = button;
                // The label is cleaned once here, so announcements and logs use the same text.
                Label = AccessibleText.Clean(label);
            }
        }
    }
}
