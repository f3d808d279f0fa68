using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace BetterBuildMenu;

/// <summary>
/// Dumps the set of buildable pieces, and every recipe, to TSV in BepInEx/config, so the
/// curated lists can be edited against real data instead of assumed names. Recipes are a
/// separate file because "every crafting recipe in the game" is much larger and differently
/// shaped than "every pieceTable entry".
/// </summary>
internal static class PieceDump
{
    /// <summary>MonoBehaviour types that exist on (almost) every piece and so say nothing
    /// about what it does.</summary>
    private static readonly HashSet<string> Noise = new()
    {
        "Piece", "ZNetView", "ZSyncTransform", "WearNTear"
    };

    public static string FilePath => Path.Combine(Paths.ConfigPath, "BetterBuildMenu.pieces.tsv");
    public static string RecipesPath => Path.Combine(Paths.ConfigPath, "BetterBuildMenu.recipes.tsv");

    /// <summary>Called once per character spawn. No-op unless DumpPieces is on.</summary>
    public static void RunIfEnabled()
    {
        // Returns silently while ObjectDB or Localization is not yet set up, because Run and
        // Localize dereference both without further checks.
        if (!Plugin.DumpPieces.Value || ObjectDB.instance == null || Localization.instance == null)
            return;
        // Any exception is logged and swallowed, so a failed dump never propagates out of the
        // spawn postfix that calls this.
        try { Run(); }
        catch (Exception e) { Plugin.Log.LogError($"Piece dump failed: {e}"); }
    }

    private static void Run()
    {
        // One row per piece, with the build menus it ended up in. Keyed by Piece so a
        // piece sitting in several tables dumps once.
        var placements = new Dictionary<Piece, List<string>>();
        foreach (GameObject itemGo in ObjectDB.instance.m_items)
        {
            // Skips destroyed or null item objects and items without ItemDrop. Only items whose
            // shared data has a build-piece table count as tools.
            ItemDrop.ItemData.SharedData shared = itemGo ? itemGo.GetComponent<ItemDrop>()?.m_itemData?.m_shared : null;
            PieceTable table = shared?.m_buildPieces;
            if (table == null) continue;
            string menu = Localize(shared.m_name);
            foreach (GameObject pieceGo in table.m_pieces)
            {
                Piece piece = pieceGo ? pieceGo.GetComponent<Piece>() : null;
                if (piece == null) continue;
                // Each list gets its first menu when it is created, so p.Value[0] used for sorting
                // below is never missing. It is the first tool in m_items order that holds the
                // piece.
                if (!placements.TryGetValue(piece, out List<string> menus))
                    placements[piece] = menus = new List<string>();
                // One tool can list the same piece twice, and two tools can share a localized
                // name, so menus are de-duplicated.
                if (!menus.Contains(menu)) menus.Add(menu);
            }
        }

        // Overwrites the file on every run, so each spawn replaces the previous dump.
        using (StreamWriter w = new(FilePath))
        {
            // Thirteen columns. The row written below must keep exactly this order and count.
            w.WriteLine(string.Join("\t",
                "tools", "prefab", "token", "name", "category", "usage",
                "station", "material", "comfortGroup", "comfort",
                "components", "description", "searchText"));

            foreach (KeyValuePair<Piece, List<string>> p in placements
                         .OrderBy(p => p.Value[0])
                         .ThenBy(p => p.Key.m_category)
                         .ThenBy(p => p.Key.name))
            {
                Piece piece = p.Key;
                WearNTear wnt = piece.GetComponent<WearNTear>();
                IOrderedEnumerable<string> components = piece.GetComponentsInChildren<MonoBehaviour>(true)
                    .Where(c => c != null)
                    .Select(c => c.GetType().Name)
                    .Where(n => !Noise.Contains(n))
                    .Distinct()
                    .OrderBy(n => n);

                // Free-text fields go through Clean so an embedded tab or newline cannot split a
                // row or shift columns.
                w.WriteLine(string.Join("\t",
                    string.Join(",", p.Value),
                    piece.name,
                    piece.m_name,
                    Clean(Localize(piece.m_name)),
                    piece.m_category,
                    piece.m_usage.ToString().Replace(" ", ""),
                    piece.m_craftingStation ? Localize(piece.m_craftingStation.m_name) : "",
                    wnt ? wnt.m_materialType.ToString() : "",
                    piece.m_comfortGroup,
                    piece.m_comfort,
                    string.Join(",", components),
                    Clean(Localize(piece.m_description)),
                    Clean(SearchIndex.Haystack(piece))));
            }
        }
        Plugin.Log.LogInfo($"Dumped {placements.Count} buildable pieces to {FilePath}");

        // Every crafting recipe in the game, independent of the build menu: station it is
        // brewed/smithed at, crafted item, and the item metadata (itemType/skill/animation/
        // ammoType). "section" is the title given by CraftSections.ItemSectionTitle.
        List<Recipe> recipes = ObjectDB.instance.m_recipes
            .Where(r => r != null && r.m_item != null)
            .OrderBy(r => r.m_craftingStation ? r.m_craftingStation.m_name : "")
            .ThenBy(r => r.m_item.name)
            .ToList();

        using (StreamWriter w = new(RecipesPath))
        {
            w.WriteLine(string.Join("\t",
                "station", "prefab", "name", "itemType", "skill", "animation",
                "ammoType", "section", "enabled"));

            foreach (Recipe r in recipes)
            {
                // Uses the shared data of the recipe's item directly. The filter above only
                // guarantees r.m_item is non-null.
                ItemDrop.ItemData.SharedData s = r.m_item.m_itemData.m_shared;
                w.WriteLine(string.Join("\t",
                    r.m_craftingStation ? Localize(r.m_craftingStation.m_name) : "",
                    r.m_item.name,
                    Clean(Localize(s.m_name)),
                    s.m_itemType,
                    s.m_skillType,
                    s.m_animationState,
                    s.m_ammoType,
                    CraftSections.ItemSectionTitle(s),
                    r.m_enabled));
            }
        }
        Plugin.Log.LogInfo($"Dumped {recipes.Count} recipes to {RecipesPath}");
    }

    /// <summary>
    /// A null or empty token yields "" without calling Localization.
    /// </summary>
    private static string Localize(string? token) => string.IsNullOrEmpty(token) ? "" : Localization.instance.Localize(token);

    /// <summary>
    /// "Wood\twall\n" becomes "Wood wall".
    /// </summary>
    private static string Clean(string s) => s.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
}

/// <summary>The trigger that makes the piece dump mean something.</summary>
[HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
internal static class PlayerOnSpawnedPatch
{
    private static void Postfix(Player __instance)
    {
        // OnSpawned runs for every Player. Only the local player's spawn triggers the dump, and
        // every respawn runs it again.
        if (__instance == Player.m_localPlayer)
            PieceDump.RunIfEnabled();
    }
}
