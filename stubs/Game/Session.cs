// Part of the start program: starts the stand-in game with the plug-in loaded, as the game and
// BepInEx would, and carries out the typed commands that stand in for the player's keys and mouse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public sealed class Session
    {
        public static Session Current { get; private set; }
        public World World { get; private set; }
        public Player Player => Player.m_localPlayer;
        public string PluginsDir { get; }
        public string ConfigDir { get; }

        private Session(string pluginsDir, string configDir) { PluginsDir = pluginsDir; ConfigDir = configDir; }

        // In the game's order: the loader first, then the language, the prefabs, ObjectDB, the UI and the player.
        public static Session Start(string worldText, string configDir, string pluginsDir)
        {
            Current?.Stop();
            var session = Current = new Session(pluginsDir, configDir);
            Directory.CreateDirectory(configDir);
            // In BepInEx, Paths.ConfigPath is set by BepInEx itself from the game folder, and
            // plug-ins cannot assign it. Here it is pointed at configDir before any plug-in loads,
            // so the plug-ins' config files are created there.
            Paths.ConfigPath = configDir;
            session.World = World.Parse(worldText);
            Chainloader.LoadPlugins(pluginsDir);
            session.World.AddTexts();
            _ = Localization.instance;
            session.World.CreatePrefabs();
            GameWorld.CreateScene();
            session.World.CreateSystems();
            GameUi.Build();
            session.World.CreateWorldObjects();
            session.World.CreatePlayer().OnSpawned();
            // The game runs a few frames before the player does anything.
            session.Frames(5);
            return session;
        }

        public void Stop()
        {
            Chainloader.Unload();
            Engine.Reset();
            GameWorld.ResetStatics();
            if (Current == this) Current = null;
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Engine.Frame();
                ZInput.EndFrame();
            }
        }

        // Runs one command line; false for quit. A bad command prints one line and the session goes on.
        public bool Run(string line)
        {
            string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            try { return Do(w[0].ToLowerInvariant(), w.Skip(1).ToArray(), line.Trim()); }
            catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException or InvalidOperationException)
            {
                System.Console.WriteLine($"error: {e.Message}");
                return true;
            }
        }

        private bool Do(string cmd, string[] a, string line)
        {
            string rest = a.Length > 0 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
            switch (cmd)
            {
                case "quit": case "exit": return false;
                case "frames": Frames(Count(a, 0, 1)); break;
                case "key": Press(Keys(Need(a, 0)), 1); break;
                case "hold": Press(Keys(Need(a, 0)), Count(a, 1, 1)); break;
                case "gamepad": ZInput.SetGamepadActive(On(a)); Frames(1); break;
                case "button": ZInput.SetButtonDown(Need(a, 0)); Frames(1); break;
                case "nav": Nav(Need(a, 0)); break;
                case "build": Build(a.FirstOrDefault()); break;
                case "tag": Click(Target("tag:" + rest), 0); break;
                case "type": Type(rest); break;
                case "click": Click(At(rest), 0); break;
                case "rightclick": Click(At(rest), 1); break;
                case "hover": Hover(At(rest)); break;
                case "scroll": Scroll(Target(string.Join(" ", a.Take(a.Length - 1))), Num(a[^1])); break;
                case "drag": Drag(Target(string.Join(" ", a.Take(a.Length - 1))), Num(a[^1])); break;
                case "inventory": InventoryGui.instance.Show(null, null); Frames(1); break;
                case "craft": InventoryGui.instance.Show(StationByName(rest)); Frames(1); break;
                case "rightclick-item": RightClickItem(rest); break;
                case "look": Player.SetHoverObject(rest == "none" ? null : ContainerByName(rest).gameObject); Frames(1); break;
                case "give": World.AddItem(Inv(a), $"{Need(a, 0)}:{Count(a, 1, 1)}"); Frames(1); break;
                case "take": Inv(a).RemoveItem(World.Item(Need(a, 0)).m_itemData.m_shared.m_name, Count(a, 1, 1)); Frames(1); break;
                case "set": Set(Need(a, 0), Need(a, 1), string.Join(" ", a.Skip(2))); Frames(1); break;
                case "reload": Chainloader.Unload(); Chainloader.LoadPlugins(PluginsDir); Frames(1); break;
                case "respawn": Player.OnSpawned(); Frames(1); break;
                case "cheat": Player.SetNoPlacementCost(On(a.Skip(1).ToArray())); Frames(1); break;
                case "globalkey": ZoneSystem.instance.SetGlobalKey(Need(a, 0)); Frames(1); break;
                case "dead": Player.m_dead = On(a); Frames(1); break;
                case "input": Player.m_takeInput = On(a); Frames(1); break;
                case "open": case "close": Panel(Need(a, 0), cmd == "open"); Frames(1); break;
                case "screen": System.Console.Write(UiText.Dump(a.Length == 0 ? null : Target(rest))); break;
                case "hovertext": System.Console.WriteLine(Hud.instance.m_hoverName.text); break;
                default: throw new FormatException($"unknown command '{cmd}'");
            }
            return true;
        }

        // The player's inventory, or the container named after the item and amount.
        private Inventory Inv(string[] a) => a.Length > 2 ? ContainerByName(a[2]).GetInventory() : Player.GetInventory();

        private static string Need(string[] a, int i) => i < a.Length ? a[i] : throw new FormatException("missing argument");
        private static int Count(string[] a, int i, int fallback) => i < a.Length ? (int)Num(a[i]) : fallback;
        private static float Num(string s) =>
            float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : throw new FormatException($"{s} is no number");
        private static bool On(string[] a) => Need(a, 0).ToLowerInvariant() switch
        {
            "on" => true, "off" => false, _ => throw new FormatException("say on or off"),
        };

        // KEY or KEY+KEY (e.g. LeftShift+Tab); Enter is Return.
        private static List<KeyCode> Keys(string spec) => spec.Split('+').Select(k =>
            k.Equals("Enter", StringComparison.OrdinalIgnoreCase) ? KeyCode.Return
            : Enum.TryParse(k, true, out KeyCode code) ? code : throw new FormatException($"no key {k}")).ToList();

        private void Press(List<KeyCode> keys, int frames)
        {
            // Unity's Input can only be read, and scripts cannot press keys through it. Here the
            // keys are set down, kept down for the given number of frames, then released with one
            // more frame after, so the press and the release each fall in a frame of their own.
            foreach (KeyCode k in keys) Input.SetKey(k, true);
            Frames(frames);
            foreach (KeyCode k in keys) Input.SetKey(k, false);
            Frames(1);
        }

        // Equips a build tool (the named one, else the first carried) and opens the piece selection.
        private void Build(string tool)
        {
            ItemDrop.ItemData item = Player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_shared.m_buildPieces != null
                && (tool == null || i.m_dropPrefab != null && i.m_dropPrefab.name == tool))
                ?? throw new FormatException(tool == null ? "no build tool in the inventory" : $"no {tool} in the inventory");
            if (!Player.IsItemEquiped(item)) Player.EquipItem(item);
            Frames(1);
            if (!Hud.IsPieceSelectionVisible()) Hud.instance.ShowPieceSelection();
            Frames(1);
        }

        private void Type(string text)
        {
            var field = Hud.instance.m_buildUi.m_searchField;
            if (!field.isFocused) { field.ActivateInputField(); Frames(1); }
            // In Unity, Input.inputString is read-only and holds only the characters typed during
            // the frame. Here the whole text is handed over as a single frame's input.
            Input.inputString = text;
            Frames(1);
        }

        // A screen point X,Y (e.g. on the menu's backdrop, outside the window), else the target's centre.
        private Vector3 At(string spec) => spec.Split(',') is [var x, var y] && float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out float px)
            && float.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out float py) ? new Vector3(px, py, 0) : UiText.Centre(Target(spec));

        private void Click(Transform target, int button) => Click(UiText.Centre(target), button);

        private void Click(Vector3 at, int button)
        {
            Hover(at);
            Press(new List<KeyCode> { button == 0 ? KeyCode.Mouse0 : KeyCode.Mouse1 }, 1);
        }

        private void Hover(Vector3 at)
        {
            // In Unity, Input.mousePosition can only be read. Here it is written directly, and one
            // frame passes so the pointer's arrival is handled before a press or a wheel turn
            // follows.
            Input.mousePosition = at;
            Frames(1);
        }

        // The pointer arrives a frame before the wheel turns, as under a player's hand.
        private void Scroll(Transform target, float delta)
        {
            Hover(UiText.Centre(target));
            // Input.mouseScrollDelta is likewise read-only in Unity. Here the wheel delta is
            // written for the next frame.
            Input.mouseScrollDelta = new Vector2(0, delta);
            Frames(1);
        }

        private void Drag(Transform target, float value)
        {
            var bar = target.GetComponentInChildren<Scrollbar>() ?? throw new FormatException($"{target.name} has no scrollbar");
            bar.value = value;
            Frames(1);
        }

        // A gamepad move: the selection goes where the selected object's explicit navigation leads.
        private void Nav(string direction)
        {
            var es = UnityEngine.EventSystems.EventSystem.current;
            Selectable from = es.currentSelectedGameObject?.GetComponent<Selectable>() ?? throw new FormatException("nothing selected");
            Selectable to = direction.ToLowerInvariant() switch
            {
                "left" => from.navigation.selectOnLeft, "right" => from.navigation.selectOnRight,
                "up" => from.navigation.selectOnUp, "down" => from.navigation.selectOnDown,
                _ => throw new FormatException("say left, right, up or down"),
            };
            if (to != null) es.SetSelectedGameObject(to.gameObject);
            Frames(1);
            GameObject now = es.currentSelectedGameObject;
            System.Console.WriteLine("selected " + (now == null ? "nothing" : now.GetComponent<BuildUiPieceButton>()?.Piece is { } p ? "piece:" + p.name
                : now.GetComponentInChildren<TMP_Text>() is { } label ? label.text : now.name));
        }

        private void RightClickItem(string name)
        {
            if (!InventoryGui.IsVisible()) { InventoryGui.instance.Show(null, null); Frames(1); }
            ItemDrop prefab = World.Item(name);
            var item = Player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_shared.m_name == prefab.m_itemData.m_shared.m_name)
                       ?? throw new FormatException($"no {name} in the inventory");
            Click(InventoryGui.instance.m_playerGrid.GetElement(item).transform, 1);
        }

        private void Set(string section, string key, string value)
        {
            ConfigFile config = Chainloader.Plugins.FirstOrDefault()?.Config ?? throw new FormatException("no plug-in loaded");
            if (!config.TryGetEntry(section, key, out ConfigEntryBase entry)) throw new FormatException($"no setting {section}.{key}");
            entry.SetSerializedValue(value);
        }

        private void Panel(string name, bool open)
        {
            switch (name.ToLowerInvariant())
            {
                case "menu": if (open) Menu.instance.Show(); else Menu.instance.Hide(); break;
                case "map": Minimap.instance.SetLargeMap(open); break;
                case "textviewer": if (open) TextViewer.instance.ShowText("Note", "Some text"); else TextViewer.instance.Hide(); break;
                case "radial": Hud.instance.m_inRadial = open; break;
                case "inventory": if (open) InventoryGui.instance.Show(null, null); else InventoryGui.instance.Hide(); break;
                case "console": Console.SetVisible(open); break;
                case "popup": UnifiedPopup.SetVisible(open); break;
                case "textinput": TextInput.SetVisible(open); break;
                default: throw new FormatException($"no panel {name}");
            }
        }

        private CraftingStation StationByName(string name) =>
            World.Stations.Values.FirstOrDefault(s => s.name == name || s.m_name == name || Localization.instance.Localize(s.m_name) == name)
            ?? throw new FormatException($"no station {name}");

        private Container ContainerByName(string name) =>
            World.Containers.TryGetValue(name, out Container c) ? c : throw new FormatException($"no container {name}");

        // piece:PREFAB, tag:LABEL, pin:NAME, row:LABEL, or any UI object by name, path or label; bare
        // names try a piece button first.
        public Transform Target(string spec)
        {
            if (string.IsNullOrWhiteSpace(spec)) throw new FormatException("missing target");
            int colon = spec.IndexOf(':');
            string kind = colon > 0 ? spec.Substring(0, colon).ToLowerInvariant() : "";
            string name = colon > 0 ? spec.Substring(colon + 1) : spec;
            BuildUi ui = Hud.instance.m_buildUi;
            Transform found = kind switch
            {
                "piece" => PieceButton(ui, name),
                "tag" => ui.m_tagButtons.Select(t => t.transform).Append(ui.m_showAllTagsButton.transform)
                    .Concat(UiText.Active().Where(t => t.GetComponent<BuildUiTagButton>() != null))
                    .FirstOrDefault(t => t.gameObject.activeInHierarchy && t.GetComponentInChildren<TMP_Text>() is { } x && UiText.StripTags(x.text) == name),
                "pin" => UiText.Active().FirstOrDefault(t => t.name == name && t.parent != null && t.parent.name == "Content" && t.parent.parent?.name == "BetterBuildMenu_Pins"),
                "row" => UiText.Active().FirstOrDefault(t => t.name == "Row" && t.GetComponentInChildren<TMP_Text>() is { } x && x.text == name),
                "" => PieceButton(ui, name) ?? UiText.Find(name),
                _ => UiText.Find(spec),
            };
            return found ?? throw new FormatException($"no target '{spec}' on screen");
        }

        private static Transform PieceButton(BuildUi ui, string prefab) =>
            ui.m_pieceButtons.FirstOrDefault(b => b.gameObject.activeInHierarchy && b.Piece != null && b.Piece.gameObject.name == prefab)?.transform;
    }
}
