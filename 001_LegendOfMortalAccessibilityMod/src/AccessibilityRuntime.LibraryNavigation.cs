/*
 * Turns the game's library panel into spoken Chinese text and keyboard navigation, reading the
 * panel's private fields by reflection. Each `LibraryLegendDetailNavigator.Tick` call finds the
 * panel and then serves one view, in this priority: the export overlay, then the story overlay,
 * then the legend detail view with its buttons. Each view announces its text only when a signature
 * changes. The signature combines the root's instance id and the content. `LibraryPanelText` and
 * `LibraryLegendText` build the phrases by dropping empty or repeated parts and joining the rest
 * with full-width commas. `LibrarySectionState` keeps a focused section apart from the activated
 * one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Holds two section keys: focus moves on its own, and the active section changes only when
    /// `ActivateFocused` copies the focus over.
    /// </summary>
    internal sealed class LibrarySectionState
    {
        public string FocusedSection { get; private set; }
        public string ActiveSection { get; private set; }

        public LibrarySectionState(string initialSection)
        {
            FocusedSection = initialSection;
            ActiveSection = initialSection;
        }

        /// <summary>
        /// Null or empty input is ignored, so the previous focus stays in place.
        /// </summary>
        public void Focus(string section)
        {
            if (!string.IsNullOrEmpty(section)) FocusedSection = section;
        }

        public void ActivateFocused()
        {
            ActiveSection = FocusedSection;
        }

        /// <summary>
        /// Unlike `Focus`, this overwrites both keys unconditionally, including with null or empty.
        /// </summary>
        public void Reset(string section)
        {
            FocusedSection = section;
            ActiveSection = section;
        }
    }

    /// <summary>
    /// Builds the spoken strings for the library sections; every result passes through `Join`, so
    /// empty and repeated parts are dropped.
    /// </summary>
    internal static class LibraryPanelText
    {
        /// <summary>
        /// For section "achievement" and raw "12/30", this gives "风云史，已达成 12 / 30". If the raw
        /// progress cleans to empty, the section name is followed by "未读取到进度" instead.
        /// </summary>
        public static string Progress(string section, string rawProgress)
        {
            string name = SectionName(section);
            string value = NormalizeProgress(rawProgress);
            // Only the achievement section uses the "已达成" wording; every other key, including
            // unknown ones, uses "已解锁".
            string verb = section == "achievement" ? "已达成" : "已解锁";
            return value.Length == 0
                ? Join(name, "未读取到进度")
                : Join(name, verb + " " + value);
        }

        /// <summary>
        /// An incomplete item is spoken as its cleaned label alone. A completed one gets the state
        /// appended; if the label cleans to empty, only the state remains.
        /// </summary>
        public static string ItemState(string section, string label, bool completed)
        {
            string cleanLabel = AccessibleText.Clean(label);
            if (!completed) return cleanLabel;

            string state = section == "achievement" ? "已达成" : "已解锁";
            return Join(cleanLabel, state);
        }

        /// <summary>
        /// When progress and item text are identical after cleaning, `Join` keeps only one copy.
        /// </summary>
        public static string Entry(string progress, string item)
        {
            return Join(progress, item);
        }

        public static string FatePoints(string value)
        {
            string cleanValue = AccessibleText.Clean(value);
            return cleanValue.Length == 0 ? "未读取到已获得命运点" : "已获得命运点 " + cleanValue;
        }

        /// <summary>
        /// Any unrecognised key, including null, falls through to "汗青书".
        /// </summary>
        private static string SectionName(string section)
        {
            if (section == "dead") return "生死簿";
            if (section == "achievement") return "风云史";
            if (section == "legend") return "活侠传";
            return "汗青书";
        }

        /// <summary>
        /// Splits at the first slash and cleans each half. "3/10" is rejoined as "3 / 10". If
        /// either half cleans to empty, as in "3/", the cleaned original is returned unchanged.
        /// Text without a slash is returned as cleaned.
        /// </summary>
        private static string NormalizeProgress(string value)
        {
            string clean = AccessibleText.Clean(value);
            if (clean.Length == 0) return string.Empty;

            int slash = clean.IndexOf('/');
            if (slash < 0) return clean;

            string count = AccessibleText.Clean(clean.Substring(0, slash));
            string total = AccessibleText.Clean(clean.Substring(slash + 1));
            return count.Length == 0 || total.Length == 0 ? clean : count + " / " + total;
        }

        /// <summary>
        /// Cleans each value, skips empty ones and exact repeats, and joins the rest with "，". For
        /// example, ("A", "", "A", "B") becomes "A，B".
        /// </summary>
        private static string Join(params string[] values)
        {
            List<string> parts = new List<string>();
            foreach (string value in values)
            {
                string clean = AccessibleText.Clean(value);
                if (clean.Length > 0 && !parts.Contains(clean)) parts.Add(clean);
            }

            string text = string.Empty;
            for (int i = 0; i < parts.Count; i++)
            {
                if (text.Length > 0) text += "，";
                text += parts[i];
            }

            return text;
        }
    }

    /// <summary>
    /// Drives the legend part of the library panel. It re-reads the visible UI on a timer and
    /// announces changes. Arrow keys move through story lines or detail buttons, and Space or Enter
    /// activates the focused button.
    /// </summary>
    internal sealed class LibraryLegendDetailNavigator
    {
        /// <summary>
        /// Minimum gap between searches for the panel when none is attached.
        /// </summary>
        private const int ProbeIntervalMs = 300;
        /// <summary>
        /// Minimum gap between re-reads of story or detail text; 300 ms is 3,000,000 `DateTime`
        /// ticks.
        /// </summary>
        private const int RefreshIntervalMs = 300;

        /// <summary>
        /// Visible, labelled, interactable buttons of the detail view, rebuilt on each detail
        /// refresh. `_actionIndex` points into this list; -1 means focus is on the entry text
        /// rather than a button.
        /// </summary>
        private readonly List<ActionItem> _actions = new List<ActionItem>();
        private readonly List<string> _storyItems = new List<string>();
        private Component _panel;
        private GameObject _panelRoot;
        /// <summary>
        /// Instance id of the attached panel's GameObject, used to notice a different panel
        /// instance; 0 means nothing is attached.
        /// </summary>
        private int _panelRootId;
        private int _actionIndex = -1;
        private long _nextProbeTicks;
        private long _nextRefreshTicks;
        private long _lastDiagnosticTicks;
        /// <summary>
        /// Last announced content per view. Clearing a signature to empty makes the next non-empty
        /// read announce even if its text is unchanged.
        /// </summary>
        private string _lastDetailSignature = string.Empty;
        private string _lastExportSignature = string.Empty;
        private string _lastStorySignature = string.Empty;
        private int _storyIndex = -1;
        /// <summary>
        /// Set by `InvalidateText` and consumed by the next refresh. While set, that refresh keeps
        /// the current story line or button instead of jumping back to the start.
        /// </summary>
        private bool _preserveStoryPosition;
        private bool _preserveActionPosition;

        /// <summary>
        /// Zeroes the refresh deadline so the next tick re-reads immediately. It also records which
        /// view was open, so that re-read keeps the reader's position.
        /// </summary>
        public void InvalidateText()
        {
            _preserveStoryPosition = _panel != null && IsVisible(GetLegendStoryRoot(_panel));
            _preserveActionPosition = _panel != null && IsVisible(GetDetailRoot(_panel));
            _nextRefreshTicks = 0;
        }

        /// <summary>
        /// True only while the panel is visible and either the export overlay or the story overlay
        /// is showing.
        /// </summary>
        public bool IsModalActive
        {
            get
            {
                Component panel = _panel;
                return panel != null
                    && panel.gameObject != null
                    && IsVisible(panel.gameObject)
                    && (IsVisible(GetExportRoot(panel)) || IsVisible(GetLegendStoryRoot(panel)));
            }
        }

        /// <summary>
        /// While an overlay is open, any object that is an ancestor or descendant of the panel root
        /// counts as owned. Otherwise only objects related to the visible detail root count.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            GameObject gameObject = ResolveGameObject(instance);
            if (gameObject == null || _panelRoot == null || !IsVisible(_panelRoot)) return false;
            if (IsModalActive) return AreRelated(gameObject.transform, _panelRoot.transform);

            GameObject detailRoot = GetDetailRoot(_panel);
            return detailRoot != null && IsVisible(detailRoot) && AreRelated(gameObject.transform, detailRoot.transform);
        }

        /// <summary>
        /// Returns true when this navigator takes control for this call. The export and story views
        /// always do; the detail view does when a key was handled or a button is focused.
        /// </summary>
        public bool Tick()
        {
            Component panel = FindPanel();
            if (panel == null)
            {
                Reset();
                return false;
            }

            // A different panel instance means all per-panel positions and signatures are stale
            // and are cleared.
            int panelRootId = panel.gameObject.GetInstanceID();
            if (panelRootId != _panelRootId)
            {
                _preserveStoryPosition = false;
                _preserveActionPosition = false;
                _panel = panel;
                _panelRoot = panel.gameObject;
                _panelRootId = panelRootId;
                _actionIndex = -1;
                _lastDetailSignature = string.Empty;
                _lastExportSignature = string.Empty;
                _lastStorySignature = string.Empty;
                _storyIndex = -1;
                Log("Attach panel=" + ObjectName(panel) + " root=" + ObjectName(panel.gameObject));
            }

            GameObject exportRoot = GetExportRoot(panel);
            if (exportRoot != null && IsVisible(exportRoot)) return TickExport(panel, exportRoot);
            // Clearing the signature once the overlay is hidden makes reopening it announce the
            // same text again.
            _lastExportSignature = string.Empty;

            GameObject storyRoot = GetLegendStoryRoot(panel);
            // When the story overlay is not shown, its lines and position are dropped below, so
            // reopening it starts fresh from the first line.
            if (storyRoot != null && IsVisible(storyRoot)) return TickStory(storyRoot);
            _lastStorySignature = string.Empty;
            _storyItems.Clear();
            _storyIndex = -1;

            GameObject detail = GetDetailRoot(panel);
            if (detail == null || !IsVisible(detail))
            {
                _actionIndex = -1;
                _lastDetailSignature = string.Empty;
                _actions.Clear();
                return false;
            }

            RefreshDetail(panel, detail);
            bool handled = HandleDetailKeys(panel);
            // Staying true while a button is focused keeps control here even on calls with no key
            // press.
            return handled || _actionIndex >= 0;
        }

        public void Reset()
        {
            _preserveStoryPosition = false;
            _preserveActionPosition = false;
            // Logs only when a panel was actually attached, so repeated resets while no panel
            // exists stay silent.
            if (_panelRootId != 0) Log("Reset panel=" + ObjectName(_panelRoot));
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

        /// <summary>
        /// Announces the overlay text once per distinct signature. Space, Enter or Escape closes
        /// the overlay through the panel's `CloseExportPanel` method. It returns true either way,
        /// so nothing else handles input while the overlay is up.
        /// </summary>
        private bool TickExport(Component panel, GameObject exportRoot)
        {
            string text = LibraryLegendText.ExportResult(ReadVisibleText(exportRoot));
            string signature = exportRoot.GetInstanceID() + "|" + text;
            if (text.Length > 0 && signature != _lastExportSignature)
            {
                _lastExportSignature = signature;
                Log("AnnounceExport root=" + ObjectName(exportRoot) + " text=" + Preview(text));
                // The key ends with the current ticks, so no two announcements share a key.
                AccessibilityRuntime.AnnounceReadOnly("library-legend-export:" + signature + ":" + DateTime.UtcNow.Ticks, text);
            }

            LogThrottled("TickExport root=" + ObjectName(exportRoot) + " text=" + Preview(text));

            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return)
                || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Escape))
            {
                Log("CloseExport key root=" + ObjectName(exportRoot));
                InvokeMethod(panel, "CloseExportPanel");
                return true;
            }

            return true;
        }

        /// <summary>
        /// Re-reads the overlay at most every 300 ms, then moves one line on Up or Down. It claims
        /// control on every call while the overlay is visible.
        /// </summary>
        private bool TickStory(GameObject storyRoot)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now >= _nextRefreshTicks)
            {
                _nextRefreshTicks = now + RefreshIntervalMs * TimeSpan.TicksPerMillisecond;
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

            return true;
        }

        /// <summary>
        /// Collects lines from visible `Text` components first and then from `TMP_Text` components,
        /// in hierarchy order. The overlay is announced only when the combined signature differs
        /// from the last one.
        /// </summary>
        private void RefreshStory(GameObject storyRoot)
        {
            List<string> items = new List<string>();
            Text[] texts = storyRoot.GetComponentsInChildren<Text>(false);
            foreach (Text text in texts)
            {
                if (text == null || text.gameObject == null || !IsVisible(text.gameObject)) continue;
                ReadOnlyTextItems.AddLines(items, text.text);
            }

            TMP_Text[] tmpTexts = storyRoot.GetComponentsInChildren<TMP_Text>(false);
            foreach (TMP_Text text in tmpTexts)
            {
                if (text == null || text.gameObject == null || !IsVisible(text.gameObject)) continue;
                ReadOnlyTextItems.AddLines(items, text.text);
            }

            string signature = storyRoot.GetInstanceID() + "|" + string.Join("|", items.ToArray());
            if (signature == _lastStorySignature)
            {
                // Content did not change, so a pending request to keep the position is simply
                // dropped.
                _preserveStoryPosition = false;
                return;
            }

            _lastStorySignature = signature;
            _storyItems.Clear();
            _storyItems.AddRange(items);
            // Chooses the line to start on. If the position is kept, the old index is clamped into
            // the new range: index 7 with 5 lines gives 4, and -1 gives 0. Otherwise it starts at
            // 0. With no lines the index is -1.
            _storyIndex = _storyItems.Count > 0
                ? (_preserveStoryPosition ? Math.Max(0, Math.Min(_storyIndex, _storyItems.Count - 1)) : 0)
                : -1;
            _preserveStoryPosition = false;
            Log("AnnounceStory root=" + ObjectName(storyRoot) + " lines=" + _storyItems.Count
                + " first=" + Preview(CurrentStoryText()));
            AnnounceStory();
        }

        /// <summary>
        /// Moves one line without wrapping; pressing past either end re-announces the first or last
        /// line.
        /// </summary>
        private void MoveStory(int direction)
        {
            if (_storyItems.Count == 0) return;
            _storyIndex += direction;
            if (_storyIndex < 0) _storyIndex = 0;
            else if (_storyIndex >= _storyItems.Count) _storyIndex = _storyItems.Count - 1;

            Log("MoveStory direction=" + direction + " index=" + _storyIndex + " text=" + Preview(CurrentStoryText()));
            AnnounceStory();
        }

        private void AnnounceStory()
        {
            string text = CurrentStoryText();
            if (text.Length == 0) return;
            AccessibilityRuntime.AnnounceReadOnly("library-legend-story:" + _panelRootId + ":" + _storyIndex + ":" + DateTime.UtcNow.Ticks, text);
        }

        private string CurrentStoryText()
        {
            return _storyIndex >= 0 && _storyIndex < _storyItems.Count ? _storyItems[_storyIndex] : string.Empty;
        }

        /// <summary>
        /// Runs at most every 300 ms. It reads the title and time fields, rebuilds the button list,
        /// restores or resets the focused button, and announces the detail text when its signature
        /// changes.
        /// </summary>
        private void RefreshDetail(Component panel, GameObject detail)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now < _nextRefreshTicks) return;
            _nextRefreshTicks = now + RefreshIntervalMs * TimeSpan.TicksPerMillisecond;

            string title = ReadTextObject(GetFieldValue(panel, "_legendDetaillName"));
            string time = ReadTextObject(GetFieldValue(panel, "_legendDetailTime"));
            string detailText = LibraryLegendText.Detail(title, time);
            // The focused button is captured before the list is cleared, so it can be found again
            // by identity rather than by a possibly shifted index.
            Button selected = _preserveActionPosition && _actionIndex >= 0 && _actionIndex < _actions.Count
                ? _actions[_actionIndex].Button
                : null;

            _actions.Clear();
            Button[] buttons = detail.GetComponentsInChildren<Button>(false);
            foreach (Button button in buttons)
            {
                if (button == null || button.gameObject == null || !IsVisible(button.gameObject) || !button.IsActive() || !button.IsInteractable()) continue;
                string label = UiTextReader.GetLabel(button.gameObject);
                // Buttons with no label, or labelled "X" or "×", are skipped.
                if (label.Length == 0 || label == "X" || label == "×") continue;
                _actions.Add(new ActionItem(button, label));
            }

            // Clamps the index after the list shrinks: index 3 with 2 buttons becomes 1, and with
            // no buttons it becomes -1.
            if (_actionIndex >= _actions.Count) _actionIndex = _actions.Count - 1;
            if (_preserveActionPosition)
                _actionIndex = selected != null ? _actions.FindIndex(item => item.Button == selected) : -1;
            // Button descriptions are part of the signature, so a change in the available buttons
            // also re-announces the detail.
            string signature = detail.GetInstanceID() + "|" + detailText + "|" + DescribeActions();
            if (detailText.Length > 0 && signature != _lastDetailSignature)
            {
                _lastDetailSignature = signature;
                // New content without a preserve request returns focus to the entry text.
                if (!_preserveActionPosition) _actionIndex = -1;
                Log("AnnounceDetail root=" + ObjectName(detail) + " title=" + Preview(title) + " time=" + Preview(time) + " actions=" + DescribeActions() + " text=" + Preview(detailText));
                AccessibilityRuntime.AnnounceReadOnly("library-legend-detail:" + signature + ":" + DateTime.UtcNow.Ticks, detailText);
            }
            _preserveActionPosition = false;
        }

        /// <summary>
        /// Right enters or advances the button list at any time. Down, Left and Up act only once a
        /// button is focused, so while on the entry text those keys return false and are not
        /// claimed.
        /// </summary>
        private bool HandleDetailKeys(Component panel)
        {
            if (_actions.Count == 0) return false;

            if (Input.GetKeyDown(KeyCode.RightArrow)) return MoveAction(1);
            if (_actionIndex >= 0 && Input.GetKeyDown(KeyCode.DownArrow)) return MoveAction(1);
            if (_actionIndex >= 0 && (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow))) return MoveAction(-1);
            if (_actionIndex < 0) return false;

            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                SubmitAction(panel);
                return true;
            }

            return false;
        }

        /// <summary>
        /// From the entry text (-1), a backward move enters at the last button and a forward move
        /// at the first. Moving back from the first button leaves the list and announces "返回活侠传条目".
        /// Moving forward stops at the last button.
        /// </summary>
        private bool MoveAction(int direction)
        {
            if (_actions.Count == 0) return false;
            if (_actionIndex < 0)
            {
                _actionIndex = direction < 0 ? _actions.Count - 1 : 0;
            }
            else
            {
                if (direction < 0 && _actionIndex <= 0)
                {
                    _actionIndex = -1;
                    Log("LeaveAction buttons=" + DescribeActions());
                    AccessibilityRuntime.AnnounceReadOnly(
                        "library-legend-action-leave:" + _panelRootId + ":" + DateTime.UtcNow.Ticks,
                        "返回活侠传条目");
                    return true;
                }

                _actionIndex += direction;
                if (_actionIndex < 0) _actionIndex = 0;
                else if (_actionIndex >= _actions.Count) _actionIndex = _actions.Count - 1;
            }

            ActionItem item = _actions[_actionIndex];
            // `Select` moves Unity's UI selection to the button so the game's own highlight
            // follows the spoken focus.
            if (item.Button != null) item.Button.Select();
            Log("MoveAction direction=" + direction + " index=" + _actionIndex + " label=" + item.Label + " button=" + ObjectName(item.Button));
            AccessibilityRuntime.AnnounceReadOnly("library-legend-action:" + _panelRootId + ":" + _actionIndex + ":" + DateTime.UtcNow.Ticks, item.Label);
            return true;
        }

        private void SubmitAction(Component panel)
        {
            if (_actionIndex < 0 || _actionIndex >= _actions.Count) return;
            ActionItem item = _actions[_actionIndex];
            Log("SubmitAction index=" + _actionIndex + " label=" + item.Label + " button=" + ObjectName(item.Button));
            InvokePointerClick(item.Button != null ? item.Button.gameObject : null);
            // Zeroing the deadline makes the next tick re-read the detail at once, so a change
            // caused by the click is announced without waiting.
            _nextRefreshTicks = 0;
        }

        /// <summary>
        /// Keeps the cached panel while it stays visible. Otherwise it searches by type name at
        /// most every 300 ms and returns null between searches, which makes `Tick` reset.
        /// </summary>
        private Component FindPanel()
        {
            if (_panel != null && _panel.gameObject != null && IsLibraryPanelVisible(_panel)) return _panel;
            _panel = null;
            _panelRoot = null;

            long now = DateTime.UtcNow.Ticks;
            if (now < _nextProbeTicks) return null;
            _nextProbeTicks = now + ProbeIntervalMs * TimeSpan.TicksPerMillisecond;

            Component found = StoryHudReader.FindFirstActiveComponent("Mortal.Core.LibraryPanel");
            if (IsLibraryPanelVisible(found))
            {
                _panel = found;
                _panelRoot = found.gameObject;
                return found;
            }

            return null;
        }

        /// <summary>
        /// The panel itself must be visible. If its `_commonPanel` field resolves to an object,
        /// that object must be visible too; if the field is missing or null, the check passes.
        /// </summary>
        private static bool IsLibraryPanelVisible(Component panel)
        {
            if (panel == null || panel.gameObject == null || !IsVisible(panel.gameObject)) return false;
            GameObject commonPanel = ResolveGameObject(GetFieldValue(panel, "_commonPanel"));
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
            Component storyPanel = GetFieldValue(panel, "_legendStoryPanel") as Component;
            return storyPanel != null ? storyPanel.gameObject : null;
        }

        /// <summary>
        /// Gathers the visible `Text` and then `TMP_Text` strings under the root. It drops empty
        /// parts, repeats and close glyphs, and joins the rest with "，". A null root gives an empty
        /// string.
        /// </summary>
        private static string ReadVisibleText(GameObject root)
        {
            List<string> values = new List<string>();
            Text[] texts = root != null ? root.GetComponentsInChildren<Text>(false) : null;
            if (texts != null)
            {
                for (int i = 0; i < texts.Length; i++)
                {
                    Text text = texts[i];
                    if (text != null && IsVisible(text.gameObject)) AddTextPart(values, text.text);
                }
            }

            TMP_Text[] tmpTexts = root != null ? root.GetComponentsInChildren<TMP_Text>(false) : null;
            if (tmpTexts != null)
            {
                for (int i = 0; i < tmpTexts.Length; i++)
                {
                    TMP_Text text = tmpTexts[i];
                    if (text != null && IsVisible(text.gameObject)) AddTextPart(values, text.text);
                }
            }

            return string.Join("，", values.ToArray());
        }

        private static void AddTextPart(List<string> parts, string value)
        {
            string clean = AccessibleText.Clean(value);
            if (clean.Length == 0 || clean == "X" || clean == "×" || parts.Contains(clean)) return;
            parts.Add(clean);
        }

        /// <summary>
        /// Accepts either a `Text` or a `TMP_Text`; any other value, including null, gives an empty
        /// string.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            Text text = value as Text;
            if (text != null) return AccessibleText.Clean(text.text);
            TMP_Text tmpText = value as TMP_Text;
            return tmpText != null ? AccessibleText.Clean(tmpText.text) : string.Empty;
        }

        /// <summary>
        /// Walks from the runtime type up through its base types, so private fields declared on a
        /// base class are found too. The first match wins. A null instance, a missing field or an
        /// exception while reading gives null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null) continue;
                try { return field.GetValue(instance); }
                catch { return null; }
            }
            return null;
        }

        /// <summary>
        /// Matches only by name and parameter count, taking the first match found from the most
        /// derived type upward. Exceptions from the call are swallowed and give null.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] args)
        {
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.Name != methodName || method.GetParameters().Length != args.Length) continue;
                    try { return method.Invoke(instance, args); }
                    catch { return null; }
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a pointer-click event through the current `EventSystem`, so any click handler on
        /// the object runs. Only when no event system exists does it fall back to invoking the
        /// `Button`'s `onClick`.
        /// </summary>
        private static void InvokePointerClick(GameObject gameObject)
        {
            if (gameObject == null) return;
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                PointerEventData data = new PointerEventData(eventSystem);
                ExecuteEvents.Execute(gameObject, data, ExecuteEvents.pointerClickHandler);
                return;
            }

            Button button = gameObject.GetComponent<Button>();
            if (button != null) button.onClick.Invoke();
        }

        private static GameObject ResolveGameObject(object value)
        {
            GameObject gameObject = value as GameObject;
            if (gameObject != null) return gameObject;
            Component component = value as Component;
            return component != null ? component.gameObject : null;
        }

        /// <summary>
        /// An object counts as visible when it is active in the hierarchy and no active
        /// `CanvasGroup` on it or its ancestors has alpha at or below 0.01.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy) return false;
            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (int i = 0; i < groups.Length; i++)
            {
                CanvasGroup group = groups[i];
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f) return false;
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
            for (Transform cursor = child; cursor != null; cursor = cursor.parent)
                if (cursor == parent) return true;
            return false;
        }

        /// <summary>
        /// Used both in log lines and in the detail signature, so it includes each button's label
        /// and instance id.
        /// </summary>
        private string DescribeActions()
        {
            List<string> labels = new List<string>();
            for (int i = 0; i < _actions.Count; i++)
                labels.Add(i + ":" + _actions[i].Label + " button=" + ObjectName(_actions[i].Button));
            return string.Join(" | ", labels.ToArray());
        }

        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastDiagnosticTicks, 2000)) return;
            Log(message);
        }

        /// <summary>
        /// Keeps log lines short by cutting the cleaned text to its first 80 characters.
        /// </summary>
        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            return clean.Length > 80 ? clean.Substring(0, 80) : clean;
        }

        /// <summary>
        /// Unity objects are shown as name#instanceId, other values by their type name, and null as
        /// "&lt;null&gt;".
        /// </summary>
        private static string ObjectName(object value)
        {
            UnityEngine.Object unityObject = value as UnityEngine.Object;
            if (unityObject != null) return unityObject.name + "#" + unityObject.GetInstanceID();

            Component component = value as Component;
            if (component != null && component.gameObject != null)
                return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();

            return value != null ? value.GetType().FullName : "<null>";
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("LibraryLegendDetailNavigator " + message);
        }

        /// <summary>
        /// Pairs a button with its cleaned label, captured at refresh time.
        /// </summary>
        private struct ActionItem
        {
            public readonly Button Button;
            public readonly string Label;

            public ActionItem(Button button, string label)
            {
                Button = button;
                Label = AccessibleText.Clean(label);
            }
        }
    }
    /// <summary>
    /// Builds the legend detail text by always starting with "活侠传". For example, title "A" with an
    /// empty time gives "活侠传，A".
    /// </summary>
    internal static class LibraryLegendText
    {
        public static string Detail(string title, string time)
        {
            List<string> parts = new List<string>();
            Add(parts, "活侠传");
            Add(parts, title);
            Add(parts, time);
            return Join(parts);
        }

        public static string ExportResult(string text)
        {
            return AccessibleText.Clean(text);
        }

        /// <summary>
        /// Skips empty values and exact repeats, so a title equal to "活侠传" or a time equal to the
        /// title is spoken only once.
        /// </summary>
        private static void Add(List<string> parts, string value)
        {
            string clean = AccessibleText.Clean(value);
            if (clean.Length == 0 || parts.Contains(clean)) return;
            parts.Add(clean);
        }

        private static string Join(List<string> parts)
        {
            string text = string.Empty;
            for (int i = 0; i < parts.Count; i++)
            {
                if (text.Length > 0) text += "，";
                text += parts[i];
            }
            return text;
        }
    }

    /// <summary>
    /// Returns true when focus already moved the requested way. For example, previous 2 and focused
    /// 3 with direction +1 gives true, and with direction -1 gives false. A negative index or a
    /// zero direction always gives false.
    /// </summary>
    internal static class LibraryNavigationSync
    {
        public static bool FocusAlreadyMoved(int previousIndex, int focusedIndex, int direction)
        {
            if (previousIndex < 0 || focusedIndex < 0 || direction == 0) return false;
            int delta = focusedIndex - previousIndex;
            return direction > 0 ? delta > 0 : delta < 0;
        }
    }
}
