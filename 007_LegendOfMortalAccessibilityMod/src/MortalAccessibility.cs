/*
 * Adds keyboard navigation and speech for small confirmation popups, and supplies a row-based grid
 * helper. GenericPopupNavigator.Tick runs once per frame: it locates one visible popup root, reads
 * its prompt text and its visible labelled buttons, and moves a button cursor with the arrow keys.
 * Space or Enter fires a synthetic pointer click on the current button, and the result is spoken
 * through AccessibilityRuntime. The search for a popup root is throttled to once every 300 ms and
 * the button list is rebuilt on the same interval; when no root is found, all navigator state is
 * reset. GenericPopupText builds the spoken string, and GridNavigator groups screen points into
 * rows so callers can step through them by row or column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod {
    /// <summary>
    /// Keeps the state of one attached popup at a time. _rootId and _source identify it, _buttons
    /// and _prompt hold what was last read from it, and _cachedRoot with its probe deadline lets
    /// most frames skip the costly scene search.
    /// </summary>
    internal sealed class GenericPopupNavigator {
        private const int ProbeIntervalMs = 300;
        private const int RefreshIntervalMs = 300;
        /// <summary>
        /// Unity instance ID of the attached popup root; zero means no popup is attached, and
        /// IsActive and OwnsObject rely on that.
        /// </summary>
        private int _rootId;
        /// <summary>
        /// Position in _buttons of the spoken and selected button, or -1 when there is none;
        /// Refresh pulls it back inside the list when the list shrinks.
        /// </summary>
        private int _index = -1;
        private string _prompt = string.Empty;
        private string _source = string.Empty;
        /// <summary>
        /// Time of the last throttled diagnostic in UTC ticks, so LogThrottled writes at most one
        /// message per second.
        /// </summary>
        private long _lastDiagnosticTicks;
        private GameObject _cachedRoot;
        private string _cachedSource = string.Empty;
        /// <summary>
        /// No new scene search runs before this UTC tick value, whether or not the last search
        /// found anything.
        /// </summary>
        private long _nextCandidateProbeTicks;
        private long _nextRefreshTicks;
        private readonly List<ButtonItem> _buttons = new List<ButtonItem>();

        public bool IsActive {
            get { return _rootId != 0; }
        }

        public bool IsEndGameSaveConfirmActive {
            get { return _rootId != 0 && _source == "EndGamePanel._confirmSavePanel"; }
        }

        /// <summary>
        /// Reports whether the given GameObject or Component lies on the same branch as the
        /// attached popup, either as an ancestor or as a descendant. It is false when nothing is
        /// attached or when the cached root is no longer visible.
        /// </summary>
        public bool OwnsObject(object instance) {
            GameObject gameObject = ResolveGameObject(instance);
            if (gameObject == null || _rootId == 0) {
                return false;
            }
            return _cachedRoot != null && IsVisible(_cachedRoot) && AreRelated(gameObject.transform, _cachedRoot.transform);
        }

        /// <summary>
        /// Returns false only when no popup is found, and in that case it resets all state first.
        /// When a popup is attached it returns true whether or not a key was pressed. Arrow keys
        /// move the cursor and Space, Return or keypad Enter submit.
        /// </summary>
        public bool Tick() {
            Candidate candidate = FindCandidateForTick();
            if (!candidate.IsValid) {
                Reset();
                return false;
            }

            int rootId = candidate.Root.GetInstanceID();
            bool rootChanged = rootId != _rootId || candidate.Source != _source;
            long nowTicks = DateTime.UtcNow.Ticks;
            // The buttons are read before _rootId changes, so that SyncFromCurrentSelection and
            // FindDefaultIndex below work on the new popup's buttons rather than the old ones.
            if (rootChanged || nowTicks >= _nextRefreshTicks) {
                Refresh(candidate.Root);
                _nextRefreshTicks = nowTicks + TimeSpan.TicksPerMillisecond * RefreshIntervalMs;
            }
            // A change of source also counts as a new popup even when the root object is the same,
            // so the cursor is chosen again and the prompt is spoken again.
            if (rootChanged) {
                _rootId = rootId;
                _source = candidate.Source;
                _index = -1;
                // The game's current selection wins when it is one of the buttons. Otherwise
                // FindDefaultIndex picks a cancel or no button, and failing that the first button.
                SyncFromCurrentSelection();
                if (_index < 0) {
                    _index = FindDefaultIndex();
                }
                SelectCurrent();
                Log("Attach source=" + _source + " root=" + ObjectName(candidate.Root) + " prompt=" + Preview(_prompt) + " buttons=" + DescribeButtons() + " index=" + _index);
                AnnounceCurrent(true);
            }

            LogThrottled("Tick source=" + _source + " root=" + ObjectName(candidate.Root) + " prompt=" + Preview(_prompt) + " buttons=" +
                DescribeButtons() + " index=" + _index + " selected=" + CurrentSelectedObjectName());

            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow)) {
                Move(-1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow)) {
                Move(1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
                SubmitCurrent();
                return true;
            }
            return true;
        }

        public void Reset() {
            if (_rootId != 0) {
                Log("Reset source=" + _source);
            }
            _rootId = 0;
            _index = -1;
            _prompt = string.Empty;
            _source = string.Empty;
            _cachedRoot = null;
            _cachedSource = string.Empty;
            _buttons.Clear();
            _lastDiagnosticTicks = 0;
            _nextRefreshTicks = 0;
        }

        /// <summary>
        /// While the cached root stays visible it is reused until the probe deadline passes. If it
        /// vanished, the cache is cleared, and before the deadline nothing is returned, so Tick
        /// resets and no new search runs until the 300 ms interval is over.
        /// </summary>
        private Candidate FindCandidateForTick() {
            long nowTicks = DateTime.UtcNow.Ticks;
            if (_cachedRoot != null && IsVisible(_cachedRoot)) {
                if (nowTicks < _nextCandidateProbeTicks) {
                    return new Candidate(_cachedRoot, _cachedSource);
                }
            } else {
                _cachedRoot = null;
                _cachedSource = string.Empty;
            }

            if (nowTicks < _nextCandidateProbeTicks) {
                return default(Candidate);
            }

            Candidate candidate = FindCandidateCore();
            if (candidate.IsValid) {
                _cachedRoot = candidate.Root;
                _cachedSource = candidate.Source;
                _nextCandidateProbeTicks = nowTicks + TimeSpan.TicksPerMillisecond * ProbeIntervalMs;
                return candidate;
            }

            _nextCandidateProbeTicks = nowTicks + TimeSpan.TicksPerMillisecond * ProbeIntervalMs;
            return default(Candidate);
        }

        /// <summary>
        /// Tries sources in a fixed priority order: reflected popup fields on known panel owners,
        /// then the two progress panels, then a general scan. The first valid hit wins, so a known
        /// source always shadows anything the scan would find.
        /// </summary>
        private Candidate FindCandidateCore() {
            Candidate candidate = FindKnownFieldCandidate("Mortal.Core.LoadGamePanel", "_deletePanel", "LoadGamePanel._deletePanel");
            if (candidate.IsValid) {
                return candidate;
            }

            candidate = FindKnownFieldCandidate("Mortal.Core.SaveGamePanel", "_confirmPanel", "SaveGamePanel._confirmPanel");
            if (candidate.IsValid) {
                return candidate;
            }

            candidate = FindKnownFieldCandidate("Mortal.Free.FreeManager", "_saveConfirmPanel", "FreeManager._saveConfirmPanel");
            if (candidate.IsValid) {
                return candidate;
            }

            candidate = FindKnownFieldCandidate("Mortal.Core.TitleManager", "_deletePanel", "TitleManager._deletePanel");
            if (candidate.IsValid) {
                return candidate;
            }

            candidate = FindKnownFieldCandidate("Mortal.Core.EndGamePanel", "_confirmSavePanel", "EndGamePanel._confirmSavePanel");
            if (candidate.IsValid) {
                return candidate;
            }

            candidate = FindVisibleComponentCandidate("Mortal.Free.WorkingProgressPanel", "WorkingProgressPanel");
            // The progress panels are accepted only when they have a readable prompt or at least
            // one visible button, so an empty panel does not capture the arrow keys.
            if (candidate.IsValid && HasReadablePopupContent(candidate.Root)) {
                return candidate;
            }

            candidate = FindVisibleComponentCandidate("Mortal.Free.TimeProgressPanel", "TimeProgressPanel");
            if (candidate.IsValid && HasReadablePopupContent(candidate.Root)) {
                return candidate;
            }

            return FindNamedSmallPopupCandidate();
        }

        /// <summary>
        /// Reads a private popup field off the first active owner component and accepts it only
        /// when it resolves to a visible object with something to read. A missing owner or field
        /// gives a null value and therefore no candidate.
        /// </summary>
        private Candidate FindKnownFieldCandidate(string ownerTypeName, string fieldName, string source) {
            Component owner = StoryHudReader.FindFirstActiveComponent(ownerTypeName);
            object value = GetFieldValue(owner, fieldName);
            GameObject gameObject = ResolveGameObject(value);
            if (gameObject == null || !IsVisible(gameObject) || !HasReadablePopupContent(gameObject)) {
                return default(Candidate);
            }
            return new Candidate(gameObject, source);
        }

        private Candidate FindVisibleComponentCandidate(string typeName, string source) {
            Component component = StoryHudReader.FindFirstActiveComponent(typeName);
            if (component != null && component.gameObject != null && IsVisible(component.gameObject)) {
                return new Candidate(component.gameObject, source);
            }
            return default(Candidate);
        }

        /// <summary>
        /// Scans every active component for a popup-like type that is visible, not inside a large
        /// menu panel, readable, and has at most four visible buttons. The source recorded is the
        /// type's full name.
        /// </summary>
        private Candidate FindNamedSmallPopupCandidate() {
            UnityEngine.Object[] components = UnityEngine.Object.FindObjectsOfType(typeof(Component));
            Candidate first = default(Candidate);
            int count = 0;
            string previews = string.Empty;

            for (int i = 0; i < components.Length; i++) {
                Component component = components[i] as Component;
                Type type = component != null ? component.GetType() : null;
                if (type == null || component.gameObject == null || !IsPopupRootType(type) ||
                    !IsVisible(component.gameObject) || IsKnownLargePanel(component.gameObject) ||
                    !HasReadablePopupContent(component.gameObject) || CountVisibleButtons(component.gameObject) > 4) {
                    continue;
                }

                count++;
                if (count == 1) {
                    first = new Candidate(component.gameObject, type.FullName);
                }
                AppendPreview(ref previews, ObjectName(component.gameObject));
            }

            // Two or more matches are ambiguous, so none is taken; the preview list is logged so
            // the competing objects can be identified.
            if (count > 1) {
                LogThrottled("Ignore multiple named popup candidates count=" + count + " previews=" + previews);
                return default(Candidate);
            }
            return first;
        }

        /// <summary>
        /// Rebuilds the prompt and the button list from scratch. Buttons that are hidden or that
        /// have no label are left out, and the rest are ordered top to bottom, then left to right.
        /// </summary>
        private void Refresh(GameObject root) {
            _prompt = ReadPrompt(root);
            _buttons.Clear();
            Button[] buttons = root.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++) {
                Button button = buttons[i];
                if (button == null || button.gameObject == null || !IsVisible(button.gameObject)) {
                    continue;
                }
                string label = ReadButtonLabel(button);
                if (label.Length == 0) {
                    continue;
                }
                _buttons.Add(new ButtonItem(button, label, GetCenterX(button.gameObject), GetCenterY(button.gameObject)));
            }
            _buttons.Sort(CompareByPosition);
            // Keeps the cursor inside the new list. If the list is now empty this sets _index to
            // -1.
            if (_index >= _buttons.Count) {
                _index = _buttons.Count - 1;
            }
        }

        private void Move(int direction) {
            // With no buttons there is nothing to move to, so the prompt is spoken again instead.
            if (_buttons.Count == 0) {
                Log("Move prompt-only direction=" + direction + " prompt=" + Preview(_prompt));
                AnnounceCurrent(true);
                return;
            }
            // Cursor arithmetic is handed to ConfirmDialogCursor with the current index and the
            // button count. The new index is then selected in the UI so the game's own highlight
            // matches what is spoken.
            _index = ConfirmDialogCursor.Move(_index, direction, _buttons.Count);
            SelectCurrent();
            AnnounceCurrent(false);
        }

        private void SubmitCurrent() {
            if (_index < 0 || _index >= _buttons.Count) {
                AnnounceCurrent(true);
                return;
            }
            Button button = _buttons[_index].Button;
            // An inactive or disabled button is not clicked; its label is spoken instead, so the
            // user hears where the cursor sits.
            if (button == null || !button.IsActive() || !button.IsInteractable()) {
                AnnounceCurrent(false);
                return;
            }
            Log("Submit source=" + _source + " label=" + _buttons[_index].Label + " object=" + ObjectName(button.gameObject));
            InvokePointerClick(button.gameObject);
            // Only the end-game save confirmation clears the UI selection after a click.
            if (GenericPopupText.ShouldClearSelectionAfterSubmit(_source)) {
                if (EventSystem.current != null) {
                    EventSystem.current.SetSelectedGameObject(null);
                    Log("Submit cleared selection source=" + _source);
                }
            }
        }

        private void SelectCurrent() {
            if (_index < 0 || _index >= _buttons.Count) {
                return;
            }
            Button button = _buttons[_index].Button;
            if (button != null) {
                button.Select();
            }
        }

        /// <summary>
        /// Sets the cursor to the first button that is on the same branch as the selected object,
        /// either above or below it. A button whose child is selected therefore still matches.
        /// </summary>
        private void SyncFromCurrentSelection() {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null) {
                return;
            }
            for (int i = 0; i < _buttons.Count; i++) {
                Button button = _buttons[i].Button;
                if (button != null && AreRelated(selected.transform, button.transform)) {
                    _index = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Prefers the first label containing 取消 (cancel) or 否 (no), so a stray confirm does not
        /// act straight away; otherwise it uses index 0, or -1 when there are no buttons.
        /// </summary>
        private int FindDefaultIndex() {
            for (int i = 0; i < _buttons.Count; i++) {
                string label = _buttons[i].Label;
                if (label.IndexOf("取消", StringComparison.Ordinal) >= 0 || label.IndexOf("否", StringComparison.Ordinal) >= 0) {
                    return i;
                }
            }
            return _buttons.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// With includePrompt false, only the button label is spoken. Appending the current tick
        /// count makes every announcement key different from the one before.
        /// </summary>
        private void AnnounceCurrent(bool includePrompt) {
            string button = _index >= 0 && _index < _buttons.Count ? _buttons[_index].Label : string.Empty;
            string text = GenericPopupText.Build(includePrompt ? _prompt : string.Empty, button);
            if (text.Length == 0) {
                return;
            }
            AccessibilityRuntime.AnnounceReadOnly("generic-popup:" + _rootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, text);
        }

        private static bool HasReadablePopupContent(GameObject root) {
            return root != null && (ReadPrompt(root).Length > 0 || CountVisibleButtons(root) > 0);
        }

        /// <summary>
        /// Gathers every visible legacy Text and TextMeshPro text not under a Button, so button
        /// labels stay out of the prompt. The pieces are ordered by on-screen position and joined
        /// with a full-width comma.
        /// </summary>
        private static string ReadPrompt(GameObject root) {
            List<TextBlock> blocks = new List<TextBlock>();
            Text[] texts = root.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < texts.Length; i++) {
                Text text = texts[i];
                if (text == null || !IsVisible(text.gameObject) || IsUnderButton(text.gameObject)) {
                    continue;
                }
                AddTextBlock(blocks, text.transform as RectTransform, text.text);
            }

            TMPro.TMP_Text[] tmpTexts = root.GetComponentsInChildren<TMPro.TMP_Text>(true);
            for (int i = 0; i < tmpTexts.Length; i++) {
                TMPro.TMP_Text text = tmpTexts[i];
                if (text == null || !IsVisible(text.gameObject) || IsUnderButton(text.gameObject)) {
                    continue;
                }
                AddTextBlock(blocks, text.transform as RectTransform, text.text);
            }

            blocks.Sort(CompareTextBlock);
            string joined = string.Empty;
            for (int i = 0; i < blocks.Count; i++) {
                string value = blocks[i].Text;
                // A lone X or × is dropped, as is any piece already contained in the joined text.
                // For example, once "Delete save 3" has been joined, a later block reading "save
                // 3" is skipped.
                if (value.Length == 0 || value == "X" || value == "×" || joined.IndexOf(value, StringComparison.Ordinal) >= 0) {
                    continue;
                }
                if (joined.Length > 0) {
                    joined += "，";
                }
                joined += value;
            }
            return joined;
        }

        private static void AddTextBlock(List<TextBlock> blocks, RectTransform rect, string text) {
            string cleanText = AccessibleText.Clean(text);
            if (cleanText.Length == 0) {
                return;
            }
            Vector2 center = GetCenter(rect);
            blocks.Add(new TextBlock(cleanText, center.x, center.y));
        }

        /// <summary>
        /// A label equal to the object's own name is treated as no label. The lookup is then tried
        /// again including inactive children, and as a last resort the cleaned object name is used.
        /// </summary>
        private static string ReadButtonLabel(Button button) {
            if (button == null || button.gameObject == null) {
                return string.Empty;
            }
            string label = UiTextReader.GetLabel(button.gameObject);
            if (label == button.gameObject.name) {
                label = string.Empty;
            }
            if (label.Length == 0) {
                label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
                if (label == button.gameObject.name) {
                    label = string.Empty;
                }
            }
            return label.Length > 0 ? label : AccessibleText.Clean(button.gameObject.name);
        }

        private static int CountVisibleButtons(GameObject root) {
            if (root == null) {
                return 0;
            }
            int count = 0;
            Button[] buttons = root.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++) {
                // Unlike Refresh, this count also requires isActiveAndEnabled, so a disabled
                // Button component on a visible object is not counted.
                if (buttons[i] != null && buttons[i].gameObject != null && buttons[i].isActiveAndEnabled && IsVisible(buttons[i].gameObject)) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Matches two exact panel types, plus any type whose short name contains Confirm, Delete
        /// or Popup in any letter case.
        /// </summary>
        private static bool IsPopupRootType(Type type) {
            string full = type != null ? type.FullName : string.Empty;
            string name = type != null ? type.Name : string.Empty;
            return full == "Mortal.Core.CommonPanel" ||
                   full == "Mortal.Core.TextPanel" ||
                   name.IndexOf("Confirm", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   name.IndexOf("Delete", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   name.IndexOf("Popup", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// A null root counts as large so that the scan skips it. Otherwise the root is large when
        /// it, or any of its ancestors, holds one of the listed menu panel types.
        /// </summary>
        private static bool IsKnownLargePanel(GameObject root) {
            if (root == null) {
                return true;
            }
            string[] largeTypes = new string[] {
                "Mortal.Core.MenuPanel",
                "Mortal.Core.PlayerStatusPanel",
                "Mortal.Core.SystemSettingPanel",
                "Mortal.Core.LibraryPanel",
                "Mortal.Core.UpgradePanel",
                "Mortal.Core.DevelopPanel",
                "Mortal.Core.FateBonusPanel",
                "Mortal.Core.MartialPanel",
                "Mortal.Story.ShopPanel",
                "Mortal.Combat.CombatStatusPanel",
                "Mortal.Battle.ReadyPanel"
            };
            for (int i = 0; i < largeTypes.Length; i++) {
                if (GetComponentInParentsByType(root, largeTypes[i]) != null) {
                    return true;
                }
            }
            return false;
        }

        private static Component GetComponentInParentsByType(GameObject root, string fullTypeName) {
            // GetComponentsInParent includes components on root itself as well as on inactive
            // ancestors, because true is passed.
            Component[] components = root.GetComponentsInParent<Component>(true);
            for (int i = 0; i < components.Length; i++) {
                Type type = components[i] != null ? components[i].GetType() : null;
                if (type != null && type.FullName == fullTypeName) {
                    return components[i];
                }
            }
            return null;
        }

        private string DescribeButtons() {
            List<string> values = new List<string>();
            for (int i = 0; i < _buttons.Count; i++) {
                values.Add(i + ":" + _buttons[i].Label + " object=" + ObjectName(_buttons[i].Button));
            }
            return string.Join(" | ", values.ToArray());
        }

        private void LogThrottled(string message) {
            long nowTicks = DateTime.UtcNow.Ticks;
            if (nowTicks - _lastDiagnosticTicks < TimeSpan.TicksPerSecond) {
                return;
            }
            _lastDiagnosticTicks = nowTicks;
            Log(message);
        }

        private static void InvokePointerClick(GameObject gameObject) {
            if (gameObject == null) {
                return;
            }
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null) {
                UnityEngine.EventSystems.PointerEventData data = new UnityEngine.EventSystems.PointerEventData(eventSystem);
                UnityEngine.EventSystems.ExecuteEvents.Execute(gameObject, data, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
                return;
            }
            Button button = gameObject.GetComponent<Button>();
            if (button != null) {
                button.onClick.Invoke();
            }
        }

        private static GameObject ResolveGameObject(object value) {
            GameObject gameObject = value as GameObject;
            if (gameObject != null) {
                return gameObject;
            }
            Component component = value as Component;
            return component != null ? component.gameObject : null;
        }

        /// <summary>
        /// Walks up the base classes because GetField does not return private fields declared on a
        /// base type. Any failure to read the field yields null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName) {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null) {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null) {
                    try {
                        return field.GetValue(instance);
                    } catch {
                        return null;
                    }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// An object is hidden when it is inactive in the hierarchy, or when it or any ancestor has
        /// an active CanvasGroup with alpha at or below 0.01.
        /// </summary>
        private static bool IsVisible(GameObject gameObject) {
            if (gameObject == null || !gameObject.activeInHierarchy) {
                return false;
            }
            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (int i = 0; i < groups.Length; i++) {
                // The threshold 0.01 treats an almost fully faded group as hidden.
                if (groups[i] != null && groups[i].gameObject.activeInHierarchy && groups[i].alpha <= 0.01f) {
                    return false;
                }
            }
            return true;
        }

        private static bool IsUnderButton(GameObject gameObject) {
            return gameObject != null && gameObject.GetComponentInParent<Button>() != null;
        }

        private static bool AreRelated(Transform left, Transform right) {
            return left != null && right != null && (IsChildOf(left, right) || IsChildOf(right, left));
        }

        private static bool IsChildOf(Transform child, Transform parent) {
            for (Transform current = child; current != null; current = current.parent) {
                if (current == parent) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Y is negated so that higher world Y, which is higher on screen, sorts first. Centres
        /// within 0.01 of each other count as one row and are ordered by X. For example, (-100, 50)
        /// comes before (100, 50), and both come before (0, 20).
        /// </summary>
        private static int CompareByPosition(ButtonItem left, ButtonItem right) {
            int yCompare = (-left.CenterY).CompareTo(-right.CenterY);
            if (Math.Abs(left.CenterY - right.CenterY) > 0.01f && yCompare != 0) {
                return yCompare;
            }
            return left.CenterX.CompareTo(right.CenterX);
        }

        /// <summary>
        /// Uses the same ordering as CompareByPosition, applied to prompt text pieces.
        /// </summary>
        private static int CompareTextBlock(TextBlock left, TextBlock right) {
            int yCompare = (-left.CenterY).CompareTo(-right.CenterY);
            if (Math.Abs(left.CenterY - right.CenterY) > 0.01f && yCompare != 0) {
                return yCompare;
            }
            return left.CenterX.CompareTo(right.CenterX);
        }

        private static float GetCenterX(GameObject gameObject) {
            return GetCenter(gameObject != null ? gameObject.transform as RectTransform : null).x;
        }

        private static float GetCenterY(GameObject gameObject) {
            return GetCenter(gameObject != null ? gameObject.transform as RectTransform : null).y;
        }

        /// <summary>
        /// The centre is the midpoint of the bottom-left and top-right world corners. A missing
        /// RectTransform gives (0, 0), so such items sort as though placed at the origin.
        /// </summary>
        private static Vector2 GetCenter(RectTransform transform) {
            if (transform == null) {
                return Vector2.zero;
            }
            Vector3[] corners = new Vector3[4];
            transform.GetWorldCorners(corners);
            return (corners[0] + corners[2]) * 0.5f;
        }

        private static string CurrentSelectedObjectName() {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            return ObjectName(selected);
        }

        /// <summary>
        /// No new item is added once the list reaches 320 characters, and each item is cut to 120
        /// characters. One append can therefore go past the limit, for example 300 + 3 + 120 = 423.
        /// </summary>
        private static void AppendPreview(ref string previews, string value) {
            string text = AccessibleText.Clean(value);
            if (text.Length == 0 || previews.Length >= 320) {
                return;
            }
            if (previews.Length > 0) {
                previews += " | ";
            }
            previews += text.Length <= 120 ? text : text.Substring(0, 120);
        }

        /// <summary>
        /// Formats names for logs as name#instanceID, and prints &lt;null&gt; for a null value.
        /// </summary>
        private static string ObjectName(object value) {
            UnityEngine.Object unityObject = value as UnityEngine.Object;
            if (unityObject != null) {
                return unityObject.name + "#" + unityObject.GetInstanceID();
            }
            Component component = value as Component;
            if (component != null && component.gameObject != null) {
                return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();
            }
            return value == null ? "<null>" : value.GetType().FullName;
        }

        /// <summary>
        /// Shortens text for logs to its first 80 cleaned characters.
        /// </summary>
        private static string Preview(string text) {
            string clean = AccessibleText.Clean(text);
            return clean.Length <= 80 ? clean : clean.Substring(0, 80);
        }

        private static void Log(string message) {
            AccessibilityRuntime.WriteDiagnostic("GenericPopupNavigator " + message);
        }

        /// <summary>
        /// The popup root together with a label saying which source found it. The default value has
        /// a null Root and counts as "not found".
        /// </summary>
        private struct Candidate {
            public readonly GameObject Root;
            public readonly string Source;

            public bool IsValid {
                get { return Root != null; }
            }

            public Candidate(GameObject root, string source) {
                Root = root;
                Source = AccessibleText.Clean(source);
            }
        }

        /// <summary>
        /// One navigable button with its cleaned label and world-space centre, which
        /// CompareByPosition uses for ordering.
        /// </summary>
        private struct ButtonItem {
            public readonly Button Button;
            public readonly string Label;
            public readonly float CenterX;
            public readonly float CenterY;

            public ButtonItem(Button button, string label, float centerX, float centerY) {
                Button = button;
                Label = AccessibleText.Clean(label);
                CenterX = centerX;
                CenterY = centerY;
            }
        }

        /// <summary>
        /// One cleaned prompt fragment with its world-space centre, which CompareTextBlock uses for
        /// ordering.
        /// </summary>
        private struct TextBlock {
            public readonly string Text;
            public readonly float CenterX;
            public readonly float CenterY;

            public TextBlock(string text, float centerX, float centerY) {
                Text = AccessibleText.Clean(text);
                CenterX = centerX;
                CenterY = centerY;
            }
        }
    }

    internal static class GenericPopupText {
        /// <summary>
        /// Joins the cleaned prompt and button label with a full-width comma, skipping empty parts
        /// and parts already contained in the text. A button labelled the same as the prompt is
        /// spoken only once.
        /// </summary>
        public static string Build(string prompt, string button) {
            return JoinWithComma(AccessibleText.Clean(prompt), AccessibleText.Clean(button));
        }

        /// <summary>
        /// Compares the cleaned source with the label used for the end-game save confirmation
        /// field.
        /// </summary>
        public static bool ShouldClearSelectionAfterSubmit(string source) {
            return AccessibleText.Clean(source) == "EndGamePanel._confirmSavePanel";
        }

        /// <summary>
        /// A null array yields an empty string. Each part is cleaned again before the containment
        /// check.
        /// </summary>
        private static string JoinWithComma(params string[] parts) {
            string joined = string.Empty;
            if (parts == null) {
                return joined;
            }
            for (int i = 0; i < parts.Length; i++) {
                string value = AccessibleText.Clean(parts[i]);
                if (value.Length == 0 || joined.IndexOf(value, StringComparison.Ordinal) >= 0) {
                    continue;
                }
                if (joined.Length > 0) {
                    joined += "，";
                }
                joined += value;
            }
            return joined;
        }
    }

    /// <summary>
    /// One item handed to GridNavigator: its caller-side index plus screen coordinates, with larger
    /// Y treated as higher.
    /// </summary>
    internal struct GridPoint {
        public readonly int Index;
        public readonly float X;
        public readonly float Y;

        public GridPoint(int index, float x, float y) {
            Index = index;
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Row and column of an item in the rows GridNavigator builds; (-1, -1) when it is not there.
    /// </summary>
    internal struct GridPosition {
        public readonly int Row;
        public readonly int Column;

        public GridPosition(int row, int column) {
            Row = row;
            Column = column;
        }
    }

    internal static class GridNavigator {
        /// <summary>
        /// Rebuilds the rows on every call and returns the first row and column holding itemIndex,
        /// or (-1, -1) when it is absent.
        /// </summary>
        public static GridPosition Locate(IList<GridPoint> points, int itemIndex) {
            List<List<GridPoint>> rows = BuildRows(points);
            for (int row = 0; row < rows.Count; row++) {
                for (int column = 0; column < rows[row].Count; column++) {
                    if (rows[row][column].Index == itemIndex) {
                        return new GridPosition(row, column);
                    }
                }
            }
            return new GridPosition(-1, -1);
        }

        /// <summary>
        /// Returns the item index to move to, or -1 when there are no points. An unknown item jumps
        /// to the leftmost item of the top row. Horizontal moves stay within the row and stop at
        /// its ends instead of wrapping.
        /// </summary>
        public static int Move(IList<GridPoint> points, int itemIndex, int direction, bool horizontal) {
            List<List<GridPoint>> rows = BuildRows(points);
            if (rows.Count == 0) {
                return -1;
            }
            GridPosition position = LocateRows(rows, itemIndex);
            if (position.Row < 0) {
                return rows[0][0].Index;
            }
            if (horizontal) {
                int nextColumn = Clamp(position.Column + direction, 0, rows[position.Row].Count - 1);
                return rows[position.Row][nextColumn].Index;
            }

            // A vertical move keeps the column but clamps it to the shorter target row. For
            // example, from row 0 column 3 down to a row of two items, the cursor lands on column
            // 1.
            int nextRow = Clamp(position.Row + direction, 0, rows.Count - 1);
            int closestColumn = Math.Min(position.Column, rows[nextRow].Count - 1);
            return rows[nextRow][closestColumn].Index;
        }

        /// <summary>
        /// Orders points top to bottom, then starts a new row whenever a point's Y differs by more
        /// than 30 from the first point of the current row. For Y values 200, 190 and 150, the
        /// first two share a row and 150 starts a second one.
        /// </summary>
        public static List<List<GridPoint>> BuildRows(IList<GridPoint> points) {
            List<GridPoint> sorted = new List<GridPoint>();
            if (points != null) {
                for (int i = 0; i < points.Count; i++) {
                    sorted.Add(points[i]);
                }
            }
            sorted.Sort(CompareByRowThenColumn);

            List<List<GridPoint>> rows = new List<List<GridPoint>>();
            for (int i = 0; i < sorted.Count; i++) {
                GridPoint point = sorted[i];
                if (rows.Count == 0 || Math.Abs(rows[rows.Count - 1][0].Y - point.Y) > 30.0f) {
                    rows.Add(new List<GridPoint>());
                }
                rows[rows.Count - 1].Add(point);
            }
            // Each row is sorted again by X because the row-level sort treated points within 30
            // units as level.
            for (int i = 0; i < rows.Count; i++) {
                rows[i].Sort(CompareByColumn);
            }
            return rows;
        }

        private static GridPosition LocateRows(List<List<GridPoint>> rows, int itemIndex) {
            for (int row = 0; row < rows.Count; row++) {
                for (int column = 0; column < rows[row].Count; column++) {
                    if (rows[row][column].Index == itemIndex) {
                        return new GridPosition(row, column);
                    }
                }
            }
            return new GridPosition(-1, -1);
        }

        /// <summary>
        /// A positive yDelta means right is higher, so left sorts after it. Points within 30 units
        /// in Y fall through to the X comparison.
        /// </summary>
        private static int CompareByRowThenColumn(GridPoint left, GridPoint right) {
            float yDelta = right.Y - left.Y;
            if (Math.Abs(yDelta) > 30.0f) {
                return yDelta > 0.0f ? 1 : -1;
            }
            return CompareByColumn(left, right);
        }

        private static int CompareByColumn(GridPoint left, GridPoint right) {
            int xCompare = left.X.CompareTo(right.X);
            // Equal X positions fall back to the item index, so ties always come out in the same
            // order.
            return xCompare != 0 ? xCompare : left.Index.CompareTo(right.Index);
        }

        /// <summary>
        /// Limits value to the range min through max, so Move stops at the edges instead of
        /// wrapping.
        /// </summary>
        private static int Clamp(int value, int min, int max) {
            if (value < min) {
                return min;
            }
            return value > max ? max : value;
        }
    }
}
