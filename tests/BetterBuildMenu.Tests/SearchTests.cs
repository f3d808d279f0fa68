/*
 * Runs scripted build-menu sessions against a small world of six named pieces and sixteen rocks to
 * check search. This covers word matching and ranking through SearchIndex, synonyms loaded from a
 * file and reloaded after edits, the results column beside the piece grid, and the clear button.
 * Start can write a synonyms file into the config directory before the game loads. Search clicks
 * the clear button before typing so each query replaces the last instead of appending. Helpers
 * read the visible rows and labels and count the active piece buttons.
 */
using System.IO;
using System.Linq;
using System.Threading;
using GameHost;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BetterBuildMenu.Tests;

// The build menu search as a player types into it: wider matching, synonyms, the results column, the clear button.
public class SearchTests
{
    // "lamp" hits Lamp post by name, Hook by prefab name, Shelf by description; the game's own search keeps Clamp.
    // The repair and remove pieces match by prefab name only. 16 rocks overfill the column.
    private static readonly string World = @"
text p_post Lamp post
text p_post_d Stands by the bench and the berry bush in Glasgow.
text p_hook Hook
text p_shelf Shelf
text p_shelf_d Holds a lamp.
text p_clamp Clamp
text p_fix Repair
text p_cut Remove
item Hammer $h Tool pieces=Hammer
piece lamp_repair $p_fix Misc repair
piece lamp_remove $p_cut Misc remove
piece clamp_piece $p_clamp Misc
piece shelf $p_shelf Furniture desc=$p_shelf_d
piece lamp_hook $p_hook Furniture usage=Lighting material=Stone
piece post $p_post Furniture desc=$p_post_d
player inventory=Hammer
" + string.Concat(Enumerable.Range(1, 16).Select(i => $"text r{i} Rock {i}\npiece rock{i} $r{i} Misc\n"));

    /// <summary>
    /// With synonyms given, the callback writes them into the config directory before loading; with
    /// null, no file is written.
    /// </summary>
    private static TestGame Start(string synonyms = null) => TestGame.Start(World, synonyms == null ? null
        : dir => File.WriteAllText(Path.Combine(dir, "BetterBuildMenu.synonyms.txt"), synonyms));

    // The column's rows on screen, top to bottom.
    private static string[] Rows() =>
        UiText.Active().Where(t => t.name == "Row").Select(t => t.GetComponentInChildren<TMP_Text>().text).ToArray();

    /// <summary>
    /// Returns null when the label isn't present, which the tests use to check that the footer is
    /// hidden.
    /// </summary>
    private static string Label(string name) => UiText.Find(name)?.GetComponent<TMP_Text>().text;
    private static Piece P(TestGame game, string prefab) => game.Session.World.Pieces[prefab];
    /// <summary>
    /// Counts the active buttons, that is, the pieces the menu currently shows.
    /// </summary>
    private static int Shown(TestGame game) => game.Menu.m_pieceButtons.Count(b => b.gameObject.activeSelf);
    private static void Search(TestGame game, string text) => game.Run("click BetterBuildMenu_SearchClear", "type " + text);

    [Fact]
    public void TypingShowsPiecesByAnyWordBestFirstAndClearingKeepsTheHighlight()
    {
        using var game = Start();
        game.Run("build", "type lamp");
        // Name, then terms, then description, then what the game alone kept; repair and remove stay hidden.
        Assert.Equal(new[] { "Lamp post", "Hook", "Shelf", "Clamp" }, Rows());
        // The first result row is highlighted.
        Assert.Equal("post", Highlight.CurrentPiece.name);

        // Clearing brings back all 22 pieces (six named plus sixteen rocks), and the highlight
        // stays on Hook, where DownArrow moved it.
        game.Run("key DownArrow", "click BetterBuildMenu_SearchClear");
        Assert.Equal(22, Shown(game));
        Assert.Equal("lamp_hook", Highlight.CurrentPiece.name);

        game.Run("type zzz");
        Assert.Equal(0, Shown(game));
        // An empty result shows a message instead of rows.
        Assert.Equal("No matches", Label("Message"));
    }

    [Fact]
    public void SettingsDropDescriptionHitsAndLeaveTheGamesOwnSearchAlone()
    {
        using var game = Start();
        game.Run("build", "type lamp");
        Assert.Contains("Shelf", Rows());

        game.Run("set Search MatchDescriptions false");
        Search(game, "lamp");
        // Shelf matched only through its description, so it drops out.
        Assert.Equal(new[] { "Lamp post", "Hook", "Clamp" }, Rows());

        // Only names holding the text, in the game's order.
        game.Run("set Search Enabled false");
        Search(game, "lamp");
        // Hook disappears because its shown name lacks "lamp".
        Assert.Equal(new[] { "Clamp", "Lamp post" }, Rows());
        Search(game, "lighting");
        // The usage tag is no longer searched.
        Assert.Equal(0, Shown(game));
    }

