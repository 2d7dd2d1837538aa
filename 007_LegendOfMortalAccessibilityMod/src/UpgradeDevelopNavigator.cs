/*
 * Gives screen-reader users keyboard control of the game's develop panel. Each Tick finds the
 * visible panel by its type name and rebuilds a list of entries from its private fields through
 * reflection. It turns Up/Down into selection moves, Space/Enter into a detail announcement, and F
 * into the develop action. When a different panel instance appears, the navigator attaches to it,
 * switches off the panel's own Selectable navigation, picks the entry that already has EventSystem
 * focus, and announces it. After a develop action it polls every 250 ms, for up to five seconds,
 * until the panel's result text changes. All state sits in instance fields that Reset clears once
 * the panel is gone.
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
    internal sealed class UpgradeDevelopNavigator
    {
        /// <summary>
        /// Retry and poll spacing: 250 ms × 10,000 DateTime ticks per millisecond = 2,500,000
        /// ticks.
        /// </summary>
        private const int DeferredRefreshIntervalMs = 250;
        /// <summary>
        /// Entries in panel order, rebuilt by Refresh; _index points into this list and is -1 when
        /// nothing is chosen.
        /// </summary>
        private readonly List<Item> _items = new List<Item>();
        /// <summary>
        /// Instance ID of the attached panel's GameObject; 0 means detached, which is what IsActive
        /// reports.
        /// </summary>
        private int _rootId;
        private int _index = -1;
        /// <summary>
        /// True from a successful develop invocation until a changed result is heard or the
        /// deadline passes.
        /// </summary>
        private bool _pendingDevelopResult;
        /// <summary>
        /// Result text snapshot taken before the develop action; a different non-empty value later
        /// shows the action took effect.
        /// </summary>
        private string _lastDevelopResult = string.Empty;
        /// <summary>
        /// UTC tick deadline after which a pending develop result stops being awaited.
        /// </summary>
        private long _pendingDevelopUntilTicks;
        /// <summary>
        /// Earliest tick for the next pending-result poll; 0 makes the next Tick poll at once.
        /// </summary>
        private long _nextDevelopProbeTicks;
        /// <summary>
        /// Earliest tick for the next rebuild of an empty list; 0 means rebuild on the next check.
        /// </summary>
        private long _nextListRefreshTicks;
        /// <summary>
        /// Time of the last throttled diagnostic, so LogThrottled writes at most one per second.
        /// </summary>
        private long _lastDiagnosticTicks;

        public bool IsActive
        {
            get { return _rootId != 0; }
        }

        /// <summary>
        /// Accepts a GameObject or Component and answers true only when it sits on or under a
        /// DevelopPanel that IsDevelopPanelVisible accepts; any other object type gives false.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            GameObject gameObject = ResolveGameObject(instance);
            if (gameObject == null)
            {
                return false;
            }

            Component panel = GetParentComponentByType(gameObject, "Mortal.Core.DevelopPanel");
            if (panel == null || !IsDevelopPanelVisible(panel))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Per-frame entry point. Returns false only after a Reset caused by no visible panel;
        /// otherwise true on every frame, key pressed or not. The order is attach or refresh, then
        /// advance any pending develop result, then read keys, so keys always act on the freshest
        /// list.
        /// </summary>
        public bool Tick()
        {
            Component panel = StoryHudReader.FindFirstActiveComponent("Mortal.Core.DevelopPanel");
            if (panel == null || !IsDevelopPanelVisible(panel))
            {
                Reset();
                return false;
            }

            // Comparing instance IDs catches both the first attach and a switch to a new panel
            // object; the same panel on later frames skips the rebuild.
            int panelId = panel.gameObject.GetInstanceID();
            if (panelId != _rootId)
            {
                // Native navigation is switched off before selecting, so Unity's own arrow
                // handling cannot move focus alongside Move.
                DisableNativeNavigation(panel);
                Refresh(panel);
                // The first deferred retry is set 250 ms out, so an empty list seen at attach is
                // not rebuilt on the very next frame.
                _nextListRefreshTicks = DateTime.UtcNow.Ticks + DeferredRefreshIntervalMs * (long)10000;
                _rootId = panelId;
                // The entry that already has EventSystem focus wins; otherwise the first entry,
                // and -1 stays only when the list is empty.
                _index = FindCurrentItemIndex();
                if (_index < 0 && _items.Count > 0)
                {
                    _index = 0;
                }

                SelectCurrent();
                Log("Attach root=" + ObjectName(panel) + " items=" + _items.Count + " index=" + _index + " candidates=" + DescribeItems());
                // An empty list produces no speech here; the block below announces once entries
                // show up later.
                if (_items.Count > 0)
                {
                    AnnounceCurrent();
                }
                else
                {
                    Log("Attach empty list; suppress initial empty announcement");
                }
            }
            else
            {
                RefreshEmptyListIfDue(panel);
            }

            // Catches a list that filled in after attach through the deferred refresh: the first
            // frame entries exist with no index chosen selects and announces the first one.
            if (_index < 0 && _items.Count > 0)
            {
                _index = 0;
                SelectCurrent();
                Log("List populated after attach items=" + _items.Count + " index=" + _index + " candidates=" + DescribeItems());
                AnnounceCurrent();
            }

            CheckPendingDevelopResult(panel);
            LogThrottled("Tick root=" + ObjectName(panel) + " items=" + _items.Count + " index=" + _index + " pendingDevelop=" + _pendingDevelopResult + " selected=" + CurrentSelectedObjectName() + " candidates=" + DescribeItems());

            // At most one key is handled per frame; the early returns give Up priority over Down,
            // submit and F.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Log("Key UpArrow index=" + _index + " items=" + _items.Count);
                Move(-1);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Log("Key DownArrow index=" + _index + " items=" + _items.Count);
                Move(1);
                return true;
            }

            // These keys only speak the current entry's detail; F alone starts the develop action.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Log("Key Submit index=" + _index + " items=" + _items.Count);
                SubmitCurrent(panel);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.F))
            {
                Log("Key F develop index=" + _index + " items=" + _items.Count);
                SubmitDevelop(panel);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Clears every field, so the next Tick that sees a visible panel attaches from scratch;
        /// the log line is written only if something was attached.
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
            _pendingDevelopResult = false;
            _pendingDevelopUntilTicks = 0;
            _nextDevelopProbeTicks = 0;
            _nextListRefreshTicks = 0;
            _lastDevelopResult = string.Empty;
            _lastDiagnosticTicks = 0;
        }

        /// <summary>
        /// While attached with an empty list, rebuilds at most every 250 ms. It stops once entries
        /// exist or while a develop result is pending, because CheckPendingDevelopResult rebuilds
        /// then.
        /// </summary>
        private void RefreshEmptyListIfDue(Component panel)
        {
            if (_items.Count > 0 || _pendingDevelopResult)
            {
                return;
            }

            long ticks = DateTime.UtcNow.Ticks;
            if (_nextListRefreshTicks != 0 && ticks < _nextListRefreshTicks)
            {
                return;
            }

            _nextListRefreshTicks = ticks + DeferredRefreshIntervalMs * (long)10000;
            Refresh(panel);
            // Applied again after the rebuild because entries created since the last pass can
            // carry their own navigation settings.
            DisableNativeNavigation(panel);
            Log("Deferred list refresh items=" + _items.Count + " candidates=" + DescribeItems());
        }

        /// <summary>
        /// Rebuilds from scratch and only pulls _index down when the list shrank: index 5 with 3
        /// entries becomes 2, and with 0 entries becomes -1.
        /// </summary>
        private void Refresh(Component panel)
        {
            _items.Clear();
            AddListItems(panel);

            if (_index >= _items.Count)
            {
                _index = _items.Count - 1;
            }
        }

        /// <summary>
        /// Collects entries in two passes. First, each visible Toggle in the panel's _list field is
        /// paired with a DevelopItemPanel found on, above or below it. Only if that yields nothing,
        /// every visible DevelopItemPanel under _listContainer is taken with a Toggle on it or
        /// above it.
        /// </summary>
        private void AddListItems(Component panel)
        {
            IList toggles = GetFieldValue(panel, "_list") as IList;
            if (toggles != null)
            {
                for (int index = 0; index < toggles.Count; index++)
                {
                    Toggle toggle = toggles[index] as Toggle;
                    if (toggle == null || toggle.gameObject == null || !IsVisible(toggle.gameObject))
                    {
                        continue;
                    }

                    Component itemPanel = FindRelatedComponentByType(toggle.gameObject, "Mortal.Core.DevelopItemPanel");
                    AddItem(toggle, itemPanel);
                }
            }

            if (_items.Count > 0)
            {
                return;
            }

            Component container = GetFieldValue(panel, "_listContainer") as Component;
            if (container == null || container.gameObject == null)
            {
                Log("List container missing root=" + ObjectName(panel));
                return;
            }

            // The false argument leaves out inactive children, so hidden rows are never scanned.
            foreach (Component component in container.gameObject.GetComponentsInChildren<Component>(false))
            {
                Type type = component != null ? component.GetType() : null;
                if (type == null || type.FullName != "Mortal.Core.DevelopItemPanel" || !IsVisible(component.gameObject))
                {
                    continue;
                }

                Toggle toggle = component.GetComponent<Toggle>() ?? component.GetComponentInParent<Toggle>();
                AddItem(toggle, component);
            }
        }

        /// <summary>
        /// Builds one entry whose target is the toggle's object, else the item panel's. An entry
        /// with a target already in the list is skipped, so repeated toggles or both passes cannot
        /// double an entry.
        /// </summary>
        private void AddItem(Toggle toggle, Component itemPanel)
        {
            GameObject gameObject = toggle != null ? toggle.gameObject : itemPanel != null ? itemPanel.gameObject : null;
            if (gameObject == null)
            {
                return;
            }

            for (int index = 0; index < _items.Count; index++)
            {
                if (_items[index].Target == gameObject)
                {
                    return;
                }
            }

            // The item panel's name text is preferred; the target's label is the fallback when it
            // is absent or empty.
            string name = itemPanel != null ? ReadTextField(itemPanel, "_nameText") : string.Empty;
            if (name.Length == 0)
            {
                name = UiTextReader.GetLabel(gameObject);
            }

            string level = itemPanel != null ? ReadTextField(itemPanel, "_levelText") : string.Empty;
            // Locked and developed states come from whether the marker objects are visible, not
            // from any stored data value.
            bool locked = itemPanel != null && IsFieldObjectVisible(itemPanel, "_lockObj");
            bool alreadyDeveloped = itemPanel != null && IsFieldObjectVisible(itemPanel, "_alreadyDev");
            string text = UpgradeDevelopText.Item(name, level, locked, alreadyDeveloped);
            if (text.Length == 0)
            {
                text = UiTextReader.GetLabel(gameObject);
            }

            // Entries whose only text is the GameObject's own name, or no text at all, are
            // dropped.
            if (text.Length == 0 || text == gameObject.name)
            {
                return;
            }

            _items.Add(new Item(text, name, toggle, gameObject, locked, alreadyDeveloped));
        }

        /// <summary>
        /// Moves through UpgradeForgeCursor.Move, reselects and always announces, even when the
        /// index did not change, so a press at an edge repeats the current entry. The previous
        /// index only decides which log line is written.
        /// </summary>
        private void Move(int direction)
        {
            if (_items.Count == 0)
            {
                Log("Move suppressed empty list direction=" + direction);
                return;
            }

            int previous = _index;
            _index = UpgradeForgeCursor.Move(_index, direction, _items.Count);

            SelectCurrent();
            if (_items.Count == 1 && previous == _index)
            {
                Log("Move clamped single item index=" + _index + " text=" + Preview(_items[_index].Text));
            }
            else if (previous == _index)
            {
                Log("Move clamped boundary index=" + _index + " direction=" + direction + " count=" + _items.Count);
            }
            AnnounceCurrent();
        }

        /// <summary>
        /// Speaks the current entry's detail, falling back to its plain text. The key carries the
        /// current tick, so each press yields a distinct key.
        /// </summary>
        private void SubmitCurrent(Component panel)
        {
            if (_index < 0 || _index >= _items.Count)
            {
                Log("Submit suppressed empty list");
                return;
            }

            SelectCurrent();
            string detail = BuildDetail(panel);
            if (detail.Length == 0)
            {
                detail = _items[_index].Text;
            }

            Log("Submit item index=" + _index + " text=" + Preview(_items[_index].Text) + " detail=" + Preview(detail));
            AccessibilityRuntime.AnnounceReadOnly("upgrade-develop-detail:" + _rootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, detail);
        }

        /// <summary>
        /// Checks that the panel allows developing; if not, speaks the detail. Otherwise it
        /// snapshots the result text and arms a five-second window (5000 ms × 10,000 = 50,000,000
        /// ticks), then invokes the develop event. If nothing could be invoked, the window is
        /// dropped and the detail is spoken instead.
        /// </summary>
        private void SubmitDevelop(Component panel)
        {
            if (_index < 0 || _index >= _items.Count)
            {
                Log("Submit develop no selected item");
                return;
            }

            SelectCurrent();
            string detail = BuildDetail(panel);
            if (!IsDevelopActionAvailable(panel))
            {
                Log("Submit develop unavailable detail=" + Preview(detail));
                if (detail.Length > 0)
                {
                    AccessibilityRuntime.AnnounceReadOnly("upgrade-develop-unavailable:" + _rootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, detail);
                }
                return;
            }

            // The snapshot must come before the invoke so CheckPendingDevelopResult compares
            // against the text as it was before the action.
            _lastDevelopResult = BuildDevelopResult(panel);
            _pendingDevelopResult = true;
            _pendingDevelopUntilTicks = DateTime.UtcNow.Ticks + 5000 * (long)10000;
            _nextDevelopProbeTicks = 0;

            bool invoked = InvokeLongClickDevelop(panel);
            Log("Submit develop invoked=" + invoked + " before=" + Preview(_lastDevelopResult) + " until=" + _pendingDevelopUntilTicks);
            if (!invoked)
            {
                _pendingDevelopResult = false;
                if (detail.Length > 0)
                {
                    AccessibilityRuntime.AnnounceReadOnly("upgrade-develop-invoke-failed:" + _rootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, detail);
                }
            }
        }

        /// <summary>
        /// Turns the entry's toggle on (only when it is off) and focuses it. If the toggle is
        /// missing or inactive, any active Selectable on the target is focused instead. Both submit
        /// paths call this before reading the panel's detail fields.
        /// </summary>
        private void SelectCurrent()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                return;
            }

            Item item = _items[_index];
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

        /// <summary>
        /// Speaks the current entry's text under a tick-stamped key; the key also carries the panel
        /// ID and index.
        /// </summary>
        private void AnnounceCurrent()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                Log("Announce suppressed empty list");
                return;
            }

            Item item = _items[_index];
            Log("Announce index=" + _index + " locked=" + item.Locked + " already=" + item.AlreadyDeveloped + " text=" + Preview(item.Text));
            AccessibilityRuntime.AnnounceReadOnly("upgrade-develop-item:" + _rootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, item.Text);
        }

        /// <summary>
        /// Only writes the empty-list message to the log; nothing is spoken.
        /// </summary>
        private static void AnnounceNoItems()
        {
            string message = UpgradeDevelopText.Empty();
            Log("Suppress empty announcement text=" + message);
        }

        /// <summary>
        /// Gathers the entry name, detail title, visible description and condition texts, the
        /// refund point and money texts joined, and whether developing is available.
        /// UpgradeDevelopText.Detail formats these. With no valid index, the default Item supplies
        /// null name and text. An empty formatted detail falls back to the entry text.
        /// </summary>
        private string BuildDetail(Component panel)
        {
            Item item = _index >= 0 && _index < _items.Count ? _items[_index] : default(Item);
            string detailName = ReadTextField(panel, "_detailNameText");
            string desc = ReadContainerText(GetFieldValue(panel, "_descContainer"));
            string condition = ReadContainerText(GetFieldValue(panel, "_conditionContainer"));
            string refund = JoinWithComma(ReadTextField(panel, "_refundPointText"), ReadTextField(panel, "_refundMoneyText"));
            bool actionAvailable = IsDevelopActionAvailable(panel);
            string detail = UpgradeDevelopText.Detail(item.Name, detailName, desc, condition, refund, actionAvailable);
            return detail.Length == 0 ? item.Text : detail;
        }

        /// <summary>
        /// Polls at most every 250 ms while a develop result is pending. Each poll rebuilds the
        /// list, keeps _index in range, reselects and recomputes the result. A non-empty result
        /// that differs from the snapshot ends the wait and is spoken. Past the deadline, the wait
        /// ends and any non-empty current result is spoken.
        /// </summary>
        private void CheckPendingDevelopResult(Component panel)
        {
            if (!_pendingDevelopResult)
            {
                return;
            }

            long ticks = DateTime.UtcNow.Ticks;
            if (ticks < _nextDevelopProbeTicks)
            {
                return;
            }

            _nextDevelopProbeTicks = ticks + 250 * (long)10000;
            Refresh(panel);
            DisableNativeNavigation(panel);
            if (_index >= _items.Count)
            {
                _index = _items.Count - 1;
            }

            if (_index < 0 && _items.Count > 0)
            {
                _index = 0;
            }

            SelectCurrent();
            string result = BuildDevelopResult(panel);
            // Example: a snapshot "A，1，X" followed by the panel showing level 2 gives "A，2，X",
            // which differs and is announced at once.
            if (result.Length > 0 && result != _lastDevelopResult)
            {
                _pendingDevelopResult = false;
                _lastDevelopResult = result;
                Log("Develop result changed result=" + Preview(result));
                AccessibilityRuntime.AnnounceReadOnly("upgrade-develop-result:" + _rootId + ":" + DateTime.UtcNow.Ticks, UpgradeDevelopText.Result(result));
                return;
            }

            if (ticks > _pendingDevelopUntilTicks)
            {
                _pendingDevelopResult = false;
                Log("Develop result timeout result=" + Preview(result));
                if (result.Length > 0)
                {
                    AccessibilityRuntime.AnnounceReadOnly("upgrade-develop-result-timeout:" + _rootId + ":" + DateTime.UtcNow.Ticks, UpgradeDevelopText.Result(result));
                }
            }
        }

        /// <summary>
        /// Result is the panel's current name and level, then the selected entry's text, joined so
        /// that repeated fragments appear once.
        /// </summary>
        private string BuildDevelopResult(Component panel)
        {
            string current = JoinWithComma(ReadTextField(panel, "_currentName"), ReadTextField(panel, "_currentLevel"));
            string selected = _index >= 0 && _index < _items.Count ? _items[_index].Text : string.Empty;
            return JoinWithComma(current, selected);
        }

        /// <summary>
        /// Returns the first entry whose target is the focused object, or its ancestor or
        /// descendant; -1 when nothing is focused or nothing matches.
        /// </summary>
        private int FindCurrentItemIndex()
        {
            GameObject current = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (current == null)
            {
                return -1;
            }

            for (int index = 0; index < _items.Count; index++)
            {
                GameObject target = _items[index].Target;
                if (target != null && AreRelated(current.transform, target.transform))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Visible when the panel's object is visible and, if a _commonPanel component exists, that
        /// one is visible too; a missing _commonPanel does not block.
        /// </summary>
        private static bool IsDevelopPanelVisible(Component panel)
        {
            if (panel == null || panel.gameObject == null || !IsVisible(panel.gameObject))
            {
                return false;
            }

            Component common = GetFieldValue(panel, "_commonPanel") as Component;
            return common == null || IsVisible(common.gameObject);
        }

        /// <summary>
        /// The field may hold a GameObject or a Component; both are resolved to a GameObject, and a
        /// missing field gives false.
        /// </summary>
        private static bool IsFieldObjectVisible(object instance, string fieldName)
        {
            object value = GetFieldValue(instance, fieldName);
            GameObject gameObject = value as GameObject;
            if (gameObject == null)
            {
                Component component = value as Component;
                gameObject = component != null ? component.gameObject : null;
            }

            return gameObject != null && IsVisible(gameObject);
        }

        /// <summary>
        /// Available when _developButton is active, interactable and visible, or when _devButton
        /// passes IsLongClickActive.
        /// </summary>
        private static bool IsDevelopActionAvailable(Component panel)
        {
            if (panel == null)
            {
                return false;
            }

            Button button = GetFieldValue(panel, "_developButton") as Button;
            if (button != null && button.gameObject != null && button.IsActive() && button.IsInteractable() && IsVisible(button.gameObject))
            {
                return true;
            }

            Component development = GetFieldValue(panel, "_devButton") as Component;
            if (IsLongClickActive(development))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires the object to be active in the hierarchy and, for a Behaviour, enabled. It then
        /// reads a private _active flag; a missing or non-bool field counts as active.
        /// </summary>
        private static bool IsLongClickActive(Component component)
        {
            if (component == null || component.gameObject == null || !component.gameObject.activeInHierarchy)
            {
                return false;
            }

            Behaviour behaviour = component as Behaviour;
            if (behaviour != null && !behaviour.enabled)
            {
                return false;
            }

            object active = GetFieldValue(component, "_active");
            return !(active is bool) || (bool)active;
        }

        /// <summary>
        /// Tries the _onLongClick event of _devButton first. If that fails, it falls back to
        /// invoking the click of _developButton, which here only has to be active.
        /// </summary>
        private static bool InvokeLongClickDevelop(Component panel)
        {
            Component development = GetFieldValue(panel, "_devButton") as Component;
            object unityEvent = GetFieldValue(development, "_onLongClick");
            if (InvokeNoArgumentEvent(unityEvent))
            {
                return true;
            }

            Button button = GetFieldValue(panel, "_developButton") as Button;
            if (button != null && button.gameObject != null && button.IsActive())
            {
                button.onClick.Invoke();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls a public parameterless Invoke through reflection, so any event type with that
        /// method works. A null event, a missing method or a thrown exception all give false.
        /// </summary>
        private static bool InvokeNoArgumentEvent(object unityEvent)
        {
            Type type = unityEvent != null ? unityEvent.GetType() : null;
            if (type == null)
            {
                return false;
            }

            MethodInfo invoke = type.GetMethod("Invoke", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (invoke == null)
            {
                return false;
            }

            try
            {
                invoke.Invoke(unityEvent, null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets every Selectable under the panel, inactive ones included, to Navigation.Mode.None,
        /// so the EventSystem does not move focus on arrow keys. Navigation is a struct, so the
        /// changed copy must be assigned back.
        /// </summary>
        private static void DisableNativeNavigation(Component panel)
        {
            if (panel == null || panel.gameObject == null)
            {
                return;
            }

            Selectable[] selectables = panel.gameObject.GetComponentsInChildren<Selectable>(true);
            for (int index = 0; index < selectables.Length; index++)
            {
                Selectable selectable = selectables[index];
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
        /// Log summary limited to the first 24 entries to keep diagnostic lines bounded.
        /// </summary>
        private string DescribeItems()
        {
            List<string> parts = new List<string>();
            for (int index = 0; index < _items.Count && index < 24; index++)
            {
                Item item = _items[index];
                parts.Add(index + ":" + Preview(item.Text) + " locked=" + item.Locked + " already=" + item.AlreadyDeveloped + " target=" + ObjectName(item.Target));
            }

            return string.Join(" | ", parts.ToArray());
        }

        /// <summary>
        /// Writes at most one message per second (1000 ms × 10,000 = 10,000,000 ticks); messages in
        /// between are dropped.
        /// </summary>
        private void LogThrottled(string message)
        {
            long ticks = DateTime.UtcNow.Ticks;
            if (ticks - _lastDiagnosticTicks < 1000 * (long)10000)
            {
                return;
            }

            _lastDiagnosticTicks = ticks;
            Log(message);
        }

        private static string ReadTextField(object instance, string fieldName)
        {
            return ReadTextObject(GetFieldValue(instance, fieldName));
        }

        /// <summary>
        /// Reads legacy UI Text or TextMeshPro text, cleaned; any other object gives an empty
        /// string.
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
        /// Joins visible text from active children: legacy Text first, then TextMeshPro, cleaned
        /// and without exact repeats. A hidden or missing container gives an empty string.
        /// </summary>
        private static string ReadContainerText(object value)
        {
            GameObject gameObject = value as GameObject;
            if (gameObject == null)
            {
                Component component = value as Component;
                gameObject = component != null ? component.gameObject : null;
            }

            if (gameObject == null || !IsVisible(gameObject))
            {
                return string.Empty;
            }

            List<string> parts = new List<string>();
            Text[] texts = gameObject.GetComponentsInChildren<Text>(false);
            for (int index = 0; index < texts.Length; index++)
            {
                if (texts[index] != null && texts[index].gameObject != null && IsVisible(texts[index].gameObject))
                {
                    AddPart(parts, texts[index].text);
                }
            }

            TMP_Text[] tmpTexts = gameObject.GetComponentsInChildren<TMP_Text>(false);
            for (int index = 0; index < tmpTexts.Length; index++)
            {
                if (tmpTexts[index] != null && tmpTexts[index].gameObject != null && IsVisible(tmpTexts[index].gameObject))
                {
                    AddPart(parts, tmpTexts[index].text);
                }
            }

            return JoinWithComma(parts.ToArray());
        }

        /// <summary>
        /// Skips empty texts and exact duplicates, keeping first-seen order.
        /// </summary>
        private static void AddPart(List<string> parts, string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length == 0 || parts.Contains(cleaned))
            {
                return;
            }

            parts.Add(cleaned);
        }

        /// <summary>
        /// Joins cleaned, non-empty parts with a full-width comma. A part already found anywhere in
        /// the result is skipped even as a substring: "Lv1" then "Lv" keeps only "Lv1". A null
        /// array gives an empty string.
        /// </summary>
        private static string JoinWithComma(params string[] parts)
        {
            string result = string.Empty;
            if (parts == null)
            {
                return result;
            }

            for (int index = 0; index < parts.Length; index++)
            {
                string part = AccessibleText.Clean(parts[index]);
                if (part.Length == 0 || result.IndexOf(part, StringComparison.Ordinal) >= 0)
                {
                    continue;
                }

                if (result.Length > 0)
                {
                    result += "，";
                }

                result += part;
            }

            return result;
        }

        /// <summary>
        /// Matches components by their full type name string on the object itself and returns the
        /// first match.
        /// </summary>
        private static Component GetComponentByType(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return null;
            }

            Component[] components = gameObject.GetComponents<Component>();
            for (int index = 0; index < components.Length; index++)
            {
                Type type = components[index] != null ? components[index].GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return components[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Search order is the object itself, then its ancestors, then its descendants including
        /// inactive ones; the first match wins.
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
            for (int index = 0; index < components.Length; index++)
            {
                Type type = components[index] != null ? components[index].GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return components[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Covers the object itself and its inactive ancestors, nearest first, matching by full
        /// type name.
        /// </summary>
        private static Component GetParentComponentByType(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return null;
            }

            Component[] parents = gameObject.GetComponentsInParent<Component>(true);
            for (int index = 0; index < parents.Length; index++)
            {
                Type type = parents[index] != null ? parents[index].GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return parents[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up the base types, because GetField with these flags does not return private
        /// fields declared in a base class. It returns null for a null instance, a missing field or
        /// a failed read.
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
        /// Visible means active in the hierarchy, with no active CanvasGroup on the object or above
        /// it at alpha 0.01 or lower; a group faded to 0 hides everything beneath it.
        /// </summary>
        private static bool IsVisible(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }

            CanvasGroup[] groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
            for (int index = 0; index < groups.Length; index++)
            {
                CanvasGroup group = groups[index];
                if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when the two are the same transform or either one is an ancestor of the other.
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

        private static string CurrentSelectedObjectName()
        {
            GameObject current = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            return ObjectName(current);
        }

        /// <summary>
        /// Log identifier: name and instance ID for Unity objects, "&lt;null&gt;" for null,
        /// otherwise the type's full name.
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
        /// Cleans the text and cuts it to its first 80 characters for log lines.
        /// </summary>
        private static string Preview(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            return cleaned.Length <= 80 ? cleaned : cleaned.Substring(0, 80);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("UpgradeDevelopNavigator " + message);
        }

        /// <summary>
        /// Snapshot of one entry taken at Refresh time; its locked and developed flags only change
        /// when the list is rebuilt.
        /// </summary>
        private struct Item
        {
            public readonly string Text;
            public readonly string Name;
            public readonly Toggle Toggle;
            public readonly GameObject Target;
            public readonly bool Locked;
            public readonly bool AlreadyDeveloped;

            public Item(string text, string name, Toggle toggle, GameObject target, bool locked, bool alreadyDeveloped)
            {
                Text = AccessibleText.Clean(text);
                Name = AccessibleText.Clean(name);
                Toggle = toggle;
                Target = target;
                Locked = locked;
                AlreadyDeveloped = alreadyDeveloped;
            }
        }
    }
}
