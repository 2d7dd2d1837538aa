// Stands in for BepInEx.Paths: the folders the loader hands a plug-in. The host (the example program or a test) sets
// them before it loads the plug-in; the plug-in folder defaults to BepInEx/plugins under the game root, as the loader
// lays it out.
using System;
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        static string pluginPath;

        public static string GameRootPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public static string PluginPath
        {
            get => pluginPath ?? Path.Combine(GameRootPath, "BepInEx", "plugins");
            set => pluginPath = value;
        }

        internal static string LogOutputPath => Path.Combine(GameRootPath, "BepInEx", "LogOutput.log");
    }
}
