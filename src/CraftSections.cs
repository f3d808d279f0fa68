/*
 * Arranges the crafting panel's recipe rows under headed sections and lets the player right-click
 * a recipe to mark it as a favourite. Apply narrows the list to one craft tab when
 * CraftTabs.Update returns one. It then gives each row a section: favourites by their stored
 * position, food by its strongest stat, and everything else by item and skill type. The groups are
 * laid out in the order of the All array. Headings are child objects of the recipe list root,
 * recognised by name, so Apply reuses and hides them while Destroy removes them. Favourites are
 * kept as a comma-joined list in the local player's custom data, and toggling one asks the game to
 * rebuild the crafting panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace BetterBuildMenu
{
  // Groups the crafting list under headed sections: by the strongest food stat
  // when the list holds food, otherwise by the kind of item, with the player's
  // favourites always first.
  internal static class CraftSections
  {
    /// <summary>
    /// Headings are found again among the root's children only by this object name, so Apply, Hide
    /// and Destroy all rely on it; a recipe row with this name would be treated as a heading.
    /// </summary>
    private const string HeadingName = "BetterBuildMenu_CraftSection";
    /// <summary>
    /// Example: health 40, stamina 39.6 gives top 40 and a cutoff of 39.5, so two stats pass and
    /// the food is Balanced; with stamina 39.5 only health passes, since the test is strictly
    /// greater.
    /// </summary>
    private const float Tie = 0.5f;
    /// <summary>
    /// Custom data key whose value is prefab names joined by commas.
    /// </summary>
    private const string FavouritesKey = "BetterBuildMenu.FoodFavourites";
    private static readonly Color Plain = new Color(0.9f, 0.9f, 0.9f);
    private static readonly Section Favourites = new Section("Favourites", new Color(1f, 0.75f, 0.2f), CraftTab.Misc);
    private static readonly Section Health = new Section("$item_food_health", new Color(1f, 0.5f, 0.5f), CraftTab.Misc);
    private static readonly Section Stamina = new Section("$item_food_stamina", new Color(1f, 1f, 0.5f), CraftTab.Misc);
    private static readonly Section Eitr = new Section("$item_food_eitr", new Color(0.56f, 0.56f, 1f), CraftTab.Misc);
    private static readonly Section Balanced = new Section("Balanced", Color.white, CraftTab.Misc);
    /// <summary>
    /// NotFood and Other share the title "Other" but are separate objects, so grouping keeps them
    /// apart; NotFood only comes from FoodSection and Other only from the item switches.
    /// </summary>
    private static readonly Section NotFood = new Section("Other", new Color(0.8f, 0.8f, 0.8f), CraftTab.Misc);
    private static readonly Section Swords = new Section("Swords", Plain, CraftTab.Weapons);
    private static readonly Section Axes = new Section("Axes", Plain, CraftTab.Weapons);
    private static readonly Section Clubs = new Section("Clubs", Plain, CraftTab.Weapons);
    private static readonly Section Knives = new Section("Knives", Plain, CraftTab.Weapons);
    private static readonly Section Spears = new Section("Spears", Plain, CraftTab.Weapons);
    private static readonly Section Polearms = new Section("Polearms", Plain, CraftTab.Weapons);
    private static readonly Section Fists = new Section("Fists", Plain, CraftTab.Weapons);
    private static readonly Section Bows = new Section("Bows", Plain, CraftTab.Weapons);
    private static readonly Section Crossbows = new Section("Crossbows", Plain, CraftTab.Weapons);
    private static readonly Section ElementalMagic = new Section("Elemental magic", Plain, CraftTab.Weapons);
    private static readonly Section BloodMagic = new Section("Blood magic", Plain, CraftTab.Weapons);
    private static readonly Section Throwables = new Section("Throwables", Plain, CraftTab.Weapons);
    private static readonly Section Arrows = new Section("Arrows", Plain, CraftTab.Weapons);
    private static readonly Section Bolts = new Section("Bolts", Plain, CraftTab.Weapons);
    private static readonly Section Ammo = new Section("Ammo", Plain, CraftTab.Weapons);
    private static readonly Section Shields = new Section("Shields", Plain, CraftTab.Armour);
    private static readonly Section Helmets = new Section("Helmets", Plain, CraftTab.Armour);
    private static readonly Section Chest = new Section("Chest armor", Plain, CraftTab.Armour);
    private static readonly Section Legs = new Section("Leg armor", Plain, CraftTab.Armour);
    private static readonly Section Capes = new Section("Capes", Plain, CraftTab.Armour);
    private static readonly Section Utility = new Section("Utility", Plain, CraftTab.Armour);
    private static readonly Section Trinkets = new Section("Trinkets", Plain, CraftTab.Armour);
    private static readonly Section Tools = new Section("Tools", Plain, CraftTab.Misc);
    private static readonly Section Torches = new Section("Torches", Plain, CraftTab.Misc);
    private static readonly Section Consumables = new Section("Consumables", Plain, CraftTab.Misc);
    private static readonly Section Materials = new Section("Materials", Plain, CraftTab.Misc);
    private static readonly Section Misc = new Section("Misc", Plain, CraftTab.Misc);
    private static readonly Section Other = new Section("Other", Plain, CraftTab.Misc);

    /// <summary>
    /// A section's index here becomes its Order, which fixes where its group appears; a section
    /// left out of this array keeps Order 0 and sorts level with Favourites.
    /// </summary>
    private static readonly Section[] All = { Favourites, Health, Stamina, Eitr, Balanced, NotFood, Swords, Axes, Clubs,
      Knives, Spears, Polearms, Fists, Bows, Crossbows, ElementalMagic, BloodMagic, Throwables, Arrows, Bolts, Ammo,
      Shields, Helmets, Chest, Legs, Capes, Utility, Trinkets, Tools, Torches, Consumables, Materials, Misc, Other };

    // A section heading and the craft tab its items belong to.
    private sealed class Section
    {
      public readonly string Title;
      public readonly Color Color;
      public readonly CraftTab Tab;
      /// <summary>
      /// The only mutable field; the static constructor fills it from the All array.
      /// </summary>
      public int Order;
      public Section(string title, Color color, CraftTab tab = CraftTab.Misc)
      {
        Title = title; Color = color; Tab = tab;
      }
    }

    /// <summary>
    /// Static field initializers run before this body, so All and every section already exist here.
    /// </summary>
    static CraftSections() { for (int i = 0; i < All.Length; ++i) { All[i].Order = i; } }

    public static void Apply(InventoryGui gui, List<Recipe> available)
    {
      List<InventoryGui.RecipeDataPair> elements = gui.m_availableRecipes;
      RectTransform root = gui.m_recipeListRoot;
      // Upgrade-only recipes are dropped only from this copy, which decides food mode and the tab
      // set; they stay in the panel's own list and still get sections.
      List<Recipe> kept = available.Where(recipe => !recipe.m_noCraftOnlyUpgrade).ToList();
      // One recipe with food stats is enough to switch the whole list to food sections; every
      // non-favourite recipe without food stats then lands in NotFood.
      bool food = Plugin.FoodSections.Value && kept.Any(recipe => FoodSection(recipe).Section != NotFood);
      // Tabs are gathered only outside food mode and while the Craft tab button is active;
      // otherwise an empty set goes to CraftTabs.Update.
      HashSet<CraftTab> present = !food && gui.m_tabCraft.gameObject.activeSelf ? kept.Select(Tab).ToHashSet() : new HashSet<CraftTab>();
      CraftTab? tabs = CraftTabs.Update(gui, present);
      // The panel lists every recipe; keep only those of the Craft tab showing.
      if (tabs.HasValue) { Keep(gui, tabs.Value); }
      // With nothing to show, or with both section options off outside food mode, headings are
      // hidden and the rows keep the positions Keep gave them, without right-click handlers.
      if (!(gui.InCraftTab() && elements.Count > 0) || (!food && !Plugin.ItemSections.Value))
      {
        Hide(root);
        return;
      }
      List<string> favourites = FavouriteNames(Player.m_localPlayer);
      // Sections in their fixed order; within each, the highest key first and
      // the game's own order otherwise.
      List<(Section section, List<InventoryGui.RecipeDataPair> pairs)> groups = elements
        .Select((pair, index) => {
          // A favourite's key is its negated position in the stored list, so the earliest one
          // sorts highest: positions 0 and 2 give keys 0 and -2.
          int favourite = favourites.IndexOf(pair.Recipe.m_item.gameObject.name);
          (Section Section, float Key) classified = favourite >= 0 ? (Favourites, -favourite) : food ? FoodSection(pair.Recipe) : (ItemSection(pair.Recipe.m_item.m_itemData.m_shared), 0f);
          return (pair, index, classified);
        })
        .GroupBy(x => x.classified.Section).OrderBy(g => g.Key.Order)
        .Select(g => (g.Key, g.OrderByDescending(x => x.classified.Key).ThenBy(x => x.index).Select(x => x.pair).ToList())).ToList();
      // A single item section needs no headings.
      if (!food && groups.Count < 2)
      {
        Hide(root);
        foreach (InventoryGui.RecipeDataPair pair in elements)
        {
          AddRightClick(gui, pair.InterfaceElement, pair.Recipe);
        }
        return;
      }
      // Taken before the list is cleared; the template row supplies a heading's size, anchors, x
      // position and font.
      RectTransform template = (RectTransform)elements[0].InterfaceElement.transform;
      float space = gui.m_recipeListSpace;
      // Existing headings are reused in child order, and used counts how many are taken.
      List<Transform> headings = root.Cast<Transform>().Where(t => t.name == HeadingName).ToList();
      int used = 0, row = 0;
      // The panel's list is refilled in display order so that it matches the rows on screen.
      elements.Clear();
      foreach ((Section section, List<InventoryGui.RecipeDataPair> pairs) in groups)
      {
        // A new heading is created only when every existing one is in use; its text style comes
        // from the template's "name" child.
        Transform heading = used < headings.Count ? headings[used] : Heading.Create(HeadingName, root, template.rect.height, template.Find("name").GetComponent<TMP_Text>(), 18f);
        // Each heading takes its own row, and row numbers run on across sections: sections of 3
        // and 2 recipes use rows 0–3 and 4–6, ending with row at 7.
        ++used; Place(heading, template, row++, space);
        heading.gameObject.SetActive(true);
        Heading.Set(heading, Localization.instance.Localize(section.Title), null, section.Color);
        foreach (InventoryGui.RecipeDataPair pair in pairs)
        {
          elements.Add(pair);
          AddRightClick(gui, pair.InterfaceElement, pair.Recipe);
          RectTransform element = (RectTransform)pair.InterfaceElement.transform;
          element.anchoredPosition = new Vector2(element.anchoredPosition.x, -row++ * space);
        }
      }
      // Headings left over from a longer earlier layout are hidden, not destroyed, so later calls
      // can reuse them.
      for (int i = used; i < headings.Count; i++) { headings[i].gameObject.SetActive(false); }
      // The list is never shorter than the base size; otherwise it is rows times the row spacing.
      root.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(gui.m_recipeListBaseSize, row * space));
    }

    public static void Destroy()
    {
      // No inventory GUI means there are no headings to remove.
      RectTransform root = InventoryGui.instance?.m_recipeListRoot;
      if (root == null) { return; }
      // Unity's Object.Destroy takes effect at the end of the frame, so the children being
      // iterated stay in place during this loop.
      foreach (Transform t in root) { if (t.name == HeadingName) { UnityEngine.Object.Destroy(t.gameObject); } }
    }

    public static string ItemSectionTitle(ItemDrop.ItemData.SharedData shared) => ItemSection(shared).Title;

    // The craft tab each recipe fits.
    private static CraftTab Tab(Recipe recipe) => ItemSection(recipe.m_item.m_itemData.m_shared).Tab;

    // Destroys every recipe outside the given tab and moves the rest up.
    private static void Keep(InventoryGui gui, CraftTab tab)
    {
      List<InventoryGui.RecipeDataPair> elements = gui.m_availableRecipes;
      // The loop runs backwards so that RemoveAt does not shift entries that have not been checked
      // yet.
      for (int i = elements.Count - 1; i >= 0; i--)
      {
        if (Tab(elements[i].Recipe) != tab)
        {
          UnityEngine.Object.Destroy(elements[i].InterfaceElement);
          elements.RemoveAt(i);
        }
      }
      if (elements.Count > 0)
      {
        float space = gui.m_recipeListSpace;
        for (int i = 0; i < elements.Count; i++)
        {
          RectTransform element = (RectTransform)elements[i].InterfaceElement.transform;
          // Survivors are packed from row 0 with no gaps, one spacing apart.
          element.anchoredPosition = new Vector2(element.anchoredPosition.x, -i * space);
        }
      }
      gui.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(gui.m_recipeListBaseSize, elements.Count * gui.m_recipeListSpace));
    }

    // Right click toggles the recipe as a favourite.
    private static void AddRightClick(InventoryGui gui, GameObject element, Recipe recipe)
    {
      // A row that already has an input handler gets no new one, so repeated layouts never stack
      // handlers on the same row.
      if (element.GetComponent<UIInputHandler>() != null) { return; }
      UIInputHandler input = element.AddComponent<UIInputHandler>();
      input.m_onLeftClick = _ => { };
      // The closure captures this recipe, so each row toggles only its own item.
      input.m_onRightClick = _ => ToggleFavourite(gui, recipe);
    }

    /// <summary>
    /// Empty names are dropped, so a stored empty string or stray commas yield no favourites; no
    /// player gives an empty list.
    /// </summary>
    private static List<string> FavouriteNames(Player player) =>
      player != null && player.m_customData.TryGetValue(FavouritesKey, out string names)
        ? names.Split(',').Where(name => name.Length > 0).ToList() : new List<string>();

    // The list lives in the player's custom data, so it is per character.
    private static void ToggleFavourite(InventoryGui gui, Recipe recipe)
    {
      Player player = Player.m_localPlayer;
      if (player == null || recipe?.m_item == null) { return; }
      List<string> names = FavouriteNames(player);
      string prefab = recipe.m_item.gameObject.name;
      // Remove returns true when the name was present, so one call both tests and un-favourites;
      // otherwise the name is appended to the end and becomes the lowest-ranked favourite.
      bool adding = !names.Remove(prefab);
      if (adding) { names.Add(prefab); }
      // An emptied list removes the key instead of storing an empty string.
      if (names.Count == 0) { player.m_customData.Remove(FavouritesKey); }
      else { player.m_customData[FavouritesKey] = string.Join(",", names); }
      ItemDrop.ItemData item = recipe.m_item.m_itemData;
      string name = Localization.instance.Localize(item.m_shared.m_name);
      player.Message(MessageHud.MessageType.TopLeft, adding ? "Favourited " + name : "Unfavourited " + name, 0, item.GetIcon());
      // The panel is rebuilt so the new favourite order takes effect.
      gui.UpdateCraftingPanel(false);
    }

    private static void Hide(Transform root) { foreach (Transform t in root) { if (t.name == HeadingName) { t.gameObject.SetActive(false); } } }
    /// <summary>
    /// A heading copies the template's anchors, pivot, size and x position, and moves down one row
    /// spacing per row.
    /// </summary>
    private static void Place(Transform heading, RectTransform template, int row, float space) { var rect = (RectTransform)heading; rect.anchorMin = template.anchorMin; rect.anchorMax = template.anchorMax; rect.pivot = template.pivot; rect.sizeDelta = template.sizeDelta; rect.anchoredPosition = new Vector2(template.anchoredPosition.x, -row * space); }

    /// <summary>
    /// Weapon-type items are further divided by skill, ammo by ammo type, and item types that are
    /// not listed fall to Other.
    /// </summary>
    private static Section ItemSection(ItemDrop.ItemData.SharedData shared) => shared.m_itemType switch
    {
      ItemDrop.ItemData.ItemType.OneHandedWeapon or ItemDrop.ItemData.ItemType.TwoHandedWeapon or ItemDrop.ItemData.ItemType.Bow or ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft => WeaponSection(shared),
      ItemDrop.ItemData.ItemType.Ammo or ItemDrop.ItemData.ItemType.AmmoNonEquipable => shared.m_ammoType == "$ammo_arrows" ? Arrows : shared.m_ammoType == "$ammo_bolts" ? Bolts : Ammo,
      ItemDrop.ItemData.ItemType.Shield => Shields, ItemDrop.ItemData.ItemType.Helmet => Helmets, ItemDrop.ItemData.ItemType.Chest => Chest, ItemDrop.ItemData.ItemType.Legs => Legs, ItemDrop.ItemData.ItemType.Shoulder => Capes, ItemDrop.ItemData.ItemType.Utility => Utility, ItemDrop.ItemData.ItemType.Trinket => Trinkets, ItemDrop.ItemData.ItemType.Tool => Tools, ItemDrop.ItemData.ItemType.Torch => Torches, ItemDrop.ItemData.ItemType.Consumable => Consumables, ItemDrop.ItemData.ItemType.Material => Materials, ItemDrop.ItemData.ItemType.Misc => Misc, _ => Other
    };

    /// <summary>
    /// Sword-skill items count as Swords only with one-handed or greatsword animations; others go
    /// to Misc. Skill None splits two-handed items into Tools and the rest into Throwables.
    /// </summary>
    private static Section WeaponSection(ItemDrop.ItemData.SharedData shared) => shared.m_skillType switch
    {
      Skills.SkillType.Swords => shared.m_animationState is ItemDrop.ItemData.AnimationState.OneHanded or ItemDrop.ItemData.AnimationState.Greatsword ? Swords : Misc,
      Skills.SkillType.Axes => Axes, Skills.SkillType.Clubs => Clubs, Skills.SkillType.Knives => Knives, Skills.SkillType.Spears => Spears, Skills.SkillType.Polearms => Polearms, Skills.SkillType.Unarmed => Fists,
      Skills.SkillType.Bows => Bows, Skills.SkillType.Crossbows => Crossbows, Skills.SkillType.ElementalMagic => ElementalMagic, Skills.SkillType.BloodMagic => BloodMagic,
      Skills.SkillType.Pickaxes or Skills.SkillType.WoodCutting or Skills.SkillType.Farming => Tools,
      Skills.SkillType.None => shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon ? Tools : Throwables, _ => Other
    };

    // The food section by the strongest stat; stats within Tie of the best
    // count as equal, and more than one such stat makes the food balanced.
    private static (Section Section, float Key) FoodSection(Recipe recipe)
    {
      ItemDrop.ItemData.SharedData? stats = FoodStats(recipe.m_item.m_itemData.m_shared);
      if (stats == null) { return (NotFood, 0f); }
      // The order health, stamina, eitr matches the Health, Stamina, Eitr array used below.
      float[] values = { stats.m_food, stats.m_foodStamina, stats.m_foodEitr };
      float top = values.Max();
      if (top <= 0f) { return (NotFood, 0f); }
      if (values.Count(stat => stat > top - Tie) > 1) { return (Balanced, top); }
      // Only one stat passes the cutoff here, so FindIndex picks it: 20, 60, 0 gives Stamina with
      // key 60.
      return (new[] { Health, Stamina, Eitr }[Array.FindIndex(values, stat => stat > top - Tie)], top);
    }

    // The appended item's stats first, then the item's own if it is a consumable.
    private static ItemDrop.ItemData.SharedData? FoodStats(ItemDrop.ItemData.SharedData shared)
    {
      // An appended item with food stats wins even when the recipe's own item is not a consumable.
      ItemDrop.ItemData.SharedData? upgrade = shared.m_appendToolTip?.m_itemData.m_shared;
      if (upgrade != null && HasFood(upgrade)) { return upgrade; }
      return shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && HasFood(shared) ? shared : null;
    }

    /// <summary>
    /// Any positive stat counts, so an item with just eitr is still food.
    /// </summary>
    private static bool HasFood(ItemDrop.ItemData.SharedData shared) => shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f;
  }
}
