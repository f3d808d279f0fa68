/*
 * Drives the build menu with keys, pointer and gamepad, then checks which piece the highlight
 * frame is on. Arrows move within the grid and stop at its ends, while Tab and Shift+Tab wrap.
 * Enter selects the highlighted piece and closes the menu. Once used, the search field keeps
 * keyboard focus unless something else holds the keyboard. Highlight.Current is read after each
 * step through Lit.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace BetterBuildMenu.Tests;

public class NavigationTests
{
    /// <summary>
    /// Name of the piece under the highlight frame, or null when no frame is shown.
    /// </summary>
    private static string Lit => Highlight.Current?.Piece.name;

    // Runs the commands, then names the highlighted piece.
    private static string After(TestGame game, params string[] commands)
    {
        game.Run(commands);
        return Lit;
    }

    [Fact]
    public void FrameOpensOnTheSelectedPieceArrowsMoveItAndEnterBuildsIt()
    {
        using var game = TestGame.Start();
        Assert.Equal("piece_workbench", After(game, "build"));
        // The frame's top edge uses the configured highlight colour.
        Assert.Equal(Plugin.HighlightColor.Value, Highlight.Current.transform.Find("BetterBuildMenu_Highlight/Top").GetComponent<Image>().color);
        Assert.Equal("piece_cauldron", After(game, "key RightArrow"));
        Assert.Equal("stone_floor", After(game, "key DownArrow"));
        Assert.Equal("piece_forge", After(game, "key UpArrow", "key Tab"));
        Assert.Equal("piece_cauldron", After(game, "key LeftShift+Tab"));
        // Return selects the highlighted piece and closes the menu.
        game.Run("key Return");
        Assert.False(Hud.IsPieceSelectionVisible());
        Assert.Equal("piece_cauldron", game.Player.GetSelectedPiece().name);

        // The next opening starts on the selected piece; keypad Enter builds from the search field.
        Assert.Equal("piece_cauldron", After(game, "build"));
        // In search results, Down steps to the next listed result.
        Assert.Equal("woodwall_half", After(game, "type wall", "key DownArrow"));
        game.Run("key KeypadEnter");
        Assert.Equal("woodwall_half", game.Player.GetSelectedPiece().name);
    }

    [Fact]
    public void SearchFieldOnceUsedKeepsTheCursorUntilTheMenuCloses()
    {
        using var game = TestGame.Start();
        TMP_InputField field = game.Menu.m_searchField;
        game.Run("build");
        Assert.False(field.isFocused);
        game.Run("key F", "type wo", "tag Building");
        // After typing and then changing category, the field still holds the cursor.
        Assert.True(field.isFocused);
        Assert.Equal((2, 2), (field.selectionAnchorPosition, field.caretPosition)); // not selected
        // Typing resumes at the caret, so the text grows to "wood".
        game.Run("type od");
        Assert.Equal("wood", field.text);

        // A new opening starts unfocused again.
        game.Run("key Escape", "build", "tag All");
        Assert.False(field.isFocused);
    }

    [Fact]
    public void ClickOnTheBackdropClosesTheMenuWithoutReachingThePlayer()
    {
        using var game = TestGame.Start();
        // A click on the bar keeps the menu open; a click outside it closes the menu.
        game.Run("build", "click bar");
        Assert.True(Hud.IsPieceSelectionVisible());
        game.Run("click 100,100");
        Assert.False(Hud.IsPieceSelectionVisible());
        // The closing click is not passed on: the player ignores input at first and takes it again
        // 11 frames later.
        Assert.False(game.Player.TakeInput());
        game.Run("frames 11");
        Assert.True(game.Player.TakeInput());
    }

    [Fact]
    public void ArrowsStopAtTheEndsTabWrapsAndNothingHighlightedDoesNothing()
    {
        using var game = TestGame.Start();
        game.Run("build");
        // Left at the first piece stays put; Shift+Tab wraps to the last, piece_repair.
        Assert.Equal("piece_workbench", After(game, "key LeftArrow"));
        Assert.Equal("piece_repair", After(game, "key LeftShift+Tab"));
        // Right at the last piece stays put; Tab wraps to the first.
        Assert.Equal("piece_repair", After(game, "key RightArrow"));
        Assert.Equal("piece_workbench", After(game, "key Tab"));

        // No matches: no frame, and neither the keys nor Enter do anything.
        Assert.Null(After(game, "type zzz", "key Tab", "key DownArrow", "key Return", "frames 2"));
        Assert.True(Hud.IsPieceSelectionVisible());
        Assert.Null(game.Player.GetSelectedPiece());
    }

    [Fact]
    public void UpAndDownTakeTheNearestColumnInTheGridAndStepThroughTheResultsList()
    {
        using var game = TestGame.Start();
        game.Run("build", "tag Building"); // Wood, Stone and Fine wood sections: rows of 5, 2 and 1
        // Four steps right reach the fifth and last piece of the Wood row.
        Assert.Equal("darkwood_beam67", After(game, Enumerable.Repeat("key RightArrow", 4).ToArray()));
        // Down goes to the nearest column in the two-piece Stone row, then to the single Fine wood
        // piece, and stops at the last section.
        Assert.Equal("stone_floor", After(game, "key DownArrow"));
        Assert.Equal("finewood_beam", After(game, "key DownArrow"));
        Assert.Equal("finewood_beam", After(game, "key DownArrow"));
        // Up from the first column lands on stone_wall, the first piece of the Stone row.
        Assert.Equal("stone_wall", After(game, "key UpArrow"));

        // "wall" lists three results in the column, one row in the grid.
        game.Run("type wall");
        // In the results list, Down and Up move one entry at a time.
        Assert.Equal("woodwall_half", After(game, "key DownArrow"));
        Assert.Equal("stone_wall", After(game, "key DownArrow"));
        Assert.Equal("woodwall_half", After(game, "key UpArrow"));
    }

    [Fact]
    public void HeldKeyRepeatsAfterADelayThenAtAnIntervalUntilReleased()
    {
        using var game = TestGame.Start();
        game.Run("build");
        // Frames (0.02 s each) on which the held key steps; float time may put a step one frame late.
        var steps = new System.Collections.Generic.List<int>();
        string last = Lit;
        Input.SetKey(KeyCode.RightArrow, true); // as `hold` does
        for (int frame = 0; frame < 50; frame++)
        {
            game.Session.Frames(1);
            // Every frame on which the highlighted name changes counts as a step.
            if (Lit != last) steps.Add(frame);
            last = Lit;
        }
        Input.SetKey(KeyCode.RightArrow, false);
        Assert.Equal(0, steps[0]);
        Assert.InRange(steps[1] - steps[0], 20, 21); // 0.4 s
        Assert.All(steps.Skip(2).Zip(steps.Skip(1), (a, b) => a - b), gap => Assert.InRange(gap, 4, 5)); // 0.08 s
        // Steps at frames 0, 20, 24 and so on up to 48 make nine, so at least seven hold even with
        // a few late steps.
        Assert.True(steps.Count >= 7);
        // After release, 30 frames pass with no step.
        Assert.Equal(last, After(game, "frames 30"));
        Assert.NotEqual(last, After(game, "key RightArrow")); // a new press steps at once
    }

    [Fact]
    public void FocusIsNotTakenBackWhileSomethingElseHasTheKeyboard()
    {
        using var game = TestGame.Start();
        TMP_InputField field = game.Menu.m_searchField;
        game.Run("build", "key F");
        // A second input field selected through the EventSystem holds the keyboard, so the search
        // field must not take focus back.
        var other = new GameObject("Other", typeof(RectTransform), typeof(TMP_InputField));
        other.transform.SetParent(game.Menu.transform, false);
        EventSystem.current.SetSelectedGameObject(other);
        game.Run("frames 3");
        Assert.False(field.isFocused);
        Assert.Same(other, EventSystem.current.currentSelectedGameObject);
        // Clearing the selection lets the field take focus back within a frame.
        EventSystem.current.SetSelectedGameObject(null);
        game.Run("frames 1");
        Assert.True(field.isFocused);

        // The console, a popup, the favourites menu and the FocusSearch setting each keep focus
        // away until undone.
        foreach (var (on, off) in new[] { ("open console", "close console"), ("open popup", "close popup"),
                     ("click FavoritesMenu", "click FavoritesMenu"), ("set Navigation FocusSearch false", "set Navigation FocusSearch true") })
        {
            game.Run(on, "tag Building");
            Assert.False(field.isFocused, on);
            game.Run(off, "frames 1");
            Assert.True(field.isFocused, off);
        }
    }

    [Fact]
    public void PointerMovesTheFrameAndOffTheGridItsPieceStaysOnTheHud()
    {
        using var game = TestGame.Start();
        game.Run("build");
        // Hovering a piece moves the frame; moving off the grid, to empty screen or the bar,
        // leaves the last piece framed and named on the HUD.
        Assert.Equal("bed", After(game, "hover piece:bed"));
        Assert.Equal("stone_wall", After(game, "hover piece:stone_wall", "hover 100,100"));
        Assert.Equal("Stone wall", Hud.instance.m_buildSelection.text);
        Assert.Equal("piece_chest_wood", After(game, "hover piece:piece_chest_wood", "hover bar"));
        Assert.Equal("Wood chest", Hud.instance.m_buildSelection.text);
    }

    [Fact]
    public void HighlightLeavingTheViewScrollsItIn()
    {
        // 70 one-Wood pieces plus a Hammer: enough rows that the piece view must scroll.
        string world = "item Wood $w Material\nitem Hammer $h Tool pieces=Hammer\nplayer inventory=Hammer,Wood:9\n"
            + string.Concat(Enumerable.Range(0, 70).Select(i => $"piece p{i} $p{i} Misc cost=Wood:1\n"));
        using var game = TestGame.Start(world);
        RectTransform viewport = game.Menu.m_pieceScrollRect.viewport;
        var corners = new Vector3[4];
        // True when the frame's bottom and top, taken in viewport space, lie within the viewport
        // with half a unit of slack.
        bool Shown()
        {
            var rect = (RectTransform)Highlight.Current.transform;
            rect.GetWorldCorners(corners);
            float bottom = viewport.InverseTransformPoint(corners[0]).y, top = viewport.InverseTransformPoint(corners[1]).y;
            return bottom >= viewport.rect.yMin - 0.5f && top <= viewport.rect.yMax + 0.5f;
        }
        // Hovering empty screen first keeps the pointer from moving the highlight.
        game.Run("hover 100,100", "build");
        // Nine steps down from p0 reach p63, so a row holds 7 pieces, and the view must scroll to
        // keep the frame shown.
        Assert.Equal("p63", After(game, Enumerable.Repeat("key DownArrow", 9).ToArray()));
        Assert.True(Shown());
        Assert.Equal("p0", After(game, Enumerable.Repeat("key UpArrow", 9).ToArray()));
        Assert.True(Shown());
    }

    [Fact]
    public void ArrowsLeaveTheCaretAloneAndAGamepadTurnsTheKeysOff()
    {
        using var game = TestGame.Start();
        TMP_InputField field = game.Menu.m_searchField;
        game.Run("build", "type woo", "key LeftArrow", "key LeftArrow");
        // Left arrows move the highlight, not the caret, which stays after "woo".
        Assert.Equal(3, field.caretPosition);

        game.Run("gamepad on");
        // With a gamepad on, arrows, Tab and Return do nothing: the frame stays on woodwall and
        // the menu stays open.
        Assert.Equal("woodwall", After(game, "key RightArrow", "key Tab", "key Return", "frames 1"));
        Assert.True(Hud.IsPieceSelectionVisible());
    }
}
