/*
 * Provides keyboard navigation and spoken announcements for the game's martial training panel,
 * reading the panel's private fields through reflection. Each frame, Tick looks for a visible
 * panel. When it finds a new panel instance, it turns off Unity's own selection navigation,
 * rebuilds the category and item lists, and announces the current item; on later frames it polls
 * for the outcome of a pending learn click. Left and right arrows move between three regions
 * (categories, items, learn action), up and down move within a region, and Space or Enter
 * activates. All navigation state lives in the two lists and their indices, and Reset clears it
 * when the panel is no longer visible.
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
    internal sealed class MartialTrainingNavigator
    {
        /// <summary>
        /// Region codes run left to right in this order, so MoveRegion steps from 0 to 1 to 2 and
        /// back; items (1) is the starting region after attach and reset.
        /// </summary>
        private const int RegionCategories = 0;
        private const int RegionItems = 1;
        private const int RegionAction = 2;

        /// <summary>
        /// Rebuilt by RefreshCategories on attach; entries whose list field is missing are skipped,
        /// so the list can hold fewer than five categories.
        /// </summary>
        private readonly List<CategoryItem> _categories = new List<CategoryItem>();
        /// <summary>
        /// Items of the category at _categoryIndex only; RefreshItems replaces the contents
        /// whenever the category is activated or a learn result is polled.
        /// </summary>
        private readonly List<MartialItem> _items = new List<MartialItem>();
        /// <summary>
        /// Instance ID of the attached panel GameObject; zero means nothing is attached, and a
        /// changed ID in Tick triggers a full re-attach.
        /// </summary>
        private int _rootId;
        private int _categoryIndex;
        /// <summary>
        /// -1 means no item is current; RefreshItems clamps it to Count - 1, which is also -1 when
        /// the list is empty.
        /// </summary>
        private int _itemIndex = -1;
        private int _region = RegionItems;
        /// <summary>
        /// The pending learn fields are set by SubmitLearn and cleared by CheckPendingLearnResult,
        /// either when the detail text changes or when the five-second deadline in
        /// _pendingLearnUntilTicks passes.
        /// </summary>
        private bool _pendingLearnResult;
        private long _pendingLearnUntilTicks;
        private long _nextPendingProbeTicks;
        /// <summary>
        /// Tick count of the last throttled log line; LogThrottled writes at most once per second.
        /// </summary>
        private long _lastDiagnosticTicks;
        /// <summary>
        /// Snapshot of the detail text taken before learning, so the poller can tell when the panel
        /// has changed.
        /// </summary>
        private string _lastDetail = string.Empty;

        public bool IsActive
        {
            get { return _rootId != 0; }
        }

        /// <summary>
        /// Accepts a GameObject or a Component, resolves it to its GameObject, and reports true
        /// only when an ancestor (or the object itself) is a MartialPanel that is currently
        /// visible. Any other input yields false.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            GameObject gameObject = ResolveGameObject(instance);
            if (gameObject == null)
            {
                return false;
            }

            Component panel = GetParentComponentByType(gameObject, "Mortal.Core.MartialPanel");
            return panel != null && IsMartialPanelVisible(panel);
        }

        /// <summary>
        /// Returns false after resetting when no visible panel exists. Otherwise it returns true on
        /// every path, whether or not a key was handled this frame.
        /// </summary>
        public bool Tick()
        {
            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.MartialPanel");
            if (panel == null || !IsMartialPanelVisible(panel))
            {
                Reset();
                return false;
            }

            // The attach steps depend on their order: FindCurrentCategoryIndex is bounded by the
            // freshly built _categories, RefreshItems reads the list panel at _categoryIndex, and
            // FindCurrentItemIndex matches against the new _items.
            int id = panel.gameObject.GetInstanceID();
            if (id != _rootId)
            {
                _rootId = id;
                _region = RegionItems;
                // Arrow keys would otherwise also drive Unity's built-in Selectable navigation,
                // and that focus would compete with the indices kept here.
                DisableNativeNavigation(panel);
                RefreshCategories(panel);
                _categoryIndex = FindCurrentCategoryIndex(panel);
                RefreshItems(panel);
                _itemIndex = FindCurrentItemIndex();
                // If the EventSystem selection is not one of the items, the first item becomes
                // current so that there is always something to announce.
                if (_itemIndex < 0 && _items.Count > 0)
                {
                    _itemIndex = 0;
                }
                SelectCurrentItem();
                // Seeds the detail snapshot, so a later learn comparison starts from what the
                // panel showed at attach time.
                _lastDetail = BuildDetail(panel);
                Log("Attach root=" + ObjectName(panel)
                    + " categories=" + DescribeCategories()
                    + " categoryIndex=" + _categoryIndex
                    + " region=" + RegionName(_region)
                    + " items=" + _items.Count
                    + " itemIndex=" + _itemIndex
                    + " itemCandidates=" + DescribeItems());
                AnnounceCurrentPanelItem(panel, true);
            }
            else
            {
                // Learn results are only polled on frames after attach; the attach frame is spent
                // announcing the panel.
                CheckPendingLearnResult(panel);
            }
            LogThrottled("Tick root=" + ObjectName(panel)
                + " region=" + RegionName(_region)
                + " categoryIndex=" + _categoryIndex
                + " category=" + CurrentCategoryLabel()
                + " items=" + _items.Count
                + " itemIndex=" + _itemIndex
                + " pendingLearn=" + _pendingLearnResult
                + " selected=" + CurrentSelectedObjectName());

            // At most one key is handled per frame: the first match in the order left, right, up,
            // down, submit returns immediately.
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
                Log("Key UpArrow region=" + RegionName(_region) + " categoryIndex=" + _categoryIndex + " itemIndex=" + _itemIndex);
                MoveVertical(panel, -1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Log("Key DownArrow region=" + RegionName(_region) + " categoryIndex=" + _categoryIndex + " itemIndex=" + _itemIndex);
                MoveVertical(panel, 1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Log("Key Submit region=" + RegionName(_region) + " categoryIndex=" + _categoryIndex + " itemIndex=" + _itemIndex);
                SubmitCurrent(panel);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Restores every field to its initializer value; the log line is written only when a panel
        /// was actually attached, so repeated calls while idle stay silent.
        /// </summary>
        public void Reset()
        {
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
            _pendingLearnResult = false;
            _pendingLearnUntilTicks = 0;
            _nextPendingProbeTicks = 0;
            _lastDiagnosticTicks = 0;
            _lastDetail = string.Empty;
        }

        /// <summary>
        /// Left moves items to categories and action to items; right moves categories to items and
        /// items to action. At either edge the region stays the same and its current element is
        /// announced again. For example, right from action only repeats the learn-button
        /// announcement.
        /// </summary>
        private void MoveRegion(Component panel, int direction)
        {
            if (direction < 0)
            {
                if (_region == RegionItems)
                {
                    _region = RegionCategories;
                    SelectCurrentCategory();
                    AnnounceCurrentCategory();
                    return;
                }

                if (_region == RegionAction)
                {
                    _region = RegionItems;
                    SelectCurrentItem();
                    AnnounceCurrentPanelItem(panel, false);
                    return;
                }

                AnnounceCurrentCategory();
                return;
            }

            if (_region == RegionCategories)
            {
                _region = RegionItems;
                SelectCurrentItem();
                AnnounceCurrentPanelItem(panel, false);
                return;
            }

            if (_region == RegionItems)
            {
                _region = RegionAction;
                SelectLearnButton(panel);
                AnnounceLearnAction(panel);
                return;
            }

            AnnounceLearnAction(panel);
        }

        /// <summary>
        /// In the categories region, up and down only move focus and speak the bare label; the list
        /// shown on screen does not change until Submit calls ActivateCurrentCategory. The action
        /// region has one element, so vertical keys just repeat it.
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

                int oldIndex = _categoryIndex;
                _categoryIndex = ClampMove(_categoryIndex, direction, _categories.Count);
                if (oldIndex == _categoryIndex)
                {
                    Log("Move category clamped index=" + _categoryIndex + " direction=" + direction + " count=" + _categories.Count);
                }
                SelectCurrentCategory();
                AnnounceCurrentCategoryName();
                return;
            }

            if (_region == RegionAction)
            {
                Log("Move action clamped single action direction=" + direction);
                AnnounceLearnAction(panel);
                return;
            }

            if (_items.Count == 0)
            {
                AnnounceEmptyCurrentCategory();
                return;
            }

            int itemOldIndex = _itemIndex;
            // Selecting the item's toggle happens before the announcement, so the game can switch
            // its detail view to that item.
            _itemIndex = ClampMove(_itemIndex, direction, _items.Count);
            SelectCurrentItem();
            if (itemOldIndex == _itemIndex)
            {
                Log("Move item clamped index=" + _itemIndex + " direction=" + direction + " count=" + _items.Count);
            }
            AnnounceCurrentItem();
        }

        /// <summary>
        /// Submit dispatches by region. On an item, it reads the panel's detail view aloud and
        /// falls back to the item's own list text when the panel fields are empty.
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

            // Selecting again turns the toggle on before BuildDetail reads the panel's text
            // fields.
            SelectCurrentItem();
            string detail = BuildDetail(panel);
            if (detail.Length == 0 && _itemIndex >= 0 && _itemIndex < _items.Count)
            {
                detail = _items[_itemIndex].Text;
            }
            Log("Submit item index=" + _itemIndex + " detail=" + Preview(detail));
            // The key ends with the current tick count, so every press produces a distinct key,
            // even for the same item.
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-detail:" + _rootId + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks,
                detail);
        }

        /// <summary>
        /// Makes the focused category the shown one, then re-enters the items region with a freshly
        /// built list. The announcement includes the category label so the switch is audible.
        /// </summary>
        private void ActivateCurrentCategory(Component panel)
        {
            if (_categoryIndex < 0 || _categoryIndex >= _categories.Count)
            {
                AnnounceEmptyCurrentCategory();
                return;
            }

            SetCategoryIndex(panel, _categoryIndex);
            _region = RegionItems;
            RefreshItems(panel);
            // The game's previous selection is kept if it belongs to the new list; otherwise the
            // first item is used.
            _itemIndex = FindCurrentItemIndex();
            if (_itemIndex < 0 && _items.Count > 0)
            {
                _itemIndex = 0;
            }
            SelectCurrentItem();
            Log("Activate category index=" + _categoryIndex
                + " label=" + CurrentCategoryLabel()
                + " items=" + _items.Count
                + " itemIndex=" + _itemIndex
                + " candidates=" + DescribeItems());
            AnnounceCurrentPanelItem(panel, true);
        }

        /// <summary>
        /// When the learn button is unavailable, only its state is spoken. Otherwise the detail is
        /// snapshotted, polling is armed, a pointer click is sent to the button, and the action is
        /// announced as available.
        /// </summary>
        private void SubmitLearn(Component panel)
        {
            Button button = GetFieldValue(panel, "_learnButton") as Button;
            string label = ReadButtonLabel(button, "修炼");
            bool available = IsButtonAvailable(button);
            if (!available)
            {
                Log("Submit learn unavailable label=" + label + " detail=" + Preview(BuildDetail(panel)));
                AnnounceLearnAction(panel);
                return;
            }

            _lastDetail = BuildDetail(panel);
            _pendingLearnResult = true;
            // TicksPerSecond is 10,000,000, so the deadline lies 50,000,000 ticks (five seconds)
            // ahead; a zero next-probe time makes the very next Tick probe at once.
            _pendingLearnUntilTicks = DateTime.UtcNow.Ticks + (TimeSpan.TicksPerSecond * 5);
            _nextPendingProbeTicks = 0;
            Log("Submit learn button=" + ObjectName(button) + " before=" + Preview(_lastDetail));
            InvokePointerClick(button.gameObject);
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-learn:" + _rootId + ":" + DateTime.UtcNow.Ticks,
                MartialTrainingText.Action(label, true));
        }

        /// <summary>
        /// Probes at most every quarter second (2,500,000 ticks) while a learn is pending. A
        /// non-empty detail that differs from the snapshot is announced as the result. After the
        /// deadline, whatever non-empty detail exists is announced even if it is unchanged, and
        /// polling stops either way.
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
            _nextPendingProbeTicks = now + (TimeSpan.TicksPerSecond / 4);

            // Rebuilding the items lets list texts, such as levels, reflect the panel after the
            // learn.
            RefreshItems(panel);
            string detail = BuildDetail(panel);
            if (detail.Length > 0 && detail != _lastDetail)
            {
                _pendingLearnResult = false;
                _lastDetail = detail;
                Log("Learn result changed detail=" + Preview(detail));
                AccessibilityRuntime.AnnounceReadOnly(
                    "martial-training-result:" + _rootId + ":" + DateTime.UtcNow.Ticks,
                    MartialTrainingText.Result(detail));
                return;
            }

            if (now > _pendingLearnUntilTicks)
            {
                _pendingLearnResult = false;
                Log("Learn result timeout detail=" + Preview(detail));
                if (detail.Length > 0)
                {
                    AccessibilityRuntime.AnnounceReadOnly(
                        "martial-training-result-timeout:" + _rootId + ":" + DateTime.UtcNow.Ticks,
                        MartialTrainingText.Result(detail));
                }
            }
        }

        /// <summary>
        /// Builds categories from five fixed list-panel fields, each with its fixed panel index,
        /// then clamps _categoryIndex into range. With no categories at all, the index ends at -1.
        /// </summary>
        private void RefreshCategories(Component panel)
        {
            _categories.Clear();
            AddCategory(panel, "刀剑", "_panelSword", 0);
            AddCategory(panel, "拳掌", "_panelFist", 1);
            AddCategory(panel, "内功", "_panelInternal", 2);
            AddCategory(panel, "暗器", "_panelWeapon", 3);
            AddCategory(panel, "其他", "_panelEtc", 4);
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
        /// Only the list panel is required. The shown panel comes from the _panels array by fixed
        /// index and may be null, and the toggle is found by label or position and may also be
        /// null.
        /// </summary>
        private void AddCategory(Component panel, string label, string listFieldName, int index)
        {
            Component listPanel = GetFieldValue(panel, listFieldName) as Component;
            if (listPanel == null || listPanel.gameObject == null)
            {
                Log("Category missing list field=" + listFieldName + " label=" + label);
                return;
            }

            Component category = GetPanelByIndex(panel, index);
            Toggle toggle = FindCategoryToggle(panel, label, index);
            _categories.Add(new CategoryItem(label, category, listPanel, toggle));
        }

        /// <summary>
        /// The list panel's "_list" field of toggles is the primary source, skipping inactive ones.
        /// When it yields nothing, active MartialItemPanel components under the list panel are
        /// scanned instead. The index is only clamped downward here; callers raise -1 to 0
        /// themselves.
        /// </summary>
        private void RefreshItems(Component panel)
        {
            _items.Clear();
            if (_categoryIndex < 0 || _categoryIndex >= _categories.Count)
            {
                return;
            }

            Component listPanel = _categories[_categoryIndex].ListPanel;
            IList toggles = GetFieldValue(listPanel, "_list") as IList;
            if (toggles != null)
            {
                for (int i = 0; i < toggles.Count; i++)
                {
                    Toggle toggle = toggles[i] as Toggle;
                    if (toggle == null || toggle.gameObject == null || !IsActiveInHierarchy(toggle.gameObject))
                    {
                        continue;
                    }

                    Component itemPanel = FindRelatedComponentByType(toggle.gameObject, "Mortal.Core.MartialItemPanel");
                    AddItem(toggle, itemPanel);
                }
            }

            if (_items.Count == 0 && listPanel != null && listPanel.gameObject != null)
            {
                // Passing false limits the scan to active components.
                Component[] components = listPanel.gameObject.GetComponentsInChildren<Component>(false);
                for (int i = 0; i < components.Length; i++)
                {
                    Component itemPanel = components[i];
                    Type type = itemPanel != null ? itemPanel.GetType() : null;
                    if (type == null || type.FullName != "Mortal.Core.MartialItemPanel" || !IsActiveInHierarchy(itemPanel.gameObject))
                    {
                        continue;
                    }
                    // A toggle on the panel's own object is preferred, then one on an ancestor; a
                    // null toggle is allowed, and the panel's object then becomes the target.
                    Toggle toggle = itemPanel.GetComponent<Toggle>() ?? itemPanel.GetComponentInParent<Toggle>();
                    AddItem(toggle, itemPanel);
                }
            }

            if (_itemIndex >= _items.Count)
            {
                _itemIndex = _items.Count - 1;
            }
        }

        /// <summary>
        /// The target is the toggle's object, otherwise the item panel's object, and a target
        /// already in the list is ignored, so both scans in RefreshItems can run without
        /// duplicates. Entries whose composed text is empty or equals the raw GameObject name are
        /// dropped.
        /// </summary>
        private void AddItem(Toggle toggle, Component itemPanel)
        {
            GameObject target = toggle != null ? toggle.gameObject : itemPanel != null ? itemPanel.gameObject : null;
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

            // The item panel's name field may hold several text components; the first non-empty
            // one wins, and the generic UI label of the target is used when none does.
            string name = itemPanel != null ? ReadTextArrayField(itemPanel, "_nameText") : string.Empty;
            if (name.Length == 0)
            {
                name = UiTextReader.GetLabel(target);
            }
            string level = itemPanel != null ? ReadTextArrayField(itemPanel, "_levelText") : string.Empty;
            string text = MartialTrainingText.Item(name, level);
            if (text.Length == 0 || text == target.name)
            {
                return;
            }

            _items.Add(new MartialItem(text, name, toggle, target));
        }

        /// <summary>
        /// Calls Show(bool) by reflection on every entry of the panel's _panels array, passing true
        /// only at index. It then sets each category toggle on or off to match and gives focus to
        /// the chosen toggle.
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
                bool shouldOn = i == index;
                if (toggle.isOn != shouldOn)
                {
                    toggle.isOn = shouldOn;
                }
                if (shouldOn)
                {
                    toggle.Select();
                }
            }

            _categoryIndex = index;
        }

        /// <summary>
        /// Looks first for the first visible entry in _panels (bounded by the category count), then
        /// for the first category toggle that is on. It falls back to 0, or to -1 when there are no
        /// categories.
        /// </summary>
        private int FindCurrentCategoryIndex(Component panel)
        {
            Array panels = GetFieldValue(panel, "_panels") as Array;
            if (panels != null)
            {
                for (int i = 0; i < panels.Length && i < _categories.Count; i++)
                {
                    GameObject gameObject = ResolveGameObject(panels.GetValue(i));
                    if (gameObject != null && IsVisible(gameObject))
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
        /// Matches the EventSystem's current selection against item targets in either direction of
        /// ancestry, so a selected child of an item, or a parent of it, both count; returns -1 when
        /// nothing is selected or nothing matches.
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
                GameObject target = _items[i].Target;
                if (target != null && AreRelated(selected.transform, target.transform))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gives focus to the category toggle only, without turning it on; switching the shown list
        /// is left to ActivateCurrentCategory.
        /// </summary>
        private void SelectCurrentCategory()
        {
            if (_categoryIndex < 0 || _categoryIndex >= _categories.Count)
            {
                return;
            }

            Toggle toggle = _categories[_categoryIndex].Toggle;
            if (toggle != null && toggle.gameObject != null && toggle.IsActive())
            {
                toggle.Select();
            }
        }

        /// <summary>
        /// Prefers the item's toggle: it is turned on if needed and then given focus. Without an
        /// active toggle, any Selectable on the target receives focus instead.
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
            Button button = GetFieldValue(panel, "_learnButton") as Button;
            if (button != null && button.gameObject != null && button.IsActive())
            {
                button.Select();
            }
        }

        /// <summary>
        /// Speaks the label in the full category format from MartialTrainingText, or that format
        /// with an empty label when the index is out of range.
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
        /// Used for up and down in the categories region, where only the bare label is spoken; the
        /// formatted empty text stands in when there is no label.
        /// </summary>
        private void AnnounceCurrentCategoryName()
        {
            string label = _categoryIndex >= 0 && _categoryIndex < _categories.Count ? _categories[_categoryIndex].Label : string.Empty;
            if (label.Length == 0)
            {
                label = MartialTrainingText.Category(string.Empty);
            }
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-category:" + _rootId + ":" + _categoryIndex + ":" + DateTime.UtcNow.Ticks,
                label);
        }

        /// <summary>
        /// With includeCategory, the formatted category and the item text are joined with a
        /// full-width comma, for example category "A" and item "B" give "A，B". If either part is
        /// empty, the other is spoken alone.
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
                itemText = category.Length > 0 && itemText.Length > 0 ? category + "，" + itemText : category.Length > 0 ? category : itemText;
            }
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-item:" + _rootId + ":" + _categoryIndex + ":" + _itemIndex + ":" + DateTime.UtcNow.Ticks,
                itemText);
        }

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
        /// Reads the learn button's label, falling back to a fixed default, and speaks it together
        /// with whether the button can currently be pressed.
        /// </summary>
        private void AnnounceLearnAction(Component panel)
        {
            Button button = GetFieldValue(panel, "_learnButton") as Button;
            string label = ReadButtonLabel(button, "修炼");
            bool available = IsButtonAvailable(button);
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-action:" + _rootId + ":" + DateTime.UtcNow.Ticks,
                MartialTrainingText.Action(label, available));
        }

        private void AnnounceEmptyCurrentCategory()
        {
            AccessibilityRuntime.AnnounceReadOnly(
                "martial-training-empty:" + _rootId + ":" + _categoryIndex + ":" + DateTime.UtcNow.Ticks,
                MartialTrainingText.EmptyList(CurrentCategoryLabel()));
        }

        /// <summary>
        /// Composes the spoken detail from the panel's detail text fields. The name falls back to
        /// the current item's name, and the remaining-points and maximum-count values get fixed
        /// prefixes only when present. Button availability is passed last so the formatter can
        /// mention it.
        /// </summary>
        private string BuildDetail(Component panel)
        {
            string selectedName = _itemIndex >= 0 && _itemIndex < _items.Count ? _items[_itemIndex].Name : string.Empty;
            string name = ReadTextField(panel, "_nameText");
            if (name.Length == 0)
            {
                name = selectedName;
            }
            string currentPoint = ReadTextField(panel, "_currentPointText");
            string maxCount = ReadTextField(panel, "_maxCountText");
            return MartialTrainingText.Detail(
                name,
                ReadTextField(panel, "_levelText"),
                ReadTextField(panel, "_pointText"),
                currentPoint.Length > 0 ? "剩余修炼点 " + currentPoint : string.Empty,
                maxCount.Length > 0 ? "最大次数 " + maxCount : string.Empty,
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
        /// Clamps a one-step move into 0..count-1 and returns -1 for an empty list. For example,
        /// with count 3: index 2 moving +1 gives 3, which clamps to 2, and index 0 moving -1 gives
        /// -1, which clamps to 0.
        /// </summary>
        private static int ClampMove(int index, int direction, int count)
        {
            if (count <= 0)
            {
                return -1;
            }

            int result = index;
            if (result < 0)
            {
                result = 0;
            }
            result += direction;
            if (result < 0)
            {
                return 0;
            }
            if (result >= count)
            {
                return count - 1;
            }
            return result;
        }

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
        /// Scans toggles under the panel, including inactive ones, and skips any that sit inside an
        /// item panel. The first toggle whose cleaned label contains the category label is
        /// returned. When no label matches, every candidate has been collected, and the one at the
        /// fixed category index is used if it exists.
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
                if (toggle == null || toggle.gameObject == null || GetParentComponentByType(toggle.gameObject, "Mortal.Core.MartialItemPanel") != null)
                {
                    continue;
                }
                candidates.Add(toggle);
                string toggleLabel = UiTextReader.GetLabelIncludingInactive(toggle.gameObject);
                if (AccessibleText.Clean(toggleLabel).IndexOf(label, StringComparison.Ordinal) >= 0)
                {
                    return toggle;
                }
            }

            if (index >= 0 && index < candidates.Count)
            {
                return candidates[index];
            }
            return null;
        }

        /// <summary>
        /// The panel must be active and not faded out. Its _commonPanel, when that field resolves
        /// to a component, must be visible as well.
        /// </summary>
        private static bool IsMartialPanelVisible(Component panel)
        {
            if (panel == null || panel.gameObject == null || !IsVisible(panel.gameObject))
            {
                return false;
            }

            Component common = GetFieldValue(panel, "_commonPanel") as Component;
            return common == null || IsVisible(common.gameObject);
        }

        /// <summary>
        /// The button must be active, interactable and visible. A MenuToggleButton on the same
        /// object can still veto it through its Active property or its _active field. When that
        /// component is absent, both lookups return null, the value is not a bool, and the button
        /// counts as available.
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
        /// Includes inactive selectables, so controls that appear later are covered too. Navigation
        /// is a struct, so the copy must be modified and assigned back for the change to take
        /// effect.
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
        /// With an EventSystem present, a synthetic pointer click goes through ExecuteEvents to the
        /// object's click handlers, and onClick is not invoked separately. Without an EventSystem,
        /// the Button's onClick is invoked directly.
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
                parts.Add(i + ":" + _categories[i].Label + " panel=" + ObjectName(_categories[i].Panel) + " list=" + ObjectName(_categories[i].ListPanel) + " toggle=" + ObjectName(_categories[i].Toggle));
            }
            return string.Join(" | ", parts.ToArray());
        }

        /// <summary>
        /// Logs at most the first 24 items, each as index, text preview and target name.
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
            if (region == RegionCategories) return "categories";
            if (region == RegionAction) return "action";
            return "items";
        }

        /// <summary>
        /// A zeroed _lastDiagnosticTicks, as after Reset, lets the first message through
        /// immediately.
        /// </summary>
        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < TimeSpan.TicksPerSecond)
            {
                return;
            }
            _lastDiagnosticTicks = now;
            Log(message);
        }

        /// <summary>
        /// Tries the active-only label first, then the label including inactive children. A label
        /// identical to the GameObject's name is rejected, and the cleaned fallback is returned
        /// instead.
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
        /// A field that is not an array is read as a single text object. For an array, the first
        /// element with non-empty text is used, and an empty or all-blank array gives an empty
        /// string.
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
                string value = ReadTextObject(values.GetValue(i));
                if (value.Length > 0)
                {
                    return value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Handles both legacy UI Text and TextMeshPro text; any other value, including null, reads
        /// as empty.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            Text text = value as Text;
            if (text != null)
            {
                return AccessibleText.Clean(text.text);
            }
            TMP_Text tmp = value as TMP_Text;
            return tmp != null ? AccessibleText.Clean(tmp.text) : string.Empty;
        }

        /// <summary>
        /// Matches by full type name instead of by type, so it works without a compile-time
        /// reference to the game's classes.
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
        /// Searches the object itself first, then its ancestors, then its descendants including
        /// inactive ones, and returns the first match found.
        /// </summary>
        private static Component FindRelatedComponentByType(GameObject gameObject, string fullTypeName)
        {
            Component local = GetComponentByType(gameObject, fullTypeName);
            if (local != null)
            {
                return local;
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

            Component[] children = gameObject.GetComponentsInChildren<Component>(true);
            for (int i = 0; i < children.Length; i++)
            {
                Type type = children[i] != null ? children[i].GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return children[i];
                }
            }
            return null;
        }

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
        /// fields declared in a base class. A null instance, a missing field or a throwing getter
        /// all yield null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    try { return field.GetValue(instance); } catch { return null; }
                }
            }
            return null;
        }

        /// <summary>
        /// Same base-type walk as GetFieldValue, applied to properties; failures return null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null)
                {
                    try { return property.GetValue(instance, null); } catch { return null; }
                }
            }
            return null;
        }

        /// <summary>
        /// Invokes the first method with the given name that takes exactly one parameter, found
        /// from the most derived type upward. Exceptions are swallowed and null is returned.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, object argument)
        {
            for (Type type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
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
                        try { return method.Invoke(instance, new object[] { argument }); } catch { return null; }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts either a GameObject or a Component; anything else, including null, gives null.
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
        /// Visible means active in the hierarchy with no active CanvasGroup on the object or an
        /// ancestor faded to alpha 0.01 or below. For example, a parent group at alpha 0 hides the
        /// object even though it is active.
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

        private static bool IsActiveInHierarchy(GameObject gameObject)
        {
            return gameObject != null && gameObject.activeInHierarchy;
        }

        /// <summary>
        /// True when either transform is the other or an ancestor of it.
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
        /// Names the EventSystem's current selection for logs, or "&lt;null&gt;" when nothing is
        /// selected or no EventSystem exists.
        /// </summary>
        private static string CurrentSelectedObjectName()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            return ObjectName(selected);
        }

        /// <summary>
        /// Formats values for diagnostics: Unity objects as name plus instance ID, other values by
        /// type name, and null as "&lt;null&gt;".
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

        /// <summary>
        /// Cleans the text and then cuts it to at most 80 characters for log lines.
        /// </summary>
        private static string Preview(string text)
        {
            string safe = AccessibleText.Clean(text);
            return safe.Length > 80 ? safe.Substring(0, 80) : safe;
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("MartialTrainingNavigator " + message);
        }

        /// <summary>
        /// Label is stored cleaned. ListPanel is always non-null when an entry is created, while
        /// Panel and Toggle may be null.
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
        /// Text is what gets spoken in the list, Name is BuildDetail's fallback name, and Target is
        /// the GameObject used for deduplication and for matching the EventSystem selection.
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
