/*
 * Checks where the build menu window sits and how big it is, how pieces are grouped under material
 * headings, the Buildable category, and the requirement texts. Window size is read from the last
 * "Build menu window" log line, which includes how much of the asked extra height was granted.
 * Positions are compared as world-space rectangles from Screen. Commands such as "frames 30" let
 * per-frame refreshes run before the asserts.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BetterBuildMenu.Tests;

public class LayoutTests
{
    // A material whose name differs from its prefab, and pieces for each main-material rule.
    const string Materials = @"
text item_roundlog Core wood
item RoundLog $item_roundlog Material stack=50
piece post $piece_post Building usage=Building cost=Wood:0
piece core_wall $piece_corewall Building usage=Building,Wall cost=RoundLog:4,Wood:4
piece remover $piece_remove Misc usage=Misc remove cost=Bronze:1";

    /// <summary>
    /// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so corners 0 and 2
    /// give the min and max.
    /// </summary>
    static Rect Screen(Transform t)
    {
        var c = new Vector3[4];
        ((RectTransform)t).GetWorldCorners(c);
        return Rect.MinMaxRect(c[0].x, c[0].y, c[2].x, c[2].y);
    }

    static RectTransform Bar(TestGame game) => (RectTransform)game.Menu.transform.Find("bar");
    /// <summary>
    /// Run can log several window lines; the last one describes the final layout.
    /// </summary>
    static string LastWindow(string output) => output.Split('\n').Last(l => l.Contains("Build menu window"));
    /// <summary>
    /// Piece names of the active buttons, in button order.
    /// </summary>
    static string[] Shown(TestGame game) => game.Menu.m_pieceButtons.Where(b => b.gameObject.activeSelf).Select(b => b.Piece.name).ToArray();
    /// <summary>
    /// Section headings are children of the piece button container; inactive ones are ignored.
    /// </summary>
    static Transform[] Headings(TestGame game) => game.Menu.m_pieceButtonsContainer.Cast<Transform>()
        .Where(t => t.name == "BetterBuildMenu_Section" && t.gameObject.activeSelf).ToArray();
    static string[] HeadingNames(TestGame game) => Headings(game).Select(t => t.Find("Name").GetComponent<TMP_Text>().text).ToArray();
    static string[] Amounts() => Hud.instance.m_requirementItems.Where(s => s.activeSelf)
        .Select(s => s.transform.Find("res_amount").GetComponent<TMP_Text>().text).ToArray();

    [Fact]
    public void WindowGrowsUpWithTheSearchRowOnTopActsAtOnceAndKeepsClearOfPins()
    {
        using var game = TestGame.Start();
        // With the results column off and the log reporting 200 of 200 extra height granted, the
        // search row's top lines up with the tag list's top.
        Assert.Contains("Build menu window 800 x 820 at 0: column 0 of 0, 200 taller of 200", game.Run("set Search ResultsColumn false", "build"));
        Transform search = game.Menu.m_specialButtonsContainer.parent;
        Assert.Equal(Screen(game.Menu.m_tagListContainer).yMax, Screen(search).yMax);

        // Lowering the extra height from 200 to 100 takes the height from 820 to 720, so it adds
        // one for one.
        Assert.Contains("800 x 720 at 0:", game.Run("set Menu ExtraHeight 100"));
        Assert.Equal(Screen(game.Menu.m_tagListContainer).yMax, Screen(search).yMax);

        // A wide window moves left of a shown pins column.
        game.Run("set Search ResultsColumn true", "set Search ColumnWidth 800", "rightclick piece:woodwall", "frames 2");
        // The pins panel is found by name; its Content rect is what the window keeps clear of.
        Rect pins = Screen(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).First(t => t.name == "BetterBuildMenu_Pins").Find("Content"));
        // The bar's right edge ends 10 units left of the pins, compared to one decimal place.
        Assert.Equal(pins.xMin - 10, Screen(Bar(game)).xMax, 1);
    }

    [Fact]
    public void HeightIsLimitedByTheScreenTopHudAboveAndHudBelowOnlyWhereItOverlaps()
    {
        // Starts a fresh game with extra world lines, runs the commands, opens the menu and
        // returns the last window log line.
        string Window(string world, params string[] commands)
        {
            using var game = TestGame.Start(TestGame.DefaultWorld + world);
            return LastWindow(game.Run(commands.Append("build").ToArray()));
        }
        // Hotkey bar and status effects moved below, beside the window: only the screen's edges limit it.
        string clear = "\nplace HotkeyBar 1500 -980\nplace StatusEffects -20 -900";
        // Of 1000 asked, only 400 is granted.
        Assert.EndsWith("400 taller of 1000, 120 lower of 150", Window(clear, "set Menu ExtraHeight 1000"));
        // The hotkey bar at the top left limits it although it is not above the window.
        Assert.EndsWith("340 taller of 1000, 120 lower of 150", Window("", "set Menu ExtraHeight 1000"));
        // Status effects placed here leave none of the 200 extra height.
        Assert.Contains(", 0 taller of 200", Window("\nplace StatusEffects -260 -400"));
        // Below and overlapping: the window grows down only to it.
        Assert.EndsWith("200 taller of 200, 30 lower of 150", Window("\nplace HotkeyBar 600 -980"));

        // With extra height, the results column and the details all off, the bar has its plain
        // size and position.
        using var game = TestGame.Start();
        game.Run("set Menu ExtraHeight 0", "set Search ResultsColumn false", "set Menu DetailsInMenu false", "build");
        Assert.Equal(new Vector2(800, 500), Bar(game).sizeDelta);
        Assert.Equal(new Vector2(0, -150), Bar(game).anchoredPosition);
    }

    [Fact]
    public void DetailsSitBelowThePiecesWhileOpenAndGoBackToTheHud()
    {
        using var game = TestGame.Start();
        // The HUD panel holding the build selection text; its home rect is kept to compare after
        // closing.
        var panel = (RectTransform)Hud.instance.m_buildSelection.transform.parent;
        Rect home = Screen(panel);
        string output = game.Run("build", "hover piece:stone_wall");
        Assert.Contains("120 lower of 150", output);
        // While the menu is open the panel is moved into the piece view.
        Assert.Equal(game.Menu.m_pieceView, panel.parent);
        Assert.Equal("Stone wall", Hud.instance.m_buildSelection.text);
        // Its top sits 10 units below the scroll area's bottom, and it stays inside the bar.
        Assert.Equal(Screen(game.Menu.m_pieceScrollRect.transform).yMin - 10, Screen(panel).yMax);
        Assert.True(Screen(panel).yMin >= Screen(Bar(game)).yMin);

        // Closing returns the panel to the build HUD at exactly its former rect.
        game.Run("key Escape");
        Assert.Equal(Hud.instance.m_buildHud.transform, panel.parent);
        Assert.Equal(home, Screen(panel));

        game.Run("build");
        // Turning DetailsInMenu off while the menu is open sends the panel home at once, and the
        // log shows no room taken below.
        Assert.Contains("0 lower of 0", game.Run("set Menu DetailsInMenu false"));
        Assert.Equal(Hud.instance.m_buildHud.transform, panel.parent);
        Assert.Equal(home, Screen(panel));
    }

    [Fact]
    public void SectionsGroupPiecesUnderMaterialHeadingsInSectionTagsOnly()
    {
        using var game = TestGame.Start(TestGame.DefaultWorld + Materials);
        // core_wall ties RoundLog and Wood at 4, so it goes under Core wood, the display name of
        // the RoundLog item.
        game.Run("gamepad on", "build", "tag Building");
        Assert.Equal(new[] { "Wood", "Stone", "Fine wood", "Free", "Core wood" }, HeadingNames(game));
        Transform wood = Headings(game)[0];
        Assert.Equal("Wood", wood.Find("Icon").GetComponent<Image>().sprite.name);
        // The Free heading shows no icon.
        Assert.False(Headings(game)[3].Find("Icon").gameObject.activeSelf);
        // Under the Wood heading, its five pieces in one row.
        var buttons = game.Menu.m_pieceButtons.Where(b => b.gameObject.activeSelf).ToDictionary(b => b.Piece.name, b => b.transform);
        Assert.Equal(Screen(buttons["woodwall"]).yMax, Screen(buttons["darkwood_beam67"]).yMax);
        Assert.True(Screen(buttons["woodwall"]).yMax < Screen(wood).yMin);
        Assert.True(Screen(buttons["stone_wall"]).yMax < Screen(Headings(game)[1]).yMin);

        // Down goes to the next section; left from the first column to the categories.
        Assert.Contains("selected piece:stone_floor", game.Run("nav right", "nav right", "nav down"));
        Assert.Contains("selected Building", game.Run("nav left", "nav left"));

        // A narrower window lays out fewer columns.
        Bar(game).sizeDelta -= new Vector2(300, 0);
        // Two frames let the layout rebuild before positions are read.
        game.Run("frames 2");
        // darkwood_beam67, fifth in the Wood row, now wraps onto a row below woodwall.
        Assert.True(Screen(buttons["darkwood_beam67"]).yMax < Screen(buttons["woodwall"]).yMin);

        // Search results show no headings.
        game.Run("type wall");
        Assert.Empty(Headings(game));
        // After clicking ByMaterial and reopening, the default category shows none either.
        game.Run("key Escape", "click ByMaterial", "build");
        Assert.Empty(Headings(game));

        // An empty SectionTags setting turns sections off even in Building, and the container's
        // plain grid layout is enabled again.
        game.Run("click ByUsage", "tag Building", "set Menu SectionTags");
        Assert.Empty(Headings(game));
        Assert.True(game.Menu.m_pieceButtonsContainer.GetComponent<GridLayoutGroup>().enabled);
    }

    [Fact]
    public void SectionOrderPutsConfiguredMaterialsFirstByEitherNameThenByFirstPiece()
    {
        using var game = TestGame.Start(TestGame.DefaultWorld + Materials);
        // Configured names go first in the listed order, matched here by display name and without
        // regard to case; the rest keep their default order.
        game.Run("build", "tag Building", "set Menu SectionOrder Core wood, stone");
        Assert.Equal(new[] { "Core wood", "Stone", "Wood", "Fine wood", "Free" }, HeadingNames(game));
        // roundlog matches the RoundLog prefab rather than a display name, and the other sections
        // return to their default order.
        game.Run("set Menu SectionOrder roundlog");
        Assert.Equal(new[] { "Core wood", "Wood", "Stone", "Fine wood", "Free" }, HeadingNames(game));
        // An empty setting restores the default order.
        game.Run("set Menu SectionOrder");
        Assert.Equal(new[] { "Wood", "Stone", "Fine wood", "Free", "Core wood" }, HeadingNames(game));
    }

    [Fact]
    public void MainMaterialIsTheLargestAmountTheFirstOnATieAndSkipsZeroAmounts()
    {
        using var game = TestGame.Start(TestGame.DefaultWorld + Materials);
        var pieces = game.Session.World.Pieces;
        Assert.Equal("Stone", Sections.MainMaterial(pieces["fire_pit"]).name);
        // core_wall needs 4 RoundLog and 4 Wood; the tie goes to RoundLog, listed first.
        Assert.Equal("RoundLog", Sections.MainMaterial(pieces["core_wall"]).name);
        // post's only cost has amount 0 and is skipped, leaving no main material.
        Assert.Null(Sections.MainMaterial(pieces["post"]));
        Assert.Null(Sections.MainMaterial(pieces["piece_repair"]));
    }

    [Fact]
    public void BuildableListsWhatTheMaterialsCoverAndFollowsTheInventory()
    {
        using var game = TestGame.Start();
        game.Run("build", "tag Buildable");
        // The Buildable tag button is inserted just before the show-all button, and the material
        // separator stays right after show-all.
        Transform buildable = game.Menu.m_showAllTagsButton.transform.parent.Find("BetterBuildMenu_Buildable");
        Assert.Equal(game.Menu.m_showAllTagsButton.transform.GetSiblingIndex() - 1, buildable.GetSiblingIndex());
        Assert.Equal(game.Menu.m_showAllTagsButton.transform.GetSiblingIndex() + 1, game.Menu.m_materialSeparator.GetSiblingIndex());
        // wood_stack is affordable with the carried Wood, but bed is not: its slots below show 0
        // of 2 for its second material.
        Assert.Contains("wood_stack", Shown(game));
        Assert.DoesNotContain("bed", Shown(game));
        // Chosen again within the check budget: a change right after is still seen.
        game.Run("tag All", "tag Buildable", "give DeerHide 2", "frames 30");
        // Giving the missing DeerHide makes bed appear within 30 frames.
        Assert.Contains("bed", Shown(game));

        // Taking 55 Wood makes wood_stack unaffordable.
        game.Run("take Wood 55", "frames 30");
        Assert.DoesNotContain("wood_stack", Shown(game));
        Assert.Contains("piece_repair", Shown(game));

        // With the category turned off, the selected tag falls back to -1 and every piece, bed
        // included, is listed.
        game.Run("set Menu BuildableCategory false");
        Assert.Equal(-1, game.Menu.m_currentTagId);
        Assert.Contains("bed", Shown(game));
    }

    [Fact]
    public void BuildableCountsEveryPieceUnderTheCheatOrFreeBuildAndRefreshesOnlyOnAChange()
    {
        using var game = TestGame.Start(TestGame.DefaultWorld + Materials);
        // With Wood and Stone taken, only these three remain.
        game.Run("build", "tag Buildable", "take Wood 60", "take Stone 20", "frames 30");
        Assert.Equal(new[] { "piece_repair", "post", "remover" }, Shown(game));

        // Nothing buildable changes: the buttons are not filled again.
        game.Menu.m_pieceButtons[0].m_icon.sprite = null;
        game.Run("give Resin 5", "frames 30");
        Assert.Null(game.Menu.m_pieceButtons[0].m_icon.sprite);

        // The nocost cheat lists every piece, and the refill restores the cleared sprite.
        game.Run("cheat nocost on", "frames 30");
        Assert.Contains("bed", Shown(game));
        Assert.Equal(game.Menu.m_pieceButtons.Count, Shown(game).Length);
        Assert.NotNull(game.Menu.m_pieceButtons[0].m_icon.sprite);

        game.Run("cheat nocost off", "frames 30");
        Assert.Equal(new[] { "piece_repair", "post", "remover" }, Shown(game));
        // The NoBuildCost global key has the same effect.
        game.Run("globalkey NoBuildCost", "frames 30");
        Assert.Equal(game.Menu.m_pieceButtons.Count, Shown(game).Length);
    }

    [Fact]
    public void RequirementSlotsReadCarriedOverNeededOnOneLine()
    {
        using var game = TestGame.Start();
        game.Run("build", "hover piece:fire_pit");
        // Each slot reads carried/needed on one line; fire_pit needs 5 and 2 here.
        Assert.Equal(new[] { "20/5", "60/2" }, Amounts());
        Assert.Equal(TextWrappingModes.NoWrap, Hud.instance.m_requirementItems[0].transform.Find("res_amount").GetComponent<TMP_Text>().textWrappingMode);

        game.Run("click piece:bed");
        // Clicking bed shows its 8 and 2, with none of the second material carried.
        Assert.Equal(new[] { "60/8", "0/2" }, Amounts());
        game.Run("set Requirements ShowCarried false");
        // With ShowCarried off, only the needed amount remains.
        Assert.Equal(new[] { "8", "2" }, Amounts());
    }

    [Fact]
    public void PieceIconsStayUntintedAndPooledTagButtonsUpright()
    {
        using var game = TestGame.Start();
        game.Run("take Wood 60", "build");
        // Icons stay white even with all the Wood taken and pieces unaffordable.
        Assert.All(game.Menu.m_pieceButtons, b => Assert.Equal(Color.white, b.m_icon.color));
        Assert.NotEmpty(game.Menu.m_tagButtons);
        // Reused tag buttons must keep no leftover scale, rotation or depth.
        Assert.All(game.Menu.m_tagButtons, t =>
        {
            Assert.Equal(Vector3.one, t.transform.localScale);
            Assert.True(t.transform.localRotation == Quaternion.identity);
            Assert.Equal(0f, t.transform.localPosition.z);
        });
    }
}
