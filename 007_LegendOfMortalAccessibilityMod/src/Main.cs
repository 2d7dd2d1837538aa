/*
 * This is a BepInEx plugin entry point. Awake sets up file paths in the game root, deletes
 * leftover runtime event and queue files, and checks a verification file in the plugin folder
 * against this machine's fingerprints through VerificationGate, saving the result to a state file.
 * When unverified, it writes a request file, starts the companion executable in unverified mode,
 * and returns without hooking scene loads. When verified, it hooks scene loads, starts the
 * companion, and writes "root" or "inactive" to the companion state file as scenes change and at
 * quit. File and process failures are caught and only logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LegendOfMortalAccessibilityMod
{
    [BepInPlugin("com.codex.legendofmortal.accessibility", "Legend Of Mortal Accessibility Mod", "1.1.0")]
    public sealed class Main : BaseUnityPlugin
    {
        /// <summary>
        /// Static so other classes can log through the plugin's ManualLogSource; it stays null
        /// until Awake runs.
        /// </summary>
        internal static ManualLogSource Log { get; private set; }

        private string _debugLogPath;
        private string _companionStatePath;
        private string _runtimeEventPath;
        private string _runtimeQueuePath;
        private string _verificationStatePath;
        /// <summary>
        /// Set once in Awake; OnSceneLoaded does nothing while it is false.
        /// </summary>
        private bool _verified;
        /// <summary>
        /// Set in OnApplicationQuit, which Unity calls before OnDestroy on quit, so OnDestroy can
        /// tell a real quit from other destruction.
        /// </summary>
        private bool _applicationQuitting;
        /// <summary>
        /// Guards BeginCompanionProcess so the companion is launched at most once per plugin
        /// instance.
        /// </summary>
        private bool _companionStarted;

        private void Awake()
        {
            Log = Logger;
            _debugLogPath = Path.Combine(Paths.GameRootPath, "LegendOfMortalAccessibilityMod.log");
            _companionStatePath = Path.Combine(Paths.GameRootPath, "LegendOfMortalAccessibilityCompanion.state");
            _runtimeEventPath = Path.Combine(Paths.GameRootPath, "LegendOfMortalAccessibilityRuntime.event");
            _runtimeQueuePath = Path.Combine(Paths.GameRootPath, "LegendOfMortalAccessibilityRuntime.queue");
            _verificationStatePath = Path.Combine(Paths.GameRootPath, "LegendOfMortalAccessibilityVerification.state");
            SafeLog("Awake entered.");
            // Keeps the plugin object alive across scene loads, so the sceneLoaded handler keeps
            // receiving events.
            DontDestroyOnLoad(gameObject);
            // Runs before verification, so event and queue files left from earlier runs are
            // removed whether or not the mod goes on to load.
            ClearRuntimeFiles();
            string fallbackFingerprint;
            string[] currentFingerprints = VerificationGate.BuildCurrentMachineFingerprints(out fallbackFingerprint);
            // The first fingerprint goes into the request file and serves as the fallback for the
            // state file; it is empty when none were built.
            string fingerprint = currentFingerprints.Length > 0 ? currentFingerprints[0] : string.Empty;
            string pluginDirectory = GetPluginDirectory();
            string verificationPath = Path.Combine(pluginDirectory, "LegendOfMortalAccessibilityMod.verify");
            string verificationReason;
            string matchedFingerprint;
            _verified = VerificationGate.TryValidateVerificationFile(verificationPath, currentFingerprints,
                out verificationReason, out matchedFingerprint);
            // The state file stores the matched fingerprint only on success with a non-empty
            // match; otherwise it stores the first current fingerprint.
            WriteVerificationState(_verified, verificationReason, _verified && matchedFingerprint.Length > 0
                ? matchedFingerprint : fingerprint);
            SafeLog("Verification check verified=" + _verified + " reason=" + verificationReason + " pluginDir=" + pluginDirectory + " verificationFile=" + verificationPath + " " + fallbackFingerprint);
            // Returning here leaves sceneLoaded unhooked, so nothing scene-driven runs until a
            // valid verification file exists.
            if (!_verified)
            {
                string requestPath = Path.Combine(pluginDirectory, "LegendOfMortalAccessibilityMod.request.txt");
                WriteVerificationRequest(requestPath, fingerprint);
                BeginCompanionProcess(false, requestPath, "unverified");
                SafeLog("Legend Of Mortal accessibility mod blocked until verification file is installed.");
                return;
            }
            SceneManager.sceneLoaded += OnSceneLoaded;
            BeginCompanionProcess(true, string.Empty, "plugin awake");
            SafeLog("Legend Of Mortal accessibility mod loaded.");
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (!_verified) { return; }
            SafeLog("Scene loaded: " + scene.name);
            AccessibilityRuntime.Reset();
            // Only the scene named "CoreScenes" sets the companion to root; every other scene
            // writes inactive.
            WriteCompanionState(scene.name == "CoreScenes" ? "root" : "inactive", "scene loaded " + scene.name);
        }

        private void OnDestroy()
        {
            // Unsubscribing is harmless even when Awake returned early without subscribing.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // Only a real application quit writes inactive; other destruction leaves the state
            // file as it was.
            if (_applicationQuitting)
            {
                WriteCompanionState("inactive", "plugin destroy");
            }
            else
            {
                SafeLog("Plugin destroyed without application quit; companion state left unchanged.");
            }
        }

        private void OnApplicationQuit()
        {
            _applicationQuitting = true;
        }

        /// <summary>
        /// The state file is written before launch, so it already holds a value when the process
        /// starts. _companionStarted is set even when the exe is missing or the launch throws, so
        /// no retry happens.
        /// </summary>
        private void BeginCompanionProcess(bool verified, string requestPath, string reason)
        {
            if (_companionStarted)
            {
                SafeLog("Companion process start skipped because it already started.");
                return;
            }
            WriteCompanionState(verified ? "root" : "inactive", reason);
            StartCompanionProcess(verified, requestPath);
            _companionStarted = true;
        }

        private void StartCompanionProcess(bool verified, string requestPath)
        {
            try
            {
                string companionPath = Path.Combine(Paths.GameRootPath, "LegendOfMortalAccessibilityCompanion.exe");
                if (!File.Exists(companionPath))
                {
                    SafeLog("Companion process not found: " + companionPath);
                    return;
                }

                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = companionPath;
                // The game root is quoted so a path with spaces stays one argument; unverified
                // runs add a flag and the quoted request path.
                info.Arguments = "\"" + Paths.GameRootPath + "\"";
                if (!verified)
                {
                    info.Arguments += " --unverified \"" + requestPath + "\"";
                }
                info.WorkingDirectory = Paths.GameRootPath;
                // UseShellExecute false with CreateNoWindow starts the exe directly without
                // opening a console window.
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                Process.Start(info);
                SafeLog("Companion process start requested.");
            }
            catch (Exception ex)
            {
                SafeLog("Companion process start failed: " + ex.Message);
            }
        }

        private void WriteVerificationRequest(string requestPath, string fingerprint)
        {
            try
            {
                File.WriteAllText(requestPath, VerificationGate.BuildRequestText(fingerprint), System.Text.Encoding.UTF8);
                SafeLog("Verification request written: " + requestPath);
            }
            catch (Exception ex)
            {
                SafeLog("Verification request write failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The file is overwritten with three key=value lines; the fingerprint appears only as a
        /// shortened hash of it.
        /// </summary>
        private void WriteVerificationState(bool verified, string reason, string fingerprint)
        {
            try
            {
                string state = verified ? "verified" : "unverified";
                string contents = "state=" + state + Environment.NewLine +
                    "fingerprintHash=" + VerificationGate.ShortFingerprint(VerificationGate.BuildFingerprintHash(fingerprint)) + Environment.NewLine +
                    "reason=" + reason + Environment.NewLine;
                File.WriteAllText(_verificationStatePath, contents, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                SafeLog("Verification state write failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Prefers the folder of this assembly, so files are looked up next to the DLL even in a
        /// plugin subfolder. It falls back to the BepInEx plugin path if the location is empty or
        /// reading it throws.
        /// </summary>
        private string GetPluginDirectory()
        {
            try
            {
                string assemblyPath = Assembly.GetExecutingAssembly().Location;
                if (!string.IsNullOrEmpty(assemblyPath))
                {
                    string directory = Path.GetDirectoryName(assemblyPath);
                    if (!string.IsNullOrEmpty(directory)) { return directory; }
                }
            }
            catch { }
            return Paths.PluginPath;
        }

        private void ClearRuntimeFiles()
        {
            try
            {
                if (!string.IsNullOrEmpty(_runtimeEventPath) && File.Exists(_runtimeEventPath))
                {
                    File.Delete(_runtimeEventPath);
                }
                if (!string.IsNullOrEmpty(_runtimeQueuePath) && File.Exists(_runtimeQueuePath))
                {
                    File.Delete(_runtimeQueuePath);
                }
            }
            catch (Exception ex)
            {
                SafeLog("Runtime file cleanup failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Overwrites the whole file with just the state word and no newline; nothing is written
        /// before Awake sets the path.
        /// </summary>
        private void WriteCompanionState(string state, string reason)
        {
            try
            {
                if (string.IsNullOrEmpty(_companionStatePath)) { return; }
                File.WriteAllText(_companionStatePath, state, System.Text.Encoding.UTF8);
                SafeLog("Companion state " + state + " by " + reason + ".");
            }
            catch (Exception ex)
            {
                SafeLog("Companion state write failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Each sink is guarded separately, so a failing logger does not stop the file append, and
        /// SafeLog itself never throws. Only the file copy carries the timestamp.
        /// </summary>
        private void SafeLog(string message)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + message;
            try
            {
                Logger.LogInfo(message);
            }
            catch { }

            try
            {
                if (!string.IsNullOrEmpty(_debugLogPath))
                {
                    File.AppendAllText(_debugLogPath, line + Environment.NewLine, System.Text.Encoding.UTF8);
                }
            }
            catch { }
        }
    }
}
