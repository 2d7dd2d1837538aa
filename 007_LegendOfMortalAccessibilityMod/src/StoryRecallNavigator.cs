/*
 * Gives keyboard navigation over the game's story recall (narrative log) screen. Each Tick looks
 * for an open recall surface by reflection. It rebuilds the list of spoken lines when the refresh
 * gate reports a changed signature; otherwise it turns Up, Down, Home and End into moves through
 * that list and announces the chosen item. Items come from the first source that yields any: the
 * Fungus narrative log history, then entry display components, then the log menu's text, then
 * visible Text and TMP_Text under the root. State persists between ticks, and Reset clears it on
 * any tick that finds no recall surface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    internal sealed class StoryRecallNavigator
    {
        /// <summary>
        /// Announcement strings in recall order. Refresh rebuilds them and Reset clears them, and
        /// StoryRecallText.AddEntry keeps empty and duplicate entries out.
        /// </summary>
        private readonly List<string> _items = new List<string>();
        /// <summary>
        /// Decides from the root instance id and BuildRecallSignature whether the list must be
        /// rebuilt; Reset clears it along with the rest of the state.
        /// </summary>
        private readonly RuntimeRefreshGate _refreshGate = new RuntimeRefreshGate();

        /// <summary>
        /// Component the current root was found from (log menu or entry UI); null when no recall
        /// surface is open.
        /// </summary>
        private Component _rootComponent;
        private GameObject _root;
        /// <summary>
        /// Instance id of the attached root, used as part of every item announcement key.
        /// </summary>
        private int _lastRootId;
        private int _lastItemCount;
        private long _lastDiagnosticTicks;
        /// <summary>
        /// Position in _items, or -1 when nothing is selected or the list is empty.
        /// </summary>
        private int _index = -1;

        /// <summary>
        /// True only while a root is attached and still passes IsVisible. It does not search for a
        /// new root, so it reflects the last Tick.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _root != null && IsVisible(_root);
            }
        }

        /// <summary>
        /// Returns false after clearing state when no recall surface is open, and true otherwise,
        /// including ticks with no key input.
        /// </summary>
        public bool Tick()
        {
            GameObject root = FindActiveRecallRoot();
            if (root == null)
            {
                Reset();
                return false;
            }

            _root = root;
            int rootId = root.GetInstanceID();
            // A refresh happens on first attach and whenever the gate reports a change. For
            // example, a history count going from 12 to 13 changes the signature.
            bool shouldRefresh = _refreshGate.ShouldRefresh(rootId, BuildRecallSignature(root));
            if (shouldRefresh)
            {
                Refresh(root);
                _lastRootId = rootId;
                _lastItemCount = _items.Count;
                // After a rebuild the selection jumps to the last item, the newest log entry, so
                // the latest line is heard first. An empty list gives -1.
                _index = _items.Count > 0 ? _items.Count - 1 : -1;
                LogRecall("Attach root=" + root.name + " items=" + _items.Count);
                AnnounceCurrent();
                // A refresh consumes the tick, so an arrow key pressed on that same tick is not
                // handled.
                return true;
            }

            // Only one key is handled per tick, checked in the order Up, Down, Home, End, so Up
            // wins when several are pressed together.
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

            if (Input.GetKeyDown(KeyCode.Home))
            {
                MoveToEdge(false);
                return true;
            }

            if (Input.GetKeyDown(KeyCode.End))
            {
                MoveToEdge(true);
                return true;
            }

            // Throttled so that an open recall screen with no input writes at most one diagnostic
            // line per second.
            LogRecallThrottled("Tick root=" + root.name + " items=" + _items.Count + " index=" + _index);
            return true;
        }

        private void Move(int direction)
        {
            // On an empty list the index stays as it is, and the move is logged instead of
            // announced.
            if (_items.Count == 0)
            {
                LogRecall("Move direction=" + direction + " empty");
                return;
            }

            int previous = _index;
            // Moves are clamped, not wrapped: with 5 items, Down from index 4 stays at 4 and Up
            // from 0 stays at 0.
            _index = StoryRecallText.MoveIndex(_index, direction, _items.Count);
            LogRecall("Move direction=" + direction + " from=" + previous + " to=" + _index + " count=" + _items.Count);
            AnnounceCurrent();
        }

        private void MoveToEdge(bool last)
        {
            int previous = _index;
            // With an empty list this gives -1, and AnnounceCurrent then speaks the empty-recall
            // message.
            _index = StoryRecallText.EdgeIndex(last, _items.Count);
            LogRecall("MoveToEdge last=" + last + " from=" + previous + " to=" + _index + " count=" + _items.Count);
            AnnounceCurrent();
        }

        /// <summary>
        /// Speaks the selected item, or a fixed empty-recall message when the index is out of
        /// range, including -1.
        /// </summary>
        private void AnnounceCurrent()
        {
            if (_index < 0 || _index >= _items.Count)
            {
                // The key includes the current tick count, so each call produces a distinct key
                // even when the same message repeats.
                AccessibilityRuntime.AnnounceReadOnly("story-recall-empty:" + DateTime.UtcNow.Ticks, "回想为空");
                return;
            }

            // The key combines root id, index and tick count, so re-reading the same item still
            // produces a new key.
            AccessibilityRuntime.AnnounceReadOnly("story-recall:" + _lastRootId + ":" + _index + ":" + DateTime.UtcNow.Ticks, _items[_index]);
        }

        /// <summary>
        /// Rebuilds _items from the first source that yields at least one item, trying history,
        /// entry UI, menu, then visible text. Each source appends to the list cleared here, and a
        /// source that adds nothing leaves the list empty for the next one.
        /// </summary>
        private void Refresh(GameObject root)
        {
            _items.Clear();
            if (root == null)
            {
                return;
            }

            if (AddNarrativeLogHistoryItems())
            {
                LogRecall("Refresh source=history root=" + root.name + " entries=" + _items.Count + " first=" + PreviewItem(0) + " last=" + PreviewItem(_items.Count - 1));
                return;
            }

            // Entry UI and menu are searched for among active objects under the root, including
            // the root itself.
            Component entryUi = GetComponentByType(root, "Fungus.NarrativeLogEntryUI");
            if (entryUi != null && AddEntryUiItems(entryUi))
            {
                LogRecall("Refresh source=entryUi root=" + root.name + " entries=" + _items.Count + " first=" + PreviewItem(0) + " last=" + PreviewItem(_items.Count - 1));
                return;
            }

            Component menu = GetComponentByType(root, "Fungus.NarrativeLogMenu");
            if (menu != null && AddMenuItems(menu))
            {
                LogRecall("Refresh source=menu root=" + root.name + " entries=" + _items.Count + " first=" + PreviewItem(0) + " last=" + PreviewItem(_items.Count - 1));
                return;
            }

            // Last resort. It runs even if it adds nothing, which leaves an empty list.
            AddVisibleTextItems(root);
            LogRecall("Refresh source=visibleText root=" + root.name + " entries=" + _items.Count + " first=" + PreviewItem(0) + " last=" + PreviewItem(_items.Count - 1));
        }

        /// <summary>
        /// Builds the change key for the refresh gate. When the history is reachable, the key is
        /// "history:" plus the entry count plus the cleaned name and text of the last entry, so a
        /// new or edited final entry changes it. Otherwise it is the root's direct child count, or
        /// an empty string for a null root.
        /// </summary>
        private string BuildRecallSignature(GameObject root)
        {
            object narrativeLog = GetNarrativeLog();
            object history = GetFieldValue(narrativeLog, "history");
            IList entries = GetFieldValue(history, "entries") as IList;
            if (entries != null)
            {
                object lastEntry = entries.Count > 0 ? entries[entries.Count - 1] : null;
                return "history:" + entries.Count + ":" + AccessibleText.Clean(GetFieldValue(lastEntry, "name") as string) + ":" + AccessibleText.Clean(GetFieldValue(lastEntry, "text") as string);
            }

            return root != null ? "root-children:" + root.transform.childCount : string.Empty;
        }

        /// <summary>
        /// Reads each visible display's data object, first through a ToDisplay property and then a
        /// toDisplay field, and adds its name and text. When neither gives an object, it reads the
        /// display's name and story text fields instead. Returns true only if the list is non-empty
        /// afterwards.
        /// </summary>
        private bool AddEntryUiItems(Component entryUi)
        {
            IList displays = GetFieldValue(entryUi, "entryDisplays") as IList;
            if (displays == null)
            {
                return false;
            }

            for (int i = 0; i < displays.Count; i++)
            {
                Component display = displays[i] as Component;
                if (display == null || display.gameObject == null || !IsVisible(display.gameObject))
                {
                    continue;
                }

                object entry = GetPropertyValue(display, "ToDisplay");
                if (entry == null)
                {
                    entry = GetFieldValue(display, "toDisplay");
                }
                StoryRecallText.AddEntry(_items, GetFieldValue(entry, "name") as string, GetFieldValue(entry, "text") as string);
                if (entry == null)
                {
                    StoryRecallText.AddEntry(
                        _items,
                        ReadTextObject(GetFieldValue(display, "nameTextField")),
                        ReadTextObject(GetFieldValue(display, "storyTextField")));
                }
            }

            return _items.Count > 0;
        }

        /// <summary>
        /// Tries the history list again, then the menu's text adapter, then the log's
        /// GetPrettyHistory result. Whatever text it gets is split into items by AddPrettyHistory.
        /// </summary>
        private bool AddMenuItems(Component menu)
        {
            if (AddNarrativeLogHistoryItems())
            {
                LogRecall("AddMenuItems source=history entries=" + _items.Count);
                return true;
            }

            object adapter = GetFieldValue(menu, "narLogViewtextAdapter");
            string text = ReadTextAdapter(adapter);
            if (text.Length == 0)
            {
                object log = GetNarrativeLog();
                if (log != null)
                {
                    object maxEntry = GetFieldValue(menu, "_maxLogEntry");
                    // The arguments are true and the menu's _maxLogEntry value as read.
                    // InvokeMethod matches only by name and argument count and returns null on any
                    // exception, which becomes an empty string here.
                    object pretty = InvokeMethod(log, "GetPrettyHistory", true, maxEntry);
                    text = pretty as string ?? string.Empty;
                }
            }

            StoryRecallText.AddPrettyHistory(_items, text);
            LogRecall("AddMenuItems source=text entries=" + _items.Count + " rawLength=" + text.Length);
            return _items.Count > 0;
        }

        /// <summary>
        /// Adds every history entry in list order as a speaker and text pair. Returns false when
        /// the log, its history or the entries list can't be reached, and also when they add
        /// nothing.
        /// </summary>
        private bool AddNarrativeLogHistoryItems()
        {
            object narrativeLog = GetNarrativeLog();
            object history = GetFieldValue(narrativeLog, "history");
            IList entries = GetFieldValue(history, "entries") as IList;
            if (entries == null)
            {
                return false;
            }

            for (int i = 0; i < entries.Count; i++)
            {
                object entry = entries[i];
                StoryRecallText.AddEntry(
                    _items,
                    GetFieldValue(entry, "name") as string,
                    GetFieldValue(entry, "text") as string);
            }

            return _items.Count > 0;
        }

        /// <summary>
        /// Adds all Unity Text first and then all TMP_Text, so the order goes by component type
        /// before hierarchy. Empty strings and lone "X" or "×" labels are skipped.
        /// </summary>
        private void AddVisibleTextItems(GameObject root)
        {
            // Passing false leaves out inactive objects, and IsVisible then also drops text hidden
            // by a near-transparent CanvasGroup.
            Text[] unityTexts = root.GetComponentsInChildren<Text>(false);
            for (int i = 0; i < unityTexts.Length; i++)
            {
                Text text = unityTexts[i];
                if (text == null || text.gameObject == null || !IsVisible(text.gameObject))
                {
                    continue;
                }

                string value = AccessibleText.Clean(text.text);
                if (value.Length == 0 || value == "X" || value == "×")
                {
                    continue;
                }

                StoryRecallText.AddEntry(_items, string.Empty, value);
            }

            TMP_Text[] tmpTexts = root.GetComponentsInChildren<TMP_Text>(false);
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                TMP_Text text = tmpTexts[i];
                if (text == null || text.gameObject == null || !IsVisible(text.gameObject))
                {
                    continue;
                }

                string value = AccessibleText.Clean(text.text);
                if (value.Length == 0 || value == "X" || value == "×")
                {
                    continue;
                }

                StoryRecallText.AddEntry(_items, string.Empty, value);
            }
        }

        /// <summary>
        /// Finds the recall surface and records the component it came from. An open log menu wins
        /// over an entry UI.
        /// </summary>
        private GameObject FindActiveRecallRoot()
        {
            // A replay is an overlay over prose/dialogue. Its own log
            // entry content may still look "visible", so only attach from this
            // explicit recall surface, never from the underlying story feed.
            Component menu = StoryHudReader.FindFirstActiveComponent("Fungus.NarrativeLogMenu");
            if (menu != null && IsVisible(menu.gameObject) && IsNarrativeLogMenuOpen(menu))
            {
                _rootComponent = menu;
                object group = GetFieldValue(menu, "narrativeLogMenuGroup");
                Component groupComponent = group as Component;
                // The menu group's object is used as the root when it is visible; otherwise the
                // menu's own object is used.
                if (groupComponent != null && groupComponent.gameObject != null && IsVisible(groupComponent.gameObject))
                {
                    return groupComponent.gameObject;
                }

                return menu.gameObject;
            }

            Component entryUi = StoryHudReader.FindFirstActiveComponent("Fungus.NarrativeLogEntryUI");
            if (entryUi != null && IsVisible(entryUi.gameObject))
            {
                _rootComponent = entryUi;
                return entryUi.gameObject;
            }

            _rootComponent = null;
            return null;
        }

        /// <summary>
        /// The menu counts as open when the narrativeLogActive field is true, or when its menu
        /// group is an active CanvasGroup with alpha above 0.05. A missing or non-bool field falls
        /// through to the group check.
        /// </summary>
        private static bool IsNarrativeLogMenuOpen(Component menu)
        {
            object active = GetFieldValue(menu, "narrativeLogActive");
            if (active is bool && (bool)active)
            {
                return true;
            }

            CanvasGroup group = GetFieldValue(menu, "narrativeLogMenuGroup") as CanvasGroup;
            return group != null && group.gameObject.activeInHierarchy && group.alpha > 0.05f;
        }

        /// <summary>
        /// Reads a Text property or, failing that, a text field. Anything that is not a string
        /// gives an empty string rather than null.
        /// </summary>
        private static string ReadTextAdapter(object adapter)
        {
            object value = GetPropertyValue(adapter, "Text");
            if (value == null)
            {
                value = GetFieldValue(adapter, "text");
            }

            return value as string ?? string.Empty;
        }

        /// <summary>
        /// Accepts a Unity Text, a TMP_Text or a plain string and returns its cleaned text.
        /// </summary>
        private static string ReadTextObject(object value)
        {
            Text unityText = value as Text;
            if (unityText != null)
            {
                return AccessibleText.Clean(unityText.text);
            }

            TMP_Text tmpText = value as TMP_Text;
            if (tmpText != null)
            {
                return AccessibleText.Clean(tmpText.text);
            }

            return AccessibleText.Clean(value as string);
        }

        /// <summary>
        /// Finds FungusManager by name across loaded assemblies, then reads its static Instance and
        /// that object's NarrativeLog. Each helper returns null for null input, so a missing
        /// manager makes the whole chain yield null.
        /// </summary>
        private static object GetNarrativeLog()
        {
            Type managerType = FindType("Fungus.FungusManager");
            object manager = GetPropertyValue(managerType, "Instance");
            return GetPropertyValue(manager, "NarrativeLog");
        }

        /// <summary>
        /// Logs only when something was attached, so ticks without a recall screen don't each write
        /// a line.
        /// </summary>
        private void Reset()
        {
            if (_root != null || _items.Count > 0)
            {
                LogRecall("Reset");
            }

            _rootComponent = null;
            _root = null;
            _items.Clear();
            _index = -1;
            _lastRootId = 0;
            _lastItemCount = 0;
            // Clearing the gate makes the next root found count as new, so it is refreshed.
            _refreshGate.Reset();
        }

        private void LogRecallThrottled(string message)
        {
            long now = DateTime.UtcNow.Ticks;
            // TicksPerSecond is 10,000,000, so a message within one second of the last logged one
            // is dropped.
            if (now - _lastDiagnosticTicks < TimeSpan.TicksPerSecond)
            {
                return;
            }

            _lastDiagnosticTicks = now;
            LogRecall(message);
        }

        private static void LogRecall(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("StoryRecallNavigator " + message);
        }

        /// <summary>
        /// Returns the first 40 characters of an item for log lines, or empty for an out-of-range
        /// index such as -1 on an empty list.
        /// </summary>
        private string PreviewItem(int index)
        {
            if (index < 0 || index >= _items.Count)
            {
                return string.Empty;
            }

            string item = _items[index];
            return item.Length <= 40 ? item : item.Substring(0, 40);
        }

        /// <summary>
        /// Returns the first active component in the subtree whose full type name matches exactly;
        /// subclasses with other names don't match.
        /// </summary>
        private static Component GetComponentByType(GameObject root, string fullTypeName)
        {
            if (root == null)
            {
                return null;
            }

            Component[] components = root.GetComponentsInChildren<Component>(false);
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
        /// The first loaded assembly that defines the type wins; returns null if none does.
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
        /// Walks from the runtime type up through its base types and calls the first instance
        /// method with the given name and argument count. Parameter types are not compared. Any
        /// exception, including an argument mismatch, returns null, and so does finding no match.
        /// </summary>
        private static object InvokeMethod(object instance, string methodName, params object[] arguments)
        {
            Type type = instance != null ? instance.GetType() : null;
            while (type != null)
            {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < methods.Length; i++)
                {
                    if (methods[i].Name != methodName)
                    {
                        continue;
                    }

                    ParameterInfo[] parameters = methods[i].GetParameters();
                    if (parameters.Length != arguments.Length)
                    {
                        continue;
                    }

                    try
                    {
                        return methods[i].Invoke(instance, arguments);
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
            // Passing a Type reads a static member with a null receiver; passing an object reads
            // the member from that object.
            Type type = instance as Type ?? (instance != null ? instance.GetType() : null);
            object receiver = instance is Type ? null : instance;
            // Base types are walked because reflection on a derived type does not return private
            // members declared in its bases.
            while (type != null)
            {
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                if (property != null)
                {
                    try
                    {
                        return property.GetValue(receiver, null);
                    }
                    catch
                    {
                        // A getter that throws gives null, the same result as a missing property.
                        return null;
                    }
                }

                type = type.BaseType;
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetPropertyValue, but for fields. Returns null for a null instance, a
        /// missing field or a failing read.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            Type type = instance as Type ?? (instance != null ? instance.GetType() : null);
            object receiver = instance is Type ? null : instance;
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                if (field != null)
                {
                    try
                    {
                        return field.GetValue(receiver);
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
        /// Visible means active in the hierarchy, with no CanvasGroup on the object or any ancestor
        /// at alpha 0.01 or below.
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
    }
}
