// Stand-in for BepInEx: the plug-in attribute and base class, Paths, and logging.
using System;
using UnityEngine;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public static class Paths
    {
        // Set by the start program from its command line.
        public static string ConfigPath { get; set; } = System.IO.Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public BepInPlugin Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(Info.Name);
            // The config file here is named after the plug-in's Name, while BepInEx names it after
            // its GUID, so this stub reads and writes BetterBuildMenu.cfg where BepInEx would use
            // betterbuildmenu.cfg.
            Config = new ConfigFile(System.IO.Path.Combine(Paths.ConfigPath, Info.Name + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        // Every log line also goes here, so a test can read what was logged.
        public static event Action<string> LineLogged;
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data)
        {
            string line = $"[{level}] {SourceName}: {data}";
            System.Console.WriteLine(line);
            LineLogged?.Invoke(line);
        }
    }
}
