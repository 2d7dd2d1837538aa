// The host's part for the plug-in: what BepInEx's loader and Unity's player do for it, nothing more.
// Usage: mono Mortal.exe [game root] [frames]   (default game root: ./game beside Mortal.exe, 180 frames)
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using UnityEngine;

namespace Mortal.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string root = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(exeDir, "game"));
            int frames = args.Length > 1 ? int.Parse(args[1]) : 180;

            // Unity's player is a native program named Mortal, and the companion follows the process of that name.
            // Mono names a process after its runtime, so the host runs itself again under a copy of it named Mortal.
            string runtime = Process.GetCurrentProcess().MainModule.FileName;
            if (Type.GetType("Mono.Runtime") != null && Path.GetFileName(runtime) != "Mortal")
            {
                string player = Path.Combine(exeDir, "Mortal");
                if (!File.Exists(player)) File.Copy(runtime, player);
                Process game = Process.Start(new ProcessStartInfo(player, "\"" + Path.Combine(exeDir, "Mortal.exe") + "\" \"" + root + "\" " + frames) { UseShellExecute = false });
                game.WaitForExit();
                return game.ExitCode;
            }

            // The game root as an installed game has it: Mortal_Data, the plug-in under BepInEx/plugins, the companion
            // beside the game.
            Paths.GameRootPath = root;
            Paths.PluginPath = Path.Combine(root, "BepInEx", "plugins");
            Application.dataPath = Path.Combine(root, "Mortal_Data");
            Directory.CreateDirectory(Application.dataPath);
            CopyAll(Path.Combine(exeDir, "plugin"), Paths.PluginPath);
            CopyAll(Path.Combine(exeDir, "companion"), root);
            if (Type.GetType("Mono.Runtime") != null)
            {
                // What Windows does for an .exe: run the companion under Mono itself, not under the player's runtime.
                CopyAll(Path.Combine(exeDir, "companion"), Path.Combine(root, "companion"));
                string companion = Path.Combine(root, "LegendOfMortalAccessibilityCompanion.exe");
                File.WriteAllText(companion, "#!/bin/sh\nexec mono \"$(dirname \"$0\")/companion/LegendOfMortalAccessibilityCompanion.exe\" \"$@\"\n");
                Process.Start("chmod", "+x \"" + companion + "\"").WaitForExit();
            }

            // BepInEx's part: load each plug-in assembly and add its BaseUnityPlugin classes to one kept GameObject.
            GameObject manager = new GameObject("BepInEx_Manager");
            foreach (string dll in Directory.GetFiles(Paths.PluginPath, "*.dll"))
                foreach (Type type in Assembly.LoadFrom(dll).GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                    manager.AddComponent(type);

            // Unity's part: run frames in real time while the companion runs, then quit.
            for (int i = 0; i < frames; i++)
            {
                HostLoop.Step();
                Thread.Sleep(16);
            }
            Application.Quit();
            UnityEngine.Object.Destroy(manager);

            foreach (string file in new[] { "LegendOfMortalAccessibilityVerification.state", "LegendOfMortalAccessibilityCompanion.state", "BepInEx/plugins/LegendOfMortalAccessibilityMod.request.txt" })
            {
                string path = Path.Combine(root, file);
                Console.WriteLine("== " + file + (File.Exists(path) ? Environment.NewLine + File.ReadAllText(path).TrimEnd() : " (missing)"));
            }
            return 0;
        }

        private static void CopyAll(string from, string to)
        {
            Directory.CreateDirectory(to);
            if (!Directory.Exists(from)) return;
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
        }
    }
}
