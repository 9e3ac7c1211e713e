// Stand-in for BepInEx 5 (BepInEx.dll), the loader that starts the plug-in: the plug-in
// attribute, BaseUnityPlugin with its log, config file and info, written from what the plug-in
// calls.
using System;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public class PluginInfo
    {
        /// <summary>The path of the plug-in's DLL.</summary>
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }

        // The loader reads the plug-in's attribute; its config file lives under the working folder.
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(System.IO.Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false);
            Info = new PluginInfo { Location = GetType().Assembly.Location };
        }
    }

    public static class Paths
    {
        public static string ConfigPath { get { return System.IO.Path.Combine(Environment.CurrentDirectory, "BepInEx", "config"); } }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }

        // One line to the console, with its level and source, as the loader's console shows it.
        void Log(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName.PadLeft(11) + "] " + data); }
    }
}
