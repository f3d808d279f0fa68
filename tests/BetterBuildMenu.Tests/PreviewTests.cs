/*
 * Drives a scripted game session to check the container preview. Pressing F while looking at a
 * container opens a panel of its slots above the hover text; the panel refreshes when the
 * container changes, hides while other panels are open or the player is dead or building, and
 * closes on a second press. Every test starts through Start, and helpers find the panel, its title
 * and its slots by UI path and read world-space rectangles to compare positions and sizes.
 * Containers that are refused, and targets that aren't containers, must leave F to the game's own
 * action.
 */
using GameHost;
using UnityEngine;
using Xunit;

namespace BetterBuildMenu.Tests;

public class PreviewTests
{
    // A pantry of foods (row 0) and swords and clubs at full, half and no durability (row 1); my own
    // private chest; a chest by the other player's ward that doesn't check wards.
    private const string Extra = @"
container Pantry $piece_chest 5x2 pos=40,0,0 items=CookedMeat@0-0,QueensJam@1-0,MushroomSoup@2-0,Stew@3-0,MeadPoison@4-0,SwordBronze@0-1,SwordBronze@1-1/d100,Club@2-1/d0
container Mine $piece_chest 2x1 pos=50,0,0 private owner=1
container Near $piece_chest 2x1 pos=105,0,5";

    // The toggle outlives a session in the same process (as it outlives a reload); the setting off resets it.
    private static TestGame Start()
    {
        // Appends Extra to the default world, so Pantry, Mine and Near sit beside the Chest, Cart,
        // Locked and Warded containers the tests also use.
        var game = TestGame.Start(TestGame.DefaultWorld + Extra);
        // Switching the setting off clears the shared toggle, and switching it back on leaves the
        // preview closed until F is pressed.
        game.Run("set Preview Enabled false", "set Preview Enabled true");
        return game;
    }
    /// <summary>
    /// The tests treat a null result as the preview being hidden.
    /// </summary>
    private static Transform Panel => UiText.Find("BetterBuildMenu_ContainerPreview/Panel");
    private static string Title => Panel.Find("Name").GetComponent<TMPro.TMP_Text>().text;
    /// <summary>
    /// Slots are named "Slot x,y" with x the column and y the row, matching the item@x-y positions
    /// in Extra.
    /// </summary>
    private static InventoryElement Slot(int x, int y) => UiText.Find($"BetterBuildMenu_ContainerPreview/Panel/Grid/Slot {x},{y}").GetComponent<InventoryElement>();
    private static float[] Rect(Transform t)
    {
        var c = new Vector3[4];
        ((RectTransform)t).GetWorldCorners(c);
        // GetWorldCorners orders the corners bottom-left, top-left, top-right, bottom-right, so
        // this returns left, bottom, width and the top edge's y.
        return new[] { c[0].x, c[0].y, c[2].x - c[0].x, c[1].y };
    }

