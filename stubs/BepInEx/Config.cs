// Stand-in for BepInEx's configuration: a plain "[Section]" / "Key = value" file with each setting's
// description as a comment, read when the plug-in binds its settings and written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        public abstract object BoxedValue { get; set; }
        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;
        public T DefaultValue { get; }
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            _file = file; Section = section; Key = key; Description = description;
            DefaultValue = _value = defaultValue;
        }

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                _file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
        public override string GetSerializedValue() => Serializer.Write(_value);
        public override void SetSerializedValue(string value) => Value = (T)Serializer.Read(typeof(T), value);
        internal void Load(string value) => _value = (T)Serializer.Read(typeof(T), value);
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new();
        private readonly Dictionary<(string, string), string> _loaded = new();
        public string ConfigFilePath { get; }

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    _loaded[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (_loaded.TryGetValue((section, key), out string text))
            {
                try { entry.Load(text); }
                catch (Exception) { System.Console.WriteLine($"[Warning] Config: bad value '{text}' for {section}.{key}, using the default"); }
            }
            // Binding a section and key that is already bound builds a new entry and drops the old
            // one, so anyone still holding the old entry has one that is no longer saved or found.
            // BepInEx instead returns the entry that is already bound.
            _entries.RemoveAll(e => e.Section == section && e.Key == key);
            _entries.Add(entry);
            Save();
            return entry;
        }

        public bool TryGetEntry(string section, string key, out ConfigEntryBase entry)
        {
            entry = _entries.FirstOrDefault(e => string.Equals(e.Section, section, StringComparison.OrdinalIgnoreCase)
                                                 && string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
            return entry != null;
        }

        public IEnumerable<ConfigEntryBase> Entries => _entries;

        /// <summary>
        /// Only bound entries are written, each with a one-line description comment, so a key
        /// loaded from the file that nobody binds is lost on the next save. BepInEx keeps such
        /// orphaned keys and also writes each setting's type and default value.
        /// </summary>
        public void Save()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath));
            Directory.CreateDirectory(folder);
            using var w = new StreamWriter(ConfigFilePath);
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                w.WriteLine($"[{group.Key}]");
                w.WriteLine();
                foreach (ConfigEntryBase e in group)
                {
                    w.WriteLine($"# {e.Description}");
                    w.WriteLine($"{e.Key} = {e.GetSerializedValue()}");
                    w.WriteLine();
                }
            }
        }
    }

    internal static class Serializer
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// A Vector2 is written as "x, y" and read back from that form, whereas BepInEx stores a
        /// Vector2 as JSON.
        /// </summary>
        public static string Write(object value) => value switch
        {
            bool b => b ? "true" : "false",
            float f => f.ToString("R", Inv),
            Color c => string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(x => ((int)Math.Round(Math.Clamp(x, 0f, 1f) * 255)).ToString("X2"))),
            Vector2 v => $"{v.x.ToString("R", Inv)}, {v.y.ToString("R", Inv)}",
            null => "",
            _ => value.ToString(),
        };

        public static object Read(Type type, string text)
        {
            text = text.Trim();
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(float)) return float.Parse(text, Inv);
            if (type == typeof(string)) return text;
            if (type == typeof(Color))
            {
                string hex = text.TrimStart('#');
                if (hex.Length == 6) hex += "FF";
                float At(int i) => Convert.ToInt32(hex.Substring(i * 2, 2), 16) / 255f;
                return new Color(At(0), At(1), At(2), At(3));
            }
            if (type == typeof(Vector2))
            {
                string[] parts = text.Split(',');
                return new Vector2(float.Parse(parts[0], Inv), float.Parse(parts[1], Inv));
            }
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, Inv);
        }
    }
}
