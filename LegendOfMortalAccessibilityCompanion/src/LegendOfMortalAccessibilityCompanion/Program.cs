/*
 * Runs a single-instance speech companion beside the game process named Mortal. It picks a game
 * folder from the first argument, reads four main-menu labels from the game's sharedassets files,
 * and starts Tolk. In normal mode a 20 ms loop does three things: it reads a state file, a
 * single-entry runtime event file and an append-only queue file kept next to the game; it detects
 * fresh presses of Escape, Space/Enter, Up and Down while the game window has focus; and it feeds
 * both into one MainMenuCompanionState, so each arrow press speaks the current label. In
 * unverified mode it copies a request file to the clipboard, announces the result, and then idles.
 * Both modes end once no Mortal process remains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LegendOfMortalAccessibilityMod;

namespace LegendOfMortalAccessibilityCompanion
{
    internal static class Program
    {
        /// <summary>
        /// Win32 virtual-key codes passed to GetAsyncKeyState; these five are the only keys polled.
        /// </summary>
        private const int VkEscape = 0x1B;
        private const int VkSpace = 0x20;
        private const int VkReturn = 0x0D;
        private const int VkUp = 0x26;
        private const int VkDown = 0x28;

        /// <summary>
        /// Keys searched for in the asset files, in menu order; entry i pairs with entry i of
        /// FallbackLabels and of the built label array, so both arrays must keep the same length
        /// and order.
        /// </summary>
        private static readonly string[] LocalizationKeys = new string[]
        {
            "System/Start/StartGame",
            "System/Start/Setting",
            "System/Start/Library",
            "System/Start/Exit"
        };

        /// <summary>
        /// Used for a single entry when its key was not found in any asset file.
        /// </summary>
        private static readonly string[] FallbackLabels = new string[]
        {
            "启程",
            "环境设定",
            "讲经堂",
            "归隐山林"
        };

        /// <summary>
        /// Key states from the previous poll, so each action fires once on the press edge rather
        /// than on every 20 ms tick while the key is held.
        /// </summary>
        private static bool _wasEscape;
        private static bool _wasSubmit;
        private static bool _wasUp;
        private static bool _wasDown;
        private static string _logPath;
        private static string _statePath;
        private static string _runtimeEventPath;
        private static string _runtimeQueuePath;
        private static string[] _labels;
        private static MainMenuCompanionState _menuState;
        /// <summary>
        /// Last processed contents of the state and event files; if the text has not changed, it is
        /// ignored, so the same text written twice in a row acts only once.
        /// </summary>
        private static string _lastStateText;
        private static string _lastRuntimeEventText;
        /// <summary>
        /// Byte position in the queue file that has already been consumed; it is reset to zero when
        /// the file shrinks below it.
        /// </summary>
        private static long _runtimeQueueOffset;
        private static bool _unverifiedMode;
        private static string _verificationRequestPath;

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int virtualKeyCode);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr windowHandle, out uint processId);

        [DllImport("Tolk.dll")]
        private static extern void Tolk_Load();

        [DllImport("Tolk.dll")]
        private static extern void Tolk_Unload();

        [DllImport("Tolk.dll")]
        private static extern bool Tolk_IsLoaded();

        [DllImport("Tolk.dll")]
        private static extern bool Tolk_HasSpeech();

        [DllImport("Tolk.dll", CharSet = CharSet.Unicode)]
        private static extern bool Tolk_Output(string text, bool interrupt);

        private static int Main(string[] args)
        {
            bool createdNew;
            // A second launch finds the named mutex already taken and exits with 0; the using
            // block keeps the mutex held until Run returns.
            using (new Mutex(true, "LegendOfMortalAccessibilityCompanion", out createdNew))
            {
                if (!createdNew)
                    return 0;
                return Run(args);
            }
        }

        private static int Run(string[] args)
        {
            // Uses the executable's folder when no argument is given or the path does not exist;
            // every file below is resolved against this folder.
            string gameRoot = args.Length > 0 && Directory.Exists(args[0])
                ? args[0]
                : AppDomain.CurrentDomain.BaseDirectory;
            _logPath = Path.Combine(gameRoot, "LegendOfMortalAccessibilityCompanion.log");
            _statePath = Path.Combine(gameRoot, "LegendOfMortalAccessibilityCompanion.state");
            _runtimeEventPath = Path.Combine(gameRoot, "LegendOfMortalAccessibilityRuntime.event");
            _runtimeQueuePath = Path.Combine(gameRoot, "LegendOfMortalAccessibilityRuntime.queue");
            // The second argument must equal --unverified, ignoring case; the third argument is
            // only read in that mode and holds the request file path, otherwise the path is empty.
            _unverifiedMode = args.Length > 1 && string.Equals(args[1], "--unverified", StringComparison.OrdinalIgnoreCase);
            _verificationRequestPath = _unverifiedMode && args.Length > 2 ? args[2] : string.Empty;
            Log("Companion starting. gameRoot=" + gameRoot);
            _labels = LoadMainMenuLabels(gameRoot);
            _menuState = new MainMenuCompanionState(_labels);
            Log("Main menu labels: " + string.Join(", ", _labels));

            // tolkLoaded is true only when Tolk loads and reports a speech output, and every later
            // speech call checks it; if Tolk.dll cannot be loaded, the call throws here and the
            // companion keeps running silently while still logging.
            bool tolkLoaded = false;
            try
            {
                Tolk_Load();
                tolkLoaded = Tolk_IsLoaded() && Tolk_HasSpeech();
                Log(tolkLoaded ? "Tolk available." : "Tolk loaded but no speech output is available.");
                if (tolkLoaded)
                    Tolk_Output("无障碍模组已加载", false);
            }
            catch (Exception ex)
            {
                Log("Tolk initialization failed: " + ex.Message);
            }

            if (_unverifiedMode)
            {
                CopyVerificationRequestToClipboard(tolkLoaded);
                RunPassiveLoop();
            }
            else
            {
                RunLoop(tolkLoaded);
            }

            if (tolkLoaded)
            {
                try { Tolk_Unload(); } catch { }
            }
            Log("Companion exiting.");
            return 0;
        }

        /// <summary>
        /// Polls every 250 ms until the game exits, keeping the mutex held for that time.
        /// </summary>
        private static void RunPassiveLoop()
        {
            Log("Companion entered unverified passive loop.");
            while (IsMortalRunning())
                Thread.Sleep(250);
        }

        private static void RunLoop(bool tolkLoaded)
        {
            // Starts as null so the first pass always logs the focus state; after that, only
            // changes are logged.
            bool? foreground = null;
            while (true)
            {
                if (!IsMortalRunning())
                    return;

                bool isForeground = IsMortalForeground();
                // Files are read before keys, so a state written by the game is applied before
                // this tick's key presses act on the menu state.
                ReadStateFile();
                ReadRuntimeEventFile(tolkLoaded);
                ReadRuntimeQueueFile(tolkLoaded);
                if (!foreground.HasValue || foreground.Value != isForeground)
                {
                    foreground = isForeground;
                    Log(isForeground ? "Mortal foreground detected." : "Mortal is not foreground.");
                }

                // Keys count only while the game has focus; losing focus stores false as the
                // previous state, so a key still held when focus returns counts as a new press.
                bool escape = isForeground && IsKeyDown(VkEscape);
                if (escape && !_wasEscape)
                {
                    _menuState.ActivateRootMenu();
                    Log("Root menu state activated by Escape.");
                }
                _wasEscape = escape;

                bool submit = isForeground && IsSubmitDown();
                if (submit && !_wasSubmit)
                {
                    _menuState.Submit();
                    Log("Root menu state inactive by submit.");
                }
                _wasSubmit = submit;

                bool up = isForeground && IsKeyDown(VkUp);
                bool down = isForeground && IsKeyDown(VkDown);
                // Up wins when both arrows are newly pressed in the same tick. Move returns null
                // at either end of the list or while the root menu is inactive, so nothing is
                // spoken; e.g. at index 0 an Up press yields null.
                string label = up && !_wasUp ? _menuState.Move(-1) : down && !_wasDown ? _menuState.Move(1) : null;
                _wasUp = up;
                _wasDown = down;
                if (label != null && tolkLoaded)
                {
                    // Interrupts so the new label cuts off the previous one.
                    try { Tolk_Output(label, true); }
                    catch (Exception ex) { Log("Tolk output failed: " + ex.Message); }
                }

                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The state file holds one value: "root" reactivates the menu at its first entry, and any
        /// other non-empty text marks it inactive. A failed read is skipped and retried on the next
        /// tick.
        /// </summary>
        private static void ReadStateFile()
        {
            if (string.IsNullOrEmpty(_statePath) || !File.Exists(_statePath))
                return;

            string text;
            try
            {
                text = Clean(File.ReadAllText(_statePath, Encoding.UTF8));
            }
            catch
            {
                return;
            }
            if (text.Length == 0 || text == _lastStateText)
                return;

            _lastStateText = text;
            if (text == "root")
            {
                _menuState.ActivateRootMenu();
                Log("Root menu state activated.");
            }
            else
            {
                _menuState.Submit();
                Log("Root menu state inactive: " + text);
            }
        }

        /// <summary>
        /// Expects at least three tab-separated fields: the first is ignored, the second is the
        /// kind, and the rest (which may itself contain tabs) is the payload. E.g.
        /// "7\tselection\tNew Game" speaks "New Game" with interruption and marks the root menu
        /// inactive. A "state" kind acts like the state file; kinds other than selection, story and
        /// state are ignored.
        /// </summary>
        private static void ReadRuntimeEventFile(bool tolkLoaded)
        {
            if (string.IsNullOrEmpty(_runtimeEventPath) || !File.Exists(_runtimeEventPath))
                return;

            string text;
            try
            {
                text = ReadSharedText(_runtimeEventPath);
            }
            catch
            {
                return;
            }
            // Compares the raw text, first field included, so changing only the first field is
            // enough for a repeated payload to be spoken again.
            if (string.IsNullOrWhiteSpace(text) || text == _lastRuntimeEventText)
                return;

            _lastRuntimeEventText = text;
            string[] parts = text.Split(new[] { '\t' }, 3);
            if (parts.Length < 3)
                return;

            string kind = Clean(parts[1]);
            string payload = Clean(parts[2]);
            if (kind == "state")
            {
                if (payload == "root")
                {
                    _menuState.ActivateRootMenu();
                    Log("Root menu state activated by runtime.");
                }
                else
                {
                    _menuState.Submit();
                    Log("Root menu state inactive by runtime: " + payload);
                }
                return;
            }

            if ((kind != RuntimeEventSpeech.SelectionKind && kind != RuntimeEventSpeech.StoryKind) || payload.Length == 0)
                return;
            if (kind == RuntimeEventSpeech.SelectionKind)
                _menuState.Submit();
            Log("Runtime " + kind + ": " + payload);
            if (tolkLoaded)
            {
                try { Tolk_Output(payload, RuntimeEventSpeech.ShouldInterrupt(kind)); }
                catch (Exception ex) { Log("Tolk output failed: " + ex.Message); }
            }
        }

        /// <summary>
        /// Speaks each new queue line whose kind is "queued", in file order, using the same
        /// three-field layout as the event file. ShouldInterrupt is false for this kind, so queued
        /// lines do not cut each other off.
        /// </summary>
        private static void ReadRuntimeQueueFile(bool tolkLoaded)
        {
            if (string.IsNullOrEmpty(_runtimeQueuePath) || !File.Exists(_runtimeQueuePath))
                return;

            List<string> lines;
            try
            {
                lines = ReadNewQueueLines();
            }
            catch
            {
                return;
            }

            for (int index = 0; index < lines.Count; index++)
            {
                string line = lines[index];
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                string[] parts = line.Split(new[] { '\t' }, 3);
                if (parts.Length < 3)
                    continue;
                string kind = Clean(parts[1]);
                string payload = Clean(parts[2]);
                if (kind != RuntimeEventSpeech.QueuedKind || payload.Length == 0)
                    continue;
                Log("Runtime queued: " + payload);
                if (tolkLoaded)
                {
                    try { Tolk_Output(payload, RuntimeEventSpeech.ShouldInterrupt(kind)); }
                    catch (Exception ex) { Log("Tolk queued output failed: " + ex.Message); }
                }
            }
        }

        /// <summary>
        /// Opens the file with ReadWrite sharing so the game can keep appending. Reading resumes at
        /// the saved offset; if the file is now shorter (e.g. offset 120 but length 40), it
        /// restarts at 0.
        /// </summary>
        private static List<string> ReadNewQueueLines()
        {
            var lines = new List<string>();
            using (FileStream stream = new FileStream(_runtimeQueuePath, FileMode.Open,
                FileAccess.Read, FileShare.ReadWrite))
            {
                if (stream.Length < _runtimeQueueOffset)
                    _runtimeQueueOffset = 0;
                stream.Seek(_runtimeQueueOffset, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (line != null)
                            lines.Add(line);
                    }
                    // Stores the end position reached, so the next call reads only bytes appended
                    // after this point.
                    _runtimeQueueOffset = stream.Position;
                }
            }
            return lines;
        }

        /// <summary>
        /// Reads each sharedassets*.assets file under Mortal_Data as UTF-8 text and stops once
        /// every key has a value. It then builds the labels in key order, using the fallback for
        /// any key still missing; if Mortal_Data does not exist, every label is a fallback.
        /// </summary>
        private static string[] LoadMainMenuLabels(string gameRoot)
        {
            var values = new Dictionary<string, string>();
            string dataRoot = Path.Combine(gameRoot, "Mortal_Data");
            if (Directory.Exists(dataRoot))
            {
                string[] paths = Directory.GetFiles(dataRoot, "sharedassets*.assets");
                foreach (string path in paths)
                {
                    TryLoadLabelsFromAsset(path, values);
                    if (HasAllLabels(values))
                        break;
                }
            }

            string[] labels = new string[LocalizationKeys.Length];
            for (int index = 0; index < LocalizationKeys.Length; index++)
            {
                string value;
                labels[index] = values.TryGetValue(LocalizationKeys[index], out value)
                    ? value
                    : FallbackLabels[index];
            }
            return labels;
        }

        /// <summary>
        /// Puts the text of the request file on the clipboard. Each of the three outcomes (read
        /// failure, copy success, copy failure) is logged and announced with its own message.
        /// </summary>
        private static void CopyVerificationRequestToClipboard(bool tolkLoaded)
        {
            string request;
            try
            {
                request = File.ReadAllText(_verificationRequestPath, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Log("Verification request read failed: " + ex.Message + " path=" + _verificationRequestPath);
                Speak(tolkLoaded, "模组未验证，读取本机信息失败");
                return;
            }

            string error;
            if (TrySetClipboardText(request, out error))
            {
                Log("Verification request copied to clipboard. path=" + _verificationRequestPath + " length=" + request.Length);
                Speak(tolkLoaded, "模组未验证，本机信息已复制到剪贴板");
                return;
            }
            Log("Verification request clipboard copy failed: " + error);
            Speak(tolkLoaded, "模组未验证，复制本机信息到剪贴板失败");
        }

        /// <summary>
        /// The clipboard call runs on a new thread set to STA before Start, and this method blocks
        /// on Join; an exception on that thread is captured and returned as the error message.
        /// </summary>
        private static bool TrySetClipboardText(string text, out string error)
        {
            error = string.Empty;
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    Clipboard.SetText(text);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                error = failure.Message;
                return false;
            }
            return true;
        }

        private static void Speak(bool tolkLoaded, string text)
        {
            if (!tolkLoaded)
                return;
            try
            {
                Tolk_Output(text, false);
            }
            catch (Exception ex)
            {
                Log("Tolk verification output failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Makes four attempts with a 5 ms pause after each IOException, then a fifth attempt that
        /// lets any exception reach the caller, which skips that tick. Exceptions other than
        /// IOException propagate at once.
        /// </summary>
        private static string ReadSharedText(string path)
        {
            for (int attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (FileStream stream = new FileStream(path, FileMode.Open,
                        FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(5);
                }
            }

            using (FileStream stream = new FileStream(path, FileMode.Open,
                FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Looks for "key = value" and takes the value up to the next newline or end of file. E.g.
        /// "System/Start/Exit = Quit\r\n" gives "Quit\r", which Clean turns into "Quit". Keys
        /// already found are skipped, so the first file that contains a key wins. An empty value is
        /// not stored, and a read error is only logged.
        /// </summary>
        private static void TryLoadLabelsFromAsset(string path, Dictionary<string, string> values)
        {
            try
            {
                string content = File.ReadAllText(path, Encoding.UTF8);
                for (int index = 0; index < LocalizationKeys.Length; index++)
                {
                    string key = LocalizationKeys[index];
                    if (values.ContainsKey(key))
                        continue;
                    string token = key + " = ";
                    int start = content.IndexOf(token, StringComparison.Ordinal);
                    if (start < 0)
                        continue;
                    start += token.Length;
                    int end = content.IndexOf('\n', start);
                    if (end < 0)
                        end = content.Length;
                    string value = Clean(content.Substring(start, end - start));
                    if (value.Length > 0)
                        values[key] = value;
                }
            }
            catch (Exception ex)
            {
                Log("Could not scan asset " + path + ": " + ex.Message);
            }
        }

        private static bool HasAllLabels(Dictionary<string, string> values)
        {
            for (int index = 0; index < LocalizationKeys.Length; index++)
            {
                if (!values.ContainsKey(LocalizationKeys[index]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the foreground window to its owning process and compares that process's name with
        /// Mortal, ignoring case. No window, a zero process id, or a process that has already
        /// exited gives false.
        /// </summary>
        private static bool IsMortalForeground()
        {
            IntPtr window = GetForegroundWindow();
            if (window == IntPtr.Zero)
                return false;
            uint processId;
            GetWindowThreadProcessId(window, out processId);
            if (processId == 0)
                return false;
            try
            {
                Process process = Process.GetProcessById((int)processId);
                return string.Equals(process.ProcessName, "Mortal", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True while any process named Mortal exists; both loops stop once this becomes false.
        /// </summary>
        private static bool IsMortalRunning()
        {
            return Process.GetProcessesByName("Mortal").Length > 0;
        }

        private static bool IsKeyDown(int virtualKeyCode)
        {
            // The high bit of the result is set while the key is currently down; the other bits
            // are ignored.
            return (GetAsyncKeyState(virtualKeyCode) & 0x8000) != 0;
        }

        private static bool IsSubmitDown()
        {
            return IsKeyDown(VkSpace) || IsKeyDown(VkReturn);
        }

        /// <summary>
        /// Trims, removes carriage returns and turns the remaining newlines into spaces; null or
        /// whitespace-only input gives an empty string. Markup is not stripped here.
        /// </summary>
        private static string Clean(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;
            return value.Trim().Replace("\r", string.Empty).Replace("\n", " ");
        }

        private static void Log(string message)
        {
            try
            {
                // Write failures are swallowed so that logging can never stop the loop.
                File.AppendAllText(_logPath, DateTime.Now.ToString("HH:mm:ss.fff") + " " + message + Environment.NewLine, Encoding.UTF8);
            }
            catch
            {
            }
        }
    }
}