    [Fact]
    public void SynonymsFindPiecesFollowEditsOfTheFileAndUnknownNamesAreWarned()
    {
        // Entries can name a piece by its prefab name, in any case, or by its name token. An
        // unknown key is reported in the output.
        using var game = Start("# words\nLamp_Hook: hanger\n$p_shelf: hanger rack\nno_such: thing\n");
        Assert.Contains("'no_such' in BetterBuildMenu.synonyms.txt is neither", game.Output);
        Assert.DoesNotContain("'Lamp_Hook'", game.Output);
        Assert.DoesNotContain("'$p_shelf'", game.Output);
        // A synonym counts as a term, so it ranks 1.
        Assert.Equal(1, SearchIndex.Rank(P(game, "lamp_hook"), "hanger"));
        game.Run("build", "type hanger");
        Assert.Equal(new[] { "Shelf", "Hook" }, Rows());

        // Appends an entry while the game runs, to check the file is read again.
        File.AppendAllText(Path.Combine(game.ConfigDir, "BetterBuildMenu.synonyms.txt"), "clamp_piece: bracket\n");
        // The watcher reports the edit from its own thread; the lookup after that reads the file again.
        for (int i = 0; i < 100 && !SearchIndex.Matches(P(game, "clamp_piece"), "bracket"); i++) Thread.Sleep(50);
        Search(game, "bracket");
        Assert.Equal(new[] { "Clamp" }, Rows());
        // Entries loaded before the edit still work after the reload.
        Search(game, "rack");
        Assert.Equal(new[] { "Shelf" }, Rows());
    }

    [Fact]
    public void ResultsColumnListsThePiecesAndFollowsPointerWheelScrollbarAndSettings()
    {
        using var game = Start();
        // With no extra height, the column holds 15 rows, as the footer below shows.
        game.Run("set Menu ExtraHeight 0", "build");
        Transform field = game.Menu.m_searchField.transform;
        var column = (RectTransform)field.parent;
        Assert.Equal("BetterBuildMenu_SearchColumn", column.name);
        // The column sits horizontally between the tag list and the piece view.
        Assert.InRange(UiText.Centre(column).x, UiText.Centre(game.Menu.m_tagListScrollRect.transform).x, UiText.Centre(game.Menu.m_pieceView).x);

        // The whole category while the field is empty.
        Assert.Equal(15, Rows().Length);
        // 22 pieces with 15 visible.
        Assert.Equal("1-15 of 22", Label("Footer"));
        // One wheel step moves the list down by one row.
        game.Run("scroll row:Clamp -1");
        Assert.Equal("2-16 of 22", Label("Footer"));
        // Dragging the scrollbar to 1 reaches the bottom, rows 8 to 22.
        game.Run("drag Results 1");
        Assert.Equal("8-22 of 22", Label("Footer"));

        game.Run("type lamp", "hover row:Hook");
        // Four results fit in the column, so no footer is shown.
        Assert.Null(Label("Footer"));
        Assert.Equal("lamp_hook", Highlight.CurrentPiece.name);
        // The hovered row gets a visible background, and the others stay transparent.
        Assert.True(game.Session.Target("row:Hook").GetComponent<Image>().color.a > 0);
        Assert.Equal(0, game.Session.Target("row:Shelf").GetComponent<Image>().color.a);
        // Clicking a row selects that piece for building and closes the menu.
        game.Run("click row:Shelf");
        game.Player.GetBuildSelection(out Piece selected, out _, out _, out _, out _);
        Assert.Equal("shelf", selected.name);
        Assert.False(Hud.IsPieceSelectionVisible());

        // Reopens the menu so the width setting can be measured.
        game.Run("build", "set Search ColumnWidth 400");
        Assert.Equal(400, column.rect.width);
        // Narrowed so the window stays on the screen.
        game.Run("set Search ColumnWidth 3000");
        var corners = new Vector3[4];
        ((RectTransform)game.Menu.transform.Find("bar")).GetWorldCorners(corners);
        // Even clamped to fit the 1920-wide screen, the column stays wider than 400.
        Assert.True(corners[0].x >= 0 && corners[2].x <= 1920 && column.rect.width > 400);
        // At 110 the field goes back to the game's search row, and at 260 it returns to the
        // column.
        game.Run("set Search ColumnWidth 110");
        Assert.Equal("SearchRow", field.parent.name);
        game.Run("set Search ColumnWidth 260");
        Assert.Equal("BetterBuildMenu_SearchColumn", field.parent.name);
        game.Run("set Search ResultsColumn false");
        Assert.Equal("SearchRow", field.parent.name);
        Assert.Empty(Rows());
    }

