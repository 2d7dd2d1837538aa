/*
 * Supports accessibility output and keyboard handling for the game's UI. It can take the keyboard
 * bindings off the UI input module's move or submit action for a while and restore them later. It
 * builds Chinese announcement strings for a martial training screen from cleaned parts joined with
 * full-width commas. It also drops repeated selection announcements and clamps shop cursor
 * movement. The guards share one static active guard, so at most one holds overrides at a time,
 * and a guard stays active only while Block runs every frame before ReleaseIfUnused checks it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    internal sealed class NativeKeyboardInputGuard
    {
        /// <summary>
        /// Keeps each overridden binding's index and its original binding, so Restore can put back
        /// exactly what Block removed.
        /// </summary>
        private readonly List<KeyValuePair<int, InputBinding>> _bindings = new List<KeyValuePair<int, InputBinding>>();
        private InputAction _action;
        private int _usedFrame = -1;
        private static NativeKeyboardInputGuard _activeGuard;

        public void BlockSubmit() { Block(false); }
        public void BlockMove() { Block(true); }

        private void Block(bool move)
        {
            // The frame stamp is refreshed even when this guard is already active, so calling
            // Block once per frame keeps the block alive.
            _usedFrame = Time.frameCount;
            if (_activeGuard == this) return;
            // The previous guard's bindings are restored first, so two guards never strip bindings
            // at the same time.
            if (_activeGuard != null) _activeGuard.Restore();
            _activeGuard = this;
            var eventSystem = EventSystem.current;
            var module = eventSystem == null ? null : eventSystem.currentInputModule as InputSystemUIInputModule;
            if (module == null && eventSystem != null)
                module = eventSystem.GetComponent<InputSystemUIInputModule>();
            var reference = module == null ? null : (move ? module.move : module.submit);
            _action = reference == null ? null : reference.action;
            if (_action != null)
            {
                for (var index = 0; index < _action.bindings.Count; index++)
                {
                    var binding = _action.bindings[index];
                    var path = binding.effectivePath ?? string.Empty;
                    // Only bindings whose effective path names the keyboard are blocked, so
                    // gamepad and other devices keep working.
                    if (path.IndexOf("<Keyboard>", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    _bindings.Add(new KeyValuePair<int, InputBinding>(index, binding));
                    // An empty path override turns the binding off without removing it from the
                    // action.
                    _action.ApplyBindingOverride(index, string.Empty);
                }
            }
            AccessibilityRuntime.WriteDiagnostic("Keyboard input guard action=" + (move ? "move" : "submit") + " blocked=" + _bindings.Count);
        }

        public static void ReleaseIfUnused()
        {
            // Block in frame 100 followed by this call in frame 100 keeps the guard, and a call in
            // frame 101 with no Block restores it.
            if (_activeGuard != null && _activeGuard._usedFrame != Time.frameCount)
                _activeGuard.Restore();
        }

        public void Restore()
        {
            if (_action != null)
            {
                foreach (var binding in _bindings)
                {
                    try
                    {
                        // The empty override is removed and the saved binding is applied again. A
                        // failure is logged for that index only, so the remaining bindings are
                        // still restored.
                        _action.RemoveBindingOverride(binding.Key);
                        _action.ApplyBindingOverride(binding.Key, binding.Value);
                    }
                    catch (Exception ex)
                    {
                        AccessibilityRuntime.WriteDiagnostic("Keyboard input binding restore failed: " + ex.Message);
                    }
                }
            }
            // State is cleared so the next Block captures the bindings again.
            _bindings.Clear();
            _action = null;
            if (_activeGuard == this) _activeGuard = null;
        }
    }

    internal static class MartialTrainingText
    {
        public static string Category(string label)
        {
            var selected = AccessibleText.Clean(label);
            return selected.Length == 0 ? "分类" : "分类，" + selected;
        }

        public static string Item(string name, string level)
        {
            return JoinWithComma(
                AccessibleText.Clean(name),
                Labeled("等级", level));
        }

        public static string EmptyList(string category)
        {
            var selected = AccessibleText.Clean(category);
            return selected.Length == 0 ? "没有任何秘籍" : selected + "，没有任何秘籍";
        }

        public static string Action(string label, bool available)
        {
            var action = AccessibleText.Clean(label);
            // An empty label falls back to the default action word, so the announcement never
            // starts with a bare comma.
            if (action.Length == 0) action = "修炼";
            return action + "，" + (available ? "可用" : "不可用");
        }

        public static string Detail(
            string name,
            string level,
            string points,
            string currentPoints,
            string maxCount,
            string nextLevel,
            string conditions,
            string description,
            bool canLearn)
        {
            var title = AccessibleText.Clean(name);
            // Empty fields drop out and repeated parts are skipped, so a description that equals
            // the name is spoken only once.
            return JoinWithComma(
                title,
                Labeled("等级", level),
                Labeled("点数", points),
                AccessibleText.Clean(currentPoints),
                AccessibleText.Clean(maxCount),
                Labeled("下一级", nextLevel),
                AccessibleText.Clean(conditions),
                AccessibleText.Clean(description),
                canLearn ? "修炼可用" : "修炼不可用");
        }

        public static string Result(string detail)
        {
            var selected = AccessibleText.Clean(detail);
            // An empty detail gives an empty string instead of a prefix with nothing after it.
            return selected.Length == 0 ? string.Empty : "修炼结果，" + selected;
        }

        private static string Labeled(string label, string value)
        {
            var selected = AccessibleText.Clean(value);
            // An empty value drops the whole part, so a label is never spoken on its own.
            return selected.Length == 0 ? string.Empty : AccessibleText.Clean(label) + " " + selected;
        }

        /// <summary>
        /// Skips empty parts and any part that already appears as a whole part in the result. For
        /// ("剑法", "等级 3", "剑法") the result is "剑法，等级 3".
        /// </summary>
        private static string JoinWithComma(params string[] parts)
        {
            var result = string.Empty;
            if (parts == null) return result;
            for (var index = 0; index < parts.Length; index++)
            {
                var item = AccessibleText.Clean(parts[index]);
                // Both sides are wrapped in commas so that only whole parts match: "剑" is not
                // taken as a repeat of "剑法".
                if (item.Length == 0 || ("，" + result + "，").IndexOf("，" + item + "，", StringComparison.Ordinal) >= 0) continue;
                if (result.Length > 0) result += "，";
                result += item;
            }
            return result;
        }
    }

    internal sealed class SelectionAnnouncer
    {
        private string _lastSelectionKey;
        private string _lastLabel;

        public string LastAnnouncement { get; private set; }

        /// <summary>
        /// Returns true only when the key and the cleaned label are both non-empty and the pair
        /// differs from the last accepted one, and LastAnnouncement then holds that label.
        /// </summary>
        public bool TryGetAnnouncement(string selectionKey, string label)
        {
            label = AccessibleText.Clean(label);
            if (string.IsNullOrEmpty(selectionKey) || label.Length == 0)
                return false;

            // The same key with a changed label is announced again, for example when a value shown
            // on the selected item updates.
            if (_lastSelectionKey == selectionKey && _lastLabel == label)
                return false;

            _lastSelectionKey = selectionKey;
            _lastLabel = label;
            LastAnnouncement = label;
            return true;
        }

        /// <summary>
        /// Clears the history so the current selection is announced again on the next call.
        /// </summary>
        public void Reset()
        {
            _lastSelectionKey = null;
            _lastLabel = null;
            LastAnnouncement = null;
        }
    }

    internal sealed class SelectionDescription
    {
        public SelectionDescription(string key, string text)
        {
            Key = AccessibleText.Clean(key);
            Text = AccessibleText.Clean(text);
        }

        public string Key { get; private set; }
        public string Text { get; private set; }
        /// <summary>
        /// Depends on the text only, so an entry with a key and no text still counts as empty.
        /// </summary>
        public bool IsEmpty { get { return Text.Length == 0; } }
    }

    internal static class ShopCursor
    {
        /// <summary>
        /// Clamps at the ends instead of wrapping, and a negative index snaps to 0 whatever the
        /// direction. For index 4, direction 1 and count 5, next is 5 and the result is 4. A count
        /// of 0 gives -1.
        /// </summary>
        public static int MoveIndex(int index, int direction, int count)
        {
            if (count <= 0) return -1;
            var next = index < 0 ? 0 : index + direction;
            if (next < 0) return 0;
            if (next >= count) return count - 1;
            return next;
        }

        public static int MoveRegion(int region, int direction)
        {
            // Regions are limited to 0 through 2.
            return MoveIndex(region, direction, 3);
        }
    }
}
