/*
 * Gives keyboard and screen-reader access to the game's upgrade panel, in both its forging and
 * alchemy forms. Each frame, Tick finds the visible panel. When it meets a new panel root it
 * attaches: it turns off Unity's built-in navigation, detects alchemy mode and collects the
 * visible item buttons. Left and right arrows then move between three regions (type categories,
 * items and action buttons), up and down move within a region, and Space or Enter submits. Panel
 * state is read and written through reflection on named private fields, and each change is spoken
 * through AccessibilityRuntime.AnnounceReadOnly with a key made unique by the current tick. After
 * a forge click, input is held until the summary changes or five seconds pass; then the computed
 * result is spoken.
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
    /// Tracks one panel root at a time; a _rootId of zero means detached, and Reset returns every
    /// field to its starting value.
    /// </summary>
    internal sealed class UpgradeForgeNavigator
    {
        /// <summary>
        /// Used both as the gap between empty-list rescans and as the gap between forge-result
        /// probes; 250 ms is 2,500,000 ticks, since TimeSpan.TicksPerMillisecond is 10,000.
        /// </summary>
        private const int DeferredRefreshIntervalMs = 250;
        /// <summary>
        /// MoveVertical, SubmitCurrent, FocusCurrentRegion, AnnounceCurrentRegion and RegionName
        /// each branch on these ids; any value other than types or actions falls through to the
        /// items behaviour.
        /// </summary>
        private const int RegionTypes = 0;
        private const int RegionItems = 1;
        private const int RegionActions = 2;

        /// <summary>
        /// Rebuilt by Refresh from the visible item buttons in hierarchy order, with at most one
        /// entry per target GameObject.
        /// </summary>
        private readonly List<Item> _items = new List<Item>();
        /// <summary>
        /// BlockSubmit is called on every active frame and Restore only in Reset, so native submit
        /// stays blocked for as long as a panel is attached.
        /// </summary>
        private readonly NativeKeyboardInputGuard _keyboardSubmitGuard = new NativeKeyboardInputGuard();
        /// <summary>
        /// Instance id of the attached panel GameObject; zero makes IsActive false and makes the
        /// next visible panel count as a fresh attach.
        /// </summary>
        private int _rootId;
        /// <summary>
        /// Index into _items, or -1 when nothing is selected or the list is empty.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// The category focused in the types region; it can run ahead of _activeTypeIndex while the
        /// user browses categories without submitting.
        /// </summary>
        private int _typeIndex = -1;
        /// <summary>
        /// The category last activated; in alchemy mode it decides which items AddUpgradeItems
        /// keeps.
        /// </summary>
        private int _activeTypeIndex = -1;
        private int _region = RegionItems;
        private int _actionIndex;
        private bool _isAlchemyPanel;
        /// <summary>
        /// Counters from the last alchemy scan (kept, filtered out, unrecognised item type); they
        /// appear only in log lines.
        /// </summary>
        private int _lastAlchemyScanned;
        private int _lastAlchemySkipped;
        private int _lastAlchemyUnknown;
        /// <summary>
        /// Earliest tick at which an empty list may be rescanned; zero means a rescan is due at
        /// once.
        /// </summary>
        private long _nextListRefreshTicks;
        /// <summary>
        /// Set by SubmitForge. While it is true, Tick ignores keys and CheckPendingForgeResult
        /// polls for the outcome.
        /// </summary>
        private bool _pendingForgeResult;
        /// <summary>
        /// Absolute deadline, five seconds after the forge click, after which the result is spoken
        /// even if the summary never changed.
        /// </summary>
        private long _pendingForgeUntilTicks;
        private long _nextPendingProbeTicks;
        /// <summary>
        /// Summary captured just before the forge click; once the panel's summary differs from it,
        /// the game is taken to have applied the forge.
        /// </summary>
        private string _pendingSummary = string.Empty;
        /// <summary>
        /// Result sentence built right after the click and spoken once when the pending state ends.
        /// </summary>
        private string _pendingResultText = string.Empty;

        public bool IsActive
        {
            get { return _rootId != 0; }
        }

        /// <summary>
        /// Climbs the parents of the object, including inactive ones, to the nearest upgrade panel
        /// component; it returns true only when that panel is visible and its develop panel is not.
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
        /// Runs once per frame. It returns false after a Reset when no usable panel is showing, and
        /// true otherwise, even on frames where no key was handled.
        /// </summary>
        public bool Tick()
        {
            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.UpgradePanel");
            if (panel == null || !IsUpgradePanelVisible(panel))
            {
                Reset();
                return false;
            }

            // The develop panel covers the upgrade panel, so navigation is detached; the log line
            // is written only when something was attached before.
            if (IsDevelopPanelVisible(panel))
            {
                if (_rootId != 0)
                {
                    Log("Pause because develop panel is visible root=" + ObjectName(panel));
                }

                Reset();
                return false;
            }

            // Attach is detected by instance id, so a replaced panel object, or the same one after
            // a Reset, goes through the full setup again.
            int rootId = panel.gameObject.GetInstanceID();
            bool attached = rootId != _rootId;
            if (attached)
            {
                // Alchemy detection must come before FindInitialTypeIndex and Refresh, because
                // both branch on _isAlchemyPanel and the alchemy item filter reads
                // _activeTypeIndex.
                DisableNativeNavigation(panel);
                _isAlchemyPanel = DetectAlchemyPanel(panel);
                _typeIndex = FindInitialTypeIndex(panel);
                _activeTypeIndex = ClampTypeIndex(panel, _typeIndex);
                _region = RegionItems;
                _actionIndex = 0;
                _index = -1;
                Refresh(panel);
                // Schedules the first deferred rescan, so that if this scan found no items
                // RefreshEmptyListIfDue waits 250 ms before trying again.
                _nextListRefreshTicks = DateTime.UtcNow.Ticks + DeferredRefreshIntervalMs * (long)TimeSpan.TicksPerMillisecond;
            }

            if (attached)
            {
                // _rootId is stored only now, which keeps attached true for the whole first pass
                // above.
                _rootId = rootId;
                // The cursor falls back in order: the panel's own selected item, then whatever
                // EventSystem has selected, then the first item.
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
                // Clears any stale pending forge state left from a previous root before the first
                // selection and announcement.
                _pendingForgeResult = false;
                SelectCurrentItem();
                Log(
                    "Attach root=" + ObjectName(panel) +
                    " typeIndex=" + _typeIndex +
                    " type=" + GetTypeLabel(panel, _typeIndex) +
                    " activeTypeIndex=" + _activeTypeIndex +
                    " activeType=" + GetTypeLabel(panel, _activeTypeIndex) +
                    " alchemy=" + _isAlchemyPanel +
                    " alchemyScanned=" + _lastAlchemyScanned +
                    " alchemySkipped=" + _lastAlchemySkipped +
                    " alchemyUnknown=" + _lastAlchemyUnknown +
                    " region=" + RegionName(_region) +
                    " actionIndex=" + _actionIndex +
                    " items=" + _items.Count +
                    " index=" + _index +
                    " currentItem=" + ObjectName(GetFieldValue(panel, "_currentSelectedItem")) +
                    " summary=" + Preview(summary) +
                    " candidates=" + DescribeItems());
                AnnounceSummary(panel, false);
            }
            else
            {
                // On frames after attach, the list is rescanned only while it is empty, and a
                // pending forge result is probed.
                RefreshEmptyListIfDue(panel);
                CheckPendingForgeResult(panel);
            }

            _keyboardSubmitGuard.BlockSubmit();

            // While a forge result is pending, every key is ignored but the frame still reports as
            // handled.
            if (_pendingForgeResult)
            {
                return true;
            }

            // Only the first matching key in this order is handled each frame, so pressing Left
            // and Up together moves only the region.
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

            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Log("Key Submit index=" + _index + " region=" + RegionName(_region) + " actionIndex=" + _actionIndex + " items=" + _items.Count);
                SubmitCurrent(panel);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Restores the native submit guard first, so the game gets keyboard submit back even
        /// though no panel is attached.
        /// </summary>
        public void Reset()
        {
            _keyboardSubmitGuard.Restore();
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
            _pendingForgeResult = false;
            _pendingForgeUntilTicks = 0;
            _nextPendingProbeTicks = 0;
            _pendingSummary = string.Empty;
            _pendingResultText = string.Empty;
        }

        /// <summary>
        /// Rescans only while the list is empty and no forge result is pending, at most once per
        /// 250 ms. For example, after attach at tick T, nothing happens before T plus 2,500,000.
        /// </summary>
        private void RefreshEmptyListIfDue(Component panel)
        {
            if (_items.Count > 0 || _pendingForgeResult)
            {
                return;
            }

            long now = DateTime.UtcNow.Ticks;
            // A zero deadline, as left by Reset, makes the first check run at once.
            if (_nextListRefreshTicks != 0 && now < _nextListRefreshTicks)
            {
                return;
            }

            _nextListRefreshTicks = now + DeferredRefreshIntervalMs * (long)TimeSpan.TicksPerMillisecond;
            Refresh(panel);
            // New selectables may have appeared since attach, so native navigation is turned off
            // again.
            DisableNativeNavigation(panel);
            // Only the first scan that finds items while the cursor is still -1 picks a start item
            // and speaks the summary; later rescans stay silent.
            if (_index < 0 && _items.Count > 0)
            {
                _index = FindCurrentItemIndex(panel);
                if (_index < 0)
                {
                    _index = 0;
                }

                SelectCurrentItem();
                AnnounceSummary(panel, false);
            }

            Log(
                "Deferred list refresh items=" + _items.Count +
                " alchemyScanned=" + _lastAlchemyScanned +
                " alchemySkipped=" + _lastAlchemySkipped +
                " alchemyUnknown=" + _lastAlchemyUnknown +
                " candidates=" + DescribeItems());
        }

        /// <summary>
        /// Rebuilds the list from scratch and pulls the cursor back inside it; with an empty list
        /// the cursor becomes -1.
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
        /// Takes components on active children only (the false argument) whose runtime type name is
        /// the upgrade item button, and skips any that IsVisible rejects.
        /// </summary>
        private void AddUpgradeItems(Component panel)
        {
            _lastAlchemyScanned = 0;
            _lastAlchemySkipped = 0;
            _lastAlchemyUnknown = 0;
            // A filter of -1, which non-alchemy panels always get, turns the category filter off.
            int filterIndex = GetAlchemyFilterIndex(panel);
            Component[] components = panel.gameObject.GetComponentsInChildren<Component>(false);
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                Type type = component == null ? null : component.GetType();
                if (type == null || type.FullName != "Mortal.Core.UpgradeItemButton" || !IsVisible(component.gameObject))
                {
                    continue;
                }

                if (_isAlchemyPanel)
                {
                    _lastAlchemyScanned++;
                    string itemType = ReadUpgradeItemTypeName(component);
                    int itemIndex = UpgradeForgeCursor.GetAlchemyItemTypeIndex(itemType);
                    // Items whose type cannot be mapped to a category are counted but still kept;
                    // only items with a known but different category are dropped.
                    if (itemIndex < 0)
                    {
                        _lastAlchemyUnknown++;
                    }
                    else if (filterIndex >= 0 && itemIndex != filterIndex)
                    {
                        _lastAlchemySkipped++;
                        continue;
                    }
                }

                // Spoken text comes from the name and level text fields; when formatting leaves it
                // empty, the button's general label is used instead.
                string fallback = ReadTextField(component, "_nameText");
                string itemText = UpgradeForgeText.Item(fallback, ReadTextField(component, "_levelText"));
                if (itemText.Length == 0)
                {
                    itemText = UiTextReader.GetLabel(component.gameObject);
                }

                // Every listed item is marked available with kind "item"; availability applies
                // only to actions.
                AddItem(itemText, FindSelectable(component.gameObject), component.gameObject, "item", true);
            }
        }

        /// <summary>
        /// Skips entries whose cleaned text is empty or whose target is null, and ignores a second
        /// entry for the same target GameObject.
        /// </summary>
        private void AddItem(string text, Selectable selectable, GameObject target, string kind, bool available)
        {
            string itemText = AccessibleText.Clean(text);
            if (itemText.Length == 0 || target == null)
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

            _items.Add(new Item(itemText, selectable, target, kind, available));
        }

        /// <summary>
        /// Up and Down move within the current region: categories, actions, or by default items.
        /// </summary>
        private void MoveVertical(Component panel, int direction)
        {
            if (_region == RegionTypes)
            {
                MoveTypeFocus(panel, direction);
                return;
            }

            if (_region == RegionActions)
            {
                MoveAction(panel, direction);
                return;
            }

            MoveItem(panel, direction);
        }

        /// <summary>
        /// An empty list only speaks the no-items message and changes no state.
        /// </summary>
        private void MoveItem(Component panel, int direction)
        {
            if (_items.Count == 0)
            {
                AnnounceNoItems();
                return;
            }

            int previous = _index;
            // When UpgradeForgeCursor.Move gives back the same index, the move is treated as
            // stopped at an edge and only logged.
            _index = UpgradeForgeCursor.Move(_index, direction, _items.Count);
            SelectCurrentItem();
            // With one item the move cannot change anything, so a dedicated only-one-item message
            // is spoken in place of the summary.
            if (_items.Count == 1 && previous == _index)
            {
                Log("Move clamped single item index=" + _index + " text=" + Preview(_items[_index].Text));
                AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-single:" + _rootId + ":" + DateTime.UtcNow.Ticks, UpgradeForgeText.OnlyOneItem(_items[_index].Text));
                return;
            }

            if (previous == _index)
            {
                Log("Move clamped boundary index=" + _index + " direction=" + direction + " count=" + _items.Count);
            }
            AnnounceSummary(panel, false);
        }

        /// <summary>
        /// When MoveRegion gives back the same region, the current region is spoken again;
        /// otherwise the new region gets focus and speech.
        /// </summary>
        private void MoveHorizontal(Component panel, int direction)
        {
            int previous = _region;
            int next = UpgradeForgeCursor.MoveRegion(_region, direction);
            if (next == previous)
            {
                Log("Move region clamped region=" + RegionName(_region) + " direction=" + direction);
                AnnounceCurrentRegion(panel);
                return;
            }

            _region = next;
            Log("Move region previous=" + RegionName(previous) + " next=" + RegionName(_region) + " direction=" + direction + " typeIndex=" + _typeIndex + " actionIndex=" + _actionIndex + " itemIndex=" + _index);
            FocusCurrentRegion(panel);
        }

        /// <summary>
        /// In the items region, submit just selects the item and speaks the summary; forging
        /// happens only through the actions region.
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
        /// Gives the selected Unity control to the current region and speaks it, so each region
        /// switch both moves focus and speaks.
        /// </summary>
        private void FocusCurrentRegion(Component panel)
        {
            if (_region == RegionTypes)
            {
                // Prefers the remembered focused category; if none is set, it falls back to the
                // toggle that is on, then clamps to the category count.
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
                return;
            }

            if (_region == RegionActions)
            {
                AnnounceCurrentAction(panel);
                return;
            }

            AnnounceSummary(panel, false);
        }

        /// <summary>
        /// Moves the category focus only; the item list is not refiltered until the category is
        /// activated with submit.
        /// </summary>
        private void MoveTypeFocus(Component panel, int direction)
        {
            int count = GetTypeCount(panel);
            if (count <= 0)
            {
                Log("Move type no categories direction=" + direction);
                AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-type-empty:" + _rootId + ":" + DateTime.UtcNow.Ticks, "没有可浏览分类");
                return;
            }

            int currentIndex = ClampTypeIndex(panel, _typeIndex >= 0 ? _typeIndex : FindCurrentTypeIndex(panel));
            _typeIndex = UpgradeForgeCursor.Move(currentIndex, direction, count);
            // Guards against Move returning a negative index.
            if (_typeIndex < 0)
            {
                _typeIndex = 0;
            }

            SelectCurrentType(panel);
            if (currentIndex == _typeIndex)
            {
                Log("Move type clamped index=" + _typeIndex + " direction=" + direction + " count=" + count);
            }
            AnnounceType(panel);
        }

        /// <summary>
        /// Marks the focused category as active. Real toggles and panels are switched only when the
        /// index exists on the panel; extra alchemy categories beyond them change only the item
        /// filter.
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
            if (CanApplyRealTypeIndex(panel, toggles, _typeIndex))
            {
                SetTypeIndex(panel, toggles, _typeIndex);
            }
            else
            {
                Log(
                    "Activate virtual alchemy type index=" + _typeIndex +
                    " label=" + GetTypeLabel(panel, _typeIndex) +
                    " realToggles=" + GetToggleCount(toggles) +
                    " realPanels=" + GetPanelCount(panel));
            }
            // Refresh must come after _activeTypeIndex is set, because the alchemy filter in
            // AddUpgradeItems reads it.
            Refresh(panel);
            DisableNativeNavigation(panel);
            _index = FindCurrentItemIndex(panel);
            if (_index < 0 && _items.Count > 0)
            {
                _index = 0;
            }

            SelectCurrentItem();
            Log(
                "Activate type index=" + _typeIndex +
                " label=" + GetTypeLabel(panel, _typeIndex) +
                " activeTypeIndex=" + _activeTypeIndex +
                " items=" + _items.Count +
                " alchemyScanned=" + _lastAlchemyScanned +
                " alchemySkipped=" + _lastAlchemySkipped +
                " alchemyUnknown=" + _lastAlchemyUnknown +
                " itemIndex=" + _index +
                " candidates=" + DescribeItems());
            AnnounceTypeAndSummary(panel);
        }

        /// <summary>
        /// Reads level, points and money before and after a synchronous simulated click, and turns
        /// the difference into the result text that CheckPendingForgeResult later speaks.
        /// </summary>
        private void SubmitForge(Component panel, Item item)
        {
            if (!item.Available)
            {
                Log("Submit forge unavailable text=" + Preview(item.Text) + " summary=" + Preview(BuildSummary(panel)));
                AnnounceCurrentAction(panel);
                return;
            }

            // The same data and stat objects are read again after the click, so the second reads
            // give the after values, provided the game updates those objects in place.
            object data = GetPropertyValue(GetFieldValue(panel, "_currentSelectedItem"), "Data");
            object pointStat = GetFieldValue(panel, "_pointData");
            object moneyStat = GetFieldValue(panel, "_moneyData");
            int? previousLevel = ReadIntProperty(data, "CurrentLevel");
            int? previousPoint = ReadIntProperty(pointStat, "FinalValue");
            int? previousMoney = ReadIntProperty(moneyStat, "FinalValue");
            string itemText = ReadTextField(panel, "_nameText");
            // The next-level action always uses the fallback verb with a fixed suffix; the plain
            // forge action uses the button's own label unless that label is generic.
            string action = item.Kind == "forge-next" ? GetUpgradeActionFallback() + "至下一级" : GetUpgradeActionLabel(panel);
            _pendingSummary = BuildSummary(panel);
            Log("Submit forge target=" + ObjectName(item.Target) + " action=" + action + " before=" + Preview(_pendingSummary));
            InvokePointerClick(item.Target);
            int? currentLevel = ReadIntProperty(data, "CurrentLevel");
            int? currentPoint = ReadIntProperty(pointStat, "FinalValue");
            int? currentMoney = ReadIntProperty(moneyStat, "FinalValue");
            // Equals with a boxed true holds only when IsMaxLevel exists and is the bool true; a
            // missing property counts as not at max level.
            bool max = Equals(GetPropertyValue(data, "IsMaxLevel"), true);
            _pendingResultText = UpgradeActionText.Result(action, itemText, previousLevel, currentLevel, previousPoint, currentPoint, previousMoney, currentMoney, item.Kind == "forge-next", max);
            _pendingForgeResult = true;
            // The first probe is 250 ms away, and the absolute deadline is 5000 ms after the
            // click.
            _nextPendingProbeTicks = DateTime.UtcNow.Ticks + DeferredRefreshIntervalMs * (long)TimeSpan.TicksPerMillisecond;
            _pendingForgeUntilTicks = DateTime.UtcNow.Ticks + 5000 * (long)TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Rebuilds the action list on every move because buttons can appear, hide or change
        /// availability between key presses.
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

            int previous = _actionIndex;
            _actionIndex = UpgradeForgeCursor.Move(_actionIndex, direction, actions.Count);
            if (_actionIndex < 0)
            {
                _actionIndex = 0;
            }

            SelectAction(actions[_actionIndex]);
            if (actions.Count == 1 && previous == _actionIndex)
            {
                Log("Move action clamped single action index=" + _actionIndex + " text=" + Preview(actions[_actionIndex].Text));
            }
            else if (previous == _actionIndex)
            {
                Log("Move action clamped boundary index=" + _actionIndex + " direction=" + direction + " count=" + actions.Count);
            }
            AnnounceAction(actions[_actionIndex]);
        }

        /// <summary>
        /// Resets an out-of-range action index to 0. For example, index 2 with only forge and
        /// develop visible (count 2) becomes 0.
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
        /// Forces the actions region, then dispatches on the action kind; unavailable actions just
        /// speak their text, which includes the reason.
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

            // Both forge kinds go through SubmitForge to get result tracking; develop gets a plain
            // pointer click.
            if (action.Kind == "forge" || action.Kind == "forge-next")
            {
                SubmitForge(panel, action);
                return;
            }

            Log("Submit action kind=" + action.Kind + " target=" + ObjectName(action.Target) + " text=" + Preview(action.Text));
            InvokePointerClick(action.Target);
        }

        /// <summary>
        /// Actions are always built in the same order (forge, next level, develop), and missing or
        /// hidden buttons are skipped, so a given index can point at a different action from one
        /// call to the next.
        /// </summary>
        private List<Item> BuildActionItems(Component panel)
        {
            List<Item> actions = new List<Item>();
            AddActionItem(actions, panel, "_upgradeButton", GetUpgradeActionFallback(), "forge");
            AddActionItem(actions, panel, "_nextLevelButton", GetUpgradeActionFallback() + "至下一级", "forge-next");
            AddActionItem(actions, panel, "_developButton", "开发", "develop");
            return actions;
        }

        /// <summary>
        /// Writes only a diagnostic line; an empty action list is never announced.
        /// </summary>
        private void LogNoActions(Component panel, string context)
        {
            Log(
                context +
                "; suppress empty announcement developVisible=" + IsDevelopPanelVisible(panel) +
                " upgradeButton=" + ObjectName(GetFieldValue(panel, "_upgradeButton")) +
                " nextLevelButton=" + ObjectName(GetFieldValue(panel, "_nextLevelButton")) +
                " developButton=" + ObjectName(GetFieldValue(panel, "_developButton")) +
                " region=" + RegionName(_region) +
                " actionIndex=" + _actionIndex +
                " items=" + _items.Count);
        }

        /// <summary>
        /// The button is read from a named panel field; when it is absent or not visible, the
        /// action is left out entirely rather than listed as unavailable.
        /// </summary>
        private void AddActionItem(List<Item> actions, Component panel, string fieldName, string fallbackLabel, string kind)
        {
            Button button = GetFieldValue(panel, fieldName) as Button;
            if (button == null || button.gameObject == null || !IsVisible(button.gameObject))
            {
                Log("Action missing field=" + fieldName + " fallback=" + fallbackLabel);
                return;
            }

            // Next-level always takes the fixed fallback label, and the forge button's label is
            // replaced when it is a generic upgrade word, so the spoken verb matches the panel
            // mode.
            string label = kind == "forge-next" ? fallbackLabel : ReadButtonLabel(button, fallbackLabel);
            if (kind == "forge" && IsGenericUpgradeActionLabel(label))
            {
                label = fallbackLabel;
            }

            bool available = IsButtonAvailable(button);
            string text = UpgradeForgeText.Action(label, available);
            // An unavailability reason is added only to forge actions; develop gets no reason.
            if (!available && (kind == "forge" || kind == "forge-next"))
            {
                text += GetUpgradeUnavailableReason(panel);
            }
            actions.Add(new Item(text, button, button.gameObject, kind, available));
        }

        /// <summary>
        /// Checks run in this order: nothing selected, already at max level, no uses left
        /// (_currentCount of zero or less), then any visible next-level text. Every non-empty
        /// result starts with a full-width comma so it can be appended directly.
        /// </summary>
        private static string GetUpgradeUnavailableReason(Component panel)
        {
            object data = GetPropertyValue(GetFieldValue(panel, "_currentSelectedItem"), "Data");
            if (data == null)
            {
                return "，未选择项目";
            }

            if (Equals(GetPropertyValue(data, "IsMaxLevel"), true))
            {
                return "，已满级";
            }

            object currentCount = GetFieldValue(panel, "_currentCount");
            if (currentCount is int && (int)currentCount <= 0)
            {
                return "，本次可用次数已用尽";
            }

            Component reasonText = GetFieldValue(panel, "_nextLevelText") as Component;
            string reason = reasonText != null && IsVisible(reasonText.gameObject) ? ReadTextObject(reasonText) : string.Empty;
            return reason.Length > 0 ? "，" + reason : string.Empty;
        }

        /// <summary>
        /// Chooses the alchemy verb or the forge verb based on the mode detected at attach.
        /// </summary>
        private string GetUpgradeActionFallback()
        {
            return _isAlchemyPanel ? "炼丹" : "锻造";
        }

        private string GetUpgradeActionLabel(Component panel)
        {
            string fallback = GetUpgradeActionFallback();
            Button button = GetFieldValue(panel, "_upgradeButton") as Button;
            string label = ReadButtonLabel(button, fallback);
            return IsGenericUpgradeActionLabel(label) ? fallback : label;
        }

        /// <summary>
        /// A label equal to the GameObject's name counts as no label, so inactive children are
        /// searched next, and then the fallback is used.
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
        /// Matches simplified and traditional forms of the generic upgrade words, and English
        /// "Upgrade" without regard to case.
        /// </summary>
        private static bool IsGenericUpgradeActionLabel(string label)
        {
            string cleanLabel = AccessibleText.Clean(label);
            return cleanLabel == "升级" || cleanLabel == "升級" || cleanLabel == "强化" || cleanLabel == "強化" || string.Equals(cleanLabel, "Upgrade", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only moves Unity selection; an inactive selectable is skipped silently, but the log line
        /// is still written.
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
        /// The action index and tick make each key unique, so repeating the same text is still
        /// spoken.
        /// </summary>
        private void AnnounceAction(Item item)
        {
            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-action:" + _rootId + ":" + _actionIndex + ":" + DateTime.UtcNow.Ticks, "操作，" + item.Text);
        }

        /// <summary>
        /// Steps straight through the real toggles and applies the result at once. Unlike
        /// ActivateCurrentType, it has no path for alchemy categories that exist beyond the real
        /// toggles.
        /// </summary>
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
        /// Speaks the focused category, falling back to a generic type word when formatting gives
        /// nothing. It also stores the clamped index when one exists.
        /// </summary>
        private void AnnounceType(Component panel)
        {
            int safeIndex = ClampTypeIndex(panel, _typeIndex >= 0 ? _typeIndex : FindCurrentTypeIndex(panel));
            if (safeIndex >= 0)
            {
                _typeIndex = safeIndex;
            }

            string text = UpgradeForgeText.Type(GetTypeLabel(panel, _typeIndex));
            if (text.Length == 0)
            {
                text = "类型";
            }

            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-type:" + _rootId + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Joins category and summary with a full-width comma when both exist, otherwise uses
        /// whichever is non-empty. If both are empty it falls back to AnnounceType.
        /// </summary>
        private void AnnounceTypeAndSummary(Component panel)
        {
            string typeText = UpgradeForgeText.Type(GetTypeLabel(panel, _typeIndex));
            string summary = BuildSummary(panel);
            string text = typeText.Length > 0 && summary.Length > 0 ? typeText + "，" + summary : typeText.Length > 0 ? typeText : summary;
            if (text.Length == 0)
            {
                AnnounceType(panel);
                return;
            }

            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-type-summary:" + _rootId + ":" + DateTime.UtcNow.Ticks, text);
        }

        private static Toggle[] GetTypeToggles(Component panel)
        {
            return GetFieldValue(panel, "_toggleButtons") as Toggle[];
        }

        /// <summary>
        /// The category count comes from UpgradeForgeCursor, using the toggle count, the panel
        /// count and the mode, so in alchemy mode it can exceed the number of real toggles.
        /// </summary>
        private int GetTypeCount(Component panel)
        {
            Toggle[] toggles = GetTypeToggles(panel);
            return UpgradeForgeCursor.GetUpgradeTypeCount(GetToggleCount(toggles), GetPanelCount(panel), _isAlchemyPanel);
        }

        /// <summary>
        /// Returns -1 outside alchemy mode. Otherwise it prefers the activated category, then the
        /// focused one, then the initial guess, and always clamps to the category count.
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
            return toggles == null ? 0 : toggles.Length;
        }

        private static int GetPanelCount(Component panel)
        {
            Array panels = GetFieldValue(panel, "_panels") as Array;
            return panels == null ? 0 : panels.Length;
        }

        /// <summary>
        /// Outside alchemy mode any non-negative index is applied. In alchemy mode the larger of
        /// the toggle and panel counts is the limit: for example, with 1 toggle and 2 panels, index
        /// 1 is applied and index 2 is not.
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
        /// Returns -1 only when there are no categories. With a count of 3, -1 becomes 0 and 5
        /// becomes 2.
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

            return index < count ? index : count - 1;
        }

        /// <summary>
        /// Moves Unity selection to the focused toggle without switching it on; indexes beyond the
        /// real toggles are ignored.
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
        /// Looks in order for the first toggle that is on, then the stored _currentToggleIndex (a
        /// negative value becomes 0), then the first visible content panel, and finally falls back
        /// to 0.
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

            object storedIndex = GetFieldValue(panel, "_currentToggleIndex");
            if (storedIndex is int)
            {
                int index = (int)storedIndex;
                return index >= 0 ? index : 0;
            }

            Array panels = GetFieldValue(panel, "_panels") as Array;
            if (panels != null)
            {
                for (int i = 0; i < panels.Length; i++)
                {
                    GameObject content = ResolveGameObject(panels.GetValue(i));
                    if (content != null && IsVisible(content))
                    {
                        return i;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// In alchemy mode the selected item's type, when it maps to a category, overrides the
        /// toggle state, so the filter starts on the category of the item already chosen.
        /// </summary>
        private int FindInitialTypeIndex(Component panel)
        {
            int index = FindCurrentTypeIndex(panel);
            if (!_isAlchemyPanel)
            {
                return index;
            }

            int itemIndex = UpgradeForgeCursor.GetAlchemyItemTypeIndex(ReadUpgradeItemTypeName(GetFieldValue(panel, "_currentSelectedItem")));
            return itemIndex >= 0 ? itemIndex : index;
        }

        /// <summary>
        /// In alchemy mode the label is always normalised. Otherwise the raw toggle label is used,
        /// with fixed names for the first two indexes and a numbered fallback such as "类型 3" for
        /// index 2.
        /// </summary>
        private string GetTypeLabel(Component panel, int index)
        {
            string label = ReadRawTypeLabel(panel, index);
            if (_isAlchemyPanel)
            {
                return NormalizeAlchemyTypeLabel(label, index);
            }

            if (label.Length > 0)
            {
                return label;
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
        /// Gives an empty string for a missing toggle, and also for a toggle whose only readable
        /// text is its own GameObject name.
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

            return label.Length > 0 && label != toggles[index].gameObject.name ? label : string.Empty;
        }

        /// <summary>
        /// Keywords take priority over position, and the poison keywords are tested before the pill
        /// keywords. Only when neither matches is index 0 treated as poison and index 1 as pills.
        /// </summary>
        private static string NormalizeAlchemyTypeLabel(string label, int index)
        {
            string cleanLabel = AccessibleText.Clean(label);
            if (ContainsAny(cleanLabel, "毒", "Poison"))
            {
                return "毒药";
            }

            if (ContainsAny(cleanLabel, "丹", "Alchemy", "Pill"))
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

            return cleanLabel.Length > 0 ? cleanLabel : "类型 " + (index + 1);
        }

        /// <summary>
        /// Weighs evidence in order: the point stat's type, then the selected item's type, then the
        /// toggle labels. The first clear alchemy or forge match decides, and the panel counts as
        /// forging when nothing matches.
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
                bool sawForgeLabel = false;
                for (int i = 0; i < toggles.Length; i++)
                {
                    string label = ReadRawTypeLabel(panel, i);
                    if (LooksAlchemyText(label))
                    {
                        return true;
                    }

                    if (LooksForgeTypeText(label))
                    {
                        sawForgeLabel = true;
                    }
                }

                if (sawForgeLabel)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries a StatType property and then a _type field, and returns the cleaned ToString of
        /// whichever is found, or an empty string.
        /// </summary>
        private static string ReadStatTypeName(object stat)
        {
            object statType = GetPropertyValue(stat, "StatType");
            if (statType == null)
            {
                statType = GetFieldValue(stat, "_type");
            }

            return statType == null ? string.Empty : AccessibleText.Clean(statType.ToString());
        }

        /// <summary>
        /// Tries the item's own _itemType field, then ItemType or _itemType on its Data or _data
        /// object. It returns an empty string when none of these exist.
        /// </summary>
        private static string ReadUpgradeItemTypeName(object item)
        {
            object itemType = GetFieldValue(item, "_itemType");
            if (itemType == null)
            {
                object data = GetPropertyValue(item, "Data");
                if (data == null)
                {
                    data = GetFieldValue(item, "_data");
                }

                itemType = GetPropertyValue(data, "ItemType");
                if (itemType == null)
                {
                    itemType = GetFieldValue(data, "_itemType");
                }
            }

            return itemType == null ? string.Empty : AccessibleText.Clean(itemType.ToString());
        }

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
        /// Cleans both the text and each needle, then does a case-insensitive substring search;
        /// empty text or empty needles never match.
        /// </summary>
        private static bool ContainsAny(string text, params string[] needles)
        {
            string cleanText = AccessibleText.Clean(text);
            if (cleanText.Length == 0 || needles == null)
            {
                return false;
            }

            for (int i = 0; i < needles.Length; i++)
            {
                string needle = AccessibleText.Clean(needles[i]);
                if (needle.Length > 0 && cleanText.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the stored index, switches on only the chosen toggle (and selects it), and calls
        /// a one-argument Show on each content panel, passing true only for the chosen index.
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
                    // Assigns isOn only when it actually changes, so toggles that are already
                    // correct raise no value-changed event.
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

            Array panels = GetFieldValue(panel, "_panels") as Array;
            if (panels == null)
            {
                return;
            }

            for (int i = 0; i < panels.Length; i++)
            {
                object content = panels.GetValue(i);
                InvokeMethod(content, "Show", i == index);
            }
        }

        /// <summary>
        /// Prefers a Toggle, found on the item itself or on a parent, and switches it on and
        /// selects it; without one, a pointer click is sent to the target.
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
            }
            else
            {
                Log("Select item fallback target=" + ObjectName(item.Target) + " text=" + Preview(item.Text));
                InvokePointerClick(item.Target);
            }
        }

        /// <summary>
        /// Waits at least 250 ms between probes. It stays pending while the summary is unchanged
        /// and the deadline has not passed; for example, a summary that changes on the second probe
        /// ends the wait after about 500 ms.
        /// </summary>
        private void CheckPendingForgeResult(Component panel)
        {
            if (!_pendingForgeResult)
            {
                return;
            }

            long now = DateTime.UtcNow.Ticks;
            if (now < _nextPendingProbeTicks)
            {
                return;
            }

            _nextPendingProbeTicks = now + DeferredRefreshIntervalMs * (long)TimeSpan.TicksPerMillisecond;
            string summary = BuildSummary(panel);
            if (summary == _pendingSummary && now <= _pendingForgeUntilTicks)
            {
                return;
            }

            // Clears the flag before rebuilding, so the rescan and action selection run as normal
            // again, and speaks the text captured at click time.
            _pendingForgeResult = false;
            Refresh(panel);
            DisableNativeNavigation(panel);
            SelectCurrentAction(panel);
            Log("Forge result timeout=" + (now > _pendingForgeUntilTicks) + " text=" + Preview(_pendingResultText));
            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-result:" + _rootId + ":" + now, _pendingResultText);
            _pendingResultText = string.Empty;
        }

        /// <summary>
        /// When result is true, the summary is wrapped with the current upgrade action label; empty
        /// text falls back to the no-items message.
        /// </summary>
        private void AnnounceSummary(Component panel, bool result)
        {
            string summary = BuildSummary(panel);
            string text = result ? UpgradeForgeText.Result(summary, GetUpgradeActionLabel(panel)) : summary;
            if (text.Length == 0)
            {
                AnnounceNoItems();
                return;
            }

            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-summary:" + _rootId + ":" + DateTime.UtcNow.Ticks, text);
        }

        /// <summary>
        /// Speaks only the item text, keyed by index and tick.
        /// </summary>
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
        /// The key has no root id, so this message is shared across panels and made unique only by
        /// the tick.
        /// </summary>
        private static void AnnounceNoItems()
        {
            AccessibilityRuntime.AnnounceReadOnly("upgrade-forge-empty:" + DateTime.UtcNow.Ticks, "没有可浏览项目");
        }

        private void SelectCurrentItem()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                return;
            }

            SelectItem(_items[_index]);
        }

        /// <summary>
        /// Matches the panel's _currentSelectedItem against item targets by GameObject identity; it
        /// returns -1 when nothing is selected or the selection is not in the list.
        /// </summary>
        private int FindCurrentItemIndex(Component panel)
        {
            object current = GetFieldValue(panel, "_currentSelectedItem");
            Component currentComponent = current as Component;
            if (currentComponent == null || currentComponent.gameObject == null)
            {
                return -1;
            }

            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Target == currentComponent.gameObject)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// An item matches when it and the EventSystem selection are the same object or one is an
        /// ancestor of the other, so a selected child of a button still finds that button.
        /// </summary>
        private int SyncFromCurrentSelection()
        {
            EventSystem eventSystem = EventSystem.current;
            GameObject selected = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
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
        /// Builds the spoken summary from the panel's text fields and two button states.
        /// CheckPendingForgeResult compares this string, so a change in any of these fields ends a
        /// pending forge.
        /// </summary>
        private string BuildSummary(Component panel)
        {
            Button upgradeButton = GetFieldValue(panel, "_upgradeButton") as Button;
            Button developButton = GetFieldValue(panel, "_developButton") as Button;
            return UpgradeForgeText.Summary(
                ReadTextField(panel, "_nameText"),
                ReadTextField(panel, "_levelText"),
                ReadTextField(panel, "_pointText"),
                ReadTextField(panel, "_moneyText"),
                ReadTextField(panel, "_maxCountText"),
                ReadTextField(panel, "_combatDescText"),
                ReadTextField(panel, "_battleDescText"),
                ReadTextField(panel, "_descText"),
                IsButtonAvailable(upgradeButton),
                IsButtonAvailable(developButton));
        }

        /// <summary>
        /// The panel counts as visible only when it is visible itself and its _commonPanel, if it
        /// has one, is visible too.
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
        /// Accepts either a develop panel passed in directly or the _developPanel field of an
        /// upgrade panel; it applies the same _commonPanel rule as the upgrade panel check.
        /// </summary>
        private static bool IsDevelopPanelVisible(Component panel)
        {
            Component developPanel = panel != null && panel.GetType().FullName == "Mortal.Core.DevelopPanel" ? panel : GetFieldValue(panel, "_developPanel") as Component;
            if (developPanel == null || developPanel.gameObject == null || !IsVisible(developPanel.gameObject))
            {
                return false;
            }

            Component commonPanel = GetFieldValue(developPanel, "_commonPanel") as Component;
            return commonPanel == null || IsVisible(commonPanel.gameObject);
        }

        /// <summary>
        /// A button must be active, interactable and visible. If it also carries the game's menu
        /// toggle component, an Active property or _active field set to false marks it unavailable
        /// as well.
        /// </summary>
        private static bool IsButtonAvailable(Button button)
        {
            if (button == null || button.gameObject == null || !button.IsActive() || !button.IsInteractable() || !IsVisible(button.gameObject))
            {
                return false;
            }

            Component menuButton = GetComponentByType(button.gameObject, "Mortal.Core.MenuToggleButton");
            object active = GetPropertyValue(menuButton, "Active");
            if (active is bool && !(bool)active)
            {
                return false;
            }

            active = GetFieldValue(menuButton, "_active");
            return !(active is bool) || (bool)active;
        }

        private static Selectable FindSelectable(GameObject gameObject)
        {
            return gameObject == null ? null : gameObject.GetComponent<Selectable>() ?? gameObject.GetComponentInParent<Selectable>();
        }

        /// <summary>
        /// Sets every selectable, including inactive ones, to no navigation, so that arrow keys
        /// move only this navigator's cursor and not Unity's selection.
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
        /// Sends a pointer click through EventSystem when one exists; without one, a Button's
        /// onClick is invoked directly, and other targets get nothing.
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
                PointerEventData data = new PointerEventData(eventSystem);
                ExecuteEvents.Execute(gameObject, data, ExecuteEvents.pointerClickHandler);
                return;
            }

            Button button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }

        /// <summary>
        /// Lists at most 24 items for the log, to keep diagnostic lines bounded.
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

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("UpgradeForgeNavigator " + message);
        }

        private static string ReadTextField(object instance, string fieldName)
        {
            return ReadTextObject(GetFieldValue(instance, fieldName));
        }

        /// <summary>
        /// Handles both legacy UI Text and TextMeshPro text; any other value gives an empty string.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            Text legacyText = value as Text;
            if (legacyText != null)
            {
                return AccessibleText.Clean(legacyText.text);
            }

            TMP_Text proText = value as TMP_Text;
            if (proText != null)
            {
                return AccessibleText.Clean(proText.text);
            }

            return string.Empty;
        }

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
        /// Searches the object and its ancestors, including inactive ones, and returns the first
        /// component whose full runtime type name matches.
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
        /// Walks up the base types because GetField on a derived type does not return private
        /// fields declared on a base class. It returns null for a missing field, a null instance or
        /// a failed read.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, flags);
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
            }

            return null;
        }

        private static object GetPropertyValue(object instance, string propertyName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(propertyName, flags);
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
            }

            return null;
        }

        private static int? ReadIntProperty(object instance, string propertyName)
        {
            object value = GetPropertyValue(instance, propertyName);
            return value is int ? (int)value : (int?)null;
        }

        /// <summary>
        /// Stops at the first field found and ignores a failed set, such as a type mismatch.
        /// </summary>
        private static void SetFieldValue(object instance, string fieldName, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, flags);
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
            }
        }

        /// <summary>
        /// Calls the first method with the given name and exactly one parameter, searching derived
        /// types first; failures give null.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, object argument)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                MethodInfo[] methods = type.GetMethods(flags);
                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo method = methods[i];
                    if (method == null || method.Name != methodName)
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
                        return method.Invoke(instance, new object[] { argument });
                    }
                    catch
                    {
                        return null;
                    }
                }
            }

            return null;
        }

        private static GameObject ResolveGameObject(object instance)
        {
            GameObject gameObject = instance as GameObject;
            if (gameObject != null)
            {
                return gameObject;
            }

            Component component = instance as Component;
            return component == null ? null : component.gameObject;
        }

        /// <summary>
        /// Besides active-in-hierarchy, any active parent CanvasGroup with alpha at or below 0.01
        /// counts as hidden.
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
                CanvasGroup group = groups[i];
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when either transform is the other or an ancestor of it.
        /// </summary>
        private static bool AreRelated(Transform left, Transform right)
        {
            return left != null && right != null && (IsChildOf(left, right) || IsChildOf(right, left));
        }

        /// <summary>
        /// Includes the child itself, so a transform counts as its own child.
        /// </summary>
        private static bool IsChildOf(Transform child, Transform parent)
        {
            for (Transform current = child; current != null; current = current.parent)
            {
                if (current == parent)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unity objects show as name#instanceId; other values show their type name, and null shows
        /// as "&lt;null&gt;".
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
            return clean.Length > 80 ? clean.Substring(0, 80) : clean;
        }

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

        /// <summary>
        /// Both list items and actions use this record; Text and Kind are cleaned again here even
        /// when the caller already cleaned them.
        /// </summary>
        private struct Item
        {
            public readonly string Text;
            public readonly Selectable Selectable;
            public readonly GameObject Target;
            public readonly string Kind;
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
    }
}
