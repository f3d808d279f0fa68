/*
 * Checks pinning pieces. Right-click in the build menu pins or unpins a piece. The list is saved
 * as comma-separated names in the player's custom data under Key, and a pin panel shows each pin's
 * requirements. Choosing a pin equips a tool that has the piece and selects the piece, and
 * right-clicking a material in the inventory readies a stack piece for it. Pins are capped at
 * eight, and saved names with no prefab are kept but get no row.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BetterBuildMenu.Tests;

public class PinTests
{
    /// <summary>
    /// Custom-data key holding the comma-separated pin names.
    /// </summary>
    private const string Key = "BetterBuildMenu.Pins";

    // The default world with some pins saved in the player's custom data.
    private static TestGame WithPins(string pins, string extra = "") => TestGame.Start(TestGame.DefaultWorld.Replace(
        "unknown=iron_gate", $"unknown=iron_gate data={Key}:{pins} {extra}"));

    /// <summary>
    /// Empty when nothing was ever saved.
    /// </summary>
    private static string Pins(TestGame game) => game.Player.m_customData.GetValueOrDefault(Key, "");
    /// <summary>
    /// Prefab name of the item in the right hand, or null when the hand is empty.
    /// </summary>
    private static string Held(TestGame game) => game.Player.GetRightItem()?.m_dropPrefab.name;
    private static string Selected(TestGame game) => game.Player.GetSelectedPiece()?.name;
    /// <summary>
    /// The pin panel's content object; each pin is a child named after its prefab.
    /// </summary>
    private static Transform Panel => GameHost.UiText.Find("BetterBuildMenu_Pins").Find("Content");

    [Fact]
    public void RightClickInTheMenuPinsAndUnpinsWithTheMenuOpenAndPinsSurviveReload()
    {
        using var game = TestGame.Start();
        Assert.Contains("[TopLeft] Pinned Wood wall", game.Run("build", "rightclick piece:woodwall"));
        // Pinning also works from a search results row, and the menu stays open.
        Assert.Contains("[TopLeft] Pinned Stone wall", game.Run("type wall", "rightclick row:Stone wall"));
        Assert.True(Hud.IsPieceSelectionVisible());

        game.Run("key Escape", "reload", "build");
        // Pins survive a reload in the order they were made.
        Assert.Equal("woodwall,stone_wall", Pins(game));
        // A right-click on a pin unpins only that pin; the menu stays.
        Assert.DoesNotContain("Pinned", game.Run("rightclick pin:stone_wall"));
        Assert.Equal("woodwall", Pins(game));
        Assert.True(Hud.IsPieceSelectionVisible());
        // Right-click on a pinned tile in the menu unpins it with a message; an empty list is
        // saved as an empty string.
        Assert.Contains("[TopLeft] Unpinned Wood wall", game.Run("rightclick piece:woodwall"));
        Assert.Equal("", Pins(game));

        // With pins off the right mouse button is the game's own again: it closes the menu.
        game.Run("set Pins Enabled false", "rightclick piece:woodwall");
        Assert.False(Hud.IsPieceSelectionVisible());
        Assert.Equal("", Pins(game));
    }

    [Fact]
    public void PinnedTilesCarryAMarkerLeftOfTheStarAcrossRefills()
    {
        // woodwall is a favourite, so its star is showing.
        using var game = TestGame.Start(TestGame.DefaultWorld.Replace("unknown=iron_gate", "unknown=iron_gate favourites=woodwall"));
        game.Run("build", "rightclick piece:woodwall", "rightclick piece:bed");

        void Check(params string[] pinned)
        {
            foreach (BuildUiPieceButton button in game.Menu.m_pieceButtons.Where(b => b.gameObject.activeSelf))
            {
                var marker = (RectTransform)button.transform.Find("BetterBuildMenu_Pin");
                bool shown = marker != null && marker.gameObject.activeSelf;
                Assert.Equal(pinned.Contains(button.Piece.name), shown);
                // The marker sits at -18 beside a shown star and at -2 without one.
                if (shown) Assert.Equal(button.m_favoriteStar.gameObject.activeSelf ? -18f : -2f, marker.anchoredPosition.x);
            }
        }
        Check("woodwall", "bed");
        // Refilled for other categories, the pooled buttons show the markers of their new pieces.
        game.Run("tag Furniture");
        Check("bed");
        game.Run("tag Wall");
        Check("woodwall");
        // Unpinning woodwall removes its marker after the refill.
        game.Run("rightclick piece:woodwall", "tag All");
        Check("bed");
    }

    [Fact]
    public void PinPanelShowsCountsAndBuildsOrUnpinsFromItsPins()
    {
        // The Club is held, so choosing a pin must switch tools.
        using var game = WithPins("woodwall,stone_wall,path", "equip=Club");
        game.Run("frames 2");
        var stone = Panel.Find("stone_wall");
        var amount = stone.GetComponentsInChildren<TMP_Text>(false).First(t => t.name == "res_amount");
        // Carried over needed, read from the stone_wall row.
        Assert.Equal("20/6", amount.text);
        Assert.Equal("stone_wall", stone.Find("Row").GetChild(1).Find("res_icon").GetComponent<Image>().sprite.name);
        // After taking 15 Stone, the count becomes 5/6 within 12 frames and is tinted as short.
        game.Run("take Stone 15", "frames 12");
        Assert.Equal("5/6", amount.text);
        Assert.NotEqual(Color.white, amount.color);

        // Hanging below the small map's bottom-right corner, by the offset (0, -20).
        var corners = new Vector3[4];
        Minimap.instance.m_mapImageSmall.rectTransform.GetWorldCorners(corners);
        Vector3 map = corners[3];
        ((RectTransform)Panel).GetWorldCorners(corners);
        Assert.Equal(map + new Vector3(0, -20, 0), corners[2]);

        // Left-click equips the tool that has the piece, selects it and closes the inventory.
        game.Run("inventory", "click pin:stone_wall");
        // stone_wall is a Hammer piece and path a Hoe piece; each click swaps to the matching
        // tool.
        Assert.Equal(("Hammer", "stone_wall"), (Held(game), Selected(game)));
        Assert.False(InventoryGui.IsVisible());
        // From the open build menu, a pin click closes the menu too.
        game.Run("build", "click pin:path");
        Assert.Equal(("Hoe", "path"), (Held(game), Selected(game)));
        Assert.False(Hud.IsPieceSelectionVisible());

        // Hovering shows the X; a click on it unpins, and so does a right-click on the pin.
        game.Run("hover pin:woodwall");
        Assert.True(Panel.Find("woodwall/Header/Close").GetComponent<Image>().enabled);
        // Closing woodwall leaves the selected path alone.
        game.Run("click BetterBuildMenu_Pins/Content/woodwall/Header/Close");
        Assert.Equal(("stone_wall,path", "path"), (Pins(game), Selected(game)));
        game.Run("rightclick pin:path", "frames 1");
        Assert.Equal("stone_wall", Pins(game));
        // Only the stone_wall row is left in the panel.
        Assert.Equal(1, Panel.childCount);
    }

    [Fact]
    public void EightPinsShrinkAboveTheKeyHintsAndTheMenuStaysClear()
    {
        using var game = WithPins("wood_floor,wood_roof,stone_floor,finewood_beam,bed,piece_lantern,woodwall,stone_wall");
        // The offset moves the panel 350 units left; 15 frames let it resize.
        game.Run("build", "set Pins Offset -350, -20", "frames 15");
        var corners = new Vector3[4];
        ((RectTransform)Panel).GetWorldCorners(corners);
        float left = corners[0].x, bottom = corners[0].y;
        KeyHints.instance.m_buildHints.transform.GetChild(0).GetComponent<RectTransform>().GetWorldCorners(corners);
        // The panel is scaled below 1 but not below 0.3, and its bottom stays above the top of the
        // first key hint.
        Assert.True(Panel.localScale.x is < 1f and >= 0.3f);
        Assert.True(bottom >= corners[1].y);
        ((RectTransform)game.Menu.transform.Find("bar")).GetWorldCorners(corners);
        // The menu bar ends left of the panel.
        Assert.True(corners[2].x < left);
    }

    [Fact]
    public void TheNinthPinIsRefusedButUnpinningAtTheLimitWorks()
    {
        using var game = WithPins("wood_floor,wood_roof,stone_floor,finewood_beam,bed,piece_lantern,woodwall,stone_wall");
        string eight = Pins(game);
        // With eight saved, pinning Campfire is refused and the saved string is unchanged.
        Assert.Contains("[TopLeft] Can't pin Campfire: 8 pins is the limit", game.Run("build", "rightclick piece:fire_pit"));
        Assert.Equal(eight, Pins(game));
        Assert.Contains("[TopLeft] Unpinned Bed", game.Run("rightclick piece:bed"));
        // Unpinning one frees a place for the new pin.
        Assert.Contains("[TopLeft] Pinned Campfire", game.Run("rightclick piece:fire_pit"));
        Assert.Equal(8, Pins(game).Split(',').Length);
    }

    [Fact]
    public void NamesWithoutAPrefabStaySavedButGetNoRow()
    {
        using var game = WithPins("ghost,woodwall,gone");
        game.Run("frames 2");
        // ghost and gone have no prefab, so only woodwall gets a row.
        Assert.Equal(["woodwall"], Panel.Cast<Transform>().Select(t => t.name));
        game.Run("rightclick pin:woodwall");
        // Unknown names stay saved after the other pin is removed, and new pins are added after
        // them.
        Assert.Equal("ghost,gone", Pins(game));
        game.Run("build", "rightclick piece:bed");
        Assert.Equal("ghost,gone,bed", Pins(game));
    }

    [Fact]
    public void SelectEquipsATool_RefusesWithoutOne_AndRefusesAnUnknownPiece()
    {
        using var game = TestGame.Start(TestGame.DefaultWorld.Replace("unknown=iron_gate", "unknown=iron_gate equip=Hammer"));
        // iron_gate is listed as unknown to the player: nothing is selected and a message is
        // shown.
        BetterBuildMenu.Pins.Select("iron_gate");
        Assert.Null(Selected(game));
        Assert.Contains("[Center] Iron gate isn't available yet", game.Output);
        // With the Hammer equipped, woodwall is selected directly; cultivate needs the Hoe, which
        // gets equipped.
        BetterBuildMenu.Pins.Select("woodwall");
        Assert.Equal(("Hammer", "woodwall"), (Held(game), Selected(game)));
        BetterBuildMenu.Pins.Select("cultivate");
        Assert.Equal(("Hoe", "cultivate"), (Held(game), Selected(game)));

        game.Run("take Hammer 1");
        // Without a Hammer, stone_wall is refused and the Hoe and cultivate stay.
        BetterBuildMenu.Pins.Select("stone_wall");
        Assert.Contains("[Center] No build tool for Stone wall in your inventory", game.Output);
        Assert.Equal(("Hoe", "cultivate"), (Held(game), Selected(game)));
    }

    [Fact]
    public void RightClickOnAMaterialReadiesItsStackPiece()
    {
        using var game = TestGame.Start(TestGame.DefaultWorld.Replace("unknown=iron_gate", "unknown=iron_gate equip=Club"));
        // Right-click on Wood picks its stack piece, equips the Hammer and closes the inventory
        // without opening the menu.
        game.Run("rightclick-item Wood");
        Assert.Equal(("Hammer", "wood_stack"), (Held(game), Selected(game)));
        Assert.False(InventoryGui.IsVisible());
        Assert.False(Hud.IsPieceSelectionVisible());

        // A non-material, or the setting off, gets the game's own right-click: the club is equipped.
        game.Run("rightclick-item Club");
        Assert.Equal("Club", Held(game));
        // With RightClickToPlace off, the inventory stays open and the Club stays held.
        game.Run("set Stacks RightClickToPlace false", "rightclick-item Wood");
        Assert.Equal("Club", Held(game));
        Assert.True(InventoryGui.IsVisible());
    }

    /// <summary>
    /// Three stack pieces costing 20, 50 and 100 Wood with different tools, and 10 Wood carried.
    /// </summary>
    private const string StackWorld = """
        text item_wood Wood
        text piece_woodpile Wood pile
        text piece_woodstack Wood stack
        text piece_woodheap Wood heap
        item Wood $item_wood Material stack=50
        item Hammer $item_hammer Tool pieces=Hammer
        item Hoe $item_hoe Tool pieces=Hoe
        item Club $item_club OneHandedWeapon
        piece wood_pile $piece_woodpile Misc usage=FullStack cost=Wood:20 tools=Hammer,Hoe
        piece wood_stack $piece_woodstack Misc usage=FullStack cost=Wood:50
        piece wood_heap $piece_woodheap Misc usage=FullStack cost=Wood:100 tools=Hoe
        piece woodwall $piece_woodwall Misc usage=Building cost=Wood:2
        player inventory=Club,Hoe,Hammer,Wood:10 equip=Club
        """;

    [Fact]
    public void StackChoiceTakesTheLargestAffordableOrNamesTheCheapest()
    {
        using var game = TestGame.Start(StackWorld);
        // None affordable: the cheapest piece (listed by both tools) is named once, and nothing else happens.
        string said = game.Run("rightclick-item Wood");
        // With 10 Wood nothing is affordable; the cheapest, Wood pile at 20, is named once
        // although two tools list it.
        Assert.Equal("[Center] Wood pile needs 20 Wood (10/20)", said.Trim());
        Assert.Equal(("Club", null), (Held(game), Selected(game)));
        Assert.True(InventoryGui.IsVisible());

        // Under nocost the largest, wood_heap at 100, is chosen with the Hoe.
        game.Run("cheat nocost on", "rightclick-item Wood");
        Assert.Equal(("Hoe", "wood_heap"), (Held(game), Selected(game)));
        // At 60 Wood the heap is out of reach, so the 50 stack is taken with the Hammer; at 110
        // the heap wins again.
        game.Run("cheat nocost off", "give Wood 50", "rightclick-item Wood");
        Assert.Equal(("Hammer", "wood_stack"), (Held(game), Selected(game)));
        game.Run("give Wood 50", "rightclick-item Wood");
        Assert.Equal(("Hoe", "wood_heap"), (Held(game), Selected(game)));
    }
}
