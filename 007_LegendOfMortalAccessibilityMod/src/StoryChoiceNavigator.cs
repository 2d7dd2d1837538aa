/*
 * Drives keyboard navigation and speech for in-story choice menus. Tick finds a visible choice
 * dialog, attaches to it when its instance id changes, and rebuilds the option list from the
 * dialog's private cachedButtons array via reflection. Up and Down then move the spoken cursor,
 * and Space or Enter runs a submit check. Selection is pushed into the Unity EventSystem so that
 * UGUI performs the actual submit, while non-interactable options get no selection. Dialog probing
 * and list refreshing are throttled by tick timestamps.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod;

internal sealed class StoryChoiceNavigator
{
    /// <summary>
    /// Minimum gap between searches for a new dialog when none is cached; at 10,000 ticks per
    /// millisecond this is 3,000,000 ticks.
    /// </summary>
    private const int ProbeIntervalMs = 300;
    /// <summary>
    /// Minimum gap between rebuilds of the option list for an attached dialog, unless a rebuild is
    /// forced on attach.
    /// </summary>
    private const int RefreshIntervalMs = 250;

    private readonly List<ChoiceItem> _items = new List<ChoiceItem>();
    private Component _dialog;
    private GameObject _root;
    /// <summary>
    /// Instance id of the attached dialog's GameObject; 0 means nothing is attached, and a change
    /// in id is what Tick treats as a new dialog.
    /// </summary>
    private int _rootId;
    /// <summary>
    /// Cursor position in _items, or -1 when no option has been chosen yet.
    /// </summary>
    private int _index = -1;
    /// <summary>
    /// Fingerprint of the last applied option list, used to skip replacing _items when a periodic
    /// rebuild finds nothing changed.
    /// </summary>
    private string _lastSignature = String.Empty;
    private long _nextProbeTicks;
    private long _nextRefreshTicks;
    private long _lastDiagnosticTicks;

    public bool IsActive
    {
        // Active only while the attached root is still visible and at least one option was found.
        get { return _root != null && IsVisible(_root) && _items.Count > 0; }
    }

    public bool OwnsObject(object instance)
    {
        var gameObject = ResolveGameObject(instance);
        // Objects count as related when either is the other or one of its ancestors, so the
        // dialog's buttons and its parents all count as owned while the dialog is visible.
        return gameObject != null && _root != null && IsVisible(_root) && AreRelated(gameObject.transform, _root.transform);
    }

    /// <summary>
    /// Returns true whenever the attached dialog has at least one option, even when no key was
    /// pressed on this call, and false when there is no dialog or no options.
    /// </summary>
    public bool Tick()
    {
        var dialog = FindDialog();
        if (dialog == null)
        {
            Reset();
            return false;
        }

        var dialogId = dialog.gameObject.GetInstanceID();
        // A different dialog object, or the first one after a reset, starts over with no cursor
        // and a forced refresh.
        var attached = dialogId != _rootId;
        if (attached)
        {
            _dialog = dialog;
            _root = dialog.gameObject;
            _rootId = dialogId;
            _index = -1;
            _lastSignature = String.Empty;
            _nextRefreshTicks = 0;
            Log("Attach root=" + ObjectName(_root) + " dialog=" + dialog.GetType().FullName);
        }

        RefreshIfNeeded(dialog, attached);
        if (_items.Count == 0)
        {
            return false;
        }

        // On attach, or when the list has no cursor, the cursor follows whatever UGUI already has
        // selected, else the first interactable option, else the first option. That option is then
        // selected and spoken.
        if (attached || _index < 0)
        {
            SyncFromCurrentSelection();
            if (_index < 0)
            {
                _index = FindFirstInteractableIndex();
                if (_index < 0)
                {
                    _index = 0;
                }
            }

            SelectCurrent();
            AnnounceCurrent("AttachAnnounce");
        }

        LogThrottled("Tick root=" + ObjectName(_root) + " count=" + _items.Count + " index=" + _index + " current=" + Preview(CurrentLabel()) + " selected=" + CurrentSelectedObjectName());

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

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            SubmitCurrent();
            return true;
        }

        return true;
    }

    public void Reset()
    {
        if (_rootId != 0)
        {
            Log("Reset root=" + ObjectName(_root));
        }

        _dialog = null;
        _root = null;
        _rootId = 0;
        _index = -1;
        _lastSignature = String.Empty;
        _items.Clear();
        _nextRefreshTicks = 0;
        _lastDiagnosticTicks = 0;
    }

    private void RefreshIfNeeded(Component dialog, bool force)
    {
        var now = DateTime.UtcNow.Ticks;
        if (!force && now < _nextRefreshTicks)
        {
            return;
        }

        // The next refresh is scheduled before rebuilding, so a rebuild that finds no change still
        // waits a full interval before the next one.
        _nextRefreshTicks = now + RefreshIntervalMs * TimeSpan.TicksPerMillisecond;
        var items = BuildItems(dialog);
        var signature = BuildSignature(items);
        if (!force && signature == _lastSignature)
        {
            return;
        }

        _lastSignature = signature;
        _items.Clear();
        _items.AddRange(items);
        // Keeps the cursor inside a shorter list; an empty list leaves it at -1.
        if (_index >= _items.Count)
        {
            _index = _items.Count - 1;
        }

        Log("Refresh root=" + ObjectName(dialog) + " items=" + _items.Count + " index=" + _index + " signature=" + Preview(signature));
    }

    private List<ChoiceItem> BuildItems(Component dialog)
    {
        var result = new List<ChoiceItem>();
        var buttons = GetFieldValue(dialog, "cachedButtons") as Button[];
        if (buttons == null)
        {
            return result;
        }

        for (var index = 0; index < buttons.Length; index++)
        {
            var button = buttons[index];
            if (button == null || button.gameObject == null || !button.gameObject.activeInHierarchy)
            {
                continue;
            }

            // An option counts as usable only when its Button component is enabled, active and
            // interactable; inactive GameObjects were already skipped.
            var interactable = button.enabled && button.IsActive() && button.IsInteractable();
            var structuredLabel = ReadStructuredChoiceLabel(button.gameObject);
            var visibleLabel = String.Empty;
            // Visible text is read only for locked options or when no structured label exists, and
            // ChooseLabel decides between the two.
            if (!interactable || structuredLabel.Length == 0)
            {
                visibleLabel = ReadVisibleChoiceLabel(button.gameObject);
            }

            var label = StoryChoiceText.ChooseLabel(structuredLabel, visibleLabel, interactable);
            // Options with no usable label are left out, so indices in _items may not match
            // indices in cachedButtons.
            if (label.Length == 0)
            {
                continue;
            }

            result.Add(new ChoiceItem(button, label, interactable));
        }

        return result;
    }

    private void Move(int direction)
    {
        if (_items.Count == 0)
        {
            return;
        }

        // The cursor stops at both ends rather than wrapping, so pressing Up on the first option
        // selects and announces it again.
        _index += direction;
        if (_index < 0)
        {
            _index = 0;
        }
        else if (_index >= _items.Count)
        {
            _index = _items.Count - 1;
        }

        SelectCurrent();
        AnnounceCurrent("Move direction=" + direction);
    }

    private void SubmitCurrent()
    {
        if (_index < 0 || _index >= _items.Count)
        {
            return;
        }

        var item = _items[_index];
        if (!StoryChoiceText.ShouldSubmit(item.Interactable))
        {
            // A placeholder owns the focus query, but it must not be submitted.
            // Clearing the selection keeps Space from reaching it through UGUI.
            ClearSelection();
            Log("SubmitBlocked index=" + _index + " label=" + Preview(item.Label));
            AnnounceCurrent("SubmitBlocked");
            return;
        }

        Log("SubmitAllowed index=" + _index + " label=" + Preview(item.Label) + " object=" + ObjectName(item.Button));
        // Let Unity's UGUI handle Submit when this choice is actually usable.
    }

    private void SelectCurrent()
    {
        if (_index < 0 || _index >= _items.Count)
        {
            return;
        }

        var item = _items[_index];
        // Locked options get no EventSystem selection, so while the cursor rests on one there is
        // no UGUI target.
        if (item.Interactable && item.Button != null)
        {
            item.Button.Select();
        }
        else
        {
            ClearSelection();
        }
    }

    private void ClearSelection()
    {
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    private void AnnounceCurrent(string reason)
    {
        if (_index < 0 || _index >= _items.Count)
        {
            return;
        }

        var item = _items[_index];
        Log(reason + " index=" + _index + " interactable=" + item.Interactable + " label=" + Preview(item.Label));
        // The key ends with the current tick count, so two announcements of the same option never
        // share a key.
        AccessibilityRuntime.AnnounceReadOnly(
            "story-choice-option:" + _rootId + ":" + _index + ":" + DateTime.UtcNow.Ticks,
            item.Label);
    }

    private Component FindDialog()
    {
        // The cached dialog is reused without a probe while it stays visible and still has an
        // active button.
        if (_dialog != null && _dialog.gameObject != null && IsVisible(_dialog.gameObject) && HasActiveChoiceButtons(_dialog))
        {
            return _dialog;
        }

        _dialog = null;
        _root = null;

        var now = DateTime.UtcNow.Ticks;
        // While throttled this returns null and Tick resets the navigator, so a newly opened
        // dialog may wait up to one probe interval before it is attached.
        if (now < _nextProbeTicks)
        {
            return null;
        }

        _nextProbeTicks = now + ProbeIntervalMs * TimeSpan.TicksPerMillisecond;

        // The custom menu dialog is checked before the position menu dialog; the first visible one
        // with an active button is used.
        var customMenu = StoryHudReader.FindFirstActiveComponent("Mortal.Core.CustomMenuDialog");
        if (IsChoiceDialog(customMenu))
        {
            return customMenu;
        }

        var positionMenu = StoryHudReader.FindFirstActiveComponent("Mortal.Story.PositionMenuDialog");
        if (IsChoiceDialog(positionMenu))
        {
            return positionMenu;
        }

        return null;
    }

    private static bool IsChoiceDialog(Component dialog)
    {
        if (dialog == null || dialog.gameObject == null || !IsVisible(dialog.gameObject))
        {
            return false;
        }

        var typeName = dialog.GetType().FullName;
        // Roll interruptions must not be driven by the generic single-choice navigator.
        if (typeName == "Mortal.Story.DiceMenuDialog")
        {
            return false;
        }

        return HasActiveChoiceButtons(dialog);
    }

    private static bool HasActiveChoiceButtons(Component dialog)
    {
        var buttons = GetFieldValue(dialog, "cachedButtons") as Button[];
        if (buttons == null)
        {
            return false;
        }

        for (var index = 0; index < buttons.Length; index++)
        {
            var button = buttons[index];
            if (button != null && button.gameObject != null && button.gameObject.activeInHierarchy)
            {
                return true;
            }
        }

        return false;
    }

    private void SyncFromCurrentSelection()
    {
        // The selection is matched against each option's button as ancestor or descendant, so a
        // selected child element of a button also counts.
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (selected == null)
        {
            return;
        }

        for (var index = 0; index < _items.Count; index++)
        {
            var item = _items[index];
            if (item.Button != null && item.Button.gameObject != null && AreRelated(selected.transform, item.Button.transform))
            {
                _index = index;
                return;
            }
        }
    }

    private int FindFirstInteractableIndex()
    {
        for (var index = 0; index < _items.Count; index++)
        {
            if (_items[index].Interactable)
            {
                return index;
            }
        }

        return -1;
    }

    private string CurrentLabel()
    {
        return _index >= 0 && _index < _items.Count ? _items[_index].Label : String.Empty;
    }

    private static string BuildSignature(List<ChoiceItem> items)
    {
        var parts = new List<string>();
        for (var index = 0; index < items.Count; index++)
        {
            // Entries look like "0:True:Go" and are joined with "|", so any change in order, label
            // or usability changes the signature.
            parts.Add(index + ":" + items[index].Interactable + ":" + items[index].Label);
        }

        return String.Join("|", parts.ToArray());
    }

    /// <summary>
    /// Tries the option types in a fixed order: position option, break option, normal option, then
    /// position option panel. It moves to the next type when a component is missing or yields no
    /// text.
    /// </summary>
    private static string ReadStructuredChoiceLabel(GameObject gameObject)
    {
        var positionOption = FindRelatedComponentByType(gameObject, "Mortal.Core.PositionOptionButton");
        if (positionOption != null)
        {
            var title = ReadFirstTextArray(positionOption, "_titleText");
            var type = ReadFirstTextArray(positionOption, "_typeText");
            var desc = ReadFirstTextArray(positionOption, "_descText");
            var label = PositionOptionText.Build(title, type, desc);
            if (label.Length > 0)
            {
                return label;
            }
        }

        var breakOption = FindRelatedComponentByType(gameObject, "Mortal.Core.BreakOptionButton");
        if (breakOption != null)
        {
            var breakType = ReadTextField(breakOption, "_typeText");
            var breakTitle = ReadFirstTextArray(breakOption, "_titleText");
            var breakAction = ReadFirstTextArray(breakOption, "_actionText");
            var breakContribute = ReadFirstTextArray(breakOption, "_contributeText");
            var label = BreakOptionText.Build(breakType, breakTitle, breakAction, breakContribute);
            if (label.Length > 0)
            {
                return label;
            }
        }

        var normalOption = FindRelatedComponentByType(gameObject, "Mortal.Core.NormalOptionButton");
        // A null component needs no check here, because GetFieldValue returns null for it and
        // ReadFirstTextArray then gives an empty string.
        var normalText = ReadFirstTextArray(normalOption, "_text");
        if (normalText.Length > 0)
        {
            return normalText;
        }

        var positionPanel = FindRelatedComponentByType(gameObject, "Mortal.Core.PositionOptionPanel");
        if (positionPanel != null)
        {
            var text1 = ReadTextField(positionPanel, "_text1");
            var text2 = ReadTextField(positionPanel, "_text2");
            var label = PositionOptionText.Build(text1, text2, String.Empty);
            if (label.Length > 0)
            {
                return label;
            }
        }

        return String.Empty;
    }

    private static string ReadVisibleChoiceLabel(GameObject gameObject)
    {
        var visibleLabel = UiTextReader.GetLabel(gameObject);
        // A label equal to the GameObject's name is treated as no label, so object names are not
        // spoken.
        if (visibleLabel == gameObject.name)
        {
            return String.Empty;
        }

        return visibleLabel;
    }

    private static Component FindRelatedComponentByType(GameObject gameObject, string fullTypeName)
    {
        if (gameObject == null)
        {
            return null;
        }

        // Looks on the object itself by type name first, then on it and its ancestors, inactive
        // ones included, by full type name.
        var own = gameObject.GetComponent(fullTypeName);
        if (own != null)
        {
            return own;
        }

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

    private static string ReadTextField(object instance, string fieldName)
    {
        var value = GetFieldValue(instance, fieldName);
        var text = value as Text;
        if (text != null)
        {
            return AccessibleText.Clean(text.text);
        }

        // Both legacy UI Text and TextMeshPro fields are accepted; any other field type, or a
        // missing field, gives an empty string.
        var tmpText = value as TMP_Text;
        if (tmpText != null)
        {
            return AccessibleText.Clean(tmpText.text);
        }

        return String.Empty;
    }

    private static string ReadFirstTextArray(object instance, string fieldName)
    {
        var value = GetFieldValue(instance, fieldName);
        var texts = value as Text[];
        if (texts != null)
        {
            // Returns the first entry whose cleaned text is non-empty, skipping null slots.
            for (var index = 0; index < texts.Length; index++)
            {
                if (texts[index] == null)
                {
                    continue;
                }

                var text = AccessibleText.Clean(texts[index].text);
                if (text.Length > 0)
                {
                    return text;
                }
            }
        }

        var tmpTexts = value as TMP_Text[];
        if (tmpTexts != null)
        {
            for (var index = 0; index < tmpTexts.Length; index++)
            {
                if (tmpTexts[index] == null)
                {
                    continue;
                }

                var text = AccessibleText.Clean(tmpTexts[index].text);
                if (text.Length > 0)
                {
                    return text;
                }
            }
        }

        return String.Empty;
    }

    private static object GetFieldValue(object instance, string fieldName)
    {
        var type = instance != null ? instance.GetType() : null;
        // Walks up the base types because Type.GetField with NonPublic does not return private
        // fields declared on a base class.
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
                    // A failing read is reported the same way as a missing field, as null.
                    return null;
                }
            }

            type = type.BaseType;
        }

        return null;
    }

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

    private static bool IsVisible(GameObject gameObject)
    {
        if (gameObject == null || !gameObject.activeInHierarchy)
        {
            return false;
        }

        // GetComponentsInParent includes the object itself, so an active CanvasGroup with alpha at
        // or below 0.01 on the object or any ancestor hides it.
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

    private static bool AreRelated(Transform left, Transform right)
    {
        return left != null && right != null && (IsChildOf(left, right) || IsChildOf(right, left));
    }

    private static bool IsChildOf(Transform child, Transform parent)
    {
        var current = child;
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

    private void LogThrottled(string message)
    {
        var now = DateTime.UtcNow.Ticks;
        // The message is dropped when RuntimeScanPolicy.TryMarkProbe, given the last diagnostic
        // tick field and 2000, returns false.
        if (!RuntimeScanPolicy.TryMarkProbe(now, ref _lastDiagnosticTicks, 2000))
        {
            return;
        }

        Log(message);
    }

    private static string CurrentSelectedObjectName()
    {
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        return ObjectName(selected);
    }

    private static string ObjectName(object value)
    {
        var unityObject = value as UnityEngine.Object;
        if (unityObject != null)
        {
            // Unity objects are logged as name#instanceId, e.g. "Button#-1234".
            return unityObject.name + "#" + unityObject.GetInstanceID();
        }

        var component = value as Component;
        if (component != null && component.gameObject != null)
        {
            return component.GetType().FullName + ":" + component.gameObject.name + "#" + component.gameObject.GetInstanceID();
        }

        return value == null ? "<null>" : value.GetType().FullName;
    }

    private static string Preview(string text)
    {
        var cleaned = AccessibleText.Clean(text);
        return cleaned.Length > 80 ? cleaned.Substring(0, 80) : cleaned;
    }

    private static void Log(string message)
    {
        AccessibilityRuntime.WriteDiagnostic("StoryChoiceNavigator " + message);
    }

    /// <summary>
    /// Snapshot of one option taken when the list was built: its button, its cleaned label and
    /// whether it could be submitted.
    /// </summary>
    private struct ChoiceItem
    {
        public readonly Button Button;
        public readonly string Label;
        public readonly bool Interactable;

        public ChoiceItem(Button button, string label, bool interactable)
        {
            Button = button;
            Label = AccessibleText.Clean(label);
            Interactable = interactable;
        }
    }
}
