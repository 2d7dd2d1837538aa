// Stands in for UnityEngine.InputSystem.InputActionRebindingExtensions: binding overrides, binding look-up and display
// strings, and the interactive rebinding operation. A started operation takes the next key the host presses
// (Keyboard.SetKey): the cancel key cancels it, an excluded device is skipped, any other key becomes the binding's
// override path and completes it.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride)
            => action.SetOverride(bindingIndex, bindingOverride.overridePath);

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
            => action.SetOverride(bindingIndex, path);

        public static void ApplyBindingOverride(this InputActionMap actionMap, int bindingIndex, InputBinding bindingOverride)
            => actionMap.SetOverride(bindingIndex, bindingOverride.overridePath);

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => action.SetOverride(bindingIndex, null);

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.bindings.Count; i++) action.SetOverride(i, null);
        }

        // The first binding in the group (one of its ';'-separated groups) and with the path, where given; -1 if none.
        public static int GetBindingIndex(this InputAction action, string group = null, string path = null)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                InputBinding binding = action.bindings[i];
                bool inGroup = group == null || Array.Exists((binding.groups ?? "").Split(';'), g => string.Equals(g, group, StringComparison.OrdinalIgnoreCase));
                bool onPath = path == null || string.Equals(binding.path, path, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(binding.effectivePath, path, StringComparison.OrdinalIgnoreCase);
                if (inGroup && onPath) return i;
            }
            return -1;
        }

        // A composite reads as its parts joined with '/'.
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = 0)
        {
            InputBinding binding = action.bindings[bindingIndex];
            if (!binding.isComposite) return binding.ToDisplayString(options);
            var parts = new List<string>();
            for (int i = bindingIndex + 1; i < action.bindings.Count && action.bindings[i].isPartOfComposite; i++)
                parts.Add(action.bindings[i].ToDisplayString(options));
            return string.Join("/", parts.ToArray());
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
            => new RebindingOperation(action, bindingIndex);

        public sealed class RebindingOperation : IDisposable
        {
            readonly InputAction target;
            readonly int bindingIndex;
            readonly List<string> excluded = new List<string>();
            string cancelPath;
            Action<RebindingOperation> onComplete, onCancel;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                target = action;
                this.bindingIndex = bindingIndex;
            }

            public InputAction action => target;
            public InputControl selectedControl { get; private set; }

            public RebindingOperation WithControlsExcluding(string path) { excluded.Add(path); return this; }
            public RebindingOperation WithCancelingThrough(string path) { cancelPath = path; return this; }
            // Keys reach the operation one SetKey at a time, so no better candidate can follow a match.
            public RebindingOperation OnMatchWaitForAnother(float seconds) => this;
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }

            public RebindingOperation Start()
            {
                InputRuntime.rebinding = this;
                return this;
            }

            public void Cancel()
            {
                if (InputRuntime.rebinding != this) return;
                InputRuntime.rebinding = null;
                onCancel?.Invoke(this);
            }

            public void Dispose()
            {
                if (InputRuntime.rebinding == this) InputRuntime.rebinding = null;
            }

            internal void Offer(KeyControl control)
            {
                if (Matches(cancelPath, control)) { Cancel(); return; }
                if (excluded.Exists(path => Matches(path, control))) return;
                InputRuntime.rebinding = null;
                selectedControl = control;
                target.SetOverride(bindingIndex < 0 ? 0 : bindingIndex, control.bindingPath);
                onComplete?.Invoke(this);
            }

            // A path with a control ("<Keyboard>/escape") names that control; a bare device ("Mouse") all its controls.
            static bool Matches(string path, InputControl control)
            {
                if (string.IsNullOrEmpty(path)) return false;
                if (path.IndexOf('/') >= 0) return string.Equals(path, control.bindingPath, StringComparison.OrdinalIgnoreCase);
                return string.Equals(path.Trim('<', '>'), control.device.name, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
