using System;
using System.Collections.Generic;
using System.IO;

namespace BetterBuildMenu;

// Extra search words from a file the user edits, one line a piece: "name: word word ...", where
// name is a prefab name or a name token. Lines starting with # are comments.
internal static class Synonyms
{
    private static readonly Dictionary<string, List<string>> Words = new(StringComparer.OrdinalIgnoreCase);
    private static string _path;
    private static FileSystemWatcher _watcher;
    // Set by the watcher's thread, read before every lookup.
    private static volatile bool _changed;

    public static void Init(string path)
    {
        _path = path;
        Load();
        string folder = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!Directory.Exists(folder)) return;
        _watcher = new FileSystemWatcher(folder, Path.GetFileName(path));
        FileSystemEventHandler changed = (_, _) => _changed = true;
        _watcher.Changed += changed;
        _watcher.Created += changed;
        _watcher.Deleted += changed;
        _watcher.Renamed += (_, _) => _changed = true;
        _watcher.EnableRaisingEvents = true;
    }

    // Cheap when nothing changed: one flag read.
    public static void ReloadIfChanged()
    {
        if (!_changed) return;
        _changed = false;
        Load();
        SearchIndex.Clear();
    }

    // The words for the prefab and for the name token together; null when there are none.
    public static string For(string prefab, string token)
    {
        Words.TryGetValue(prefab ?? "", out List<string> byPrefab);
        Words.TryGetValue(token ?? "", out List<string> byToken);
        if (byPrefab == null && byToken == null) return null;
        var all = new List<string>();
        if (byPrefab != null) all.AddRange(byPrefab);
        if (byToken != null) all.AddRange(byToken);
        return string.Join(" ", all);
    }

    // Warns about names that are neither a prefab nor a piece's name token.
    public static void Validate()
    {
        ZNetScene scene = ZNetScene.instance;
        if (scene == null || Words.Count == 0) return;
        var tokens = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (UnityEngine.GameObject prefab in scene.m_prefabs)
        {
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece != null && !string.IsNullOrEmpty(piece.m_name)) tokens.Add(piece.m_name);
        }
        foreach (string name in Words.Keys)
            if (!tokens.Contains(name) && !scene.m_prefabs.Exists(p => p != null && string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase)))
                Plugin.Log.LogWarning($"Synonyms: '{name}' in {Path.GetFileName(_path)} is neither a prefab nor a piece name token");
    }

    public static void Dispose()
    {
        _watcher?.Dispose();
        _watcher = null;
        _changed = false;
        Words.Clear();
    }

    private static void Load()
    {
        Words.Clear();
        if (_path == null || !File.Exists(_path)) return;
        string[] lines;
        try { lines = File.ReadAllLines(_path); }
        catch (IOException e) { Plugin.Log.LogWarning($"Synonyms: couldn't read {_path}: {e.Message}"); return; }
        foreach (string raw in lines)
        {
            string line = raw.Trim();
            int colon = line.IndexOf(':');
            if (line.Length == 0 || line.StartsWith("#") || colon <= 0) continue;
            string name = line.Substring(0, colon).Trim();
            if (!Words.TryGetValue(name, out List<string> words)) Words[name] = words = new List<string>();
            words.AddRange(line.Substring(colon + 1).Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
