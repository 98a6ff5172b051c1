// Stand-in for the BepInEx loader: the plug-in attributes, the plug-in base class with its log
// and its PluginInfo, and the table of installed plug-ins.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The stub ignores Version; BepInEx keeps it as a System.Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; private set; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// The stub ignores both arguments; BepInEx stores the GUID and flags.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public sealed class PluginInfo
    {
        /// <summary>The path of the plug-in's DLL.</summary>
        public string Location { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var plugin = GetType().GetCustomAttribute<BepInPlugin>();
            PluginInfo info;
            if (!Bootstrap.Chainloader.PluginInfos.TryGetValue(plugin.GUID, out info))
                info = new PluginInfo { Location = GetType().Assembly.Location };
            Info = info;
            Logger = new Logging.ManualLogSource(plugin.Name);
        }

        public PluginInfo Info { get; private set; }
        protected Logging.ManualLogSource Logger { get; private set; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string name;

        public ManualLogSource(string name) { this.name = name; }

        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }

        /// <summary>
        /// The stub writes straight to the console; BepInEx passes events to its log listeners.
        /// </summary>
        private void Log(string level, object data)
        {
            Console.WriteLine("[" + level.PadRight(7) + ":" + name + "] " + data);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The installed plug-ins by GUID, as the loader registers them.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}