    [Fact]
    public void KeyAtAContainerShowsItsSlotsAboveTheHoverTextFollowsUpdatesHidesAndTurnsOff()
    {
        using var game = Start();
        // The preview consumes F, so the game's own action message must not appear.
        Assert.DoesNotContain("Forsaken", game.Run("look Chest", "key F"));
        // The title holds the container name and its used/total slot count.
        Assert.Equal("Wood chest  <color=#B0B0B0>6/10</color>", Title);
        float[] panel = Rect(Panel), name = Rect(Hud.instance.m_hoverName.transform);
        // The panel's left edge lines up with the hover name to one decimal place, and its bottom
        // sits 1 to 20 units above the name's top.
        Assert.Equal(name[0], panel[0], 1);
        Assert.InRange(panel[1] - name[3], 1f, 20f);
        // A stack shows amount/max, and a single sword shows its quality with no amount. The
        // no-teleport marker appears where it applies, and an empty slot has no icon.
        Assert.Equal("10/50", Slot(0, 0).m_amount.text);
        Assert.Equal("SwordBronze", Slot(2, 0).m_icon.sprite.name);
        Assert.Equal("3", Slot(2, 0).m_quality.text);
        Assert.False(Slot(2, 0).m_amount.enabled);
        Assert.True(Slot(0, 1).m_noteleport.enabled);
        Assert.False(Slot(1, 1).m_icon.enabled);

        // Looking at another container switches the open preview to it without a second F.
        game.Run("look Cart");
        Assert.StartsWith("Cart  ", Title);
        // The frames let the panel refresh after the container changes.
        game.Run("give Bronze 3 Cart", "frames 12");
        Assert.Equal("15/50", Slot(2, 1).m_amount.text);
        game.Run("take Wood 50 Cart", "frames 12");
        Assert.False(Slot(1, 0).m_icon.enabled);

        // Each panel hides the preview only while it is open, because the toggle itself stays on.
        foreach (string panelName in new[] { "inventory", "menu", "map", "textviewer" })
        {
            game.Run("open " + panelName);
            Assert.Null(Panel);
            game.Run("close " + panelName);
            Assert.NotNull(Panel);
        }
        game.Run("dead on");
        Assert.Null(Panel);
        // Build mode also hides it, and Escape leaves build mode so the size checks below see the
        // panel.
        game.Run("dead off", "build");
        Assert.Null(Panel);
        game.Run("key Escape");

        // The expected widths imply a default scale of 0.75, with 9 clamped to 3 and 0 to 0.2. A
        // 60-unit slot would become 240 and 16.
        float slot = Rect(Slot(0, 0).transform)[2];
        game.Run("set Preview Scale 9");
        Assert.Equal(slot * 3 / 0.75f, Rect(Slot(0, 0).transform)[2], 1);
        game.Run("set Preview Scale 0");
        Assert.Equal(slot * 0.2f / 0.75f, Rect(Slot(0, 0).transform)[2], 1);

        // A second F closes the preview without reaching the game, and looking at a container
        // afterwards doesn't reopen it.
        Assert.DoesNotContain("Forsaken", game.Run("key F"));
        Assert.Null(Panel);
        game.Run("look Chest");
        Assert.Null(Panel);
    }

    [Fact]
    public void HoverTextOffersThePreviewOrHidingIt()
    {
        using var game = Start();
        // The hint line shows the bound key in yellow bold.
        Assert.Equal("Wood chest\n[E] Open\n[<color=yellow><b>F</b></color>] Preview contents", game.Run("look Chest", "hovertext").TrimEnd());
        Assert.EndsWith("] Hide contents", game.Run("key F", "hovertext").TrimEnd());
    }

    [Fact]
    public void KeyElsewhereOrRefusedKeepsTheGamesUseAndTheSettingOffRemovesEverything()
    {
        using var game = Start();
        // With nothing targeted, F falls through to the game.
        Assert.Contains("Forsaken power used", game.Run("look none", "key F"));
        // Both chests are refused by CanPreview, so they get no hint and F keeps the game's use.
        foreach (string chest in new[] { "Locked", "Warded" })
        {
            Assert.DoesNotContain("contents", game.Run("look " + chest, "hovertext"));
            Assert.Contains("Forsaken power used", game.Run("key F"));
            Assert.Null(Panel);
        }
        // While a gamepad is active, the hint is dropped and F goes to the game.
        Assert.DoesNotContain("contents", game.Run("look Chest", "gamepad on", "hovertext"));
        Assert.Contains("Forsaken power used", game.Run("key F", "gamepad off"));
        Assert.Null(Panel);
        // With input blocked, F must not open the preview.
        game.Run("input off", "key F", "input on");
        Assert.Null(Panel);

        // Still looking at Chest with everything back on, so F now opens it.
        game.Run("key F");
        Assert.NotNull(Panel);
        // Switching off removes the whole preview object, not just the panel, along with the hint.
        Assert.DoesNotContain("contents", game.Run("set Preview Enabled false", "hovertext"));
        Assert.Null(UiText.Find("BetterBuildMenu_ContainerPreview"));
        Assert.Contains("Forsaken power used", game.Run("key F"));
        // Once switched back on, the hint returns after a couple of frames but the panel stays
        // closed.
        Assert.Contains("Preview contents", game.Run("set Preview Enabled true", "frames 2", "hovertext"));
        Assert.Null(Panel);
    }

