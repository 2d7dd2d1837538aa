using System;
using System.IO;
using System.Reflection;
using LegendOfMortalAccessibilityMod;
using UnityEngine;

namespace Mortal.Tests.Mod
{
    /// <summary>
    /// A fresh game root for one test: Unity's data folder inside it (the runtime's game root is its parent), the
    /// engine state cleared and the hub's cached paths and verification result forgotten.
    /// </summary>
    internal sealed class ModWorld : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "mortal-mod-" + Guid.NewGuid().ToString("N"));

        public ModWorld()
        {
            HostLoop.Reset();
            Directory.CreateDirectory(Path.Combine(Root, "Mortal_Data"));
            Application.dataPath = Path.Combine(Root, "Mortal_Data");
            CloseGate();
            AccessibilityRuntime.Reset();
        }

        public string EventPath => Path.Combine(Root, "LegendOfMortalAccessibilityRuntime.event");
        public string QueuePath => Path.Combine(Root, "LegendOfMortalAccessibilityRuntime.queue");

        /// <summary>
        /// Puts the hub behind the gate the way a passed check leaves it (test code only: no key or verify file).
        /// </summary>
        public void PassGate()
        {
            SetRuntime("_verificationChecked", true);
            SetRuntime("_verificationVerified", true);
        }

        /// <summary>Kind and text of the one record in the event file ("" when there is none).</summary>
        public string Event()
        {
            if (!File.Exists(EventPath)) return "";
            string[] parts = File.ReadAllText(EventPath).Split(new[] { '\t' }, 3);
            return parts[1] + "\t" + parts[2];
        }

        /// <summary>The text of the one record in the event file ("" when there is none).</summary>
        public string Spoken()
        {
            string record = Event();
            return record.Substring(record.IndexOf('\t') + 1);
        }

        public string[] QueuedTexts()
        {
            if (!File.Exists(QueuePath)) return new string[0];
            return Array.ConvertAll(File.ReadAllLines(QueuePath), line => line.Substring(line.IndexOf('\t') + 1));
        }

        /// <summary>The gate as a run starts (unchecked), with the hub's cached paths forgotten.</summary>
        static void CloseGate()
        {
            SetRuntime("_eventPath", null);
            SetRuntime("_queuePath", null);
            SetRuntime("_verificationChecked", false);
            SetRuntime("_verificationVerified", false);
        }

        public static void SetRuntime(string field, object value)
        {
            typeof(AccessibilityRuntime).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>Puts the gate back as a run starts (unchecked) and drops the folder.</summary>
        public void Dispose()
        {
            CloseGate();
            HostLoop.Reset();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
