/*
 * Builds the Chinese announcement text for the fate-point allocation page, and watches the scene
 * for a single actionable target. FateBonusText assembles titles, item values, rule text, help and
 * adjustment results. It routes them through Join, so blank parts disappear.
 * FreePositionActionNavigator is driven by Tick. Tick scans loaded components at most once per 300
 * ms and caches the one qualifying dialog button or position controller. It announces that target
 * when it first attaches, and answers Up or Down with a notice that only one item exists. Reset
 * clears the attachment, and IsActive reports whether one is held.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace LegendOfMortalAccessibilityMod
{
    internal static class FateBonusText
    {
        /// <summary>
        /// Falls back to a fixed page title when the cleaned title is empty, then appends the
        /// fate-point phrase, so the result is never just a bare count.
        /// </summary>
        public static string Page(string title, string fatePoints)
        {
            var cleanTitle = AccessibleText.Clean(title);
            if (cleanTitle.Length == 0)
            {
                cleanTitle = "二周目属性继承";
            }

            return Join(cleanTitle, FatePoints(fatePoints));
        }

        /// <summary>
        /// An empty value yields a not-read message instead of an empty string, so Page and
        /// Adjustment always end with a fate-point phrase.
        /// </summary>
        public static string FatePoints(string value)
        {
            var clean = AccessibleText.Clean(value);
            if (clean.Length == 0)
            {
                return "未读取到剩余命运点";
            }

            return "剩余命运点 " + clean;
        }

        /// <summary>
        /// When the type is inactive, the second part is empty and Join drops it, so only the label
        /// is returned, with no trailing comma.
        /// </summary>
        public static string Type(string label, bool active)
        {
            return Join(AccessibleText.Clean(label), active ? "已选择" : string.Empty);
        }

        /// <summary>
        /// Uses a plain space rather than Join's full-width comma. When only one of label and value
        /// is non-empty, that one is returned on its own, so a label-less row reads as just its
        /// value.
        /// </summary>
        public static string Item(string label, string value)
        {
            var cleanLabel = AccessibleText.Clean(label);
            var cleanValue = AccessibleText.Clean(value);
            if (cleanLabel.Length == 0)
            {
                return cleanValue;
            }

            if (cleanValue.Length == 0)
            {
                return cleanLabel;
            }

            return cleanLabel + " " + cleanValue;
        }

        /// <summary>
        /// Unlike Type, both states produce a suffix, so availability is always spoken.
        /// </summary>
        public static string Action(string label, bool available)
        {
            return Join(AccessibleText.Clean(label), available ? "可用" : "不可用");
        }

        /// <summary>
        /// Maps the action-area index to its button label, 0 for start game and 1 for reset all.
        /// Any other index, including negatives, gives an empty string.
        /// </summary>
        public static string ActionLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return "开始游戏";
                case 1:
                    return "全部复原";
            }

            return string.Empty;
        }

        /// <summary>
        /// Adds a value suffix only when a pending value exists and differs from the displayed one,
        /// so an adjustment that has not reached the screen yet is still reported.
        /// </summary>
        public static string Item(string label, string value, int? pendingValue)
        {
            var cleanValue = AccessibleText.Clean(value);
            // Worked case: value "5" with pending 7 gives "label 5，数值 7"; pending 5 adds nothing;
            // a non-numeric value with any pending value always adds the suffix because the parse
            // fails.
            var pending = pendingValue.HasValue && (!int.TryParse(cleanValue, out var parsedValue) || parsedValue != pendingValue.Value)
                ? "数值 " + pendingValue.Value
                : string.Empty;
            return Join(Item(label, value), pending);
        }

        /// <summary>
        /// Rule keys are compared ordinally, so case matters. An unknown or null key gives an empty
        /// string that Join later drops from Help.
        /// </summary>
        public static string Rule(string rule)
        {
            if (string.Equals(rule, "OnlyIncrease", StringComparison.Ordinal))
            {
                return "只能增加，减少仅退回本次增加值";
            }
            if (string.Equals(rule, "TwoWay", StringComparison.Ordinal))
            {
                return "可双向调整，按当前偏移结算命运点";
            }
            if (string.Equals(rule, "PayEveryStep", StringComparison.Ordinal))
            {
                return "每次加减都消耗命运点";
            }

            return string.Empty;
        }

        /// <summary>
        /// Step is spoken only when positive, and cost when zero or above. So cost 0 is still
        /// announced as zero fate points per step, while a negative cost hides that part.
        /// </summary>
        public static string Help(string rule, int step, int cost)
        {
            return Join(
                "左右切换类型、项目和操作区，上下浏览，空格或回车确认，Ctrl加左右调整数值，H朗读剩余命运点",
                "开始游戏需要再次确认，确认框内Esc取消，全部复原会还原所有分页的本次分配",
                Rule(rule),
                step > 0 ? "每步数值 " + step : string.Empty,
                cost >= 0 ? "每步命运点 " + cost : string.Empty);
        }

        /// <summary>
        /// Passes an empty previous value, which leaves the change step in the main overload
        /// without a parseable previous count, so only the boundary and remaining points are
        /// reported.
        /// </summary>
        public static string Adjustment(string itemText, string fatePoints, bool changed, int direction)
        {
            return Adjustment(itemText, string.Empty, fatePoints, changed, direction);
        }

        public static string Adjustment(
            string itemText,
            string previousFatePoints,
            string fatePoints,
            bool changed,
            int direction)
        {
            // Only an unchanged adjustment gets a boundary message. A negative direction says the
            // value cannot decrease, and zero or positive says it cannot increase.
            var boundary = string.Empty;
            if (!changed)
            {
                boundary = direction < 0 ? "不可减少" : "不可增加";
            }

            var fatePointChange = string.Empty;
            // The spent or refunded amount is added only when both counts parse as long. Before
            // 120 and after 100 gives delta 20, reported as spent. After 130 gives -10, reported
            // as 10 refunded. Equal counts add nothing.
            if (changed &&
                long.TryParse(AccessibleText.Clean(previousFatePoints), out var before) &&
                long.TryParse(AccessibleText.Clean(fatePoints), out var after))
            {
                var delta = before - after;
                if (delta > 0)
                {
                    fatePointChange = "消耗命运点 " + delta;
                }
                else if (delta < 0)
                {
                    fatePointChange = "返还命运点 " + (-delta);
                }
            }

            return Join(
                AccessibleText.Clean(itemText),
                boundary,
                fatePointChange,
                FatePoints(fatePoints));
        }

        /// <summary>
        /// Cleans each part, skips empty ones and puts a full-width comma only between kept parts.
        /// Parts ("a", "", "b") become "a，b", with no leading or doubled separators.
        /// </summary>
        private static string Join(params string[] parts)
        {
            var result = string.Empty;
            for (var index = 0; index < parts.Length; index++)
            {
                var part = AccessibleText.Clean(parts[index]);
                if (part.Length == 0)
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
    }

    /// <summary>
    /// Reuses the position option layout for free-position entries, and supplies the notice the
    /// navigator speaks when Up or Down has nowhere to move.
    /// </summary>
    internal static class FreePositionText
    {
        public static string Build(string title, string actionCost, string description)
        {
            return PositionOptionText.Build(title, actionCost, description);
        }

        public static string OnlyOneItem(string item)
        {
            var clean = AccessibleText.Clean(item);
            return clean.Length > 0 ? "只有一个可浏览项目，" + clean : "只有一个可浏览项目";
        }
    }

    /// <summary>
    /// Tracks at most one target at a time. _rootId marks the attachment, while _cachedTarget and
    /// _nextProbeTicks keep the full-scene scan from running more than once per probe interval.
    /// </summary>
    internal sealed class FreePositionActionNavigator
    {
        /// <summary>
        /// Gap between full-scene scans. At 10,000 ticks per millisecond, the next probe is set
        /// 3,000,000 ticks ahead.
        /// </summary>
        private const int ProbeIntervalMs = 300;
        /// <summary>
        /// Instance ID of the attached root; zero means detached, and IsActive reports exactly
        /// that.
        /// </summary>
        private int _rootId;
        private UnityEngine.Object _current;
        private string _currentText = string.Empty;
        private string _currentSource = string.Empty;
        /// <summary>
        /// Shared by every throttled message. Reset zeroes it so the next throttled message after a
        /// detach is logged at once.
        /// </summary>
        private long _lastDiagnosticTicks;
        private ActionTarget _cachedTarget;
        private long _nextProbeTicks;

        public bool IsActive
        {
            get { return _rootId != 0; }
        }

        /// <summary>
        /// Returns true while a target is attached for this frame, and false when no target is
        /// resolved or a scan is skipped.
        /// </summary>
        public bool Tick()
        {
            if (!TryGetCachedTarget(out var target))
            {
                var now = DateTime.UtcNow.Ticks;
                // With no usable cache and the interval not yet elapsed, returns false without
                // Reset, so an earlier attachment stays recorded until the next scan decides.
                if (now < _nextProbeTicks)
                {
                    return false;
                }

                // A visible selected position controller skips the scan for one interval and
                // returns false. The attachment is not reset on this path.
                if (IsSelectedPositionControllerActive())
                {
                    _cachedTarget = default(ActionTarget);
                    _nextProbeTicks = now + ProbeIntervalMs * TimeSpan.TicksPerMillisecond;
                    LogThrottled("Probe skipped because current selection is a free-position map controller selected=" + CurrentSelectedObjectName());
                    return false;
                }

                // Valid and invalid results both restart the probe timer, so a failed scan is not
                // retried until the interval passes.
                target = ResolveSingleActionTarget();
                if (target.IsValid)
                {
                    _cachedTarget = target;
                    _nextProbeTicks = now + ProbeIntervalMs * TimeSpan.TicksPerMillisecond;
                }
                else
                {
                    _cachedTarget = default(ActionTarget);
                    _nextProbeTicks = now + ProbeIntervalMs * TimeSpan.TicksPerMillisecond;
                }
            }

            // When the scan found nothing, Reset detaches and clears the cache, so a later match
            // is treated as a new attach.
            if (!target.IsValid)
            {
                Reset();
                return false;
            }

            var rootId = target.RootId;
            // A different root ID means a new target, announced once. The key carries the current
            // ticks, so it differs on every attach.
            if (rootId != _rootId)
            {
                _rootId = rootId;
                _current = target.Root;
                _currentText = target.Text;
                _currentSource = target.Source;
                Log("Attach source=" + _currentSource + " root=" + ObjectName(target.Root) + " text=" + Preview(_currentText));
                AccessibilityRuntime.AnnounceReadOnly(
                    "free-position-action:" + _rootId + ":" + DateTime.UtcNow.Ticks,
                    target.Text);
            }
            else
            {
                // Same root: changed text is logged and stored but not announced again.
                _current = target.Root;
                _currentSource = target.Source;
                if (target.Text != _currentText)
                {
                    Log("Text changed source=" + _currentSource + " root=" + ObjectName(target.Root) + " before=" + Preview(_currentText) + " after=" + Preview(target.Text));
                    _currentText = target.Text;
                }
            }

            LogThrottled("Tick source=" + _currentSource + " root=" + ObjectName(target.Root) + " selected=" + CurrentSelectedObjectName() + " text=" + Preview(_currentText));
            // Up or Down on a lone target cannot move, so the current text is spoken again behind
            // the only-one-item notice. The key gets fresh ticks on each press.
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                Log("Move clamped single item source=" + _currentSource + " root=" + ObjectName(target.Root) + " key=" + (Input.GetKeyDown(KeyCode.UpArrow) ? "UpArrow" : "DownArrow") + " text=" + Preview(_currentText));
                AccessibilityRuntime.AnnounceReadOnly(
                    "free-position-single:" + _rootId + ":" + DateTime.UtcNow.Ticks,
                    FreePositionText.OnlyOneItem(_currentText));
                return true;
            }

            return true;
        }

        /// <summary>
        /// Clears the attachment and cache but leaves _nextProbeTicks alone, so a pending probe
        /// delay still applies after a reset.
        /// </summary>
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
            _cachedTarget = default(ActionTarget);
            _lastDiagnosticTicks = 0L;
        }

        /// <summary>
        /// Serves the cache only while its GameObject exists, is visible and the probe time has not
        /// come. A hidden or destroyed root drops the cache at once. An expired interval returns
        /// false but keeps the cache, letting Tick rescan.
        /// </summary>
        private bool TryGetCachedTarget(out ActionTarget target)
        {
            target = default(ActionTarget);
            if (!_cachedTarget.IsValid)
            {
                return false;
            }

            var now = DateTime.UtcNow.Ticks;
            var gameObject = ResolveGameObject(_cachedTarget.Root);
            if (gameObject == null || !IsVisible(gameObject))
            {
                _cachedTarget = default(ActionTarget);
                return false;
            }

            if (now >= _nextProbeTicks)
            {
                return false;
            }

            target = _cachedTarget;
            return true;
        }

        /// <summary>
        /// Dialog buttons take priority; position controllers are searched only when no single menu
        /// button qualifies.
        /// </summary>
        private ActionTarget ResolveSingleActionTarget()
        {
            var menu = ResolveSingleMenuButton();
            if (menu.IsValid)
            {
                return menu;
            }

            return ResolveSingleVisiblePosition();
        }

        /// <summary>
        /// Scans every loaded Component for visible CustomMenuDialog instances or subtypes,
        /// excluding dice dialogs. A dialog qualifies only with exactly one active cached button
        /// that has readable text. The first match is kept, but it is returned only when exactly
        /// one dialog qualifies.
        /// </summary>
        private ActionTarget ResolveSingleMenuButton()
        {
            var objects = UnityEngine.Object.FindObjectsOfType(typeof(Component));
            var match = default(ActionTarget);
            var matchCount = 0;
            var previews = string.Empty;
            for (var index = 0; index < objects.Length; index++)
            {
                var component = objects[index] as Component;
                var type = component != null ? component.GetType() : null;
                if (type == null ||
                    !IsTypeOrSubtype(type, "Mortal.Core.CustomMenuDialog") ||
                    IsDiceDialog(type) ||
                    component.gameObject == null ||
                    !IsVisible(component.gameObject))
                {
                    continue;
                }

                var buttonMatch = FindSingleActiveDialogButton(component);
                if (!buttonMatch.HasButton)
                {
                    // Dialogs with several active buttons are noted in the diagnostic preview;
                    // dialogs with none are skipped silently.
                    if (buttonMatch.ActiveCount > 1)
                    {
                        AppendPreview(ref previews, ObjectName(component) + " activeButtons=" + buttonMatch.ActiveCount);
                    }

                    continue;
                }

                var description = UnitySelectionDescriber.DescribeObject(buttonMatch.Button.gameObject);
                var text = description != null ? AccessibleText.Clean(description.Text) : string.Empty;
                // Text equal to the GameObject name counts as no label, so the UiTextReader label
                // is tried next. If that also fails, the dialog is not counted toward matchCount.
                if (text.Length == 0 || string.Equals(text, buttonMatch.Button.gameObject.name, StringComparison.Ordinal))
                {
                    text = UiTextReader.GetLabel(buttonMatch.Button.gameObject);
                }

                if (text.Length == 0 || string.Equals(text, buttonMatch.Button.gameObject.name, StringComparison.Ordinal))
                {
                    LogThrottled("Single menu button has no readable text dialog=" + ObjectName(component) + " button=" + ObjectName(buttonMatch.Button) + " label=" + Preview(text));
                    continue;
                }

                matchCount++;
                if (matchCount == 1)
                {
                    match = new ActionTarget(buttonMatch.Button.gameObject, text, "single-menu-button");
                }

                AppendPreview(ref previews, ObjectName(component) + " button=" + ObjectName(buttonMatch.Button) + " text=" + Preview(text));
            }

            if (matchCount == 1)
            {
                return match;
            }

            if (matchCount > 1)
            {
                LogThrottled("Ignore multiple single-button dialogs count=" + matchCount + " previews=" + previews);
            }

            return default(ActionTarget);
        }

        /// <summary>
        /// Both branches accept a controller only when exactly one position controller is visible
        /// in the scene. The branch with a visible selection also logs the selected one when that
        /// count is not one.
        /// </summary>
        private ActionTarget ResolveSingleVisiblePosition()
        {
            var selected = FindSelectedPositionController();
            if (selected != null && IsVisible(selected.gameObject))
            {
                var candidates = FindVisiblePositionControllers();
                if (candidates.Length == 1)
                {
                    return BuildPositionTarget(candidates[0]);
                }

                LogThrottled("Ignore selected position because visible count=" + candidates.Length + " selected=" + ObjectName(selected) + " candidates=" + DescribeComponents(candidates));
                return default(ActionTarget);
            }

            var fallback = FindVisiblePositionControllers();
            if (fallback.Length == 1)
            {
                return BuildPositionTarget(fallback[0]);
            }

            if (fallback.Length > 1)
            {
                LogThrottled("Ignore multiple visible position controllers count=" + fallback.Length + " candidates=" + DescribeComponents(fallback));
            }

            return default(ActionTarget);
        }

        /// <summary>
        /// An empty description yields an invalid target, so this probe counts as a miss and the
        /// timer still advances.
        /// </summary>
        private ActionTarget BuildPositionTarget(Component position)
        {
            var description = UnitySelectionDescriber.DescribeFreePositionController(position);
            var text = description != null ? AccessibleText.Clean(description.Text) : string.Empty;
            if (text.Length == 0)
            {
                LogThrottled("No readable action root=" + ObjectName(position));
                return default(ActionTarget);
            }

            return new ActionTarget(position, text, "single-position-controller");
        }

        private static Component FindSelectedPositionController()
        {
            var selected = UnityEngine.EventSystems.EventSystem.current != null
                ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject
                : null;
            // Walks up from the selected GameObject, so selecting a child of a position controller
            // still finds the controller.
            return selected != null ? GetParentComponentByType(selected, "Mortal.Free.PositionController") : null;
        }

        private static bool IsSelectedPositionControllerActive()
        {
            var selected = FindSelectedPositionController();
            return selected != null && selected.gameObject != null && IsVisible(selected.gameObject);
        }

        /// <summary>
        /// Matches the exact type name, unlike the dialog search, which also accepts subtypes. Hits
        /// fill an array sized for every component and are then copied into one of exact length.
        /// </summary>
        private Component[] FindVisiblePositionControllers()
        {
            var objects = UnityEngine.Object.FindObjectsOfType(typeof(Component));
            var result = new Component[objects.Length];
            var count = 0;
            for (var index = 0; index < objects.Length; index++)
            {
                var component = objects[index] as Component;
                var type = component != null ? component.GetType() : null;
                if (type == null ||
                    type.FullName != "Mortal.Free.PositionController" ||
                    component.gameObject == null ||
                    !IsVisible(component.gameObject))
                {
                    continue;
                }

                result[count] = component;
                count++;
            }

            var trimmed = new Component[count];
            Array.Copy(result, trimmed, count);
            return trimmed;
        }

        private static Component GetParentComponentByType(GameObject gameObject, string fullTypeName)
        {
            if (gameObject == null)
            {
                return null;
            }

            // Includes inactive parents. The first component whose exact type name matches wins,
            // searching from the object itself upward.
            var components = gameObject.GetComponentsInParent<Component>(true);
            for (var index = 0; index < components.Length; index++)
            {
                var type = components[index] != null ? components[index].GetType() : null;
                if (type != null && type.FullName == fullTypeName)
                {
                    return components[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the dialog's cachedButtons field by reflection. A missing field, another type or
        /// an empty array gives no button and count 0. Otherwise the count covers every active,
        /// enabled and visible button, and a button is returned only when that count is exactly 1.
        /// </summary>
        private static ButtonMatch FindSingleActiveDialogButton(Component dialog)
        {
            var buttons = GetFieldValue(dialog, "cachedButtons") as UnityEngine.UI.Button[];
            if (buttons == null || buttons.Length == 0)
            {
                return new ButtonMatch(null, 0);
            }

            UnityEngine.UI.Button active = null;
            var activeCount = 0;
            for (var index = 0; index < buttons.Length; index++)
            {
                var button = buttons[index];
                if (button == null || button.gameObject == null || !button.isActiveAndEnabled || !IsVisible(button.gameObject))
                {
                    continue;
                }

                activeCount++;
                active = button;
            }

            return activeCount == 1 ? new ButtonMatch(active, activeCount) : new ButtonMatch(null, activeCount);
        }

        /// <summary>
        /// Walks the base-type chain, so subclasses of the named type match too.
        /// </summary>
        private static bool IsTypeOrSubtype(Type type, string fullTypeName)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                if (current.FullName == fullTypeName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same base-chain walk, fixed to the dice dialog type, so dice dialogs and their
        /// subclasses are left out of the menu scan.
        /// </summary>
        private static bool IsDiceDialog(Type type)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                if (current.FullName == "Mortal.Story.DiceMenuDialog")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches each type up the hierarchy because GetField with these flags does not return
        /// private fields declared on base classes. The first declaration found is used, and a read
        /// that throws yields null.
        /// </summary>
        private static object GetFieldValue(object instance, string fieldName)
        {
            for (var type = instance != null ? instance.GetType() : null; type != null; type = type.BaseType)
            {
                var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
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

        /// <summary>
        /// Visible means active in the hierarchy, with no active CanvasGroup on the object or its
        /// ancestors faded to alpha 0.01 or lower. Interactable and raycast flags are not
        /// considered.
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
        /// 10,000,000 ticks is one second, so at most one throttled message per second is logged.
        /// Messages in between are dropped, not queued.
        /// </summary>
        private void LogThrottled(string message)
        {
            var now = DateTime.UtcNow.Ticks;
            if (now - _lastDiagnosticTicks < 10000000L)
            {
                return;
            }

            _lastDiagnosticTicks = now;
            Log(message);
        }

        /// <summary>
        /// Lists at most the first 8 components, separated by " | ", to keep log lines bounded.
        /// </summary>
        private static string DescribeComponents(Component[] components)
        {
            if (components == null || components.Length == 0)
            {
                return string.Empty;
            }

            var result = string.Empty;
            for (var index = 0; index < components.Length && index < 8; index++)
            {
                if (result.Length > 0)
                {
                    result += " | ";
                }

                result += ObjectName(components[index]);
            }

            return result;
        }

        private static string CurrentSelectedObjectName()
        {
            var selected = UnityEngine.EventSystems.EventSystem.current != null
                ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject
                : null;
            return ObjectName(selected);
        }

        /// <summary>
        /// Accepts either a GameObject or a Component, because menu targets store the button's
        /// GameObject and position targets store the controller component.
        /// </summary>
        private static GameObject ResolveGameObject(object value)
        {
            var gameObject = value as GameObject;
            if (gameObject != null)
            {
                return gameObject;
            }

            var component = value as Component;
            return component != null ? component.gameObject : null;
        }

        /// <summary>
        /// Stops adding once previews reaches 320 characters and cuts each entry to 120. The total
        /// can therefore exceed 320 by one entry plus its separator, for example 319 + 3 + 120 =
        /// 442.
        /// </summary>
        private static void AppendPreview(ref string previews, string value)
        {
            var clean = AccessibleText.Clean(value);
            if (clean.Length == 0 || previews.Length >= 320)
            {
                return;
            }

            if (previews.Length > 0)
            {
                previews += " | ";
            }

            previews += clean.Length <= 120 ? clean : clean.Substring(0, 120);
        }

        /// <summary>
        /// Unity objects are formatted as name#instanceID; other values fall back to their type's
        /// full name, and null to "&lt;null&gt;".
        /// </summary>
        private static string ObjectName(object value)
        {
            var unityObject = value as UnityEngine.Object;
            if (unityObject != null)
            {
                return unityObject.name + "#" + unityObject.GetInstanceID();
            }

            var component = value as Component;
            if (component != null && component.gameObject != null)
            {
                return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();
            }

            return value != null ? value.GetType().FullName : "<null>";
        }

        /// <summary>
        /// Cuts cleaned text to its first 80 characters for log lines.
        /// </summary>
        private static string Preview(string text)
        {
            var clean = AccessibleText.Clean(text);
            return clean.Length <= 80 ? clean : clean.Substring(0, 80);
        }

        private static void Log(string message)
        {
            AccessibilityRuntime.WriteDiagnostic("FreePositionActionNavigator " + message);
        }

        /// <summary>
        /// Snapshot of a candidate: the root, its instance ID taken at construction, and cleaned
        /// text and source. The default value has a null Root and is invalid, which the navigator
        /// uses as its no-target marker.
        /// </summary>
        private struct ActionTarget
        {
            public readonly UnityEngine.Object Root;
            public readonly int RootId;
            public readonly string Text;
            public readonly string Source;

            public bool IsValid
            {
                // Root is checked first so that default(ActionTarget), whose Text is null, never
                // reaches Text.Length.
                get { return Root != null && RootId != 0 && Text.Length > 0; }
            }

            public ActionTarget(UnityEngine.Object root, string text, string source)
            {
                Root = root;
                RootId = root != null ? root.GetInstanceID() : 0;
                Text = AccessibleText.Clean(text);
                Source = AccessibleText.Clean(source);
            }
        }

        /// <summary>
        /// Pairs the sole active button, or null, with the active count, so the caller can log
        /// dialogs that had several.
        /// </summary>
        private struct ButtonMatch
        {
            public readonly UnityEngine.UI.Button Button;
            public readonly int ActiveCount;

            public bool HasButton
            {
                get { return Button != null; }
            }

            public ButtonMatch(UnityEngine.UI.Button button, int activeCount)
            {
                Button = button;
                ActiveCount = activeCount;
            }
        }
    }
}
