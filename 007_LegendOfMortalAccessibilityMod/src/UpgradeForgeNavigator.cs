/*
 * Drives keyboard navigation and spoken feedback for the game's Mortal.Core.UpgradePanel while its
 * develop panel is hidden. Each frame, Tick finds the visible panel and attaches once per panel
 * instance. Attaching disables Unity's own selectable navigation and builds an item list from
 * visible Mortal.Core.UpgradeItemButton children. Tick then maps arrow keys onto three regions:
 * type tabs, items and action buttons. Game state is read and written through reflection on
 * private field names, and speech goes through AccessibilityRuntime. A forge submit arms a
 * five-second wait that reports when the panel summary text changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// All state belongs to the attached panel instance and is cleared by Reset. A _rootId of zero
    /// means nothing is attached.
    /// </summary>
    internal sealed class UpgradeForgeNavigator
    {
        /// <summary>
        /// One navigable entry, used both for list items (Kind "item") and for action buttons (Kind
        /// "forge" or "develop"). Target is the GameObject used for identity, de-duplication and
        /// clicks. Selectable, when present, is the component that receives focus.
        /// </summary>
        private struct Item
        {
            public readonly string Text;
            public readonly Selectable Selectable;
            public readonly GameObject Target;
            public readonly string Kind;
            /// <summary>
            /// False only for action buttons that IsButtonAvailable rejected. List items from
            /// AddUpgradeItems are always added as available.
            /// </summary>
            public readonly bool Available;

            public Item(string text, Selectable selectable, GameObject target, string kind, bool available)
            {
                Text = AccessibleText.Clean(text);
                Selectable = selectable;
                Target = target;
                Kind = AccessibleText.Clean(kind);
                Available = available;
            }
        }

        /// <summary>
        /// Delay between retries of an empty item list, in milliseconds. It is multiplied by 10,000
        /// because DateTime ticks are 100 ns, so 250 ms is 2,500,000 ticks.
        /// </summary>
        private const int DeferredRefreshIntervalMs = 250;
        /// <summary>
        /// Region ids for left and right movement. UpgradeForgeCursor.MoveRegion steps between
        /// them, and RegionName maps any value other than 0 and 2 to items.
        /// </summary>
        private const int RegionTypes = 0;
        private const int RegionItems = 1;
        private const int RegionActions = 2;
        private readonly List<Item> _items = new List<Item>();
        /// <summary>
        /// Instance id of the attached panel's GameObject. Zero means detached, and a different id
        /// seen on a tick is treated as a newly opened panel.
        /// </summary>
        private int _rootId;
        private int _index = -1;
        /// <summary>
        /// Tab that has focus inside the types region. Moving this focus alone never rebuilds the
        /// item list.
        /// </summary>
        private int _typeIndex = -1;
        /// <summary>
        /// Tab last applied with submit, or found on attach. On the alchemy panel this is the value
        /// GetAlchemyFilterIndex prefers when filtering items.
        /// </summary>
        private int _activeTypeIndex = -1;
        private int _region = RegionItems;
        /// <summary>
        /// Index into the list that BuildActionItems rebuilds on every use, not into _items.
        /// </summary>
        private int _actionIndex;
        private bool _isAlchemyPanel;
        /// <summary>
        /// Counters from the last AddUpgradeItems pass. They are only written to diagnostics.
        /// </summary>
        private int _lastAlchemyScanned;
        private int _lastAlchemySkipped;
        private int _lastAlchemyUnknown;
        /// <summary>
        /// Earliest tick at which RefreshEmptyListIfDue may rescan an empty list. Zero means a
        /// rescan may run at once.
        /// </summary>
        private long _nextListRefreshTicks;
        /// <summary>
        /// Summary text that serves as the baseline for detecting a forge result. Every summary
        /// announcement and every forge submit overwrite it.
        /// </summary>
        private string _lastSummary = string.Empty;
        /// <summary>
        /// True from a forge click until a changed summary appears or _pendingForgeUntilTicks
        /// passes. While set, empty-list retries are suspended.
        /// </summary>
        private bool _pendingForgeResult;
        private long _pendingForgeUntilTicks;
        /// <summary>
        /// Tick of the last throttled diagnostic line, used by LogThrottled.
        /// </summary>
        private long _lastDiagnosticTicks;

        public bool IsActive
        {
            get { return _rootId != 0; }
        }

        /// <summary>
        /// Resolves a GameObject or Component, then walks its ancestors, inactive ones included,
        /// for an UpgradePanel. Returns true only when that panel passes the same visibility tests
        /// Tick uses. Objects under a panel that the develop panel is covering are therefore not
        /// claimed.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            GameObject gameObject = ResolveGameObject(instance);
            if (gameObject == null)
            {
                return false;
            }

            Component panel = GetParentComponentByType(gameObject, "Mortal.Core.UpgradePanel");
            return panel != null && IsUpgradePanelVisible(panel) && !IsDevelopPanelVisible(panel);
        }

        /// <summary>
        /// Returns false, after resetting, when no visible upgrade panel exists or its develop
        /// panel is showing. Otherwise it returns true on every call, whether or not a key was
        /// handled.
        /// </summary>
        public bool Tick()
        {
            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.UpgradePanel");
            if (panel == null || !IsUpgradePanelVisible(panel))
            {
                Reset();
                return false;
            }
            // While the develop panel shows, navigation detaches fully. Once it closes, _rootId is
            // zero, so the same panel counts as newly opened and attach runs again.
            if (IsDevelopPanelVisible(panel))
            {
                if (_rootId != 0)
                {
                    Log("Pause because develop panel is visible root=" + ObjectName(panel));
                }
                Reset();
                return false;
            }

            int rootId = panel.gameObject.GetInstanceID();
            // Attach work runs only when the panel instance changes, which includes reopening
            // after a Reset.
            bool opened = rootId != _rootId;
            if (opened)
            {
                // Disabling native navigation first keeps the game's selectables from moving focus
                // on the same arrow keys this method handles below.
                DisableNativeNavigation(panel);
                // Alchemy detection must come before the type lookups, because
                // FindInitialTypeIndex, ClampTypeIndex and the item filter inside Refresh all
                // branch on _isAlchemyPanel.
                _isAlchemyPanel = DetectAlchemyPanel(panel);
                _typeIndex = FindInitialTypeIndex(panel);
                _activeTypeIndex = ClampTypeIndex(panel, _typeIndex);
                _region = RegionItems;
                _actionIndex = 0;
                _index = -1;
                Refresh(panel);
                // Schedules the first deferred rescan 250 ms after attach. It only matters if this
                // Refresh produced no items.
                _nextListRefreshTicks = DateTime.UtcNow.Ticks + (DeferredRefreshIntervalMs * 10000L);
            }

            if (opened)
            {
                _rootId = rootId;
                // The initial item index prefers the panel's own _currentSelectedItem, then
                // whatever the EventSystem has selected within an item, then the first item. It
                // stays -1 only when the list is empty.
                _index = FindCurrentItemIndex(panel);
                if (_index < 0)
                {
                    _index = SyncFromCurrentSelection();
                }
                if (_index < 0 && _items.Count > 0)
                {
                    _index = 0;
                }
                string summary = BuildSummary(panel);
                _lastSummary = summary;
                // Attaching drops any earlier forge wait, so a result is never reported across
                // panel instances.
                _pendingForgeResult = false;
                SelectCurrentItem();
                Log("Attach root=" + ObjectName(panel) + " typeIndex=" + _typeIndex + " type=" + GetTypeLabel(panel, _typeIndex) + " activeTypeIndex=" + _activeTypeIndex + " activeType=" + GetTypeLabel(panel, _activeTypeIndex) + " alchemy=" + _isAlchemyPanel + " alchemyScanned=" + _lastAlchemyScanned + " alchemySkipped=" + _lastAlchemySkipped + " alchemyUnknown=" + _lastAlchemyUnknown + " region=" + RegionName(_region) + " actionIndex=" + _actionIndex + " items=" + _items.Count + " index=" + _index + " currentItem=" + ObjectName(GetFieldValue(panel, "_currentSelectedItem")) + " summary=" + Preview(summary) + " candidates=" + DescribeItems());
                AnnounceSummary(panel, false);
            }
            else
            {
                // On later frames only the two timed checks run: the empty-list retry and the
                // forge result check.
                RefreshEmptyListIfDue(panel);
                CheckPendingForgeResult(panel);
            }
            // Written at most once per second, so this status line does not flood the diagnostics
            // on every frame.
            LogThrottled("Tick root=" + ObjectName(panel) + " items=" + _items.Count + " index=" + _index + " typeIndex=" + _typeIndex + " type=" + GetTypeLabel(panel, _typeIndex) + " activeTypeIndex=" + _activeTypeIndex + " activeType=" + GetTypeLabel(panel, _activeTypeIndex) + " alchemy=" + _isAlchemyPanel + " alchemyScanned=" + _lastAlchemyScanned + " alchemySkipped=" + _lastAlchemySkipped + " alchemyUnknown=" + _lastAlchemyUnknown + " region=" + RegionName(_region) + " actionIndex=" + _actionIndex + " pendingForge=" + _pendingForgeResult + " summary=" + Preview(_lastSummary) + " candidates=" + DescribeItems());

            // Keys are read through the legacy Input manager. Each handled key returns at once, so
            // one frame never runs two actions. The checks run in the order left, right, up, down,
            // submit.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                Log("Key LeftArrow typeIndex=" + _typeIndex + " region=" + RegionName(_region) + " actionIndex=" + _actionIndex + " items=" + _items.Count);
                MoveHorizontal(panel, -1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                Log("Key RightArrow typeIndex=" + _typeIndex + " region=" + RegionName(_region) + " actionIndex=" + _actionIndex + " items=" + _items.Count);
                MoveHorizontal(panel, 1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Log("Key UpArrow region=" + RegionName(_region) + " typeIndex=" + _typeIndex + " actionIndex=" + _actionIndex + " index=" + _index + " items=" + _items.Count);
                MoveVertical(panel, -1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Log("Key DownArrow region=" + RegionName(_region) + " typeIndex=" + _typeIndex + " actionIndex=" + _actionIndex + " index=" + _index + " items=" + _items.Count);
                MoveVertical(panel, 1);
                return true;
            }
            // Space, Return and keypad Enter all act as submit.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Log("Key Submit index=" + _index + " region=" + RegionName(_region) + " actionIndex=" + _actionIndex + " items=" + _items.Count);
                SubmitCurrent(panel);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Returns every field to its detached value. It can be called repeatedly and logs only
        /// when something was attached.
        /// </summary>
        public void Reset()
        {
            if (_rootId != 0)
            {
                Log("Reset");
            }
            _items.Clear();
            _rootId = 0;
            _index = -1;
            _typeIndex = -1;
            _activeTypeIndex = -1;
            _region = RegionItems;
            _actionIndex = 0;
            _isAlchemyPanel = false;
            _lastAlchemyScanned = 0;
            _lastAlchemySkipped = 0;
            _lastAlchemyUnknown = 0;
            _nextListRefreshTicks = 0;
            _lastSummary = string.Empty;
            _pendingForgeResult = false;
            _pendingForgeUntilTicks = 0;
            _lastDiagnosticTicks = 0;
        }

        /// <summary>
        /// Rescans every 250 ms while the list is empty, and does nothing during a forge wait.
        /// Example: attach at tick T with no items gives retries at T + 2,500,000 ticks and every
        /// 2,500,000 after, until items appear.
        /// </summary>
        private void RefreshEmptyListIfDue(Component panel)
        {
            if (_items.Count > 0 || _pendingForgeResult)
            {
                return;
            }
            long now = DateTime.UtcNow.Ticks;
            if (_nextListRefreshTicks != 0 && now < _nextListRefreshTicks)
            {
                return;
            }
            _nextListRefreshTicks = now + (DeferredRefreshIntervalMs * 10000L);
            Refresh(panel);
            // The first non-empty list picks the panel's current item. Math.Max turns the -1 from
            // FindCurrentItemIndex into 0 when nothing matches.
            if (_index < 0 && _items.Count > 0)
            {
                _index = Math.Max(FindCurrentItemIndex(panel), 0);
            }
            // Buttons that became active since attach may still have native navigation, so it is
            // disabled again after every rescan.
            DisableNativeNavigation(panel);
            Log("Deferred list refresh items=" + _items.Count + " alchemyScanned=" + _lastAlchemyScanned + " alchemySkipped=" + _lastAlchemySkipped + " alchemyUnknown=" + _lastAlchemyUnknown + " candidates=" + DescribeItems());
        }

        /// <summary>
        /// Rebuilds _items from scratch and clamps _index to the new last entry. Example: index 4
        /// with a new count of 3 gives 2; an empty list gives Count - 1, which is -1. A lower index
        /// is kept even if it now points at a different item.
        /// </summary>
        private void Refresh(Component panel)
        {
            _items.Clear();
            AddUpgradeItems(panel);
            if (_index >= _items.Count)
            {
                _index = _items.Count - 1;
            }
        }

        /// <summary>
        /// Scans active descendants in hierarchy order, matching runtime type full names, so no
        /// compile-time reference to the game type is needed. On the alchemy panel, items mapped to
        /// a category other than the filter are skipped, and items whose type maps to -1 are kept
        /// and counted as unknown. Example: filter 1 and items mapping to 0, 1 and -1 give scanned
        /// 3, skipped 1, unknown 1 and two list entries.
        /// </summary>
        private void AddUpgradeItems(Component panel)
        {
            _lastAlchemyScanned = 0;
            _lastAlchemySkipped = 0;
            _lastAlchemyUnknown = 0;
            // -1 means no filtering. This holds on the forge panel and whenever no categories
            // exist.
            int filterIndex = GetAlchemyFilterIndex(panel);
            Component[] components = panel.gameObject.GetComponentsInChildren<Component>(false);
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                Type type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Core.UpgradeItemButton")
                {
                    continue;
                }
                if (!IsVisible(component.gameObject))
                {
                    continue;
                }
                if (_isAlchemyPanel)
                {
                    _lastAlchemyScanned++;
                    string itemType = ReadUpgradeItemTypeName(component);
                    int itemTypeIndex = UpgradeForgeCursor.GetAlchemyItemTypeIndex(itemType);
                    if (itemTypeIndex < 0)
                    {
                        _lastAlchemyUnknown++;
                    }
                    else if (filterIndex >= 0 && itemTypeIndex != filterIndex)
                    {
                        _lastAlchemySkipped++;
                        continue;
                    }
                }
                // Name and level come from the button's own _nameText and _levelText fields, which
                // may be uGUI or TextMeshPro text.
                string name = ReadTextField(component, "_nameText");
                string level = ReadTextField(component, "_levelText");
                string text = UpgradeForgeText.Item(name, level);
                if (text.Length == 0)
                {
                    // When name and level format to nothing, a label read from the button's
                    // GameObject is used instead.
                    text = UiTextReader.GetLabel(component.gameObject);
                }
                AddItem(text, FindSelectable(component.gameObject), component.gameObject, "item", true);
            }
        }

        /// <summary>
        /// Drops entries whose cleaned text is empty or whose target is null. A second entry with
        /// the same Target is ignored, so each button appears once, in first-found order.
        /// </summary>
        private void AddItem(string text, Selectable selectable, GameObject target, string kind, bool available)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length == 0 || target == null)
            {
                return;
            }
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Target == target)
                {
                    return;
                }
            }
            _items.Add(new Item(cleaned, selectable, target, kind, available));
        }

        /// <summary>
        /// Up and down move within the current region: type focus, action index or item index.
        /// </summary>
        private void MoveVertical(Component panel, int direction)
        {
            if (_region == RegionTypes)
            {
                MoveTypeFocus(panel, direction);
            }
            else if (_region == RegionActions)
            {
                MoveAction(panel, direction);
            }
            else
            {
                MoveItem(panel, direction);
            }
        }

        /// <summary>
        /// Moves the item cursor with UpgradeForgeCursor.Move, selects the item in the game, then
        /// speaks the panel summary rather than the item label. When a single-item list did not
        /// move, a dedicated announcement replaces the summary. A boundary in a longer list is only
        /// logged and still repeats the summary.
        /// </summary>
        private void MoveItem(Component panel, int direction)
        {
            if (_items.Count == 0)
            {
                AnnounceNoItems();
                return;
            }
            int old = _index;
            _index = UpgradeForgeCursor.Move(_index, direction, _items.Count);
            SelectCurrentItem();
            if (_items.Count == 1 && old == _index)
            {
                Log("Move clamped single item index=" + _index + " text=" + Preview(_items[_index].Text));
                // The tick suffix gives every key a new value, so pressing the same key twice
                // yields two distinct keys.
                AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-single:" + _rootId + ":" + DateTime.UtcNow.Ticks, UpgradeForgeText.OnlyOneItem(_items[_index].Text));
                return;
            }
            if (old == _index)
            {
                Log("Move clamped boundary index=" + _index + " direction=" + direction + " count=" + _items.Count);
            }
            AnnounceSummary(panel, false);
        }

        /// <summary>
        /// Left and right step between the types, items and actions regions. If MoveRegion returns
        /// the same region, the current region is spoken again rather than staying silent.
        /// Otherwise focus moves and the new region is announced.
        /// </summary>
        private void MoveHorizontal(Component panel, int direction)
        {
            int oldRegion = _region;
            int next = UpgradeForgeCursor.MoveRegion(_region, direction);
            if (next == oldRegion)
            {
                Log("Move region clamped region=" + RegionName(_region) + " direction=" + direction);
                AnnounceCurrentRegion(panel);
                return;
            }
            _region = next;
            Log("Move region previous=" + RegionName(oldRegion) + " next=" + RegionName(_region) + " direction=" + direction + " typeIndex=" + _typeIndex + " actionIndex=" + _actionIndex + " itemIndex=" + _index);
            FocusCurrentRegion(panel);
        }

        /// <summary>
        /// Submit acts by region. In actions it runs the chosen button, in types it applies the
        /// focused tab, and in items it re-selects the current item and repeats the summary.
        /// Submitting in the items region never starts a forge.
        /// </summary>
        private void SubmitCurrent(Component panel)
        {
            if (_region == RegionActions)
            {
                SubmitCurrentAction(panel);
                return;
            }
            if (_region == RegionTypes)
            {
                ActivateCurrentType(panel);
                return;
            }
            // Also covers an empty list, where _index is -1.
            if (_index < 0 || _index >= _items.Count)
            {
                AnnounceNoItems();
                return;
            }
            Item item = _items[_index];
            SelectItem(item);
            AnnounceSummary(panel, false);
        }

        /// <summary>
        /// Entering the types region without a focused tab starts from the panel's current tab.
        /// Entering actions resets an out-of-range action index to 0, because the action list is
        /// rebuilt and may have shrunk.
        /// </summary>
        private void FocusCurrentRegion(Component panel)
        {
            if (_region == RegionTypes)
            {
                _typeIndex = ClampTypeIndex(panel, _typeIndex >= 0 ? _typeIndex : FindCurrentTypeIndex(panel));
                SelectCurrentType(panel);
                AnnounceType(panel);
                return;
            }
            if (_region == RegionActions)
            {
                EnsureActionIndex(panel);
                SelectCurrentAction(panel);
                AnnounceCurrentAction(panel);
                return;
            }
            SelectCurrentItem();
            AnnounceSummary(panel, false);
        }

        private void AnnounceCurrentRegion(Component panel)
        {
            if (_region == RegionTypes)
            {
                AnnounceType(panel);
            }
            else if (_region == RegionActions)
            {
                AnnounceCurrentAction(panel);
            }
            else
            {
                AnnounceSummary(panel, false);
            }
        }

        /// <summary>
        /// Moves focus among type tabs without applying them; the item list and filter stay as they
        /// were until submit calls ActivateCurrentType. A -1 from the cursor is forced to 0. When
        /// the focused index has no real toggle, SelectCurrentType does nothing and only the spoken
        /// label changes.
        /// </summary>
        private void MoveTypeFocus(Component panel, int direction)
        {
            int count = GetTypeCount(panel);
            if (count <= 0)
            {
                Log("Move type no categories direction=" + direction);
                // An empty category count speaks a fixed message instead of a label.
                AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-type-empty:" + _rootId + ":" + DateTime.UtcNow.Ticks, "没有可浏览分类");
                return;
            }
            int current = ClampTypeIndex(panel, _typeIndex >= 0 ? _typeIndex : FindCurrentTypeIndex(panel));
            _typeIndex = UpgradeForgeCursor.Move(current, direction, count);
            if (_typeIndex < 0)
            {
                _typeIndex = 0;
            }
            SelectCurrentType(panel);
            if (current == _typeIndex)
            {
                Log("Move type clamped index=" + _typeIndex + " direction=" + direction + " count=" + count);
            }
            AnnounceType(panel);
        }

        /// <summary>
        /// Applies the focused tab and makes it the active one. If CanApplyRealTypeIndex accepts
        /// the index, the panel's own tab state is switched. Otherwise (possible only on the
        /// alchemy panel) the tab is virtual and only the item filter changes. The list is then
        /// rebuilt, navigation is disabled again, and the type plus summary are spoken.
        /// </summary>
        private void ActivateCurrentType(Component panel)
        {
            int count = GetTypeCount(panel);
            if (count <= 0)
            {
                Log("Activate type no categories");
                AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-type-empty:" + _rootId + ":" + DateTime.UtcNow.Ticks, "没有可浏览分类");
                return;
            }
            Toggle[] toggles = GetTypeToggles(panel);
            _typeIndex = ClampTypeIndex(panel, _typeIndex >= 0 ? _typeIndex : FindCurrentTypeIndex(panel));
            _activeTypeIndex = _typeIndex;
            // SetTypeIndex is skipped for a virtual alchemy tab. Refresh below still filters by
            // the new _activeTypeIndex through GetAlchemyFilterIndex.
            if (CanApplyRealTypeIndex(panel, toggles, _typeIndex))
            {
                SetTypeIndex(panel, toggles, _typeIndex);
            }
            else
            {
                Log("Activate virtual alchemy type index=" + _typeIndex + " label=" + GetTypeLabel(panel, _typeIndex) + " realToggles=" + GetToggleCount(toggles) + " realPanels=" + GetPanelCount(panel));
            }
            Refresh(panel);
            DisableNativeNavigation(panel);
            // After a tab change the panel's selected item is preferred. Otherwise the first item
            // is used, and -1 remains only for an empty list.
            _index = FindCurrentItemIndex(panel);
            if (_index < 0 && _items.Count > 0)
            {
                _index = 0;
            }
            SelectCurrentItem();
            Log("Activate type index=" + _typeIndex + " label=" + GetTypeLabel(panel, _typeIndex) + " activeTypeIndex=" + _activeTypeIndex + " items=" + _items.Count + " alchemyScanned=" + _lastAlchemyScanned + " alchemySkipped=" + _lastAlchemySkipped + " alchemyUnknown=" + _lastAlchemyUnknown + " itemIndex=" + _index + " candidates=" + DescribeItems());
            AnnounceTypeAndSummary(panel);
        }

        /// <summary>
        /// Starts a forge by clicking the upgrade button, then arms a wait of 5000 ms times 10,000
        /// ticks per ms, which is 50,000,000 ticks. The summary captured just before the click is
        /// the baseline that CheckPendingForgeResult compares against. An unavailable button is
        /// only re-announced.
        /// </summary>
        private void SubmitForge(Component panel, Item item)
        {
            if (!item.Available)
            {
                Log("Submit forge unavailable text=" + Preview(item.Text) + " summary=" + Preview(BuildSummary(panel)));
                AnnounceCurrentAction(panel);
                return;
            }
            _pendingForgeResult = true;
            _pendingForgeUntilTicks = DateTime.UtcNow.Ticks + (5000L * 10000L);
            _lastSummary = BuildSummary(panel);
            Log("Submit forge target=" + ObjectName(item.Target) + " before=" + Preview(_lastSummary) + " until=" + _pendingForgeUntilTicks);
            InvokePointerClick(item.Target);
        }

        /// <summary>
        /// Rebuilds the action list on every press, and forces the region to actions. Example: with
        /// two visible buttons, down from index 0 gives 1 and that button is announced. A -1 from
        /// the cursor becomes 0.
        /// </summary>
        private void MoveAction(Component panel, int direction)
        {
            _region = RegionActions;
            List<Item> actions = BuildActionItems(panel);
            if (actions.Count == 0)
            {
                LogNoActions(panel, "Move action no actions direction=" + direction);
                return;
            }
            int old = _actionIndex;
            _actionIndex = UpgradeForgeCursor.Move(_actionIndex, direction, actions.Count);
            if (_actionIndex < 0)
            {
                _actionIndex = 0;
            }
            SelectAction(actions[_actionIndex]);
            if (actions.Count == 1 && old == _actionIndex)
            {
                Log("Move action clamped single action index=" + _actionIndex + " text=" + Preview(actions[_actionIndex].Text));
            }
            else if (old == _actionIndex)
            {
                Log("Move action clamped boundary index=" + _actionIndex + " direction=" + direction + " count=" + actions.Count);
            }
            AnnounceAction(actions[_actionIndex]);
        }

        /// <summary>
        /// Keeps _actionIndex valid for the current action list. Example: index 1 when only the
        /// forge button is visible becomes 0. An empty list also resets it to 0.
        /// </summary>
        private void EnsureActionIndex(Component panel)
        {
            List<Item> actions = BuildActionItems(panel);
            if (actions.Count == 0)
            {
                _actionIndex = 0;
                return;
            }
            if (_actionIndex < 0 || _actionIndex >= actions.Count)
            {
                _actionIndex = 0;
            }
        }

        /// <summary>
        /// Gives focus to the chosen action button after re-validating the index, since the list
        /// may differ from the last build.
        /// </summary>
        private void SelectCurrentAction(Component panel)
        {
            List<Item> actions = BuildActionItems(panel);
            if (actions.Count == 0)
            {
                return;
            }
            EnsureActionIndex(panel);
            SelectAction(actions[_actionIndex]);
        }

        /// <summary>
        /// Speaks the chosen action. With no visible buttons nothing is spoken and the state is
        /// only logged.
        /// </summary>
        private void AnnounceCurrentAction(Component panel)
        {
            List<Item> actions = BuildActionItems(panel);
            if (actions.Count == 0)
            {
                LogNoActions(panel, "Announce action no actions");
                return;
            }
            EnsureActionIndex(panel);
            AnnounceAction(actions[_actionIndex]);
        }

        /// <summary>
        /// Runs the focused action. Forge buttons go through SubmitForge so the result is tracked,
        /// and other kinds are clicked directly. An unavailable action is only announced again.
        /// </summary>
        private void SubmitCurrentAction(Component panel)
        {
            _region = RegionActions;
            List<Item> actions = BuildActionItems(panel);
            if (actions.Count == 0)
            {
                LogNoActions(panel, "Submit action no actions");
                return;
            }
            EnsureActionIndex(panel);
            Item action = actions[_actionIndex];
            if (!action.Available)
            {
                Log("Submit unavailable action kind=" + action.Kind + " text=" + Preview(action.Text));
                AnnounceAction(action);
                return;
            }
            if (action.Kind == "forge")
            {
                SubmitForge(panel, action);
            }
            else
            {
                Log("Submit action kind=" + action.Kind + " target=" + ObjectName(action.Target) + " text=" + Preview(action.Text));
                InvokePointerClick(action.Target);
            }
        }

        /// <summary>
        /// Order is fixed: the upgrade button first, then the develop button, each only when its
        /// field holds a visible Button. Index 0 is therefore the forge action whenever the upgrade
        /// button is visible.
        /// </summary>
        private List<Item> BuildActionItems(Component panel)
        {
            List<Item> actions = new List<Item>();
            AddActionItem(actions, panel, "_upgradeButton", GetUpgradeActionFallback(), "forge");
            AddActionItem(actions, panel, "_developButton", "开发", "develop");
            return actions;
        }

        private void LogNoActions(Component panel, string context)
        {
            Log(context + "; suppress empty announcement developVisible=" + IsDevelopPanelVisible(panel) + " upgradeButton=" + ObjectName(GetFieldValue(panel, "_upgradeButton")) + " developButton=" + ObjectName(GetFieldValue(panel, "_developButton")) + " region=" + RegionName(_region) + " actionIndex=" + _actionIndex + " items=" + _items.Count);
        }

        /// <summary>
        /// Skips a field that is missing, not a Button or not visible. Text combines the label with
        /// the result of IsButtonAvailable. For the forge button, a generic caption is replaced by
        /// the panel-specific fallback.
        /// </summary>
        private void AddActionItem(List<Item> actions, Component panel, string fieldName, string fallbackLabel, string kind)
        {
            Button button = GetFieldValue(panel, fieldName) as Button;
            if (button == null || button.gameObject == null || !IsVisible(button.gameObject))
            {
                Log("Action missing field=" + fieldName + " fallback=" + fallbackLabel);
                return;
            }

            string label = ReadButtonLabel(button, fallbackLabel);
            if (kind == "forge" && IsGenericUpgradeActionLabel(label))
            {
                label = fallbackLabel;
            }
            bool available = IsButtonAvailable(button);
            string text = UpgradeForgeText.Action(label, available);
            actions.Add(new Item(text, button, button.gameObject, kind, available));
        }

        /// <summary>
        /// The fallback forge caption differs between the forge panel and the alchemy panel.
        /// </summary>
        private string GetUpgradeActionFallback()
        {
            if (!_isAlchemyPanel)
            {
                return "锻造";
            }
            return "炼丹";
        }

        /// <summary>
        /// Caption used when speaking forge results. It applies the same generic-caption
        /// replacement as AddActionItem, even when the button is missing.
        /// </summary>
        private string GetUpgradeActionLabel(Component panel)
        {
            string fallback = GetUpgradeActionFallback();
            Button button = GetFieldValue(panel, "_upgradeButton") as Button;
            string label = ReadButtonLabel(button, fallback);
            if (IsGenericUpgradeActionLabel(label))
            {
                return fallback;
            }
            return label;
        }

        /// <summary>
        /// Reads the visible label first, then retries including inactive children when that label
        /// is empty or equals the GameObject name. A label equal to the object name is treated as
        /// missing, and the cleaned fallback is returned instead.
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

        /// <summary>
        /// Compares the cleaned label exactly with the listed captions, and with "Upgrade" ignoring
        /// case.
        /// </summary>
        private static bool IsGenericUpgradeActionLabel(string label)
        {
            string cleaned = AccessibleText.Clean(label);
            return cleaned == "升级" || cleaned == "升級" || cleaned == "强化" || cleaned == "強化" || string.Equals(cleaned, "Upgrade", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Focuses the button only when it is active. The log line is written either way.
        /// </summary>
        private void SelectAction(Item item)
        {
            Selectable selectable = item.Selectable;
            if (selectable != null && selectable.gameObject != null && selectable.IsActive())
            {
                selectable.Select();
            }
            Log("Select action kind=" + item.Kind + " available=" + item.Available + " target=" + ObjectName(item.Target) + " text=" + Preview(item.Text));
        }

        /// <summary>
        /// The prefix marks the text as an action. The index and tick in the key make every
        /// announcement key distinct.
        /// </summary>
        private void AnnounceAction(Item item)
        {
            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-action:" + _rootId + ":" + _actionIndex + ":" + DateTime.UtcNow.Ticks, "操作，" + item.Text);
        }

        private void SwitchType(Component panel, int direction)
        {
            _region = RegionTypes;
            Toggle[] toggles = GetTypeToggles(panel);
            if (toggles == null || toggles.Length == 0)
            {
                Log("Switch type no toggles direction=" + direction);
                AnnounceNoItems();
                return;
            }
            int current = FindCurrentTypeIndex(panel);
            int next = UpgradeForgeCursor.Move(current, direction, toggles.Length);
            if (next < 0)
            {
                next = 0;
            }
            if (next == current)
            {
                Log("Switch type clamped boundary index=" + current + " direction=" + direction + " count=" + toggles.Length);
            }
            SetTypeIndex(panel, toggles, next);
            _typeIndex = next;
            Refresh(panel);
            DisableNativeNavigation(panel);
            _index = FindCurrentItemIndex(panel);
            if (_index < 0 && _items.Count > 0)
            {
                _index = 0;
            }
            SelectCurrentItem();
            Log("Switch type current=" + current + " next=" + next + " label=" + GetTypeLabel(panel, next) + " items=" + _items.Count + " index=" + _index + " candidates=" + DescribeItems());
            AnnounceTypeAndSummary(panel);
        }

        /// <summary>
        /// Resolves the tab to speak from the focused index, or else the panel's current tab,
        /// clamped to the category count, and writes it back to _typeIndex. With no categories the
        /// clamp gives -1, and _typeIndex is left unchanged. An empty formatted label falls back to
        /// the generic type word.
        /// </summary>
        private void AnnounceType(Component panel)
        {
            int index = ClampTypeIndex(panel, _typeIndex >= 0 ? _typeIndex : FindCurrentTypeIndex(panel));
            if (index >= 0)
            {
                _typeIndex = index;
            }
            string text = UpgradeForgeText.Type(GetTypeLabel(panel, _typeIndex));
            if (text.Length == 0)
            {
                text = "类型";
            }
            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-type:" + _rootId + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Joins type and summary with a full-width comma when both are non-empty, and otherwise
        /// speaks whichever exists. When both are empty it defers to AnnounceType, which always has
        /// fallback text.
        /// </summary>
        private void AnnounceTypeAndSummary(Component panel)
        {
            string type = UpgradeForgeText.Type(GetTypeLabel(panel, _typeIndex));
            string summary = BuildSummary(panel);
            string text = type.Length > 0 && summary.Length > 0 ? type + "，" + summary : (type.Length > 0 ? type : summary);
            if (text.Length == 0)
            {
                AnnounceType(panel);
                return;
            }
            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-type-summary:" + _rootId + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Null when the panel has no _toggleButtons field holding a Toggle array.
        /// </summary>
        private static Toggle[] GetTypeToggles(Component panel)
        {
            return GetFieldValue(panel, "_toggleButtons") as Toggle[];
        }

        /// <summary>
        /// The category count comes from UpgradeForgeCursor, given the real toggle count, the panel
        /// count and the alchemy flag. It is the bound for every type index in this class.
        /// </summary>
        private int GetTypeCount(Component panel)
        {
            Toggle[] toggles = GetTypeToggles(panel);
            return UpgradeForgeCursor.GetUpgradeTypeCount(GetToggleCount(toggles), GetPanelCount(panel), _isAlchemyPanel);
        }

        /// <summary>
        /// The filter uses the applied tab first, then the focused one, then the initial tab,
        /// clamped to the category count. Example: _activeTypeIndex -1 and _typeIndex 1 with two
        /// categories gives a filter of 1.
        /// </summary>
        private int GetAlchemyFilterIndex(Component panel)
        {
            if (!_isAlchemyPanel)
            {
                return -1;
            }
            int index = _activeTypeIndex >= 0 ? _activeTypeIndex : _typeIndex;
            if (index < 0)
            {
                index = FindInitialTypeIndex(panel);
            }
            return ClampTypeIndex(panel, index);
        }

        private static int GetToggleCount(Toggle[] toggles)
        {
            if (toggles == null)
            {
                return 0;
            }
            return toggles.Length;
        }

        /// <summary>
        /// Accepts an array of any element type in _panels. A missing or non-array value counts as
        /// 0.
        /// </summary>
        private static int GetPanelCount(Component panel)
        {
            object value = GetFieldValue(panel, "_panels");
            Array panels = value as Array;
            if (panels == null)
            {
                return 0;
            }
            return panels.Length;
        }

        /// <summary>
        /// On the forge panel any non-negative index is applied. On the alchemy panel the real
        /// limit is the larger of the toggle and panel counts. Example: 2 toggles, 2 panels and
        /// index 2 return false, so that tab is handled as virtual.
        /// </summary>
        private bool CanApplyRealTypeIndex(Component panel, Toggle[] toggles, int index)
        {
            if (index < 0)
            {
                return false;
            }
            if (!_isAlchemyPanel)
            {
                return true;
            }
            int realCount = GetToggleCount(toggles);
            int panelCount = GetPanelCount(panel);
            if (panelCount > realCount)
            {
                realCount = panelCount;
            }
            return index < realCount;
        }

        /// <summary>
        /// Example with 3 categories: -1 gives 0, 1 stays 1 and 5 gives 2. With no categories the
        /// result is -1.
        /// </summary>
        private int ClampTypeIndex(Component panel, int index)
        {
            int count = GetTypeCount(panel);
            if (count <= 0)
            {
                return -1;
            }
            if (index < 0)
            {
                return 0;
            }
            if (index < count)
            {
                return index;
            }
            return count - 1;
        }

        /// <summary>
        /// Gives EventSystem focus to the focused tab only when an active toggle exists at that
        /// index. It does not change isOn, so the panel's tab is not switched.
        /// </summary>
        private void SelectCurrentType(Component panel)
        {
            Toggle[] toggles = GetTypeToggles(panel);
            if (toggles == null || _typeIndex < 0 || _typeIndex >= toggles.Length)
            {
                return;
            }
            Toggle toggle = toggles[_typeIndex];
            if (toggle != null && toggle.gameObject != null && toggle.IsActive())
            {
                toggle.Select();
            }
        }

        /// <summary>
        /// Reads the panel's current tab from the first toggle that is on, then from
        /// _currentToggleIndex (negative values become 0), then from the first visible entry of
        /// _panels, and otherwise returns 0. The result is not clamped, so callers pass it through
        /// ClampTypeIndex.
        /// </summary>
        private static int FindCurrentTypeIndex(Component panel)
        {
            Toggle[] toggles = GetTypeToggles(panel);
            if (toggles != null)
            {
                for (int i = 0; i < toggles.Length; i++)
                {
                    if (toggles[i] != null && toggles[i].isOn)
                    {
                        return i;
                    }
                }
            }
            object currentValue = GetFieldValue(panel, "_currentToggleIndex");
            if (currentValue is int)
            {
                int current = (int)currentValue;
                if (current >= 0)
                {
                    return current;
                }
                return 0;
            }
            object panelsValue = GetFieldValue(panel, "_panels");
            Array panels = panelsValue as Array;
            if (panels != null)
            {
                for (int i = 0; i < panels.Length; i++)
                {
                    GameObject target = ResolveGameObject(panels.GetValue(i));
                    if (target != null && IsVisible(target))
                    {
                        return i;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// On the alchemy panel, the category of the item the panel already has selected wins over
        /// the tab state, so the filter starts on that item's category. A type that maps to -1
        /// falls back to the tab.
        /// </summary>
        private int FindInitialTypeIndex(Component panel)
        {
            int baseIndex = FindCurrentTypeIndex(panel);
            if (!_isAlchemyPanel)
            {
                return baseIndex;
            }
            int selectedTypeIndex = UpgradeForgeCursor.GetAlchemyItemTypeIndex(ReadUpgradeItemTypeName(GetFieldValue(panel, "_currentSelectedItem")));
            if (selectedTypeIndex < 0)
            {
                return baseIndex;
            }
            return selectedTypeIndex;
        }

        /// <summary>
        /// On the forge panel a readable toggle label is used as it stands. Otherwise indexes 0 and
        /// 1 get fixed names and later ones a 1-based number; index 2, for example, becomes the
        /// generic word followed by 3. The alchemy panel always goes through
        /// NormalizeAlchemyTypeLabel.
        /// </summary>
        private string GetTypeLabel(Component panel, int index)
        {
            string raw = ReadRawTypeLabel(panel, index);
            if (_isAlchemyPanel)
            {
                return NormalizeAlchemyTypeLabel(raw, index);
            }
            if (raw.Length > 0)
            {
                return raw;
            }
            if (index == 0)
            {
                return "装备";
            }
            if (index == 1)
            {
                return "暗器";
            }
            return "类型 " + (index + 1);
        }

        /// <summary>
        /// Same fallback order as ReadButtonLabel, but the result is returned uncleaned, and an
        /// empty string means no usable label.
        /// </summary>
        private static string ReadRawTypeLabel(Component panel, int index)
        {
            Toggle[] toggles = GetTypeToggles(panel);
            if (toggles == null || index < 0 || index >= toggles.Length || toggles[index] == null)
            {
                return string.Empty;
            }
            string label = UiTextReader.GetLabel(toggles[index].gameObject);
            if (label.Length == 0 || label == toggles[index].gameObject.name)
            {
                label = UiTextReader.GetLabelIncludingInactive(toggles[index].gameObject);
            }
            if (label.Length > 0 && label != toggles[index].gameObject.name)
            {
                return label;
            }
            return string.Empty;
        }

        /// <summary>
        /// A label containing any listed keyword maps onto one of two fixed names, and keyword
        /// checks run before the index checks. With no keyword match, indexes 0 and 1 get those
        /// same names, and later indexes keep their cleaned label or a 1-based numbered name.
        /// </summary>
        private static string NormalizeAlchemyTypeLabel(string label, int index)
        {
            string cleaned = AccessibleText.Clean(label);
            if (ContainsAny(cleaned, "毒", "Poison"))
            {
                return "毒药";
            }
            if (ContainsAny(cleaned, "丹", "Alchemy", "Pill"))
            {
                return "灵丹";
            }
            if (index == 0)
            {
                return "毒药";
            }
            if (index == 1)
            {
                return "灵丹";
            }
            if (cleaned.Length > 0)
            {
                return cleaned;
            }
            return "类型 " + (index + 1);
        }

        /// <summary>
        /// Checks three sources in order and stops at the first decisive one: the stat type of
        /// _pointData, the type of the selected item, then the tab labels. Within the tab labels,
        /// any alchemy label wins even if forge labels were seen. With nothing decisive, the panel
        /// counts as a forge panel.
        /// </summary>
        private static bool DetectAlchemyPanel(Component panel)
        {
            string statType = ReadStatTypeName(GetFieldValue(panel, "_pointData"));
            if (LooksAlchemyText(statType))
            {
                return true;
            }
            if (LooksForgeStatText(statType))
            {
                return false;
            }

            string itemType = ReadUpgradeItemTypeName(GetFieldValue(panel, "_currentSelectedItem"));
            if (LooksAlchemyText(itemType))
            {
                return true;
            }
            if (LooksForgeItemTypeText(itemType))
            {
                return false;
            }

            Toggle[] toggles = GetTypeToggles(panel);
            if (toggles != null)
            {
                bool sawForgeType = false;
                for (int i = 0; i < toggles.Length; i++)
                {
                    string label = ReadRawTypeLabel(panel, i);
                    if (LooksAlchemyText(label))
                    {
                        return true;
                    }
                    if (LooksForgeTypeText(label))
                    {
                        sawForgeType = true;
                    }
                }
                if (sawForgeType)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries a StatType property, then a _type field. ToString on an enum value yields its
        /// member name, which the keyword checks then search.
        /// </summary>
        private static string ReadStatTypeName(object stat)
        {
            object value = GetPropertyValue(stat, "StatType");
            if (value == null)
            {
                value = GetFieldValue(stat, "_type");
            }
            if (value == null)
            {
                return string.Empty;
            }
            return AccessibleText.Clean(value.ToString());
        }

        /// <summary>
        /// Looks for _itemType on the object itself, otherwise on its Data property or _data field,
        /// through ItemType or _itemType. A null at any step ends as an empty string, because the
        /// reflection helpers return null for null instances.
        /// </summary>
        private static string ReadUpgradeItemTypeName(object item)
        {
            object value = GetFieldValue(item, "_itemType");
            if (value == null)
            {
                object data = GetPropertyValue(item, "Data");
                if (data == null)
                {
                    data = GetFieldValue(item, "_data");
                }
                value = GetPropertyValue(data, "ItemType");
                if (value == null)
                {
                    value = GetFieldValue(data, "_itemType");
                }
            }
            if (value == null)
            {
                return string.Empty;
            }
            return AccessibleText.Clean(value.ToString());
        }

        /// <summary>
        /// Keywords are given in two character forms plus English. ContainsAny matches them as
        /// case-insensitive substrings.
        /// </summary>
        private static bool LooksAlchemyText(string text)
        {
            return ContainsAny(text, "煉丹", "炼丹", "靈丹", "灵丹", "毒藥", "毒药", "毒術", "毒术", "全毒", "Alchemy", "Poison");
        }

        private static bool LooksForgeStatText(string text)
        {
            return ContainsAny(text, "鍛造", "锻造", "Forge");
        }

        private static bool LooksForgeTypeText(string text)
        {
            return ContainsAny(text, "裝備", "装备", "暗器", "武器", "防具");
        }

        private static bool LooksForgeItemTypeText(string text)
        {
            return ContainsAny(text, "武器", "防具", "平射", "拋射", "抛射", "陷阱");
        }

        /// <summary>
        /// Cleans both sides and tests for an ordinal, case-insensitive substring. Empty needles
        /// are skipped, so they cannot match every text.
        /// </summary>
        private static bool ContainsAny(string text, params string[] needles)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length == 0 || needles == null)
            {
                return false;
            }
            for (int i = 0; i < needles.Length; i++)
            {
                string needle = AccessibleText.Clean(needles[i]);
                if (needle.Length > 0 && cleaned.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the panel's _currentToggleIndex, turns the chosen toggle on and the others off,
        /// and focuses the chosen one. It then calls a one-argument Show on each _panels entry,
        /// passing true only for the chosen index. An index with no matching toggle turns every
        /// toggle off but still writes the field.
        /// </summary>
        private static void SetTypeIndex(Component panel, Toggle[] toggles, int index)
        {
            SetFieldValue(panel, "_currentToggleIndex", index);
            if (toggles != null)
            {
                for (int i = 0; i < toggles.Length; i++)
                {
                    Toggle toggle = toggles[i];
                    if (toggle == null)
                    {
                        continue;
                    }
                    bool on = i == index;
                    if (toggle.isOn != on)
                    {
                        toggle.isOn = on;
                    }
                    if (on)
                    {
                        toggle.Select();
                    }
                }
            }
            object panelValue = GetFieldValue(panel, "_panels");
            Array panels = panelValue as Array;
            if (panels == null)
            {
                return;
            }
            for (int i = 0; i < panels.Length; i++)
            {
                object item = panels.GetValue(i);
                // Each panel entry receives a bool, so an entry whose first one-parameter Show
                // method takes another type makes the call fail and return null.
                InvokeMethod(item, "Show", i == index);
            }
        }

        /// <summary>
        /// Prefers a Toggle from the item's Selectable, its target or a parent; the toggle is
        /// switched on if off and then given focus. Items without any toggle are clicked through
        /// InvokePointerClick instead.
        /// </summary>
        private void SelectItem(Item item)
        {
            Toggle toggle = item.Selectable as Toggle;
            if (toggle == null && item.Target != null)
            {
                toggle = item.Target.GetComponent<Toggle>() ?? item.Target.GetComponentInParent<Toggle>();
            }
            if (toggle != null)
            {
                Log("Select item toggle target=" + ObjectName(toggle.gameObject) + " text=" + Preview(item.Text));
                if (!toggle.isOn)
                {
                    toggle.isOn = true;
                }
                toggle.Select();
                return;
            }
            Log("Select item fallback target=" + ObjectName(item.Target) + " text=" + Preview(item.Text));
            InvokePointerClick(item.Target);
        }

        /// <summary>
        /// Runs each frame during a forge wait. A non-empty summary that differs from the pre-click
        /// baseline ends the wait, rebuilds the list and speaks the result. Example: a baseline of
        /// level 2 and a later summary of level 3 produce an immediate result announcement.
        /// Otherwise, once the deadline passes, the wait ends, the list is rebuilt, and the current
        /// summary is spoken as a result if non-empty.
        /// </summary>
        private void CheckPendingForgeResult(Component panel)
        {
            if (!_pendingForgeResult)
            {
                return;
            }
            string summary = BuildSummary(panel);
            string cleaned = AccessibleText.Clean(summary);
            if (cleaned.Length > 0 && cleaned != _lastSummary)
            {
                _pendingForgeResult = false;
                _lastSummary = cleaned;
                Refresh(panel);
                DisableNativeNavigation(panel);
                string resultText = UpgradeForgeText.Result(cleaned, GetUpgradeActionLabel(panel));
                Log("Forge result changed text=" + Preview(resultText));
                AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-result:" + _rootId + ":" + DateTime.UtcNow.Ticks, resultText);
                return;
            }
            // Reached only while the summary is unchanged or empty, so the timeout report repeats
            // the current state rather than a change.
            if (DateTime.UtcNow.Ticks > _pendingForgeUntilTicks)
            {
                _pendingForgeResult = false;
                Refresh(panel);
                DisableNativeNavigation(panel);
                Log("Forge result timeout before=" + Preview(_lastSummary) + " current=" + Preview(cleaned));
                if (cleaned.Length > 0)
                {
                    AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-result-timeout:" + _rootId + ":" + DateTime.UtcNow.Ticks, UpgradeForgeText.Result(cleaned, GetUpgradeActionLabel(panel)));
                }
            }
        }

        /// <summary>
        /// Every summary announcement also resets _lastSummary, which is the baseline for later
        /// forge-result detection. Empty text falls back to the no-items message.
        /// </summary>
        private void AnnounceSummary(Component panel, bool result)
        {
            string summary = BuildSummary(panel);
            _lastSummary = AccessibleText.Clean(summary);
            string text = result ? UpgradeForgeText.Result(summary, GetUpgradeActionLabel(panel)) : summary;
            if (text.Length == 0)
            {
                AnnounceNoItems();
                return;
            }
            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-summary:" + _rootId + ":" + DateTime.UtcNow.Ticks, text);
        }

        private void AnnounceCurrent()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                AnnounceNoItems();
                return;
            }
            Item item = _items[_index];
            Log("Announce index=" + _index + " kind=" + item.Kind + " available=" + item.Available + " text=" + Preview(item.Text));
            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-item:" + _rootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, item.Text);
        }

        /// <summary>
        /// Static, so its key carries no panel id, only the tick suffix.
        /// </summary>
        private static void AnnounceNoItems()
        {
            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-empty:" + DateTime.UtcNow.Ticks, "没有可浏览项目");
        }

        /// <summary>
        /// Does nothing when the index is out of range, including -1 for an empty list.
        /// </summary>
        private void SelectCurrentItem()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                return;
            }
            SelectItem(_items[_index]);
        }

        /// <summary>
        /// Matches the GameObject of the panel's _currentSelectedItem against item targets. Returns
        /// -1 when the field is missing, is not a Component, or matches no item.
        /// </summary>
        private int FindCurrentItemIndex(Component panel)
        {
            object currentValue = GetFieldValue(panel, "_currentSelectedItem");
            Component current = currentValue as Component;
            if (current == null || current.gameObject == null)
            {
                return -1;
            }
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Target == current.gameObject)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Matches the EventSystem's selected object when it is an item target, one of its
        /// descendants or one of its ancestors, and the first matching item wins. If the selection
        /// is a shared ancestor, such as the panel itself, item 0 matches.
        /// </summary>
        private int SyncFromCurrentSelection()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null)
            {
                return -1;
            }
            for (int i = 0; i < _items.Count; i++)
            {
                GameObject target = _items[i].Target;
                if (target != null && AreRelated(selected.transform, target.transform))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gathers eight of the panel's text fields and both button availabilities. A field that is
        /// missing, or is neither Text nor TMP_Text, reads as empty.
        /// </summary>
        private string BuildSummary(Component panel)
        {
            Button upgrade = GetFieldValue(panel, "_upgradeButton") as Button;
            Button develop = GetFieldValue(panel, "_developButton") as Button;
            return UpgradeForgeText.Summary(
                ReadTextField(panel, "_nameText"),
                ReadTextField(panel, "_levelText"),
                ReadTextField(panel, "_pointText"),
                ReadTextField(panel, "_moneyText"),
                ReadTextField(panel, "_maxCountText"),
                ReadTextField(panel, "_combatDescText"),
                ReadTextField(panel, "_battleDescText"),
                ReadTextField(panel, "_descText"),
                IsButtonAvailable(upgrade),
                IsButtonAvailable(develop));
        }

        /// <summary>
        /// The panel's own object must be visible. When it has a _commonPanel component, that
        /// component must be visible as well.
        /// </summary>
        private static bool IsUpgradePanelVisible(Component panel)
        {
            if (panel == null || panel.gameObject == null || !IsVisible(panel.gameObject))
            {
                return false;
            }
            Component commonPanel = GetFieldValue(panel, "_commonPanel") as Component;
            return commonPanel == null || IsVisible(commonPanel.gameObject);
        }

        /// <summary>
        /// Accepts either a DevelopPanel itself or an UpgradePanel that references one through
        /// _developPanel. A missing develop panel counts as hidden.
        /// </summary>
        private static bool IsDevelopPanelVisible(Component panel)
        {
            Component developPanel = panel != null && panel.GetType().FullName == "Mortal.Core.DevelopPanel"
                ? panel
                : GetFieldValue(panel, "_developPanel") as Component;
            if (developPanel == null || developPanel.gameObject == null || !IsVisible(developPanel.gameObject))
            {
                return false;
            }
            Component commonPanel = GetFieldValue(developPanel, "_commonPanel") as Component;
            return commonPanel == null || IsVisible(commonPanel.gameObject);
        }

        /// <summary>
        /// Requires an active, interactable, visible button. If the same object has a
        /// Mortal.Core.MenuToggleButton, a false Active property or a false _active field also
        /// makes the button unavailable. A missing member or a non-bool value leaves the button
        /// available.
        /// </summary>
        private static bool IsButtonAvailable(Button button)
        {
            if (button == null || button.gameObject == null || !button.IsActive() || !button.IsInteractable() || !IsVisible(button.gameObject))
            {
                return false;
            }
            Component menu = GetComponentByType(button.gameObject, "Mortal.Core.MenuToggleButton");
            object active = GetPropertyValue(menu, "Active");
            if (active is bool && !(bool)active)
            {
                return false;
            }
            active = GetFieldValue(menu, "_active");
            return !(active is bool) || (bool)active;
        }

        /// <summary>
        /// The object's own Selectable is used, otherwise the nearest one among its parents.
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
        /// Sets navigation mode None on every Selectable under the panel, inactive ones included,
        /// so EventSystem move events cannot shift focus while this class handles the arrows.
        /// Navigation is a struct, so it is copied, changed and assigned back. Selectables already
        /// at None are skipped.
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
                if (selectable == null || selectable.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                Navigation navigation = selectable.navigation;
                navigation.mode = Navigation.Mode.None;
                selectable.navigation = navigation;
            }
        }

        /// <summary>
        /// With an EventSystem, sends a pointer click through ExecuteEvents to handlers on this
        /// object only, not its parents. Without one, a Button's onClick is invoked directly, and
        /// any other object gets nothing.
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
                PointerEventData eventData = new PointerEventData(current);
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
        /// Lists at most the first 24 entries, for log lines only.
        /// </summary>
        private string DescribeItems()
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < _items.Count && i < 24; i++)
            {
                Item item = _items[i];
                parts.Add(i + ":" + item.Kind + ":" + Preview(item.Text) + " available=" + item.Available + " target=" + ObjectName(item.Target));
            }
            return string.Join(" | ", parts.ToArray());
        }

        /// <summary>
        /// Drops messages that arrive within 10,000,000 ticks (one second) of the last logged one.
        /// Reset zeroes the timestamp, so the first tick after attaching always logs.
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

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("UpgradeForgeNavigator " + message);
        }

        private static string ReadTextField(object instance, string fieldName)
        {
            return ReadTextObject(GetFieldValue(instance, fieldName));
        }

        /// <summary>
        /// Handles uGUI Text and TextMeshPro TMP_Text. Any other value, null included, reads as an
        /// empty string.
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
            return string.Empty;
        }

        /// <summary>
        /// Compares runtime full type names on this object's own components only, and the first
        /// match wins.
        /// </summary>
        private static Component GetComponentByType(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return null;
            }
            Component[] components = gameObject.GetComponents<Component>();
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
        /// Searches the object and its ancestors, inactive ones included, nearest first.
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
        /// Walks up the base types, because GetField on a derived type does not return private
        /// fields declared on a base class. Returns null when the instance is null, no field
        /// matches, or the read throws, so a missing field and a field holding null look the same.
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

        /// <summary>
        /// Same base-type walk as GetFieldValue for properties. A getter that throws yields null.
        /// </summary>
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
        /// Writes the first field found while walking up from the runtime type. A failed write,
        /// such as a value of the wrong type, is swallowed, and an absent field means nothing
        /// happens.
        /// </summary>
        private static void SetFieldValue(object instance, string fieldName, object value)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    try
                    {
                        field.SetValue(instance, value);
                    }
                    catch
                    {
                    }
                    return;
                }
                type = type.BaseType;
            }
        }

        /// <summary>
        /// Calls the first method with this name and exactly one parameter, searching the runtime
        /// type before its bases. If the call throws, for example because the argument does not
        /// fit, the result is null and no other overload is tried.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, object argument)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo method = methods[i];
                    if (method == null || method.Name != methodName)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 1)
                    {
                        try
                        {
                            return method.Invoke(instance, new object[] { argument });
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Accepts a GameObject or a Component; anything else, null included, gives null.
        /// </summary>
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
        /// Visible means active in the hierarchy with no active ancestor CanvasGroup faded to 0.01
        /// alpha or below. Example: a parent group at 0.005 hides the object, while one at 0.5 does
        /// not. Alpha values of nested groups are checked one by one, not multiplied together.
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
                if (groups[i] != null && groups[i].gameObject.activeInHierarchy && groups[i].alpha <= 0.01f)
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
            Transform current = child;
            while (current != null)
            {
                if (current == parent)
                {
                    return true;
                }
                current = current.parent;
            }
            return false;
        }

        /// <summary>
        /// Log label in the form name#instanceId for Unity objects. Any other value gives its type
        /// name, and null gives &lt;null&gt;.
        /// </summary>
        private static string ObjectName(object value)
        {
            UnityEngine.Object obj = value as UnityEngine.Object;
            if (obj != null)
            {
                return obj.name + "#" + obj.GetInstanceID();
            }
            Component component = value as Component;
            if (component != null && component.gameObject != null)
            {
                return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();
            }
            return value == null ? "<null>" : value.GetType().FullName;
        }

        /// <summary>
        /// Cleans the text and cuts it to its first 80 characters for log lines.
        /// </summary>
        private static string Preview(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length > 80)
            {
                return cleaned.Substring(0, 80);
            }
            return cleaned;
        }

        /// <summary>
        /// Log name of a region, where any value other than types or actions reads as items.
        /// </summary>
        private static string RegionName(int region)
        {
            if (region == RegionTypes)
            {
                return "types";
            }
            if (region == RegionActions)
            {
                return "actions";
            }
            return "items";
        }
    }
}