    [Fact]
    public void ClearButtonShowsWhileTheFieldHoldsTextAndEmptiesItKeepingTheCursor()
    {
        using var game = Start();
        game.Run("build");
        var x = UiText.Find("BetterBuildMenu_SearchClear").GetComponent<Image>();
        // The clear button is hidden while the field is empty.
        Assert.False(x.enabled);
        game.Run("type lamp");
        Assert.True(x.enabled);
        // It sits to the right of the typed text.
        Assert.True(UiText.Centre(x.transform).x > UiText.Centre(game.Menu.m_searchField.textComponent.transform).x);
        // "lamp" shows Lamp post, Hook, Shelf and Clamp.
        Assert.Equal(4, Shown(game));

        // A click beside the field takes the cursor out of it; the X puts it back.
        game.Run("set Navigation FocusSearch false", "click Results");
        Assert.False(game.Menu.m_searchField.isFocused);
        game.Run("click BetterBuildMenu_SearchClear");
        Assert.Equal("", game.Menu.m_searchField.text);
        // Clearing also refocuses the field, hides the button and restores all 22 pieces.
        Assert.True(game.Menu.m_searchField.isFocused);
        Assert.False(x.enabled);
        Assert.Equal(22, Shown(game));
    }

    [Fact]
    public void RanksAreNameThenTermsThenDescriptionThenNone()
    {
        using var game = Start();
        // The tiers are 0 for the name, 1 for terms such as the prefab name, 2 for the
        // description, and VanillaOnly where only the game's own substring search matches.
        Assert.Equal(new[] { 0, 1, 2, SearchIndex.VanillaOnly },
            new[] { "post", "lamp_hook", "shelf", "clamp_piece" }.Select(p => SearchIndex.Rank(P(game, p), "lamp")));
        // Built-in terms: a usage tag and a material.
        Assert.Equal(1, SearchIndex.Rank(P(game, "lamp_hook"), "lighting"));
        Assert.Equal(1, SearchIndex.Rank(P(game, "lamp_hook"), "Stone"));
        // Every word must hit; the tier is the one that holds them all.
        Assert.Equal(2, SearchIndex.Rank(P(game, "post"), "lamp bench"));
        // "cart" is found nowhere, so the whole query fails.
        Assert.False(SearchIndex.Matches(P(game, "post"), "lamp cart"));
    }

    [Fact]
    public void QueryWordsMeetWordStartsPluralsTooAndBlankOrPunctuationMatchesNothing()
    {
        using var game = Start();
        Piece post = P(game, "post");
        // Plural query words are reduced: lamps to lamp, benches to bench, berries to berry.
        Assert.True(SearchIndex.Matches(post, "lamps"));
        Assert.True(SearchIndex.Matches(post, "benches"));
        Assert.True(SearchIndex.Matches(post, "berries"));
        // "glass" stays "glass", so it doesn't find "Glasgow".
        Assert.False(SearchIndex.Matches(post, "glass"));
        // "amp" sits inside "Lamp" but not at a word start.
        Assert.False(SearchIndex.Matches(post, "amp"));
        // These hold no words, so they match nothing and rank as VanillaOnly.
        foreach (string blank in new[] { "", "   ", "--", " ?! " })
        {
            Assert.False(SearchIndex.Matches(post, blank));
            Assert.Equal(SearchIndex.VanillaOnly, SearchIndex.Rank(post, blank));
        }
    }

    [Fact]
    public void FooterAndOffsetFollowTheHighlightPastTheVisibleRows()
    {
        using var game = Start();
        // Sixteen rocks are one more than the column shows.
        game.Run("set Menu ExtraHeight 0", "build", "type rock");
        Assert.Equal("1-15 of 16", Label("Footer"));
        Assert.Equal("Rock 1", Rows()[0]);

        // Moving past the last visible row scrolls the list by one to keep the highlight in view.
        game.Run("hover row:Rock 15", "key DownArrow");
        Assert.Equal("rock16", Highlight.CurrentPiece.name);
        Assert.Equal("2-16 of 16", Label("Footer"));
        Assert.Equal("Rock 2", Rows()[0]);

        // Moving above the first visible row scrolls back by one.
        game.Run("hover row:Rock 2", "key UpArrow");
        Assert.Equal("rock1", Highlight.CurrentPiece.name);
        Assert.Equal("1-15 of 16", Label("Footer"));
        Assert.Equal("Rock 1", Rows()[0]);
    }
}
