/*
 * Gives keyboard and screen-reader access to a fate bonus panel by reading and driving the game's
 * UI components through reflection. Tick is meant to run once per frame. When it finds a visible
 * panel it attaches to it, and on later frames it rebuilds its item list only when a content
 * signature changes, checked at most every 250 ms. Keys move a cursor over three regions: the type
 * tabs, the items and two actions. They also raise or lower item values and drive a confirm
 * dialog, which takes over all input while it is open. While attached, the navigator empties the
 * panel's keyboard UI/Submit bindings and turns off Unity navigation on the panel's selectables.
 * Reset, or attaching to a different panel, puts those bindings back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace LegendOfMortalAccessibilityMod {
    /// <summary>
    /// One instance follows at most one panel at a time, identified by the panel GameObject's
    /// instance ID. Every other piece of state is cleared when that ID changes or the panel goes
    /// away.
    /// </summary>
    internal sealed class FateBonusNavigator {
        /// <summary>
        /// 250 ms is 250 × 10,000 = 2,500,000 ticks once multiplied by
        /// TimeSpan.TicksPerMillisecond, which is how the value is used below.
        /// </summary>
        private const int ContentProbeIntervalMs = 250;
        /// <summary>
        /// The three region values feed the region switch in BuildCurrentAnnouncement,
        /// SelectCurrent and MoveVertical. RegionName reports any other value as "items".
        /// </summary>
        private const int CursorRegionTypes = 0;
        private const int CursorRegionItems = 1;
        private const int CursorRegionActions = 2;
        /// <summary>
        /// Snapshot of the visible, labelled items in the active tab. It is rebuilt by
        /// RefreshItems, and _itemIndex indexes into it.
        /// </summary>
        private readonly List<ItemEntry> _items = new List<ItemEntry>();
        private readonly List<ButtonEntry> _confirmButtons = new List<ButtonEntry>();
        /// <summary>
        /// Slot 0 holds the button bound to FateBonusCursor.ActionMethod(0) and slot 1 the button
        /// bound to ActionMethod(1); the log calls them start and reset. A slot stays null when no
        /// button matches.
        /// </summary>
        private readonly Button[] _actionButtons = new Button[2];
        /// <summary>
        /// Each pair stores the binding's index in the submit action and its binding as it was
        /// before being emptied, so RestoreNativeKeyboardSubmit can put it back.
        /// </summary>
        private readonly List<KeyValuePair<int, InputBinding>> _keyboardSubmitBindings = new List<KeyValuePair<int, InputBinding>>();
        private InputAction _nativeSubmitAction;
        /// <summary>
        /// Set after actions that are likely to be triggered by a held Space or Enter. While it is
        /// set, Tick swallows input until all three submit keys are released.
        /// </summary>
        private bool _waitForSubmitRelease;
        /// <summary>
        /// Zero means no panel is attached, and IsActive reports exactly this.
        /// </summary>
        private int _rootId;
        /// <summary>
        /// Instance ID of the confirm dialog being driven, or 0 when none is open. TickConfirmPanel
        /// compares it against the current dialog to detect that one has opened or closed.
        /// </summary>
        private int _confirmRootId;
        private int _typeIndex;
        private int _region = CursorRegionItems;
        /// <summary>
        /// -1 means no item is focused. Every reader range-checks it before indexing _items.
        /// </summary>
        private int _itemIndex = -1;
        private int _actionIndex;
        private int _confirmIndex = -1;
        /// <summary>
        /// UtcNow tick count before which RefreshIfChanged skips the signature check.
        /// </summary>
        private long _nextContentProbeTicks;
        /// <summary>
        /// Starts empty so the first probe after a Reset always differs.
        /// </summary>
        private string _lastSignature = "";

        public bool IsActive {
            get {
                return _rootId != 0;
            }
        }

        /// <summary>
        /// Returns true only when the object, or the object a component sits on, is inside a
        /// FateBonusPanel that IsPanelVisible accepts. The ancestor search includes inactive
        /// parents.
        /// </summary>
        public bool OwnsObject(object instance) {
            GameObject gameObject = ResolveGameObject(instance);
            if (gameObject == null) {
                return false;
            }
            Component panel = GetParentComponentByType(gameObject, "Mortal.Core.FateBonusPanel");
            return panel != null && IsPanelVisible(panel);
        }

        /// <summary>
        /// Returns false only when no visible panel exists, after clearing all state. Every other
        /// path returns true, even when no key was pressed, so while a panel is shown the whole
        /// frame counts as handled here.
        /// </summary>
        public bool Tick() {
            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.FateBonusPanel");
            if (panel == null || !IsPanelVisible(panel)) {
                Reset();
                return false;
            }
            // A new instance ID means a different panel object, so the navigator attaches afresh
            // and does not reuse the cursor.
            int rootId = panel.gameObject.GetInstanceID();
            if (rootId != _rootId) {
                Attach(panel, rootId);
            } else {
                RefreshIfChanged(panel);
            }

            // The confirm dialog gets the frame first. While it is open, or on the frame it
            // closes, none of the panel keys below are read.
            if (TickConfirmPanel(panel)) {
                return true;
            }
            // Stops the Space or Enter press that confirmed or cancelled something from also
            // submitting in the main panel.
            if (WaitForSubmitRelease()) {
                return true;
            }

            // F1 reads help for the focused item, using its _rule, _addPoint and _fateCost fields.
            // When nothing is focused, item is null, the rule becomes "" and both numbers come
            // back as -1 from ReadInt.
            if (Input.GetKeyDown(KeyCode.F1)) {
                Component item = CurrentItemComponent();
                object rule = GetFieldValue(item, "_rule");
                // The UtcNow tick count makes each announcement key different from the one before,
                // even when the panel and message are the same.
                string operationKey = "fate-bonus-help:" + _rootId + ":" + DateTime.UtcNow.Ticks;
                AccessibilityRuntime.AnnounceReadOnly(operationKey, FateBonusText.Help(rule != null ? rule.ToString() : "", ReadInt(item, "_addPoint"), ReadInt(item, "_fateCost")));
                return true;
            }
            if (Input.GetKeyDown(KeyCode.H)) {
                AnnounceFatePoints(panel);
                return true;
            }
            // The Ctrl checks must come before the plain arrow checks. GetKeyDown(LeftArrow) is
            // also true on Ctrl+Left, so the plain checks would otherwise move the region instead
            // of changing a value.
            bool control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            if (control && Input.GetKeyDown(KeyCode.LeftArrow)) {
                Log("Key Ctrl+LeftArrow region=" + RegionName(_region) + " itemIndex=" + _itemIndex);
                // Ctrl+Left and Ctrl+Right change values only in the items region. In the other
                // regions they just repeat the current announcement.
                if (_region == CursorRegionItems) {
                    AdjustCurrentItem(panel, -1);
                } else {
                    AnnounceCurrent(panel);
                }
                return true;
            }
            if (control && Input.GetKeyDown(KeyCode.RightArrow)) {
                Log("Key Ctrl+RightArrow region=" + RegionName(_region) + " itemIndex=" + _itemIndex);
                if (_region == CursorRegionItems) {
                    AdjustCurrentItem(panel, 1);
                } else {
                    AnnounceCurrent(panel);
                }
                return true;
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                Log("Key LeftArrow region=" + RegionName(_region));
                MoveRegion(panel, -1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow)) {
                Log("Key RightArrow region=" + RegionName(_region));
                MoveRegion(panel, 1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.UpArrow)) {
                Log("Key UpArrow region=" + RegionName(_region));
                MoveVertical(panel, -1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow)) {
                Log("Key DownArrow region=" + RegionName(_region));
                MoveVertical(panel, 1);
                return true;
            }
            // Space, Return and keypad Enter are all treated as submit. The same three keys are
            // held-checked in WaitForSubmitRelease.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
                Log("Key Submit region=" + RegionName(_region) + " typeIndex=" + _typeIndex + " itemIndex=" + _itemIndex + " actionIndex=" + _actionIndex);
                SubmitCurrent(panel);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Restores the native submit bindings before dropping the action reference, so the game's
        /// keyboard submit works again once the navigator lets go.
        /// </summary>
        public void Reset() {
            if (_rootId != 0) {
                Log("Reset");
            }
            _items.Clear();
            _confirmButtons.Clear();
            Array.Clear(_actionButtons, 0, _actionButtons.Length);
            RestoreNativeKeyboardSubmit();
            _waitForSubmitRelease = false;
            _rootId = 0;
            _confirmRootId = 0;
            _region = CursorRegionItems;
            _typeIndex = 0;
            _itemIndex = -1;
            _actionIndex = 0;
            _confirmIndex = -1;
            _lastSignature = "";
            _nextContentProbeTicks = 0;
        }

        /// <summary>
        /// The order matters. Old bindings are restored before new ones are emptied, and the action
        /// buttons are cached before RefreshItems and SelectCurrent, which read them through
        /// DescribeActions and BuildAction.
        /// </summary>
        private void Attach(Component panel, int rootId) {
            RestoreNativeKeyboardSubmit();
            _rootId = rootId;
            _region = CursorRegionItems;
            // ReadCurrentTypeIndex never returns a negative value, so the type cursor starts on
            // the tab the panel currently shows.
            _typeIndex = ReadCurrentTypeIndex(panel);
            if (_typeIndex < 0) {
                _typeIndex = 0;
            }
            // Starting at -1 gives RefreshItems no previous item to look for, so the cursor falls
            // back to MoveIndex(-1, 0, count) and then to 0 when that is still negative.
            _itemIndex = -1;
            _actionIndex = 0;
            CacheActionButtons(panel);
            BlockNativeKeyboardSubmit(panel);
            DisableNativeNavigation(panel);
            RefreshItems(panel, "attach");
            if (_itemIndex < 0 && _items.Count > 0) {
                _itemIndex = 0;
            }
            SelectCurrent(panel);
            // The first content probe is pushed 250 ms ahead because RefreshItems has just stored
            // a fresh signature.
            _nextContentProbeTicks = DateTime.UtcNow.Ticks + ContentProbeIntervalMs * TimeSpan.TicksPerMillisecond;
            Log("Attach root=" + ObjectName(panel) + " region=" + RegionName(_region) + " typeIndex=" + _typeIndex + " itemIndex=" + _itemIndex + " items=" + _items.Count + " actions=" + DescribeActions(panel) + " fate=" + ReadFatePoints(panel) + " signature=" + Preview(_lastSignature) + " candidates=" + DescribeItems());
            // The page announcement has a fixed F1 hint joined after it with the full-width comma
            // that Join uses.
            AccessibilityRuntime.AnnounceReadOnly("fate-bonus-page:" + _rootId + ":" + DateTime.UtcNow.Ticks, Join(BuildPageAnnouncement(panel), "F1朗读操作和当前项目的加减规则"));
        }

        /// <summary>
        /// Throttled change check. It runs at most once per 250 ms, and a full rebuild happens only
        /// when the text signature differs from the last one stored.
        /// </summary>
        private void RefreshIfChanged(Component panel) {
            long now = DateTime.UtcNow.Ticks;
            if (now < _nextContentProbeTicks) {
                return;
            }
            // The next probe time is set before the comparison, so unchanged content still waits a
            // full interval before the next check.
            _nextContentProbeTicks = now + ContentProbeIntervalMs * TimeSpan.TicksPerMillisecond;
            string signature = BuildPanelSignature(panel);
            if (signature == _lastSignature) {
                return;
            }
            Log("Refresh content changed old=" + Preview(_lastSignature) + " new=" + Preview(signature));
            RefreshItems(panel, "signature");
            // Navigation is turned off again because a rebuild may bring in selectables that still
            // have Unity's default navigation mode.
            DisableNativeNavigation(panel);
        }

        /// <summary>
        /// Rebuilds _items from the active tab's list and tries to keep focus on the same component
        /// object. If that item is gone, it moves the previous index through
        /// FateBonusCursor.MoveIndex with a step of 0 over the new count, and uses 0 when that is
        /// still negative and items exist.
        /// </summary>
        private void RefreshItems(Component panel, string reason) {
            Component previousItem = CurrentItemComponent();
            int previousIndex = _itemIndex;
            _items.Clear();
            int activeType = ReadCurrentTypeIndex(panel);
            // The type cursor is replaced by the active tab only when it lies outside 0 to
            // count-1. A valid cursor sitting on a tab other than the active one is kept.
            if (activeType >= 0 && (_typeIndex < 0 || _typeIndex >= GetTypeCount(panel))) {
                _typeIndex = activeType;
            }
            IList list = ReadCurrentItemList(panel);
            if (list != null) {
                for (int i = 0; i < list.Count; i++) {
                    Component component = list[i] as Component;
                    // AddItem does its own null check, so entries that are not Components are
                    // dropped there.
                    AddItem(component);
                }
            }
            _itemIndex = FindItemIndex(previousItem);
            if (_itemIndex < 0) {
                _itemIndex = FateBonusCursor.MoveIndex(previousIndex, 0, _items.Count);
            }
            if (_itemIndex < 0 && _items.Count > 0) {
                _itemIndex = 0;
            }
            // Brings the action cursor back into the range of the two action slots, using the same
            // MoveIndex helper with a step of 0.
            _actionIndex = FateBonusCursor.MoveIndex(_actionIndex, 0, 2);
            // The signature is stored after the rebuild, so the next probe compares against this
            // state rather than the one that triggered the refresh.
            _lastSignature = BuildPanelSignature(panel);
            Log("Refresh reason=" + reason + " activeType=" + activeType + " typeIndex=" + _typeIndex + " previousIndex=" + previousIndex + " itemIndex=" + _itemIndex + " items=" + _items.Count + " actions=" + DescribeActions(panel) + " fate=" + ReadFatePoints(panel) + " signature=" + Preview(_lastSignature) + " candidates=" + DescribeItems());
        }

        /// <summary>
        /// Left and Right change the region through FateBonusCursor.MoveRegion, then select the
        /// region's own current element and announce it. The per-region indexes are kept unchanged.
        /// </summary>
        private void MoveRegion(Component panel, int direction) {
            _region = FateBonusCursor.MoveRegion(_region, direction);
            SelectCurrent(panel);
            Log("MoveRegion direction=" + direction + " region=" + RegionName(_region) + " typeIndex=" + _typeIndex + " itemIndex=" + _itemIndex + " actionIndex=" + _actionIndex);
            AnnounceCurrent(panel);
        }

        /// <summary>
        /// Up and Down move only the index of the current region. Types are counted through
        /// GetTypeCount, items through _items.Count, and actions through the two fixed slots.
        /// </summary>
        private void MoveVertical(Component panel, int direction) {
            if (_region == CursorRegionTypes) {
                _typeIndex = FateBonusCursor.MoveIndex(_typeIndex, direction, GetTypeCount(panel));
            } else if (_region == CursorRegionItems) {
                _itemIndex = FateBonusCursor.MoveIndex(_itemIndex, direction, _items.Count);
            } else {
                _actionIndex = FateBonusCursor.MoveIndex(_actionIndex, direction, 2);
            }
            SelectCurrent(panel);
            Log("MoveVertical direction=" + direction + " region=" + RegionName(_region) + " typeIndex=" + _typeIndex + " itemIndex=" + _itemIndex + " actionIndex=" + _actionIndex);
            AnnounceCurrent(panel);
        }

        /// <summary>
        /// In the items region, submit changes nothing and only reselects and rereads the item.
        /// Values are changed with Ctrl+Left and Ctrl+Right.
        /// </summary>
        private void SubmitCurrent(Component panel) {
            if (_region == CursorRegionTypes) {
                SubmitType(panel);
            } else if (_region == CursorRegionActions) {
                SubmitAction(panel);
            } else {
                SelectCurrent(panel);
                AnnounceCurrent(panel);
            }
        }

        /// <summary>
        /// Switches the panel's tab by calling its one-argument ChangePanel with the type index. It
        /// returns early when the index is out of range or the tab is already active.
        /// </summary>
        private void SubmitType(Component panel) {
            int count = GetTypeCount(panel);
            if (_typeIndex < 0 || _typeIndex >= count) {
                Log("SubmitType ignored invalid index=" + _typeIndex + " count=" + count);
                AnnounceCurrent(panel);
                return;
            }
            int before = ReadCurrentTypeIndex(panel);
            if (before == _typeIndex) {
                Log("SubmitType no-op index=" + _typeIndex);
                AnnounceCurrent(panel);
                return;
            }
            // The reflection helper passes the int to the first one-parameter ChangePanel it
            // finds, after Convert.ChangeType. It returns Missing.Value when no such method exists
            // or the call throws, and the log shows this through ResultName.
            object result = InvokeMethod(panel, "ChangePanel", _typeIndex);
            int after = ReadCurrentTypeIndex(panel);
            Log("SubmitType index=" + _typeIndex + " before=" + before + " after=" + after + " result=" + ResultName(result) + " confirmOpen=" + IsConfirmPanelOpen(panel));
            // The tab read back after the call is what counts. If the panel refused the change,
            // the cursor snaps back to the tab actually shown.
            if (after >= 0) {
                _typeIndex = after;
            }
            RefreshItems(panel, "submit-type");
            SelectCurrent(panel);
            AnnounceCurrent(panel);
        }

        /// <summary>
        /// Fires the focused action by sending a pointer click to its button, then decides what to
        /// say from the panel's state afterwards.
        /// </summary>
        private void SubmitAction(Component panel) {
            ActionEntry action = BuildAction(panel, _actionIndex);
            if (action == null) {
                Log("SubmitAction ignored missing action index=" + _actionIndex);
                AnnounceCurrent(panel);
                return;
            }
            if (!action.Available) {
                Log("SubmitAction unavailable label=" + action.Label + " actionIndex=" + _actionIndex);
                // For an unavailable action, the text from FateBonusText.Action already includes
                // its availability, so that text is read and nothing is clicked.
                AccessibilityRuntime.AnnounceReadOnly("fate-bonus-action-unavailable:" + _rootId + ":" + _actionIndex + ":" + DateTime.UtcNow.Ticks, action.Text);
                return;
            }
            string method = FateBonusCursor.ActionMethod(_actionIndex);
            string fateBefore = ReadFatePoints(panel);
            InvokePointerClick(action.Component.gameObject);
            Log("SubmitAction label=" + action.Label + " method=" + method + " actionIndex=" + _actionIndex + " confirmOpen=" + IsConfirmPanelOpen(panel) + " fateBefore=" + fateBefore + " fateAfter=" + ReadFatePoints(panel));
            // A confirm dialog that opened from the click is taken over at once. This call records
            // its ID, picks the default button, sets the submit-release wait and reads the prompt.
            if (IsConfirmPanelOpen(panel)) {
                TickConfirmPanel(panel);
                return;
            }
            // Action 0 is the one whose result is expected to be a confirm dialog. When none
            // appeared, a retry message is read instead of the reset message.
            if (_actionIndex == 0) {
                AccessibilityRuntime.AnnounceReadOnly("fate-bonus-start-failed:" + _rootId + ":" + DateTime.UtcNow.Ticks, "未能打开开始确认，请重试");
                return;
            }
            // The other action (index 1) changes the items, so the list is rebuilt before the fate
            // points are read out.
            RefreshItems(panel, "submit-action");
            SelectCurrent(panel);
            AccessibilityRuntime.AnnounceReadOnly("fate-bonus-action:" + _rootId + ":" + _actionIndex + ":" + DateTime.UtcNow.Ticks, Join("已全部复原", FateBonusText.FatePoints(ReadFatePoints(panel))));
        }

        /// <summary>
        /// Calls the focused item's parameterless AddPoint or MinusPoint. It counts the call as
        /// effective when the item text, the fate points, _currentAdd or _usedFatePoint differ
        /// afterwards. For example, if _currentAdd goes from 1 to 2 while the text stays the same,
        /// valueChanged is still true.
        /// </summary>
        private void AdjustCurrentItem(Component panel, int direction) {
            if (_itemIndex < 0 || _itemIndex >= _items.Count) {
                Log("AdjustItem ignored empty index=" + _itemIndex + " count=" + _items.Count);
                AnnounceCurrent(panel);
                return;
            }
            ItemEntry item = _items[_itemIndex];
            string before = ReadItemText(item.Component);
            string fateBefore = ReadFatePoints(panel);
            int currentAddBefore = ReadInt(item.Component, "_currentAdd");
            int usedFatePointBefore = ReadInt(item.Component, "_usedFatePoint");
            // The item is selected before the call, so the game's component sees it as the current
            // selection.
            SelectCurrent(panel);
            object result = InvokeMethod(item.Component, direction > 0 ? "AddPoint" : "MinusPoint");
            string after = ReadItemText(item.Component);
            string fateAfter = ReadFatePoints(panel);
            bool valueChanged = before != after ||
                fateBefore != fateAfter ||
                currentAddBefore != ReadInt(item.Component, "_currentAdd") ||
                usedFatePointBefore != ReadInt(item.Component, "_usedFatePoint");
            // Only used for the log. It records whether the add or minus button was enabled and,
            // for minus, the item's _rule.
            string capability = DescribeAdjustmentCapability(item.Component, direction);
            Log("AdjustItem direction=" + direction + " itemIndex=" + _itemIndex + " item=" + item.Name + " component=" + ObjectName(item.Component) + " capability=" + capability + " before=" + Preview(before) + " after=" + Preview(after) + " fateBefore=" + fateBefore + " fateAfter=" + fateAfter + " changed=" + valueChanged + " result=" + ResultName(result));
            RefreshItems(panel, "adjust-item");
            SelectCurrent(panel);
            // The message compares the fate points read before the call with a fresh read after
            // the rebuild, so a spend or refund can be reported.
            string message = FateBonusText.Adjustment(BuildCurrentAnnouncement(panel), fateBefore, ReadFatePoints(panel), valueChanged, direction);
            // _itemIndex here is the index after RefreshItems, which can differ from the adjusted
            // item's old index if the list changed order.
            AccessibilityRuntime.AnnounceReadOnly("fate-bonus-adjust:" + _rootId + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks, message);
        }

        private void AnnounceFatePoints(Component panel) {
            string points = ReadFatePoints(panel);
            string message = FateBonusText.FatePoints(points);
            Log("AnnounceFatePoints value=" + points + " text=" + message);
            AccessibilityRuntime.AnnounceReadOnly("fate-bonus-points:" + _rootId + ":" + DateTime.UtcNow.Ticks, message);
        }

        /// <summary>
        /// Nothing is read when the built text is empty. This happens, for example, when
        /// BuildAction gets an index outside 0 to 1.
        /// </summary>
        private void AnnounceCurrent(Component panel) {
            string message = BuildCurrentAnnouncement(panel);
            if (message.Length == 0) {
                return;
            }
            Log("AnnounceCurrent region=" + RegionName(_region) + " typeIndex=" + _typeIndex + " itemIndex=" + _itemIndex + " actionIndex=" + _actionIndex + " text=" + Preview(message));
            AccessibilityRuntime.AnnounceReadOnly("fate-bonus-current:" + _rootId + ":" + RegionName(_region) + ":" + DateTime.UtcNow.Ticks, message);
        }

        /// <summary>
        /// Runs the confirm dialog and returns true whenever it has used the frame. That covers
        /// every frame while the dialog is open, plus the single frame on which an open dialog is
        /// found closed.
        /// </summary>
        private bool TickConfirmPanel(Component panel) {
            GameObject confirm = GetConfirmPanel(panel);
            if (confirm == null || !confirm.activeInHierarchy) {
                // The closed branch runs every frame. wasOpen is what limits the cancel handling
                // to the one frame after a close.
                bool wasOpen = _confirmRootId != 0;
                if (_confirmRootId != 0) {
                    Log("ConfirmReset");
                }
                _confirmRootId = 0;
                _confirmIndex = -1;
                _confirmButtons.Clear();
                // A close counts as a cancel unless the panel's _isFinished field reads as true. A
                // missing or non-bool field also counts as not finished, so the allocation is
                // rebuilt and the cancel is read out.
                if (wasOpen && (!(GetFieldValue(panel, "_isFinished") is bool) || !(bool)GetFieldValue(panel, "_isFinished"))) {
                    _waitForSubmitRelease = true;
                    RefreshItems(panel, "cancel-start");
                    SelectCurrent(panel);
                    AccessibilityRuntime.AnnounceReadOnly("fate-bonus-cancel:" + _rootId + ":" + DateTime.UtcNow.Ticks, Join("已取消开始游戏，保留当前分配", BuildCurrentAnnouncement(panel)));
                }
                return wasOpen;
            }
            int confirmId = confirm.GetInstanceID();
            // A new dialog ID means a dialog has just opened, or been replaced. Its buttons are
            // collected and the default is focused. The submit-release wait then stops the Enter
            // that opened it from pressing a dialog button on the same hold.
            if (confirmId != _confirmRootId) {
                RefreshConfirmButtons(confirm);
                _confirmRootId = confirmId;
                _confirmIndex = FindDefaultConfirmIndex(panel);
                _waitForSubmitRelease = true;
                SelectConfirmCurrent();
                AnnounceConfirm(confirm, true);
                return true;
            }
            // Escape clicks the first available dialog button whose persistent onClick calls
            // CloseConfirmPanel on the panel. The call back into this method handles the close at
            // once. Escape is consumed even when no such button exists.
            if (Input.GetKeyDown(KeyCode.Escape)) {
                for (int i = 0; i < _confirmButtons.Count; i++) {
                    Button button = _confirmButtons[i].Button;
                    if (IsBoundToPanel(button, panel, "CloseConfirmPanel") && IsMenuButtonAvailable(button)) {
                        Log("ConfirmCancel root=" + confirm.name + " index=" + i);
                        InvokePointerClick(button.gameObject);
                        TickConfirmPanel(panel);
                        break;
                    }
                }
                return true;
            }
            // Escape is checked before this, so a dialog can still be cancelled while a submit key
            // is held.
            if (WaitForSubmitRelease()) {
                return true;
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow)) {
                MoveConfirm(-1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow)) {
                MoveConfirm(1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
                SubmitConfirmCurrent(panel);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Keeps only buttons that are active in the hierarchy and have a non-empty label, in
        /// GetComponentsInChildren order. That order is what the left/right and up/down movement
        /// follows.
        /// </summary>
        private void RefreshConfirmButtons(GameObject confirm) {
            _confirmButtons.Clear();
            Button[] buttons = confirm.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++) {
                Button button = buttons[i];
                if (button != null && button.gameObject != null && button.gameObject.activeInHierarchy) {
                    string label = ReadButtonLabel(button);
                    if (label.Length > 0) {
                        _confirmButtons.Add(new ButtonEntry(button, label));
                    }
                }
            }
            // Clamps an old index to the new count. With no buttons this gives -1, which every
            // dialog method treats as nothing focused.
            if (_confirmIndex >= _confirmButtons.Count) {
                _confirmIndex = _confirmButtons.Count - 1;
            }
            Log("ConfirmRefresh root=" + confirm.name + " buttons=" + DescribeConfirmButtons());
        }

        /// <summary>
        /// Prefers the button that the panel's _confirmSelected field points to. Otherwise it uses
        /// the first collected button, or -1 when there are none.
        /// </summary>
        private int FindDefaultConfirmIndex(Component panel) {
            Selectable selected = GetFieldValue(panel, "_confirmSelected") as Selectable;
            for (int i = 0; i < _confirmButtons.Count; i++) {
                if (_confirmButtons[i].Button == selected) {
                    return i;
                }
            }
            return _confirmButtons.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Left and Up move back and Right and Down move forward, through ConfirmDialogCursor.Move
        /// over the collected buttons. Only the button label is reread, not the dialog prompt.
        /// </summary>
        private void MoveConfirm(int direction) {
            if (_confirmButtons.Count == 0) {
                return;
            }
            _confirmIndex = ConfirmDialogCursor.Move(_confirmIndex, direction, _confirmButtons.Count);
            SelectConfirmCurrent();
            AnnounceConfirm(null, false);
        }

        /// <summary>
        /// The submit-release flag is set before the click, so the held key cannot trigger anything
        /// else until it is released. The follow-up TickConfirmPanel call sees at once whether the
        /// dialog closed.
        /// </summary>
        private void SubmitConfirmCurrent(Component panel) {
            if (_confirmIndex < 0 || _confirmIndex >= _confirmButtons.Count) {
                return;
            }
            Button button = _confirmButtons[_confirmIndex].Button;
            if (!IsMenuButtonAvailable(button)) {
                Log("ConfirmSubmit unavailable index=" + _confirmIndex);
                return;
            }
            Log("ConfirmSubmit index=" + _confirmIndex + " label=" + _confirmButtons[_confirmIndex].Label + " object=" + ObjectName(button));
            _waitForSubmitRelease = true;
            InvokePointerClick(button.gameObject);
            TickConfirmPanel(panel);
        }

        private void SelectConfirmCurrent() {
            if (_confirmIndex < 0 || _confirmIndex >= _confirmButtons.Count) {
                return;
            }
            try {
                _confirmButtons[_confirmIndex].Button.Select();
            } catch (Exception ex) {
                Log("ConfirmSelect failed error=" + ex.Message);
            }
        }

        /// <summary>
        /// On opening, the prompt is the cleaned label of the dialog object, followed by the
        /// focused button's label. When moving, only the button label is read.
        /// </summary>
        private void AnnounceConfirm(GameObject confirm, bool includePrompt) {
            string message = "";
            if (includePrompt && confirm != null) {
                message = AccessibleText.Clean(UiTextReader.GetLabel(confirm));
            }
            if (_confirmIndex >= 0 && _confirmIndex < _confirmButtons.Count) {
                message = Join(message, _confirmButtons[_confirmIndex].Label);
            }
            if (message.Length == 0) {
                return;
            }
            AccessibilityRuntime.AnnounceReadOnly("fate-bonus-confirm:" + _rootId + ":" + DateTime.UtcNow.Ticks, message);
        }

        private string BuildPageAnnouncement(Component panel) {
            return FateBonusText.Page(ReadPageTitle(panel), ReadFatePoints(panel));
        }

        /// <summary>
        /// Reads the focused element of the current region. The items region reads the item's live
        /// text rather than the snapshot stored at refresh time. With no valid item it falls back
        /// to a fixed empty-list message.
        /// </summary>
        private string BuildCurrentAnnouncement(Component panel) {
            if (_region == CursorRegionTypes) {
                return BuildTypeText(panel, _typeIndex);
            }
            if (_region == CursorRegionActions) {
                ActionEntry action = BuildAction(panel, _actionIndex);
                return action != null ? action.Text : "";
            }
            if (_itemIndex >= 0 && _itemIndex < _items.Count) {
                return ReadItemText(_items[_itemIndex].Component);
            }
            return "没有可继承项目";
        }

        /// <summary>
        /// Joins the current announcement with the fate points text. Join drops whichever part is
        /// empty.
        /// </summary>
        private string BuildItemWithFate(Component panel) {
            string current = BuildCurrentAnnouncement(panel);
            string fate = FateBonusText.FatePoints(ReadFatePoints(panel));
            return Join(current, fate);
        }

        /// <summary>
        /// Turns the navigator's cursor into a real UI selection. Types use the tab button's
        /// Selectable, actions use the cached button's Selectable, and items use the Selectable
        /// stored at refresh time. Nothing is selected when the target cannot be resolved.
        /// </summary>
        private void SelectCurrent(Component panel) {
            Selectable target = null;
            if (_region == CursorRegionTypes) {
                Component button = GetTypeButton(panel, _typeIndex);
                target = FindSelectable(button != null ? button.gameObject : null);
            } else if (_region == CursorRegionActions) {
                ActionEntry action = BuildAction(panel, _actionIndex);
                target = FindSelectable(action != null && action.Component != null ? action.Component.gameObject : null);
            } else {
                target = CurrentItemSelectable();
            }
            if (target != null) {
                // Select can throw from the game's own selection handlers. The error is only
                // logged, so a failed selection does not stop navigation.
                try {
                    target.Select();
                } catch (Exception ex) {
                    Log("SelectCurrent failed selectable=" + ObjectName(target) + " error=" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Skips null and inactive components and items whose built text is empty. Such items
        /// cannot be reached with the cursor.
        /// </summary>
        private void AddItem(Component component) {
            if (component == null || component.gameObject == null || !component.gameObject.activeInHierarchy) {
                return;
            }
            string name = ReadItemName(component);
            string text = ReadItemText(component);
            if (text.Length == 0) {
                return;
            }
            _items.Add(new ItemEntry(component, FindSelectable(component.gameObject), name, text));
        }

        /// <summary>
        /// The final add is _default plus _currentAdd, but only when both fields hold ints. For
        /// example, 2 and 3 give 5. Otherwise null is passed and FateBonusText.Item gets no sum.
        /// </summary>
        private string ReadItemText(Component component) {
            string name = ReadItemName(component);
            string value = ReadTextField(component, "_valueText");
            object defaultValue = GetFieldValue(component, "_default");
            object addValue = GetFieldValue(component, "_currentAdd");
            int? finalAdd = null;
            if (defaultValue is int && addValue is int) {
                finalAdd = (int)defaultValue + (int)addValue;
            }
            return FateBonusText.Item(name, value, finalAdd);
        }

        /// <summary>
        /// Name lookup falls through three sources: the _nameText field, then a UI label that
        /// differs from the object name, then the cleaned GameObject name.
        /// </summary>
        private string ReadItemName(Component component) {
            string name = ReadTextField(component, "_nameText");
            if (name.Length > 0) {
                return name;
            }
            if (component != null && component.gameObject != null) {
                string label = UiTextReader.GetLabel(component.gameObject);
                // A label equal to the object's name is treated as no real label.
                if (label.Length > 0 && label != component.gameObject.name) {
                    return label;
                }
            }
            return component != null && component.gameObject != null ? AccessibleText.Clean(component.gameObject.name) : "";
        }

        /// <summary>
        /// Diagnostic only. It describes whether the matching add or minus button is present and
        /// enabled.
        /// </summary>
        private static string DescribeAdjustmentCapability(Component component, int direction) {
            if (component == null) {
                return "component=null";
            }
            if (direction > 0) {
                return "addButtonEnabled=" + ReadButtonEnabled(component, "_addButton");
            }
            return "rule=" + GetFieldValue(component, "_rule") + ",minusButtonEnabled=" + ReadButtonEnabled(component, "_minusButton");
        }

        /// <summary>
        /// Reports Behaviour.enabled, not Selectable.interactable, and "missing" when the field is
        /// not a Button.
        /// </summary>
        private static string ReadButtonEnabled(Component component, string fieldName) {
            Button button = GetFieldValue(component, fieldName) as Button;
            if (button == null) {
                return "missing";
            }
            return button.enabled.ToString();
        }

        /// <summary>
        /// Tab 1 maps to _socialList and tab 2 to _flagList. Tab 0, and any other index, falls
        /// through to _propertyList.
        /// </summary>
        private IList ReadCurrentItemList(Component panel) {
            int tab = ReadCurrentTypeIndex(panel);
            if (tab < 0) {
                tab = _typeIndex;
            }
            if (tab == 1) {
                return GetFieldValue(panel, "_socialList") as IList;
            }
            if (tab == 2) {
                return GetFieldValue(panel, "_flagList") as IList;
            }
            return GetFieldValue(panel, "_propertyList") as IList;
        }

        /// <summary>
        /// The panel's _currentTab wins when it reads as 0 or more. ReadInt gives -1 when it is
        /// missing or unparseable, and then the first active entry in _panels is used, or 0. The
        /// result is never negative.
        /// </summary>
        private int ReadCurrentTypeIndex(Component panel) {
            int current = ReadInt(panel, "_currentTab");
            if (current >= 0) {
                return current;
            }
            object value = GetFieldValue(panel, "_panels");
            Array panels = value as Array;
            if (panels == null) {
                return 0;
            }
            for (int i = 0; i < panels.Length; i++) {
                Component item = panels.GetValue(i) as Component;
                if (item != null && item.gameObject != null && item.gameObject.activeInHierarchy) {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Uses the length of _menuToggleButtons, or 3 when that field is missing or empty. This
        /// keeps type navigation working without the buttons.
        /// </summary>
        private int GetTypeCount(Component panel) {
            object value = GetFieldValue(panel, "_menuToggleButtons");
            Array buttons = value as Array;
            return buttons != null && buttons.Length > 0 ? buttons.Length : 3;
        }

        private Component GetTypeButton(Component panel, int index) {
            object value = GetFieldValue(panel, "_menuToggleButtons");
            Array buttons = value as Array;
            if (buttons == null || index < 0 || index >= buttons.Length) {
                return null;
            }
            return buttons.GetValue(index) as Component;
        }

        /// <summary>
        /// The current flag compares against the tab the panel reports, not against the navigator's
        /// type cursor.
        /// </summary>
        private string BuildTypeText(Component panel, int index) {
            string label = ReadTypeLabel(panel, index);
            bool current = index == ReadCurrentTypeIndex(panel);
            return FateBonusText.Type(label, current);
        }

        /// <summary>
        /// The active-only label is tried first and the inactive-inclusive search second. Fixed
        /// labels for indexes 1 and 2, and a default for all others, are used when the button is
        /// missing or only has its object name.
        /// </summary>
        private string ReadTypeLabel(Component panel, int index) {
            Component button = GetTypeButton(panel, index);
            if (button != null && button.gameObject != null) {
                string label = UiTextReader.GetLabel(button.gameObject);
                if (label.Length == 0 || label == button.gameObject.name) {
                    label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
                }
                if (label.Length > 0 && label != button.gameObject.name) {
                    return label;
                }
            }
            if (index == 1) {
                return "人际";
            }
            if (index == 2) {
                return "事迹";
            }
            return "属性";
        }

        /// <summary>
        /// Built fresh on each call, so availability always reflects the button's state at that
        /// moment. A null slot gives an entry with Available false.
        /// </summary>
        private ActionEntry BuildAction(Component panel, int index) {
            if (index < 0 || index > 1) {
                return null;
            }
            Component component = _actionButtons[index];
            string label = FateBonusText.ActionLabel(index);
            bool available = IsMenuButtonAvailable(component);
            return new ActionEntry(component, label, FateBonusText.Action(label, available), available);
        }

        /// <summary>
        /// Matches each entry of _interactableButtons against both action method names. A later
        /// match overwrites an earlier one in the same slot, and entries that are not Buttons never
        /// match.
        /// </summary>
        private void CacheActionButtons(Component panel) {
            Array.Clear(_actionButtons, 0, _actionButtons.Length);
            object value = GetFieldValue(panel, "_interactableButtons");
            Array buttons = value as Array;
            if (buttons == null) {
                return;
            }
            foreach (object item in buttons) {
                Button button = item as Button;
                for (int i = 0; i < _actionButtons.Length; i++) {
                    if (IsBoundToPanel(button, panel, FateBonusCursor.ActionMethod(i))) {
                        _actionButtons[i] = button;
                    }
                }
            }
            Log("ActionBindings start=" + ObjectName(_actionButtons[0]) + " reset=" + ObjectName(_actionButtons[1]));
        }

        /// <summary>
        /// Only persistent onClick listeners, the ones configured on the component, can be
        /// inspected here. Listeners added at runtime with AddListener are not seen.
        /// </summary>
        private static bool IsBoundToPanel(Button button, Component panel, string method) {
            if (button == null) {
                return false;
            }
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++) {
                if (button.onClick.GetPersistentTarget(i) == panel && button.onClick.GetPersistentMethodName(i) == method) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empties the override path of every UI/Submit binding whose effective path mentions
        /// &lt;Keyboard&gt;. That keeps the game's submit action off the keyboard while Tick
        /// handles Space and Enter. Gamepad and other bindings are left untouched.
        /// </summary>
        private void BlockNativeKeyboardSubmit(Component panel) {
            InputActionAsset asset = GetFieldValue(panel, "_inputActionAsset") as InputActionAsset;
            _nativeSubmitAction = asset != null ? asset.FindAction("UI/Submit", false) : null;
            if (_nativeSubmitAction == null) {
                return;
            }
            for (int i = 0; i < _nativeSubmitAction.bindings.Count; i++) {
                InputBinding binding = _nativeSubmitAction.bindings[i];
                string path = binding.effectivePath ?? "";
                if (path.IndexOf("<Keyboard>", StringComparison.OrdinalIgnoreCase) >= 0) {
                    // The binding is captured before the override is applied, so the stored copy
                    // holds its pre-block state.
                    _keyboardSubmitBindings.Add(new KeyValuePair<int, InputBinding>(i, binding));
                    _nativeSubmitAction.ApplyBindingOverride(i, "");
                }
            }
            Log("Blocked native keyboard submit bindings=" + _keyboardSubmitBindings.Count);
        }

        /// <summary>
        /// Removes each override and reapplies the captured binding by its index. The list and
        /// action reference are cleared even when a restore fails, so a later restore never
        /// repeats.
        /// </summary>
        private void RestoreNativeKeyboardSubmit() {
            if (_nativeSubmitAction != null) {
                foreach (KeyValuePair<int, InputBinding> item in _keyboardSubmitBindings) {
                    try {
                        _nativeSubmitAction.RemoveBindingOverride(item.Key);
                        _nativeSubmitAction.ApplyBindingOverride(item.Key, item.Value);
                    } catch (Exception ex) {
                        Log("Restore submit binding failed error=" + ex.Message);
                    }
                }
            }
            _keyboardSubmitBindings.Clear();
            _nativeSubmitAction = null;
        }

        /// <summary>
        /// Returns true, consuming the frame, while any submit key is still down. On the first
        /// frame none is held it clears the flag and lets normal handling go on.
        /// </summary>
        private bool WaitForSubmitRelease() {
            if (!_waitForSubmitRelease) {
                return false;
            }
            if (Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter)) {
                return true;
            }
            _waitForSubmitRelease = false;
            return false;
        }

        /// <summary>
        /// Availability is decided in order: a bool Active property, then a bool _active field,
        /// then the Selectable's IsActive and IsInteractable. A component with neither flag nor
        /// Selectable counts as available. A null or inactive component never does.
        /// </summary>
        private bool IsMenuButtonAvailable(Component component) {
            if (component == null || component.gameObject == null || !component.gameObject.activeInHierarchy) {
                return false;
            }
            object activeProperty = GetPropertyValue(component, "Active");
            if (activeProperty is bool) {
                return (bool)activeProperty;
            }
            object activeFieldValue = GetFieldValue(component, "_active");
            if (activeFieldValue is bool) {
                return (bool)activeFieldValue;
            }
            Selectable selectable = FindSelectable(component.gameObject);
            return selectable == null || (selectable.IsActive() && selectable.IsInteractable());
        }

        private Selectable CurrentItemSelectable() {
            if (_itemIndex < 0 || _itemIndex >= _items.Count) {
                return null;
            }
            return _items[_itemIndex].Selectable;
        }

        private Component CurrentItemComponent() {
            if (_itemIndex < 0 || _itemIndex >= _items.Count) {
                return null;
            }
            return _items[_itemIndex].Component;
        }

        /// <summary>
        /// Compares by reference, so an item counts as the same only when it is the same component
        /// instance.
        /// </summary>
        private int FindItemIndex(Component component) {
            if (component == null) {
                return -1;
            }
            for (int i = 0; i < _items.Count; i++) {
                if (object.ReferenceEquals(_items[i].Component, component)) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first active legacy Text whose cleaned text passes LooksLikePageTitle, then
        /// checks TMP text the same way. A fixed title is returned when neither matches or the
        /// panel is missing.
        /// </summary>
        private string ReadPageTitle(Component panel) {
            if (panel == null || panel.gameObject == null) {
                return "二周目属性继承";
            }
            Text[] texts = panel.gameObject.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < texts.Length; i++) {
                if (texts[i] == null || texts[i].gameObject == null || !texts[i].gameObject.activeInHierarchy) {
                    continue;
                }
                string text = AccessibleText.Clean(texts[i].text);
                if (LooksLikePageTitle(text)) {
                    return text;
                }
            }
            TMPro.TMP_Text[] tmp = panel.gameObject.GetComponentsInChildren<TMPro.TMP_Text>(true);
            for (int i = 0; i < tmp.Length; i++) {
                if (tmp[i] == null || tmp[i].gameObject == null || !tmp[i].gameObject.activeInHierarchy) {
                    continue;
                }
                string text = AccessibleText.Clean(tmp[i].text);
                if (LooksLikePageTitle(text)) {
                    return text;
                }
            }
            return "二周目属性继承";
        }

        /// <summary>
        /// A title is any non-empty text containing one of three fixed substrings, compared
        /// ordinally.
        /// </summary>
        private static bool LooksLikePageTitle(string text) {
            return text.Length > 0 && (text.IndexOf("继承", StringComparison.Ordinal) >= 0 || text.IndexOf("繼承", StringComparison.Ordinal) >= 0 || text.IndexOf("二周目", StringComparison.Ordinal) >= 0);
        }

        /// <summary>
        /// Prefers the fate stat attached to the panel's items. Only when none gives an int does it
        /// ask the player stat manager, trying two enum name spellings. The result is "" when every
        /// source fails.
        /// </summary>
        private string ReadFatePoints(Component panel) {
            string value = ReadFatePointsFromItems(panel);
            if (value.Length > 0) {
                return value;
            }
            value = ReadPlayerStatFinalValue("命運");
            if (value.Length == 0) {
                value = ReadPlayerStatFinalValue("命运");
            }
            return value;
        }

        /// <summary>
        /// Lists are searched in a fixed order, property, then social, then flag, and the first int
        /// found wins.
        /// </summary>
        private string ReadFatePointsFromItems(Component panel) {
            string value = ReadFatePointsFromList(GetFieldValue(panel, "_propertyList") as IList);
            if (value.Length > 0) {
                return value;
            }
            value = ReadFatePointsFromList(GetFieldValue(panel, "_socialList") as IList);
            if (value.Length > 0) {
                return value;
            }
            return ReadFatePointsFromList(GetFieldValue(panel, "_flagList") as IList);
        }

        /// <summary>
        /// Reads _fateStat.FinalValue from each item and returns the first value that is an int, as
        /// decimal text.
        /// </summary>
        private string ReadFatePointsFromList(IList list) {
            if (list == null) {
                return "";
            }
            for (int i = 0; i < list.Count; i++) {
                object item = list[i];
                object fateStat = GetFieldValue(item, "_fateStat");
                object finalValue = GetPropertyValue(fateStat, "FinalValue");
                if (finalValue is int) {
                    return ((int)finalValue).ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Resolves the manager type by name across loaded assemblies, reads its static Instance
        /// and then its Stats. It calls a Get method that takes one enum parameter. Enum.Parse
        /// throws for a name the enum does not define, and that case returns "".
        /// </summary>
        private string ReadPlayerStatFinalValue(string enumName) {
            Type managerType = FindType("Mortal.Core.PlayerStatManagerData");
            object manager = GetPropertyValue(managerType, "Instance");
            object stats = GetPropertyValue(manager, "Stats");
            if (stats == null) {
                return "";
            }
            MethodInfo getter = stats.GetType().GetMethod("Get", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (getter == null) {
                return "";
            }
            ParameterInfo[] parameters = getter.GetParameters();
            if (parameters.Length != 1 || !parameters[0].ParameterType.IsEnum) {
                return "";
            }
            object enumValue;
            try {
                enumValue = Enum.Parse(parameters[0].ParameterType, enumName);
            } catch {
                return "";
            }
            object stat;
            try {
                stat = getter.Invoke(stats, new object[] { enumValue });
            } catch {
                return "";
            }
            object finalValue = GetPropertyValue(stat, "FinalValue");
            if (!(finalValue is int)) {
                return "";
            }
            return ((int)finalValue).ToString();
        }

        private bool IsConfirmPanelOpen(Component panel) {
            GameObject confirm = GetConfirmPanel(panel);
            return confirm != null && confirm.activeInHierarchy;
        }

        private static GameObject GetConfirmPanel(Component panel) {
            return GetFieldValue(panel, "_confirmBonusPanel") as GameObject;
        }

        /// <summary>
        /// Collects everything the announcements depend on into one string. That covers the active
        /// and focused tab, fate points, dialog state, each tab's label and current flag, the text
        /// of every active item, and both action texts. A change in any of them triggers a rebuild.
        /// </summary>
        private string BuildPanelSignature(Component panel) {
            string signature = "type=" + ReadCurrentTypeIndex(panel) +
                ";focusType=" + _typeIndex +
                ";fate=" + ReadFatePoints(panel) +
                ";confirm=" + IsConfirmPanelOpen(panel) +
                ";types=";
            int count = GetTypeCount(panel);
            for (int i = 0; i < count; i++) {
                signature += "[" + BuildTypeText(panel, i) + "]";
            }
            signature += ";items=";
            IList list = ReadCurrentItemList(panel);
            if (list != null) {
                for (int i = 0; i < list.Count; i++) {
                    Component item = list[i] as Component;
                    if (item != null && item.gameObject != null && item.gameObject.activeInHierarchy) {
                        signature += "[" + ReadItemText(item) + "]";
                    }
                }
            }
            signature += ";actions=" + DescribeActions(panel);
            return signature;
        }

        /// <summary>
        /// Sets Navigation.Mode.None on every Selectable under the panel, including inactive ones.
        /// Unity's EventSystem then cannot move selection on arrow keys on top of this navigator's
        /// own movement.
        /// </summary>
        private static void DisableNativeNavigation(Component panel) {
            if (panel == null || panel.gameObject == null) {
                return;
            }
            Selectable[] selectables = panel.gameObject.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++) {
                if (selectables[i] == null) {
                    continue;
                }
                Navigation navigation = selectables[i].navigation;
                if (navigation.mode != Navigation.Mode.None) {
                    navigation.mode = Navigation.Mode.None;
                    selectables[i].navigation = navigation;
                }
            }
        }

        /// <summary>
        /// A panel counts as visible when its GameObject is active in the hierarchy and its
        /// _commonPanel either is absent or is itself active.
        /// </summary>
        private static bool IsPanelVisible(Component panel) {
            if (panel == null || panel.gameObject == null || !panel.gameObject.activeInHierarchy) {
                return false;
            }
            object common = GetFieldValue(panel, "_commonPanel");
            Component commonPanel = common as Component;
            return commonPanel == null || commonPanel.gameObject == null || commonPanel.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Takes a Selectable on the object itself, or else the first one among its children,
        /// including inactive ones.
        /// </summary>
        private static Selectable FindSelectable(GameObject gameObject) {
            if (gameObject == null) {
                return null;
            }
            Selectable selectable = gameObject.GetComponent<Selectable>();
            if (selectable != null) {
                return selectable;
            }
            return gameObject.GetComponentInChildren<Selectable>(true);
        }

        private static string ReadTextField(object instance, string fieldName) {
            object value = GetFieldValue(instance, fieldName);
            return ReadTextObject(value);
        }

        private static string ReadButtonLabel(Button button) {
            if (button == null || button.gameObject == null) {
                return "";
            }
            string label = UiTextReader.GetLabel(button.gameObject);
            if (label.Length == 0 || label == button.gameObject.name) {
                label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
            }
            if (label.Length > 0 && label != button.gameObject.name) {
                return AccessibleText.Clean(label);
            }
            return AccessibleText.Clean(button.gameObject.name);
        }

        /// <summary>
        /// Accepts a legacy Text, a TMP text or a plain string. Anything else goes through as a
        /// null string to AccessibleText.Clean.
        /// </summary>
        private static string ReadTextObject(object value) {
            Text text = value as Text;
            if (text != null) {
                return AccessibleText.Clean(text.text);
            }
            TMPro.TMP_Text tmp = value as TMPro.TMP_Text;
            if (tmp != null) {
                return AccessibleText.Clean(tmp.text);
            }
            return AccessibleText.Clean(value as string);
        }

        /// <summary>
        /// An int field is returned as it is. Any other value is converted with ToString, cleaned
        /// and parsed, so numeric text works too. -1 means missing or not a number, which is why
        /// callers test for values of 0 or more.
        /// </summary>
        private static int ReadInt(object instance, string fieldName) {
            object value = GetFieldValue(instance, fieldName);
            if (value is int) {
                return (int)value;
            }
            int parsed;
            return int.TryParse(AccessibleText.Clean(value != null ? value.ToString() : ""), out parsed) ? parsed : -1;
        }

        /// <summary>
        /// Compares full type names, so the game's panel type is matched without a compile-time
        /// reference to it.
        /// </summary>
        private static Component GetParentComponentByType(GameObject gameObject, string fullTypeName) {
            if (gameObject == null) {
                return null;
            }
            Component[] parents = gameObject.GetComponentsInParent<Component>(true);
            for (int i = 0; i < parents.Length; i++) {
                Type type = parents[i] != null ? parents[i].GetType() : null;
                if (type != null && type.FullName == fullTypeName) {
                    return parents[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Walks up the base types because GetField on a derived type does not return private
        /// fields declared in a base class. Returns null for a null instance, a missing field or a
        /// failed read.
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
        /// A Type argument means a static lookup, so the instance passed to GetValue becomes null.
        /// Any other object is searched on its runtime type, and a missing property or a throwing
        /// getter gives null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName) {
            Type type = instance as Type;
            if (type == null) {
                type = instance != null ? instance.GetType() : null;
            }
            else {
                instance = null;
            }
            while (type != null) {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                if (property != null) {
                    try {
                        return property.GetValue(instance, null);
                    } catch {
                        return null;
                    }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Only parameterless overloads are considered. Missing.Value signals not found or thrown,
        /// kept separate from the null that a void method returns, and ResultName shows that
        /// difference.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName) {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null) {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (method != null) {
                    try {
                        return method.Invoke(instance, null);
                    } catch {
                        return Missing.Value;
                    }
                }
                type = type.BaseType;
            }
            return Missing.Value;
        }

        /// <summary>
        /// Takes the first method with the right name and one parameter, searching from the most
        /// derived type. If converting the argument or the call fails, it returns Missing.Value
        /// without trying other overloads.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, object argument) {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null) {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < methods.Length; i++) {
                    if (methods[i].Name != methodName) {
                        continue;
                    }
                    ParameterInfo[] parameters = methods[i].GetParameters();
                    if (parameters.Length != 1) {
                        continue;
                    }
                    try {
                        object converted = Convert.ChangeType(argument, parameters[0].ParameterType);
                        return methods[i].Invoke(instance, new object[] { converted });
                    } catch {
                        return Missing.Value;
                    }
                }
                type = type.BaseType;
            }
            return Missing.Value;
        }

        /// <summary>
        /// Searches every loaded assembly in the current AppDomain and returns the first match, or
        /// null.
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

        private static GameObject ResolveGameObject(object instance) {
            GameObject gameObject = instance as GameObject;
            if (gameObject != null) {
                return gameObject;
            }
            Component component = instance as Component;
            return component != null ? component.gameObject : null;
        }

        /// <summary>
        /// When an EventSystem exists, a pointer-click event is sent through ExecuteEvents, so the
        /// object's own click handler runs as it would for a mouse click. Without one, the Button's
        /// onClick is called directly and any exception is swallowed.
        /// </summary>
        private static void InvokePointerClick(GameObject gameObject) {
            if (gameObject == null) {
                return;
            }
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null) {
                PointerEventData data = new PointerEventData(eventSystem);
                ExecuteEvents.Execute(gameObject, data, ExecuteEvents.pointerClickHandler);
                return;
            }
            Button button = gameObject.GetComponent<Button>();
            if (button != null) {
                try {
                    button.onClick.Invoke();
                } catch {
                }
            }
        }

        /// <summary>
        /// Diagnostic and signature helper. Both action texts go in fixed brackets, so a change in
        /// either slot changes the string.
        /// </summary>
        private string DescribeActions(Component panel) {
            ActionEntry start = BuildAction(panel, 0);
            ActionEntry reset = BuildAction(panel, 1);
            return "[" + (start != null ? start.Text : "") + "][" + (reset != null ? reset.Text : "") + "]";
        }

        private string DescribeItems() {
            string value = "";
            for (int i = 0; i < _items.Count; i++) {
                if (i > 0) {
                    value += " | ";
                }
                value += i + ":" + Preview(_items[i].Text);
            }
            return value;
        }

        private string DescribeConfirmButtons() {
            string value = "";
            for (int i = 0; i < _confirmButtons.Count; i++) {
                if (i > 0) {
                    value += " | ";
                }
                value += i + ":" + Preview(_confirmButtons[i].Label);
            }
            return value;
        }

        /// <summary>
        /// Cleans both parts, drops an empty one and joins the rest with a full-width comma. For
        /// example, "A" and "" give "A", while "A" and "B" give "A，B".
        /// </summary>
        private static string Join(string first, string second) {
            first = AccessibleText.Clean(first);
            second = AccessibleText.Clean(second);
            if (first.Length == 0) {
                return second;
            }
            if (second.Length == 0) {
                return first;
            }
            return first + "，" + second;
        }

        private static string RegionName(int region) {
            if (region == CursorRegionTypes) {
                return "types";
            }
            if (region == CursorRegionActions) {
                return "actions";
            }
            return "items";
        }

        /// <summary>
        /// Gives a readable label for the log. Components show as type:GameObject name, GameObjects
        /// as GameObject:name, and other objects as their type name, or &lt;null&gt;.
        /// </summary>
        private static string ObjectName(object value) {
            Component component = value as Component;
            if (component != null) {
                return component.GetType().FullName + ":" + (component.gameObject != null ? component.gameObject.name : "<no-gameobject>");
            }
            GameObject gameObject = value as GameObject;
            if (gameObject != null) {
                return "GameObject:" + gameObject.name;
            }
            return value != null ? value.GetType().FullName : "<null>";
        }

        /// <summary>
        /// Missing.Value becomes "missing-or-failed" and null, such as from a void method, becomes
        /// "ok". Anything else uses its ToString.
        /// </summary>
        private static string ResultName(object result) {
            if (object.ReferenceEquals(result, Missing.Value)) {
                return "missing-or-failed";
            }
            return result != null ? result.ToString() : "ok";
        }

        /// <summary>
        /// Cuts the cleaned text at 80 characters for the log. For example, a 100-character text
        /// becomes its first 80 characters followed by "...".
        /// </summary>
        private static string Preview(string text) {
            text = AccessibleText.Clean(text);
            return text.Length <= 80 ? text : text.Substring(0, 80) + "...";
        }

        private static void Log(string message) {
            AccessibilityRuntime.WriteDiagnostic("FateBonusNavigator " + message);
        }

        /// <summary>
        /// Text is the item text captured when the list was rebuilt and is only used in the log.
        /// Announcements reread the component's live text.
        /// </summary>
        private sealed class ItemEntry {
            public readonly Component Component;
            public readonly Selectable Selectable;
            public readonly string Name;
            public readonly string Text;

            public ItemEntry(Component component, Selectable selectable, string name, string text) {
                Component = component;
                Selectable = selectable;
                Name = name;
                Text = text;
            }
        }

        /// <summary>
        /// Holds one action slot's button, its label, the announced text and whether it can be
        /// pressed at the moment it was built.
        /// </summary>
        private sealed class ActionEntry {
            public readonly Component Component;
            public readonly string Label;
            public readonly string Text;
            public readonly bool Available;

            public ActionEntry(Component component, string label, string text, bool available) {
                Component = component;
                Label = label;
                Text = text;
                Available = available;
            }
        }

        /// <summary>
        /// Pairs a confirm dialog button with the cleaned label it was collected with. That label
        /// is what gets read out when the button is focused.
        /// </summary>
        private sealed class ButtonEntry {
            public readonly Button Button;
            public readonly string Label;

            public ButtonEntry(Button button, string label) {
                Button = button;
                Label = label;
            }
        }
    }
}
