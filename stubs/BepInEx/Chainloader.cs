// Stand-in for BepInEx's chainloader: loads each plug-in DLL of a folder, finds its BaseUnityPlugin
// classes with [BepInPlugin], and adds each to a GameObject of its own; Unload destroys them again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly List<BaseUnityPlugin> Loaded = new();
        public static IReadOnlyList<BaseUnityPlugin> Plugins => Loaded;

        public static void LoadPlugins(string folder)
        {
            foreach (string path in Directory.GetFiles(folder, "*.dll").OrderBy(p => p, StringComparer.Ordinal))
            {
                Assembly assembly = Load(path);
                foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
                {
                    var info = type.GetCustomAttribute<BepInPlugin>();
                    if (info == null) continue;
                    System.Console.WriteLine($"[Info] BepInEx: Loading [{info.Name} {info.Version}]");
                    var host = new GameObject(info.Name);
                    Loaded.Add((BaseUnityPlugin)host.AddComponent(type));
                }
            }
        }

        // Destroys each plug-in's object, so its OnDestroy runs.
        public static void Unload()
        {
            foreach (BaseUnityPlugin plugin in Loaded)
                if (plugin != null) UnityEngine.Object.DestroyImmediate(plugin.gameObject);
            Loaded.Clear();
        }

        // An assembly already loaded under the same name (e.g. by a test that references it) is used as it is.
        private static Assembly Load(string path)
        {
            string name = AssemblyName.GetAssemblyName(path).Name;
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                   ?? Assembly.LoadFrom(path);
        }
    }
}