    [Fact]
    public void ItemsFillTheirRowMajorSlotAndOnesOutsideTheGridAreSkipped()
    {
        using var game = Start();
        // A copy placed in column 5 falls outside Pantry's five columns (0 to 4), so it gets no
        // slot.
        var inventory = game.Session.World.Containers["Pantry"].GetInventory();
        var stray = inventory.GetAllItems()[0].Clone();
        stray.m_gridPos = new Vector2i(5, 0);
        inventory.GetAllItems().Add(stray);
        game.Run("look Pantry", "key F");
        Assert.Equal("QueensJam", Slot(1, 0).m_icon.sprite.name);
        Assert.Equal("SwordBronze", Slot(0, 1).m_icon.sprite.name);
        Assert.Equal("Club", Slot(2, 1).m_icon.sprite.name);
        Assert.False(Slot(3, 1).m_icon.enabled);
        // The title still counts every item in the inventory: eight from Extra plus the stray give
        // 9.
        Assert.EndsWith("9/10</color>", Title);
    }

    [Fact]
    public void FoodDotTakesTheColourOfTheDishsMainStat()
    {
        using var game = Start();
        game.Run("look Pantry", "key F");
        var grid = InventoryGui.instance.ContainerGrid;
        // Dot colours come from the game's container grid. The fourth dish gets a white dot and
        // the fifth item none.
        Assert.Equal(grid.m_foodHealthColor, Slot(0, 0).m_food.color);
        Assert.Equal(grid.m_foodStaminaColor, Slot(1, 0).m_food.color);
        Assert.Equal(grid.m_foodEitrColor, Slot(2, 0).m_food.color);
        Assert.Equal(Color.white, Slot(3, 0).m_food.color);
        Assert.True(Slot(3, 0).m_food.enabled);
        Assert.False(Slot(4, 0).m_food.enabled);
    }

    [Fact]
    public void DurabilityBarHiddenWhenFullPartWhenWornFullRedWhenBroken()
    {
        using var game = Start();
        game.Run("look Pantry", "key F");
        // Full durability hides the bar. Half durability draws half of m_width in the bar's
        // original colour, and zero draws the full width in red.
        Assert.False(Slot(0, 1).m_durability.gameObject.activeSelf);
        GuiBar worn = Slot(1, 1).m_durability, broken = Slot(2, 1).m_durability;
        Assert.True(worn.gameObject.activeSelf);
        Assert.Equal(worn.m_width / 2, worn.m_bar.rect.width, 1);
        Assert.Equal(worn.m_originalColor, worn.m_barImage.color);
        Assert.Equal(broken.m_width, broken.m_bar.rect.width, 1);
        Assert.Equal(Color.red, broken.m_barImage.color);
    }

    [Fact]
    public void CanPreviewRefusesOthersPrivateAndWardedContainersAndInvalidOnes()
    {
        using var game = Start();
        var c = game.Session.World.Containers;
        // Null, another player's private chest and a warded chest are refused. My own private
        // chest and the one near the ward are allowed.
        Assert.False(ContainerPreview.CanPreview(null));
        Assert.False(ContainerPreview.CanPreview(c["Locked"]));
        Assert.False(ContainerPreview.CanPreview(c["Warded"]));
        Assert.True(ContainerPreview.CanPreview(c["Mine"]));
        Assert.True(ContainerPreview.CanPreview(c["Near"]));
        // Deactivating the Chest's object makes it invalid for preview.
        c["Chest"].gameObject.SetActive(false);
        Assert.False(ContainerPreview.CanPreview(c["Chest"]));
    }
}
