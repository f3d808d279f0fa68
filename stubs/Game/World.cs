// Part of the start program: reads a world file and makes its items, pieces, tools, stations, recipes,
// containers, wards and the player through the game stand-in, in the game's order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GameHost
{
    public sealed class World
    {
        public sealed class Line
        {
            public string Kind;
            public List<string> Args = new();
            public Dictionary<string, string> Opts = new(StringComparer.OrdinalIgnoreCase);
            public int Number;
            public string Arg(int i) => i < Args.Count ? Args[i] : throw new FormatException($"line {Number}: {Kind} needs more words");
            public string Opt(string key) => Opts.TryGetValue(key, out string v) ? v : null;
            public bool Flag(string key) => Opts.ContainsKey(key);
        }

        private readonly List<Line> _lines = new();
        public readonly Dictionary<string, ItemDrop> Items = new();
        public readonly Dictionary<string, Piece> Pieces = new();
        public readonly Dictionary<string, PieceTable> Tables = new();
        public readonly Dictionary<string, CraftingStation> Stations = new();
        public readonly Dictionary<string, Container> Containers = new(StringComparer.OrdinalIgnoreCase);

        public static World Parse(string text)
        {
            var world = new World();
            int number = 0;
            foreach (string raw in text.Split('\n'))
            {
                number++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                var parsed = new Line { Kind = words[0].ToLowerInvariant(), Number = number };
                if (parsed.Kind == "text") { parsed.Args.Add(words.Length > 1 ? words[1] : ""); parsed.Args.Add(string.Join(" ", words.Skip(2))); }
                else
                    foreach (string word in words.Skip(1))
                    {
                        int eq = word.IndexOf('=');
                        if (eq > 0) parsed.Opts[word.Substring(0, eq)] = word.Substring(eq + 1);
                        else if (parsed.Args.Count < Positional(parsed.Kind)) parsed.Args.Add(word);
                        else parsed.Opts[word] = "";
                    }
                world._lines.Add(parsed);
            }
            return world;
        }

        private static int Positional(string kind) => kind switch
        {
            "item" => 3, "piece" => 3, "station" => 2, "recipe" => 1, "container" => 3, "ward" => 1, "place" => 3, "globalkey" => 1, _ => 0,
        };

        private IEnumerable<Line> Of(string kind) => _lines.Where(l => l.Kind == kind);

        // Texts first: the language is set up from them once they're all in.
        public void AddTexts()
        {
            foreach (Line l in Of("text")) Localization.AddText(l.Arg(0), l.Arg(1));
        }

        public void CreatePrefabs()
        {
            foreach (Line l in Of("item"))
            {
                var type = Parse<ItemDrop.ItemData.ItemType>(l.Arg(2), l);
                ItemDrop item = GameWorld.CreateItem(l.Arg(0), l.Arg(1), type, Int(l.Opt("stack") ?? "1", l));
                var s = item.m_itemData.m_shared;
                s.m_food = Float(l.Opt("food") ?? "0", l);
                s.m_foodStamina = Float(l.Opt("stamina") ?? "0", l);
                s.m_foodEitr = Float(l.Opt("eitr") ?? "0", l);
                if (l.Opt("skill") is { } skill) s.m_skillType = Parse<Skills.SkillType>(skill, l);
                if (l.Opt("anim") is { } anim) s.m_animationState = Parse<ItemDrop.ItemData.AnimationState>(anim, l);
                if (l.Opt("ammo") is { } ammo) s.m_ammoType = ammo;
                if (l.Opt("quality") is { } q) s.m_maxQuality = Int(q, l);
                if (l.Opt("durability") is { } d) { s.m_useDurability = true; s.m_maxDurability = Float(d, l); item.m_itemData.m_durability = s.m_maxDurability; }
                if (l.Opt("teleport") is { } t) s.m_teleportable = bool.Parse(t);
                if (l.Opt("desc") is { } desc) s.m_description = desc;
                Items[l.Arg(0)] = item;
            }
            foreach (Line l in Of("item"))
                if (l.Opt("append") is { } append) Items[l.Arg(0)].m_itemData.m_shared.m_appendToolTip = Item(append, l);

            foreach (Line l in Of("station"))
            {
                CraftingStation station = GameWorld.CreateStation(l.Arg(0), l.Arg(1));
                Stations[l.Arg(0)] = station;
                SetupPiece(station.GetComponent<Piece>(), l, Piece.PieceCategory.Crafting);
            }
            foreach (Line l in Of("piece"))
            {
                Piece piece = GameWorld.CreatePiece(l.Arg(0), l.Arg(1), Piece.PieceUsage.None);
                SetupPiece(piece, l, Parse<Piece.PieceCategory>(l.Arg(2), l));
            }
            // A piece's station may be declared after it.
            foreach (Line l in Of("piece").Concat(Of("station")))
                if (l.Opt("station") is { } st) Pieces[l.Arg(0)].m_craftingStation = Station(st, l);

            foreach (Line l in Of("item"))
                if (l.Opt("pieces") is { } table) Items[l.Arg(0)].m_itemData.m_shared.m_buildPieces = Table(table);
        }

        private void SetupPiece(Piece piece, Line l, Piece.PieceCategory category)
        {
            Pieces[l.Arg(0)] = piece;
            piece.m_category = category;
            if (l.Opt("usage") is { } usage)
                piece.m_usage = usage.Split(',').Aggregate(Piece.PieceUsage.None, (u, name) => u | Parse<Piece.PieceUsage>(name, l));
            else if (piece.m_usage == Piece.PieceUsage.None) piece.m_usage = Parse<Piece.PieceUsage>(l.Arg(Math.Min(2, l.Args.Count - 1)), l);
            if (l.Opt("cost") is { } cost)
                piece.m_resources = cost.Split(',').Select(c => { var (name, n) = Amount(c); return GameWorld.Cost(Item(name, l), n); }).ToArray();
            if (l.Opt("material") is { } material) GameWorld.SetMaterial(piece, Parse<WearNTear.MaterialType>(material, l));
            if (l.Opt("desc") is { } desc) piece.m_description = desc;
            if (l.Opt("comfort") is { } comfort) piece.m_comfort = Int(comfort, l);
            if (l.Opt("group") is { } group) piece.m_comfortGroup = Parse<Piece.ComfortGroup>(group, l);
            piece.m_repairPiece = l.Flag("repair");
            piece.m_removePiece = l.Flag("remove");
            // Other components the piece carries, by their class names in the game.
            foreach (string name in (l.Opt("components") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                Type type = typeof(Piece).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t))
                            ?? throw new FormatException($"line {l.Number}: no component {name}");
                if (piece.GetComponent(type) == null) piece.gameObject.AddComponent(type);
            }
            foreach (string table in (l.Opt("tools") ?? "Hammer").Split(','))
                Table(table).m_pieces.Add(piece.gameObject);
        }

        private PieceTable Table(string name)
        {
            if (!Tables.TryGetValue(name, out PieceTable table))
                Tables[name] = table = GameWorld.CreatePieceTable(name, Array.Empty<Piece>());
            return table;
        }

        public void CreateSystems()
        {
            Line player = Of("player").FirstOrDefault();
            GameWorld.CreateSystems(long.Parse(player?.Opt("id") ?? "1"), player?.Opt("name") ?? "Player");
            foreach (ItemDrop item in Items.Values)
                if (!ObjectDB.instance.m_items.Contains(item.gameObject)) ObjectDB.instance.m_items.Add(item.gameObject);
            foreach (Line l in Of("globalkey")) ZoneSystem.instance.SetGlobalKey(l.Arg(0));
            foreach (Line l in Of("recipe"))
            {
                CraftingStation station = l.Opt("station") is { } st ? Station(st, l) : null;
                var cost = (l.Opt("cost") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(c => { var (name, n) = Amount(c); return GameWorld.Cost(Item(name, l), n); }).ToArray();
                Recipe recipe = GameWorld.CreateRecipe(Item(l.Arg(0), l), station, Int(l.Opt("amount") ?? "1", l), cost);
                recipe.m_enabled = !l.Flag("disabled");
                recipe.m_noCraftOnlyUpgrade = l.Flag("upgradeonly");
            }
        }

        public void CreateWorldObjects()
        {
            foreach (Line l in Of("place"))
            {
                var target = UiText.Find(l.Arg(0)) as RectTransform ?? throw new FormatException($"line {l.Number}: no UI object {l.Arg(0)}");
                target.anchoredPosition = new Vector2(Float(l.Arg(1), l), Float(l.Arg(2), l));
            }
            foreach (Line l in Of("ward"))
                GameWorld.CreateWard(l.Arg(0), long.Parse(l.Opt("owner") ?? "2"), Vec(l.Opt("pos") ?? "0,0,0", l), Float(l.Opt("radius") ?? "10", l));
            foreach (Line l in Of("container"))
            {
                string[] size = l.Arg(2).ToLowerInvariant().Split('x');
                Container c = GameWorld.CreateContainer(l.Arg(0), l.Arg(1), Int(size[0], l), Int(size[1], l), Vec(l.Opt("pos") ?? "0,0,0", l));
                if (l.Flag("private")) { c.m_privacy = Container.PrivacySetting.Private; c.m_owner = long.Parse(l.Opt("owner") ?? "2"); }
                c.m_checkGuardStone = l.Flag("wards");
                foreach (string spec in Specs(l.Opt("items"))) AddItem(c.GetInventory(), spec, l);
                Containers[l.Arg(0)] = c;
            }
        }

        public Player CreatePlayer()
        {
            Line l = Of("player").FirstOrDefault() ?? new Line { Kind = "player" };
            Player player = GameWorld.CreatePlayer(l.Opt("name") ?? "Player");
            foreach (string spec in Specs(l.Opt("inventory"))) AddItem(player.GetInventory(), spec, l);
            foreach (string name in Specs(l.Opt("unknown"))) player.m_unknownPieces.Add(name);
            foreach (string name in Specs(l.Opt("favourites"))) player.m_favoritePieces.Add(name);
            // data=KEY:VALUE, one entry of the player's custom data (the value may hold commas).
            if (l.Opt("data") is { } data && data.IndexOf(':') is > 0 and var c) player.m_customData[data[..c]] = data[(c + 1)..];
            for (int i = 0; i < Int(l.Opt("effects") ?? "0", l); i++) player.m_statusEffects.Add("Effect" + (i + 1));
            if (l.Opt("equip") is { } equip)
                player.EquipItem(player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab != null && i.m_dropPrefab.name == equip));
            return player;
        }

        // NAME[:STACK][@X-Y][/qN][/dN]: a stack, where it lies, its quality and durability.
        public ItemDrop.ItemData AddItem(Inventory inventory, string spec, Line l = null)
        {
            string[] parts = spec.Split('/');
            string head = parts[0];
            Vector2i? at = null;
            int atSign = head.IndexOf('@');
            if (atSign >= 0)
            {
                string[] xy = head.Substring(atSign + 1).Split('-');
                at = new Vector2i(Int(xy[0], l), Int(xy[1], l));
                head = head.Substring(0, atSign);
            }
            var (name, stack) = Amount(head);
            ItemDrop prefab = Item(name, l);
            // A plain amount is stacked and spread as the game does.
            if (at == null && parts.Length == 1)
                return inventory.AddItem(prefab, stack) ? null : throw new FormatException($"no room for {spec}");
            var data = prefab.m_itemData.Clone();
            data.m_dropPrefab = prefab.gameObject;
            data.m_stack = stack;
            foreach (string p in parts.Skip(1))
            {
                if (p.StartsWith("q")) data.m_quality = Int(p.Substring(1), l);
                else if (p.StartsWith("d")) data.m_durability = Float(p.Substring(1), l);
            }
            if (at is { } pos ? !inventory.AddItem(data, pos.x, pos.y) : !inventory.AddItem(data))
                throw new FormatException($"no room for {spec}");
            return data;
        }

        public ItemDrop Item(string name, Line l = null) =>
            Items.TryGetValue(name, out ItemDrop item) ? item : throw new FormatException($"{Where(l)}no item {name}");

        private CraftingStation Station(string name, Line l) =>
            Stations.TryGetValue(name, out CraftingStation s) ? s
            : Stations.Values.FirstOrDefault(x => x.m_name == name) ?? throw new FormatException($"{Where(l)}no station {name}");

        private static IEnumerable<string> Specs(string list) => (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
        private static (string, int) Amount(string spec)
        {
            int colon = spec.IndexOf(':');
            return colon < 0 ? (spec, 1) : (spec.Substring(0, colon), int.Parse(spec.Substring(colon + 1), CultureInfo.InvariantCulture));
        }
        private static string Where(Line l) => l == null ? "" : $"line {l.Number}: ";
        private static T Parse<T>(string s, Line l) where T : struct =>
            Enum.TryParse(s, true, out T v) ? v : throw new FormatException($"{Where(l)}{s} is no {typeof(T).Name}");
        private static int Int(string s, Line l) =>
            int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : throw new FormatException($"{Where(l)}{s} is no number");
        private static float Float(string s, Line l) =>
            float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : throw new FormatException($"{Where(l)}{s} is no number");
        private static Vector3 Vec(string s, Line l)
        {
            float[] v = s.Split(',').Select(x => Float(x, l)).ToArray();
            return new Vector3(v[0], v.Length > 1 ? v[1] : 0, v.Length > 2 ? v[2] : 0);
        }

        public static string ReadFile(string path) => File.ReadAllText(path);
    }
}
