// Stands in for the legacy UnityEngine.Input and KeyCode (Unity's numeric values). Key state comes from
// Input.KeyStateSource, which the InputSystem stand-in sets when Keyboard.current is created (0 = held, 1 = down this
// frame, 2 = up this frame); with no source every key is up.
using System;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Home = 278, End = 279, PageUp = 280, PageDown = 281, F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308
    }

    public static class Input
    {
        public static Func<KeyCode, int, bool> KeyStateSource;

        public static bool GetKey(KeyCode key) => KeyStateSource != null && KeyStateSource(key, 0);
        public static bool GetKeyDown(KeyCode key) => KeyStateSource != null && KeyStateSource(key, 1);
        public static bool GetKeyUp(KeyCode key) => KeyStateSource != null && KeyStateSource(key, 2);
        public static bool GetKeyUp(string name) => GetKeyUp(KeyOf(name));

        // The engine's key names: "a", "1", "space", "return", "enter" (keypad), "up", "left shift", "right ctrl", "f1"...
        static KeyCode KeyOf(string name)
        {
            string n = name.Trim().ToLowerInvariant();
            if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
            switch (n)
            {
                case "up": case "down": case "left": case "right": n += "arrow"; break;
                case "enter": return KeyCode.KeypadEnter;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
            }
            if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode key)) return key;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // "Horizontal" and "Vertical" read the arrow keys and WASD, as the default input settings map them.
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }
        static float Axis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
    }
}
