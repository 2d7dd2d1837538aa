// Stands in for the Input System's actions (UnityEngine.InputSystem InputAction, CallbackContext, InputBinding,
// InputActionMap, InputActionAsset, InputActionReference, PressInteraction, ReadOnlyArray). An enabled action fires
// started/performed when a key it is bound to goes down (Keyboard.SetKey) and canceled when it is released; with the
// interaction "Press(behavior=1)" it starts on the press and performs on the release (context.interaction is a
// PressInteraction, context.duration the time held). Bindings under a 2DVector composite give a Vector2 value. Binding
// overrides change the effective path ("" turns a binding off).
// Host-facing helpers (not in the real API) build an asset and fire an action directly:
//   var map = asset.AddActionMap("UI"); var submit = map.AddAction("Submit", "<Keyboard>/enter");
//   map.AddAction("Navigate").AddCompositeBinding("2DVector", "up", "<Keyboard>/w", "down", "<Keyboard>/s");
//   submit.Perform(); submit.Cancel(); move.Perform(new Vector2(0, 1));   // only while the action is enabled
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public interface IInputInteraction { }

    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions { DontUseShortDisplayNames = 1, DontOmitDevice = 2, DontIncludeInteractions = 4, IgnoreBindingOverrides = 8 }

        // Inside a composite, the part this binding fills ("up", "down", "left", "right").
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public Guid id { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;

        // "<Keyboard>/leftArrow" reads "Left Arrow" ("Left Arrow [Keyboard]" with DontOmitDevice), preceded by the first
        // interaction's name unless DontIncludeInteractions.
        public string ToDisplayString(DisplayStringOptions options = 0, InputControl control = null)
        {
            // The control argument is ignored here. The Input System can take the display name
            // from a given control.
            string shown = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? path : effectivePath;
            if (string.IsNullOrEmpty(shown)) return "";
            string device = null;
            int close = shown.IndexOf('>');
            if (shown.StartsWith("<") && close > 0)
            {
                device = shown.Substring(1, close - 1);
                shown = shown.Substring(close + 1).TrimStart('/');
            }
            string text = DisplayName(shown);
            if (device != null && (options & DisplayStringOptions.DontOmitDevice) != 0) text += " [" + device + "]";
            string interaction = InputAction.FirstInteraction(interactions);
            if (interaction != null && (options & DisplayStringOptions.DontIncludeInteractions) == 0) text = interaction + " " + text;
            return text;
        }

        /// <summary>
        /// Here the name comes from the path text alone, not from a control layout as in the Input
        /// System. The first letter is capitalized and a space goes before each later capital, so
        /// "leftArrow" gives "Left Arrow". A six-letter "digit" path gives its last character, so
        /// "digit5" gives "5".
        /// </summary>
        static string DisplayName(string control)
        {
            if (control.StartsWith("digit") && control.Length == 6) return control.Substring(5);
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < control.Length; i++)
            {
                char c = control[i];
                if (i == 0) c = char.ToUpperInvariant(c);
                else if (char.IsUpper(c)) text.Append(' ');
                text.Append(c);
            }
            return text.ToString();
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            internal InputAction source;
            internal InputActionPhase callbackPhase;
            internal object value;
            internal IInputInteraction callbackInteraction;
            internal double start, now;

            public InputAction action => source;
            public bool started => callbackPhase == InputActionPhase.Started;
            public bool canceled => callbackPhase == InputActionPhase.Canceled;
            public IInputInteraction interaction => callbackInteraction;
            public double duration => now - start;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value, source);
        }

        readonly string actionName;
        internal readonly InputActionMap owner;
        readonly bool standalone;
        readonly string actionInteractions;
        bool isEnabled;
        InputActionPhase current = InputActionPhase.Waiting;
        object value;
        IInputInteraction interaction;
        string activeInteractions;
        double startTime;

        public event Action<CallbackContext> started, performed, canceled;

        public InputAction(string name = null, string binding = null, string interactions = null)
            : this(name, new InputActionMap(), interactions)
        {
            standalone = true;
            if (binding != null) AddBinding(binding);
        }

        internal InputAction(string name, InputActionMap map, string interactions)
        {
            actionName = name ?? "";
            owner = map;
            actionInteractions = interactions;
            map.actionList.Add(this);
        }

        public string name => actionName;
        public InputActionMap actionMap => standalone ? null : owner;
        public bool enabled => isEnabled;
        public InputActionPhase phase => isEnabled ? current : InputActionPhase.Disabled;
        public bool inProgress => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(owner.bindingList.FindAll(Owns).ToArray());

        public override string ToString() => standalone || string.IsNullOrEmpty(owner.name) ? actionName : owner.name + "/" + actionName;

        public void Enable()
        {
            if (isEnabled) return;
            isEnabled = true;
            current = InputActionPhase.Waiting;
            InputRuntime.enabledActions.Add(this);
        }

        // Disabling cancels an action in progress.
        public void Disable()
        {
            if (!isEnabled) return;
            Cancel();
            isEnabled = false;
            InputRuntime.enabledActions.Remove(this);
        }

        public void Reset() => Cancel();

        public TValue ReadValue<TValue>() where TValue : struct => inProgress ? Convert<TValue>(value, this) : default(TValue);

        // Host-facing: binds the action to a control path such as "<Keyboard>/space".
        public InputAction AddBinding(string path, string groups = null, string interactions = null)
        {
            owner.bindingList.Add(new InputBinding { path = path, groups = groups, interactions = interactions, action = actionName, id = Guid.NewGuid() });
            return this;
        }

        // Host-facing: a composite such as "2DVector" followed by its parts as name, path pairs.
        public InputAction AddCompositeBinding(string composite, params string[] partsAndPaths)
        {
            owner.bindingList.Add(new InputBinding { path = composite, isComposite = true, action = actionName, id = Guid.NewGuid() });
            for (int i = 0; i + 1 < partsAndPaths.Length; i += 2)
                owner.bindingList.Add(new InputBinding { name = partsAndPaths[i], path = partsAndPaths[i + 1], isPartOfComposite = true, action = actionName, id = Guid.NewGuid() });
            return this;
        }

        // Host-facing: fires the action as a control would: started (when not yet in progress), then performed with the
        // value (null reads as the default value). Does nothing while the action is disabled.
        public void Perform(object value = null)
        {
            if (!isEnabled) return;
            string bindingInteractions = null;
            foreach (InputBinding binding in bindings)
                if (!string.IsNullOrEmpty(binding.interactions)) { bindingInteractions = binding.interactions; break; }
            Drive(value, bindingInteractions ?? actionInteractions);
        }

        // Host-facing: ends an action in progress (canceled, reading the default value), as releasing its control does.
        public void Cancel()
        {
            if (!inProgress) return;
            value = null;
            Raise(canceled, InputActionPhase.Canceled);
            current = InputActionPhase.Waiting;
        }

        void Begin(object newValue, string interactions)
        {
            value = newValue;
            activeInteractions = interactions;
            interaction = FirstInteraction(interactions) == "Press" ? new PressInteraction() : null;
            startTime = Time.realtimeSinceStartup;
            Raise(started, InputActionPhase.Started);
        }

        void Drive(object newValue, string interactions)
        {
            if (!inProgress) Begin(newValue, interactions);
            if (!isEnabled) return;
            value = newValue;
            Raise(performed, InputActionPhase.Performed);
        }

        // Releasing the control: a Press interaction with behavior=1 (release only) or 2 (press and release) performs
        // now, with the time held as the duration; otherwise the action is canceled.
        void Release()
        {
            if (!inProgress) return;
            if (PressBehavior(activeInteractions) == 0) { Cancel(); return; }
            value = null;
            Raise(performed, InputActionPhase.Performed);
            current = InputActionPhase.Waiting;
        }

        static int PressBehavior(string interactions)
        {
            if (FirstInteraction(interactions) != "Press") return 0;
            int at = interactions.IndexOf("behavior=", StringComparison.OrdinalIgnoreCase);
            // Only the single character after "behavior=" is read, so "Press(behavior=1)" gives 1.
            // No other parameter, such as a press point, is parsed in this stub.
            return at >= 0 && at + 9 < interactions.Length ? interactions[at + 9] - '0' : 0;
        }

        void Raise(Action<CallbackContext> handlers, InputActionPhase callbackPhase)
        {
            current = callbackPhase;
            if (handlers == null) return;
            var context = new CallbackContext
            {
                source = this, callbackPhase = callbackPhase, value = value, callbackInteraction = interaction,
                start = startTime, now = Time.realtimeSinceStartup
            };
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try { handler(context); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        bool Owns(InputBinding binding) => standalone || string.Equals(binding.action, actionName, StringComparison.OrdinalIgnoreCase);

        // The index in the map's binding list of this action's binding number bindingIndex.
        internal int MapIndex(int bindingIndex)
        {
            int seen = 0;
            for (int i = 0; i < owner.bindingList.Count; i++)
                if (Owns(owner.bindingList[i]) && seen++ == bindingIndex) return i;
            throw new ArgumentOutOfRangeException(nameof(bindingIndex), "Binding index " + bindingIndex + " is out of range for action '" + this + "'.");
        }

        internal void SetOverride(int bindingIndex, string path) => owner.SetOverride(MapIndex(bindingIndex), path);

        internal bool IsBoundTo(KeyControl control)
        {
            foreach (InputBinding binding in bindings)
                if (!binding.isComposite && string.Equals(binding.effectivePath, control.bindingPath, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        // Re-reads the keys bound to the action after one of them changed.
        internal void Evaluate(Keyboard keyboard)
        {
            bool composite = false, pressed = false;
            string via = null;
            Vector2 vector = Vector2.zero;
            foreach (InputBinding binding in bindings)
            {
                if (binding.isComposite) { composite = true; continue; }
                KeyControl key = Find(keyboard, binding.effectivePath);
                if (key == null || !key.isPressed) continue;
                if (binding.isPartOfComposite) vector += Direction(binding.name);
                else
                {
                    pressed = true;
                    if (via == null) via = binding.interactions;
                }
            }
            if (composite)
            {
                if (vector != Vector2.zero) Drive(vector.sqrMagnitude > 1f ? vector.normalized : vector, null);
                else Cancel();
            }
            else if (pressed)
            {
                if (inProgress) return;
                string interactions = string.IsNullOrEmpty(via) ? actionInteractions : via;
                if (PressBehavior(interactions) == 1) Begin(1f, interactions);
                else Drive(1f, interactions);
            }
            else Release();
        }

        /// <summary>
        /// Only keyboard keys are searched. A binding to a mouse, gamepad or other device path
        /// never finds a key, so it never drives the action here, unlike the Input System, which
        /// reads those devices.
        /// </summary>
        static KeyControl Find(Keyboard keyboard, string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            foreach (KeyControl key in keyboard.allKeys)
                if (string.Equals(path, key.bindingPath, StringComparison.OrdinalIgnoreCase)) return key;
            return null;
        }

        static Vector2 Direction(string part)
        {
            switch ((part ?? "").ToLowerInvariant())
            {
                case "up": return new Vector2(0f, 1f);
                case "down": return new Vector2(0f, -1f);
                case "left": return new Vector2(-1f, 0f);
                case "right": return new Vector2(1f, 0f);
                default: return Vector2.zero;
            }
        }

        // "Press(behavior=2);Hold" -> "Press".
        internal static string FirstInteraction(string interactions)
        {
            if (string.IsNullOrEmpty(interactions)) return null;
            string first = interactions.Split(';')[0];
            int parameters = first.IndexOf('(');
            return (parameters >= 0 ? first.Substring(0, parameters) : first).Trim();
        }

        internal static TValue Convert<TValue>(object value, InputAction action) where TValue : struct
        {
            if (value == null) return default(TValue);
            if (value is TValue typed) return typed;
            throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from action '" + action
                + "' (the control gives " + value.GetType().Name + ").");
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();
        internal readonly List<InputBinding> bindingList = new List<InputBinding>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingList.ToArray());

        /// <summary>
        /// Actions are matched only by name, ignoring case. Unlike the Input System, an action id
        /// in braces is not recognized here: it gives null, or throws when throwIfNotFound is set.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            InputAction found = actionList.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'", nameof(actionNameOrId));
            return found;
        }

        // Host-facing: adds an action, optionally with one binding.
        public InputAction AddAction(string name, string binding = null, string interactions = null)
        {
            var action = new InputAction(name, this, interactions);
            if (binding != null) action.AddBinding(binding);
            return action;
        }

        internal void SetOverride(int index, string path)
        {
            InputBinding binding = bindingList[index];
            binding.overridePath = path;
            bindingList[index] = binding;
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(maps.ToArray());

        // "Map/Action" looks in that map; a bare action name takes the first map that has it.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            InputAction found = null;
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
            {
                string mapName = actionNameOrId.Substring(0, slash);
                InputActionMap map = maps.Find(m => string.Equals(m.name, mapName, StringComparison.OrdinalIgnoreCase));
                found = map?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                foreach (InputActionMap map in maps)
                    if ((found = map.FindAction(actionNameOrId)) != null) break;
            }
            if (found == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in '" + name + "'", nameof(actionNameOrId));
            return found;
        }

        // Host-facing: adds an action map.
        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            maps.Add(map);
            return map;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }
}

namespace UnityEngine.InputSystem.Interactions
{
    /// <summary>
    /// Unlike the Input System's PressInteraction, this one holds no behavior or press point
    /// fields. The behavior is parsed from the binding's interaction string instead.
    /// </summary>
    public class PressInteraction : IInputInteraction { }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] items;

        public ReadOnlyArray(TValue[] array) { items = array; }

        public int Count => items == null ? 0 : items.Length;
        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException(nameof(index));
                return items[index];
            }
        }

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(items ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
