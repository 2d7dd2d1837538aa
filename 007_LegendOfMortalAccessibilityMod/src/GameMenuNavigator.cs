/*
 * Gives keyboard navigation and speech for the game's in-game menu panel, and reads out the
 * game-over page. GameMenuNavigator finds the visible Mortal.Core.MenuPanel on each Tick and steps
 * aside while its save, load or settings panel is visible. Otherwise it rebuilds its button list
 * from the panel's private fields whenever the refresh gate reports a change, and maps Up, Down
 * and Space to move, announce and click. GameOverPageNavigator polls at throttled intervals for a
 * visible Mortal.Core.GameOverController and waits until its title-button canvas has faded in. It
 * then joins title, descriptions and button labels through GameOverPageText and speaks only when
 * that content's signature changes. Because Input.GetKeyDown reports a press only during its own
 * frame, both Tick methods have to run every frame.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Tracks one menu panel, found by instance ID, and keeps a cursor over its listed buttons that
    /// runs apart from Unity's own selection.
    /// </summary>
    internal sealed class GameMenuNavigator
    {
        /// <summary>
        /// Buttons in the fixed order continue, save, load, settings, title, with any button that
        /// was inactive at refresh left out; _index points into this list, and -1 means no item.
        /// </summary>
        private readonly List<MenuItem> _items = new List<MenuItem>();
        /// <summary>
        /// Given the panel ID and a signature of button states, this decides when _items must be
        /// rebuilt; Reset clears it so the next Tick rebuilds.
        /// </summary>
        private readonly RuntimeRefreshGate _refreshGate = new RuntimeRefreshGate();
        private int _index = -1;
        /// <summary>
        /// Instance ID of the panel currently driven, or 0 when none is; IsActive and the new-panel
        /// check in Tick both rely on it.
        /// </summary>
        private int _lastRootId;
        /// <summary>
        /// UTC ticks of the last throttled diagnostic, so LogThrottled writes at most one message
        /// per second.
        /// </summary>
        private long _lastDiagnosticTicks;

        public bool IsActive
        {
            get { return _lastRootId != 0; }
        }

        /// <summary>
        /// Claims an object only when its own nearest MenuPanel ancestor is visible and has no
        /// inner panel open. The object must also be at, above or below one of the listed buttons,
        /// or related to any of the panel's button fields. The panel is found from the object's own
        /// parents, not from _lastRootId.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            var component = instance as Component;
            var gameObject = instance as GameObject;
            if (component != null)
            {
                gameObject = component.gameObject;
            }
            if (gameObject == null)
            {
                return false;
            }

            // Searches the object itself and then its ancestors, inactive ones included, for a
            // component whose type full name matches.
            Component active = GetParentComponentByType(gameObject, "Mortal.Core.MenuPanel");
            if (active == null || !IsVisible(active.gameObject) || IsInnerPanelOpen(active))
            {
                return false;
            }

            for (int i = 0; i < _items.Count; i++)
            {
                Button button = _items[i].Button;
                if (button != null &&
                    button.gameObject != null &&
                    AreRelated(gameObject.transform, button.transform))
                {
                    return true;
                }
            }

            // Also covers buttons missing from _items, such as ones inactive at the last refresh
            // or _giveupButton, which Refresh never lists.
            return IsMenuPanelRootButton(active, gameObject);
        }

        public bool IsInnerPanelActive()
        {
            Component menu = FindMenuPanel();
            return menu != null &&
                   IsVisible(menu.gameObject) &&
                   IsInnerPanelOpen(menu);
        }

        /// <summary>
        /// Checks the save, load and settings panels in that order and returns the tag of the first
        /// visible one, or an empty string when none is visible or the menu itself is hidden.
        /// </summary>
        public string GetActiveInnerPanelName()
        {
            Component menu = FindMenuPanel();
            if (menu == null || !IsVisible(menu.gameObject))
            {
                return string.Empty;
            }
            if (IsFieldPanelVisible(menu, "_savePanel"))
            {
                return "save";
            }
            if (IsFieldPanelVisible(menu, "_loadPanel"))
            {
                return "load";
            }
            if (IsFieldPanelVisible(menu, "_systemSettingsPanel"))
            {
                return "system-settings";
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns false after a Reset when no menu is visible or an inner panel covers it.
        /// Otherwise it returns true whether or not a key was pressed, so while a menu is driven
        /// the caller sees every frame as handled.
        /// </summary>
        public bool Tick()
        {
            Component menu = FindMenuPanel();
            if (menu == null || !IsVisible(menu.gameObject))
            {
                Reset();
                return false;
            }
            if (IsInnerPanelOpen(menu))
            {
                Reset();
                return false;
            }

            // rootChanged is worked out before the refresh, so a newly found panel is announced
            // only after its list has been built.
            int rootId = menu.gameObject.GetInstanceID();
            bool rootChanged = rootId != _lastRootId;
            // Native navigation is turned off right after each rebuild, because Unity's
            // EventSystem would otherwise move its own selection on the same arrow press and drift
            // away from _index.
            if (_refreshGate.ShouldRefresh(rootId, BuildMenuSignature(menu)))
            {
                Refresh(menu);
                DisableNativeNavigation();
            }
            // On the first Tick for a panel, the cursor takes up whatever listed button the
            // EventSystem already has selected, falls back to item 0, and then speaks. For
            // example, with nothing selected and three items, _index goes from -1 to 0 and item 0
            // is announced.
            if (rootChanged)
            {
                _lastRootId = rootId;
                SyncFromCurrentSelection();
                if (_index < 0 && _items.Count > 0)
                {
                    _index = 0;
                }
                AnnounceCurrent();
            }
            LogThrottled("Tick root=" + menu.gameObject.name + " items=" + _items.Count + " index=" + _index + " labels=" + DescribeItems());

            // Up moves by -1 and Down by +1; Space clicks the current item. At most one key is
            // handled per frame, in that order of checks.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Move(-1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Move(1);
                return true;
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                SubmitCurrent();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Sets the navigator back to its idle state, so the next visible panel, even the same one,
        /// is treated as new: it is rebuilt, synced and announced again. The log line is written
        /// only if a panel was being driven.
        /// </summary>
        public void Reset()
        {
            if (_lastRootId != 0)
            {
                Log("Reset");
            }
            _items.Clear();
            _index = -1;
            _lastRootId = 0;
            _refreshGate.Reset();
        }

        /// <summary>
        /// Joins the state of all five listed buttons, so a change in any button's instance, active
        /// state, interactability or lock status produces a different signature and a rebuild.
        /// </summary>
        private static string BuildMenuSignature(Component menu)
        {
            return BuildButtonSignature(menu, "_continueButton") + "|" +
                BuildButtonSignature(menu, "_saveButton") + "|" +
                BuildButtonSignature(menu, "_loadButton") + "|" +
                BuildButtonSignature(menu, "_systemSettingButton") + "|" +
                BuildButtonSignature(menu, "_titleButton");
        }

        private static Component FindMenuPanel()
        {
            return StoryHudReader.FindFirstActiveComponent("Mortal.Core.MenuPanel");
        }

        /// <summary>
        /// Gives "field:missing" when the field is absent or not a Button; otherwise it gives, for
        /// example, "_saveButton:&lt;id&gt;:active=True:interactable=False:locked=True".
        /// </summary>
        private static string BuildButtonSignature(Component menu, string fieldName)
        {
            Button button = GetFieldValue(menu, fieldName) as Button;
            if (button == null || button.gameObject == null)
            {
                return fieldName + ":missing";
            }
            return fieldName + ":" + button.gameObject.GetInstanceID() +
                ":active=" + button.gameObject.activeInHierarchy +
                ":interactable=" + button.IsInteractable() +
                ":locked=" + IsLocked(button);
        }

        /// <summary>
        /// Rebuilds _items and clamps the cursor to the new end. With _index 4 and three items
        /// left, _index becomes 2; with no items, Count - 1 puts it back at -1.
        /// </summary>
        private void Refresh(Component menu)
        {
            _items.Clear();
            AddButton(menu, "_continueButton", "继续游戏");
            AddButton(menu, "_saveButton", "存档");
            AddButton(menu, "_loadButton", "读取游戏");
            AddButton(menu, "_systemSettingButton", "环境设定");
            AddButton(menu, "_titleButton", "回到标题");
            if (_index >= _items.Count)
            {
                _index = _items.Count - 1;
            }
        }

        /// <summary>
        /// Skips buttons that are missing or inactive in the hierarchy. The label is the visible
        /// text first, then the text including inactive children, then the fixed fallback label. A
        /// result equal to the GameObject's name is thrown away at each stage, so an object name is
        /// never used as the label.
        /// </summary>
        private void AddButton(Component menu, string fieldName, string fallbackLabel)
        {
            Button button = GetFieldValue(menu, fieldName) as Button;
            if (button == null ||
                button.gameObject == null ||
                !button.gameObject.activeInHierarchy)
            {
                return;
            }

            string label = UiTextReader.GetLabel(button.gameObject);
            if (label == button.gameObject.name)
            {
                label = string.Empty;
            }
            if (label.Length == 0)
            {
                label = UiTextReader.GetLabelIncludingInactive(button.gameObject);
                if (label == button.gameObject.name)
                {
                    label = string.Empty;
                }
            }
            if (label.Length == 0)
            {
                label = fallbackLabel;
            }
            // The lock state is fixed here until the next Refresh; because the signature includes
            // it, a change in lock state causes a rebuild.
            bool locked = IsLocked(button);
            _items.Add(new MenuItem(label, button, locked));
        }

        /// <summary>
        /// A button counts as locked if it is null, inactive or not interactable. If it also has a
        /// Mortal.Core.MenuToggleButton component, the property Active is read first and a false
        /// value locks it. If the property is missing, unreadable or true, the private field
        /// _active decides instead. A button with no such component and passing the first checks is
        /// unlocked.
        /// </summary>
        private static bool IsLocked(Button button)
        {
            if (button == null || !button.IsActive() || !button.IsInteractable())
            {
                return true;
            }

            Component toggle = GetComponentByType(button.gameObject, "Mortal.Core.MenuToggleButton");
            if (toggle == null)
            {
                return false;
            }

            object activeProperty = GetPropertyValue(toggle, "Active");
            if (activeProperty is bool && !(bool)activeProperty)
            {
                return true;
            }

            object activeField = GetFieldValue(toggle, "_active");
            return activeField is bool && !(bool)activeField;
        }

        /// <summary>
        /// Does nothing on an empty list. From no selection, the first press lands on item 0
        /// whatever the direction; after that, GameMenuCursor.Move works out the new index from the
        /// current one, the direction and the count.
        /// </summary>
        private void Move(int direction)
        {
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
                _index = GameMenuCursor.Move(_index, direction, _items.Count);
            }
            SelectCurrentIfAvailable();
            AnnounceCurrent();
        }

        /// <summary>
        /// Locked or buttonless items are not clicked: the Unity selection is cleared and the item
        /// is announced again, so the user hears why Space did nothing.
        /// </summary>
        private void SubmitCurrent()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                return;
            }
            MenuItem item = _items[_index];
            if (!GameMenuCursor.CanSubmit(item.Locked) || item.Button == null)
            {
                ClearUnitySelection();
                Log("Space ignored for locked item index=" + _index + " label=" + item.Label);
                AnnounceCurrent();
                return;
            }
            // A pointer click is sent instead of calling onClick directly, so the button's own
            // click handling runs.
            InvokePointerClick(item.Button.gameObject);
        }

        /// <summary>
        /// Sets each listed button's navigation mode to None. The Navigation struct is copied out
        /// and assigned back, because changing the copy alone has no effect.
        /// </summary>
        private void DisableNativeNavigation()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                Button button = _items[i].Button;
                if (button == null)
                {
                    continue;
                }
                Navigation navigation = button.navigation;
                if (navigation.mode != Navigation.Mode.None)
                {
                    navigation.mode = Navigation.Mode.None;
                    button.navigation = navigation;
                }
            }
        }

        /// <summary>
        /// True when any one of the save, load or settings panel fields holds a visible component.
        /// </summary>
        private static bool IsInnerPanelOpen(Component menu)
        {
            return IsFieldPanelVisible(menu, "_savePanel") ||
                   IsFieldPanelVisible(menu, "_loadPanel") ||
                   IsFieldPanelVisible(menu, "_systemSettingsPanel");
        }

        /// <summary>
        /// The field is read by reflection; a missing field or one that is not a Component counts
        /// as not visible.
        /// </summary>
        private static bool IsFieldPanelVisible(Component menu, string fieldName)
        {
            Component panel = GetFieldValue(menu, fieldName) as Component;
            return panel != null &&
                   panel.gameObject != null &&
                   IsVisible(panel.gameObject);
        }

        /// <summary>
        /// Locked items clear the Unity selection instead of selecting, so the EventSystem never
        /// highlights or submits a locked button.
        /// </summary>
        private void SelectCurrentIfAvailable()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                return;
            }
            MenuItem item = _items[_index];
            if (item.Locked || item.Button == null)
            {
                ClearUnitySelection();
                return;
            }
            item.Button.Select();
        }

        private static void ClearUnitySelection()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.currentSelectedGameObject != null)
            {
                eventSystem.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Finds the first listed button that is the selected object, lies under it or contains it.
        /// _index is left unchanged when nothing is selected or nothing matches.
        /// </summary>
        private void SyncFromCurrentSelection()
        {
            GameObject selected = EventSystem.current != null
                ? EventSystem.current.currentSelectedGameObject
                : null;
            if (selected == null)
            {
                return;
            }
            for (int i = 0; i < _items.Count; i++)
            {
                Button button = _items[i].Button;
                if (button == null)
                {
                    continue;
                }
                if (button.gameObject == selected ||
                    IsChildOf(selected.transform, button.transform) ||
                    IsChildOf(button.transform, selected.transform))
                {
                    _index = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Speaks the item's label with its lock state. The key ends in the current UTC ticks, so
        /// repeated announcements of the same item carry different keys. An empty built text is not
        /// spoken.
        /// </summary>
        private void AnnounceCurrent()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                return;
            }
            MenuItem item = _items[_index];
            string text = MenuButtonAnnouncement.Build(item.Label, item.Locked);
            if (text.Length == 0)
            {
                return;
            }
            AccessibilityRuntime.AnnounceReadOnly(
                "game-menu:" + _lastRootId + ":" + _index + ":" + item.Locked + ":" + DateTime.UtcNow.Ticks,
                text);
        }

        /// <summary>
        /// For diagnostics only: "0:&lt;label&gt; locked=False | 1:..." for each item in list
        /// order.
        /// </summary>
        private string DescribeItems()
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < _items.Count; i++)
            {
                parts.Add(i + ":" + _items[i].Label + " locked=" + _items[i].Locked);
            }
            return string.Join(" | ", parts.ToArray());
        }

        /// <summary>
        /// With an EventSystem present, a fresh PointerEventData is sent through ExecuteEvents to
        /// the object's pointer-click handlers. Only without an EventSystem does it fall back to
        /// invoking the Button's onClick.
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
                ExecuteEvents.Execute(
                    gameObject,
                    data,
                    ExecuteEvents.pointerClickHandler);
                return;
            }

            Button button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }

        /// <summary>
        /// Matches on the type's full name string, so game types need no compile-time reference;
        /// only components on this object are searched, not its parents.
        /// </summary>
        private static Component GetComponentByType(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return null;
            }

            var components = gameObject.GetComponents<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                Component instance = components[i];
                Type type = instance != null ? instance.GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return instance;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks up the base types, because Type.GetField with NonPublic does not return private
        /// fields declared on a base class. A missing field or one that throws on read gives null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(
                    fieldName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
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
        /// Same base-type walk for properties; a getter that throws gives null.
        /// </summary>
        private static object GetPropertyValue(object instance, string propertyName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                PropertyInfo property = type.GetProperty(
                    propertyName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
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
        /// Visible means active in the hierarchy with no active CanvasGroup on the object or any
        /// ancestor at alpha 0.01 or below. An ancestor group at alpha 0.005, for example, hides
        /// the object even though it is active.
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
                if (groups[i] != null &&
                    groups[i].gameObject.activeInHierarchy &&
                    groups[i].alpha <= 0.01f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when either transform is the other or one of its ancestors, so the relation works
        /// in both directions.
        /// </summary>
        private static bool AreRelated(Transform left, Transform right)
        {
            return left != null && right != null &&
                   (IsChildOf(left, right) || IsChildOf(right, left));
        }

        /// <summary>
        /// Walks up from child; also returns true when child and parent are the same transform.
        /// </summary>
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
        /// GetComponentsInParent lists the object's own components before those of its parents, so
        /// the nearest match is returned.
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
                Component instance = components[i];
                Type type = instance != null ? instance.GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return instance;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the five listed button fields plus _giveupButton against the object in both
        /// directions.
        /// </summary>
        private static bool IsMenuPanelRootButton(Component menuPanel, GameObject gameObject)
        {
            if (menuPanel == null || gameObject == null)
            {
                return false;
            }

            string[] fieldNames = new string[]
            {
                "_continueButton",
                "_saveButton",
                "_loadButton",
                "_systemSettingButton",
                "_titleButton",
                "_giveupButton"
            };

            for (int i = 0; i < fieldNames.Length; i++)
            {
                Button button = GetFieldValue(menuPanel, fieldNames[i]) as Button;
                if (button != null &&
                    button.gameObject != null &&
                    AreRelated(gameObject.transform, button.transform))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Drops any message that comes less than one second (TimeSpan.TicksPerSecond) after the
        /// last one written.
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

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("GameMenuNavigator " + message);
        }

        /// <summary>
        /// One menu entry; the label is passed through AccessibleText.Clean once, at construction.
        /// </summary>
        private struct MenuItem
        {
            public readonly string Label;
            public readonly Button Button;
            public readonly bool Locked;

            public MenuItem(string label, Button button, bool locked)
            {
                Label = AccessibleText.Clean(label);
                Button = button;
                Locked = locked;
            }
        }
    }

    /// <summary>
    /// Announces the game-over page once it has settled and again each time its visible content
    /// changes; it does not move focus or handle keys.
    /// </summary>
    internal sealed class GameOverPageNavigator
    {
        /// <summary>
        /// Both intervals are in milliseconds and are turned into ticks at 10,000 per millisecond,
        /// so 300 ms is 3,000,000 ticks.
        /// </summary>
        private const int ProbeIntervalMs = 300;
        private const int RefreshIntervalMs = 300;

        /// <summary>
        /// Cached controller and its GameObject; the ID is how a newly appeared page is detected,
        /// and _lastSignature holds the content last spoken.
        /// </summary>
        private Component _controller;
        private GameObject _root;
        private int _rootId;
        private string _lastSignature = string.Empty;
        private long _nextProbeTicks;
        private long _nextRefreshTicks;
        private long _lastDiagnosticTicks;

        /// <summary>
        /// Active only while the cached root is still visible, not merely non-null.
        /// </summary>
        public bool IsActive
        {
            get { return _root != null && IsVisible(_root); }
        }

        /// <summary>
        /// Unlike the menu version, only objects at or below the root count; ancestors of the root
        /// are not claimed.
        /// </summary>
        public bool OwnsObject(object instance)
        {
            GameObject gameObject = ResolveGameObject(instance);
            return gameObject != null &&
                   _root != null &&
                   IsVisible(_root) &&
                   AreRelated(gameObject.transform, _root.transform);
        }

        /// <summary>
        /// Returns false only when no visible controller is found, which resets state. Every other
        /// path returns true, including while throttled or waiting.
        /// </summary>
        public bool Tick()
        {
            Component controller = FindController();
            if (controller == null || controller.gameObject == null || !IsVisible(controller.gameObject))
            {
                Reset();
                return false;
            }

            GameObject root = controller.gameObject;
            int rootId = root.GetInstanceID();
            // A new page clears the signature and the refresh timer, so its content is built on
            // this same Tick and is sure to be announced.
            if (rootId != _rootId)
            {
                _controller = controller;
                _root = root;
                _rootId = rootId;
                _lastSignature = string.Empty;
                _nextRefreshTicks = 0L;
                Log("Attach root=" + SafeName(root) +
                    " controller=" + controller.GetType().FullName +
                    " ready=" + IsReadyToAnnounce(controller));
            }

            long now = DateTime.UtcNow.Ticks;
            // The page is rebuilt at most once every 300 ms; frames in between still return true.
            if (now < _nextRefreshTicks)
            {
                return true;
            }
            _nextRefreshTicks = now + (RefreshIntervalMs * TimeSpan.TicksPerMillisecond);

            // Text is not read while the title-button canvas is still fading in, so a half-shown
            // page is not announced.
            if (!IsReadyToAnnounce(controller))
            {
                LogThrottled("Waiting root=" + SafeName(root) +
                             " titleButtonCanvas=" + DescribeCanvasGroup(GetFieldValue(controller, "_titleButtonCanvas") as CanvasGroup));
                return true;
            }

            PageContent content = BuildContent(controller);
            // An empty Text means that neither title nor description has appeared yet, so the page
            // is polled again at the next interval.
            if (content.Text.Length == 0)
            {
                LogThrottled("Waiting text root=" + SafeName(root) +
                             " title=" + Preview(content.Title) +
                             " descCount=" + content.DescriptionCount +
                             " buttonCount=" + content.ButtonCount);
                return true;
            }

            // Speaks only when the signature differs from the last one spoken. A later change in
            // description, for example, reads the whole page again.
            if (content.Signature != _lastSignature)
            {
                _lastSignature = content.Signature;
                Log("Announce root=" + SafeName(root) +
                    " title=" + Preview(content.Title) +
                    " descCount=" + content.DescriptionCount +
                    " buttonCount=" + content.ButtonCount +
                    " text=" + Preview(content.Text));
                AccessibilityRuntime.AnnounceReadOnly(
                    "game-over-page:" + rootId + ":" + DateTime.UtcNow.Ticks,
                    content.Text);
            }
            return true;
        }

        /// <summary>
        /// Leaves _nextProbeTicks alone, so the scene search stays throttled across a reset.
        /// </summary>
        public void Reset()
        {
            if (_rootId != 0)
            {
                Log("Reset root=" + SafeName(_root));
            }
            _controller = null;
            _root = null;
            _rootId = 0;
            _lastSignature = string.Empty;
            _nextRefreshTicks = 0L;
            _lastDiagnosticTicks = 0L;
        }

        /// <summary>
        /// Reuses the cached controller while it stays visible. Otherwise it clears the cache and
        /// searches the scene at most once per ProbeIntervalMs; between probes it returns null, and
        /// Tick treats that as no page.
        /// </summary>
        private Component FindController()
        {
            if (_controller != null && _controller.gameObject != null && IsVisible(_controller.gameObject))
            {
                return _controller;
            }

            _controller = null;
            _root = null;

            long now = DateTime.UtcNow.Ticks;
            if (now < _nextProbeTicks)
            {
                return null;
            }
            _nextProbeTicks = now + (ProbeIntervalMs * TimeSpan.TicksPerMillisecond);

            Component found = StoryHudReader.FindFirstActiveComponent("Mortal.Core.GameOverController");
            if (found != null && found.gameObject != null)
            {
                _controller = found;
                _root = found.gameObject;
            }
            return _controller;
        }

        /// <summary>
        /// With no _titleButtonCanvas field the page counts as ready at once. Otherwise the canvas
        /// must be active, interactable and above alpha 0.8; at alpha 0.5 mid-fade, for example, it
        /// waits.
        /// </summary>
        private static bool IsReadyToAnnounce(Component controller)
        {
            CanvasGroup titleButtonCanvas = GetFieldValue(controller, "_titleButtonCanvas") as CanvasGroup;
            if (titleButtonCanvas == null)
            {
                return true;
            }
            return titleButtonCanvas.gameObject != null &&
                   titleButtonCanvas.gameObject.activeInHierarchy &&
                   titleButtonCanvas.alpha > 0.8f &&
                   titleButtonCanvas.interactable;
        }

        /// <summary>
        /// The title is the first non-empty of the two title fields. Descriptions come from both
        /// containers, with duplicates removed. Button labels come from the reload and title
        /// buttons. Text is blanked when there is no title and no description, so button labels
        /// alone are never spoken.
        /// </summary>
        private static PageContent BuildContent(Component controller)
        {
            string title = FirstNonEmpty(new[]
            {
                ReadTextObject(GetFieldValue(controller, "_titleText")),
                ReadTextObject(GetFieldValue(controller, "_horizontalTitleText"))
            });
            List<string> descriptions = new List<string>();
            AddVisibleTextChildren(descriptions, GetFieldValue(controller, "_descContainer") as Component);
            AddVisibleTextChildren(descriptions, GetFieldValue(controller, "_horizontalDescContainer") as Component);

            List<string> buttons = new List<string>();
            AddButtonLabel(buttons, GetFieldValue(controller, "_reloadButton") as Button);
            AddButtonLabel(buttons, GetFieldValue(controller, "_titleButton") as Button);

            string text = GameOverPageText.Summary(title, descriptions, buttons);
            if ((AccessibleText.Clean(title).Length == 0) &&
                descriptions.Count == 0)
            {
                text = string.Empty;
            }
            // The signature is built from the parts, not the joined Text, so a change in any part,
            // button labels included, registers even while Text stays blank.
            string signature = AccessibleText.Clean(title) + "|" + JoinForSignature(descriptions) + "|" + JoinForSignature(buttons);
            return new PageContent(text, signature, title, descriptions.Count, buttons.Count);
        }

        /// <summary>
        /// The false argument skips inactive children, and IsVisible also drops texts under a
        /// zero-alpha CanvasGroup. uGUI texts are added before TextMeshPro texts, each in hierarchy
        /// order.
        /// </summary>
        private static void AddVisibleTextChildren(List<string> items, Component root)
        {
            if (items == null || root == null || root.gameObject == null || !IsVisible(root.gameObject))
            {
                return;
            }

            Text[] texts = root.GetComponentsInChildren<Text>(false);
            for (int i = 0; i < texts.Length; i++)
            {
                Text text = texts[i];
                if (text != null && text.gameObject != null && IsVisible(text.gameObject))
                {
                    AddDistinct(items, text.text);
                }
            }

            TMPro.TMP_Text[] tmps = root.GetComponentsInChildren<TMPro.TMP_Text>(false);
            for (int i = 0; i < tmps.Length; i++)
            {
                TMPro.TMP_Text text = tmps[i];
                if (text != null && text.gameObject != null && IsVisible(text.gameObject))
                {
                    AddDistinct(items, text.text);
                }
            }
        }

        /// <summary>
        /// Hidden buttons add nothing; a visible one adds its label through AddDistinct.
        /// </summary>
        private static void AddButtonLabel(List<string> items, Button button)
        {
            if (items == null || button == null || button.gameObject == null || !IsVisible(button.gameObject))
            {
                return;
            }
            string label = UiTextReader.GetLabel(button.gameObject);
            AddDistinct(items, label);
        }

        /// <summary>
        /// Cleans the value, then skips it if it is empty, a lone "X" or "×", or already in the
        /// list, so each string appears at most once in first-seen order.
        /// </summary>
        private static void AddDistinct(List<string> items, string value)
        {
            string text = AccessibleText.Clean(value);
            if (text.Length == 0 || text == "X" || text == "×" || items.Contains(text))
            {
                return;
            }
            items.Add(text);
        }

        /// <summary>
        /// Returns the first value that is non-empty after cleaning, or an empty string.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                string text = AccessibleText.Clean(values[i]);
                if (text.Length > 0)
                {
                    return text;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Joins cleaned items with "|"; ["a", "b"] gives "a|b", and an empty or null list gives an
        /// empty string.
        /// </summary>
        private static string JoinForSignature(List<string> items)
        {
            string joined = string.Empty;
            if (items == null)
            {
                return joined;
            }
            for (int i = 0; i < items.Count; i++)
            {
                if (joined.Length > 0)
                {
                    joined += "|";
                }
                joined += AccessibleText.Clean(items[i]);
            }
            return joined;
        }

        /// <summary>
        /// Reads a uGUI Text or a TextMeshPro text; any other value, null included, gives an empty
        /// string.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            Text uguiText = value as Text;
            if (uguiText != null)
            {
                return AccessibleText.Clean(uguiText.text);
            }
            TMPro.TMP_Text tmpText = value as TMPro.TMP_Text;
            return tmpText != null ? AccessibleText.Clean(tmpText.text) : string.Empty;
        }

        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                FieldInfo field = type.GetField(
                    fieldName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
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
        /// Accepts a GameObject directly or takes the GameObject of a Component; anything else
        /// gives null.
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
        /// One-way check: walks up from candidate and is true only if root is candidate or one of
        /// its ancestors.
        /// </summary>
        private static bool AreRelated(Transform candidate, Transform root)
        {
            if (candidate == null || root == null)
            {
                return false;
            }
            Transform current = candidate;
            while (current != null)
            {
                if (current == root)
                {
                    return true;
                }
                current = current.parent;
            }
            return false;
        }

        /// <summary>
        /// Same rule as the menu navigator: active in the hierarchy and not under an active
        /// CanvasGroup at alpha 0.01 or below.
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
        /// Diagnostic form, such as "&lt;name&gt;:alpha=0.50:interactable=True", or "null".
        /// </summary>
        private static string DescribeCanvasGroup(CanvasGroup group)
        {
            if (group == null)
            {
                return "null";
            }
            return SafeName(group.gameObject) + ":alpha=" + group.alpha.ToString("0.00") + ":interactable=" + group.interactable;
        }

        private static string SafeName(GameObject gameObject)
        {
            return gameObject != null ? gameObject.name : "null";
        }

        /// <summary>
        /// Shortens cleaned text to its first 80 characters plus "..." for logs; shorter text is
        /// returned whole.
        /// </summary>
        private static string Preview(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            return cleaned.Length <= 80 ? cleaned : cleaned.Substring(0, 80) + "...";
        }

        /// <summary>
        /// Writes the message only when RuntimeScanPolicy.TryMarkProbe accepts the current ticks
        /// against _lastDiagnosticTicks with 2000; that call can update the field through ref.
        /// </summary>
        private void LogThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastDiagnosticTicks, 2000))
            {
                return;
            }
            Log(message);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("GameOverPageNavigator " + message);
        }

        /// <summary>
        /// Text is what gets spoken, Signature drives change detection, and Title and the two
        /// counts are used only in log lines.
        /// </summary>
        private struct PageContent
        {
            public readonly string Text;
            public readonly string Signature;
            public readonly string Title;
            public readonly int DescriptionCount;
            public readonly int ButtonCount;

            public PageContent(string text, string signature, string title, int descriptionCount, int buttonCount)
            {
                Text = text;
                Signature = signature;
                Title = title;
                DescriptionCount = descriptionCount;
                ButtonCount = buttonCount;
            }
        }
    }

    /// <summary>
    /// Builds the single spoken string for the game-over page.
    /// </summary>
    internal static class GameOverPageText
    {
        /// <summary>
        /// Order is the fixed heading, then title, descriptions and buttons. A value already
        /// present is skipped across all groups: title "A", descriptions ["B", "A"] and buttons
        /// ["C"] give heading，A，B，C.
        /// </summary>
        public static string Summary(string title, IEnumerable<string> descriptions, IEnumerable<string> buttons)
        {
            List<string> parts = new List<string>();
            AddPart(parts, "死亡结局");
            AddPart(parts, title);
            AddParts(parts, descriptions);
            AddParts(parts, buttons);
            return Join(parts);
        }

        /// <summary>
        /// A null sequence adds nothing.
        /// </summary>
        private static void AddParts(List<string> parts, IEnumerable<string> values)
        {
            if (values == null)
            {
                return;
            }
            foreach (string value in values)
            {
                AddPart(parts, value);
            }
        }

        /// <summary>
        /// Cleans the value and drops it if empty or equal to a part already added.
        /// </summary>
        private static void AddPart(List<string> parts, string value)
        {
            string text = AccessibleText.Clean(value);
            if (text.Length == 0 || parts.Contains(text))
            {
                return;
            }
            parts.Add(text);
        }

        /// <summary>
        /// Parts are separated by the full-width comma "，"; an empty list gives an empty string.
        /// </summary>
        private static string Join(List<string> parts)
        {
            string result = string.Empty;
            for (int i = 0; i < parts.Count; i++)
            {
                if (result.Length > 0)
                {
                    result += "，";
                }
                result += parts[i];
            }
            return result;
        }
    }
}
