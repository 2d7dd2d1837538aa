// Stands in for UnityEngine.Debug, Application, Screen, Cursor, PlayerPrefs (in memory), Resources, Gizmos and GUILayout.
// Debug writes to the console (warnings and errors to stderr); nothing is drawn; OpenURL opens nothing; Application's
// paths are settable by the host (persistentDataPath defaults to a temp folder); Quit sends OnApplicationQuit to the
// live behaviours.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Always true here, while in Unity it is false in a player built without the development
        /// option.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => Write(null, message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);
        /// <summary>
        /// Draws nothing here; Unity shows the line in the Scene view for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        static void Write(string level, object message)
        {
            string text = message?.ToString() ?? "Null";
            if (level == null) Console.WriteLine(text);
            else Console.Error.WriteLine(level + ": " + text);
        }
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
        ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        static string persistentPath;

        /// <summary>
        /// This stub lets the host set the path, and by default creates a temp folder named after
        /// the process id on first read. In Unity the property is read-only.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    persistentPath = Path.Combine(Path.GetTempPath(), "UnityStandIn-" + System.Diagnostics.Process.GetCurrentProcess().Id);
                    Directory.CreateDirectory(persistentPath);
                }
                return persistentPath;
            }
            set => persistentPath = value;
        }
        public static string dataPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// Always true here, while Unity reports false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused { get; set; } = true;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// Opens nothing here; Unity passes the URL to the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { }
        public static void Quit() => HostLoop.Quit();
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        internal static void Reset() => SetResolution(1920, 1080, true);
        /// <summary>
        /// Applies at once here; Unity changes the resolution only after the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        internal static void Reset()
        {
            lockState = CursorLockMode.None;
            visible = true;
        }
    }

    // Settings kept in memory for the run (HostLoop.Reset clears them).
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() => values.Clear();
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value ?? "";
        public static int GetInt(string key) => values.TryGetValue(key, out object v) && v is int i ? i : 0;
        public static string GetString(string key) => values.TryGetValue(key, out object v) && v is string s ? s : "";
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live(typeof(T), true).OfType<T>().ToArray();
        /// <summary>
        /// Frees nothing here, unlike Unity, which unloads unreferenced assets; the operation only
        /// completes through HostLoop.AtNextFrame.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            HostLoop.AtNextFrame(op.Complete);
            return op;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public sealed class GUILayoutOption { }
    public static class GUILayout
    {
        /// <summary>
        /// Always false and draws nothing; Unity's returns true on the frame the button is clicked.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => false;
    }
}
