// Stands in for the Input System's devices (UnityEngine.InputSystem Keyboard, Gamepad, the XInput and DualShock pads,
// InputControl/InputDevice, Key) and their per-frame state. The host drives the keyboard:
//   Keyboard.current.SetKey(Key.Space, true); HostLoop.Step();   // wasPressedThisFrame is true during that frame
// A key reads as pressed this frame when it is down now and was not down at the previous HostLoop.FrameEnded. Changing
// a key also drives the enabled actions bound to it ("<Keyboard>/space") and a running interactive rebinding.
// Keyboard.current also answers the legacy UnityEngine.Input.GetKey* calls through Input.KeyStateSource.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        Space, Enter, Tab, Escape, Backspace, Delete, Insert, Home, End, PageUp, PageDown,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        NumpadEnter,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class InputControl
    {
        internal InputControl(string name, InputDevice device)
        {
            this.name = name;
            this.device = device ?? (InputDevice)this;
        }

        public string name { get; }
        public InputDevice device { get; }
        public string path => device == this ? "/" + name : "/" + device.name + "/" + name;
        // The binding path that names this control, e.g. "<Keyboard>/space".
        internal string bindingPath => "<" + device.name + ">/" + name;

        public override string ToString() => GetType().Name + ":" + path;
    }

    public class InputDevice : InputControl
    {
        internal InputDevice(string name) : base(name, null) { }
    }

    public class Keyboard : InputDevice
    {
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        Keyboard() : base("Keyboard")
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
                if (key != Key.None) keys[key] = new KeyControl(key, this);
        }

        // Created on first use and again after HostLoop.Reset; creating it points the legacy Input at it.
        public static Keyboard current
        {
            get
            {
                if (InputRuntime.keyboard == null) Create();
                return InputRuntime.keyboard;
            }
        }

        internal static void Create()
        {
            InputRuntime.keyboard = new Keyboard();
            Input.KeyStateSource = InputRuntime.ReadKeyCode;
        }

        public KeyControl this[Key key] => keys[key];

        // Host-facing: sets a key's state for the coming frame.
        public void SetKey(Key key, bool pressed)
        {
            KeyControl control = this[key];
            if (control.pressed == pressed) return;
            control.pressed = pressed;
            InputRuntime.KeyChanged(this, control);
        }

        internal IEnumerable<KeyControl> allKeys => keys.Values;

        internal void EndFrame()
        {
            foreach (KeyControl control in keys.Values) control.pressedAtFrameEnd = control.pressed;
        }

        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl gKey => this[Key.G];
        public KeyControl hKey => this[Key.H];
        public KeyControl jKey => this[Key.J];
        public KeyControl mKey => this[Key.M];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y];
        public KeyControl zKey => this[Key.Z];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl f1Key => this[Key.F1];
        public KeyControl f11Key => this[Key.F11];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
    }

    public class Gamepad : InputDevice
    {
        public Gamepad() : base("Gamepad") { }

        // No pad is connected.
        public static Gamepad current => null;
    }

    // The shared state of the stand-in: the devices, the enabled actions that keys drive and a running rebinding.
    internal static class InputRuntime
    {
        internal static Keyboard keyboard;
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static InputActionRebindingExtensions.RebindingOperation rebinding;
        static readonly Dictionary<KeyCode, Key> legacyKeys = new Dictionary<KeyCode, Key>();

        static InputRuntime()
        {
            HostLoop.FrameEnded += () => keyboard?.EndFrame();
            HostLoop.Resetting += () =>
            {
                keyboard = null;
                enabledActions.Clear();
                rebinding = null;
                Keyboard.Create();
            };
        }

        // Legacy Input: state 0 = held, 1 = went down this frame, 2 = went up this frame.
        internal static bool ReadKeyCode(KeyCode code, int state)
        {
            Key key = ToKey(code);
            if (key == Key.None || keyboard == null) return false;
            KeyControl control = keyboard[key];
            return state == 0 ? control.isPressed : state == 1 ? control.wasPressedThisFrame : control.wasReleasedThisFrame;
        }

        static Key ToKey(KeyCode code)
        {
            if (legacyKeys.TryGetValue(code, out Key key)) return key;
            string name = code.ToString();
            if (name.StartsWith("Alpha")) name = "Digit" + name.Substring(5);
            else if (name == "Return") name = "Enter";
            else if (name == "KeypadEnter") name = "NumpadEnter";
            else if (name.EndsWith("Control")) name = name.Replace("Control", "Ctrl");
            if (!Enum.IsDefined(typeof(Key), name)) name = "None";
            key = (Key)Enum.Parse(typeof(Key), name);
            legacyKeys[code] = key;
            return key;
        }

        // A key taken by a rebinding does not reach the actions enabled by its completion.
        internal static void KeyChanged(Keyboard device, KeyControl control)
        {
            InputAction[] actions = enabledActions.ToArray();
            if (control.pressed && rebinding != null) rebinding.Offer(control);
            foreach (InputAction action in actions)
                if (action.enabled && action.IsBoundTo(control)) action.Evaluate(device);
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal bool pressed, pressedAtFrameEnd;

        internal ButtonControl(string name, InputDevice device) : base(name, device) { }

        public bool isPressed => pressed;
        public bool wasPressedThisFrame => pressed && !pressedAtFrameEnd;
        public bool wasReleasedThisFrame => !pressed && pressedAtFrameEnd;
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key, InputDevice device) : base(ControlName(key), device) { }

        // Control names are the key names with a lower-case first letter: "space", "leftArrow", "digit1".
        static string ControlName(Key key)
        {
            string name = key.ToString();
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad { }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
}

namespace UnityEngine.InputSystem.Layouts
{
    // The callers import this namespace and use nothing from it.
    internal static class LayoutsNamespace { }
}
