/*
 * Adds keyboard navigation and spoken feedback to the game's martial training panel, which it
 * finds and reads through reflection by type and field name. Tick is called repeatedly. While a
 * visible panel exists, it attaches once per panel instance: it turns off Unity's own selectable
 * navigation, builds the category and item lists, selects the current item and announces it. After
 * that it maps the arrow keys and Space/Enter onto three regions: categories, items and learn
 * buttons. A learn press clicks the game's button, stores a detail snapshot and a prepared result
 * message, and later ticks poll until the detail changes or five seconds pass before speaking the
 * result. When the panel disappears, every field is reset and native submit handling is restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Holds the state for one attached panel. _rootId is non-zero only while attached, and every
    /// index refers to the lists rebuilt from that panel.
    /// </summary>
    internal sealed class MartialTrainingNavigator
    {
        /// <summary>
        /// Values for _region. Left and Right step through them in this order, and RegionName
        /// treats any value other than 0 or 2 as items.
        /// </summary>
        private const int RegionCategories = 0;
        private const int RegionItems = 1;
        private const int RegionAction = 2;

        /// <summary>
        /// Rebuilt only when a new panel instance is attached, so its order always follows the
        /// fixed order in RefreshCategories.
        /// </summary>
        private readonly List<CategoryItem> _categories = new List<CategoryItem>();
        /// <summary>
        /// Rebuilt on attach, on category activation and after each learn result, so it only lists
        /// items that were active at that moment.
        /// </summary>
        private readonly List<MartialItem> _items = new List<MartialItem>();
        /// <summary>
        /// BlockSubmit runs on every handled tick and Restore runs in Reset, so native submit stays
        /// suppressed only while a panel is attached.
        /// </summary>
        private readonly NativeKeyboardInputGuard _keyboardSubmitGuard = new NativeKeyboardInputGuard();

        private int _categoryIndex;
        /// <summary>
        /// -1 means no item is selected. ClampMove and RefreshItems can also bring it back to -1
        /// when the list is empty.
        /// </summary>
        private int _itemIndex = -1;
        /// <summary>
        /// Attach and Reset both start in the item region, so the first announcement is an item.
        /// </summary>
        private int _region = RegionItems;
        /// <summary>
        /// Indexes the list from GetLearnButtons, which is rebuilt on each use.
        /// GetCurrentLearnButton resets this index to 0 when it falls out of range.
        /// </summary>
        private int _actionIndex;
        /// <summary>
        /// While true, Tick ignores all navigation keys until CheckPendingLearnResult clears it.
        /// </summary>
        private bool _pendingLearnResult;
        /// <summary>
        /// UTC tick deadline, set five seconds after a learn click. After it passes, the result is
        /// announced even if the detail text never changed.
        /// </summary>
        private long _pendingLearnUntilTicks;
        /// <summary>
        /// Limits detail polling to once every quarter second, since each probe reads many text
        /// fields through reflection.
        /// </summary>
        private long _nextPendingProbeTicks;
        /// <summary>
        /// The detail text captured before the learn click. A different detail on a later probe
        /// counts as the game having applied the change.
        /// </summary>
        private string _pendingDetail = string.Empty;
        /// <summary>
        /// The message built at click time. It is spoken once when pending ends and then cleared.
        /// </summary>
        private string _pendingResultText = string.Empty;
        /// <summary>
        /// Instance ID of the attached panel's GameObject. 0 means detached, and a different ID
        /// forces a full re-attach.
        /// </summary>
        private int _rootId;

        public bool IsActive { get { return _rootId != 0; } }

        /// <summary>
        /// Returns true only when the instance is a GameObject or Component that sits on, or under,
        /// a MartialPanel whose panel and common panel are both visible. Any other object type
        /// gives false.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            GameObject target = ResolveGameObject(instance);
            if (target == null)
            {
                return false;
            }

            Component panel = GetParentComponentByType(target, "Mortal.Core.MartialPanel");
            return panel != null && IsMartialPanelVisible(panel);
        }

        /// <summary>
        /// Returns false only after resetting because no visible panel exists. Otherwise it returns
        /// true on every call, even when no key was pressed, and handles at most one key per call.
        /// </summary>
        public bool Tick()
        {
            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.MartialPanel");
            if (panel == null || !IsMartialPanelVisible(panel))
            {
                Reset();
                return false;
            }

            // A different instance ID also covers the first tick after a Reset, because _rootId is
            // then 0.
            int currentRootId = panel.gameObject.GetInstanceID();
            if (currentRootId != _rootId)
            {
                _rootId = currentRootId;
                _region = RegionItems;
                _actionIndex = 0;
                // A learn result still pending from an earlier panel is dropped and never
                // announced.
                _pendingLearnResult = false;
                // Unity's arrow-key navigation is turned off before anything is selected, so that
                // the same key press does not also move the selection natively.
                DisableNativeNavigation(panel);
                RefreshCategories(panel);
                // The category index must be known before RefreshItems, which reads items only
                // from the category at _categoryIndex.
                _categoryIndex = FindCurrentCategoryIndex(panel);
                RefreshItems(panel);
                // FindCurrentItemIndex matches the EventSystem's current selection against the
                // freshly built items. When nothing matches, the first item is used.
                _itemIndex = FindCurrentItemIndex();
                if (_itemIndex < 0 && _items.Count > 0)
                {
                    _itemIndex = 0;
                }

                SelectCurrentItem();
                Log("Attach root=" + ObjectName(panel) +
                    " categories=" + DescribeCategories() +
                    " categoryIndex=" + _categoryIndex +
                    " region=" + RegionName(_region) +
                    " items=" + _items.Count +
                    " itemIndex=" + _itemIndex +
                    " itemCandidates=" + DescribeItems());
                // Passing true adds the category name in front of the item on this first
                // announcement.
                AnnounceCurrentPanelItem(panel, true);
            }
            else
            {
                // Pending learn results are polled only on ticks that did not attach, because
                // attaching has just cleared the pending flag.
                CheckPendingLearnResult(panel);
            }

            // Runs on every tick, including pending ones, so Space/Enter reach only this navigator
            // and not the game's own submit.
            _keyboardSubmitGuard.BlockSubmit();

            // While a learn result is pending, keys are swallowed so that the selection does not
            // move before the result is announced.
            if (_pendingLearnResult)
            {
                return true;
            }

            // Keys are checked in a fixed order and each branch returns, so if several keys go
            // down on the same frame only the first one in this order acts.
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
                Log("Key UpArrow region=" + RegionName(_region) +
                    " categoryIndex=" + _categoryIndex +
                    " itemIndex=" + _itemIndex);
                MoveVertical(panel, -1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Log("Key DownArrow region=" + RegionName(_region) +
                    " categoryIndex=" + _categoryIndex +
                    " itemIndex=" + _itemIndex);
                MoveVertical(panel, 1);
                return true;
            }
            // Space, Return and KeypadEnter all act as submit.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Log("Key Submit region=" + RegionName(_region) +
                    " categoryIndex=" + _categoryIndex +
                    " itemIndex=" + _itemIndex);
                SubmitCurrent(panel);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Restores the guard even when not attached. Only logs when a panel was attached. It
        /// leaves the object ready for a fresh attach on the next visible panel.
        /// </summary>
        public void Reset()
        {
            _keyboardSubmitGuard.Restore();
            if (_rootId != 0)
            {
                Log("Reset");
            }

            _categories.Clear();
            _items.Clear();
            _rootId = 0;
            _categoryIndex = 0;
            _itemIndex = -1;
            _region = RegionItems;
            _actionIndex = 0;
            _pendingLearnResult = false;
            _pendingLearnUntilTicks = 0;
            _nextPendingProbeTicks = 0;
            _pendingDetail = string.Empty;
            _pendingResultText = string.Empty;
        }

        /// <summary>
        /// Moves between the three regions without wrapping. At an edge it repeats the announcement
        /// for the current region: for example, Left in categories re-reads the category, and Right
        /// on the action re-reads the action.
        /// </summary>
        private void MoveRegion(Component panel, int direction)
        {
            if (direction < 0)
            {
                if (_region == RegionItems)
                {
                    _region = RegionCategories;
                    // Focus is moved before the announcement, so what is spoken matches the
                    // selected object.
                    SelectCurrentCategory();
                    AnnounceCurrentCategory();
                }
                else if (_region == RegionAction)
                {
                    _region = RegionItems;
                    SelectCurrentItem();
                    AnnounceCurrentPanelItem(panel, false);
                }
                else
                {
                    AnnounceCurrentCategory();
                }
            }
            else
            {
                if (_region == RegionCategories)
                {
                    _region = RegionItems;
                    SelectCurrentItem();
                    AnnounceCurrentPanelItem(panel, false);
                }
                else if (_region == RegionItems)
                {
                    _region = RegionAction;
                    // Selects whichever learn button _actionIndex points to, keeping the previous
                    // choice if it is still in range.
                    SelectLearnButton(panel);
                    AnnounceLearnAction(panel);
                }
                else
                {
                    AnnounceLearnAction(panel);
                }
            }
        }

        /// <summary>
        /// Up passes -1 and Down passes +1. In the category region, this only moves focus and
        /// speaks the name. The shown category changes only on submit, through
        /// ActivateCurrentCategory.
        /// </summary>
        private void MoveVertical(Component panel, int direction)
        {
            if (_region == RegionCategories)
            {
                if (_categories.Count == 0)
                {
                    AnnounceEmptyCurrentCategory();
                    return;
                }

                int before = _categoryIndex;
                // Clamped, not wrapped: for example, index 4 of 5 with direction +1 stays at 4,
                // and the log records the clamp.
                _categoryIndex = ClampMove(_categoryIndex, direction, _categories.Count);
                if (before == _categoryIndex)
                {
                    Log("Move category clamped index=" + _categoryIndex + " direction=" + direction + " count=" + _categories.Count);
                }

                SelectCurrentCategory();
                AnnounceCurrentCategoryName();
                return;
            }

            if (_region == RegionAction)
            {
                // The button list is rebuilt from what is visible now. With no visible buttons,
                // ClampMove gives -1 and the announcement falls back to the default label, marked
                // unavailable.
                List<Button> buttons = GetLearnButtons(panel);
                _actionIndex = ClampMove(_actionIndex, direction, buttons.Count);
                SelectLearnButton(panel);
                Log("Move action index=" + _actionIndex + " direction=" + direction + " count=" + buttons.Count);
                AnnounceLearnAction(panel);
                return;
            }

            if (_items.Count == 0)
            {
                AnnounceEmptyCurrentCategory();
                return;
            }

            int beforeItem = _itemIndex;
            // From index -1, ClampMove starts counting at 0, so the first Down lands on item 1 and
            // the first Up lands on item 0.
            _itemIndex = ClampMove(_itemIndex, direction, _items.Count);
            SelectCurrentItem();
            if (beforeItem == _itemIndex)
            {
                Log("Move item clamped index=" + _itemIndex + " direction=" + direction + " count=" + _items.Count);
            }
            // Even a clamped move is announced again, so the user hears that the list ends here.
            AnnounceCurrentItem();
        }

        /// <summary>
        /// Submit does something different in each region: it switches to the focused category,
        /// presses the selected learn button, or reads the full detail of the current item.
        /// </summary>
        private void SubmitCurrent(Component panel)
        {
            if (_region == RegionCategories)
            {
                ActivateCurrentCategory(panel);
                return;
            }

            if (_region == RegionAction)
            {
                SubmitLearn(panel);
                return;
            }

            if (_items.Count == 0)
            {
                AnnounceEmptyCurrentCategory();
                return;
            }

            // The item's toggle is turned on before the detail fields are read.
            SelectCurrentItem();
            string detail = BuildDetail(panel);
            // When the panel has no readable detail, the item's own list text is spoken instead.
            if (detail.Length == 0 && _itemIndex >= 0 && _itemIndex < _items.Count)
            {
                detail = _items[_itemIndex].Text;
            }

            Log("Submit item index=" + _itemIndex + " detail=" + Preview(detail));
            // The key ends with the current tick count, so repeated presses on the same item
            // produce distinct keys.
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-detail:" + _rootId + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks,
                detail);
        }

        /// <summary>
        /// Applies the focused category. It shows that panel, sets the category toggles, moves to
        /// the item region, rebuilds the items and announces the category together with the current
        /// item.
        /// </summary>
        private void ActivateCurrentCategory(Component panel)
        {
            // With no categories, or an index out of range, this only announces that the category
            // is empty.
            if (_categoryIndex < 0 || _categoryIndex >= _categories.Count)
            {
                AnnounceEmptyCurrentCategory();
                return;
            }

            SetCategoryIndex(panel, _categoryIndex);
            _region = RegionItems;
            RefreshItems(panel);
            // Selection is matched against the new list first. When nothing matches, the first
            // item is used, and -1 is kept only when the list is empty.
            _itemIndex = FindCurrentItemIndex();
            if (_itemIndex < 0 && _items.Count > 0)
            {
                _itemIndex = 0;
            }

            SelectCurrentItem();
            Log("Activate category index=" + _categoryIndex + " label=" + CurrentCategoryLabel() +
                " items=" + _items.Count + " itemIndex=" + _itemIndex + " candidates=" + DescribeItems());
            AnnounceCurrentPanelItem(panel, true);
        }

        /// <summary>
        /// Presses the selected learn button and queues the spoken result. IsButtonAvailable is
        /// false for a null button, so target is non-null past the early return. The level and
        /// points are read before the click and again right after the synchronous click dispatch,
        /// and both pairs go to UpgradeActionText.Result.
        /// </summary>
        private void SubmitLearn(Component panel)
        {
            Button target = GetCurrentLearnButton(panel);
            string action = GetLearnActionLabel(panel, target);
            bool available = IsButtonAvailable(target);
            if (!available)
            {
                // An unavailable press clicks nothing and instead speaks the action together with
                // its reason.
                Log("Submit learn unavailable label=" + action + " detail=" + Preview(BuildDetail(panel)));
                AnnounceLearnAction(panel);
                return;
            }

            object currentItem = GetFieldValue(panel, "_currentItem");
            object book = GetPropertyValue(currentItem, "Book");
            object point = GetFieldValue(panel, "_martialPoint");
            int? beforeLevel = ReadIntProperty(book, "CurrentMartialLevel");
            int? beforePoint = ReadIntProperty(point, "FinalValue");
            string targetName = ReadTextField(panel, "_nameText");
            // Marks the press as the next-level button, which Result receives as a separate flag.
            bool fullMastery = target == GetFieldValue(panel, "_learnNextButton") as Button;
            _pendingDetail = BuildDetail(panel);
            Log("Submit learn button=" + ObjectName(target) + " action=" + action + " before=" + Preview(_pendingDetail));
            InvokePointerClick(target.gameObject);
            _pendingResultText = UpgradeActionText.Result(action, targetName,
                beforeLevel, ReadIntProperty(book, "CurrentMartialLevel"),
                beforePoint, ReadIntProperty(point, "FinalValue"),
                null, null, fullMastery,
                Equals(GetPropertyValue(book, "IsMaxLevel"), true));
            // For example, a click at time T is first probed at T+0.25s and is given up at T+5s.
            _pendingLearnResult = true;
            _pendingLearnUntilTicks = DateTime.UtcNow.Ticks + TimeSpan.TicksPerSecond * 5;
            _nextPendingProbeTicks = DateTime.UtcNow.Ticks + TimeSpan.TicksPerSecond / 4;
        }

        /// <summary>
        /// Ends a pending learn when the detail text differs from the snapshot or the deadline has
        /// passed, probing at most every quarter second. It announces the message prepared at click
        /// time, not the new detail.
        /// </summary>
        private void CheckPendingLearnResult(Component panel)
        {
            if (!_pendingLearnResult)
            {
                return;
            }

            long now = DateTime.UtcNow.Ticks;
            if (now < _nextPendingProbeTicks)
            {
                return;
            }
            _nextPendingProbeTicks = now + TimeSpan.TicksPerSecond / 4;

            string detail = BuildDetail(panel);
            // If the detail is unchanged and still within the deadline, the code keeps waiting. A
            // change, or an expired deadline, falls through to announce.
            if (detail == _pendingDetail && now <= _pendingLearnUntilTicks)
            {
                return;
            }

            _pendingLearnResult = false;
            // Items are rebuilt and native navigation is turned off again, because the panel may
            // have changed its selectables after learning.
            RefreshItems(panel);
            DisableNativeNavigation(panel);
            SelectLearnButton(panel);
            Log("Learn result timeout=" + (now > _pendingLearnUntilTicks) +
                " text=" + Preview(_pendingResultText));
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-result:" + _rootId + ":" + now,
                _pendingResultText);
            _pendingResultText = string.Empty;
        }

        /// <summary>
        /// Builds the five fixed categories, passing positions 0 through 4 to AddCategory.
        /// AddCategory skips a category whose list field is missing, so fewer than five entries may
        /// result.
        /// </summary>
        private void RefreshCategories(Component panel)
        {
            _categories.Clear();

            AddCategory(panel, "刀剑", "_panelSword", 0);
            AddCategory(panel, "拳掌", "_panelFist", 1);
            AddCategory(panel, "内功", "_panelInternal", 2);
            AddCategory(panel, "暗器", "_panelWeapon", 3);
            AddCategory(panel, "其他", "_panelEtc", 4);

            // Keeps the index within range. For example, with an index of 0 and no categories, the
            // first clause sets -1. With an index of -1 and three categories, the second clause
            // sets 0.
            if (_categoryIndex >= _categories.Count)
            {
                _categoryIndex = _categories.Count - 1;
            }
            if (_categoryIndex < 0 && _categories.Count > 0)
            {
                _categoryIndex = 0;
            }
        }

        /// <summary>
        /// Needs the list component to exist. The panel entry and the toggle may be null and are
        /// stored as they are.
        /// </summary>
        private void AddCategory(Component panel, string label, string listFieldName, int index)
        {
            Component list = GetFieldValue(panel, listFieldName) as Component;
            if (list == null || list.gameObject == null)
            {
                Log("Category missing list field=" + listFieldName + " label=" + label);
                return;
            }

            Component categoryPanel = GetPanelByIndex(panel, index);
            // The toggle is found by its label text first, and by position among the non-item
            // toggles when no label matches.
            Toggle toggle = FindCategoryToggle(panel, label, index);
            _categories.Add(new CategoryItem(label, categoryPanel, list, toggle));
        }

        /// <summary>
        /// Rebuilds items for the current category. It first reads the active toggles from the
        /// list's _list field, then, only if that gives nothing, scans the active descendants that
        /// are MartialItemPanel components. The index is clamped down but never raised from -1.
        /// </summary>
        private void RefreshItems(Component panel)
        {
            _items.Clear();
            if (_categoryIndex < 0 || _categoryIndex >= _categories.Count)
            {
                return;
            }

            Component list = _categories[_categoryIndex].ListPanel;
            // A _list that is missing or not an IList skips straight to the descendant scan.
            IList toggles = GetFieldValue(list, "_list") as IList;
            if (toggles != null)
            {
                for (int i = 0; i < toggles.Count; i++)
                {
                    Toggle toggle = toggles[i] as Toggle;
                    if (toggle == null || toggle.gameObject == null || !IsActiveInHierarchy(toggle.gameObject))
                    {
                        continue;
                    }
                    // The item panel may sit on the toggle itself, on an ancestor or on a
                    // descendant. A null result still adds the item with a label read from the
                    // toggle.
                    Component itemPanel = FindRelatedComponentByType(toggle.gameObject, "Mortal.Core.MartialItemPanel");
                    AddItem(toggle, itemPanel);
                }
            }

            // The fallback runs only when the toggle pass produced nothing, so the two sources are
            // never mixed.
            if (_items.Count == 0 && list != null && list.gameObject != null)
            {
                Component[] components = list.gameObject.GetComponentsInChildren<Component>(false);
                for (int i = 0; i < components.Length; i++)
                {
                    Component itemPanel = components[i];
                    Type type = itemPanel != null ? itemPanel.GetType() : null;
                    if (type == null || type.FullName != "Mortal.Core.MartialItemPanel" || !IsActiveInHierarchy(itemPanel.gameObject))
                    {
                        continue;
                    }
                    // The toggle is taken from the item panel itself or, failing that, from its
                    // ancestors.
                    Toggle toggle = itemPanel.GetComponent<Toggle>() ?? itemPanel.GetComponentInParent<Toggle>();
                    AddItem(toggle, itemPanel);
                }
            }

            // For example, index 5 with 3 items becomes 2, and with no items it becomes -1.
            if (_itemIndex >= _items.Count)
            {
                _itemIndex = _items.Count - 1;
            }
        }

        /// <summary>
        /// Adds one item keyed by its target GameObject: the toggle's object when present,
        /// otherwise the item panel's. A target already in the list is skipped, so the two
        /// discovery passes cannot add duplicates.
        /// </summary>
        private void AddItem(Toggle toggle, Component itemPanel)
        {
            GameObject target = toggle != null ? toggle.gameObject : (itemPanel != null ? itemPanel.gameObject : null);
            if (target == null)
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

            // The name comes from the first non-empty text in the panel's _nameText, or from the
            // UI label when that is empty.
            string rawName = itemPanel != null ? ReadTextArrayField(itemPanel, "_nameText") : string.Empty;
            if (rawName.Length == 0)
            {
                rawName = UiTextReader.GetLabel(target);
            }
            string rawLevel = itemPanel != null ? ReadTextArrayField(itemPanel, "_levelText") : string.Empty;
            string text = MartialTrainingText.Item(rawName, rawLevel);
            // Entries whose formatted text is empty, or is only the GameObject's name, are dropped
            // because they carry no readable label.
            if (text.Length == 0 || text == target.name)
            {
                return;
            }

            _items.Add(new MartialItem(text, rawName, toggle, target));
        }

        /// <summary>
        /// Shows the panel at the given index through its one-argument Show method and hides the
        /// others. It then turns on only the matching toggle and selects it. Toggles are written
        /// only when their state actually differs.
        /// </summary>
        private void SetCategoryIndex(Component panel, int index)
        {
            Array panels = GetFieldValue(panel, "_panels") as Array;
            if (panels != null)
            {
                for (int i = 0; i < panels.Length; i++)
                {
                    InvokeMethod(panels.GetValue(i), "Show", i == index);
                }
            }

            for (int i = 0; i < _categories.Count; i++)
            {
                Toggle toggle = _categories[i].Toggle;
                if (toggle == null)
                {
                    continue;
                }

                bool shouldBeOn = i == index;
                if (toggle.isOn != shouldBeOn)
                {
                    toggle.isOn = shouldBeOn;
                }
                if (shouldBeOn)
                {
                    toggle.Select();
                }
            }

            _categoryIndex = index;
        }

        /// <summary>
        /// Chooses the current category in this order: the first visible entry of _panels, limited
        /// to the category count, then the first category toggle that is on, then 0, or -1 when
        /// there are no categories.
        /// </summary>
        private int FindCurrentCategoryIndex(Component panel)
        {
            Array panels = GetFieldValue(panel, "_panels") as Array;
            if (panels != null)
            {
                for (int i = 0; i < panels.Length && i < _categories.Count; i++)
                {
                    GameObject target = ResolveGameObject(panels.GetValue(i));
                    if (target != null && IsVisible(target))
                    {
                        return i;
                    }
                }
            }

            for (int i = 0; i < _categories.Count; i++)
            {
                Toggle toggle = _categories[i].Toggle;
                if (toggle != null && toggle.isOn)
                {
                    return i;
                }
            }

            return _categories.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Returns the item whose target is the EventSystem's selected object, one of its ancestors
        /// or one of its descendants, or -1 when there is no EventSystem, no selection or no match.
        /// </summary>
        private int FindCurrentItemIndex()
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
        /// Moves only focus to the category toggle. isOn is left alone, so the displayed panel does
        /// not change.
        /// </summary>
        private void SelectCurrentCategory()
        {
            if (_categoryIndex < 0 || _categoryIndex >= _categories.Count)
            {
                return;
            }

            Toggle toggle = _categories[_categoryIndex].Toggle;
            if (toggle == null || toggle.gameObject == null || !toggle.IsActive())
            {
                return;
            }
            toggle.Select();
        }

        /// <summary>
        /// Prefers the item's active toggle, switching it on before selecting it. Otherwise it
        /// selects any active Selectable on the target. An out-of-range index selects nothing.
        /// </summary>
        private void SelectCurrentItem()
        {
            if (_itemIndex < 0 || _itemIndex >= _items.Count)
            {
                return;
            }

            MartialItem item = _items[_itemIndex];
            if (item.Toggle != null && item.Toggle.gameObject != null && item.Toggle.IsActive())
            {
                if (!item.Toggle.isOn)
                {
                    item.Toggle.isOn = true;
                }
                item.Toggle.Select();
                Log("Select item toggle=" + ObjectName(item.Toggle.gameObject) + " text=" + Preview(item.Text));
                return;
            }

            Selectable selectable = item.Target != null ? item.Target.GetComponent<Selectable>() : null;
            if (selectable != null && selectable.gameObject != null && selectable.IsActive())
            {
                selectable.Select();
            }
        }

        private void SelectLearnButton(Component panel)
        {
            Button button = GetCurrentLearnButton(panel);
            if (button != null && button.gameObject != null && button.IsActive())
            {
                button.Select();
            }
        }

        /// <summary>
        /// The list order is always the primary button, then the next-level button, each only when
        /// visible. So _actionIndex 1 names the next-level button only when both are visible.
        /// </summary>
        private static List<Button> GetLearnButtons(Component panel)
        {
            List<Button> buttons = new List<Button>();
            Button primary = GetFieldValue(panel, "_learnButton") as Button;
            Button next = GetFieldValue(panel, "_learnNextButton") as Button;
            if (primary != null && IsVisible(primary.gameObject))
            {
                buttons.Add(primary);
            }
            if (next != null && IsVisible(next.gameObject))
            {
                buttons.Add(next);
            }
            return buttons;
        }

        /// <summary>
        /// Returns null when no button is visible. Otherwise an out-of-range _actionIndex is reset
        /// to 0 as a side effect before indexing.
        /// </summary>
        private Button GetCurrentLearnButton(Component panel)
        {
            List<Button> buttons = GetLearnButtons(panel);
            if (buttons.Count == 0)
            {
                return null;
            }
            if (_actionIndex < 0 || _actionIndex >= buttons.Count)
            {
                _actionIndex = 0;
            }
            return buttons[_actionIndex];
        }

        /// <summary>
        /// The next-level button always gets a fixed label. Any other button, or null, reads its
        /// on-screen text, falling back to the default label.
        /// </summary>
        private static string GetLearnActionLabel(Component panel, Button button)
        {
            Button next = GetFieldValue(panel, "_learnNextButton") as Button;
            if (button != null && button == next)
            {
                return "修炼至下一级";
            }
            return ReadButtonLabel(button, "修炼");
        }

        /// <summary>
        /// Checks the reasons in a fixed order and returns the first that applies. Each reason
        /// begins with a full-width comma so it can be appended straight after the action text. It
        /// returns empty when no reason is found.
        /// </summary>
        private static string GetLearnUnavailableReason(Component panel)
        {
            object currentItem = GetFieldValue(panel, "_currentItem");
            object book = GetPropertyValue(currentItem, "Book");
            if (book == null)
            {
                return "，未选择秘籍";
            }

            if (Equals(GetPropertyValue(book, "IsMaxLevel"), true))
            {
                return "，已满级";
            }

            int? currentPoint = ReadIntProperty(GetFieldValue(panel, "_martialPoint"), "FinalValue");
            // A point value that could not be read as an int skips this check rather than
            // reporting a shortage.
            if (currentPoint.HasValue && currentPoint.Value <= 0)
            {
                return "，修炼点数不足";
            }

            object mode = GetFieldValue(panel, "_mode");
            object count = GetFieldValue(panel, "_currentCount");
            // Applies only when _mode is boxed 0 and _currentCount is an int of zero or less.
            if (Equals(mode, 0) && count is int && (int)count <= 0)
            {
                return "，本次可用次数已用尽";
            }

            Component conditionObject = GetFieldValue(panel, "_conditionText") as Component;
            // The condition text is used only while its object is visible.
            string condition = conditionObject != null && IsVisible(conditionObject.gameObject)
                ? ReadTextObject(conditionObject) : string.Empty;
            return condition.Length > 0 ? "，修炼条件，" + condition : string.Empty;
        }

        /// <summary>
        /// Speaks the category through the Category formatter. It is used when the user enters or
        /// re-enters the category region.
        /// </summary>
        private void AnnounceCurrentCategory()
        {
            string text = _categoryIndex >= 0 && _categoryIndex < _categories.Count
                ? MartialTrainingText.Category(_categories[_categoryIndex].Label)
                : MartialTrainingText.Category(string.Empty);
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-category:" + _rootId + ":" + _categoryIndex + ":" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Speaks the bare label while moving up and down among categories. It uses the formatter
        /// only when there is no label.
        /// </summary>
        private void AnnounceCurrentCategoryName()
        {
            string label = _categoryIndex >= 0 && _categoryIndex < _categories.Count
                ? _categories[_categoryIndex].Label : string.Empty;
            if (label.Length == 0)
            {
                label = MartialTrainingText.Category(string.Empty);
            }
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-category:" + _rootId + ":" + _categoryIndex + ":" + DateTime.UtcNow.Ticks,
                label);
        }

        /// <summary>
        /// With includeCategory, the category and item are joined by a full-width comma: for
        /// example, category "A" and item "B" become "A，B". When one side is empty, only the other
        /// is spoken.
        /// </summary>
        private void AnnounceCurrentPanelItem(Component panel, bool includeCategory)
        {
            if (_items.Count == 0)
            {
                AnnounceEmptyCurrentCategory();
                return;
            }

            string itemText = _itemIndex >= 0 && _itemIndex < _items.Count ? _items[_itemIndex].Text : string.Empty;
            if (includeCategory)
            {
                string category = MartialTrainingText.Category(CurrentCategoryLabel());
                itemText = category.Length > 0 && itemText.Length > 0
                    ? category + "，" + itemText
                    : (category.Length > 0 ? category : itemText);
            }
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-item:" + _rootId + ":" + _categoryIndex + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks,
                itemText);
        }

        /// <summary>
        /// Speaks only the item text. An invalid index counts as an empty category.
        /// </summary>
        private void AnnounceCurrentItem()
        {
            if (_itemIndex < 0 || _itemIndex >= _items.Count)
            {
                AnnounceEmptyCurrentCategory();
                return;
            }

            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-item:" + _rootId + ":" + _categoryIndex + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks,
                _items[_itemIndex].Text);
        }

        /// <summary>
        /// The reason is appended only for unavailable buttons, so an available action is spoken
        /// with its label and state only.
        /// </summary>
        private void AnnounceLearnAction(Component panel)
        {
            Button button = GetCurrentLearnButton(panel);
            string label = GetLearnActionLabel(panel, button);
            bool available = IsButtonAvailable(button);
            string text = MartialTrainingText.Action(label, available);
            if (!available)
            {
                text += GetLearnUnavailableReason(panel);
            }
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-action:" + _rootId + ":" + _actionIndex + ":" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// Uses the current category label, which is empty when the index is out of range.
        /// </summary>
        private void AnnounceEmptyCurrentCategory()
        {
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-empty:" + _rootId + ":" + _categoryIndex + ":" + DateTime.UtcNow.Ticks,
                MartialTrainingText.EmptyList(CurrentCategoryLabel()));
        }

        /// <summary>
        /// Gathers the panel's text fields into one detail string. The name falls back to the
        /// selected item's name. Remaining points and maximum count are prefixed with their labels
        /// only when present. Availability always refers to the primary learn button.
        /// </summary>
        private string BuildDetail(Component panel)
        {
            string selectedName = _itemIndex >= 0 && _itemIndex < _items.Count ? _items[_itemIndex].Name : string.Empty;
            string name = ReadTextField(panel, "_nameText");
            if (name.Length == 0)
            {
                name = selectedName;
            }
            string remaining = ReadTextField(panel, "_currentPointText");
            string max = ReadTextField(panel, "_maxCountText");
            return MartialTrainingText.Detail(
                name,
                ReadTextField(panel, "_levelText"),
                ReadTextField(panel, "_pointText"),
                remaining.Length > 0 ? "剩余修炼点 " + remaining : string.Empty,
                max.Length > 0 ? "最大次数 " + max : string.Empty,
                ReadTextField(panel, "_nextLevelText"),
                ReadTextField(panel, "_conditionText"),
                ReadTextField(panel, "_descText"),
                IsButtonAvailable(GetFieldValue(panel, "_learnButton") as Button));
        }

        private string CurrentCategoryLabel()
        {
            if (_categoryIndex < 0 || _categoryIndex >= _categories.Count)
            {
                return string.Empty;
            }
            return _categories[_categoryIndex].Label;
        }

        /// <summary>
        /// Moves one step with clamping. A negative index counts as 0, and an empty list gives -1.
        /// For example, (2, +1, 3) gives 2, (0, -1, 3) gives 0, and (-1, +1, 3) gives 1.
        /// </summary>
        private static int ClampMove(int index, int direction, int count)
        {
            if (count <= 0)
            {
                return -1;
            }
            int current = index;
            if (current < 0)
            {
                current = 0;
            }
            current += direction;
            if (current < 0)
            {
                return 0;
            }
            if (current >= count)
            {
                return count - 1;
            }
            return current;
        }

        /// <summary>
        /// Returns null when _panels is missing, is not an array or does not reach the index.
        /// </summary>
        private static Component GetPanelByIndex(Component panel, int index)
        {
            Array panels = GetFieldValue(panel, "_panels") as Array;
            if (panels == null || index < 0 || index >= panels.Length)
            {
                return null;
            }
            return panels.GetValue(index) as Component;
        }

        /// <summary>
        /// Searches every toggle under the panel, including inactive ones, and skips those inside
        /// item panels. It returns the first toggle whose cleaned label contains the category
        /// label. When none matches, the loop has collected every non-item toggle, and the one at
        /// the category's position is used.
        /// </summary>
        private static Toggle FindCategoryToggle(Component panel, string label, int index)
        {
            if (panel == null || panel.gameObject == null)
            {
                return null;
            }

            List<Toggle> candidates = new List<Toggle>();
            Toggle[] toggles = panel.gameObject.GetComponentsInChildren<Toggle>(true);
            for (int i = 0; i < toggles.Length; i++)
            {
                Toggle toggle = toggles[i];
                if (toggle == null || toggle.gameObject == null)
                {
                    continue;
                }
                if (GetParentComponentByType(toggle.gameObject, "Mortal.Core.MartialItemPanel") != null)
                {
                    continue;
                }

                candidates.Add(toggle);
                string name = UiTextReader.GetLabelIncludingInactive(toggle.gameObject);
                if (AccessibleText.Clean(name).IndexOf(label, StringComparison.Ordinal) >= 0)
                {
                    return toggle;
                }
            }

            if (index < 0 || index >= candidates.Count)
            {
                return null;
            }
            return candidates[index];
        }

        /// <summary>
        /// A panel counts as visible only if its own object is visible and, when it has a
        /// _commonPanel field, that object is visible too.
        /// </summary>
        private static bool IsMartialPanelVisible(Component panel)
        {
            if (panel == null || panel.gameObject == null || !IsVisible(panel.gameObject))
            {
                return false;
            }
            Component commonPanel = GetFieldValue(panel, "_commonPanel") as Component;
            return commonPanel == null || IsVisible(commonPanel.gameObject);
        }

        /// <summary>
        /// A button is available only if it is active, interactable and visible, and neither a
        /// MenuToggleButton Active property nor a _active field reads false. A missing or non-bool
        /// value does not block availability.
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

        /// <summary>
        /// Works on every Selectable under the panel, including inactive ones. It writes only those
        /// that are not already None.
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
                if (selectables[i] == null) continue;
                Navigation nav = selectables[i].navigation;
                if (nav.mode != Navigation.Mode.None)
                {
                    nav.mode = Navigation.Mode.None;
                    selectables[i].navigation = nav;
                }
            }
        }

        /// <summary>
        /// With an EventSystem, sends a pointer click to the object's click handlers. Without one,
        /// it invokes Button.onClick directly, and does nothing when there is no Button.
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

        private string DescribeCategories()
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < _categories.Count; i++)
            {
                parts.Add(i + ":" + _categories[i].Label + " panel=" + ObjectName(_categories[i].Panel) +
                    " list=" + ObjectName(_categories[i].ListPanel) + " toggle=" + ObjectName(_categories[i].Toggle));
            }
            return string.Join(" | ", parts.ToArray());
        }

        /// <summary>
        /// Lists at most 24 items, to keep the diagnostic line short.
        /// </summary>
        private string DescribeItems()
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < _items.Count && i < 24; i++)
            {
                MartialItem item = _items[i];
                parts.Add(i + ":" + Preview(item.Text) + " target=" + ObjectName(item.Target));
            }
            return string.Join(" | ", parts.ToArray());
        }

        private static string RegionName(int region)
        {
            if (region == RegionCategories)
            {
                return "categories";
            }
            if (region == RegionAction)
            {
                return "action";
            }
            return "items";
        }

        /// <summary>
        /// Tries the active label, then the label including inactive children. A label equal to the
        /// GameObject's name is rejected, and the cleaned fallback is returned instead.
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
                    return label;
                }
            }
            return AccessibleText.Clean(fallback);
        }

        private static string ReadTextField(object instance, string fieldName)
        {
            return ReadTextObject(GetFieldValue(instance, fieldName));
        }

        /// <summary>
        /// If the field holds an array, returns the first non-empty text in it. Otherwise the field
        /// is read as a single text object.
        /// </summary>
        private static string ReadTextArrayField(object instance, string fieldName)
        {
            Array values = GetFieldValue(instance, fieldName) as Array;
            if (values == null)
            {
                return ReadTextField(instance, fieldName);
            }
            for (int i = 0; i < values.Length; i++)
            {
                string text = ReadTextObject(values.GetValue(i));
                if (text.Length > 0)
                {
                    return text;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads both legacy Text and TextMeshPro text, cleaned. Any other object, or null, gives
        /// an empty string.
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
        /// Matches the exact full type name among the components on this GameObject only.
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
        /// Searches in order: the object itself, its ancestors, then its descendants including
        /// inactive ones, returning the first match.
        /// </summary>
        private static Component FindRelatedComponentByType(GameObject gameObject, string fullTypeName)
        {
            Component direct = GetComponentByType(gameObject, fullTypeName);
            if (direct != null)
            {
                return direct;
            }
            Component parent = GetParentComponentByType(gameObject, fullTypeName);
            if (parent != null)
            {
                return parent;
            }
            if (gameObject == null)
            {
                return null;
            }
            Component[] components = gameObject.GetComponentsInChildren<Component>(true);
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
        /// GetComponentsInParent includes the object itself and inactive ancestors. The first
        /// matching component found is returned.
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
        /// Walks up the base types because GetField on a derived type does not return a base
        /// class's private fields. A null instance, a missing field or a failing read all give
        /// null.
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
        /// Same base-type walk as GetFieldValue, for properties. A throwing getter gives null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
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
        /// Only a boxed int is accepted. Any other type, or null, gives null.
        /// </summary>
        private static int? ReadIntProperty(object instance, string propertyName)
        {
            object value = GetPropertyValue(instance, propertyName);
            return value is int ? (int)value : (int?)null;
        }

        /// <summary>
        /// Invokes the first method with this name and exactly one parameter, searching the most
        /// derived type first. An exception during the call gives null.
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
                    if (method == null || method.Name != methodName) continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length != 1) continue;
                    try
                    {
                        return method.Invoke(instance, new object[] { argument });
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

        private static GameObject ResolveGameObject(object instance)
        {
            GameObject direct = instance as GameObject;
            if (direct != null)
            {
                return direct;
            }
            Component component = instance as Component;
            return component != null ? component.gameObject : null;
        }

        /// <summary>
        /// An object is visible only if it is active in the hierarchy and no active CanvasGroup on
        /// it or on an ancestor has an alpha of 0.01 or less.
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

        private static bool IsActiveInHierarchy(GameObject gameObject)
        {
            return gameObject != null && gameObject.activeInHierarchy;
        }

        /// <summary>
        /// True when the two transforms are equal or one is an ancestor of the other.
        /// </summary>
        private static bool AreRelated(Transform left, Transform right)
        {
            return left != null && right != null && (IsChildOf(left, right) || IsChildOf(right, left));
        }

        /// <summary>
        /// Walks up from the child, so a transform counts as its own child.
        /// </summary>
        private static bool IsChildOf(Transform child, Transform parent)
        {
            Transform cursor = child;
            while (cursor != null)
            {
                if (cursor == parent)
                {
                    return true;
                }
                cursor = cursor.parent;
            }
            return false;
        }

        /// <summary>
        /// Unity objects give their name plus instance ID. Other objects give their type name, and
        /// null gives "&lt;null&gt;".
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
            return value != null ? value.GetType().FullName : "<null>";
        }

        private static string Preview(string text)
        {
            string clean = AccessibleText.Clean(text);
            // Cleaned text is cut to 80 characters for log lines.
            return clean.Length <= 80 ? clean : clean.Substring(0, 80);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("MartialTrainingNavigator " + message);
        }

        /// <summary>
        /// One category entry, with its label cleaned once at construction.
        /// </summary>
        private struct CategoryItem
        {
            public readonly string Label;
            public readonly Component Panel;
            public readonly Component ListPanel;
            public readonly Toggle Toggle;

            public CategoryItem(string label, Component panel, Component listPanel, Toggle toggle)
            {
                Label = AccessibleText.Clean(label);
                Panel = panel;
                ListPanel = listPanel;
                Toggle = toggle;
            }
        }

        /// <summary>
        /// One list entry. Text is what gets announced, Name is the fallback name for BuildDetail,
        /// and Target is used for de-duplication and for matching the EventSystem selection.
        /// </summary>
        private struct MartialItem
        {
            public readonly string Text;
            public readonly string Name;
            public readonly Toggle Toggle;
            public readonly GameObject Target;

            public MartialItem(string text, string name, Toggle toggle, GameObject target)
            {
                Text = AccessibleText.Clean(text);
                Name = AccessibleText.Clean(name);
                Toggle = toggle;
                Target = target;
            }
        }
    }
}
