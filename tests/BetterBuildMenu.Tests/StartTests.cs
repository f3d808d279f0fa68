using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BetterBuildMenu.Tests;

public class StartTests
{
    [Fact]
    public void LoadedPluginPatchesTheGameWritesItsSettingsAndReloadsWithOneCopyOfItsObjects()
    {
        using var game = TestGame.Start();
        Assert.Contains("BetterBuildMenu 0.2.0 loaded (harmony id betterbuildmenu)", game.Output);
        string cfg = File.ReadAllText(Path.Combine(game.ConfigDir, "BetterBuildMenu.cfg"));
        Assert.Contains("[Search]", cfg);
        Assert.Contains("DumpPieces = false", cfg);

        // The game's own search only keeps "Wood wall"-like names; the patch adds the stone wall by its
        // material words too.
        game.Run("build", "type wall");
        Assert.Contains(game.Menu.m_pieceButtons, b => b.gameObject.activeSelf && b.Piece.name == "stone_wall");

        string[] names = { "BetterBuildMenu_SearchColumn", "BetterBuildMenu_Pins", "BetterBuildMenu_Buildable", "BetterBuildMenu_Highlight" };
        int Copies(string name) => Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Count(t => t.name == name);
        game.Run("key Escape", "reload", "build");
        foreach (string name in names) Assert.Equal(1, Copies(name));

        // Unloaded for good (its DLL gone) with a pin and the menu open: none of its objects is left.
        File.Delete(Path.Combine(game.Session.PluginsDir, "BetterBuildMenu.dll"));
        game.Run("rightclick piece:woodwall", "build", "reload", "frames 2");
        foreach (string name in names) Assert.Equal(0, Copies(name));
    }
}
