// Stands in for BepInEx's plug-in base: BepInPlugin (the plug-in's id, name and version) and BaseUnityPlugin, the
// MonoBehaviour a plug-in derives from, which gives it a Logger named after the plug-in.
using System;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.Name = Name; }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info != null ? info.Name : GetType().Name);
        }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    // The callers import this namespace and use nothing from it.
    internal static class ConfigurationNamespace { }
}
