/*
 * Drives keyboard navigation and spoken announcements for two game panels that it reaches only
 * through reflection: a system settings panel and a library panel. Initialize binds a panel and
 * rebuilds the item lists, and Tick then reads arrow, Space and H keys once per call and
 * dispatches on the panel's full type name. The settings panel is a flat vertical list whose left
 * and right keys change the focused toggle, dropdown or slider. The library panel has a backup
 * dialog that takes over input while it has entries, a left column of section buttons, and a right
 * region. In the "end" section the right region is a grid of selectables, and in the other
 * sections it is a list of read-only entries. The item lists are rebuilt from the live UI on most
 * key presses, and the reflection helpers at the bottom return null, -1 or an empty string when a
 * member is missing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Tick is not a Unity message name, so navigation runs only when some other code calls it;
    /// Initialize must be called first, because Tick does nothing while _panel is null.
    /// </summary>
    public sealed class AccessibilityPanelNavigator : MonoBehaviour
    {
        /// <summary>
        /// Every usable selectable of the current panel, sorted by position; _index points into
        /// this list, and the left and right lists below are subsets of it.
        /// </summary>
        private readonly List<Selectable> _items = new List<Selectable>();
        private readonly List<Selectable> _leftItems = new List<Selectable>();
        private readonly List<Selectable> _rightItems = new List<Selectable>();
        /// <summary>
        /// Entries for the library sections other than "end", which have no selectable of their own
        /// to focus; they are stepped through with _readOnlyIndex and never change _index.
        /// </summary>
        private readonly List<LibraryReadOnlyItem> _libraryReadOnlyItems = new List<LibraryReadOnlyItem>();
        /// <summary>
        /// Entries of the open backup dialog: the dialog's own label first when it has one, then
        /// each visible button.
        /// </summary>
        private readonly List<LibraryReadOnlyItem> _libraryDialogItems = new List<LibraryReadOnlyItem>();
        /// <summary>
        /// Spoken label for each selectable, taken from a setting's fixed label, a state-augmented
        /// library label or the live UI text.
        /// </summary>
        private readonly Dictionary<Selectable, string> _labels = new Dictionary<Selectable, string>();

        /// <summary>
        /// A value of -1 means nothing has been chosen yet, so the first move lands on index 0
        /// instead of stepping from a position.
        /// </summary>
        private int _index = -1;
        private int _readOnlyIndex = -1;
        private int _dialogIndex = -1;
        /// <summary>
        /// The number parsed from the last focused numbered grid item. Grid moves resume from this
        /// number because a rebuild can reorder the lists under _index; only values above zero are
        /// used.
        /// </summary>
        private int _lastRightNumber = -1;
        private object _panel;
        private string _panelTypeName;
        private bool _libraryRightRegion;
        /// <summary>
        /// _libraryDialogWasOpen marks the first call on which the dialog has entries.
        /// _libraryDialogSawClosed keeps the dialog from being driven until it has been seen closed
        /// at least once since Initialize.
        /// </summary>
        private bool _libraryDialogWasOpen;
        private bool _libraryDialogSawClosed;
        private readonly RuntimeRefreshGate _dialogRefreshGate = new RuntimeRefreshGate();
        /// <summary>
        /// Keeps a focused section, which moves with the left column, and an active section, which
        /// changes only on Space; both start as "end".
        /// </summary>
        private readonly LibrarySectionState _librarySection = new LibrarySectionState("end");

        /// <summary>
        /// Resets the dialog and section state for a new panel. _index, _readOnlyIndex,
        /// _lastRightNumber and _libraryRightRegion are left alone here and are only clamped by
        /// RefreshItems.
        /// </summary>
        public void Initialize(object panel)
        {
            _panel = panel;
            _panelTypeName = panel != null ? panel.GetType().FullName : string.Empty;
            _libraryDialogWasOpen = false;
            _libraryDialogSawClosed = false;
            _dialogIndex = -1;
            _dialogRefreshGate.Reset();
            _librarySection.Reset("end");
            // The panel's own navigator is switched off before the first rebuild, so only this
            // class reacts to the keys from the start.
            DisableNativeLibraryNavigation();
            RefreshItems();
        }

        /// <summary>
        /// Panel types other than the two matched here get no handling at all.
        /// </summary>
        public void Tick()
        {
            if (_panel == null)
            {
                return;
            }

            if (_panelTypeName == "Mortal.Core.SystemSettingPanel")
            {
                UpdateSettingsPanel();
                return;
            }

            if (_panelTypeName == "Mortal.Core.LibraryPanel")
            {
                // When the dialog has entries it owns the keys for this call, and the section
                // navigation below is skipped.
                if (UpdateLibraryDialogPanel())
                {
                    return;
                }

                UpdateSelectablePanel();
            }
        }

        /// <summary>
        /// Returns true while the dialog has entries. On the first call after the dialog appears,
        /// with no arrow pressed, the first entry is announced. If an arrow is pressed on that same
        /// call, MoveDialogItem starts from -1, so it also lands on entry 0.
        /// </summary>
        private bool UpdateLibraryDialogPanel()
        {
            // The dialog entries are rebuilt only when the gate returns true for this panel id and
            // the current signature, not on every call.
            if (_dialogRefreshGate.ShouldRefresh(PanelId(_panel), BuildDialogSignature()))
            {
                RefreshDialogItems();
            }

            // No entries means the dialog is closed. Recording that here is what later allows an
            // opened dialog to be navigated.
            if (_libraryDialogItems.Count == 0)
            {
                _dialogIndex = -1;
                _libraryDialogWasOpen = false;
                _libraryDialogSawClosed = true;
                return false;
            }

            bool openedNow = !_libraryDialogWasOpen;
            _libraryDialogWasOpen = true;
            // A dialog that was already open when this panel was initialized still blocks the
            // library keys, but it gets no announcements or moves.
            if (!_libraryDialogSawClosed)
            {
                return true;
            }

            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.LeftArrow))
            {
                MoveDialogItem(-1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                MoveDialogItem(1);
                return true;
            }

            if (openedNow || _dialogIndex < 0)
            {
                _dialogIndex = 0;
                AnnounceDialogItem();
            }

            return true;
        }

        /// <summary>
        /// Builds a string that changes when the backup panel object, its active state or its child
        /// count changes, for example "backup:1234:active=True:children=3". "missing" stands for no
        /// panel at all.
        /// </summary>
        private string BuildDialogSignature()
        {
            GameObject backupPanel = GetFieldValue(_panel, "_backupPanel") as GameObject;
            if (backupPanel == null)
            {
                return "missing";
            }

            return "backup:" +
                   backupPanel.GetInstanceID() + ":" +
                   "active=" + backupPanel.activeInHierarchy + ":" +
                   "children=" + backupPanel.transform.childCount;
        }

        /// <summary>
        /// Uses the panel's GameObject instance id as the key for the refresh gate and for fate
        /// announcements, and 0 when the panel is not a Component.
        /// </summary>
        private static int PanelId(object panel)
        {
            Component component = panel as Component;
            if (component != null && component.gameObject != null)
            {
                return component.gameObject.GetInstanceID();
            }

            return 0;
        }

        /// <summary>
        /// Handles one key per call; if several arrows are pressed together, the earlier branch
        /// wins.
        /// </summary>
        private void UpdateSettingsPanel()
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                MoveLinear(-1);
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                MoveLinear(1);
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                AdjustCurrent(-1);
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                AdjustCurrent(1);
            }
        }

        /// <summary>
        /// H is checked first and ends the call. Up and down go to the right-region handlers only
        /// while focus is in the right region.
        /// </summary>
        private void UpdateSelectablePanel()
        {
            if (Input.GetKeyDown(KeyCode.H))
            {
                AnnounceLibraryFatePoints();
                return;
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                if (_libraryRightRegion)
                {
                    MoveLibraryRightVertical(-1);
                }
                else
                {
                    MoveLibraryRegion(-1);
                }
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                if (_libraryRightRegion)
                {
                    MoveLibraryRightVertical(1);
                }
                else
                {
                    MoveLibraryRegion(1);
                }
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                MoveLibraryHorizontal(-1);
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                MoveLibraryHorizontal(1);
            }
            else if (Input.GetKeyDown(KeyCode.Space))
            {
                SubmitLibrarySelection();
            }
        }

        /// <summary>
        /// Steps through all items with clamping and no wrap-around. With 3 items at index 2, Down
        /// keeps index 2 and announces the same item again.
        /// </summary>
        private void MoveLinear(int direction)
        {
            RefreshItems();
            if (_items.Count == 0)
            {
                return;
            }

            if (_index < 0)
            {
                _index = 0;
            }
            else
            {
                _index += direction;
                if (_index < 0)
                {
                    _index = 0;
                }
                else if (_index >= _items.Count)
                {
                    _index = _items.Count - 1;
                }
            }

            SelectAndAnnounce(_items[_index]);
        }

        /// <summary>
        /// Rebuilds the lists, then sends a left-column move to MoveLibraryLeftRegion. Otherwise it
        /// steps a clamped index through _rightItems, or through all items when that list is empty.
        /// </summary>
        private void MoveLibraryRegion(int direction)
        {
            RefreshItems();
            if (!_libraryRightRegion)
            {
                MoveLibraryLeftRegion(direction);
                return;
            }

            List<Selectable> candidates = _libraryRightRegion ? _rightItems : _leftItems;
            if (candidates.Count == 0)
            {
                candidates = _items;
            }

            if (candidates.Count == 0)
            {
                return;
            }

            // If the current item is missing from the candidates, the move starts at the first
            // candidate instead of stepping.
            Selectable current = _index >= 0 && _index < _items.Count ? _items[_index] : null;
            int currentCandidateIndex = current != null ? candidates.IndexOf(current) : -1;
            if (currentCandidateIndex < 0)
            {
                currentCandidateIndex = 0;
            }
            else
            {
                currentCandidateIndex += direction;
                if (currentCandidateIndex < 0)
                {
                    currentCandidateIndex = 0;
                }
                else if (currentCandidateIndex >= candidates.Count)
                {
                    currentCandidateIndex = candidates.Count - 1;
                }
            }

            Selectable target = candidates[currentCandidateIndex];
            _index = _items.IndexOf(target);

            if (!_libraryRightRegion)
            {
                UpdateLibrarySection(target);
                _readOnlyIndex = -1;
                _lastRightNumber = -1;
            }

            SelectAndAnnounce(target);
        }

        /// <summary>
        /// The current row comes from the button that matches the focused section, not from _index.
        /// Because of that, the position survives rebuilds that reorder _items. Moving only changes
        /// the focused section, and it clears the read-only and grid positions so the right region
        /// starts fresh next time.
        /// </summary>
        private void MoveLibraryLeftRegion(int direction)
        {
            if (_leftItems.Count == 0)
            {
                return;
            }

            Selectable focusedLeft = FindFocusedLibraryLeftItem();
            int currentLeftIndex = focusedLeft != null ? _leftItems.IndexOf(focusedLeft) : -1;
            if (currentLeftIndex < 0)
            {
                currentLeftIndex = 0;
            }
            else
            {
                currentLeftIndex += direction;
                if (currentLeftIndex < 0)
                {
                    currentLeftIndex = 0;
                }
                else if (currentLeftIndex >= _leftItems.Count)
                {
                    currentLeftIndex = _leftItems.Count - 1;
                }
            }

            Selectable target = _leftItems[currentLeftIndex];
            _libraryRightRegion = false;
            _index = _items.IndexOf(target);
            UpdateLibrarySection(target);
            _readOnlyIndex = -1;
            _lastRightNumber = -1;
            SelectAndAnnounce(target);
        }

        /// <summary>
        /// Left-column behaviour: Right enters the right region, and only when the focused section
        /// is also the active one, so the right side matches the highlighted button. Left does
        /// nothing there.
        /// </summary>
        private void MoveLibraryHorizontal(int direction)
        {
            RefreshItems();
            if (_items.Count == 0)
            {
                return;
            }

            Selectable current = _index >= 0 && _index < _items.Count ? _items[_index] : null;

            if (!_libraryRightRegion)
            {
                if (_librarySection.FocusedSection != _librarySection.ActiveSection)
                {
                    return;
                }

                // In the "end" section Right lands on the item with the smallest grid number, or
                // else on the first sorted right item, and announces it with the section progress
                // as a prefix.
                if (direction > 0 && _librarySection.ActiveSection == "end" && _rightItems.Count > 0)
                {
                    _libraryRightRegion = true;
                    Selectable target = FindFirstNumberedRightItem() ?? _rightItems[0];
                    _index = _items.IndexOf(target);
                    _lastRightNumber = TryGetNumber(target);
                    SelectAndAnnounce(target, true, true);
                    return;
                }

                // In the other sections Right lands on the first read-only entry. The progress
                // prefix is added only for sections that have progress, so "legend" gets none.
                if (direction > 0 && _librarySection.ActiveSection != "end" && _libraryReadOnlyItems.Count > 0)
                {
                    _libraryRightRegion = true;
                    _readOnlyIndex = 0;
                    AnnounceReadOnlyItem(HasLibraryProgress(_librarySection.ActiveSection));
                    return;
                }
                return;
            }

            // Outside "end" the right region is the read-only list, so only Left does anything
            // here. current is still the last focused selectable, because read-only moves do not
            // change _index.
            if (_librarySection.ActiveSection != "end")
            {
                if (direction < 0 && _leftItems.Count > 0)
                {
                    _libraryRightRegion = false;
                    Selectable target = FindNearestByY(current, _leftItems) ?? FindCurrentLibraryLeftItem() ?? _leftItems[0];
                    _index = _items.IndexOf(target);
                    SelectAndAnnounce(target);
                }
                return;
            }

            // In "end", Left or Right first tries a grid step. Only when no step is possible and
            // the direction is Left does focus return to the nearest left button.
            Selectable next = MoveRightRegionByGrid(current, direction, true);
            if (next != null && next != current)
            {
                _index = _items.IndexOf(next);
                _lastRightNumber = TryGetNumber(next);
                SelectAndAnnounce(next);
                return;
            }

            if (direction < 0 && _leftItems.Count > 0)
            {
                _libraryRightRegion = false;
                _lastRightNumber = -1;
                Selectable target = FindNearestByY(current, _leftItems) ?? _leftItems[0];
                _index = _items.IndexOf(target);
                SelectAndAnnounce(target);
            }
        }

        /// <summary>
        /// Handles an up or down step inside the "end" grid. If no other item is reachable, nothing
        /// is announced.
        /// </summary>
        private void MoveLibraryRightGridVertical(int direction)
        {
            RefreshItems();
            if (_rightItems.Count == 0)
            {
                return;
            }

            Selectable current = _index >= 0 && _index < _items.Count ? _items[_index] : null;
            Selectable next = MoveRightRegionByGrid(current, direction, false);
            if (next != null && next != current)
            {
                _index = _items.IndexOf(next);
                _lastRightNumber = TryGetNumber(next);
                SelectAndAnnounce(next);
            }
        }

        private void MoveLibraryRightVertical(int direction)
        {
            if (_librarySection.ActiveSection != "end")
            {
                MoveReadOnlyItem(direction);
                return;
            }

            MoveLibraryRightGridVertical(direction);
        }

        /// <summary>
        /// Clamped step through the read-only entries. The first press after entering starts at
        /// entry 0, because entering sets _readOnlyIndex to 0 and a left-column move resets it to
        /// -1.
        /// </summary>
        private void MoveReadOnlyItem(int direction)
        {
            RefreshItems();
            if (_libraryReadOnlyItems.Count == 0)
            {
                return;
            }

            if (_readOnlyIndex < 0)
            {
                _readOnlyIndex = 0;
            }
            else
            {
                _readOnlyIndex += direction;
                if (_readOnlyIndex < 0)
                {
                    _readOnlyIndex = 0;
                }
                else if (_readOnlyIndex >= _libraryReadOnlyItems.Count)
                {
                    _readOnlyIndex = _libraryReadOnlyItems.Count - 1;
                }
            }

            AnnounceReadOnlyItem();
        }

        private void AnnounceReadOnlyItem()
        {
            AnnounceReadOnlyItem(false);
        }

        /// <summary>
        /// The progress prefix is requested only when the region is entered, so later up and down
        /// moves speak the entry alone.
        /// </summary>
        private void AnnounceReadOnlyItem(bool includeProgress)
        {
            if (_readOnlyIndex < 0 || _readOnlyIndex >= _libraryReadOnlyItems.Count)
            {
                return;
            }

            LibraryReadOnlyItem item = _libraryReadOnlyItems[_readOnlyIndex];
            string text = item.Label;
            if (includeProgress)
            {
                string progress = BuildLibraryProgressAnnouncement(_librarySection.ActiveSection);
                text = LibraryPanelText.Entry(progress, text);
                Log("EnterLibraryReadOnly section=" + _librarySection.ActiveSection + " progress=" + Preview(progress) + " index=" + _readOnlyIndex + " item=" + Preview(item.Label));
            }
            AccessibilityRuntime.NotifySelection(item.GameObject, text, false);
        }

        private void MoveDialogItem(int direction)
        {
            if (_libraryDialogItems.Count == 0)
            {
                return;
            }

            if (_dialogIndex < 0)
            {
                _dialogIndex = 0;
            }
            else
            {
                _dialogIndex += direction;
                if (_dialogIndex < 0)
                {
                    _dialogIndex = 0;
                }
                else if (_dialogIndex >= _libraryDialogItems.Count)
                {
                    _dialogIndex = _libraryDialogItems.Count - 1;
                }
            }

            AnnounceDialogItem();
        }

        /// <summary>
        /// Also moves Unity focus to the entry when its object has an active, interactable
        /// Selectable. The dialog's label entry usually has none, so it is only announced.
        /// </summary>
        private void AnnounceDialogItem()
        {
            if (_dialogIndex < 0 || _dialogIndex >= _libraryDialogItems.Count)
            {
                return;
            }

            LibraryReadOnlyItem item = _libraryDialogItems[_dialogIndex];
            Selectable selectable = item.GameObject != null ? item.GameObject.GetComponent<Selectable>() : null;
            if (selectable != null && selectable.IsActive() && selectable.IsInteractable())
            {
                selectable.Select();
            }

            AccessibilityRuntime.NotifySelection(item.GameObject, item.Label, false);
        }

        /// <summary>
        /// If at least two right items carry a parseable number, movement goes by those numbers;
        /// otherwise it goes by the world-space centres of all right items. Either way the result
        /// is the target selectable, or null when there is no move.
        /// </summary>
        private Selectable MoveRightRegionByGrid(Selectable current, int direction, bool horizontal)
        {
            if (_rightItems.Count == 0)
            {
                return null;
            }

            List<NumberedGridItem> numbered = new List<NumberedGridItem>();
            for (int i = 0; i < _rightItems.Count; i++)
            {
                string label = UiTextReader.GetLabel(_rightItems[i].gameObject);
                int number;
                if (NumberedGridNavigator.TryParseNumber(label, out number))
                {
                    numbered.Add(new NumberedGridItem(i, number));
                }
            }

            // This is -1 when current is not a right item, for example right after coming from the
            // left column.
            int currentIndex = current != null ? _rightItems.IndexOf(current) : -1;
            if (numbered.Count >= 2)
            {
                // A remembered number overrides _index. If _lastRightNumber is 5 and the item
                // labelled 5 sits at _rightItems index 3, the step starts from index 3 even when
                // _index refers to something else.
                if (_lastRightNumber > 0)
                {
                    for (int i = 0; i < numbered.Count; i++)
                    {
                        if (numbered[i].Number == _lastRightNumber)
                        {
                            currentIndex = numbered[i].Index;
                            break;
                        }
                    }
                }

                // In numbered mode there is no start position to guess from, so no move is made.
                if (currentIndex < 0)
                {
                    return null;
                }

                int numberedTargetIndex = NumberedGridNavigator.Move(numbered, currentIndex, direction, horizontal);
                if (numberedTargetIndex >= 0 && numberedTargetIndex < _rightItems.Count)
                {
                    return _rightItems[numberedTargetIndex];
                }

                return null;
            }

            List<GridPoint> grid = new List<GridPoint>();
            for (int i = 0; i < _rightItems.Count; i++)
            {
                Vector2 center = GetCenter(_rightItems[i].transform as RectTransform);
                grid.Add(new GridPoint(i, center.x, center.y));
            }

            int targetIndex = GridNavigator.Move(grid, currentIndex, direction, horizontal);
            if (targetIndex < 0 || targetIndex >= _rightItems.Count)
            {
                return null;
            }

            return _rightItems[targetIndex];
        }

        /// <summary>
        /// Picks the right item with the lowest parsed number. On a tie it keeps the earlier item
        /// in sorted order, and it returns null when no label has a number.
        /// </summary>
        private Selectable FindFirstNumberedRightItem()
        {
            Selectable result = null;
            int bestNumber = int.MaxValue;
            for (int i = 0; i < _rightItems.Count; i++)
            {
                int number;
                if (!NumberedGridNavigator.TryParseNumber(UiTextReader.GetLabel(_rightItems[i].gameObject), out number))
                {
                    continue;
                }

                if (number < bestNumber)
                {
                    bestNumber = number;
                    result = _rightItems[i];
                }
            }

            return result;
        }

        /// <summary>
        /// Returns -1 for null or for an unnumbered label. Callers store the result in
        /// _lastRightNumber, which is only consulted when it is above zero.
        /// </summary>
        private static int TryGetNumber(Selectable selectable)
        {
            if (selectable == null)
            {
                return -1;
            }

            int number;
            if (NumberedGridNavigator.TryParseNumber(UiTextReader.GetLabel(selectable.gameObject), out number))
            {
                return number;
            }

            return -1;
        }

        /// <summary>
        /// Compares only vertical distance between centres, and the first candidate wins a tie. A
        /// null current gives the first candidate.
        /// </summary>
        private static Selectable FindNearestByY(Selectable current, List<Selectable> candidates)
        {
            if (candidates == null || candidates.Count == 0)
            {
                return null;
            }

            if (current == null)
            {
                return candidates[0];
            }

            Vector2 currentCenter = GetCenter(current.transform as RectTransform);
            Selectable best = null;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < candidates.Count; i++)
            {
                Vector2 center = GetCenter(candidates[i].transform as RectTransform);
                float distance = Math.Abs(center.y - currentCenter.y);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = candidates[i];
                }
            }

            return best;
        }

        /// <summary>
        /// Applies Left or Right to the item at _index, treating -1 as the first item. Item types
        /// other than the three handled here, such as buttons, are left unchanged and are not
        /// announced.
        /// </summary>
        private void AdjustCurrent(int direction)
        {
            RefreshItems();
            if (_items.Count == 0)
            {
                return;
            }

            if (_index < 0)
            {
                _index = 0;
            }

            Selectable selectable = _items[_index];
            if (selectable == null)
            {
                return;
            }

            Toggle toggle = selectable as Toggle;
            if (toggle != null)
            {
                // A toggle flips whichever direction is pressed.
                toggle.isOn = !toggle.isOn;
                SelectAndAnnounce(toggle);
                return;
            }

            Dropdown dropdown = selectable as Dropdown;
            if (dropdown != null && dropdown.options != null && dropdown.options.Count > 0)
            {
                // The dropdown value is clamped, not wrapped. At option 0, Left stays at 0.
                int next = dropdown.value + direction;
                if (next < 0)
                {
                    next = 0;
                }
                else if (next >= dropdown.options.Count)
                {
                    next = dropdown.options.Count - 1;
                }

                dropdown.value = next;
                dropdown.RefreshShownValue();
                SelectAndAnnounce(dropdown);
                return;
            }

            Slider slider = selectable as Slider;
            if (slider != null)
            {
                // The step is one twentieth of the slider range, with a floor of 0.01. A 0 to 1
                // slider moves by 0.05, so 20 presses cover the whole range.
                float step = Math.Max((slider.maxValue - slider.minValue) / 20f, 0.01f);
                slider.value = Mathf.Clamp(slider.value + direction * step, slider.minValue, slider.maxValue);
                SelectAndAnnounce(slider);
            }
        }

        private void SelectAndAnnounce(Selectable selectable)
        {
            SelectAndAnnounce(selectable, true);
        }

        private void SelectAndAnnounce(Selectable selectable, bool changeUnityFocus)
        {
            SelectAndAnnounce(selectable, changeUnityFocus, false);
        }

        /// <summary>
        /// The label comes from _labels first and from the live UI text when the stored label is
        /// empty. The progress prefix applies only on the library panel and only when asked for.
        /// </summary>
        private void SelectAndAnnounce(Selectable selectable, bool changeUnityFocus, bool includeLibraryProgress)
        {
            if (selectable == null)
            {
                return;
            }

            if (changeUnityFocus)
            {
                selectable.Select();
            }

            string label;
            if (!_labels.TryGetValue(selectable, out label) || label == null)
            {
                label = string.Empty;
            }

            if (label.Length == 0 && selectable.gameObject != null)
            {
                label = UiTextReader.GetLabel(selectable.gameObject);
            }

            if (includeLibraryProgress && _panelTypeName == "Mortal.Core.LibraryPanel")
            {
                string progress = BuildLibraryProgressAnnouncement(_librarySection.ActiveSection);
                Log("EnterLibrarySelectable section=" + _librarySection.ActiveSection + " progress=" + Preview(progress) + " item=" + Preview(label) + " object=" + ObjectName(selectable));
                label = LibraryPanelText.Entry(progress, label);
            }
            AccessibilityRuntime.NotifySelection(
                selectable,
                label,
                _panelTypeName == "Mortal.Core.SystemSettingPanel");
        }

        /// <summary>
        /// Invokes onClick directly, so the handler runs even though Unity's own submit navigation
        /// has been turned off. Inactive, non-interactable and non-Button selectables are ignored.
        /// </summary>
        private void ClickLibraryLeftButton(Selectable selectable)
        {
            Button button = selectable as Button;
            if (button == null || !button.IsActive() || !button.IsInteractable())
            {
                return;
            }

            button.onClick.Invoke();
        }

        /// <summary>
        /// Space works only in the left column. The focused section is made active before the
        /// click, so the next rebuild collects the read-only entries of the section just opened.
        /// </summary>
        private void SubmitLibrarySelection()
        {
            if (_libraryRightRegion)
            {
                return;
            }

            Selectable selectable = FindFocusedLibraryLeftItem();
            if (selectable == null)
            {
                return;
            }

            _librarySection.ActivateFocused();
            _readOnlyIndex = -1;
            _lastRightNumber = -1;
            ClickLibraryLeftButton(selectable);
            SelectAndAnnounce(selectable);
        }

        /// <summary>
        /// Reads a fate point value from whichever source answers first and announces it. The key
        /// includes the current UTC ticks, so it varies from press to press.
        /// </summary>
        private void AnnounceLibraryFatePoints()
        {
            string source;
            string rawValue = ReadLibraryFatePointValue(out source);
            string text = LibraryPanelText.FatePoints(rawValue);
            Log("AnnounceFatePoints source=" + source + " value=" + Preview(rawValue) + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("library-fate:" + PanelId(_panel) + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Prefers the panel's own progress text and falls back to the library system's counts,
        /// which give text like "12/40". "achievement" only has the system source, and sections
        /// without progress return an empty string.
        /// </summary>
        private string BuildLibraryProgressAnnouncement(string section)
        {
            if (!HasLibraryProgress(section))
            {
                return string.Empty;
            }

            string raw = string.Empty;
            string source = string.Empty;
            if (section == "end")
            {
                raw = ReadTextObject(GetFieldValue(_panel, "_endProcessText"));
                source = "_endProcessText";
                if (raw.Length == 0)
                {
                    raw = ReadLibraryCollectionProgress("EndGame");
                    source = "LibrarySystem.EndGame";
                }
            }
            else if (section == "dead")
            {
                raw = ReadTextObject(GetFieldValue(_panel, "_deadProcessText"));
                source = "_deadProcessText";
                if (raw.Length == 0)
                {
                    raw = ReadLibraryCollectionProgress("Dead");
                    source = "LibrarySystem.Dead";
                }
            }
            else if (section == "achievement")
            {
                raw = ReadLibraryCollectionProgress("Achievement");
                source = "LibrarySystem.Achievement";
            }

            string text = LibraryPanelText.Progress(section, raw);
            Log("LibraryProgress section=" + section + " source=" + source + " raw=" + Preview(raw) + " text=" + Preview(text));
            return text;
        }

        /// <summary>
        /// Formats unlocked/total as text and returns an empty string when either number cannot be
        /// read. A GetAchieveCount of 3 with a List of 10 entries gives "3/10".
        /// </summary>
        private string ReadLibraryCollectionProgress(string propertyName)
        {
            object collection = GetLibraryCollection(propertyName);
            if (collection == null)
            {
                return string.Empty;
            }

            int unlocked = ToInt(InvokeMethod(collection, "GetAchieveCount"), -1);
            int total = CollectionCount(GetPropertyValue(collection, "List"));
            if (unlocked < 0 || total < 0)
            {
                return string.Empty;
            }

            return unlocked + "/" + total;
        }

        /// <summary>
        /// Tries the sources in order: the award panel's value text, sums over the award panel's
        /// arrays, sums from the save system, then a player stat. source names the one used, for
        /// the log, and stays "missing" with an empty result when all of them fail.
        /// </summary>
        private string ReadLibraryFatePointValue(out string source)
        {
            source = "missing";
            GameObject fatePanel = GetFieldValue(_panel, "_fatePanel") as GameObject;
            Component fateAwardPanel = FindChildComponentByTypeName(fatePanel, "Mortal.Core.FateAwardPanel");
            if (fateAwardPanel != null)
            {
                string directText = ReadTextObject(GetFieldValue(fateAwardPanel, "_valueText"));
                if (directText.Length > 0)
                {
                    source = "FateAwardPanel._valueText";
                    return directText;
                }

                int panelTotal = SumFateAwardPanel(fateAwardPanel);
                if (panelTotal >= 0)
                {
                    source = "FateAwardPanel.collections";
                    return panelTotal.ToString();
                }
            }

            int sum = SumLibraryFateFromSaveSystem();
            if (sum >= 0)
            {
                source = "SaveSystem.awards";
                return sum.ToString();
            }

            // Tries a second enum name when the first gives no value.
            string stat = ReadPlayerStatFinalValue("命運");
            if (stat.Length == 0)
            {
                stat = ReadPlayerStatFinalValue("命运");
            }
            if (stat.Length > 0)
            {
                source = "PlayerStatManagerData.Stats";
            }
            return stat;
        }

        /// <summary>
        /// Adds up every non-negative fate value from both arrays. Elements that fail or report
        /// below zero are skipped, so 3, -1 and 2 give 5. -1 is returned only when no element
        /// reported a value.
        /// </summary>
        private static int SumFateAwardPanel(Component fateAwardPanel)
        {
            if (fateAwardPanel == null)
            {
                return -1;
            }

            int total = 0;
            bool found = false;

            Array libraryAwards = GetFieldValue(fateAwardPanel, "_libCollection") as Array;
            if (libraryAwards != null)
            {
                for (int i = 0; i < libraryAwards.Length; i++)
                {
                    int fate = ToInt(InvokeMethod(libraryAwards.GetValue(i), "GetFatePoint"), -1);
                    if (fate >= 0)
                    {
                        total += fate;
                        found = true;
                    }
                }
            }

            Array handAwards = GetFieldValue(fateAwardPanel, "_awardData") as Array;
            if (handAwards != null)
            {
                for (int i = 0; i < handAwards.Length; i++)
                {
                    int fate = ToInt(InvokeMethod(handAwards.GetValue(i), "GetFataPoint"), -1);
                    if (fate >= 0)
                    {
                        total += fate;
                        found = true;
                    }
                }
            }

            if (!found)
            {
                return -1;
            }
            return total;
        }

        /// <summary>
        /// Adds the achievement collection's fate value to the sum over the save system's award
        /// list, and returns -1 when none of them reported a value.
        /// </summary>
        private static int SumLibraryFateFromSaveSystem()
        {
            object librarySystem = GetLibrarySystem();
            object achievement = GetPropertyValue(librarySystem, "Achievement");

            int total = 0;
            bool found = false;
            int achievementFate = ToInt(InvokeMethod(achievement, "GetFatePoint"), -1);
            if (achievementFate >= 0)
            {
                total += achievementFate;
                found = true;
            }

            Type saveSystemType = FindType("Mortal.Core.SaveSystem");
            object saveSystem = GetPropertyValue(saveSystemType, "Instance");
            Array awards = GetFieldValue(saveSystem, "_awardList") as Array;
            if (awards != null)
            {
                for (int i = 0; i < awards.Length; i++)
                {
                    int fate = ToInt(InvokeMethod(awards.GetValue(i), "GetFataPoint"), -1);
                    if (fate >= 0)
                    {
                        total += fate;
                        found = true;
                    }
                }
            }

            if (!found)
            {
                return -1;
            }
            return total;
        }

        /// <summary>
        /// Looks for a one-argument Get method on the stats object whose parameter is an enum,
        /// parses enumName into that enum, calls Get, and reads FinalValue, or Value when
        /// FinalValue is null. A failure at any step returns an empty string.
        /// </summary>
        private static string ReadPlayerStatFinalValue(string enumName)
        {
            Type statManagerType = FindType("Mortal.Core.PlayerStatManagerData");
            object instance = GetPropertyValue(statManagerType, "Instance");
            object stats = GetPropertyValue(instance, "Stats");
            if (stats == null)
            {
                return string.Empty;
            }

            MethodInfo getter = stats.GetType().GetMethod("Get", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (getter == null)
            {
                return string.Empty;
            }

            ParameterInfo[] parameters = getter.GetParameters();
            if (parameters.Length != 1 || !parameters[0].ParameterType.IsEnum)
            {
                return string.Empty;
            }

            object enumValue;
            try
            {
                enumValue = Enum.Parse(parameters[0].ParameterType, enumName);
            }
            catch
            {
                return string.Empty;
            }

            object attr;
            try
            {
                attr = getter.Invoke(stats, new object[] { enumValue });
            }
            catch
            {
                return string.Empty;
            }

            object value = GetPropertyValue(attr, "FinalValue");
            if (value == null)
            {
                value = GetPropertyValue(attr, "Value");
            }

            return value != null ? AccessibleText.Clean(value.ToString()) : string.Empty;
        }

        /// <summary>
        /// Returns the button for the section whose content is shown, which can differ from the
        /// focused button.
        /// </summary>
        private Selectable FindCurrentLibraryLeftItem()
        {
            return FindLibraryLeftItem(_librarySection.ActiveSection);
        }

        private Selectable FindFocusedLibraryLeftItem()
        {
            return FindLibraryLeftItem(_librarySection.FocusedSection);
        }

        /// <summary>
        /// Matches a button to a section by a fixed label fragment for each section. The first
        /// match in sorted order wins, and an unknown section gives null.
        /// </summary>
        private Selectable FindLibraryLeftItem(string section)
        {
            for (int i = 0; i < _leftItems.Count; i++)
            {
                string label = UiTextReader.GetLabel(_leftItems[i].gameObject);
                if ((section == "end" && label.IndexOf("汗青", StringComparison.Ordinal) >= 0) ||
                    (section == "dead" && label.IndexOf("生死", StringComparison.Ordinal) >= 0) ||
                    (section == "achievement" && label.IndexOf("风云", StringComparison.Ordinal) >= 0) ||
                    (section == "legend" && label.IndexOf("活侠", StringComparison.Ordinal) >= 0))
                {
                    return _leftItems[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Disabling the Behaviour stored in _navigateButton stops its Unity updates while this
        /// class drives the library panel.
        /// </summary>
        private void DisableNativeLibraryNavigation()
        {
            if (_panelTypeName != "Mortal.Core.LibraryPanel")
            {
                return;
            }

            Behaviour nativeNavigator = GetFieldValue(_panel, "_navigateButton") as Behaviour;
            if (nativeNavigator != null)
            {
                nativeNavigator.enabled = false;
            }
        }

        /// <summary>
        /// Setting navigation mode to None stops Unity's EventSystem from also moving focus between
        /// these selectables when arrow keys are pressed.
        /// </summary>
        private void DisableLibrarySelectableNavigation()
        {
            if (_panelTypeName != "Mortal.Core.LibraryPanel")
            {
                return;
            }

            for (int i = 0; i < _items.Count; i++)
            {
                Selectable selectable = _items[i];
                if (selectable == null)
                {
                    continue;
                }

                Navigation navigation = selectable.navigation;
                navigation.mode = Navigation.Mode.None;
                selectable.navigation = navigation;
            }
        }

        /// <summary>
        /// Rebuilds every list except the dialog entries from scratch. For the library, left items
        /// are gathered first so the right pass can exclude them, and sorting happens only after
        /// all items are collected. Clamping afterwards can leave -1 when a list is empty.
        /// </summary>
        private void RefreshItems()
        {
            _items.Clear();
            _leftItems.Clear();
            _rightItems.Clear();
            _libraryReadOnlyItems.Clear();
            _labels.Clear();
            if (_panelTypeName == "Mortal.Core.SystemSettingPanel")
            {
                // Each private field is paired with a fixed spoken label. The settings list keeps
                // this order because it is never sorted, and fields that are missing or unusable
                // are skipped.
                AddSettingField("_lang", "游戏语言");
                AddSettingField("_manualDestiny", "手动启动天命轮盘");
                AddSettingField("_autoSaveHome", "养成回合自动存档");
                AddSettingField("_skipUnreadStory", "可快转未读文字");
                AddSettingField("_readStoryColor", "已读文字变色");
                AddSettingField("_resolution", "分辨率");
                AddSettingField("_fullscreenToggle", "全屏幕");
                AddSettingField("_masterVolume", "主音量");
                AddSettingField("_musicVolume", "音乐音量");
                AddSettingField("_soundVolume", "音效音量");
            }
            else
            {
                Component panelComponent = _panel as Component;
                if (panelComponent != null)
                {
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

            if (_index >= _items.Count)
            {
                _index = _items.Count - 1;
            }

            if (_readOnlyIndex >= _libraryReadOnlyItems.Count)
            {
                _readOnlyIndex = _libraryReadOnlyItems.Count - 1;
            }
        }

        /// <summary>
        /// Collects only active buttons under an active backup panel. An empty or close-like label
        /// is replaced by the same close label that LooksLikeCloseButton recognises, so close
        /// buttons are still reachable.
        /// </summary>
        private void RefreshDialogItems()
        {
            _libraryDialogItems.Clear();
            GameObject backupPanel = GetFieldValue(_panel, "_backupPanel") as GameObject;
            if (backupPanel == null || !backupPanel.activeInHierarchy)
            {
                return;
            }

            string backupLabel = UiTextReader.GetLabel(backupPanel);
            if (backupLabel.Length > 0)
            {
                _libraryDialogItems.Add(new LibraryReadOnlyItem(backupPanel, backupLabel));
            }

            Button[] buttons = backupPanel.GetComponentsInChildren<Button>(false);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                if (button == null || button.gameObject == null || !button.gameObject.activeInHierarchy)
                {
                    continue;
                }

                string label = UiTextReader.GetLabel(button.gameObject);
                if (label.Length == 0 ||
                    LooksLikeCloseButton(label) ||
                    LooksLikeCloseButton(button.gameObject.name))
                {
                    label = "关闭";
                }

                _libraryDialogItems.Add(new LibraryReadOnlyItem(button.gameObject, label));
            }

            if (_dialogIndex >= _libraryDialogItems.Count)
            {
                _dialogIndex = _libraryDialogItems.Count - 1;
            }
        }

        private void AddSettingField(string fieldName)
        {
            AddSettingField(fieldName, string.Empty);
        }

        private void AddSettingField(string fieldName, string label)
        {
            AddIfUsable(GetFieldValue(_panel, fieldName) as Selectable, label);
        }

        private void AddIfUsable(Selectable selectable)
        {
            AddIfUsable(selectable, string.Empty);
        }

        /// <summary>
        /// Skips inactive, non-interactable, ignored, unlabelled, close-like and scroll-like
        /// selectables, and skips ones already listed. A non-empty cleaned fallback label takes
        /// priority over the live UI text.
        /// </summary>
        private void AddIfUsable(Selectable selectable, string fallbackLabel)
        {
            if (selectable == null || selectable.gameObject == null || !selectable.gameObject.activeInHierarchy)
            {
                return;
            }

            if (!selectable.IsActive() || !selectable.IsInteractable())
            {
                return;
            }

            if (_panelTypeName == "Mortal.Core.LibraryPanel" && IsIgnoredLibrarySelectable(selectable))
            {
                return;
            }

            string label = UiTextReader.GetLabel(selectable.gameObject);
            if (label.Length == 0 ||
                LooksLikeCloseButton(label) ||
                LooksLikeNonContentLibraryLabel(label))
            {
                return;
            }

            if (!_items.Contains(selectable))
            {
                _items.Add(selectable);
                string cleanFallback = AccessibleText.Clean(fallbackLabel);
                _labels[selectable] = cleanFallback.Length > 0 ? cleanFallback : label;
            }
        }

        /// <summary>
        /// Only buttons from the panel's _interactableButtons array become left items, and only
        /// those that passed AddIfUsable.
        /// </summary>
        private void AddLibraryLeftItems()
        {
            object rawButtons = GetFieldValue(_panel, "_interactableButtons");
            Button[] buttons = rawButtons as Button[];
            if (buttons == null)
            {
                return;
            }

            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                AddIfUsable(button);
                if (button != null && _items.Contains(button) && !_leftItems.Contains(button))
                {
                    _leftItems.Add(button);
                }
            }
        }

        /// <summary>
        /// Any other active selectable under the panel becomes a right item. In the "end" section
        /// its label is first replaced by the state label built from its item panel.
        /// </summary>
        private void AddLibraryRightItems(Component panelComponent)
        {
            Selectable[] allSelectables = panelComponent.GetComponentsInChildren<Selectable>(false);
            for (int i = 0; i < allSelectables.Length; i++)
            {
                Selectable selectable = allSelectables[i];
                if (selectable == null || _leftItems.Contains(selectable))
                {
                    continue;
                }

                AddIfUsable(selectable);
                if (_items.Contains(selectable) && !_rightItems.Contains(selectable))
                {
                    ApplyLibrarySelectableStateLabel(selectable);
                    _rightItems.Add(selectable);
                }
            }
        }

        /// <summary>
        /// Chooses the component type to collect by the active section. "end" adds nothing here,
        /// because its right region uses real selectables.
        /// </summary>
        private void AddLibraryReadOnlyItems(Component panelComponent)
        {
            if (_librarySection.ActiveSection == "dead")
            {
                AddLibraryComponentItems(panelComponent, "LibraryDeadItemPanel");
            }
            else if (_librarySection.ActiveSection == "achievement")
            {
                AddLibraryComponentItems(panelComponent, "LibraryAchievementItemPanel");
            }
            else if (_librarySection.ActiveSection == "legend")
            {
                AddLibraryComponentItems(panelComponent, "LoadLegendSlotPanel");
            }
        }

        /// <summary>
        /// Matches on the short type name only, across active children of the panel. Components
        /// whose label comes out empty are skipped.
        /// </summary>
        private void AddLibraryComponentItems(Component panelComponent, string typeName)
        {
            Component[] components = panelComponent.GetComponentsInChildren<Component>(false);
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                Type componentType = component != null ? component.GetType() : null;
                if (componentType == null || componentType.Name != typeName)
                {
                    continue;
                }

                string label = BuildReadOnlyLabel(component, typeName);
                if (label.Length == 0)
                {
                    continue;
                }

                _libraryReadOnlyItems.Add(new LibraryReadOnlyItem(component.gameObject, label));
            }
        }

        /// <summary>
        /// A legend slot gets a prefix with its slot number zero-padded to three digits, so slot 7
        /// gives "007" after the prefix. When the label is empty or just the bare slot number, the
        /// prefix is spoken alone, or with the empty-slot suffix when HasSaveData is not true.
        /// </summary>
        private string BuildReadOnlyLabel(Component component, string typeName)
        {
            if (component == null || component.gameObject == null)
            {
                return string.Empty;
            }

            string label = UiTextReader.GetLabel(component.gameObject);
            if (typeName == "LoadLegendSlotPanel")
            {
                int slot = ReadIntField(component, "_slot");
                string prefix = slot > 0 ? "传奇" + slot.ToString("000") : "传奇";
                if (label.Length == 0 || label == slot.ToString())
                {
                    object hasSaveData = GetPropertyValue(component, "HasSaveData");
                    bool hasSave = hasSaveData is bool && (bool)hasSaveData;
                    if (!hasSave)
                    {
                        return prefix + " 无记载";
                    }
                    return prefix;
                }
                return AnnouncementText.JoinDistinct(prefix, label);
            }

            if (typeName == "LibraryAchievementItemPanel")
            {
                return LibraryPanelText.ItemState("achievement", label, LibraryItemHasCount(component));
            }

            return label;
        }

        /// <summary>
        /// Only in the "end" section: finds the item panel on the selectable or on one of its
        /// parents and rebuilds the label from whether its data count is above zero. An empty
        /// result keeps the old label.
        /// </summary>
        private void ApplyLibrarySelectableStateLabel(Selectable selectable)
        {
            if (_librarySection.ActiveSection != "end" || selectable == null || selectable.gameObject == null)
            {
                return;
            }

            Component itemPanel = FindRelatedComponentByTypeName(selectable.gameObject, "Mortal.Core.LibraryEndItemPanel");
            if (itemPanel == null)
            {
                return;
            }

            string currentLabel = string.Empty;
            _labels.TryGetValue(selectable, out currentLabel);
            string state = LibraryPanelText.ItemState("end", currentLabel, LibraryItemHasCount(itemPanel));
            if (state.Length > 0)
            {
                _labels[selectable] = state;
            }
        }

        /// <summary>
        /// Moves the focused section by the same label fragments that FindLibraryLeftItem uses. A
        /// label with no fragment leaves the focus as it was.
        /// </summary>
        private void UpdateLibrarySection(Selectable selectable)
        {
            string label = selectable != null ? UiTextReader.GetLabel(selectable.gameObject) : string.Empty;
            if (label.IndexOf("汗青", StringComparison.Ordinal) >= 0)
            {
                _librarySection.Focus("end");
            }
            else if (label.IndexOf("生死", StringComparison.Ordinal) >= 0)
            {
                _librarySection.Focus("dead");
            }
            else if (label.IndexOf("风云", StringComparison.Ordinal) >= 0)
            {
                _librarySection.Focus("achievement");
            }
            else if (label.IndexOf("活侠", StringComparison.Ordinal) >= 0)
            {
                _librarySection.Focus("legend");
            }
        }

        /// <summary>
        /// Compares the cleaned text exactly against the close marks, and checks for a
        /// "CloseButton" prefix without regard to case, so it also works on object names.
        /// </summary>
        private static bool LooksLikeCloseButton(string label)
        {
            label = AccessibleText.Clean(label);
            return label == "X" || label == "×" || label == "关闭" || label.StartsWith("CloseButton", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Treats any label containing "Scroll", in any case, as non-content.
        /// </summary>
        private static bool LooksLikeNonContentLibraryLabel(string label)
        {
            label = AccessibleText.Clean(label);
            return label.IndexOf("Scrollbar", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   label.IndexOf("Scroll", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Also checks the object name, so an unlabelled close button or a scrollbar that is not a
        /// Scrollbar component is still excluded.
        /// </summary>
        private static bool IsIgnoredLibrarySelectable(Selectable selectable)
        {
            if (selectable == null)
            {
                return true;
            }

            if (selectable is Scrollbar)
            {
                return true;
            }

            string name = selectable.gameObject != null ? AccessibleText.Clean(selectable.gameObject.name) : string.Empty;
            return LooksLikeCloseButton(name) || name.IndexOf("scrollbar", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Sorts by world-space centre and label; the exact ordering rule belongs to MenuOrdering.
        /// </summary>
        private static int CompareByPosition(Selectable left, Selectable right)
        {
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
        /// When both labels start with different numbers, those numbers decide the order, so "3
        /// ..." comes before "12 ...". Otherwise the position order is used.
        /// </summary>
        private static int CompareReadOnlyItems(LibraryReadOnlyItem left, LibraryReadOnlyItem right)
        {
            int leftNumber;
            int rightNumber;
            if (TryParseLeadingNumber(left.Label, out leftNumber) &&
                TryParseLeadingNumber(right.Label, out rightNumber) &&
                leftNumber != rightNumber)
            {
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
        /// Skips leading whitespace and reads the digits that follow. A label without leading
        /// digits falls back to the grid number parser. A digit run too long for an int makes
        /// int.TryParse return false.
        /// </summary>
        private static bool TryParseLeadingNumber(string label, out int number)
        {
            number = -1;
            label = AccessibleText.Clean(label);
            int i = 0;
            while (i < label.Length && char.IsWhiteSpace(label[i]))
            {
                i++;
            }

            int start = i;
            while (i < label.Length && char.IsDigit(label[i]))
            {
                i++;
            }

            if (i == start)
            {
                return NumberedGridNavigator.TryParseNumber(label, out number);
            }

            return int.TryParse(label.Substring(start, i - start), out number);
        }

        /// <summary>
        /// Corners 0 and 2 of GetWorldCorners are opposite corners (bottom-left and top-right), so
        /// their average is the centre. A null transform gives the origin.
        /// </summary>
        private static Vector2 GetCenter(RectTransform rectTransform)
        {
            if (rectTransform == null)
            {
                return Vector2.zero;
            }

            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            Vector3 center = (corners[0] + corners[2]) * 0.5f;
            return new Vector2(center.x, center.y);
        }

        /// <summary>
        /// True only when the component's _data reports a Count above zero. A missing field or
        /// property counts as zero.
        /// </summary>
        private static bool LibraryItemHasCount(Component component)
        {
            object data = GetFieldValue(component, "_data");
            int count = ToInt(GetPropertyValue(data, "Count"), 0);
            return count > 0;
        }

        private static bool HasLibraryProgress(string section)
        {
            return section == "end" ||
                   section == "dead" ||
                   section == "achievement";
        }

        /// <summary>
        /// Only a UI Text yields text, and any other object gives an empty string; callers use the
        /// empty result to fall back to other sources.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            Text text = value as Text;
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }
            return string.Empty;
        }

        private static object GetLibraryCollection(string propertyName)
        {
            object librarySystem = GetLibrarySystem();
            return GetPropertyValue(librarySystem, propertyName);
        }

        /// <summary>
        /// Reads the static Instance property of the library system type. It is null when the type
        /// is not loaded.
        /// </summary>
        private static object GetLibrarySystem()
        {
            Type librarySystemType = FindType("Mortal.Core.LibrarySystem");
            return GetPropertyValue(librarySystemType, "Instance");
        }

        /// <summary>
        /// Returns -1 for anything that is not an ICollection, so a readable count of 0 can be told
        /// apart from a missing one.
        /// </summary>
        private static int CollectionCount(object value)
        {
            System.Collections.ICollection collection = value as System.Collections.ICollection;
            if (collection == null)
            {
                return -1;
            }
            return collection.Count;
        }

        /// <summary>
        /// Any value Convert.ToInt32 rejects, or a null value, returns the caller's fallback
        /// instead of throwing.
        /// </summary>
        private static int ToInt(object value, int fallback)
        {
            if (value == null)
            {
                return fallback;
            }

            try
            {
                return Convert.ToInt32(value);
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Searches the object itself and its parents, including inactive ones, and accepts either
        /// the full or the short type name. The first component in Unity's result order is
        /// returned.
        /// </summary>
        private static Component FindRelatedComponentByTypeName(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return null;
            }

            Component[] components = gameObject.GetComponentsInParent<Component>(true);
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                Type type = component != null ? component.GetType() : null;
                if (type == null)
                {
                    continue;
                }

                if (type.FullName == fullTypeName || type.Name == fullTypeName)
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// The same search over the object and all its children, including inactive ones.
        /// </summary>
        private static Component FindChildComponentByTypeName(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return null;
            }

            Component[] components = gameObject.GetComponentsInChildren<Component>(true);
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                Type type = component != null ? component.GetType() : null;
                if (type == null)
                {
                    continue;
                }

                if (type.FullName == fullTypeName || type.Name == fullTypeName)
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up the type hierarchy and calls the first method with a matching name and
        /// parameter count. A thrown exception, a missing method and a void method all come back as
        /// null.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] arguments)
        {
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo method = methods[i];
                    if (method.Name != methodName || method.GetParameters().Length != arguments.Length)
                    {
                        continue;
                    }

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

            return null;
        }

        /// <summary>
        /// Returns the first match across the loaded assemblies, or null when none defines the
        /// name.
        /// </summary>
        private static Type FindType(string fullTypeName)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                Type type = assemblies[i].GetType(fullTypeName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a name-and-instance-id string for diagnostic log lines.
        /// </summary>
        private static string ObjectName(object value)
        {
            UnityEngine.Object unityObject = value as UnityEngine.Object;
            if (unityObject != null)
            {
                return unityObject.name + "#" + unityObject.GetInstanceID();
            }

            Component component = value as Component;
            if (component != null && component.gameObject != null)
            {
                return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();
            }

            return value == null ? "<null>" : value.GetType().FullName;
        }

        /// <summary>
        /// Cleans the text and cuts it to at most 80 characters for log lines.
        /// </summary>
        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length > 80)
            {
                return clean.Substring(0, 80);
            }
            return clean;
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("AccessibilityPanelNavigator " + message);
        }

        /// <summary>
        /// Walks the base types because GetField with instance binding does not return private
        /// fields declared on a base class.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field.GetValue(instance);
                }
            }

            return null;
        }

        /// <summary>
        /// Only a boxed int counts; anything else, including a missing field, gives -1.
        /// </summary>
        private static int ReadIntField(object instance, string fieldName)
        {
            object value = GetFieldValue(instance, fieldName);
            return value is int ? (int)value : -1;
        }

        /// <summary>
        /// A Type argument means static access with a null target; any other object means instance
        /// access. Instance properties are looked up before static ones at each level, and a getter
        /// that throws gives null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance as Type;
            object target = null;
            if (type == null)
            {
                type = instance != null ? instance.GetType() : null;
                target = instance;
            }

            while (type != null)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property == null)
                {
                    property = type.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                }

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
    }
}
