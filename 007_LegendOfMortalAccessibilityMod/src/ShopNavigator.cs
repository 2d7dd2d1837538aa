/*
 * Gives keyboard and spoken access to the game's shop panel, which it finds and reads through
 * reflection by type, field and method names. Each frame Tick finds the visible panel and either
 * attaches to it or resets when none is shown. While attached, it rescans the item list when a
 * content signature changes and maps arrow, Ctrl+arrow and submit keys onto three regions: the
 * buy/sell mode toggles, the item list and the buy or sell action button. On attach it switches
 * off the panel's own Selectable navigation and several of its InputActions, recording their prior
 * enabled states so Reset or a later Attach can turn them back on. Results are spoken through
 * AccessibilityRuntime.AnnounceReadOnly, and steps are traced to a diagnostic log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Tracks at most one panel at a time. _rootId holds the instance ID of that panel's
    /// GameObject, and zero means detached; IsActive reports exactly that.
    /// </summary>
    internal sealed class ShopNavigator
    {
        /// <summary>
        /// Minimum gap between content rescans. At 10,000 DateTime ticks per millisecond, 250 ms
        /// becomes 2,500,000 ticks.
        /// </summary>
        private const int ContentProbeIntervalMs = 250;
        /// <summary>
        /// Region values are ordered so that left and right step through mode (0), items (1) and
        /// action (2). Attach and Reset both put the cursor in the items region.
        /// </summary>
        private const int RegionMode = 0;
        private const int RegionItems = 1;
        private const int RegionAction = 2;

        /// <summary>
        /// Snapshot of the visible list entries, rebuilt by RefreshItems. _itemIndex points into it
        /// and is -1 when nothing is selected.
        /// </summary>
        private readonly List<Item> _items = new List<Item>();
        /// <summary>
        /// Each InputAction this class disabled, paired with whether it was enabled beforehand.
        /// RestoreBlockingActions uses the pairs to re-enable only the actions it actually turned
        /// off.
        /// </summary>
        private readonly List<ActionState> _blockedActions = new List<ActionState>();
        private int _rootId;
        private int _region = RegionItems;
        /// <summary>
        /// _modeIndex is the toggle the cursor rests on in the mode region (0 buy, 1 sell).
        /// _activeModeIndex is the mode the panel currently shows, read back from the toggles. The
        /// two can differ until the user submits a mode.
        /// </summary>
        private int _modeIndex;
        private int _activeModeIndex;
        private int _itemIndex = -1;
        /// <summary>
        /// Gates RefreshIfChanged so the panel is rescanned at most once per
        /// ContentProbeIntervalMs. _lastDiagnosticTicks does the same for LogThrottled.
        /// </summary>
        private long _nextContentProbeTicks;
        private long _lastDiagnosticTicks;
        /// <summary>
        /// Panel content signature taken at the last refresh. A fresh signature that differs from
        /// it means the game changed the list, total or mode, and the items must be rebuilt.
        /// </summary>
        private string _lastSignature = string.Empty;

        public bool IsActive
        {
            get { return _rootId != 0; }
        }

        /// <summary>
        /// Accepts a GameObject or a Component. Reports true only when some parent of it, inactive
        /// parents included, has a component whose full type name is the shop panel's and that
        /// panel passes IsShopPanelVisible.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            GameObject gameObject = ResolveGameObject(instance);
            if (gameObject == null)
            {
                return false;
            }

            Component panel = GetParentComponentByType(gameObject, "Mortal.Story.ShopPanel");
            return panel != null && IsShopPanelVisible(panel);
        }

        /// <summary>
        /// Per-frame entry point. It returns false only after resetting because no visible shop
        /// panel exists. Otherwise it returns true, whether or not a key was handled this frame.
        /// </summary>
        public bool Tick()
        {
            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Story.ShopPanel");
            if (panel == null || !IsShopPanelVisible(panel))
            {
                Reset();
                return false;
            }

            int panelId = panel.gameObject.GetInstanceID();
            // A different panel ID, including the first one after a Reset (when _rootId is 0),
            // triggers a full Attach. The same panel only gets the throttled change probe.
            if (panelId != _rootId)
            {
                Attach(panel, panelId);
            }
            else
            {
                RefreshIfChanged(panel);
            }

            LogThrottled("Tick root=" + ObjectName(panel) + " region=" + RegionName(_region) + " modeIndex=" + _modeIndex + " activeMode=" + ModeName(_activeModeIndex) + " items=" + _items.Count + " itemIndex=" + _itemIndex + " total=" + ReadTotalCost(panel) + " signature=" + Preview(_lastSignature));

            // The Ctrl+arrow cases must come before the plain arrow checks, because
            // GetKeyDown(LeftArrow) is also true while Ctrl is held. Otherwise a quantity change
            // would also move the region. Outside the items region, Ctrl+arrow only repeats the
            // current announcement.
            bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            if (ctrl && Input.GetKeyDown(KeyCode.LeftArrow))
            {
                Log("Key Ctrl+LeftArrow region=" + RegionName(_region) + " itemIndex=" + _itemIndex);
                if (_region == RegionItems)
                {
                    AdjustQuantity(panel, -1);
                }
                else
                {
                    AnnounceCurrentRegion(panel);
                }
                return true;
            }
            if (ctrl && Input.GetKeyDown(KeyCode.RightArrow))
            {
                Log("Key Ctrl+RightArrow region=" + RegionName(_region) + " itemIndex=" + _itemIndex);
                if (_region == RegionItems)
                {
                    AdjustQuantity(panel, 1);
                }
                else
                {
                    AnnounceCurrentRegion(panel);
                }
                return true;
            }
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
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Log("Key UpArrow region=" + RegionName(_region) + " modeIndex=" + _modeIndex + " itemIndex=" + _itemIndex);
                MoveVertical(panel, -1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Log("Key DownArrow region=" + RegionName(_region) + " modeIndex=" + _modeIndex + " itemIndex=" + _itemIndex);
                MoveVertical(panel, 1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Log("Key Submit region=" + RegionName(_region) + " modeIndex=" + _modeIndex + " itemIndex=" + _itemIndex);
                SubmitCurrent(panel);
                return true;
            }

            // No key was pressed, but the panel is still visible, so this still reports true.
            return true;
        }

        /// <summary>
        /// Re-enables the blocked input actions first, then clears every cursor, snapshot and timer
        /// field. Zeroing _rootId makes the next visible panel go through Attach. The log line is
        /// written only when something was attached.
        /// </summary>
        public void Reset()
        {
            if (_rootId != 0)
            {
                Log("Reset");
            }

            RestoreBlockingActions();
            _items.Clear();
            _rootId = 0;
            _region = RegionItems;
            _modeIndex = 0;
            _activeModeIndex = 0;
            _itemIndex = -1;
            _lastSignature = string.Empty;
            _nextContentProbeTicks = 0;
            _lastDiagnosticTicks = 0;
        }

        /// <summary>
        /// Restores any actions left blocked by a previous panel before blocking this panel's own.
        /// Navigation and input are disabled before the first item scan, and the mode cursor starts
        /// on whichever mode the panel currently shows.
        /// </summary>
        private void Attach(Component panel, int rootId)
        {
            RestoreBlockingActions();
            _rootId = rootId;
            _region = RegionItems;
            _activeModeIndex = FindActiveModeIndex(panel);
            _modeIndex = _activeModeIndex;
            _itemIndex = -1;
            DisableNativeNavigation(panel);
            DisableNativeInput(panel);
            RefreshItems(panel, "attach");
            // Overrides the index RefreshItems chose with the item the EventSystem already has
            // selected, if that selection lies inside or above one of the items. It falls back to
            // the first item when nothing matches.
            _itemIndex = FindCurrentItemIndex();
            if (_itemIndex < 0 && _items.Count > 0)
            {
                _itemIndex = 0;
            }
            SelectCurrentItem();
            // Schedules the first change probe 2,500,000 ticks (250 ms) after attaching.
            // RefreshItems has just stored a signature, so an immediate probe would find nothing
            // new.
            _nextContentProbeTicks = DateTime.UtcNow.Ticks + (ContentProbeIntervalMs * 10000L);
            Log("Attach root=" + ObjectName(panel) + " region=" + RegionName(_region) + " modeIndex=" + _modeIndex + " activeMode=" + ModeName(_activeModeIndex) + " items=" + _items.Count + " itemIndex=" + _itemIndex + " total=" + ReadTotalCost(panel) + " inputBlocked=" + _blockedActions.Count + " candidates=" + DescribeItems());
            AnnounceCurrentRegion(panel);
        }

        /// <summary>
        /// The next probe time is set before building the signature, so a signature that keeps
        /// changing is still rebuilt at most four times a second.
        /// </summary>
        private void RefreshIfChanged(Component panel)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now < _nextContentProbeTicks)
            {
                return;
            }
            _nextContentProbeTicks = now + (ContentProbeIntervalMs * 10000L);

            string signature = BuildPanelSignature(panel);
            if (signature == _lastSignature)
            {
                return;
            }
            Log("Refresh content changed old=" + Preview(_lastSignature) + " new=" + Preview(signature));
            RefreshItems(panel, "signature");
            // A rebuilt list can contain new Selectables whose navigation is still on, so
            // navigation is switched off again after every content refresh.
            DisableNativeNavigation(panel);
        }

        /// <summary>
        /// Rebuilds _items from the active list panel's CurrentList and tries to keep the cursor on
        /// the same item by object reference. If that item is gone, the previous index is passed
        /// through ShopCursor.MoveIndex with a step of 0 against the new count. If the result is
        /// still negative while items exist, it falls back to 0. The stored signature is refreshed
        /// last, so it matches the list just read.
        /// </summary>
        private void RefreshItems(Component panel, string reason)
        {
            // Captured before _items is cleared, because CurrentItemComponent reads from the old
            // snapshot.
            Component selectedItem = CurrentItemComponent();
            int previousIndex = _itemIndex;
            _items.Clear();
            _activeModeIndex = FindActiveModeIndex(panel);
            Component listPanel = GetActiveListPanel(panel);
            IList list = GetPropertyValue(listPanel, "CurrentList") as IList;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Component item = list[i] as Component;
                    AddShopItem(item);
                }
            }

            _itemIndex = FindItemIndex(selectedItem);
            if (_itemIndex < 0)
            {
                _itemIndex = ShopCursor.MoveIndex(previousIndex, 0, _items.Count);
            }
            if (_itemIndex < 0 && _items.Count > 0)
            {
                _itemIndex = 0;
            }
            _lastSignature = BuildPanelSignature(panel);
            Log("Refresh reason=" + reason + " mode=" + ModeName(_activeModeIndex) + " list=" + ObjectName(listPanel) + " items=" + _items.Count + " previousIndex=" + previousIndex + " itemIndex=" + _itemIndex + " total=" + ReadTotalCost(panel) + " signature=" + Preview(_lastSignature) + " candidates=" + DescribeItems());
        }

        /// <summary>
        /// Entries that are null, inactive in the hierarchy, or whose ShopText.Item text is empty
        /// are left out. So _items can be shorter than CurrentList, and its indices need not match
        /// the game's list.
        /// </summary>
        private void AddShopItem(Component item)
        {
            if (item == null || item.gameObject == null || !IsVisible(item.gameObject))
            {
                return;
            }

            // Each value falls back in order: the UI text field first, then the numeric field or
            // property. The name has one more fallback, the label UiTextReader finds on the item's
            // GameObject. ReadNumber yields an empty string when no number can be read.
            string name = ReadTextField(item, "_nameText");
            if (name.Length == 0)
            {
                name = AccessibleText.Clean(GetPropertyValue(item, "ItemName") as string);
            }
            if (name.Length == 0)
            {
                name = UiTextReader.GetLabel(item.gameObject);
            }

            string cost = ReadTextField(item, "_moneyText");
            if (cost.Length == 0)
            {
                cost = ReadNumber(item, "_cost", "Cost");
            }

            string count = ReadTextField(item, "_countText");
            if (count.Length == 0)
            {
                count = ReadNumber(item, "_currentCount", "CurrentCount");
            }

            string limit = ReadNumber(item, "_maxCount", "MaxCount");
            // An item counts as unavailable when its sold marker is active, or when its max count
            // reads as 0 or less. A missing or unparsable max count reads as -1, so it is also
            // treated as unavailable. For example, _maxCount = 0 gives unavailable = true, and so
            // does no _maxCount at all.
            bool unavailable = IsVisible(GetFieldValue(item, "_soldText") as GameObject) || ReadInt(item, "_maxCount", "MaxCount") <= 0;
            string text = ShopText.Item(name, cost, count, limit, unavailable);
            if (text.Length == 0)
            {
                return;
            }

            _items.Add(new Item(text, name, item, FindSelectable(item.gameObject), item.gameObject));
        }

        /// <summary>
        /// ShopCursor.MoveRegion decides the next region. When it returns the same region, the
        /// current region is re-announced without reselecting anything. A real move selects and
        /// announces the new region through FocusCurrentRegion.
        /// </summary>
        private void MoveRegion(Component panel, int direction)
        {
            int previousRegion = _region;
            _region = ShopCursor.MoveRegion(_region, direction);
            if (_region == previousRegion)
            {
                Log("Move region clamped region=" + RegionName(_region) + " direction=" + direction);
                AnnounceCurrentRegion(panel);
                return;
            }
            Log("Move region previous=" + RegionName(previousRegion) + " next=" + RegionName(_region) + " direction=" + direction + " modeIndex=" + _modeIndex + " itemIndex=" + _itemIndex);
            FocusCurrentRegion(panel);
        }

        /// <summary>
        /// Up and down mean different things per region: stepping between the two mode toggles,
        /// re-announcing the single action button, or moving through the items.
        /// </summary>
        private void MoveVertical(Component panel, int direction)
        {
            if (_region == RegionMode)
            {
                int previousModeIndex = _modeIndex;
                // Only moves the cursor and selects the toggle. The shown mode does not change
                // until the user submits, so AnnounceCurrentMode reports whether this toggle is
                // the active one.
                _modeIndex = ShopCursor.MoveIndex(_modeIndex, direction, 2);
                if (_modeIndex < 0)
                {
                    _modeIndex = 0;
                }
                SelectCurrentMode(panel);
                if (previousModeIndex == _modeIndex)
                {
                    Log("Move mode clamped index=" + _modeIndex + " direction=" + direction);
                }
                AnnounceCurrentMode(panel);
                return;
            }

            if (_region == RegionAction)
            {
                Log("Move action single button direction=" + direction);
                SelectCurrentAction(panel);
                AnnounceCurrentAction(panel);
                return;
            }

            MoveItem(panel, direction);
        }

        /// <summary>
        /// Does nothing with the cursor when the list is empty and says so instead. When MoveIndex
        /// returns the same index, the item is still reselected and re-announced, and a clamp is
        /// logged.
        /// </summary>
        private void MoveItem(Component panel, int direction)
        {
            if (_items.Count == 0)
            {
                AnnounceEmptyList(panel);
                return;
            }

            int previousItemIndex = _itemIndex;
            _itemIndex = ShopCursor.MoveIndex(_itemIndex, direction, _items.Count);
            SelectCurrentItem();
            if (previousItemIndex == _itemIndex)
            {
                Log("Move item clamped index=" + _itemIndex + " direction=" + direction + " count=" + _items.Count);
            }
            AnnounceCurrentItem();
        }

        private void SubmitCurrent(Component panel)
        {
            if (_region == RegionMode)
            {
                ActivateCurrentMode(panel);
                return;
            }
            if (_region == RegionAction)
            {
                SubmitCurrentAction(panel);
                return;
            }
            SubmitCurrentItem(panel);
        }

        /// <summary>
        /// Selects the item in the game so the panel's dialog title and description describe it,
        /// then speaks those details.
        /// </summary>
        private void SubmitCurrentItem(Component panel)
        {
            if (_itemIndex < 0 || _itemIndex >= _items.Count)
            {
                AnnounceEmptyList(panel);
                return;
            }

            Item item = _items[_itemIndex];
            SelectItem(item);
            string detail = BuildItemDetail(panel, item);
            Log("Submit item index=" + _itemIndex + " text=" + Preview(item.Text) + " detail=" + Preview(detail));
            // The tick count appended to every announcement key makes each key distinct, so
            // pressing submit twice on the same item produces two different keys.
            AccessibilityRuntime.AnnounceReadOnly("shop-item-detail:" + _rootId + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks, detail);
        }

        /// <summary>
        /// Passes the mode index through MoveIndex with a step of 0 over 2 modes to keep it in
        /// range, falling back to 0 when the result is negative.
        /// </summary>
        private void ActivateCurrentMode(Component panel)
        {
            _modeIndex = ShopCursor.MoveIndex(_modeIndex, 0, 2);
            if (_modeIndex < 0)
            {
                _modeIndex = 0;
            }
            Toggle toggle = GetModeToggle(panel, _modeIndex);
            if (toggle != null)
            {
                // Setting a Unity Toggle's isOn to the value it already has does not raise
                // onValueChanged. So when the toggle is already on, the event is invoked by hand
                // to make the panel reapply the mode. Exceptions from the game's handlers are
                // swallowed.
                if (!toggle.isOn)
                {
                    toggle.isOn = true;
                }
                else
                {
                    try
                    {
                        toggle.onValueChanged.Invoke(true);
                    }
                    catch
                    {
                    }
                }
            }

            // If the toggles still report the other mode after the change, the chosen index is
            // trusted. This keeps the list panel and action button choice in line with what was
            // just announced.
            _activeModeIndex = FindActiveModeIndex(panel);
            if (_activeModeIndex != _modeIndex)
            {
                _activeModeIndex = _modeIndex;
            }
            RefreshItems(panel, "mode-submit");
            DisableNativeNavigation(panel);
            SelectCurrentMode(panel);
            string text = BuildModeText(panel, _modeIndex);
            Log("Submit mode index=" + _modeIndex + " activeMode=" + ModeName(_activeModeIndex) + " items=" + _items.Count + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("shop-mode:" + _rootId + ":" + _modeIndex + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Reads the button for the active mode and refuses when it is missing. When it is
        /// unavailable, it only speaks the action text. After a click the items are rebuilt,
        /// because buying or selling changes counts and totals.
        /// </summary>
        private void SubmitCurrentAction(Component panel)
        {
            ActionItem action = BuildActionItem(panel);
            if (action.Target == null)
            {
                Log("Submit action missing mode=" + ModeName(_activeModeIndex));
                return;
            }
            if (!action.Available)
            {
                Log("Submit action unavailable text=" + Preview(action.Text));
                AccessibilityRuntime.AnnounceReadOnly("shop-action-unavailable:" + _rootId + ":" + DateTime.UtcNow.Ticks, action.Text);
                return;
            }
            Log("Submit action mode=" + ModeName(_activeModeIndex) + " target=" + ObjectName(action.Target) + " total=" + ReadTotalCost(panel) + " text=" + Preview(action.Text));
            // Button.onClick.Invoke runs the click listeners directly. When the target has no
            // Button component, a pointer click event is sent through the EventSystem instead.
            Button button = action.Target.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
            else
            {
                InvokePointerClick(action.Target);
            }
            RefreshItems(panel, "action-submit");
            DisableNativeNavigation(panel);
            SelectCurrentAction(panel);
            // If the game filled the panel's dialog title or description, that result is spoken.
            // Otherwise the action is rebuilt and spoken again, so the new total is heard.
            string dialog = BuildDialogText(panel);
            if (dialog.Length > 0)
            {
                Log("Submit action dialog=" + Preview(dialog));
                AccessibilityRuntime.AnnounceReadOnly("shop-action-result:" + _rootId + ":" + DateTime.UtcNow.Ticks, dialog);
                return;
            }
            AccessibilityRuntime.AnnounceReadOnly("shop-action:" + _rootId + ":" + DateTime.UtcNow.Ticks, BuildActionItem(panel).Text);
        }

        /// <summary>
        /// Calls the item's own add or minus click method through reflection, so the game applies
        /// its own limits, then reads the count and panel total again to speak the result. A
        /// missing or unavailable button speaks the unchanged values instead.
        /// </summary>
        private void AdjustQuantity(Component panel, int direction)
        {
            if (_itemIndex < 0 || _itemIndex >= _items.Count)
            {
                AnnounceEmptyList(panel);
                return;
            }

            Item item = _items[_itemIndex];
            // The method name and the button field both follow the sign of direction: positive
            // means add, zero or negative means minus.
            string methodName = direction > 0 ? "AddButtonClick" : "MinusButtonClick";
            Button button = GetFieldValue(item.Component, direction > 0 ? "_addButton" : "_minusButton") as Button;
            int beforeCount = ReadInt(item.Component, "_currentCount", "CurrentCount");
            int beforeTotal = ReadTotalCost(panel);
            if (button == null || !IsButtonAvailable(button))
            {
                Log("Adjust quantity unavailable direction=" + direction + " item=" + ObjectName(item.Component) + " beforeCount=" + beforeCount + " beforeTotal=" + beforeTotal);
                AccessibilityRuntime.AnnounceReadOnly("shop-quantity-unavailable:" + _rootId + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks, ShopText.Quantity(item.Name, beforeCount.ToString(), beforeTotal.ToString()));
                return;
            }

            InvokeMethod(item.Component, methodName);
            RefreshItems(panel, "quantity");
            SelectCurrentItem();
            // RefreshItems may have moved or dropped the cursor. If the index is no longer valid,
            // the old Item is reused so the count is still read from its component.
            Item refreshed = _itemIndex >= 0 && _itemIndex < _items.Count ? _items[_itemIndex] : item;
            int afterCount = ReadInt(refreshed.Component, "_currentCount", "CurrentCount");
            int afterTotal = ReadTotalCost(panel);
            string text = ShopText.Quantity(refreshed.Name, afterCount.ToString(), afterTotal.ToString());
            Log("Adjust quantity direction=" + direction + " item=" + ObjectName(refreshed.Component) + " beforeCount=" + beforeCount + " afterCount=" + afterCount + " beforeTotal=" + beforeTotal + " afterTotal=" + afterTotal + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("shop-quantity:" + _rootId + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Used after an actual region change. It moves the game's selection as well as speaking,
        /// whereas AnnounceCurrentRegion only speaks.
        /// </summary>
        private void FocusCurrentRegion(Component panel)
        {
            if (_region == RegionMode)
            {
                SelectCurrentMode(panel);
                AnnounceCurrentMode(panel);
                return;
            }
            if (_region == RegionAction)
            {
                SelectCurrentAction(panel);
                AnnounceCurrentAction(panel);
                return;
            }
            SelectCurrentItem();
            AnnounceCurrentItemOrEmpty(panel);
        }

        private void AnnounceCurrentRegion(Component panel)
        {
            if (_region == RegionMode)
            {
                AnnounceCurrentMode(panel);
                return;
            }
            if (_region == RegionAction)
            {
                AnnounceCurrentAction(panel);
                return;
            }
            AnnounceCurrentItemOrEmpty(panel);
        }

        private void AnnounceCurrentMode(Component panel)
        {
            string text = BuildModeText(panel, _modeIndex);
            Log("Announce mode index=" + _modeIndex + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("shop-mode:" + _rootId + ":" + _modeIndex + ":" + DateTime.UtcNow.Ticks, text);
        }

        private void AnnounceCurrentItemOrEmpty(Component panel)
        {
            if (_items.Count == 0)
            {
                AnnounceEmptyList(panel);
                return;
            }
            AnnounceCurrentItem();
        }

        private void AnnounceCurrentItem()
        {
            if (_itemIndex < 0 || _itemIndex >= _items.Count)
            {
                return;
            }
            Item item = _items[_itemIndex];
            Log("Announce item index=" + _itemIndex + " text=" + Preview(item.Text));
            AccessibilityRuntime.AnnounceReadOnly("shop-item:" + _rootId + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks, item.Text);
        }

        /// <summary>
        /// The empty-list message names the mode the panel shows, not the mode under the cursor.
        /// </summary>
        private void AnnounceEmptyList(Component panel)
        {
            string text = ShopText.EmptyList(ModeName(_activeModeIndex));
            Log("Announce empty mode=" + ModeName(_activeModeIndex) + " text=" + Preview(text));
            AccessibilityRuntime.AnnounceReadOnly("shop-empty:" + _rootId + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Stays silent when ShopText.Action produced no text.
        /// </summary>
        private void AnnounceCurrentAction(Component panel)
        {
            ActionItem action = BuildActionItem(panel);
            if (action.Text.Length == 0)
            {
                return;
            }
            Log("Announce action text=" + Preview(action.Text) + " target=" + ObjectName(action.Target));
            AccessibilityRuntime.AnnounceReadOnly("shop-action:" + _rootId + ":" + DateTime.UtcNow.Ticks, action.Text);
        }

        private string BuildModeText(Component panel, int index)
        {
            string label = ReadModeLabel(panel, index);
            return ShopText.Mode(label, index == _activeModeIndex);
        }

        /// <summary>
        /// Selects the item first so the panel's _dialogTitle and _dialogDesc fields describe it.
        /// If ShopText.Detail returns nothing, the item's list text is used instead.
        /// </summary>
        private string BuildItemDetail(Component panel, Item item)
        {
            SelectItem(item);
            string title = ReadTextField(panel, "_dialogTitle");
            string description = ReadTextField(panel, "_dialogDesc");
            string detail = ShopText.Detail(item.Text, title, description);
            return detail.Length > 0 ? detail : item.Text;
        }

        /// <summary>
        /// Speaks only the panel's dialog title and description, with no item text in front. The
        /// result is empty when ShopText.Detail returns nothing for them.
        /// </summary>
        private string BuildDialogText(Component panel)
        {
            return ShopText.Detail(string.Empty, ReadTextField(panel, "_dialogTitle"), ReadTextField(panel, "_dialogDesc"));
        }

        /// <summary>
        /// Mode 0 uses the buy button and its buy fallback label; any other mode uses the sell
        /// button and its sell fallback label. The action is available only when the button exists,
        /// passes IsButtonAvailable and the total cost is above zero. For example, an interactable
        /// buy button with a total of 0 is reported as unavailable.
        /// </summary>
        private ActionItem BuildActionItem(Component panel)
        {
            bool isBuying = _activeModeIndex == 0;
            Button button = GetFieldValue(panel, isBuying ? "_buyButton" : "_sellButton") as Button;
            string fallback = isBuying ? "购买" : "卖出";
            string label = ReadButtonLabel(button, fallback);
            int total = ReadTotalCost(panel);
            bool available = button != null && IsButtonAvailable(button) && total > 0;
            string text = ShopText.Action(label, total.ToString(), available);
            return new ActionItem(text, button != null ? button.gameObject : null, available);
        }

        /// <summary>
        /// Prefers selecting the Toggle itself. Only when that field is missing does it select the
        /// Selectable on, or above, the mode's toggle button component.
        /// </summary>
        private void SelectCurrentMode(Component panel)
        {
            Toggle toggle = GetModeToggle(panel, _modeIndex);
            if (toggle != null)
            {
                toggle.Select();
                return;
            }
            Component button = GetModeToggleButton(panel, _modeIndex);
            Selectable selectable = button != null ? FindSelectable(button.gameObject) : null;
            if (selectable != null)
            {
                selectable.Select();
            }
        }

        private void SelectCurrentAction(Component panel)
        {
            ActionItem action = BuildActionItem(panel);
            Selectable selectable = action.Target != null ? FindSelectable(action.Target) : null;
            if (selectable != null)
            {
                selectable.Select();
            }
        }

        private void SelectCurrentItem()
        {
            if (_itemIndex < 0 || _itemIndex >= _items.Count)
            {
                return;
            }
            SelectItem(_items[_itemIndex]);
        }

        /// <summary>
        /// Lets the game select its own row through a parameterless SelectPanel method.
        /// InvokeMethod returns Missing.Value only when the method is absent or throws, so a void
        /// method that succeeds returns null and ends here. Otherwise it falls back to Unity
        /// selection.
        /// </summary>
        private static void SelectItem(Item item)
        {
            if (item.Component != null)
            {
                object selected = InvokeMethod(item.Component, "SelectPanel");
                if (selected != Missing.Value)
                {
                    return;
                }
            }

            if (item.Selectable != null)
            {
                item.Selectable.Select();
            }
            else if (EventSystem.current != null && item.Target != null)
            {
                EventSystem.current.SetSelectedGameObject(item.Target);
            }
        }

        /// <summary>
        /// Matches the EventSystem's current selection against each item's GameObject in both
        /// directions: the selection may be a child of the item or one of its parents. The first
        /// match wins.
        /// </summary>
        private int FindCurrentItemIndex()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null)
            {
                return -1;
            }
            for (int i = 0; i < _items.Count; i++)
            {
                Item item = _items[i];
                if (item.Target != null && AreRelated(selected.transform, item.Target.transform))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Uses reference equality, so an item is only found again when the game kept the same
        /// component instance in its list.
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

        private Component CurrentItemComponent()
        {
            if (_itemIndex < 0 || _itemIndex >= _items.Count)
            {
                return null;
            }
            return _items[_itemIndex].Component;
        }

        /// <summary>
        /// Joins the active mode, the list panel's instance ID, the total cost, the list count and,
        /// for each non-null entry, its ID, name, money and count text, max count and sold flag,
        /// all with "|". Any change in these parts triggers a rebuild. A typical result starts
        /// "mode=0|list=1234|total=50|count=2|".
        /// </summary>
        private string BuildPanelSignature(Component panel)
        {
            Component listPanel = GetActiveListPanel(panel);
            IList list = GetPropertyValue(listPanel, "CurrentList") as IList;
            List<string> parts = new List<string>();
            parts.Add("mode=" + FindActiveModeIndex(panel));
            parts.Add("list=" + ObjectId(listPanel));
            parts.Add("total=" + ReadTotalCost(panel));
            if (list != null)
            {
                parts.Add("count=" + list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    Component item = list[i] as Component;
                    if (item == null)
                    {
                        continue;
                    }
                    parts.Add(ObjectId(item) + ":" +
                              ReadTextField(item, "_nameText") + ":" +
                              ReadTextField(item, "_moneyText") + ":" +
                              ReadTextField(item, "_countText") + ":" +
                              ReadInt(item, "_maxCount", "MaxCount") + ":" +
                              IsVisible(GetFieldValue(item, "_soldText") as GameObject));
                }
            }
            return string.Join("|", parts.ToArray());
        }

        /// <summary>
        /// Prefers the list panel's parameterless GetTotalCost when it returns an int. A missing
        /// method yields Missing.Value, which is not an int, so the total text is parsed instead.
        /// If that text is not a plain integer, the total is 0.
        /// </summary>
        private int ReadTotalCost(Component panel)
        {
            Component listPanel = GetActiveListPanel(panel);
            object method = InvokeMethod(listPanel, "GetTotalCost");
            if (method is int)
            {
                return (int)method;
            }

            string text = ReadTextField(listPanel, "_totalText");
            int value;
            return int.TryParse(text, out value) ? value : 0;
        }

        /// <summary>
        /// Follows the active mode when the matching list field exists. If it does not, the sell
        /// list is chosen when it is active in the hierarchy, and the buy list otherwise. The
        /// result may still be null when neither field is present.
        /// </summary>
        private Component GetActiveListPanel(Component panel)
        {
            Component buyPanel = GetFieldValue(panel, "_buyList") as Component;
            Component sellPanel = GetFieldValue(panel, "_sellList") as Component;
            int mode = FindActiveModeIndex(panel);
            if (mode == 1 && sellPanel != null)
            {
                return sellPanel;
            }
            if (mode == 0 && buyPanel != null)
            {
                return buyPanel;
            }
            if (sellPanel != null && IsVisible(sellPanel.gameObject))
            {
                return sellPanel;
            }
            return buyPanel;
        }

        /// <summary>
        /// The sell toggle is checked first, so if both toggles report on, the mode is sell.
        /// Without usable toggles, the mode is inferred from whether the sell list is active, and
        /// buy is the default.
        /// </summary>
        private int FindActiveModeIndex(Component panel)
        {
            Toggle buyToggle = GetFieldValue(panel, "_buyToggle") as Toggle;
            Toggle sellToggle = GetFieldValue(panel, "_sellToggle") as Toggle;
            if (sellToggle != null && sellToggle.isOn)
            {
                return 1;
            }
            if (buyToggle != null && buyToggle.isOn)
            {
                return 0;
            }
            Component sellList = GetFieldValue(panel, "_sellList") as Component;
            if (sellList != null && IsVisible(sellList.gameObject))
            {
                return 1;
            }
            return 0;
        }

        private Toggle GetModeToggle(Component panel, int index)
        {
            return GetFieldValue(panel, index == 0 ? "_buyToggle" : "_sellToggle") as Toggle;
        }

        private Component GetModeToggleButton(Component panel, int index)
        {
            return GetFieldValue(panel, index == 0 ? "_buyToggleButton" : "_sellToggleButton") as Component;
        }

        /// <summary>
        /// Tries the toggle button's active labels, then its labels including inactive ones, then
        /// the toggle's own label. A label equal to the GameObject's name is treated as no real
        /// label. The last resort is the built-in buy or sell character.
        /// </summary>
        private string ReadModeLabel(Component panel, int index)
        {
            Component button = GetModeToggleButton(panel, index);
            if (button != null)
            {
                string label = UiTextReader.GetLabel(button.gameObject);
                if (label.Length > 0 && label != button.gameObject.name)
                {
                    return label;
                }
                label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
                if (label.Length > 0 && label != button.gameObject.name)
                {
                    return label;
                }
            }
            Toggle toggle = GetModeToggle(panel, index);
            if (toggle != null)
            {
                string label = UiTextReader.GetLabel(toggle.gameObject);
                if (label.Length > 0 && label != toggle.gameObject.name)
                {
                    return label;
                }
            }
            return index != 0 ? "卖" : "买";
        }

        /// <summary>
        /// Index 1 means sell. Any other value, including out-of-range ones, is named buy.
        /// </summary>
        private static string ModeName(int index)
        {
            return index == 1 ? "卖" : "买";
        }

        /// <summary>
        /// The panel must be active in the hierarchy. If it has a _commonPanel field holding a
        /// component, that component must be active as well.
        /// </summary>
        private static bool IsShopPanelVisible(Component panel)
        {
            if (panel == null || panel.gameObject == null || !IsVisible(panel.gameObject))
            {
                return false;
            }
            Component commonPanel = GetFieldValue(panel, "_commonPanel") as Component;
            return commonPanel == null || IsVisible(commonPanel.gameObject);
        }

        /// <summary>
        /// Requires the Unity button to be active, interactable and visible. It then checks a
        /// MenuToggleButton component on the same object, if there is one, first through its Active
        /// property and then through its _active field. A non-bool or missing value does not block,
        /// but a false value from either one does.
        /// </summary>
        private static bool IsButtonAvailable(Button button)
        {
            if (button == null || button.gameObject == null || !button.IsActive() || !button.IsInteractable() || !IsVisible(button.gameObject))
            {
                return false;
            }

            // Looked up by type name string. When it is absent, menuButton is null and both
            // reflection reads return null, leaving the button available.
            Component menuButton = button.GetComponent("Mortal.Core.MenuToggleButton");
            object active = GetPropertyValue(menuButton, "Active");
            if (active is bool && !(bool)active)
            {
                return false;
            }
            active = GetFieldValue(menuButton, "_active");
            return !(active is bool) || (bool)active;
        }

        /// <summary>
        /// Checks the object itself first, then its parents.
        /// </summary>
        private static Selectable FindSelectable(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return null;
            }
            return gameObject.GetComponent<Selectable>() ?? gameObject.GetComponentInParent<Selectable>();
        }

        /// <summary>
        /// Sets every Selectable under the panel, inactive ones included, to Navigation.Mode.None.
        /// The EventSystem's own arrow navigation then cannot move the selection while this class
        /// handles the arrow keys itself. Only Selectables not already at None are written back.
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
                if (navigation.mode != Navigation.Mode.None)
                {
                    navigation.mode = Navigation.Mode.None;
                    selectable.navigation = navigation;
                }
            }
        }

        /// <summary>
        /// Blocks the panel's navigation and plus/minus actions, both through its direct fields and
        /// by name in its InputActionAsset. The same action can be reached both ways, and
        /// DisableAction records it only once.
        /// </summary>
        private void DisableNativeInput(Component panel)
        {
            DisableAction(GetFieldValue(panel, "_nav_righ_1") as InputAction);
            DisableAction(GetFieldValue(panel, "_nav_left_1") as InputAction);
            DisableAction(GetFieldValue(panel, "_plus_action") as InputAction);
            DisableAction(GetFieldValue(panel, "_minus_action") as InputAction);

            InputActionAsset asset = GetFieldValue(panel, "_inputActionAsset") as InputActionAsset;
            if (asset != null)
            {
                DisableAction(asset, "Nav_Right_1");
                DisableAction(asset, "Nav_Left_1");
                DisableAction(asset, "Plus");
                DisableAction(asset, "Minus");
            }
        }

        /// <summary>
        /// A failed lookup throws nothing to the caller and leaves action null, which DisableAction
        /// ignores.
        /// </summary>
        private void DisableAction(InputActionAsset asset, string path)
        {
            InputAction action = null;
            try
            {
                action = asset.FindAction(path, false);
            }
            catch
            {
            }
            DisableAction(action);
        }

        /// <summary>
        /// The tracked check matters for the second path to an action. By then the action is
        /// already disabled, so recording it again would store WasEnabled = false next to the true
        /// entry. The state is recorded even for actions that were already off, so restoring leaves
        /// them off.
        /// </summary>
        private void DisableAction(InputAction action)
        {
            if (action == null || IsActionTracked(action))
            {
                return;
            }
            bool wasEnabled = action.enabled;
            _blockedActions.Add(new ActionState(action, wasEnabled));
            if (wasEnabled)
            {
                try
                {
                    action.Disable();
                }
                catch
                {
                }
            }
        }

        private bool IsActionTracked(InputAction action)
        {
            for (int i = 0; i < _blockedActions.Count; i++)
            {
                if (object.ReferenceEquals(_blockedActions[i].Action, action))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Enables only the actions that were enabled before being blocked. Failures are ignored,
        /// and the list is cleared afterwards, so a second call does nothing.
        /// </summary>
        private void RestoreBlockingActions()
        {
            for (int i = 0; i < _blockedActions.Count; i++)
            {
                ActionState state = _blockedActions[i];
                try
                {
                    if (state.Action != null && state.WasEnabled)
                    {
                        state.Action.Enable();
                    }
                }
                catch
                {
                }
            }
            _blockedActions.Clear();
        }

        /// <summary>
        /// Sends a bare pointer click to the object's click handlers through the EventSystem. With
        /// no EventSystem, it falls back to the object's Button listeners.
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
                var pointerData = new PointerEventData(eventSystem);
                ExecuteEvents.Execute(gameObject, pointerData, ExecuteEvents.pointerClickHandler);
                return;
            }

            Button button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }

        /// <summary>
        /// Diagnostic only: lists at most the first 30 items.
        /// </summary>
        private string DescribeItems()
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < _items.Count && i < 30; i++)
            {
                Item item = _items[i];
                parts.Add(i + ":" + Preview(item.Text) + " target=" + ObjectName(item.Component));
            }
            return string.Join(" | ", parts.ToArray());
        }

        /// <summary>
        /// Lets through at most one message per 10,000,000 ticks (one second). Messages inside that
        /// window are dropped, not queued.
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
            AccessibilityRuntime.WriteDiagnostic("ShopNavigator " + message);
        }
        /// <summary>
        /// Uses the button's active label, else its label including inactive text. A label equal to
        /// the GameObject's name counts as missing, and then the fallback text is used.
        /// </summary>
        private static string ReadButtonLabel(Button button, string fallback)
        {
            if (button != null && button.gameObject != null)
            {
                string label = UiTextReader.GetLabel(button.gameObject);
                if (label.Length == 0 || label == button.gameObject.name)
                {
                    label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
                }
                if (label.Length > 0 && label != button.gameObject.name)
                {
                    return AccessibleText.Clean(label);
                }
            }
            return AccessibleText.Clean(fallback);
        }

        private static string ReadTextField(object instance, string fieldName)
        {
            return ReadTextObject(GetFieldValue(instance, fieldName));
        }

        /// <summary>
        /// Handles legacy UI Text, TextMeshPro text and plain strings; anything else is passed to
        /// AccessibleText.Clean as null.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            Text text = value as Text;
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }
            TMP_Text tmp = value as TMP_Text;
            if (tmp != null)
            {
                return AccessibleText.Clean(tmp.text);
            }
            return AccessibleText.Clean(value as string);
        }

        /// <summary>
        /// Any negative value, including the -1 that ReadInt returns on failure, becomes an empty
        /// string, so callers test Length instead of a number.
        /// </summary>
        private static string ReadNumber(object instance, string fieldName, string propertyName)
        {
            int value = ReadInt(instance, fieldName, propertyName);
            return value < 0 ? string.Empty : value.ToString();
        }

        /// <summary>
        /// The field is tried first and the property only when the field is missing or null. Boxed
        /// ints are returned directly, and other values are parsed from their cleaned text.
        /// Anything unparsable returns -1, for example a null value or the text "abc".
        /// </summary>
        private static int ReadInt(object instance, string fieldName, string propertyName)
        {
            object value = GetFieldValue(instance, fieldName);
            if (value == null && propertyName != null)
            {
                value = GetPropertyValue(instance, propertyName);
            }
            if (value is int)
            {
                return (int)value;
            }
            int parsed;
            return int.TryParse(AccessibleText.Clean(value != null ? value.ToString() : string.Empty), out parsed) ? parsed : -1;
        }

        /// <summary>
        /// Matches on the exact full type name, so subclasses of the panel type are not found.
        /// Inactive parents are included in the search.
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
        /// Walks up the base types because Type.GetField does not return private fields declared on
        /// base classes. A read that throws returns null, just like a missing field.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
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

        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null)
                {
                    try
                    {
                        return property.GetValue(instance, null);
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
        /// Only parameterless methods are found. Missing.Value marks "not found or threw", which
        /// keeps it separate from the null a successful void call returns.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        return method.Invoke(instance, null);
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

        private static GameObject ResolveGameObject(object instance)
        {
            GameObject gameObject = instance as GameObject;
            if (gameObject != null)
            {
                return gameObject;
            }
            Component component = instance as Component;
            return component != null ? component.gameObject : null;
        }

        /// <summary>
        /// True when the transforms are the same or either one lies beneath the other in the
        /// hierarchy.
        /// </summary>
        private static bool AreRelated(Transform a, Transform b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            return a == b || a.IsChildOf(b) || b.IsChildOf(a);
        }

        /// <summary>
        /// Visibility here means active in the hierarchy only; an active object can still be off
        /// screen.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            return gameObject != null && gameObject.activeInHierarchy;
        }

        /// <summary>
        /// "0" stands for a missing component, so a missing list panel still yields a stable
        /// signature part.
        /// </summary>
        private static string ObjectId(Component component)
        {
            return component != null && component.gameObject != null ? component.gameObject.GetInstanceID().ToString() : "0";
        }

        private static string ObjectName(object value)
        {
            Component component = value as Component;
            if (component != null)
            {
                return component.GetType().FullName + ":" + (component.gameObject != null ? component.gameObject.name : "<no-gameobject>");
            }
            GameObject gameObject = value as GameObject;
            if (gameObject != null)
            {
                return "GameObject:" + gameObject.name;
            }
            return value != null ? value.GetType().FullName : "<null>";
        }

        private static string RegionName(int region)
        {
            if (region == RegionMode)
            {
                return "mode";
            }
            if (region == RegionAction)
            {
                return "action";
            }
            return "items";
        }

        /// <summary>
        /// Cleans the text and cuts it to 120 characters plus an ellipsis for log lines.
        /// </summary>
        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            return clean.Length <= 120 ? clean : clean.Substring(0, 120) + "...";
        }

        /// <summary>
        /// One visible shop entry: the text that is spoken, the cleaned item name used in quantity
        /// messages, and the game component, Selectable and GameObject used to select it.
        /// </summary>
        private sealed class Item
        {
            public readonly string Text;
            public readonly string Name;
            public readonly Component Component;
            public readonly Selectable Selectable;
            public readonly GameObject Target;

            public Item(string text, string name, Component component, Selectable selectable, GameObject target)
            {
                Text = text;
                Name = AccessibleText.Clean(name);
                Component = component;
                Selectable = selectable;
                Target = target;
            }
        }

        /// <summary>
        /// Snapshot of the buy or sell button for the active mode: its spoken text, the GameObject
        /// to click or select, and whether submitting is allowed.
        /// </summary>
        private struct ActionItem
        {
            public readonly string Text;
            public readonly GameObject Target;
            public readonly bool Available;

            public ActionItem(string text, GameObject target, bool available)
            {
                Text = text;
                Target = target;
                Available = available;
            }
        }

        /// <summary>
        /// Pairs a blocked InputAction with its enabled state before blocking, for
        /// RestoreBlockingActions.
        /// </summary>
        private struct ActionState
        {
            public readonly InputAction Action;
            public readonly bool WasEnabled;

            public ActionState(InputAction action, bool wasEnabled)
            {
                Action = action;
                WasEnabled = wasEnabled;
            }
        }
    }
}
