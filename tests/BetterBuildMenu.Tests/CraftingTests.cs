/*
 * Drives a scripted game through the crafting panel and checks how recipes are grouped under
 * titled sections, narrowed by filter tabs, favourited by right-click and rebuilt when settings
 * change. Each test starts its own game with TestGame.Start, on the default world or on the
 * extended World below, sends commands through game.Run and compares comma-joined strings read
 * back from the live UI. List and Tabs sort elements by on-screen position rather than by
 * hierarchy order, so every expectation reads as a player would see the panel. The constructor
 * resets a static field of CraftTabs by reflection so that no test inherits another's chosen
 * filter.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ItemDrop.ItemData;

namespace BetterBuildMenu.Tests;

public class CraftingTests
{
    /// <summary>
    /// The cauldron's complete list on the default world with no favourites, a heading per food
    /// section followed by its dishes; several tests compare against it to prove nothing extra is
    /// left over.
    /// </summary>
    private const string Cauldron = "#Health,Sausages,Cooked meat,#Stamina,Queens jam,#Eitr,Blue mushroom soup,#Balanced,Hearty stew,#Other,Poison resistance mead";
    /// <summary>
    /// The workbench's complete list with item sections on and no filter: item-type headings in
    /// display order, each followed by its recipes.
    /// </summary>
    private const string Workbench = "#Axes,Stone axe,#Clubs,Club,#Knives,Flint knife,#Bows,Crude bow,#Arrows,Wood arrow x20,#Shields,Wood shield,#Helmets,Leather helmet,"
        + "#Chest armor,Leather tunic,#Leg armor,Leather pants,#Capes,Deer hide cape,#Tools,Hammer,Hoe,#Torches,Torch";

    // The default world and: dishes at the cauldron, a rack whose only food is upgrade-only, a smith without armour.
    private static readonly string World = TestGame.DefaultWorld + @"
item Soup Soup Consumable food=10 stamina=9.5
item Pie Pie Consumable food=20 stamina=20.4 eitr=19.6
item Honey Honey Consumable stamina=60
item Feast Feast Misc append=Honey
station rack Rack
station smith Smith
recipe Soup station=piece_cauldron
recipe Pie station=piece_cauldron
recipe Feast station=piece_cauldron
recipe Club station=rack
recipe Sausages station=rack upgradeonly
recipe Club station=smith
recipe Hammer station=smith";

    // The crafting list as shown, top to bottom; headings start with #.
    private static string List() => string.Join(",", InventoryGui.instance.m_recipeListRoot.Cast<Transform>()
        .Where(t => t.gameObject.activeSelf).OrderByDescending(t => ((RectTransform)t).anchoredPosition.y)
        .Select(t => t.Find("name") is { } n ? Label(n) : "#" + Label(t.Find("Name"))));

    // The shown tabs left to right; * marks the one that can't be clicked.
    private static string Tabs() => string.Join(",", InventoryGui.instance.m_tabCraft.transform.parent.Cast<Transform>()
        .Where(t => t.GetComponent<Button>() is { } b && b.gameObject.activeSelf && t.localScale.x > 0)
        .OrderBy(t => t.position.x).Select(t => Label(t.Find("Text")) + (t.GetComponent<Button>().interactable ? "" : "*")));

    /// <summary>
    /// GetComponent returns null for a row or tab that has no TMP_Text, so reading .text throws and
    /// the test fails instead of comparing an empty label.
    /// </summary>
    private static string Label(Transform t) => t.GetComponent<TMP_Text>().text;

    // The chosen filter is kept for the process, as in the game; each game here starts without one.
    public CraftingTests() => typeof(CraftTabs).GetField("_selected", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

    /// <summary>
    /// Opening the cauldron alone must give exactly the Cauldron list.
    /// </summary>
    [Fact]
    public void CauldronListsDishesUnderTheirStrongestStatHighestFirst()
    {
        using var game = TestGame.Start();
        game.Run("craft piece_cauldron");
        Assert.Equal(Cauldron, List());
    }

    [Fact]
    public void WorkbenchListsRecipesByItemTypeOnTheCraftTabOnly()
    {
        using var game = TestGame.Start();
        game.Run("craft piece_workbench");
        Assert.Equal(Workbench, List());
        // The Upgrade tab lists only items the player carries and shows no headings at all.
        game.Run("click Upgrade");
        Assert.Equal("Hammer,Club,Hoe", List());
        // Switching to the forge must then list only Bronze sword, again without any heading.
        game.Run("craft piece_forge");
        Assert.Equal("Bronze sword", List());
    }

    [Fact]
    public void RightClickFavouritesARecipeAtTheTopAndAgainUnfavouritesIt()
    {
        using var game = TestGame.Start();
        game.Run("craft piece_cauldron");
        // Game.Run returns the console output, which is how the top-left favourite message is
        // checked; the shown icon is the dish's sprite, named Stew.
        Assert.Contains("[TopLeft] Favourited Hearty stew", game.Run("rightclick Hearty stew"));
        Assert.Equal("Stew", MessageHud.instance.m_messageIcon.sprite.name);
        Assert.StartsWith("#Favourites,Hearty stew,#Health,", List());
        // The stored value is Stew, not the displayed name Hearty stew, so what is saved differs
        // from the row label.
        Assert.Equal("Stew", game.Player.m_customData["BetterBuildMenu.FoodFavourites"]);
        Assert.Contains("[TopLeft] Unfavourited Hearty stew", game.Run("rightclick Hearty stew"));
        // A second right-click removes the favourite, and with none left the Favourites heading
        // goes too, restoring the exact Cauldron list.
        Assert.Equal(Cauldron, List());
    }

    [Fact]
    public void FilterTabsListOnlyTheirKindAndGamepadCyclesThem()
    {
        using var game = TestGame.Start();
        game.Run("craft piece_workbench");
        // All is the selected tab, so it is not interactable and is marked *; with every recipe
        // shown the list root is taller than its base size.
        Assert.Equal("All*,Weapons,Armour,Misc,Upgrade", Tabs());
        Assert.True(InventoryGui.instance.m_recipeListRoot.rect.height > InventoryGui.instance.m_recipeListBaseSize);

        // Clicking Armour twice leaves it selected rather than toggling back to All.
        game.Run("click Armour", "click Armour");
        Assert.Equal("All,Weapons,Armour*,Misc,Upgrade", Tabs());
        Assert.Equal("#Shields,Wood shield,#Helmets,Leather helmet,#Chest armor,Leather tunic,#Leg armor,Leather pants,#Capes,Deer hide cape", List());
        // Filtering lays the rows out again: the first row sits one row spacing below the top and
        // the root shrinks back to its base size.
        Assert.Equal(-InventoryGui.instance.m_recipeListSpace, ((RectTransform)InventoryGui.instance.m_availableRecipes[0].InterfaceElement.transform).anchoredPosition.y);
        Assert.Equal(InventoryGui.instance.m_recipeListBaseSize, InventoryGui.instance.m_recipeListRoot.rect.height);

        // Upgrade lists what the player carries, unfiltered; a filter tab goes back to crafting.
        game.Run("click Upgrade");
        Assert.EndsWith("Upgrade*", Tabs());
        Assert.Equal("Hammer,Club,Hoe", List());
        game.Run("click Misc");
        Assert.EndsWith("Misc*,Upgrade", Tabs());
        // Misc covers both the Tools and the Torches sections.
        Assert.Equal("#Tools,Hammer,Hoe,#Torches,Torch", List());

        // From Misc, DPadRight wraps round to All, skipping Upgrade; two DPadLeft presses then go
        // All to Misc to Armour, so the D-pad cycles only the filter tabs.
        game.Run("gamepad on", "button JoyDPadRight");
        Assert.Equal("All*,Weapons,Armour,Misc,Upgrade", Tabs());
        game.Run("button JoyDPadLeft", "button JoyDPadLeft");
        Assert.Equal("All,Weapons,Armour*,Misc,Upgrade", Tabs());

        // Forge and cauldron get only the plain Craft and Upgrade tabs, with Craft selected.
        foreach (string station in new[] { "piece_forge", "piece_cauldron" })
        {
            game.Run("craft " + station);
            Assert.Equal("Craft*,Upgrade", Tabs());
        }
    }

    [Fact]
    public void ChangedSettingsRebuildTheOpenPanel()
    {
        using var game = TestGame.Start();
        // Each set command changes a setting while the workbench panel is open, and the assertions
        // right after show the panel rebuilt without reopening it.
        game.Run("craft piece_workbench", "set Crafting ItemTabs false");
        Assert.Equal("Craft*,Upgrade", Tabs());
        game.Run("set Crafting ItemSections false");
        // With item sections off the list has no headings at all.
        Assert.DoesNotContain("#", List());
        game.Run("set Crafting ItemTabs true", "set Crafting ItemSections true");
        Assert.Equal("All*,Weapons,Armour,Misc,Upgrade", Tabs());
        // Turning both settings back on restores the exact tabs and list of a freshly opened
        // workbench.
        Assert.Equal(Workbench, List());
        // Food sections are a separate setting from item sections, switched off here for the
        // cauldron.
        game.Run("craft piece_cauldron", "set Crafting FoodSections false");
        Assert.DoesNotContain("#", List());
    }

    [Fact]
    public void FoodSectionOfADish()
    {
        using var game = TestGame.Start(World);
        // Soup's stamina is exactly 0.5 under its health: Health. Pie's three stats lie within 0.5: Balanced.
        // The feast is no food itself but sorts as its appended honey. The mead has no stats: Other.
        game.Run("craft piece_cauldron");
        // Honey has no recipe and so is not listed; it only decides the feast's section, putting
        // the feast under Stamina.
        Assert.Equal("#Health,Sausages,Cooked meat,Soup,#Stamina,Feast,Queens jam,#Eitr,Blue mushroom soup,#Balanced,Hearty stew,Pie,#Other,Poison resistance mead", List());
        // Upgrade-only sausages are listed but leave the rack an item station.
        game.Run("craft rack");
        Assert.Equal("#Clubs,Club,#Consumables,Sausages", List());
    }

    [Fact]
    public void ItemSectionOfEachTypeAndSkill()
    {
        // Builds a bare SharedData with only type, skill, animation and ammo type set and asks
        // CraftSections for its heading; skill defaults to None (0) and animation to OneHanded.
        static string S(ItemType type, Skills.SkillType skill = 0, AnimationState anim = AnimationState.OneHanded, string ammo = "") =>
            CraftSections.ItemSectionTitle(new SharedData { m_itemType = type, m_skillType = skill, m_animationState = anim, m_ammoType = ammo });
        var weapon = ItemType.OneHandedWeapon;
        // Titles pair with the inputs by position: a sword with the Knives animation gives Misc, a
        // left-hand two-hander with Axes gives Axes, Unarmed gives Fists, no skill gives
        // Throwables for a one-handed weapon but Tools for a two-handed one, pickaxes, woodcutting
        // and farming give Tools, and Blocking gives Other.
        Assert.Equal(new[] { "Swords", "Swords", "Misc", "Axes", "Clubs", "Knives", "Spears", "Polearms", "Fists", "Bows", "Crossbows",
            "Elemental magic", "Blood magic", "Throwables", "Tools", "Tools", "Tools", "Tools", "Other" }, new[] {
            S(weapon, Skills.SkillType.Swords), S(ItemType.TwoHandedWeapon, Skills.SkillType.Swords, AnimationState.Greatsword),
            S(weapon, Skills.SkillType.Swords, AnimationState.Knives), S(ItemType.TwoHandedWeaponLeft, Skills.SkillType.Axes),
            S(weapon, Skills.SkillType.Clubs), S(weapon, Skills.SkillType.Knives), S(weapon, Skills.SkillType.Spears),
            S(ItemType.TwoHandedWeapon, Skills.SkillType.Polearms), S(weapon, Skills.SkillType.Unarmed), S(ItemType.Bow, Skills.SkillType.Bows),
            S(ItemType.Bow, Skills.SkillType.Crossbows), S(weapon, Skills.SkillType.ElementalMagic), S(weapon, Skills.SkillType.BloodMagic),
            S(weapon), S(ItemType.TwoHandedWeapon), S(weapon, Skills.SkillType.Pickaxes), S(weapon, Skills.SkillType.WoodCutting),
            S(weapon, Skills.SkillType.Farming), S(weapon, Skills.SkillType.Blocking) });
        // Ammo is split by its ammo type, $ammo_arrows giving Arrows and $ammo_bolts Bolts, while
        // ammo without a type and AmmoNonEquipable both give Ammo; Shoulder gives Capes and Trophy
        // falls to Other.
        Assert.Equal(new[] { "Arrows", "Bolts", "Ammo", "Ammo", "Shields", "Helmets", "Chest armor", "Leg armor", "Capes", "Utility", "Trinkets",
            "Tools", "Torches", "Consumables", "Materials", "Misc", "Other" }, new[] {
            S(ItemType.Ammo, ammo: "$ammo_arrows"), S(ItemType.Ammo, ammo: "$ammo_bolts"), S(ItemType.Ammo), S(ItemType.AmmoNonEquipable),
            S(ItemType.Shield), S(ItemType.Helmet), S(ItemType.Chest), S(ItemType.Legs), S(ItemType.Shoulder), S(ItemType.Utility),
            S(ItemType.Trinket), S(ItemType.Tool), S(ItemType.Torch), S(ItemType.Consumable), S(ItemType.Material), S(ItemType.Misc), S(ItemType.Trophy) });
    }

    [Fact]
    public void TabSetNeedsTwoKindsAndARememberedFilterWhoseKindIsGoneShowsAll()
    {
        using var game = TestGame.Start(World);
        // Armour is chosen at the workbench and then the smith opens; the smith has only a club
        // and a hammer, so there is no Armour tab and its panel shows All selected with everything
        // listed.
        game.Run("craft piece_workbench", "click Armour", "craft smith");
        Assert.Equal("All*,Weapons,Misc,Upgrade", Tabs());
        Assert.Equal("#Clubs,Club,#Tools,Hammer", List());
        game.Run("craft piece_workbench");
        // Back at the workbench Armour is selected again, so a filter that had no tab at the smith
        // is still remembered.
        Assert.Equal("All,Weapons,Armour*,Misc,Upgrade", Tabs());
        // The rack's upgrade-only sausages don't count: one kind, no tabs.
        game.Run("craft rack");
        Assert.Equal("Craft*,Upgrade", Tabs());
    }

    [Fact]
    public void FavouritesKeepTheOrderAddedAndTheLastRemovedClearsThem()
    {
        using var game = TestGame.Start();
        game.Run("craft piece_cauldron", "rightclick Hearty stew", "rightclick Blue mushroom soup", "rightclick Cooked meat");
        // Favourites keep the order they were added, not section order, and each one leaves its
        // own section: Health now holds only Sausages.
        Assert.StartsWith("#Favourites,Hearty stew,Blue mushroom soup,Cooked meat,#Health,Sausages,#Stamina", List());
        game.Run("rightclick Blue mushroom soup");
        Assert.StartsWith("#Favourites,Hearty stew,Cooked meat,#Health", List());
        game.Run("rightclick Hearty stew", "rightclick Cooked meat");
        Assert.Equal(Cauldron, List());
        // Removing the last favourite deletes the custom-data key instead of leaving an empty
        // value.
        Assert.False(game.Player.m_customData.ContainsKey("BetterBuildMenu.FoodFavourites"));
    }
}
