// Stands in for BepInEx's plug-in base: BepInPlugin (the plug-in's id, name and version) and BaseUnityPlugin, the
// MonoBehaviour a plug-in derives from, which gives it a Logger named after the plug-in and its config file.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        readonly BepInPlugin info;
        ConfigFile config;

        protected BaseUnityPlugin()
        {
            info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info != null ? info.Name : GetType().Name);
        }

        protected ManualLogSource Logger { get; }

        // BepInEx/config/<GUID>.cfg under the game root.
        public ConfigFile Config => config ?? (config = new ConfigFile(Path.Combine(Paths.GameRootPath, "BepInEx", "config", (info != null ? info.GUID : GetType().Name) + ".cfg")));
    }
}

namespace BepInEx.Configuration
{
    // The plug-in's settings file; the plug-in declares no settings, so it only knows where it lives.
    public class ConfigFile
    {
        public ConfigFile(string configPath) { ConfigFilePath = configPath; }

        public string ConfigFilePath { get; }
    }
}
