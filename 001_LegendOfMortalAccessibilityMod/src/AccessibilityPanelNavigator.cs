/*
 * Drives keyboard navigation and screen-reader announcements for two game panels, chosen by the
 * type name of the object passed to Initialize: the system settings panel and the library panel.
 * Each frame Tick dispatches on that name. The settings path uses arrow and Enter keys to move
 * through a fixed list of reflected setting controls and change their values. The library path
 * splits the panel into a left column of section buttons, a right region of grid items or
 * read-only entries, and a backup dialog that takes precedence while open. Item lists are rebuilt
 * from the live UI on most key presses, all speech goes through AccessibilityRuntime, and game
 * internals are reached by name through the reflection helpers at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod {
    /// <summary>
    /// Tick has no effect until Initialize has set a non-null panel, because every path first
    /// checks _panel.
    /// </summary>
    public sealed class AccessibilityPanelNavigator : MonoBehaviour {
        /// <summary>
        /// _items holds every usable control of the current panel in navigation order, and _index
        /// points into it, with -1 meaning nothing is chosen. On the library panel, _leftItems and
        /// _rightItems are subsets of _items, split by where each control came from.
        /// </summary>
        private readonly List<Selectable> _items = new List<Selectable>();
        private readonly List<Selectable> _leftItems = new List<Selectable>();
        private readonly List<Selectable> _rightItems = new List<Selectable>();
        /// <summary>
        /// Read-only entries of the active library section, announced by label but not selectable,
        /// and separately the entries of the open backup dialog. Each list has its own cursor,
        /// _readOnlyIndex and _dialogIndex.
        /// </summary>
        private readonly List<LibraryReadOnlyItem> _libraryReadOnlyItems = new List<LibraryReadOnlyItem>();
        private readonly List<LibraryReadOnlyItem> _libraryDialogItems = new List<LibraryReadOnlyItem>();
        /// <summary>
        /// Spoken label per control, rebuilt together with _items. Settings controls get fixed
        /// labels, library controls their UI text, and end-section grid items may be decorated with
        /// their state.
        /// </summary>
        private readonly Dictionary<Selectable, string> _labels = new Dictionary<Selectable, string>();
        /// <summary>
        /// Dialog-size toggles in array order, kept only when they were accepted into _items. Left
        /// and Right browse among them instead of flipping them.
        /// </summary>
        private readonly List<Toggle> _dialogSizeChoices = new List<Toggle>();
        /// <summary>
        /// Listeners this navigator attached to toggles' onValueChanged, keyed by toggle so each is
        /// registered once and can be removed again in ClearSettingListeners.
        /// </summary>
        private readonly Dictionary<Toggle, UnityEngine.Events.UnityAction<bool>> _settingListeners =
            new Dictionary<Toggle, UnityEngine.Events.UnityAction<bool>>();
        private readonly NativeKeyboardInputGuard _settingsInputGuard = new NativeKeyboardInputGuard();
        /// <summary>
        /// Every CanvasGroup on the settings panel and its ancestors, used to treat the panel as
        /// hidden when one of them is faded out.
        /// </summary>
        private CanvasGroup[] _settingsCanvasGroups = new CanvasGroup[0];
        private object _panel;
        private string _panelTypeName;
        private int _index = -1;
        private int _readOnlyIndex = -1;
        private int _dialogIndex = -1;
        /// <summary>
        /// Number parsed from the label of the last focused right-grid item, or -1. It lets grid
        /// moves find the current item again after RefreshItems has rebuilt and re-sorted the
        /// lists.
        /// </summary>
        private int _lastRightNumber = -1;
        private readonly RuntimeRefreshGate _dialogRefreshGate = new RuntimeRefreshGate();
        /// <summary>
        /// Holds a focused section, moved by Up and Down in the left column, and an active section,
        /// set when Space activates it. Both start at end.
        /// </summary>
        private readonly LibrarySectionState _librarySection = new LibrarySectionState("end");
        private Button _soundTestButton;
        /// <summary>
        /// True while focus is in the right region of the library rather than in the left column of
        /// section buttons.
        /// </summary>
        private bool _libraryRightRegion;
        /// <summary>
        /// _libraryDialogWasOpen detects the frame the dialog opens. _libraryDialogSawClosed stays
        /// false until the dialog has been seen closed once, so a dialog already open at Initialize
        /// is not navigated.
        /// </summary>
        private bool _libraryDialogWasOpen;
        private bool _libraryDialogSawClosed;

        /// <summary>
        /// Resets all per-panel state and may be called again on the same component. Order matters:
        /// the input guard and old listeners are released first, the type name must be set before
        /// DisableNativeLibraryNavigation and RefreshItems branch on it, and the sound test button
        /// must be found before RefreshItems adds it. Listeners are attached after RefreshItems
        /// because their filter checks _labels.
        /// </summary>
        public void Initialize(object panel) {
            _settingsInputGuard.Restore();
            ClearSettingListeners();
            _panel = panel;
            // A null panel gives an empty type name, so neither panel branch in Tick or
            // RefreshItems matches.
            _panelTypeName = panel != null ? panel.GetType().FullName : string.Empty;
            _libraryDialogWasOpen = false;
            _libraryDialogSawClosed = false;
            _dialogIndex = -1;
            _dialogRefreshGate.Reset();
            _librarySection.Reset("end");
            DisableNativeLibraryNavigation();
            _soundTestButton = null;
            if (_panelTypeName == "Mortal.Core.SystemSettingPanel") {
                Component component = panel as Component;
                if (component != null) {
                    // Includes inactive ancestors so IsSettingsVisible can check every group that
                    // could fade the panel.
                    _settingsCanvasGroups = component.GetComponentsInParent<CanvasGroup>(true);
                    Button[] buttons = component.GetComponentsInChildren<Button>(true);
                    for (int i = 0; i < buttons.Length; i++) {
                        // Takes the first button with this object name, inactive ones included.
                        if (buttons[i] != null && buttons[i].gameObject.name == "MenuButton_TestSound") {
                            _soundTestButton = buttons[i];
                            break;
                        }
                    }
                }
            }
            RefreshItems();
            if (_panelTypeName == "Mortal.Core.SystemSettingPanel") {
                // Aligns _index with whatever the EventSystem already has selected.
                SyncSettingsFocus();
                if (IsSettingsVisible()) {
                    _settingsInputGuard.BlockMove();
                }
                // Only the brave-mode toggle and the dialog-size toggles get change listeners.
                // Other settings are announced solely by this class's own key handling.
                TrackSettingChanges(GetFieldValue(_panel, "_braveMode") as Toggle);
                for (int i = 0; i < _dialogSizeChoices.Count; i++) {
                    TrackSettingChanges(_dialogSizeChoices[i]);
                }
            }
        }

        /// <summary>
        /// Disabling or destroying the component releases the input guard and detaches listeners,
        /// so no listener runs on a disabled navigator.
        /// </summary>
        private void OnDisable() {
            _settingsInputGuard.Restore();
            ClearSettingListeners();
        }

        private void OnDestroy() {
            _settingsInputGuard.Restore();
            ClearSettingListeners();
        }

        /// <summary>
        /// Per-frame entry point. On the settings panel, movement is blocked only while the panel
        /// is visible and no dropdown popup holds focus; otherwise the guard is restored and native
        /// input runs unchanged. On the library panel the backup dialog, when open, consumes the
        /// frame before normal navigation runs.
        /// </summary>
        public void Tick() {
            if (_panel == null) {
                return;
            }
            if (_panelTypeName == "Mortal.Core.SystemSettingPanel") {
                if (!IsSettingsVisible() || IsSettingsDropdownPopupFocused()) {
                    _settingsInputGuard.Restore();
                    return;
                }
                _settingsInputGuard.BlockMove();
                UpdateSettingsPanel();
                return;
            }
            if (_panelTypeName == "Mortal.Core.LibraryPanel") {
                if (UpdateLibraryDialogPanel()) {
                    return;
                }
                UpdateSelectablePanel();
            }
        }

        /// <summary>
        /// Returns true when the dialog handled the frame, so normal library navigation is skipped.
        /// Items are rebuilt only when _dialogRefreshGate allows it for the current panel id and
        /// signature. An empty list means closed and resets the open flags. Until the dialog has
        /// been seen closed since Initialize, input is swallowed without speech. After that, arrows
        /// move the cursor, and on the opening frame, or with no cursor, item 0 (the title when
        /// present) is announced.
        /// </summary>
        private bool UpdateLibraryDialogPanel() {
            if (_dialogRefreshGate.ShouldRefresh(PanelId(_panel), BuildDialogSignature())) {
                RefreshDialogItems();
            }
            if (_libraryDialogItems.Count == 0) {
                _dialogIndex = -1;
                _libraryDialogWasOpen = false;
                _libraryDialogSawClosed = true;
                return false;
            }

            bool opened = !_libraryDialogWasOpen;
            _libraryDialogWasOpen = true;
            if (!_libraryDialogSawClosed) {
                return true;
            }

            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.LeftArrow)) {
                MoveDialogItem(-1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.RightArrow)) {
                MoveDialogItem(1);
                return true;
            }
            // Runs only when no arrow was pressed this frame. An arrow on the opening frame has
            // already announced through MoveDialogItem, which starts at 0 because closing reset
            // the cursor to -1.
            if (opened || _dialogIndex < 0) {
                _dialogIndex = 0;
                AnnounceDialogItem();
            }
            return true;
        }

        /// <summary>
        /// Changes when the dialog object is replaced, shown or hidden, or gains or loses children.
        /// For example, backup:1234:active=True:children=3 turning into active=False yields a new
        /// signature, which lets RefreshDialogItems run.
        /// </summary>
        private string BuildDialogSignature() {
            GameObject backup = GetFieldValue(_panel, "_backupPanel") as GameObject;
            if (backup == null) {
                return "missing";
            }
            return "backup:" + backup.GetInstanceID()
                + ":active=" + backup.activeInHierarchy
                + ":children=" + backup.transform.childCount;
        }

        /// <summary>
        /// Instance id of the panel's GameObject, or 0 when the panel is not a Component.
        /// </summary>
        private static int PanelId(object panel) {
            Component component = panel as Component;
            return component != null && component.gameObject != null ? component.gameObject.GetInstanceID() : 0;
        }

        /// <summary>
        /// Enter rebuilds the list and syncs focus first, because the EventSystem selection may
        /// have changed since the last key. It then switches a dialog-size toggle on, flips the
        /// brave-mode toggle, or submits the sound test button through the EventSystem; any other
        /// control ignores Enter. Up and Down move between controls, and Left and Right change the
        /// current value.
        /// </summary>
        private void UpdateSettingsPanel() {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
                RefreshItems();
                SyncSettingsFocus();
                Toggle currentToggle = _index >= 0 && _index < _items.Count ? _items[_index] as Toggle : null;
                if (currentToggle != null && _settingListeners.ContainsKey(currentToggle)) {
                    // Dialog-size toggles act as radio choices and are only ever switched on here.
                    // A tracked toggle outside that list is inverted.
                    currentToggle.isOn = _dialogSizeChoices.Contains(currentToggle) || !currentToggle.isOn;
                    SelectAndAnnounce(currentToggle);
                } else if (_index >= 0 && _index < _items.Count && _items[_index] == _soundTestButton
                    && EventSystem.current != null) {
                    ExecuteEvents.Execute(
                        _soundTestButton.gameObject,
                        new BaseEventData(EventSystem.current),
                        ExecuteEvents.submitHandler);
                }
            } else if (Input.GetKeyDown(KeyCode.UpArrow)) {
                MoveLinear(-1);
            } else if (Input.GetKeyDown(KeyCode.DownArrow)) {
                MoveLinear(1);
            } else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                AdjustCurrent(-1);
            } else if (Input.GetKeyDown(KeyCode.RightArrow)) {
                AdjustCurrent(1);
            }
        }
        /// <summary>
        /// H reads fate points without moving focus. Up and Down move within the right region when
        /// in it, otherwise through the left column. Left and Right cross between regions or move
        /// across the grid, and Space activates the focused section.
        /// </summary>
        private void UpdateSelectablePanel() {
            if (Input.GetKeyDown(KeyCode.H)) {
                AnnounceLibraryFatePoints();
                return;
            }
            if (Input.GetKeyDown(KeyCode.UpArrow)) {
                if (_libraryRightRegion) {
                    MoveLibraryRightVertical(-1);
                } else {
                    MoveLibraryRegion(-1);
                }
            } else if (Input.GetKeyDown(KeyCode.DownArrow)) {
                if (_libraryRightRegion) {
                    MoveLibraryRightVertical(1);
                } else {
                    MoveLibraryRegion(1);
                }
            } else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                MoveLibraryHorizontal(-1);
            } else if (Input.GetKeyDown(KeyCode.RightArrow)) {
                MoveLibraryHorizontal(1);
            } else if (Input.GetKeyDown(KeyCode.Space)) {
                SubmitLibrarySelection();
            }
        }

        /// <summary>
        /// Clamped, not wrapping: with five items, Down at index 4 stays at 4 and announces it
        /// again. The first press with no current item selects item 0 regardless of direction.
        /// </summary>
        private void MoveLinear(int direction) {
            RefreshItems();
            SyncSettingsFocus();
            if (_items.Count == 0) return;
            if (_index < 0) _index = 0;
            else {
                _index += direction;
                if (_index < 0) _index = 0;
                else if (_index >= _items.Count) _index = _items.Count - 1;
            }
            SelectAndAnnounce(_items[_index]);
        }

        /// <summary>
        /// Outside the right region this only delegates to MoveLibraryLeftRegion. In the right
        /// region it steps through _rightItems in list order, falling back to _items when there are
        /// none, and clamps at both ends.
        /// </summary>
        private void MoveLibraryRegion(int direction) {
            RefreshItems();
            if (!_libraryRightRegion) {
                MoveLibraryLeftRegion(direction);
                return;
            }
            List<Selectable> source = _libraryRightRegion ? _rightItems : _leftItems;
            if (source.Count == 0) {
                source = _items;
            }
            if (source.Count == 0) {
                return;
            }
            Selectable current = _index >= 0 && _index < _items.Count ? _items[_index] : null;
            int currentIndex = current != null ? source.IndexOf(current) : -1;
            if (currentIndex < 0) currentIndex = 0;
            else {
                currentIndex += direction;
                if (currentIndex < 0) currentIndex = 0;
                else if (currentIndex >= source.Count) currentIndex = source.Count - 1;
            }
            Selectable selected = source[currentIndex];
            _index = _items.IndexOf(selected);
            if (!_libraryRightRegion) {
                UpdateLibrarySection(selected);
                _readOnlyIndex = -1;
                _lastRightNumber = -1;
            }
            SelectAndAnnounce(selected);
        }

        /// <summary>
        /// Starts from the left button that matches the focused section, not from _index, so the
        /// announced button agrees with the section state. Moving changes only the focused section;
        /// the active section changes on Space. Resetting _readOnlyIndex and _lastRightNumber drops
        /// any cursor left over from the previous section.
        /// </summary>
        private void MoveLibraryLeftRegion(int direction) {
            if (_leftItems.Count == 0) {
                return;
            }
            Selectable current = FindFocusedLibraryLeftItem();
            int currentIndex = current != null ? _leftItems.IndexOf(current) : -1;
            if (currentIndex < 0) currentIndex = 0;
            else {
                currentIndex += direction;
                if (currentIndex < 0) currentIndex = 0;
                else if (currentIndex >= _leftItems.Count) currentIndex = _leftItems.Count - 1;
            }
            Selectable selected = _leftItems[currentIndex];
            _libraryRightRegion = false;
            _index = _items.IndexOf(selected);
            UpdateLibrarySection(selected);
            _readOnlyIndex = -1;
            _lastRightNumber = -1;
            SelectAndAnnounce(selected);
        }

        /// <summary>
        /// From the left column, only Right acts, and only when the focused section is already
        /// active. In the end section it enters the grid at its lowest-numbered item and prefixes
        /// section progress. In other sections it opens the read-only list at item 0, with progress
        /// when the section has any. In the right region of a non-end section only Left leaves. In
        /// the end section Left and Right move through the grid, and Left at the grid's edge
        /// returns to the left button nearest in height.
        /// </summary>
        private void MoveLibraryHorizontal(int direction) {
            RefreshItems();
            if (_items.Count == 0) {
                return;
            }
            Selectable current = _index >= 0 && _index < _items.Count ? _items[_index] : null;
            if (!_libraryRightRegion) {
                if (_librarySection.FocusedSection != _librarySection.ActiveSection) {
                    return;
                }
                if (direction > 0 && _librarySection.ActiveSection == "end" && _rightItems.Count > 0) {
                    _libraryRightRegion = true;
                    // Falls back to the first sorted right item when no label carries a number.
                    Selectable selected = FindFirstNumberedRightItem() ?? _rightItems[0];
                    _index = _items.IndexOf(selected);
                    _lastRightNumber = TryGetNumber(selected);
                    SelectAndAnnounce(selected, true, true);
                    return;
                }
                if (direction > 0 && _librarySection.ActiveSection != "end" && _libraryReadOnlyItems.Count > 0) {
                    _libraryRightRegion = true;
                    _readOnlyIndex = 0;
                    AnnounceReadOnlyItem(HasLibraryProgress(_librarySection.ActiveSection));
                    return;
                }
                return;
            }
            if (_librarySection.ActiveSection != "end") {
                if (direction < 0 && _leftItems.Count > 0) {
                    _libraryRightRegion = false;
                    Selectable target = FindNearestByY(current, _leftItems) ?? FindCurrentLibraryLeftItem() ?? _leftItems[0];
                    _index = _items.IndexOf(target);
                    SelectAndAnnounce(target);
                }
                return;
            }
            // A null result, or the same item, means the grid had nowhere to go in that direction.
            Selectable moved = MoveRightRegionByGrid(current, direction, true);
            if (moved != null && moved != current) {
                _index = _items.IndexOf(moved);
                _lastRightNumber = TryGetNumber(moved);
                SelectAndAnnounce(moved);
                return;
            }
            if (direction < 0 && _leftItems.Count > 0) {
                _libraryRightRegion = false;
                _lastRightNumber = -1;
                Selectable target = FindNearestByY(current, _leftItems) ?? _leftItems[0];
                _index = _items.IndexOf(target);
                SelectAndAnnounce(target);
            }
        }

        /// <summary>
        /// Up and Down in the end section's grid. When the grid cannot move, focus and speech stay
        /// unchanged.
        /// </summary>
        private void MoveLibraryRightGridVertical(int direction) {
            RefreshItems();
            if (_rightItems.Count == 0) {
                return;
            }
            Selectable current = _index >= 0 && _index < _items.Count ? _items[_index] : null;
            Selectable moved = MoveRightRegionByGrid(current, direction, false);
            if (moved != null && moved != current) {
                _index = _items.IndexOf(moved);
                _lastRightNumber = TryGetNumber(moved);
                SelectAndAnnounce(moved);
            }
        }

        private void MoveLibraryRightVertical(int direction) {
            if (_librarySection.ActiveSection != "end") {
                MoveReadOnlyItem(direction);
                return;
            }
            MoveLibraryRightGridVertical(direction);
        }

        /// <summary>
        /// Clamped cursor over the read-only list, and the first press selects item 0. These
        /// entries are not Selectables, so only speech changes, not Unity focus.
        /// </summary>
        private void MoveReadOnlyItem(int direction) {
            RefreshItems();
            if (_libraryReadOnlyItems.Count == 0) {
                return;
            }
            if (_readOnlyIndex < 0) {
                _readOnlyIndex = 0;
            } else {
                _readOnlyIndex += direction;
                if (_readOnlyIndex < 0) {
                    _readOnlyIndex = 0;
                } else if (_readOnlyIndex >= _libraryReadOnlyItems.Count) {
                    _readOnlyIndex = _libraryReadOnlyItems.Count - 1;
                }
            }
            AnnounceReadOnlyItem();
        }

        private void AnnounceReadOnlyItem() {
            AnnounceReadOnlyItem(false);
        }

        /// <summary>
        /// With includeProgress, the section's progress text is joined in front of the item label.
        /// This is used only when entering the list from the left column.
        /// </summary>
        private void AnnounceReadOnlyItem(bool includeProgress) {
            if (_readOnlyIndex < 0 || _readOnlyIndex >= _libraryReadOnlyItems.Count) {
                return;
            }
            LibraryReadOnlyItem item = _libraryReadOnlyItems[_readOnlyIndex];
            string label = item.Label;
            if (includeProgress) {
                string progress = BuildLibraryProgressAnnouncement(_librarySection.ActiveSection);
                label = LibraryPanelText.Entry(progress, label);
                Log("EnterLibraryReadOnly section=" + _librarySection.ActiveSection
                    + " progress=" + Preview(progress)
                    + " index=" + _readOnlyIndex
                    + " item=" + Preview(item.Label));
            }
            AccessibilityRuntime.NotifySelection(item.GameObject, label, false);
        }

        /// <summary>
        /// Same clamping as the read-only list: Up or Left steps back, Down or Right steps forward,
        /// stopping at either end.
        /// </summary>
        private void MoveDialogItem(int direction) {
            if (_libraryDialogItems.Count == 0) {
                return;
            }
            if (_dialogIndex < 0) {
                _dialogIndex = 0;
            } else {
                _dialogIndex += direction;
                if (_dialogIndex < 0) {
                    _dialogIndex = 0;
                } else if (_dialogIndex >= _libraryDialogItems.Count) {
                    _dialogIndex = _libraryDialogItems.Count - 1;
                }
            }
            AnnounceDialogItem();
        }

        /// <summary>
        /// Moves Unity focus to the entry only when it carries an active, interactable Selectable,
        /// so the dialog title is announced without being selected.
        /// </summary>
        private void AnnounceDialogItem() {
            if (_dialogIndex < 0 || _dialogIndex >= _libraryDialogItems.Count) {
                return;
            }
            LibraryReadOnlyItem item = _libraryDialogItems[_dialogIndex];
            Selectable selectable = item.GameObject != null ? item.GameObject.GetComponent<Selectable>() : null;
            if (selectable != null && selectable.IsActive() && selectable.IsInteractable()) {
                selectable.Select();
            }
            AccessibilityRuntime.NotifySelection(item.GameObject, item.Label, false);
        }

        /// <summary>
        /// When at least two right items have numbered labels, movement runs on those numbers. The
        /// current item is found again through _lastRightNumber, because list positions can shift
        /// after a refresh, and null is returned when it cannot be located. With fewer numbered
        /// items, movement uses on-screen centers instead. Either way, the result is mapped back to
        /// _rightItems through the index stored in each grid entry. Unnumbered items take no part
        /// in numeric movement.
        /// </summary>
        private Selectable MoveRightRegionByGrid(Selectable current, int direction, bool horizontal) {
            if (_rightItems.Count == 0) {
                return null;
            }
            List<NumberedGridItem> numberedItems = new List<NumberedGridItem>();
            for (int i = 0; i < _rightItems.Count; i++) {
                string label = UiTextReader.GetLabel(_rightItems[i].gameObject);
                int number;
                if (NumberedGridNavigator.TryParseNumber(label, out number)) {
                    numberedItems.Add(new NumberedGridItem(i, number));
                }
            }
            int currentIndex = current != null ? _rightItems.IndexOf(current) : -1;
            if (numberedItems.Count >= 2) {
                // Overrides the position-based index. For example, with _lastRightNumber 12 the
                // item labelled 12 is current, even if sorting moved it.
                if (_lastRightNumber > 0) {
                    for (int i = 0; i < numberedItems.Count; i++) {
                        if (numberedItems[i].Number == _lastRightNumber) {
                            currentIndex = numberedItems[i].Index;
                            break;
                        }
                    }
                }
                if (currentIndex < 0) {
                    return null;
                }
                int selectedIndex = NumberedGridNavigator.Move(numberedItems, currentIndex, direction, horizontal);
                return selectedIndex >= 0 && selectedIndex < _rightItems.Count ? _rightItems[selectedIndex] : null;
            }

            List<GridPoint> points = new List<GridPoint>();
            for (int i = 0; i < _rightItems.Count; i++) {
                Vector2 center = GetCenter(_rightItems[i].transform as RectTransform);
                points.Add(new GridPoint(i, center.x, center.y));
            }
            int movedIndex = GridNavigator.Move(points, currentIndex, direction, horizontal);
            if (movedIndex < 0 || movedIndex >= _rightItems.Count) {
                return null;
            }
            return _rightItems[movedIndex];
        }

        /// <summary>
        /// The lowest label number wins, and with equal numbers the earlier item in sorted order is
        /// kept because the test is strictly less. Returns null when nothing parses.
        /// </summary>
        private Selectable FindFirstNumberedRightItem() {
            Selectable selected = null;
            int bestNumber = int.MaxValue;
            for (int i = 0; i < _rightItems.Count; i++) {
                int number;
                if (NumberedGridNavigator.TryParseNumber(UiTextReader.GetLabel(_rightItems[i].gameObject), out number)
                    && number < bestNumber) {
                    bestNumber = number;
                    selected = _rightItems[i];
                }
            }
            return selected;
        }

        /// <summary>
        /// Returns -1 for null or unnumbered items. MoveRightRegionByGrid treats that as no
        /// remembered number, because it only looks up values above 0.
        /// </summary>
        private static int TryGetNumber(Selectable selectable) {
            if (selectable == null) {
                return -1;
            }
            int number;
            return NumberedGridNavigator.TryParseNumber(UiTextReader.GetLabel(selectable.gameObject), out number)
                ? number
                : -1;
        }

        /// <summary>
        /// Compares only the vertical distance between centers. For example, a current center at y
        /// 300 with candidates at 320 and 250 picks 320. Ties keep the earlier candidate, and a
        /// null current yields the first candidate.
        /// </summary>
        private static Selectable FindNearestByY(Selectable current, List<Selectable> candidates) {
            if (candidates == null || candidates.Count == 0) {
                return null;
            }
            if (current == null) {
                return candidates[0];
            }
            Vector2 currentCenter = GetCenter(current.transform as RectTransform);
            Selectable best = null;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < candidates.Count; i++) {
                Vector2 center = GetCenter(candidates[i].transform as RectTransform);
                float distance = Math.Abs(center.y - currentCenter.y);
                if (distance < bestDistance) {
                    bestDistance = distance;
                    best = candidates[i];
                }
            }
            return best;
        }

        /// <summary>
        /// Left and Right on the settings list. Dialog-size toggles only move focus to the
        /// neighbouring choice, clamped at the ends, without switching it on; Enter does that.
        /// Other toggles flip, and dropdowns step one option, clamped. Sliders step by a twentieth
        /// of their range, at least 0.01: with range 0 to 1, 0.98 plus one step clamps to 1. Other
        /// control types are ignored.
        /// </summary>
        private void AdjustCurrent(int direction) {
            RefreshItems();
            SyncSettingsFocus();
            if (_items.Count == 0) return;
            if (_index < 0) _index = 0;
            Selectable selectable = _items[_index];
            if (selectable == null) return;

            Toggle toggle = selectable as Toggle;
            if (toggle != null) {
                int choiceIndex = _dialogSizeChoices.IndexOf(toggle);
                if (choiceIndex >= 0) {
                    int targetIndex = Mathf.Clamp(
                        choiceIndex + direction,
                        0,
                        _dialogSizeChoices.Count - 1);
                    Toggle target = _dialogSizeChoices[targetIndex];
                    _index = _items.IndexOf(target);
                    SelectAndAnnounce(target);
                    Log("DialogSize browse index=" + targetIndex
                        + " selected=" + target.isOn
                        + " object=" + ObjectName(target));
                } else {
                    toggle.isOn = !toggle.isOn;
                    SelectAndAnnounce(toggle);
                }
                return;
            }

            Dropdown dropdown = selectable as Dropdown;
            if (dropdown != null && dropdown.options != null && dropdown.options.Count > 0) {
                int nextValue = dropdown.value + direction;
                if (nextValue < 0) nextValue = 0;
                else if (nextValue >= dropdown.options.Count) nextValue = dropdown.options.Count - 1;
                dropdown.value = nextValue;
                dropdown.RefreshShownValue();
                SelectAndAnnounce(dropdown);
                return;
            }

            Slider slider = selectable as Slider;
            if (slider != null) {
                float step = Math.Max((slider.maxValue - slider.minValue) / 20f, 0.01f);
                slider.value = Mathf.Clamp(slider.value + (direction * step), slider.minValue, slider.maxValue);
                SelectAndAnnounce(slider);
            }
        }

        /// <summary>
        /// Adopts the EventSystem selection as _index when it is one of the listed controls;
        /// otherwise _index is left as it was. Has no effect outside the settings panel.
        /// </summary>
        private void SyncSettingsFocus() {
            if (_panelTypeName != "Mortal.Core.SystemSettingPanel" || EventSystem.current == null) {
                return;
            }
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            for (int i = 0; selected != null && i < _items.Count; i++) {
                if (_items[i] != null && _items[i].gameObject == selected) {
                    _index = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Treats the panel as hidden when any active CanvasGroup on it or its ancestors has alpha
        /// at or below 0.01. This catches a faded-out panel whose objects are still active.
        /// Otherwise visibility follows this component's own enabled state.
        /// </summary>
        private bool IsSettingsVisible() {
            for (int i = 0; i < _settingsCanvasGroups.Length; i++) {
                CanvasGroup group = _settingsCanvasGroups[i];
                if (group != null && group.gameObject.activeInHierarchy
                    && group.alpha <= 0.01f) {
                    return false;
                }
            }
            return isActiveAndEnabled;
        }

        /// <summary>
        /// True when the selection is a descendant of a listed dropdown rather than the dropdown
        /// itself. Tick then restores the input guard, so the dropdown's own key handling runs.
        /// </summary>
        private bool IsSettingsDropdownPopupFocused() {
            GameObject selected = EventSystem.current != null
                ? EventSystem.current.currentSelectedGameObject
                : null;
            if (selected == null) {
                return false;
            }
            for (int i = 0; i < _items.Count; i++) {
                Dropdown dropdown = _items[i] as Dropdown;
                if (dropdown != null && selected != dropdown.gameObject
                    && selected.transform.IsChildOf(dropdown.transform)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Registers at most one listener per toggle. The listener announces a change without
        /// moving focus, and only when this navigator and the toggle are enabled, the toggle is in
        /// the current label map, the panel is visible, and the toggle holds EventSystem focus. A
        /// dialog-size toggle turning off is ignored, so picking a new size speaks only the choice
        /// switched on.
        /// </summary>
        private void TrackSettingChanges(Toggle toggle) {
            if (toggle == null || _settingListeners.ContainsKey(toggle)) {
                return;
            }
            UnityEngine.Events.UnityAction<bool> listener = delegate(bool value) {
                if (!isActiveAndEnabled || !toggle.isActiveAndEnabled || !_labels.ContainsKey(toggle)
                    || !IsSettingsVisible() || EventSystem.current == null
                    || EventSystem.current.currentSelectedGameObject != toggle.gameObject
                    || (_dialogSizeChoices.Contains(toggle) && !value)) {
                    return;
                }
                // The lookup cannot miss, because the filter above required the key.
                Log("SettingChanged label=" + _labels[toggle] + " value=" + value + " object=" + ObjectName(toggle));
                SelectAndAnnounce(toggle, false);
            };
            _settingListeners.Add(toggle, listener);
            toggle.onValueChanged.AddListener(listener);
        }

        /// <summary>
        /// Detaches every registered listener before clearing, skipping toggles already destroyed.
        /// </summary>
        private void ClearSettingListeners() {
            foreach (KeyValuePair<Toggle, UnityEngine.Events.UnityAction<bool>> pair in _settingListeners) {
                if (pair.Key != null) {
                    pair.Key.onValueChanged.RemoveListener(pair.Value);
                }
            }
            _settingListeners.Clear();
        }

        private void SelectAndAnnounce(Selectable selectable) {
            SelectAndAnnounce(selectable, true);
        }

        private void SelectAndAnnounce(Selectable selectable, bool changeUnityFocus) {
            SelectAndAnnounce(selectable, changeUnityFocus, false);
        }

        /// <summary>
        /// Optionally moves Unity focus, then builds the speech text from the stored label, reading
        /// the UI text when the stored label is empty. On the library panel, progress can be
        /// prefixed when entering a region. The last flag passed to NotifySelection is true only on
        /// the settings panel.
        /// </summary>
        private void SelectAndAnnounce(Selectable selectable, bool changeUnityFocus, bool includeLibraryProgress) {
            if (selectable == null) return;
            if (changeUnityFocus) {
                selectable.Select();
            }
            string label = string.Empty;
            _labels.TryGetValue(selectable, out label);
            if (label.Length == 0 && selectable.gameObject != null) label = UiTextReader.GetLabel(selectable.gameObject);
            if (includeLibraryProgress && _panelTypeName == "Mortal.Core.LibraryPanel") {
                string progress = BuildLibraryProgressAnnouncement(_librarySection.ActiveSection);
                Log("EnterLibrarySelectable section=" + _librarySection.ActiveSection
                    + " progress=" + Preview(progress)
                    + " item=" + Preview(label)
                    + " object=" + ObjectName(selectable));
                label = LibraryPanelText.Entry(progress, label);
            }
            AccessibilityRuntime.NotifySelection(selectable, label, _panelTypeName == "Mortal.Core.SystemSettingPanel");
        }

        /// <summary>
        /// Invokes onClick directly so the game's own section switch runs; inactive or
        /// non-interactable buttons are skipped.
        /// </summary>
        private void ClickLibraryLeftButton(Selectable selectable) {
            Button button = selectable as Button;
            if (button == null || !button.IsActive() || !button.IsInteractable()) {
                return;
            }
            button.onClick.Invoke();
        }

        /// <summary>
        /// Space in the left column marks the focused section active, clears both right-region
        /// cursors, clicks the matching button, then announces it again. Space is ignored in the
        /// right region, or when no left button matches the focused section.
        /// </summary>
        private void SubmitLibrarySelection() {
            if (_libraryRightRegion) {
                return;
            }
            Selectable selectable = FindFocusedLibraryLeftItem();
            if (selectable == null) {
                return;
            }
            _librarySection.ActivateFocused();
            _readOnlyIndex = -1;
            _lastRightNumber = -1;
            ClickLibraryLeftButton(selectable);
            SelectAndAnnounce(selectable);
        }

        /// <summary>
        /// The announcement key gets the current tick count appended, so each press produces a
        /// distinct key.
        /// </summary>
        private void AnnounceLibraryFatePoints() {
            string source;
            string value = ReadLibraryFatePointValue(out source);
            string label = LibraryPanelText.FatePoints(value);
            Log("AnnounceFatePoints source=" + source + " value=" + Preview(value) + " text=" + Preview(label));
            AccessibilityRuntime.AnnounceReadOnly(
                "library-fate:" + PanelId(_panel) + ":" + DateTime.UtcNow.Ticks,
                label);
        }

        /// <summary>
        /// The end and dead sections prefer the counter text the panel shows and fall back to the
        /// library system's counts. Achievement uses only the counts. Legend and unknown sections
        /// return empty text without logging.
        /// </summary>
        private string BuildLibraryProgressAnnouncement(string section) {
            if (!HasLibraryProgress(section)) {
                return string.Empty;
            }

            string progress = string.Empty;
            string source = string.Empty;
            if (section == "end") {
                progress = ReadTextObject(GetFieldValue(_panel, "_endProcessText"));
                source = "_endProcessText";
                if (progress.Length == 0) {
                    progress = ReadLibraryCollectionProgress("EndGame");
                    source = "LibrarySystem.EndGame";
                }
            } else if (section == "dead") {
                progress = ReadTextObject(GetFieldValue(_panel, "_deadProcessText"));
                source = "_deadProcessText";
                if (progress.Length == 0) {
                    progress = ReadLibraryCollectionProgress("Dead");
                    source = "LibrarySystem.Dead";
                }
            } else if (section == "achievement") {
                progress = ReadLibraryCollectionProgress("Achievement");
                source = "LibrarySystem.Achievement";
            }

            string text = LibraryPanelText.Progress(section, progress);
            Log("LibraryProgress section=" + section
                + " source=" + source
                + " raw=" + Preview(progress)
                + " text=" + Preview(text));
            return text;
        }

        /// <summary>
        /// Formats achieved over total; for example, 7 achieved among 20 listed entries gives 7/20.
        /// Returns empty text when the collection, its count method or its List is missing, since
        /// ToInt and CollectionCount report those as -1.
        /// </summary>
        private string ReadLibraryCollectionProgress(string propertyName) {
            object collection = GetLibraryCollection(propertyName);
            if (collection == null) {
                return string.Empty;
            }
            int achieved = ToInt(InvokeMethod(collection, "GetAchieveCount"), -1);
            int total = CollectionCount(GetPropertyValue(collection, "List"));
            if (achieved < 0 || total < 0) {
                return string.Empty;
            }
            return achieved + "/" + total;
        }

        /// <summary>
        /// Tries sources in order and reports the one that answered in source. The order is: the
        /// visible value text on the fate award panel, a sum over that panel's data, a sum from the
        /// library and save systems, then the player stat read under two spellings of the enum
        /// name. Returns empty text with source missing when none gives a value.
        /// </summary>
        private string ReadLibraryFatePointValue(out string source) {
            source = "missing";

            GameObject fatePanel = GetFieldValue(_panel, "_fatePanel") as GameObject;
            Component fateAwardPanel = FindChildComponentByTypeName(fatePanel, "Mortal.Core.FateAwardPanel");
            if (fateAwardPanel != null) {
                string visibleValue = ReadTextObject(GetFieldValue(fateAwardPanel, "_valueText"));
                if (visibleValue.Length > 0) {
                    source = "FateAwardPanel._valueText";
                    return visibleValue;
                }

                int libraryCollectionTotal = SumFateAwardPanel(fateAwardPanel);
                if (libraryCollectionTotal >= 0) {
                    source = "FateAwardPanel.collections";
                    return libraryCollectionTotal.ToString();
                }
            }

            int saveTotal = SumLibraryFateFromSaveSystem();
            if (saveTotal >= 0) {
                source = "SaveSystem.awards";
                return saveTotal.ToString();
            }

            string finalValue = ReadPlayerStatFinalValue("命運");
            if (finalValue.Length == 0) {
                finalValue = ReadPlayerStatFinalValue("命运");
            }
            if (finalValue.Length > 0) {
                source = "PlayerStatManagerData.Stats";
            }
            return finalValue;
        }

        /// <summary>
        /// Adds every readable point value from both arrays, skipping entries whose call fails or
        /// returns a negative value; for example, 3, a failed call and 4 give 7. Returns -1 only
        /// when no entry could be read, so an all-zero sum still counts as a value.
        /// </summary>
        private static int SumFateAwardPanel(Component fateAwardPanel) {
            if (fateAwardPanel == null) {
                return -1;
            }

            int total = 0;
            bool sawAny = false;
            Array libCollection = GetFieldValue(fateAwardPanel, "_libCollection") as Array;
            if (libCollection != null) {
                for (int i = 0; i < libCollection.Length; i++) {
                    int value = ToInt(InvokeMethod(libCollection.GetValue(i), "GetFatePoint"), -1);
                    if (value >= 0) {
                        total += value;
                        sawAny = true;
                    }
                }
            }

            Array awardData = GetFieldValue(fateAwardPanel, "_awardData") as Array;
            if (awardData != null) {
                for (int i = 0; i < awardData.Length; i++) {
                    int value = ToInt(InvokeMethod(awardData.GetValue(i), "GetFataPoint"), -1);
                    if (value >= 0) {
                        total += value;
                        sawAny = true;
                    }
                }
            }
            return sawAny ? total : -1;
        }

        /// <summary>
        /// Uses the same summing rule as SumFateAwardPanel, over the achievement collection's
        /// points plus the save system's award list, and returns -1 when nothing was readable.
        /// Missing singletons pass through the helpers as null instead of throwing.
        /// </summary>
        private static int SumLibraryFateFromSaveSystem() {
            object librarySystem = GetLibrarySystem();
            object achievement = GetPropertyValue(librarySystem, "Achievement");
            int total = 0;
            bool sawAny = false;
            int achievementValue = ToInt(InvokeMethod(achievement, "GetFatePoint"), -1);
            if (achievementValue >= 0) {
                total += achievementValue;
                sawAny = true;
            }

            Type saveSystemType = FindType("Mortal.Core.SaveSystem");
            object saveSystem = GetPropertyValue(saveSystemType, "Instance");
            Array awardList = GetFieldValue(saveSystem, "_awardList") as Array;
            if (awardList != null) {
                for (int i = 0; i < awardList.Length; i++) {
                    int value = ToInt(InvokeMethod(awardList.GetValue(i), "GetFataPoint"), -1);
                    if (value >= 0) {
                        total += value;
                        sawAny = true;
                    }
                }
            }
            return sawAny ? total : -1;
        }

        /// <summary>
        /// Finds Stats.Get by name, requires a single enum parameter, parses the given name into
        /// that enum, and reads FinalValue, or Value when FinalValue is null. Any missing piece, an
        /// unknown enum name or a throwing call returns empty text, so the caller can try the other
        /// spelling.
        /// </summary>
        private static string ReadPlayerStatFinalValue(string enumName) {
            Type managerType = FindType("Mortal.Core.PlayerStatManagerData");
            object manager = GetPropertyValue(managerType, "Instance");
            object stats = GetPropertyValue(manager, "Stats");
            if (stats == null) {
                return string.Empty;
            }
            MethodInfo getMethod = stats.GetType().GetMethod(
                "Get",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (getMethod == null) {
                return string.Empty;
            }
            ParameterInfo[] parameters = getMethod.GetParameters();
            if (parameters.Length != 1 || !parameters[0].ParameterType.IsEnum) {
                return string.Empty;
            }

            object enumValue;
            try {
                enumValue = Enum.Parse(parameters[0].ParameterType, enumName);
            } catch {
                return string.Empty;
            }

            object result;
            try {
                result = getMethod.Invoke(stats, new object[] { enumValue });
            } catch {
                return string.Empty;
            }

            object finalValue = GetPropertyValue(result, "FinalValue");
            if (finalValue == null) {
                finalValue = GetPropertyValue(result, "Value");
            }
            return finalValue == null ? string.Empty : AccessibleText.Clean(finalValue.ToString());
        }

        /// <summary>
        /// Left button of the active section, used as a fallback target when leaving the right
        /// region.
        /// </summary>
        private Selectable FindCurrentLibraryLeftItem() {
            return FindLibraryLeftItem(_librarySection.ActiveSection);
        }

        /// <summary>
        /// Left button of the focused section, which is the starting point for Up, Down and Space
        /// in the left column.
        /// </summary>
        private Selectable FindFocusedLibraryLeftItem() {
            return FindLibraryLeftItem(_librarySection.FocusedSection);
        }

        /// <summary>
        /// Maps a section key to its left button through a marker substring in the button label.
        /// Returns null for an unknown section, or when no label carries the marker.
        /// </summary>
        private Selectable FindLibraryLeftItem(string section) {
            for (int i = 0; i < _leftItems.Count; i++) {
                string label = UiTextReader.GetLabel(_leftItems[i].gameObject);
                if ((section == "end" && label.IndexOf("汗青", StringComparison.Ordinal) >= 0)
                    || (section == "dead" && label.IndexOf("生死", StringComparison.Ordinal) >= 0)
                    || (section == "achievement" && label.IndexOf("风云", StringComparison.Ordinal) >= 0)
                    || (section == "legend" && label.IndexOf("活侠", StringComparison.Ordinal) >= 0)) {
                    return _leftItems[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Disables the panel's _navigateButton behaviour on the library panel only; other panels
        /// are left untouched.
        /// </summary>
        private void DisableNativeLibraryNavigation() {
            if (_panelTypeName != "Mortal.Core.LibraryPanel") {
                return;
            }
            Behaviour navigateButton = GetFieldValue(_panel, "_navigateButton") as Behaviour;
            if (navigateButton != null) {
                navigateButton.enabled = false;
            }
        }

        /// <summary>
        /// Sets every listed control's Unity navigation mode to None, so the EventSystem's own
        /// arrow-key navigation cannot move the selection away from what this class chose. This is
        /// applied on each refresh, because newly listed controls keep whatever mode they had.
        /// </summary>
        private void DisableLibrarySelectableNavigation() {
            if (_panelTypeName != "Mortal.Core.LibraryPanel") {
                return;
            }
            for (int i = 0; i < _items.Count; i++) {
                Selectable selectable = _items[i];
                if (selectable == null) {
                    continue;
                }
                Navigation navigation = selectable.navigation;
                navigation.mode = Navigation.Mode.None;
                selectable.navigation = navigation;
            }
        }

        /// <summary>
        /// Rebuilds every list from the live UI, and is called before most moves so labels and
        /// membership follow the current screen. Settings controls are listed in the fixed order
        /// written here, with dialog-size choices after fullscreen. Library controls are gathered
        /// left column first, because AddLibraryRightItems excludes whatever is already in
        /// _leftItems, and are then sorted by screen position.
        /// </summary>
        private void RefreshItems() {
            _items.Clear();
            _leftItems.Clear();
            _rightItems.Clear();
            _libraryReadOnlyItems.Clear();
            _labels.Clear();
            _dialogSizeChoices.Clear();
            if (_panelTypeName == "Mortal.Core.SystemSettingPanel") {
                AddSettingField("_lang", "游戏语言");
                AddSettingField("_manualDestiny", "手动启动天命轮盘");
                AddSettingField("_autoSaveHome", "养成回合自动存档");
                AddSettingField("_skipUnreadStory", "可快转未读文字");
                AddSettingField("_readStoryColor", "已读文字变色");
                AddSettingField("_braveMode", "勇者模式");
                AddSettingField("_resolution", "分辨率");
                AddSettingField("_fullscreenToggle", "全屏幕");
                AddDialogSizeChoices();
                AddSettingField("_masterVolume", "主音量");
                AddSettingField("_musicVolume", "音乐音量");
                AddSettingField("_soundVolume", "音效音量");
                AddIfUsable(_soundTestButton, "试听音效");
            } else {
                Component panelComponent = _panel as Component;
                if (panelComponent != null) {
                    AddLibraryLeftItems();
                    AddLibraryRightItems(panelComponent);
                    AddLibraryReadOnlyItems(panelComponent);
                    _items.Sort(CompareByPosition);
                    _leftItems.Sort(CompareByPosition);
                    _rightItems.Sort(CompareByPosition);
                    _libraryReadOnlyItems.Sort(CompareReadOnlyItems);
                    DisableLibrarySelectableNavigation();
                }
            }
            // Only pulls the cursors back into range, dropping to -1 when a list is empty. The
            // index number is kept, not the control it pointed to.
            if (_index >= _items.Count) _index = _items.Count - 1;
            if (_readOnlyIndex >= _libraryReadOnlyItems.Count) _readOnlyIndex = _libraryReadOnlyItems.Count - 1;
        }

        /// <summary>
        /// Lists the dialog's own label first when it has one, then each active button. Buttons
        /// with no text, or that look like close buttons, get the same close text
        /// LooksLikeCloseButton recognises, so they still have a spoken label. An inactive dialog
        /// leaves the list empty, which UpdateLibraryDialogPanel reads as closed.
        /// </summary>
        private void RefreshDialogItems() {
            _libraryDialogItems.Clear();
            GameObject backup = GetFieldValue(_panel, "_backupPanel") as GameObject;
            if (backup == null || !backup.activeInHierarchy) {
                return;
            }
            string title = UiTextReader.GetLabel(backup);
            if (title.Length > 0) {
                _libraryDialogItems.Add(new LibraryReadOnlyItem(backup, title));
            }
            Button[] buttons = backup.GetComponentsInChildren<Button>(false);
            for (int i = 0; i < buttons.Length; i++) {
                Button button = buttons[i];
                if (button == null || button.gameObject == null || !button.gameObject.activeInHierarchy) {
                    continue;
                }
                string label = UiTextReader.GetLabel(button.gameObject);
                if (label.Length == 0
                    || LooksLikeCloseButton(label)
                    || LooksLikeCloseButton(button.gameObject.name)) {
                    label = "关闭";
                }
                _libraryDialogItems.Add(new LibraryReadOnlyItem(button.gameObject, label));
            }
            if (_dialogIndex >= _libraryDialogItems.Count) {
                _dialogIndex = _libraryDialogItems.Count - 1;
            }
        }

        private void AddSettingField(string fieldName) {
            AddSettingField(fieldName, string.Empty);
        }

        /// <summary>
        /// Labels each size choice with a fixed prefix plus its UI text, or plus its 1-based
        /// position when the text is empty or just the object name; the second toggle without text
        /// gets the prefix plus 2. A toggle joins _dialogSizeChoices only if AddIfUsable accepted
        /// it.
        /// </summary>
        private void AddDialogSizeChoices() {
            Toggle[] toggles = GetFieldValue(_panel, "_dialogUISizeToggle") as Toggle[];
            if (toggles == null) {
                return;
            }
            for (int index = 0; index < toggles.Length; index++) {
                Toggle toggle = toggles[index];
                if (toggle == null) {
                    continue;
                }
                string label = UiTextReader.GetLabel(toggle.gameObject);
                if (label.Length == 0 || label == toggle.gameObject.name) {
                    label = (index + 1).ToString();
                }
                AddIfUsable(toggle, "对话界面大小 " + label);
                if (_items.Contains(toggle)) {
                    _dialogSizeChoices.Add(toggle);
                }
            }
        }

        private void AddSettingField(string fieldName, string label) {
            AddIfUsable(GetFieldValue(_panel, fieldName) as Selectable, label);
        }

        private void AddIfUsable(Selectable selectable) {
            AddIfUsable(selectable, string.Empty);
        }

        /// <summary>
        /// Accepts only active, interactable controls whose visible text is non-empty and not
        /// close-like or scroll-like. On the library panel, scrollbars and close buttons are also
        /// filtered by type and object name. A non-empty cleaned fallback label overrides the
        /// visible text for speech, but cannot admit a control whose visible text is empty.
        /// Duplicates are ignored, so the first stored label wins.
        /// </summary>
        private void AddIfUsable(Selectable selectable, string fallbackLabel) {
            if (selectable == null || selectable.gameObject == null || !selectable.gameObject.activeInHierarchy) return;
            if (!selectable.IsActive() || !selectable.IsInteractable()) return;
            if (_panelTypeName == "Mortal.Core.LibraryPanel" && IsIgnoredLibrarySelectable(selectable)) return;
            string label = UiTextReader.GetLabel(selectable.gameObject);
            if (label.Length == 0 || LooksLikeCloseButton(label) || LooksLikeNonContentLibraryLabel(label)) return;
            if (!_items.Contains(selectable)) {
                _items.Add(selectable);
                string fallback = AccessibleText.Clean(fallbackLabel);
                _labels[selectable] = fallback.Length > 0 ? fallback : label;
            }
        }

        /// <summary>
        /// Uses the panel's own _interactableButtons array as the left column, keeping only the
        /// members AddIfUsable accepted.
        /// </summary>
        private void AddLibraryLeftItems() {
            object value = GetFieldValue(_panel, "_interactableButtons");
            Button[] buttons = value as Button[];
            if (buttons == null) {
                return;
            }
            for (int i = 0; i < buttons.Length; i++) {
                Button button = buttons[i];
                AddIfUsable(button);
                if (button != null && _items.Contains(button) && !_leftItems.Contains(button)) {
                    _leftItems.Add(button);
                }
            }
        }

        /// <summary>
        /// Every other usable active Selectable under the panel becomes a right-region item. In the
        /// end section, its stored label may be rewritten with the entry's state.
        /// </summary>
        private void AddLibraryRightItems(Component panelComponent) {
            Selectable[] selectables = panelComponent.GetComponentsInChildren<Selectable>(false);
            for (int i = 0; i < selectables.Length; i++) {
                Selectable selectable = selectables[i];
                if (selectable == null || _leftItems.Contains(selectable)) {
                    continue;
                }
                AddIfUsable(selectable);
                if (_items.Contains(selectable) && !_rightItems.Contains(selectable)) {
                    ApplyLibrarySelectableStateLabel(selectable);
                    _rightItems.Add(selectable);
                }
            }
        }

        /// <summary>
        /// Only the dead, achievement and legend sections have read-only entries, found by
        /// component type name. The end section uses the selectable grid instead.
        /// </summary>
        private void AddLibraryReadOnlyItems(Component panelComponent) {
            if (_librarySection.ActiveSection == "dead") {
                AddLibraryComponentItems(panelComponent, "LibraryDeadItemPanel");
                return;
            }
            if (_librarySection.ActiveSection == "achievement") {
                AddLibraryComponentItems(panelComponent, "LibraryAchievementItemPanel");
                return;
            }
            if (_librarySection.ActiveSection == "legend") {
                AddLibraryComponentItems(panelComponent, "LoadLegendSlotPanel");
            }
        }

        /// <summary>
        /// Matches the short type name, searches active objects only, and skips components whose
        /// built label is empty.
        /// </summary>
        private void AddLibraryComponentItems(Component panelComponent, string typeName) {
            Component[] components = panelComponent.GetComponentsInChildren<Component>(false);
            for (int i = 0; i < components.Length; i++) {
                Component component = components[i];
                Type type = component != null ? component.GetType() : null;
                if (type == null || type.Name != typeName) {
                    continue;
                }
                string label = BuildReadOnlyLabel(component, typeName);
                if (label.Length == 0) {
                    continue;
                }
                _libraryReadOnlyItems.Add(new LibraryReadOnlyItem(component.gameObject, label));
            }
        }

        /// <summary>
        /// Legend slots get a prefix with the slot number zero-padded to three digits, so slot 5
        /// gives the prefix plus 005; a non-positive slot uses the prefix alone. When the UI text
        /// is empty or is only the slot number, a suffix is added unless HasSaveData is true.
        /// Achievement entries are labelled by whether their data count is above zero. Other types
        /// use the UI text.
        /// </summary>
        private string BuildReadOnlyLabel(Component component, string typeName) {
            if (component == null || component.gameObject == null) {
                return string.Empty;
            }
            string label = UiTextReader.GetLabel(component.gameObject);
            if (typeName == "LoadLegendSlotPanel") {
                int slot = ReadIntField(component, "_slot");
                string slotLabel = slot > 0 ? "传奇" + slot.ToString("000") : "传奇";
                if (label.Length == 0 || label == slot.ToString()) {
                    object hasSaveData = GetPropertyValue(component, "HasSaveData");
                    bool hasData = hasSaveData is bool && (bool)hasSaveData;
                    return hasData ? slotLabel : slotLabel + " 无记载";
                }
                return AnnouncementText.JoinDistinct(slotLabel, label);
            }
            if (typeName == "LibraryAchievementItemPanel") {
                return LibraryPanelText.ItemState("achievement", label, LibraryItemHasCount(component));
            }
            return label;
        }

        /// <summary>
        /// For end-section grid items, finds the nearest LibraryEndItemPanel on the item or its
        /// parents and rewrites the stored label with that entry's state. An empty result keeps the
        /// old label.
        /// </summary>
        private void ApplyLibrarySelectableStateLabel(Selectable selectable) {
            if (_librarySection.ActiveSection != "end" || selectable == null || selectable.gameObject == null) {
                return;
            }
            Component panel = FindRelatedComponentByTypeName(
                selectable.gameObject,
                "Mortal.Core.LibraryEndItemPanel");
            if (panel == null) {
                return;
            }
            string label = string.Empty;
            _labels.TryGetValue(selectable, out label);
            label = LibraryPanelText.ItemState("end", label, LibraryItemHasCount(panel));
            if (label.Length > 0) {
                _labels[selectable] = label;
            }
        }

        /// <summary>
        /// Sets the focused section from marker substrings in the button label. A label without any
        /// marker leaves the focused section unchanged.
        /// </summary>
        private void UpdateLibrarySection(Selectable selectable) {
            string label = selectable != null ? UiTextReader.GetLabel(selectable.gameObject) : string.Empty;
            if (label.IndexOf("汗青", StringComparison.Ordinal) >= 0) {
                _librarySection.Focus("end");
            } else if (label.IndexOf("生死", StringComparison.Ordinal) >= 0) {
                _librarySection.Focus("dead");
            } else if (label.IndexOf("风云", StringComparison.Ordinal) >= 0) {
                _librarySection.Focus("achievement");
            } else if (label.IndexOf("活侠", StringComparison.Ordinal) >= 0) {
                _librarySection.Focus("legend");
            }
        }

        /// <summary>
        /// Compares after cleaning, so padding around the symbol still matches. The CloseButton
        /// prefix check ignores case, so an object name like closebutton_1 also matches.
        /// </summary>
        private static bool LooksLikeCloseButton(string label) {
            label = AccessibleText.Clean(label);
            return label == "X" || label == "×" || label == "关闭" || label.StartsWith("CloseButton", StringComparison.OrdinalIgnoreCase);
        }

        private static bool LooksLikeNonContentLibraryLabel(string label) {
            label = AccessibleText.Clean(label);
            return label.IndexOf("Scrollbar", StringComparison.OrdinalIgnoreCase) >= 0
                || label.IndexOf("Scroll", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Null counts as ignored. Scrollbars are excluded by type, and by object name in any
        /// letter case.
        /// </summary>
        private static bool IsIgnoredLibrarySelectable(Selectable selectable) {
            if (selectable == null) {
                return true;
            }
            if (selectable is Scrollbar) {
                return true;
            }
            string objectName = selectable.gameObject != null ? AccessibleText.Clean(selectable.gameObject.name) : string.Empty;
            return LooksLikeCloseButton(objectName)
                || objectName.IndexOf("scrollbar", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Sorts by world-space center through MenuOrdering, passing the labels along with the
        /// positions.
        /// </summary>
        private static int CompareByPosition(Selectable left, Selectable right) {
            Vector2 leftCenter = GetCenter(left.transform as RectTransform);
            Vector2 rightCenter = GetCenter(right.transform as RectTransform);
            return MenuOrdering.CompareByPosition(
                leftCenter.x,
                leftCenter.y,
                UiTextReader.GetLabel(left.gameObject),
                rightCenter.x,
                rightCenter.y,
                UiTextReader.GetLabel(right.gameObject));
        }

        /// <summary>
        /// Leading numbers decide first, so entries starting with 3 and 12 sort numerically rather
        /// than as text. Equal or missing numbers fall back to screen position.
        /// </summary>
        private static int CompareReadOnlyItems(LibraryReadOnlyItem left, LibraryReadOnlyItem right) {
            int leftNumber;
            int rightNumber;
            if (TryParseLeadingNumber(left.Label, out leftNumber)
                && TryParseLeadingNumber(right.Label, out rightNumber)
                && leftNumber != rightNumber) {
                return leftNumber.CompareTo(rightNumber);
            }
            Vector2 leftCenter = GetCenter(left.GameObject.transform as RectTransform);
            Vector2 rightCenter = GetCenter(right.GameObject.transform as RectTransform);
            return MenuOrdering.CompareByPosition(
                leftCenter.x,
                leftCenter.y,
                left.Label,
                rightCenter.x,
                rightCenter.y,
                right.Label);
        }

        /// <summary>
        /// Skips leading whitespace and reads a run of digits, so ' 07 entry' gives 7. With no
        /// leading digit, the whole label goes to NumberedGridNavigator.TryParseNumber. A digit run
        /// too large for int fails int.TryParse.
        /// </summary>
        private static bool TryParseLeadingNumber(string label, out int number) {
            number = -1;
            label = AccessibleText.Clean(label);
            int start = 0;
            while (start < label.Length && char.IsWhiteSpace(label[start])) {
                start += 1;
            }
            int end = start;
            while (end < label.Length && char.IsDigit(label[end])) {
                end += 1;
            }
            return end == start
                ? NumberedGridNavigator.TryParseNumber(label, out number)
                : int.TryParse(label.Substring(start, end - start), out number);
        }

        /// <summary>
        /// Unity orders world corners bottom-left, top-left, top-right, bottom-right, so the
        /// midpoint of corners 0 and 2 is the center. A missing RectTransform gives the zero
        /// vector.
        /// </summary>
        private static Vector2 GetCenter(RectTransform rectTransform) {
            if (rectTransform == null) {
                return Vector2.zero;
            }
            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            Vector3 center = (corners[0] + corners[2]) * 0.5f;
            return new Vector2(center.x, center.y);
        }

        /// <summary>
        /// True when the component's _data has a Count above zero. Missing data or a missing count
        /// counts as zero.
        /// </summary>
        private static bool LibraryItemHasCount(Component component) {
            object data = GetFieldValue(component, "_data");
            int count = ToInt(GetPropertyValue(data, "Count"), 0);
            return count > 0;
        }

        /// <summary>
        /// Sections that have a progress counter; legend has none.
        /// </summary>
        private static bool HasLibraryProgress(string section) {
            return section == "end" || section == "dead" || section == "achievement";
        }

        private static string ReadTextObject(object value) {
            Text text = value as Text;
            return text != null ? AccessibleText.Clean(text.text) : string.Empty;
        }

        private static object GetLibraryCollection(string propertyName) {
            object librarySystem = GetLibrarySystem();
            return GetPropertyValue(librarySystem, propertyName);
        }

        /// <summary>
        /// Resolves the LibrarySystem singleton through its static Instance property. Returns null
        /// when the type or the property is missing.
        /// </summary>
        private static object GetLibrarySystem() {
            Type librarySystemType = FindType("Mortal.Core.LibrarySystem");
            return GetPropertyValue(librarySystemType, "Instance");
        }

        /// <summary>
        /// Returns -1 to tell a missing or non-collection value apart from an empty collection,
        /// which gives 0.
        /// </summary>
        private static int CollectionCount(object value) {
            ICollection collection = value as ICollection;
            return collection != null ? collection.Count : -1;
        }

        /// <summary>
        /// Convert.ToInt32 handles boxed numbers and numeric strings. Anything it rejects,
        /// including overflow, returns the fallback.
        /// </summary>
        private static int ToInt(object value, int fallback) {
            if (value == null) return fallback;
            try {
                return Convert.ToInt32(value);
            } catch {
                return fallback;
            }
        }

        /// <summary>
        /// Searches the object and then its parents, inactive components included, and returns the
        /// first whose full or short type name matches.
        /// </summary>
        private static Component FindRelatedComponentByTypeName(GameObject gameObject, string fullTypeName) {
            if (gameObject == null) {
                return null;
            }
            Component[] candidates = gameObject.GetComponentsInParent<Component>(true);
            for (int i = 0; i < candidates.Length; i++) {
                Component candidate = candidates[i];
                Type type = candidate != null ? candidate.GetType() : null;
                if (type != null
                    && (type.FullName == fullTypeName || type.Name == fullTypeName)) {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Same matching as FindRelatedComponentByTypeName, but over the object and all its
        /// descendants, inactive ones included.
        /// </summary>
        private static Component FindChildComponentByTypeName(GameObject gameObject, string fullTypeName) {
            if (gameObject == null) {
                return null;
            }
            Component[] candidates = gameObject.GetComponentsInChildren<Component>(true);
            for (int i = 0; i < candidates.Length; i++) {
                Component candidate = candidates[i];
                Type type = candidate != null ? candidate.GetType() : null;
                if (type != null
                    && (type.FullName == fullTypeName || type.Name == fullTypeName)) {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks from the runtime type up through its base types and calls the first method with
        /// the given name and parameter count, whatever the parameter types. A null instance, no
        /// match, or an exception inside the call returns null, which callers treat as unavailable.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] arguments) {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null) {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                for (int i = 0; i < methods.Length; i++) {
                    MethodInfo method = methods[i];
                    if (method.Name != methodName || method.GetParameters().Length != arguments.Length) {
                        continue;
                    }
                    try {
                        return method.Invoke(instance, arguments);
                    } catch {
                        return null;
                    }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Searches every loaded assembly, because game types are looked up by name here. Returns
        /// null when no assembly defines the type.
        /// </summary>
        private static Type FindType(string fullTypeName) {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++) {
                Type type = assemblies[i].GetType(fullTypeName, false);
                if (type != null) {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Formats Unity objects as name#instanceId for diagnostic logs; a null value gives
        /// &lt;null&gt;.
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
        /// Cleans the text and cuts it to its first 80 characters for log lines.
        /// </summary>
        private static string Preview(string text) {
            string cleaned = AccessibleText.Clean(text);
            return cleaned.Length > 80 ? cleaned.Substring(0, 80) : cleaned;
        }

        private static void Log(string message) {
            AccessibilityRuntime.WriteDiagnostic("AccessibilityPanelNavigator " + message);
        }

        /// <summary>
        /// Walks base types because GetField with these flags does not return private fields
        /// declared on a base class. Returns null when the instance is null or no level has the
        /// field.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName) {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null) {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return field.GetValue(instance);
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Returns -1 when the field is missing or is not an int.
        /// </summary>
        private static int ReadIntField(object instance, string fieldName) {
            object value = GetFieldValue(instance, fieldName);
            return value is int ? (int)value : -1;
        }

        /// <summary>
        /// Accepts either an object or a Type; a Type means a static read with no target, as used
        /// for the Instance singletons. Each level of the hierarchy is tried for an instance
        /// property first, then a static one. A getter that throws, or an instance property read
        /// through a Type, yields null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName) {
            Type type = instance as Type;
            object target = null;
            if (type == null) {
                type = instance != null ? instance.GetType() : null;
                target = instance;
            }
            while (type != null) {
                const BindingFlags instanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                PropertyInfo property = type.GetProperty(propertyName, instanceFlags);
                if (property == null) {
                    property = type.GetProperty(
                        propertyName,
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                }
                if (property != null) {
                    try {
                        return property.GetValue(target, null);
                    } catch {
                        return null;
                    }
                }
                type = type.BaseType;
            }
            return null;
        }
    }
}
