/*
 * Drives keyboard navigation and spoken feedback for the game's fate bonus panel, reaching its
 * private fields and methods through reflection. Tick runs once per frame. It finds the visible
 * panel and attaches to a new instance, or re-reads the content when a periodic signature check
 * shows a change. It then routes keys either to an open confirm dialog or to one of three regions:
 * type tabs, item rows, and save/reset actions. The cursor fields, the cached item list and the
 * confirm button list are shared state that Reset and Attach reinitialise, and every action that
 * calls into the panel is followed by RefreshItems and a fresh announcement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    internal sealed class FateBonusNavigator
    {
        /// <summary>
        /// Rows of the active tab's list whose GameObject is active and whose text is non-empty,
        /// rebuilt by RefreshItems; _itemIndex points into this list.
        /// </summary>
        private readonly List<ItemEntry> _items = new List<ItemEntry>();
        /// <summary>
        /// Active, labelled buttons of the open confirm dialog, rebuilt whenever a different dialog
        /// instance appears; _confirmIndex points into this list.
        /// </summary>
        private readonly List<ButtonEntry> _confirmButtons = new List<ButtonEntry>();

        /// <summary>
        /// Probe period in milliseconds; the tick arithmetic below uses 2500000 ticks, which is the
        /// same 250 ms at 100 ns per tick.
        /// </summary>
        private const int ContentProbeIntervalMs = 250;

        /// <summary>
        /// Instance ID of the attached panel GameObject; 0 means detached, and IsActive reports
        /// exactly that.
        /// </summary>
        private int _rootId;
        /// <summary>
        /// Instance ID of the confirm dialog whose buttons are cached, so a new dialog triggers a
        /// rebuild and a fresh announcement.
        /// </summary>
        private int _confirmRootId;
        /// <summary>
        /// Focused region: 0 is the type tabs, 1 the item rows and 2 the save/reset actions;
        /// RegionName, SelectCurrent and BuildCurrentAnnouncement treat any other value as items.
        /// </summary>
        private int _region = 1;
        /// <summary>
        /// Tab under the cursor in the types region; it can differ from the panel's active tab
        /// until a submit calls ChangePanel.
        /// </summary>
        private int _typeIndex;
        /// <summary>
        /// -1 means no item row is focused.
        /// </summary>
        private int _itemIndex = -1;
        /// <summary>
        /// 0 addresses the save button and 1 the reset button, matching the 0..1 range that
        /// BuildAction accepts.
        /// </summary>
        private int _actionIndex;
        /// <summary>
        /// -1 while the dialog has no usable buttons.
        /// </summary>
        private int _confirmIndex = -1;
        /// <summary>
        /// UtcNow tick value before which RefreshIfChanged skips building a new signature.
        /// </summary>
        private long _nextContentProbeTicks;
        /// <summary>
        /// Signature stored by the last RefreshItems; a freshly built one is compared against it to
        /// detect content changes.
        /// </summary>
        private string _lastSignature = string.Empty;
        /// <summary>
        /// UtcNow ticks of the last line written by LogThrottled.
        /// </summary>
        private long _lastDiagnosticTicks;

        public bool IsActive
        {
            get { return _rootId != 0; }
        }

        /// <summary>
        /// Reports whether a GameObject or Component lies inside a visible fate bonus panel,
        /// checking the object itself and its ancestors, inactive ones included, by full type name.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            GameObject go = ResolveGameObject(instance);
            if (go == null)
            {
                return false;
            }

            Component panel = GetParentComponentByType(go, "Mortal.Core.FateBonusPanel");
            return panel != null && IsPanelVisible(panel);
        }

        /// <summary>
        /// Returns false only after clearing state when no visible panel exists; every other path
        /// returns true, whether or not a key was handled.
        /// </summary>
        public bool Tick()
        {
            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.FateBonusPanel");
            if (panel == null || !IsPanelVisible(panel))
            {
                Reset();
                return false;
            }

            // A changed instance ID means a newly created panel, which needs a full Attach rather
            // than an incremental refresh.
            int rootId = panel.gameObject.GetInstanceID();
            if (rootId != _rootId)
            {
                Attach(panel, rootId);
            }
            else
            {
                RefreshIfChanged(panel);
            }

            LogThrottled("Tick root=" + ObjectName(panel) + " region=" + RegionName(_region) +
                " typeIndex=" + _typeIndex + " activeType=" + ReadCurrentTypeIndex(panel) +
                " itemIndex=" + _itemIndex + " itemCount=" + _items.Count + " actionIndex=" + _actionIndex +
                " fate=" + ReadFatePoints(panel) + " signature=" + Preview(_lastSignature));

            // An open confirm dialog takes every key first; TickConfirmPanel returns true while it
            // is open, so none of the panel keys below, H included, run then.
            if (TickConfirmPanel(panel))
            {
                return true;
            }

            // H reads the current fate point value without moving focus.
            if (Input.GetKeyDown(KeyCode.H))
            {
                AnnounceFatePoints(panel);
                return true;
            }

            // Ctrl-modified arrows are tested before the plain arrow branches, because
            // GetKeyDown(LeftArrow) is also true while Ctrl is held and would otherwise switch
            // region.
            bool adjustMode = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            if (adjustMode && Input.GetKeyDown(KeyCode.LeftArrow))
            {
                Log("Key Ctrl+LeftArrow region=" + RegionName(_region) + " itemIndex=" + _itemIndex);
                // Only item rows can be adjusted; in the types or actions region Ctrl+arrow just
                // repeats the current announcement.
                if (_region == 1)
                {
                    AdjustCurrentItem(panel, -1);
                }
                else
                {
                    AnnounceCurrent(panel);
                }
                return true;
            }

            if (adjustMode && Input.GetKeyDown(KeyCode.RightArrow))
            {
                Log("Key Ctrl+RightArrow region=" + RegionName(_region) + " itemIndex=" + _itemIndex);
                if (_region == 1)
                {
                    AdjustCurrentItem(panel, 1);
                }
                else
                {
                    AnnounceCurrent(panel);
                }
                return true;
            }

            // Plain left and right cycle between regions through FateBonusCursor.MoveRegion.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                Log("Key LeftArrow region=" + RegionName(_region));
                MoveRegion(panel, -1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                Log("Key RightArrow region=" + RegionName(_region));
                MoveRegion(panel, 1);
                return true;
            }

            // Up and down move the cursor within the focused region.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Log("Key UpArrow region=" + RegionName(_region));
                MoveVertical(panel, -1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Log("Key DownArrow region=" + RegionName(_region));
                MoveVertical(panel, 1);
                return true;
            }

            // Space, Return and keypad Enter all act as submit.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Log("Key Submit region=" + RegionName(_region) + " typeIndex=" + _typeIndex +
                    " itemIndex=" + _itemIndex + " actionIndex=" + _actionIndex);
                SubmitCurrent(panel);
                return true;
            }

            // Reached when no handled key was pressed; still true because the panel is visible.
            return true;
        }

        /// <summary>
        /// Returns every cursor and cache to its detached state; Tick calls it whenever the panel
        /// is missing or hidden, so the next visible panel goes through Attach again.
        /// </summary>
        public void Reset()
        {
            // Logs only when something was attached, so repeated per-frame resets while no panel
            // exists stay silent.
            if (_rootId != 0)
            {
                Log("Reset");
            }
            _items.Clear();
            _confirmButtons.Clear();
            _rootId = 0;
            _confirmRootId = 0;
            _region = 1;
            _typeIndex = 0;
            _itemIndex = -1;
            _actionIndex = 0;
            _confirmIndex = -1;
            _lastSignature = string.Empty;
            _nextContentProbeTicks = 0;
            _lastDiagnosticTicks = 0;
        }

        /// <summary>
        /// Binds to a new panel instance. Focus starts on the items region of the panel's active
        /// tab, native navigation is switched off and the rows are read. The first row is then
        /// selected, and the page title is announced together with the fate points.
        /// </summary>
        private void Attach(Component panel, int rootId)
        {
            _rootId = rootId;
            _region = 1;
            // The type cursor starts on whichever tab the panel already shows.
            _typeIndex = ReadCurrentTypeIndex(panel);
            if (_typeIndex < 0)
            {
                _typeIndex = 0;
            }
            _itemIndex = -1;
            _actionIndex = 0;
            // Turning off Unity's own arrow-key navigation keeps the EventSystem from moving the
            // selection on the same keys this class handles.
            DisableNativeNavigation(panel);
            RefreshItems(panel, "attach");
            // Guarantees a focused row whenever at least one row exists.
            if (_itemIndex < 0 && _items.Count > 0)
            {
                _itemIndex = 0;
            }
            SelectCurrent(panel);
            // Delays the first content probe by 2500000 ticks (250 ms), since RefreshItems has
            // just stored a signature.
            _nextContentProbeTicks = DateTime.UtcNow.Ticks + 2500000;
            Log("Attach root=" + ObjectName(panel) + " region=" + RegionName(_region) +
                " typeIndex=" + _typeIndex + " itemIndex=" + _itemIndex + " items=" + _items.Count +
                " actions=" + DescribeActions(panel) + " fate=" + ReadFatePoints(panel) +
                " signature=" + Preview(_lastSignature) + " candidates=" + DescribeItems());
            // Appending the current tick gives each announcement key a distinct value; the same
            // pattern is used for every announcement in this class.
            AccessibilityRuntime.AnnounceReadOnly("fate-bonus-page:" + _rootId + ":" + DateTime.UtcNow.Ticks, BuildPageAnnouncement(panel));
        }

        /// <summary>
        /// Rate-limited change detection: at most once per 250 ms it builds the panel signature,
        /// and only when that differs from the stored one does it re-read the rows and disable
        /// native navigation again.
        /// </summary>
        private void RefreshIfChanged(Component panel)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now < _nextContentProbeTicks)
            {
                return;
            }
            // The next probe time is set before the comparison, so an unchanged panel is not
            // re-examined every frame.
            _nextContentProbeTicks = now + 2500000;
            string signature = BuildPanelSignature(panel);
            if (signature == _lastSignature)
            {
                return;
            }
            Log("Refresh content changed old=" + Preview(_lastSignature) + " new=" + Preview(signature));
            RefreshItems(panel, "signature");
            // Selectables created under the panel after attach would otherwise keep whatever
            // navigation mode they were created with.
            DisableNativeNavigation(panel);
        }

        /// <summary>
        /// Rebuilds _items from the list field of the panel's active tab and restores focus. It
        /// first looks for the same row component by reference, then tries MoveIndex on the
        /// previous position, then falls back to row 0. It also stores a new signature, so
        /// RefreshIfChanged treats this state as already seen.
        /// </summary>
        private void RefreshItems(Component panel, string reason)
        {
            // Captured before the list is cleared, so the same row can be found again after the
            // rebuild.
            Component previous = CurrentItemComponent();
            int previousIndex = _itemIndex;
            _items.Clear();
            int active = ReadCurrentTypeIndex(panel);
            // Replaces the type cursor only when it lies outside the tab count, for example 5 with
            // three tabs; a cursor moved within range is kept.
            if (active >= 0 && (_typeIndex < 0 || _typeIndex >= GetTypeCount(panel)))
            {
                _typeIndex = active;
            }
            IList list = ReadCurrentItemList(panel);
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Entries that are not Components become null here, and AddItem drops them.
                    Component component = list[i] as Component;
                    AddItem(component);
                }
            }

            _itemIndex = FindItemIndex(previous);
            if (_itemIndex < 0)
            {
                _itemIndex = FateBonusCursor.MoveIndex(previousIndex, 0, _items.Count);
            }
            if (_itemIndex < 0 && _items.Count > 0)
            {
                _itemIndex = 0;
            }
            // Runs the action cursor through MoveIndex with a zero step against the two actions,
            // the same call that restores the item position above.
            _actionIndex = FateBonusCursor.MoveIndex(_actionIndex, 0, 2);
            // Built after the rows are read, so the stored signature reflects the rows just
            // cached.
            _lastSignature = BuildPanelSignature(panel);
            Log("Refresh reason=" + reason + " activeType=" + active + " typeIndex=" + _typeIndex +
                " previousIndex=" + previousIndex + " itemIndex=" + _itemIndex + " items=" + _items.Count +
                " actions=" + DescribeActions(panel) + " fate=" + ReadFatePoints(panel) +
                " signature=" + Preview(_lastSignature) + " candidates=" + DescribeItems());
        }

        /// <summary>
        /// Switches region, moves Unity selection to the newly focused element and announces it;
        /// each region keeps its own cursor, so returning to a region resumes where it was.
        /// </summary>
        private void MoveRegion(Component panel, int direction)
        {
            _region = FateBonusCursor.MoveRegion(_region, direction);
            SelectCurrent(panel);
            Log("MoveRegion direction=" + direction + " region=" + RegionName(_region) +
                " typeIndex=" + _typeIndex + " itemIndex=" + _itemIndex + " actionIndex=" + _actionIndex);
            AnnounceCurrent(panel);
        }

        /// <summary>
        /// Steps the cursor of the focused region: tabs are bounded by GetTypeCount, item rows by
        /// _items.Count and actions by the fixed count of two.
        /// </summary>
        private void MoveVertical(Component panel, int direction)
        {
            if (_region == 0)
            {
                _typeIndex = FateBonusCursor.MoveIndex(_typeIndex, direction, GetTypeCount(panel));
            }
            else if (_region == 1)
            {
                _itemIndex = FateBonusCursor.MoveIndex(_itemIndex, direction, _items.Count);
            }
            else
            {
                // Any region other than 0 or 1 lands here and moves the action cursor.
                _actionIndex = FateBonusCursor.MoveIndex(_actionIndex, direction, 2);
            }
            SelectCurrent(panel);
            Log("MoveVertical direction=" + direction + " region=" + RegionName(_region) +
                " typeIndex=" + _typeIndex + " itemIndex=" + _itemIndex + " actionIndex=" + _actionIndex);
            AnnounceCurrent(panel);
        }

        /// <summary>
        /// Submit on a tab switches the panel to it, and on an action runs save or reset. On an
        /// item row it only re-selects and re-announces the row, because values change through
        /// Ctrl+arrows.
        /// </summary>
        private void SubmitCurrent(Component panel)
        {
            if (_region == 0)
            {
                SubmitType(panel);
                return;
            }

            if (_region == 2)
            {
                SubmitAction(panel);
                return;
            }

            SelectCurrent(panel);
            AnnounceCurrent(panel);
        }

        /// <summary>
        /// Switches the panel to the focused tab through its one-argument ChangePanel method,
        /// unless the index is out of range or that tab is already active, and then reloads the
        /// rows of the new tab.
        /// </summary>
        private void SubmitType(Component panel)
        {
            int count = GetTypeCount(panel);
            if (_typeIndex < 0 || _typeIndex >= count)
            {
                Log("SubmitType ignored invalid index=" + _typeIndex + " count=" + count);
                AnnounceCurrent(panel);
                return;
            }

            int before = ReadCurrentTypeIndex(panel);
            if (before == _typeIndex)
            {
                Log("SubmitType no-op index=" + _typeIndex);
                AnnounceCurrent(panel);
                return;
            }

            // InvokeMethod converts the int index to ChangePanel's parameter type; a missing or
            // throwing method yields Missing.Value, which is logged as missing-or-failed.
            object result = InvokeMethod(panel, "ChangePanel", _typeIndex);
            int after = ReadCurrentTypeIndex(panel);
            Log("SubmitType index=" + _typeIndex + " before=" + before + " after=" + after +
                " result=" + ResultName(result) + " confirmOpen=" + IsConfirmPanelOpen(panel));
            // Adopts whatever tab the panel reports afterwards, so the cursor follows the panel
            // even if the call did not switch.
            if (after >= 0)
            {
                _typeIndex = after;
            }
            RefreshItems(panel, "submit-type");
            SelectCurrent(panel);
            AnnounceCurrent(panel);
        }

        /// <summary>
        /// Runs the save or reset method of the active tab for the focused action and refuses when
        /// the button reports itself unavailable. Afterwards it announces the action rebuilt from
        /// the refreshed panel.
        /// </summary>
        private void SubmitAction(Component panel)
        {
            ActionEntry action = BuildAction(panel, _actionIndex);
            if (action == null)
            {
                Log("SubmitAction ignored missing action index=" + _actionIndex);
                AnnounceCurrent(panel);
                return;
            }
            // An unavailable action is announced with its status text instead of being invoked.
            if (!action.Available)
            {
                Log("SubmitAction unavailable label=" + action.Label + " actionIndex=" + _actionIndex);
                AccessibilityRuntime.AnnounceReadOnly(
                    "fate-bonus-action-unavailable:" + _rootId + ":" + _actionIndex + ":" + DateTime.UtcNow.Ticks,
                    action.Text);
                return;
            }

            // The method is chosen from the panel's active tab, not the type cursor; for example,
            // tab 1 with action 0 calls SaveSocial.
            int type = ReadCurrentTypeIndex(panel);
            string methodName = GetActionMethodName(type, _actionIndex);
            object result = InvokeMethod(panel, methodName);
            Log("SubmitAction label=" + action.Label + " method=" + methodName + " result=" + ResultName(result) +
                " type=" + type + " actionIndex=" + _actionIndex);
            RefreshItems(panel, "submit-action");
            SelectCurrent(panel);
            // BuildAction is called again so the spoken availability reflects the state after the
            // method ran.
            AccessibilityRuntime.AnnounceReadOnly(
                "fate-bonus-action:" + _rootId + ":" + _actionIndex + ":" + DateTime.UtcNow.Ticks,
                BuildAction(panel, _actionIndex).Text);
        }

        /// <summary>
        /// Calls AddPoint or MinusPoint on the focused row's component. It then announces the row
        /// text with the fate points and whether anything changed, detecting a change by comparing
        /// the row text and fate points read before and after the call.
        /// </summary>
        private void AdjustCurrentItem(Component panel, int direction)
        {
            if (_itemIndex < 0 || _itemIndex >= _items.Count)
            {
                Log("AdjustItem ignored empty index=" + _itemIndex + " count=" + _items.Count);
                AnnounceCurrent(panel);
                return;
            }

            // The entry is read before the refresh below replaces _items.
            ItemEntry item = _items[_itemIndex];
            string before = ReadItemText(item.Component);
            string fatePointsBefore = ReadFatePoints(panel);
            // Makes the row the current selection before its point method runs.
            SelectCurrent(panel);
            object result = InvokeMethod(item.Component, direction > 0 ? "AddPoint" : "MinusPoint");
            string after = ReadItemText(item.Component);
            string fatePointsAfter = ReadFatePoints(panel);
            // Example: unchanged row text with fate points going from 5 to 4 still counts as a
            // change; equal values on both sides mean the press had no visible effect.
            bool changed = before != after || fatePointsBefore != fatePointsAfter;
            // Used only for the log: it describes the button state that may explain a refused
            // change.
            string capability = DescribeAdjustmentCapability(item.Component, direction);
            Log("AdjustItem direction=" + direction + " itemIndex=" + _itemIndex + " item=" + item.Name +
                " component=" + ObjectName(item.Component) + " capability=" + capability +
                " before=" + Preview(before) + " after=" + Preview(after) +
                " fateBefore=" + fatePointsBefore + " fateAfter=" + fatePointsAfter +
                " changed=" + changed + " result=" + ResultName(result));
            // FindItemIndex locates the same component again by reference, so focus stays on the
            // adjusted row after the rebuild.
            RefreshItems(panel, "adjust-item");
            SelectCurrent(panel);
            string text = FateBonusText.Adjustment(
                BuildCurrentAnnouncement(panel),
                ReadFatePoints(panel),
                changed,
                direction);
            AccessibilityRuntime.AnnounceReadOnly("fate-bonus-adjust:" + _rootId + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Speaks the fate point value formatted by FateBonusText.FatePoints, even when the value
        /// read is empty.
        /// </summary>
        private void AnnounceFatePoints(Component panel)
        {
            string value = ReadFatePoints(panel);
            string text = FateBonusText.FatePoints(value);
            Log("AnnounceFatePoints value=" + value + " text=" + text);
            AccessibilityRuntime.AnnounceReadOnly(
                "fate-bonus-points:" + _rootId + ":" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Speaks the focused element of the current region; an empty text is skipped rather than
        /// announced.
        /// </summary>
        private void AnnounceCurrent(Component panel)
        {
            string text = BuildCurrentAnnouncement(panel);
            if (text.Length == 0)
            {
                return;
            }
            Log("AnnounceCurrent region=" + RegionName(_region) + " typeIndex=" + _typeIndex +
                " itemIndex=" + _itemIndex + " actionIndex=" + _actionIndex + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("fate-bonus-current:" + _rootId + ":" + RegionName(_region) + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Handles the panel's confirm dialog. When the dialog is closed, it clears the button
        /// cache and returns false. When a new dialog instance appears, it rebuilds the buttons and
        /// announces the prompt plus the default button, and it consumes every key while the dialog
        /// stays open.
        /// </summary>
        private bool TickConfirmPanel(Component panel)
        {
            GameObject confirm = GetConfirmPanel(panel);
            if (confirm == null || !confirm.activeInHierarchy)
            {
                if (_confirmRootId != 0)
                {
                    Log("ConfirmReset");
                }
                _confirmRootId = 0;
                _confirmIndex = -1;
                _confirmButtons.Clear();
                return false;
            }

            int rootId = confirm.GetInstanceID();
            // A different instance ID means a new dialog, so the buttons are re-read before the
            // index is reset and the first button is selected and announced.
            if (rootId != _confirmRootId)
            {
                RefreshConfirmButtons(confirm);
                _confirmRootId = rootId;
                _confirmIndex = FindDefaultConfirmIndex();
                SelectConfirmCurrent();
                AnnounceConfirm(confirm, true);
            }
            LogThrottled("ConfirmTick root=" + confirm.name + " buttons=" + DescribeConfirmButtons() + " index=" + _confirmIndex);

            // Left and Up both step back, and Right and Down both step forward.
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow))
            {
                MoveConfirm(-1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                MoveConfirm(1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                SubmitConfirmCurrent();
                return true;
            }

            // Returning true while the dialog is open keeps the main panel's keys from acting
            // behind it.
            return true;
        }

        /// <summary>
        /// Collects the dialog's buttons in hierarchy order, searching inactive children too but
        /// keeping only active buttons with a non-empty label.
        /// </summary>
        private void RefreshConfirmButtons(GameObject confirm)
        {
            _confirmButtons.Clear();
            Button[] buttons = confirm.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                if (button == null || button.gameObject == null || !button.gameObject.activeInHierarchy)
                {
                    continue;
                }
                string label = ReadButtonLabel(button);
                if (label.Length == 0)
                {
                    continue;
                }
                _confirmButtons.Add(new ButtonEntry(button, label));
            }
            // An index at or past the new count becomes the last position, which is -1 for an
            // empty list.
            if (_confirmIndex >= _confirmButtons.Count)
            {
                _confirmIndex = _confirmButtons.Count - 1;
            }
            Log("ConfirmRefresh root=" + confirm.name + " buttons=" + DescribeConfirmButtons());
        }

        /// <summary>
        /// Index 0 for any non-empty button list, and -1 when there are none.
        /// </summary>
        private int FindDefaultConfirmIndex()
        {
            if (_confirmButtons.Count <= 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Moves among the cached buttons through ConfirmDialogCursor.Move and announces only the
        /// button label, without the prompt.
        /// </summary>
        private void MoveConfirm(int direction)
        {
            if (_confirmButtons.Count == 0)
            {
                return;
            }
            _confirmIndex = ConfirmDialogCursor.Move(_confirmIndex, direction, _confirmButtons.Count);
            SelectConfirmCurrent();
            AnnounceConfirm(null, false);
        }

        /// <summary>
        /// Activates the focused button with a synthetic pointer click; a later tick notices when
        /// the dialog becomes inactive and clears the cache.
        /// </summary>
        private void SubmitConfirmCurrent()
        {
            if (_confirmIndex < 0 || _confirmIndex >= _confirmButtons.Count)
            {
                return;
            }
            Button button = _confirmButtons[_confirmIndex].Button;
            Log("ConfirmSubmit index=" + _confirmIndex + " label=" + _confirmButtons[_confirmIndex].Label + " object=" + ObjectName(button));
            InvokePointerClick(button.gameObject);
        }

        private void SelectConfirmCurrent()
        {
            if (_confirmIndex < 0 || _confirmIndex >= _confirmButtons.Count)
            {
                return;
            }
            // Select failures are logged and swallowed so that navigation keeps working.
            try
            {
                _confirmButtons[_confirmIndex].Button.Select();
            }
            catch (Exception ex)
            {
                Log("ConfirmSelect failed error=" + ex.Message);
            }
        }

        /// <summary>
        /// Builds the prompt text, only when includePrompt is set and a dialog object is given,
        /// joins it to the focused button label, and speaks nothing when both parts are empty.
        /// </summary>
        private void AnnounceConfirm(GameObject confirm, bool includePrompt)
        {
            string text = string.Empty;
            if (includePrompt && confirm != null)
            {
                // The cleaned label of the dialog root serves as the prompt.
                text = AccessibleText.Clean(UiTextReader.GetLabel(confirm));
            }

            if (_confirmIndex >= 0 && _confirmIndex < _confirmButtons.Count)
            {
                text = Join(text, _confirmButtons[_confirmIndex].Label);
            }
            if (text.Length == 0)
            {
                return;
            }
            AccessibilityRuntime.AnnounceReadOnly("fate-bonus-confirm:" + _rootId + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Page announcement: a title found among the panel's texts plus the fate point value.
        /// </summary>
        private string BuildPageAnnouncement(Component panel)
        {
            return FateBonusText.Page(ReadPageTitle(panel), ReadFatePoints(panel));
        }

        /// <summary>
        /// Chooses the text for the focused element by region; in the items region with no valid
        /// row it returns a fixed placeholder, so that path never returns empty.
        /// </summary>
        private string BuildCurrentAnnouncement(Component panel)
        {
            if (_region == 0)
            {
                return BuildTypeText(panel, _typeIndex);
            }
            if (_region == 2)
            {
                ActionEntry action = BuildAction(panel, _actionIndex);
                return action == null ? string.Empty : action.Text;
            }
            if (_itemIndex >= 0 && _itemIndex < _items.Count)
            {
                return ReadItemText(_items[_itemIndex].Component);
            }
            // Fixed placeholder spoken when the item list is empty.
            return "没有可继承项目";
        }

        /// <summary>
        /// Joins the current announcement and the formatted fate points, using the separator from
        /// Join.
        /// </summary>
        private string BuildItemWithFate(Component panel)
        {
            string item = BuildCurrentAnnouncement(panel);
            string fate = FateBonusText.FatePoints(ReadFatePoints(panel));
            return Join(item, fate);
        }

        /// <summary>
        /// Moves Unity's selection to the element under the cursor: the tab button, the action
        /// button's Selectable, or the cached Selectable of the focused row; nothing is selected
        /// when that lookup gives null.
        /// </summary>
        private void SelectCurrent(Component panel)
        {
            Selectable selectable = null;
            if (_region == 0)
            {
                Component tab = GetTypeButton(panel, _typeIndex);
                selectable = FindSelectable(tab != null ? tab.gameObject : null);
            }
            else if (_region == 2)
            {
                ActionEntry action = BuildAction(panel, _actionIndex);
                selectable = FindSelectable(action != null && action.Component != null ? action.Component.gameObject : null);
            }
            else
            {
                selectable = CurrentItemSelectable();
            }

            if (selectable != null)
            {
                try
                {
                    selectable.Select();
                }
                catch (Exception ex)
                {
                    Log("SelectCurrent failed selectable=" + ObjectName(selectable) + " error=" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Caches a row only if its GameObject is active and its composed text is non-empty; the
        /// Selectable is looked up once here and reused by SelectCurrent.
        /// </summary>
        private void AddItem(Component component)
        {
            if (component == null || component.gameObject == null || !component.gameObject.activeInHierarchy)
            {
                return;
            }
            string name = ReadItemName(component);
            string text = ReadItemText(component);
            if (text.Length == 0)
            {
                return;
            }
            _items.Add(new ItemEntry(component, FindSelectable(component.gameObject), name, text));
        }

        /// <summary>
        /// Row text is the row name plus the value read from the _valueText field, formatted by
        /// FateBonusText.Item.
        /// </summary>
        private string ReadItemText(Component component)
        {
            string name = ReadItemName(component);
            string value = ReadTextField(component, "_valueText");
            return FateBonusText.Item(name, value);
        }

        /// <summary>
        /// The name comes from the _nameText field, otherwise from a UI label that differs from the
        /// GameObject name, otherwise from the cleaned GameObject name; it is empty only when the
        /// component or its GameObject is missing.
        /// </summary>
        private string ReadItemName(Component component)
        {
            string name = ReadTextField(component, "_nameText");
            if (name.Length > 0)
            {
                return name;
            }

            if (component != null && component.gameObject != null)
            {
                string label = UiTextReader.GetLabel(component.gameObject);
                // A label equal to the GameObject name is treated as no real label.
                if (label.Length > 0 && label != component.gameObject.name)
                {
                    return label;
                }
            }

            return component != null && component.gameObject != null
                ? AccessibleText.Clean(component.gameObject.name)
                : string.Empty;
        }

        /// <summary>
        /// Summary for the log. For increases it gives the enabled state of _addButton; for
        /// decreases it gives the _disableMinus flag and the _minusButton state when either field
        /// exists, and a fixed marker otherwise.
        /// </summary>
        private static string DescribeAdjustmentCapability(Component component, int direction)
        {
            if (component == null)
            {
                return "component=null";
            }

            if (direction > 0)
            {
                return "addButtonEnabled=" + ReadButtonEnabled(component, "_addButton");
            }

            object disableMinus = GetFieldValue(component, "_disableMinus");
            object minusButton = GetFieldValue(component, "_minusButton");
            if (disableMinus is bool || minusButton != null)
            {
                return "disableMinus=" + BoolOrUnknown(disableMinus) +
                    ",minusButtonPresent=" + (minusButton != null) +
                    ",minusButtonEnabled=" + ReadButtonEnabled(component, "_minusButton");
            }

            return "minusPointNoOpBySource";
        }

        /// <summary>
        /// Reports the enabled flag of the Button held in the field, or "missing" when the field is
        /// absent or does not hold a Button.
        /// </summary>
        private static string ReadButtonEnabled(Component component, string fieldName)
        {
            Button button = GetFieldValue(component, fieldName) as Button;
            if (button == null)
            {
                return "missing";
            }

            return button.enabled.ToString();
        }

        /// <summary>
        /// Formats a boxed bool, or "unknown" for anything else, null included.
        /// </summary>
        private static string BoolOrUnknown(object value)
        {
            if (!(value is bool))
            {
                return "unknown";
            }
            return ((bool)value).ToString();
        }

        /// <summary>
        /// Maps the active tab to its list field: 1 is _socialList, 2 is _flagList, and any other
        /// value, 0 included, is _propertyList.
        /// </summary>
        private IList ReadCurrentItemList(Component panel)
        {
            int type = ReadCurrentTypeIndex(panel);
            // A negative tab falls back to the type cursor.
            if (type < 0)
            {
                type = _typeIndex;
            }
            if (type == 1)
            {
                return GetFieldValue(panel, "_socialList") as IList;
            }
            if (type == 2)
            {
                return GetFieldValue(panel, "_flagList") as IList;
            }
            return GetFieldValue(panel, "_propertyList") as IList;
        }

        /// <summary>
        /// Reads the active tab from the int field _currentTab. When that is absent or negative,
        /// the first active entry of the _panels array wins, and 0 is returned when neither yields
        /// a result, so this method never returns a negative value.
        /// </summary>
        private int ReadCurrentTypeIndex(Component panel)
        {
            int direct = ReadInt(panel, "_currentTab");
            if (direct >= 0)
            {
                return direct;
            }

            object panelsValue = GetFieldValue(panel, "_panels");
            Array panels = panelsValue as Array;
            if (panels == null)
            {
                return 0;
            }

            for (int i = 0; i < panels.Length; i++)
            {
                Component component = panels.GetValue(i) as Component;
                if (component != null && component.gameObject != null && component.gameObject.activeInHierarchy)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// The tab count is the length of _menuToggleButtons, with 3 assumed when the array is
        /// missing or empty, matching the three list fields.
        /// </summary>
        private int GetTypeCount(Component panel)
        {
            object buttonsValue = GetFieldValue(panel, "_menuToggleButtons");
            Array buttons = buttonsValue as Array;
            if (buttons != null && buttons.Length > 0)
            {
                return buttons.Length;
            }
            return 3;
        }

        /// <summary>
        /// Returns the tab button at the index, or null when the array is missing or the index lies
        /// outside it.
        /// </summary>
        private Component GetTypeButton(Component panel, int index)
        {
            object buttonsValue = GetFieldValue(panel, "_menuToggleButtons");
            Array buttons = buttonsValue as Array;
            if (buttons == null || index < 0 || index >= buttons.Length)
            {
                return null;
            }
            return buttons.GetValue(index) as Component;
        }

        /// <summary>
        /// The tab text says whether that tab is the panel's active one, not whether the cursor is
        /// on it.
        /// </summary>
        private string BuildTypeText(Component panel, int index)
        {
            string label = ReadTypeLabel(panel, index);
            bool selected = index == ReadCurrentTypeIndex(panel);
            return FateBonusText.Type(label, selected);
        }

        /// <summary>
        /// Prefers the button's visible label, then a label read including inactive children. When
        /// neither differs from the GameObject name, it falls back to fixed names by index: one for
        /// 1, one for 2, and one shared by 0 and any other index.
        /// </summary>
        private string ReadTypeLabel(Component panel, int index)
        {
            Component button = GetTypeButton(panel, index);
            if (button != null && button.gameObject != null)
            {
                string label = UiTextReader.GetLabel(button.gameObject);
                if (label.Length == 0 || label == button.gameObject.name)
                {
                    label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
                }
                if (label.Length > 0 && label != button.gameObject.name)
                {
                    return label;
                }
            }
            if (index == 1)
            {
                return "人际";
            }
            if (index == 2)
            {
                return "事迹";
            }
            return "属性";
        }

        /// <summary>
        /// Builds the save entry (index 0) or the reset entry (index 1) for the active tab from its
        /// button field, with fixed fallback labels; any other index yields null.
        /// </summary>
        private ActionEntry BuildAction(Component panel, int index)
        {
            if (index < 0 || index > 1)
            {
                return null;
            }

            int type = ReadCurrentTypeIndex(panel);
            string fieldName = GetActionFieldName(type, index);
            Component component = GetFieldValue(panel, fieldName) as Component;
            string fallback = index == 0 ? "确定" : "复原";
            string label = ReadComponentLabel(component, fallback);
            bool available = IsMenuButtonAvailable(component);
            return new ActionEntry(component, label, FateBonusText.Action(label, available), available);
        }

        /// <summary>
        /// Button fields per tab: 1 is social, 2 is flag and anything else is property; index 0 is
        /// save and 1 is reset.
        /// </summary>
        private string GetActionFieldName(int type, int index)
        {
            if (type == 1)
            {
                return index == 0 ? "_socialSaveButton" : "_socialResetButton";
            }
            if (type == 2)
            {
                return index == 0 ? "_flagSaveButton" : "_flagResetButton";
            }
            return index == 0 ? "_propertySaveButton" : "_propertyResetButton";
        }

        /// <summary>
        /// Method names follow the same tab and index mapping as GetActionFieldName, so the invoked
        /// method matches the button whose availability was checked.
        /// </summary>
        private string GetActionMethodName(int type, int index)
        {
            if (type == 1)
            {
                return index == 0 ? "SaveSocial" : "ResetSocial";
            }
            if (type == 2)
            {
                return index == 0 ? "SaveFlag" : "ResetFlag";
            }
            return index == 0 ? "SaveProperty" : "ResetProperty";
        }

        /// <summary>
        /// Same label order as the tab labels: visible label, then including inactive children,
        /// then the cleaned fallback when neither differs from the GameObject name.
        /// </summary>
        private string ReadComponentLabel(Component component, string fallback)
        {
            if (component != null && component.gameObject != null)
            {
                string label = UiTextReader.GetLabel(component.gameObject);
                if (label.Length == 0 || label == component.gameObject.name)
                {
                    label = UiTextReader.GetLabelIncludingInactive(component.gameObject);
                }
                if (label.Length > 0 && label != component.gameObject.name)
                {
                    return label;
                }
            }
            return AccessibleText.Clean(fallback);
        }

        /// <summary>
        /// A button is available only when its GameObject is active. A bool Active property then
        /// decides, else a bool _active field, else its Selectable must be active and interactable,
        /// and a button with no Selectable counts as available.
        /// </summary>
        private bool IsMenuButtonAvailable(Component component)
        {
            if (component == null || component.gameObject == null || !component.gameObject.activeInHierarchy)
            {
                return false;
            }

            object active = GetPropertyValue(component, "Active");
            if (active is bool)
            {
                return (bool)active;
            }

            active = GetFieldValue(component, "_active");
            if (active is bool)
            {
                return (bool)active;
            }

            Selectable selectable = FindSelectable(component.gameObject);
            return selectable == null || (selectable.IsActive() && selectable.IsInteractable());
        }

        /// <summary>
        /// Null when no row is focused.
        /// </summary>
        private Selectable CurrentItemSelectable()
        {
            if (_itemIndex < 0 || _itemIndex >= _items.Count)
            {
                return null;
            }
            return _items[_itemIndex].Selectable;
        }

        private Component CurrentItemComponent()
        {
            if (_itemIndex < 0 || _itemIndex >= _items.Count)
            {
                return null;
            }
            return _items[_itemIndex].Component;
        }

        /// <summary>
        /// Compares by reference, so a row is found again only if the rebuilt list holds the very
        /// same component object.
        /// </summary>
        private int FindItemIndex(Component component)
        {
            if (component == null)
            {
                return -1;
            }
            for (int i = 0; i < _items.Count; i++)
            {
                if (object.ReferenceEquals(_items[i].Component, component))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Searches the panel's active legacy Text components first, then the TextMeshPro ones, for
        /// the first cleaned string that LooksLikePageTitle accepts; otherwise it returns a fixed
        /// title.
        /// </summary>
        private string ReadPageTitle(Component panel)
        {
            if (panel == null || panel.gameObject == null)
            {
                return "二周目属性继承";
            }

            // The search includes inactive children, and each inactive one is filtered out below.
            Text[] uiTexts = panel.gameObject.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < uiTexts.Length; i++)
            {
                Text text = uiTexts[i];
                if (text == null || text.gameObject == null || !text.gameObject.activeInHierarchy)
                {
                    continue;
                }
                string value = AccessibleText.Clean(text.text);
                if (LooksLikePageTitle(value))
                {
                    return value;
                }
            }

            TMPro.TMP_Text[] tmpTexts = panel.gameObject.GetComponentsInChildren<TMPro.TMP_Text>(true);
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                TMPro.TMP_Text text = tmpTexts[i];
                if (text == null || text.gameObject == null || !text.gameObject.activeInHierarchy)
                {
                    continue;
                }
                string value = AccessibleText.Clean(text.text);
                if (LooksLikePageTitle(value))
                {
                    return value;
                }
            }

            return "二周目属性继承";
        }

        /// <summary>
        /// Accepts a text containing any of three fixed substrings; empty text never matches.
        /// </summary>
        private static bool LooksLikePageTitle(string text)
        {
            return text.Length > 0 &&
                (text.IndexOf("继承", StringComparison.Ordinal) >= 0 ||
                 text.IndexOf("繼承", StringComparison.Ordinal) >= 0 ||
                 text.IndexOf("二周目", StringComparison.Ordinal) >= 0);
        }

        /// <summary>
        /// Prefers a fate value found on a row of the three lists and falls back to the player's
        /// stat manager; an empty string means neither source gave a number.
        /// </summary>
        private string ReadFatePoints(Component panel)
        {
            string displayed = ReadFatePointsFromItems(panel);
            if (displayed.Length > 0)
            {
                return displayed;
            }

            // Tries two spellings of the enum member name, since Enum.Parse needs an exact match.
            string stat = ReadPlayerStatFinalValue("命運");
            if (stat.Length == 0)
            {
                stat = ReadPlayerStatFinalValue("命运");
            }
            return stat;
        }

        /// <summary>
        /// The lists are checked in the order property, social, flag, and the first that yields a
        /// number wins.
        /// </summary>
        private string ReadFatePointsFromItems(Component panel)
        {
            string property = ReadFatePointsFromList(GetFieldValue(panel, "_propertyList") as IList);
            if (property.Length > 0)
            {
                return property;
            }
            string social = ReadFatePointsFromList(GetFieldValue(panel, "_socialList") as IList);
            if (social.Length > 0)
            {
                return social;
            }
            return ReadFatePointsFromList(GetFieldValue(panel, "_flagList") as IList);
        }

        /// <summary>
        /// Returns the first row whose _fateStat object has an int FinalValue; GetFieldValue and
        /// GetPropertyValue return null for missing members, so rows without that field are passed
        /// over.
        /// </summary>
        private string ReadFatePointsFromList(IList list)
        {
            if (list == null)
            {
                return string.Empty;
            }
            for (int i = 0; i < list.Count; i++)
            {
                object item = list[i];
                object fateStat = GetFieldValue(item, "_fateStat");
                object value = GetPropertyValue(fateStat, "FinalValue");
                if (value is int)
                {
                    return ((int)value).ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds the manager type by full name among the loaded assemblies, reads its static
        /// Instance and then Stats, and calls a Get method with the parsed enum member; any missing
        /// piece or exception yields an empty string.
        /// </summary>
        private string ReadPlayerStatFinalValue(string enumName)
        {
            Type managerType = FindType("Mortal.Core.PlayerStatManagerData");
            // Passing the Type makes GetPropertyValue read a static property with a null target.
            object instance = GetPropertyValue(managerType, "Instance");
            object stats = GetPropertyValue(instance, "Stats");
            if (stats == null)
            {
                return string.Empty;
            }

            MethodInfo method = stats.GetType().GetMethod("Get", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (method == null)
            {
                return string.Empty;
            }

            ParameterInfo[] parameters = method.GetParameters();
            // Requires exactly one parameter, of an enum type, so that the name can be parsed into
            // it.
            if (parameters.Length != 1 || !parameters[0].ParameterType.IsEnum)
            {
                return string.Empty;
            }

            object enumValue;
            try
            {
                // Enum.Parse throws when the name is not a member of the enum; that case is caught
                // and reported as empty.
                enumValue = Enum.Parse(parameters[0].ParameterType, enumName);
            }
            catch
            {
                return string.Empty;
            }

            object playerStat;
            try
            {
                playerStat = method.Invoke(stats, new[] { enumValue });
            }
            catch
            {
                return string.Empty;
            }

            object final = GetPropertyValue(playerStat, "FinalValue");
            return final is int ? ((int)final).ToString() : string.Empty;
        }

        private bool IsConfirmPanelOpen(Component panel)
        {
            GameObject confirm = GetConfirmPanel(panel);
            return confirm != null && confirm.activeInHierarchy;
        }

        /// <summary>
        /// The confirm dialog is the GameObject stored in _confirmBonusPanel; the result is null
        /// when the field is absent or holds another type.
        /// </summary>
        private static GameObject GetConfirmPanel(Component panel)
        {
            return GetFieldValue(panel, "_confirmBonusPanel") as GameObject;
        }

        /// <summary>
        /// Concatenates what the user can hear: active tab, type cursor, fate points, dialog state,
        /// every tab text, the texts of active rows and both action texts. Because the type cursor
        /// is part of it, moving between tabs also counts as a change on the next probe.
        /// </summary>
        private string BuildPanelSignature(Component panel)
        {
            string value = "type=" + ReadCurrentTypeIndex(panel) + ";focusType=" + _typeIndex +
                ";fate=" + ReadFatePoints(panel) + ";confirm=" + IsConfirmPanelOpen(panel) + ";types=";
            int typeCount = GetTypeCount(panel);
            for (int i = 0; i < typeCount; i++)
            {
                value += "[" + BuildTypeText(panel, i) + "]";
            }
            value += ";items=";
            IList list = ReadCurrentItemList(panel);
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Component component = list[i] as Component;
                    if (component != null && component.gameObject != null && component.gameObject.activeInHierarchy)
                    {
                        value += "[" + ReadItemText(component) + "]";
                    }
                }
            }
            value += ";actions=" + DescribeActions(panel);
            return value;
        }

        /// <summary>
        /// Sets navigation mode None on every Selectable under the panel, inactive ones included.
        /// Navigation is a struct, so it is copied, edited and assigned back.
        /// </summary>
        private static void DisableNativeNavigation(Component panel)
        {
            if (panel == null || panel.gameObject == null)
            {
                return;
            }
            Selectable[] selectables = panel.gameObject.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];
                if (selectable == null)
                {
                    continue;
                }
                Navigation navigation = selectable.navigation;
                // Assigns only when the mode differs, leaving controls that are already disabled
                // untouched.
                if (navigation.mode != Navigation.Mode.None)
                {
                    navigation.mode = Navigation.Mode.None;
                    selectable.navigation = navigation;
                }
            }
        }

        /// <summary>
        /// Visible means the panel GameObject is active in the hierarchy and, if _commonPanel holds
        /// a Component, that component's GameObject is active too.
        /// </summary>
        private static bool IsPanelVisible(Component panel)
        {
            if (panel == null || panel.gameObject == null || !panel.gameObject.activeInHierarchy)
            {
                return false;
            }

            object commonValue = GetFieldValue(panel, "_commonPanel");
            Component common = commonValue as Component;
            return common == null || common.gameObject == null || common.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Returns the object's own Selectable first, otherwise the first one among its children,
        /// inactive ones included.
        /// </summary>
        private static Selectable FindSelectable(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return null;
            }
            Selectable selectable = gameObject.GetComponent<Selectable>();
            if (selectable != null)
            {
                return selectable;
            }
            return gameObject.GetComponentInChildren<Selectable>(true);
        }

        private static string ReadTextField(object instance, string fieldName)
        {
            return ReadTextObject(GetFieldValue(instance, fieldName));
        }

        /// <summary>
        /// Label order: visible label, then a label including inactive children, then the cleaned
        /// GameObject name.
        /// </summary>
        private static string ReadButtonLabel(Button button)
        {
            if (button == null || button.gameObject == null)
            {
                return string.Empty;
            }
            string label = UiTextReader.GetLabel(button.gameObject);
            if (label.Length == 0 || label == button.gameObject.name)
            {
                label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
            }
            if (label.Length > 0 && label != button.gameObject.name)
            {
                return AccessibleText.Clean(label);
            }
            return AccessibleText.Clean(button.gameObject.name);
        }

        /// <summary>
        /// Accepts a legacy Text, a TextMeshPro text or a plain string; any other object, null
        /// included, reaches Clean as null.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            Text uiText = value as Text;
            if (uiText != null)
            {
                return AccessibleText.Clean(uiText.text);
            }
            TMPro.TMP_Text tmpText = value as TMPro.TMP_Text;
            if (tmpText != null)
            {
                return AccessibleText.Clean(tmpText.text);
            }
            return AccessibleText.Clean(value as string);
        }

        /// <summary>
        /// Returns a boxed int directly; anything else is cleaned and parsed, giving -1 when
        /// parsing fails.
        /// </summary>
        private static int ReadInt(object instance, string fieldName)
        {
            object value = GetFieldValue(instance, fieldName);
            if (value is int)
            {
                return (int)value;
            }
            int parsed;
            return int.TryParse(AccessibleText.Clean(value == null ? string.Empty : value.ToString()), out parsed) ? parsed : -1;
        }

        /// <summary>
        /// With includeInactive true, GetComponentsInParent checks the object itself and every
        /// ancestor; types are matched by full name, so the game's types need no compile-time
        /// reference.
        /// </summary>
        private static Component GetParentComponentByType(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return null;
            }
            Component[] components = gameObject.GetComponentsInParent<Component>(true);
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

        /// <summary>
        /// Walks from the runtime type up through its base types, because GetField on a derived
        /// type does not return private fields declared on a base class; a null instance, a missing
        /// field or a read failure gives null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    try
                    {
                        return field.GetValue(instance);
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

        /// <summary>
        /// Accepts an instance or a Type. With a Type, the target is null, so only static
        /// properties produce a value and instance ones fail into null; otherwise the search starts
        /// at the instance's type and goes up through its bases.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance as Type;
            object target = instance;
            if (type == null)
            {
                type = instance != null ? instance.GetType() : null;
            }
            else
            {
                target = null;
            }

            while (type != null)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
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

        /// <summary>
        /// Calls a parameterless method found on the type or a base type; Missing.Value signals
        /// not-found or an exception, which keeps it apart from the null that a void method
        /// returns.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try { return method.Invoke(instance, null); } catch { return Missing.Value; }
                }
                type = type.BaseType;
            }
            return Missing.Value;
        }

        /// <summary>
        /// Calls the first method with this name and exactly one parameter, converting the argument
        /// with Convert.ChangeType; a conversion or invocation failure returns Missing.Value
        /// without trying other overloads.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, object argument)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo method = methods[i];
                    if (method.Name != methodName)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length != 1)
                    {
                        continue;
                    }
                    try
                    {
                        object converted = Convert.ChangeType(argument, parameters[0].ParameterType);
                        return method.Invoke(instance, new[] { converted });
                    }
                    catch
                    {
                        return Missing.Value;
                    }
                }
                type = type.BaseType;
            }
            return Missing.Value;
        }

        /// <summary>
        /// Returns the type with this full name from the first loaded assembly that has it, or
        /// null.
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
        /// Accepts a GameObject or a Component; anything else gives null.
        /// </summary>
        private static GameObject ResolveGameObject(object instance)
        {
            GameObject go = instance as GameObject;
            if (go != null)
            {
                return go;
            }
            Component component = instance as Component;
            return component != null ? component.gameObject : null;
        }

        /// <summary>
        /// With an EventSystem present, it sends a pointer click to the object through
        /// ExecuteEvents; without one, it invokes the Button's onClick directly and ignores
        /// exceptions.
        /// </summary>
        private static void InvokePointerClick(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            EventSystem current = EventSystem.current;
            if (current != null)
            {
                PointerEventData data = new PointerEventData(current);
                ExecuteEvents.Execute(gameObject, data, ExecuteEvents.pointerClickHandler);
                return;
            }

            Button button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                try { button.onClick.Invoke(); } catch { }
            }
        }

        /// <summary>
        /// Log text of both actions, in save-then-reset order.
        /// </summary>
        private string DescribeActions(Component panel)
        {
            ActionEntry save = BuildAction(panel, 0);
            ActionEntry reset = BuildAction(panel, 1);
            return "[" + (save != null ? save.Text : string.Empty) + "][" + (reset != null ? reset.Text : string.Empty) + "]";
        }

        private string DescribeItems()
        {
            string value = string.Empty;
            for (int i = 0; i < _items.Count; i++)
            {
                if (i > 0)
                {
                    value += " | ";
                }
                value += i + ":" + Preview(_items[i].Text);
            }
            return value;
        }

        private string DescribeConfirmButtons()
        {
            string value = string.Empty;
            for (int i = 0; i < _confirmButtons.Count; i++)
            {
                if (i > 0)
                {
                    value += " | ";
                }
                value += i + ":" + Preview(_confirmButtons[i].Label);
            }
            return value;
        }

        /// <summary>
        /// Cleans both parts and joins them with a full-width comma; an empty part drops out, so
        /// ("", "X") gives "X".
        /// </summary>
        private static string Join(string first, string second)
        {
            first = AccessibleText.Clean(first);
            second = AccessibleText.Clean(second);
            if (first.Length == 0)
            {
                return second;
            }
            if (second.Length == 0)
            {
                return first;
            }
            return first + "，" + second;
        }

        /// <summary>
        /// Log names for region 0, region 2 and every other value.
        /// </summary>
        private static string RegionName(int region)
        {
            return region == 0 ? "types" : (region == 2 ? "actions" : "items");
        }

        private static string ObjectName(object value)
        {
            Component component = value as Component;
            if (component != null)
            {
                return component.GetType().FullName + ":" + (component.gameObject != null ? component.gameObject.name : "<no-gameobject>");
            }
            GameObject go = value as GameObject;
            if (go != null)
            {
                return "GameObject:" + go.name;
            }
            return value == null ? "<null>" : value.GetType().FullName;
        }

        /// <summary>
        /// Maps Missing.Value to "missing-or-failed", null (a void method's result) to "ok", and
        /// any other result to its ToString.
        /// </summary>
        private static string ResultName(object result)
        {
            if (object.ReferenceEquals(result, Missing.Value))
            {
                return "missing-or-failed";
            }
            return result == null ? "ok" : result.ToString();
        }

        /// <summary>
        /// Cleans the text and cuts it to 80 characters plus "..." for log lines; a 100-character
        /// text keeps its first 80 characters.
        /// </summary>
        private static string Preview(string text)
        {
            text = AccessibleText.Clean(text);
            if (text.Length <= 80)
            {
                return text;
            }
            return text.Substring(0, 80) + "...";
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("FateBonusNavigator " + message);
        }

        /// <summary>
        /// Writes at most one message per 10000000 ticks (one second); messages inside that window
        /// are dropped, not queued.
        /// </summary>
        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < 10000000)
            {
                return;
            }
            _lastDiagnosticTicks = now;
            Log(message);
        }

        /// <summary>
        /// Snapshot of one row taken in AddItem; Name and Text are used only for logging, while
        /// announcements read the row again.
        /// </summary>
        private sealed class ItemEntry
        {
            public readonly Component Component;
            public readonly Selectable Selectable;
            public readonly string Name;
            public readonly string Text;

            public ItemEntry(Component component, Selectable selectable, string name, string text)
            {
                Component = component;
                Selectable = selectable;
                Name = name;
                Text = text;
            }
        }

        /// <summary>
        /// Built fresh on each BuildAction call; Text is the spoken label with its availability,
        /// and Available decides whether SubmitAction may invoke the method.
        /// </summary>
        private sealed class ActionEntry
        {
            public readonly Component Component;
            public readonly string Label;
            public readonly string Text;
            public readonly bool Available;

            public ActionEntry(Component component, string label, string text, bool available)
            {
                Component = component;
                Label = label;
                Text = text;
                Available = available;
            }
        }

        /// <summary>
        /// A confirm dialog button with its label read once, when the buttons are refreshed.
        /// </summary>
        private sealed class ButtonEntry
        {
            public readonly Button Button;
            public readonly string Label;

            public ButtonEntry(Button button, string label)
            {
                Button = button;
                Label = label;
            }
        }
    }
}
