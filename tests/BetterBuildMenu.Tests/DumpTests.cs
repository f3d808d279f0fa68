/*
 * Checks the optional piece and recipe dump. With DumpPieces switched on through the config
 * written at start, entering the world writes two tab-separated files to the config directory.
 * Respawn and reload write them again, and the tests read the files back. A failed write must only
 * log an error, and with the setting off only the config file is in the directory. One test also
 * covers the fallback display name for a piece that has no translation.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using GameHost;
using Xunit;

namespace BetterBuildMenu.Tests;

public class DumpTests
{
    /// <summary>
    /// The default world plus one piece listed by both tools, used to check that such a piece still
    /// gives a single row.
    /// </summary>
    private static readonly string World = TestGame.DefaultWorld
        + "\ntext piece_both Both\npiece both_tools $piece_both Misc tools=Hammer,Hoe desc=$piece_both_desc";
    /// <summary>
    /// Config writer handed to TestGame.Start; it turns DumpPieces on.
    /// </summary>
    private static readonly Action<string> On = dir => File.WriteAllText(Path.Combine(dir, "BetterBuildMenu.cfg"), "[Debug]\nDumpPieces = true\n");
    private static string Pieces(TestGame game) => Path.Combine(game.ConfigDir, "BetterBuildMenu.pieces.tsv");
    private static string Recipes(TestGame game) => Path.Combine(game.ConfigDir, "BetterBuildMenu.recipes.tsv");

    [Fact]
    public void EnteringTheWorldWritesSortedPiecesAndRecipesEachSpawnAndLoadAndOnlyLogsAFailure()
    {
        using var game = TestGame.Start(World, On);
        string[] rows = File.ReadAllLines(Pieces(game));
        Assert.Equal("tools\tprefab\ttoken\tname\tcategory\tusage\tstation\tmaterial\tcomfortGroup\tcomfort\tcomponents\tdescription\tsearchText", rows[0]);
        // 23 lines: the header plus the 22 pieces the log line below reports.
        Assert.Equal(23, rows.Length);
        // The first six rows in their written order; the last row is a Hoe piece, so Hammer rows
        // come before it.
        Assert.Equal(new[] { "both_tools", "fire_pit", "piece_repair", "stone_pile", "wood_stack", "piece_cauldron" },
            rows.Skip(1).Take(6).Select(r => r.Split('\t')[1]));
        Assert.StartsWith("Hammer\tfire_pit\t$piece_firepit\tCampfire\tMisc\tMisc,Lighting\t\t\tFire\t1\t\tWarmth and light. Cook on it.\tcampfire", rows[2]);
        Assert.Contains("Hammer\tpiece_chest_wood\t$piece_chest\tWood chest\tFurniture\tStorage\tWorkbench\t\tNone\t0\tContainer\t", File.ReadAllText(Pieces(game)));
        Assert.Contains("Hammer\twoodwall\t$piece_woodwall\tWood wall\tBuilding\tBuilding,Wall\tWorkbench\tWood\t", File.ReadAllText(Pieces(game)));
        Assert.StartsWith("Hoe\tpath\t", rows[^1]);
        string[] recipes = File.ReadAllLines(Recipes(game));
        // One line more than the 20 recipes logged, matching the header line of the pieces file.
        Assert.Equal(21, recipes.Length);
        Assert.Contains("Forge\tSwordBronze\tBronze sword\tOneHandedWeapon\tSwords\tOneHanded\t\tSwords\tTrue", recipes);
        Assert.Contains("Dumped 22 buildable pieces", game.Output);
        Assert.Contains("Dumped 20 recipes", game.Output);

        // Each command must write both files anew, so they are deleted first.
        foreach (string command in new[] { "respawn", "reload" })
        {
            File.Delete(Pieces(game));
            File.Delete(Recipes(game));
            game.Run(command);
            Assert.True(File.Exists(Pieces(game)) && File.Exists(Recipes(game)), command);
        }

        File.Delete(Pieces(game));
        // A directory at the file's path makes the write fail; the error is only logged and the
        // menu still opens.
        Directory.CreateDirectory(Pieces(game));
        Assert.Contains("[Error] BetterBuildMenu: Piece dump failed", game.Run("respawn", "build"));
        Assert.True(Hud.IsPieceSelectionVisible());
    }

    [Fact]
    public void MissingNameFallsBackInMenuHudAndPinsAlsoWhenLoadedAfterTheLanguageAndAGivenTextIsKept()
    {
        using (var game = TestGame.Start())
        {
            // darkwood_beam67 has no translation, yet the search row, the selected-name text and
            // the pin message all show the same fallback name.
            game.Run("build", "type darkwood", "hover piece:darkwood_beam67");
            Assert.NotNull(game.Session.Target("row:Darkwood Beam 67°"));
            Assert.Equal("Darkwood Beam 67°", UiText.Find("SelectedName").GetComponent<TMPro.TMP_Text>().text);
            Assert.Contains("Pinned Darkwood Beam 67°", game.Run("rightclick piece:darkwood_beam67"));

            // Loading the plugin after the language is set up must still register the fallback,
            // where the bare game shows the bracketed token.
            Chainloader.Unload();
            Localization.instance.SetupLanguage("English");
            Assert.Equal("[piece_darkwoodbeam67]", Localization.instance.Localize("$piece_darkwoodbeam67"));
            Chainloader.LoadPlugins(game.Session.PluginsDir);
            Assert.Equal("Darkwood Beam 67°", Localization.instance.Localize("$piece_darkwoodbeam67"));
        }
        // A world that supplies its own text for the token keeps it over the fallback.
        using (TestGame.Start(TestGame.DefaultWorld + "\ntext piece_darkwoodbeam67 Dark roof beam"))
            Assert.Equal("Dark roof beam", Localization.instance.Localize("$piece_darkwoodbeam67"));
    }

    [Fact]
    public void SharedPieceIsOneRowWithBothToolsBreaksInTextsStayOnItsRowAndNothingIsWrittenWhenOff()
    {
        using (var game = TestGame.Start(World, On))
        {
            // Tabs and line breaks in localized text must neither split the row nor add columns.
            Localization.instance.m_translations["piece_both"] = "Both\tways\n";
            Localization.instance.m_translations["piece_both_desc"] = "Two\ttools\r\nshare it";
            // Drops cached lookups so the respawn dump reads the new texts.
            Localization.instance.m_cache.EvictAll();
            game.Run("respawn");
            string[] cols = Assert.Single(File.ReadAllLines(Pieces(game)), r => r.Contains("both_tools")).Split('\t');
            Assert.Equal(13, cols.Length);
            Assert.Equal("Hammer,Hoe", cols[0]);
            Assert.Equal("Both ways", cols[3]);
            // Each tab, carriage return and line feed becomes a space, so \r\n gives two spaces,
            // while the trailing break is gone from the name.
            Assert.Equal("Two tools  share it", cols[11]);
        }
        // Without the config writer the dump stays off.
        using (var game = TestGame.Start(World))
        {
            game.Run("respawn", "reload");
            Assert.Equal(new[] { "BetterBuildMenu.cfg" }, Directory.GetFiles(game.ConfigDir).Select(Path.GetFileName));
        }
    }
}
