/*
 * Announces the lone action when a screen offers exactly one. Tick probes the scene for either a
 * visible custom menu dialog with a single readable active button or a single visible
 * free-position controller, and the dialog takes precedence. The found target is cached and reused
 * until the probe interval passes, after which it is resolved again to refresh its text. Attaching
 * to a new root announces its text once. While a target stays attached, Up or Down announces that
 * only one item exists. Reset clears all state; it runs when no valid target is found, so the next
 * target found is announced as new.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Reflection;

namespace LegendOfMortalAccessibilityMod;

internal sealed class FreePositionActionNavigator
{
    /// <summary>
    /// Converted to DateTime ticks (100 ns each) by multiplying by 10000, so 300 ms is 3,000,000
    /// ticks.
    /// </summary>
    private const int ProbeIntervalMs = 300;

    private static void Log(string message)
    {
        AccessibilityRuntime.WriteDiagnostic("FreePositionActionNavigator " + message);
    }

    /// <summary>
    /// Instance ID of the attached root; zero means nothing is attached, which IsActive reports.
    /// </summary>
    private int _rootId;
    private Object _current;
    private string _currentText = string.Empty;
    private string _currentSource = string.Empty;
    /// <summary>
    /// Time of the last throttled log line. Reset zeroes it, so the first throttled message after a
    /// reset is written at once.
    /// </summary>
    private long _lastDiagnosticTicks;
    private ActionTarget _cachedTarget;
    /// <summary>
    /// No scene scan happens before this tick count. It is set after every probe, whether or not
    /// the probe succeeded.
    /// </summary>
    private long _nextProbeTicks;

    public bool IsActive
    {
        get { return _rootId != 0; }
    }

    /// <summary>
    /// Returns true while a valid target is attached, whether or not an arrow key was handled. It
    /// returns false when there is no target or while waiting for the next probe.
    /// </summary>
    public bool Tick()
    {
        if (!TryGetCachedTarget(out var target))
        {
            var now = System.DateTime.UtcNow.Ticks;
            if (now < _nextProbeTicks)
            {
                return false;
            }

            // When the EventSystem selection sits under a visible position controller, no scan is
            // made. The cache is cleared and the next probe is pushed back a full interval.
            if (IsSelectedPositionControllerActive())
            {
                _cachedTarget = default;
                _nextProbeTicks = now + ProbeIntervalMs * 10000L;
                LogThrottled("Probe skipped because current selection is a free-position map controller selected=" + CurrentSelectedObjectName());
                return false;
            }

            // A failed scan also sets the next probe time, so an empty scene is rescanned at most
            // every 300 ms rather than every call.
            target = ResolveSingleActionTarget();
            if (target.IsValid)
            {
                _cachedTarget = target;
                _nextProbeTicks = now + ProbeIntervalMs * 10000L;
            }
            else
            {
                _cachedTarget = default;
                _nextProbeTicks = now + ProbeIntervalMs * 10000L;
            }
        }

        // Reset makes the next valid target count as a new root, so it is announced again.
        if (!target.IsValid)
        {
            Reset();
            return false;
        }

        var rootId = target.RootId;
        // The announcement key embeds the root ID and the current ticks, so it differs on every
        // attach.
        if (rootId != _rootId)
        {
            _rootId = rootId;
            _current = target.Root;
            _currentText = target.Text;
            _currentSource = target.Source;
            Log("Attach source=" + _currentSource + " root=" + ObjectName(target.Root) + " text=" + Preview(target.Text));
            AccessibilityRuntime.AnnounceReadOnly("free-position-action:" + _rootId + ":" + System.DateTime.UtcNow.Ticks, target.Text);
        }
        else
        {
            _current = target.Root;
            _currentSource = target.Source;
            // Text changes on the same root are only logged, not re-announced.
            if (target.Text != _currentText)
            {
                Log("Text changed source=" + _currentSource + " root=" + ObjectName(target.Root) + " before=" + Preview(_currentText) + " after=" + Preview(target.Text));
                _currentText = target.Text;
            }
        }

        LogThrottled("Tick source=" + _currentSource + " root=" + ObjectName(target.Root) + " selected=" + CurrentSelectedObjectName() + " text=" + Preview(_currentText));
        // Both arrows get the same reply, because with one item there is nowhere to move.
        if (UnityEngine.Input.GetKeyDown(KeyCode.UpArrow) || UnityEngine.Input.GetKeyDown(KeyCode.DownArrow))
        {
            Log("Move clamped single item source=" + _currentSource + " root=" + ObjectName(target.Root) + " key=" + (UnityEngine.Input.GetKeyDown(KeyCode.UpArrow) ? "UpArrow" : "DownArrow") + " text=" + Preview(_currentText));
            AccessibilityRuntime.AnnounceReadOnly("free-position-single:" + _rootId + ":" + System.DateTime.UtcNow.Ticks, FreePositionText.OnlyOneItem(_currentText));
            return true;
        }

        return true;
    }

    public void Reset()
    {
        if (_rootId != 0)
        {
            Log("Reset root=" + ObjectName(_current));
        }
        _rootId = 0;
        _current = null;
        _currentText = string.Empty;
        _currentSource = string.Empty;
        _cachedTarget = default;
        _lastDiagnosticTicks = 0;
    }

    /// <summary>
    /// The cache is dropped at once if its root is gone or hidden. Even a healthy cache is refused
    /// once the probe time arrives, so Tick re-resolves it.
    /// </summary>
    private bool TryGetCachedTarget(out ActionTarget target)
    {
        target = default;
        if (!_cachedTarget.IsValid)
        {
            return false;
        }

        var now = System.DateTime.UtcNow.Ticks;
        var root = ResolveGameObject(_cachedTarget.Root);
        if (root == null || !IsVisible(root))
        {
            _cachedTarget = default;
            return false;
        }

        if (now >= _nextProbeTicks)
        {
            // Probe interval elapsed; resolve the target again to refresh its text.
            return false;
        }

        target = _cachedTarget;
        return true;
    }

    private ActionTarget ResolveSingleActionTarget()
    {
        var menuTarget = ResolveSingleMenuButton();
        if (menuTarget.IsValid)
        {
            return menuTarget;
        }

        return ResolveSingleVisiblePosition();
    }

    /// <summary>
    /// Scans every loaded Component and counts visible CustomMenuDialog instances or subclasses,
    /// excluding dice dialogs, that have exactly one active button with readable text. A target
    /// comes back only when exactly one such dialog exists. Two qualifying dialogs give default and
    /// one throttled log line, because neither can be chosen over the other.
    /// </summary>
    private ActionTarget ResolveSingleMenuButton()
    {
        var objects = Object.FindObjectsOfType(typeof(Component));
        var match = default(ActionTarget);
        var activeDialogs = 0;
        var previews = string.Empty;
        for (var index = 0; index < objects.Length; index++)
        {
            var component = objects[index] as Component;
            var type = component != null ? component.GetType() : null;
            if (type == null || !IsTypeOrSubtype(type, "Mortal.Core.CustomMenuDialog") || IsDiceDialog(type) || component.gameObject == null || !IsVisible(component.gameObject))
            {
                continue;
            }

            var buttonMatch = FindSingleActiveDialogButton(component);
            if (!buttonMatch.HasButton)
            {
                // Only dialogs with exactly one active button are supported.
                if (buttonMatch.ActiveCount > 1)
                {
                    AppendPreview(ref previews, ObjectName(component) + " activeButtons=" + buttonMatch.ActiveCount);
                }
                continue;
            }

            var button = buttonMatch.Button;
            var description = UnitySelectionDescriber.DescribeObject(button.gameObject);
            var text = description != null ? AccessibleText.Clean(description.Text) : string.Empty;
            // Text equal to the GameObject name is treated as no label, so the UI text reader is
            // tried next. If that still fails, the dialog is skipped and not counted.
            if (text.Length == 0 || text == button.gameObject.name)
            {
                text = UiTextReader.GetLabel(button.gameObject);
            }

            if (text.Length == 0 || text == button.gameObject.name)
            {
                LogThrottled("Single menu button has no readable text dialog=" + ObjectName(component) + " button=" + ObjectName(button) + " label=" + Preview(text));
                continue;
            }

            activeDialogs++;
            if (activeDialogs == 1)
            {
                match = new ActionTarget(button.gameObject, text, "single-menu-button");
            }

            AppendPreview(ref previews, ObjectName(component) + " button=" + ObjectName(button) + " text=" + Preview(text));
        }

        if (activeDialogs == 1)
        {
            return match;
        }

        if (activeDialogs > 1)
        {
            LogThrottled("Ignore multiple single-button dialogs count=" + activeDialogs + " previews=" + previews);
        }

        return default;
    }

    private ActionTarget ResolveSingleVisiblePosition()
    {
        var selected = FindSelectedPositionController();
        if (selected != null && IsVisible(selected.gameObject))
        {
            var visible = FindVisiblePositionControllers();
            if (visible.Length == 1)
            {
                return BuildPositionTarget(visible[0]);
            }

            LogThrottled("Ignore selected position because visible count=" + visible.Length + " selected=" + ObjectName(selected) + " candidates=" + DescribeComponents(visible));
            return default;
        }

        // Exactly one visible controller is required. Zero gives default silently, and more than
        // one is logged and gives default.
        var positions = FindVisiblePositionControllers();
        if (positions.Length == 1)
        {
            return BuildPositionTarget(positions[0]);
        }

        if (positions.Length > 1)
        {
            LogThrottled("Ignore multiple visible position controllers count=" + positions.Length + " candidates=" + DescribeComponents(positions));
        }

        return default;
    }

    private ActionTarget BuildPositionTarget(Component position)
    {
        // An empty description yields default, which Tick treats as no target and answers with
        // Reset.
        var description = UnitySelectionDescriber.DescribeFreePositionController(position);
        var text = description != null ? AccessibleText.Clean(description.Text) : string.Empty;
        if (text.Length == 0)
        {
            LogThrottled("No readable action root=" + ObjectName(position));
            return default;
        }

        return new ActionTarget(position, text, "single-position-controller");
    }

    private static Component FindSelectedPositionController()
    {
        var selected = UnityEngine.EventSystems.EventSystem.current != null ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : null;
        if (selected == null) return null;
        // Passing true makes GetComponentsInParent include inactive objects; the selection itself
        // and its ancestors are searched.
        return GetParentComponentByType(selected, "Mortal.Free.PositionController");
    }

    private static bool IsSelectedPositionControllerActive()
    {
        var selected = FindSelectedPositionController();
        return selected != null && selected.gameObject != null && IsVisible(selected.gameObject);
    }

    private Component[] FindVisiblePositionControllers()
    {
        var objects = Object.FindObjectsOfType(typeof(Component));
        // The buffer is sized for the worst case and then trimmed to count by the copy below.
        var result = new Component[objects.Length];
        var count = 0;
        for (var index = 0; index < objects.Length; index++)
        {
            var component = objects[index] as Component;
            var type = component != null ? component.GetType() : null;
            // The full name must match exactly, so subclasses are not counted, unlike the dialog
            // check.
            if (type == null || type.FullName != "Mortal.Free.PositionController" || component.gameObject == null || !IsVisible(component.gameObject)) continue;
            result[count] = component;
            count++;
        }

        var visible = new Component[count];
        System.Array.Copy(result, visible, count);
        return visible;
    }

    private static Component GetParentComponentByType(GameObject gameObject, string fullTypeName)
    {
        if (gameObject == null) return null;
        var components = gameObject.GetComponentsInParent<Component>(true);
        for (var index = 0; index < components.Length; index++)
        {
            var type = components[index] != null ? components[index].GetType() : null;
            if (type != null && type.FullName == fullTypeName) return components[index];
        }

        return null;
    }

    /// <summary>
    /// Reads the dialog's "cachedButtons" field by reflection and counts the buttons that are
    /// active, enabled and visible. The count comes back even when no button is returned, so the
    /// caller can log multiples; three cached buttons with two visible give (null, 2).
    /// </summary>
    private static ButtonMatch FindSingleActiveDialogButton(Component dialog)
    {
        var buttons = GetFieldValue(dialog, "cachedButtons") as Button[];
        if (buttons == null || buttons.Length == 0)
        {
            return new ButtonMatch(null, 0);
        }

        Button found = null;
        var activeCount = 0;
        for (var index = 0; index < buttons.Length; index++)
        {
            var button = buttons[index];
            if (button == null || button.gameObject == null || !button.isActiveAndEnabled || !IsVisible(button.gameObject))
            {
                continue;
            }

            activeCount++;
            found = button;
        }

        return activeCount == 1 ? new ButtonMatch(found, activeCount) : new ButtonMatch(null, activeCount);
    }

    private static bool IsTypeOrSubtype(System.Type type, string fullTypeName)
    {
        while (type != null)
        {
            if (type.FullName == fullTypeName) return true;
            type = type.BaseType;
        }

        return false;
    }

    /// <summary>
    /// Walks the base types so that subclasses of the dice dialog are excluded too.
    /// </summary>
    private static bool IsDiceDialog(System.Type type)
    {
        while (type != null)
        {
            if (type.FullName == "Mortal.Story.DiceMenuDialog") return true;
            type = type.BaseType;
        }

        return false;
    }

    /// <summary>
    /// Walks up the base types because Type.GetField with these flags does not return private
    /// fields declared on a base class. A missing field or a failing read returns null.
    /// </summary>
    private static object GetFieldValue(object instance, string fieldName)
    {
        var type = instance != null ? instance.GetType() : null;
        while (type != null)
        {
            var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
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
    /// A GameObject counts as hidden if it or any ancestor is inactive, or if an active CanvasGroup
    /// on it or above it has alpha at or below 0.01. A panel faded to 0 therefore counts as hidden
    /// even while it is active.
    /// </summary>
    private static bool IsVisible(GameObject gameObject)
    {
        if (gameObject == null || !gameObject.activeInHierarchy)
        {
            return false;
        }

        var groups = gameObject.GetComponentsInParent<CanvasGroup>(true);
        for (var index = 0; index < groups.Length; index++)
        {
            var group = groups[index];
            if (group != null && group.gameObject.activeInHierarchy && group.alpha <= 0.01f)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// At most one message per 10,000,000 ticks, which is one second. Messages inside the window
    /// are dropped, not queued.
    /// </summary>
    private void LogThrottled(string message)
    {
        var now = System.DateTime.UtcNow.Ticks;
        if (now - _lastDiagnosticTicks < 10000000L)
        {
            return;
        }

        _lastDiagnosticTicks = now;
        Log(message);
    }

    private static string DescribeComponents(Component[] components)
    {
        if (components == null || components.Length == 0)
        {
            return string.Empty;
        }

        var result = string.Empty;
        // Lists at most eight names to keep log lines short.
        for (var index = 0; index < components.Length && index < 8; index++)
        {
            if (result.Length > 0) result += " | ";
            result += ObjectName(components[index]);
        }

        return result;
    }

    private static string CurrentSelectedObjectName()
    {
        var selected = UnityEngine.EventSystems.EventSystem.current != null ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : null;
        return ObjectName(selected);
    }

    private static GameObject ResolveGameObject(object value)
    {
        var gameObject = value as GameObject;
        if (gameObject != null) return gameObject;
        var component = value as Component;
        return component != null ? component.gameObject : null;
    }

    private static void AppendPreview(ref string previews, string value)
    {
        var clean = AccessibleText.Clean(value);
        // Appending stops once 320 characters are reached, and each entry is cut to 120, so the
        // total can pass 320 by one entry and its separator.
        if (clean.Length == 0 || previews.Length >= 320) return;
        if (previews.Length > 0) previews += " | ";
        previews += clean.Length <= 120 ? clean : clean.Substring(0, 120);
    }

    /// <summary>
    /// Unity's overloaded null check makes a destroyed object fail the first test, so it falls
    /// through to its type name. A null value gives "&lt;null&gt;".
    /// </summary>
    private static string ObjectName(object value)
    {
        var unityObject = value as Object;
        if (unityObject != null) return unityObject.name + "#" + unityObject.GetInstanceID();
        var component = value as Component;
        if (component != null && component.gameObject != null) return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();
        return value != null ? value.GetType().FullName : "<null>";
    }

    private static string Preview(string text)
    {
        var clean = AccessibleText.Clean(text);
        return clean.Length > 80 ? clean.Substring(0, 80) : clean;
    }

    /// <summary>
    /// The default value has a null Root, so IsValid is false, and the &amp;&amp; stops before
    /// reading the null Text.
    /// </summary>
    private struct ActionTarget
    {
        public readonly Object Root;
        public readonly int RootId;
        public readonly string Text;
        public readonly string Source;

        public bool IsValid
        {
            get { return Root != null && RootId != 0 && Text.Length > 0; }
        }

        public ActionTarget(Object root, string text, string source)
        {
            Root = root;
            // The ID is captured at construction, so it stays fixed even after the object is
            // destroyed.
            RootId = root != null ? root.GetInstanceID() : 0;
            Text = AccessibleText.Clean(text);
            Source = AccessibleText.Clean(source);
        }
    }

    private struct ButtonMatch
    {
        public readonly Button Button;
        public readonly int ActiveCount;

        public bool HasButton
        {
            get { return Button != null; }
        }

        public ButtonMatch(Button button, int activeCount)
        {
            Button = button;
            ActiveCount = activeCount;
        }
    }
}
