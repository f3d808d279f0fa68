/*
 * Binds the mod's settings, applies its Harmony patches and keeps the build menu, crafting panel
 * and HUD additions in step with those settings. Awake binds every ConfigEntry and subscribes
 * refresh handlers before patching. If a local player already exists at that point, it also
 * reapplies the in-world UI directly. Update runs three per-frame ensure/sync steps, and OnDestroy
 * unpatches and tears down what the helper classes built. The helpers below rewrite requirement
 * amounts as carried/needed, move a highlight through the visible piece buttons while keeping
 * keyboard focus on the search field, and add a clear button inside the search field.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BetterBuildMenu
{
[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Version = "0.2.0";
    public const string Guid = "betterbuildmenu";
    public const string Name = "BetterBuildMenu";

    /// <summary>
    /// Static so the helper classes can log; it is assigned at the start of Awake.
    /// </summary>
    internal static BepInEx.Logging.ManualLogSource Log;
    /// <summary>
    /// These entries are read by other classes. They are assigned only in Awake, so they are null
    /// before it runs.
    /// </summary>
    internal static ConfigEntry<bool> SearchEnabled;
    internal static ConfigEntry<bool> SearchDescriptions;
    internal static ConfigEntry<bool> ColumnEnabled;
    internal static ConfigEntry<float> ColumnWidth;
    internal static ConfigEntry<bool> DumpPieces;
    internal static ConfigEntry<Color> HighlightColor;
    internal static ConfigEntry<bool> FocusSearch;
    internal static ConfigEntry<bool> ShowCarried;
    internal static ConfigEntry<float> MenuExtraHeight;
    internal static ConfigEntry<bool> DetailsInMenu;
    internal static ConfigEntry<string> SectionTags;
    internal static ConfigEntry<string> SectionOrder;
    internal static ConfigEntry<bool> BuildableCategory;
    internal static ConfigEntry<bool> FoodSections;
    internal static ConfigEntry<bool> ItemSections;
    internal static ConfigEntry<bool> ItemTabs;
    internal static ConfigEntry<bool> PinsEnabled;
    internal static ConfigEntry<bool> StackShortcut;
    internal static ConfigEntry<Vector2> PinsOffset;
    internal static ConfigEntry<float> PinsScale;
    internal static ConfigEntry<bool> PreviewEnabled;
    internal static ConfigEntry<KeyCode> PreviewKey;
    internal static ConfigEntry<float> PreviewScale;

    /// <summary>
    /// Kept so OnDestroy can remove exactly the patches this instance applied.
    /// </summary>
    private Harmony _harmony;

    private void Awake()
    {
        Log = base.Logger;
        SearchEnabled      = Config.Bind("Search", "Enabled", true, "Widen the build menu search to match prefab names, descriptions, categories and synonyms.");
        SearchDescriptions = Config.Bind("Search", "MatchDescriptions", true, "Also match words in piece descriptions. Turn off if results feel too broad.");
        // The search index depends on whether descriptions are matched, so changing this setting
        // discards it.
        SearchDescriptions.SettingChanged += (_,_) => SearchIndex.Clear();
        ColumnEnabled = Config.Bind("Search", "ResultsColumn", true, "Widen the build menu with a column between the categories and the pieces, holding the search field and a list of the pieces: the whole category while the search is empty, the results once you type. With 2 or more characters typed, Up / Down move through the list; Enter or a click builds the selected piece. Off keeps the search field above the categories.");
        ColumnWidth = Config.Bind("Search", "ColumnWidth", 260f, "Width of the search column in UI units (the screen is 1080 tall). It's narrowed to keep the window on screen, and left out if that leaves less than 120.");
        // Hud.instance is null outside a world, and the null-conditional then passes null to
        // MenuSize.Apply.
        ColumnEnabled.SettingChanged += (_,_) => MenuSize.Apply(Hud.instance?.m_buildUi);
        ColumnWidth.SettingChanged += (_,_) => MenuSize.Apply(Hud.instance?.m_buildUi);
        HighlightColor = Config.Bind("Navigation", "HighlightColor", new Color(1f, .75f, .2f), "Border color around the build menu result that Enter picks.");
        HighlightColor.SettingChanged += (_,_) => Highlight.Destroy();
        FocusSearch = Config.Bind("Navigation", "FocusSearch", true, "Once you've clicked the search field or pressed F, keep the cursor in it until the build menu closes (keyboard and mouse only), e.g. after clicking a category. It isn't focused when the menu opens.");
        MenuExtraHeight = Config.Bind("Menu", "ExtraHeight", 200f, "How much taller to make the build menu, growing upwards (in UI units; the screen is 1080 tall). It's limited to the space above the menu; 0 keeps vanilla's size.");
        MenuExtraHeight.SettingChanged += (_,_) => MenuSize.Apply(Hud.instance?.m_buildUi);
        DetailsInMenu = Config.Bind("Menu", "DetailsInMenu", true, "Show the hovered or highlighted piece's name, description and materials inside the build menu, below the pieces, instead of at the bottom of the screen. The menu grows downwards to make room. While placing a piece they're at the bottom as usual.");
        DetailsInMenu.SettingChanged += (_,_) => MenuSize.Apply(Hud.instance?.m_buildUi);
        SectionTags = Config.Bind("Menu", "SectionTags", "Building, Floor, Wall, Roof, Architecture", "Build menu categories (By usage tab) whose pieces are split into sections by main material, each with a heading. Comma-separated: Misc, Crafting, Building, Floor, Wall, Roof, Architecture, Furniture, Lighting, Decor, Storage, Transport, Food, Meads, Feasts, Defense, Stacks, Stairs, Doors, Seasonal. Empty turns sections off.");
        SectionOrder = Config.Bind("Menu", "SectionOrder", "Wood, Stone, Black Marble, Ashwood, Grausten, Timberwood", "Materials whose sections come first, in this order, by display name or prefab name. Other sections follow in the order of their first piece in the menu.");
        SectionTags.SettingChanged += (_,_) => RefreshMenu();
        SectionOrder.SettingChanged += (_,_) => RefreshMenu();
        BuildableCategory = Config.Bind("Menu", "BuildableCategory", true, "Add a Buildable category above All, listing only the pieces you carry the materials for.");
        BuildableCategory.SettingChanged += (_,_) => Buildable.Ensure(Hud.instance?.m_buildUi);
        FoodSections = Config.Bind("Crafting", "FoodSections", true, "Split the cauldron's recipe list into Health, Stamina, Eitr and Balanced sections by each dish's highest stat, sorted highest first. Anything that isn't food goes under Other. Right-click a dish to move it to a Favourites section at the top.");
        ItemSections = Config.Bind("Crafting", "ItemSections", true, "Split other crafting stations' recipe lists (workbench, forge, black forge and so on) into sections by item type: weapons by skill (Swords, Axes, ...), ammo, armor by slot, tools and materials. Right-click a recipe to move it to a Favourites section at the top.");
        ItemTabs = Config.Bind("Crafting", "ItemTabs", true, "Rename the Craft tab at those stations All, and add Weapons, Armour and Misc tabs after it, each listing only its part of the recipes. Shown where the recipes fall in at least two of them.");
        FoodSections.SettingChanged += (_,_) => RefreshCrafting();
        ItemSections.SettingChanged += (_,_) => RefreshCrafting();
        ItemTabs.SettingChanged += (_,_) => RefreshCrafting();
        ShowCarried = Config.Bind("Requirements", "ShowCarried", true, "Show build requirements as carried/needed, e.g. 5/10 Wood.");
        PinsEnabled = Config.Bind("Pins", "Enabled", true, "Right-click a piece in the build menu to pin it to the HUD with its materials as carried/needed. Left-click a pin to build it, right-click it to unpin.");
        PinsOffset = Config.Bind("Pins", "Offset", new Vector2(0f, -20f), "Where the top-right corner of the pins sits, relative to the bottom-right corner of the minimap. Negative y moves them down.");
        PinsScale = Config.Bind("Pins", "Scale", 1f, "Largest size of the pins; 1 is the size of the build HUD's material slots. They shrink below it when needed to stay above the key hints in the bottom-right corner.");
        StackShortcut = Config.Bind("Stacks", "RightClickToPlace", true, "Right-click a material in your inventory to ready its stack piece for placing (e.g. a Wood Stack for wood) when you carry enough to build it. Equips a build tool that has it if needed.");
        PreviewEnabled = Config.Bind("Preview", "Enabled", true, "Point at a chest, cart, ship or tombstone you could open and press Preview.Key to show its contents just above its hover text, without opening it. While it's on, the preview follows whichever container you point at; press the key at a container again to turn it off. The key only does this while you point at a container, so F still uses your Forsaken power everywhere else.");
        PreviewKey = Config.Bind("Preview", "Key", KeyCode.F, "Key that turns the container preview on and off (keyboard only).");
        PreviewScale = Config.Bind("Preview", "Scale", .75f, "Size of the container preview; 1 is the size of the chest window's slots.");
        DumpPieces = Config.Bind("Debug", "DumpPieces", false, "Write every buildable piece to BetterBuildMenu.pieces.tsv in the config folder when you enter a world.");
        // The synonyms file sits in BepInEx's config folder, named after the plugin, for example
        // BetterBuildMenu.synonyms.txt.
        Synonyms.Init(System.IO.Path.Combine(Paths.ConfigPath, $"{Name}.synonyms.txt"));
        SearchIndex.Init();

        string assemblyName = typeof(Plugin).Assembly.GetName().Name;
        // If the assembly is named BetterBuildMenu, the id is "betterbuildmenu". Otherwise, for an
        // assembly called Foo, it is "betterbuildmenu.Foo". Differently named copies therefore get
        // distinct ids, and UnpatchSelf in one removes only its own patches.
        _harmony = new Harmony(assemblyName == Name ? Guid : $"{Guid}.{assemblyName}");
        _harmony.PatchAll(typeof(Plugin).Assembly);
        MissingNames.ApplyIfLoaded();
        Log.LogInfo($"{Name} {Version} loaded (harmony id {_harmony.Id})");

        // A local player only exists here when the plugin loads inside a world. In that case the
        // dump, pins, menu size, Buildable category and button state are applied at once.
        if (Player.m_localPlayer != null) { PieceDump.RunIfEnabled(); PinMarker.RefreshAll(); MenuSize.Apply(Hud.instance?.m_buildUi); Buildable.Ensure(Hud.instance?.m_buildUi); BuildUiPieceButtonUpdateRequirementsPatch.RefreshAll(); BuildUiCreateTagButtonFromPoolPatch.ResetAll(); }
    }

    /// <summary>
    /// Nothing happens while the inventory panel is hidden.
    /// </summary>
    private static void RefreshCrafting() { if (InventoryGui.IsVisible()) InventoryGui.instance.UpdateCraftingPanel(); }
    private static void RefreshMenu() { if (Hud.IsPieceSelectionVisible()) Hud.instance.m_buildUi.UpdatePieceButtons(); }

    /// <summary>
    /// Runs every frame, so each of these calls is expected to be cheap when nothing has changed.
    /// </summary>
    private void Update()
    {
        PinPanel.Ensure();
        MenuDetails.Sync();
        ContainerPreview.Ensure();
    }

    private void OnDestroy()
    {
        // Patches come off first, so no patched game code runs against UI objects while they are
        // being destroyed below.
        _harmony?.UnpatchSelf();
        PinPanel.Destroy();
        ContainerPreview.Destroy();
        Sections.Destroy();
        Buildable.Destroy();
        SearchClear.Destroy();
        SearchColumn.Destroy();
        MenuDetails.Destroy();
        ClickOutside.Destroy();
        CraftSections.Destroy();
        CraftTabs.Destroy();
        // Removing a handler that was never added is a no-op in C#, so this line is harmless
        // either way.
        Localization.OnLanguageChange -= SearchIndex.Clear;
        Highlight.Destroy();
        Synonyms.Dispose();
    }
}

internal static class RequirementAmounts
{
    /// <summary>
    /// Overwrites each requirement slot's amount text with carried/needed. For example, with 5 wood
    /// carried and 10 needed it shows "5/10". It does nothing when the setting is off, the piece is
    /// null or no local player exists.
    /// </summary>
    public static void Apply(Hud hud, Piece piece)
    {
        if (!Plugin.ShowCarried.Value || piece == null) return;
        var player = Player.m_localPlayer;
        if (player == null) return;
        var inventory = player.GetInventory();

        // Only as many slots as both arrays hold are filled. A piece with 5 resources and a HUD
        // with 4 slots fills 4.
        int n = Mathf.Min(piece.m_resources.Length, hud.m_requirementItems.Length);
        for (int i = 0; i < n; i++)
        {
            var req = piece.m_resources[i];
            if (req.m_resItem == null) continue;
            // This is the amount for level 0. Requirements that come out at zero or less keep
            // their vanilla text.
            int needed = req.GetAmount(0);
            if (needed <= 0) continue;
            // Slots without a res_amount TMP_Text child are skipped rather than failing.
            Transform amount = hud.m_requirementItems[i].transform.Find("res_amount");
            var text = amount?.GetComponent<TMP_Text>();
            if (text == null) continue;
            // The count matches by the item's shared name.
            int carried = inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name, -1);
            text.text = $"{carried}/{needed}";
            // Keep the longer carried/needed text on one line in the slot.
            text.textWrappingMode = TextWrappingModes.NoWrap;
        }
    }
}

// Moving the highlight between results.
internal static class ResultNavigation
{
    /// <summary>
    /// Both collections are reused between calls to avoid allocating on each keypress.
    /// </summary>
    private static readonly List<BuildUiPieceButton> Visible = new();
    private static readonly Vector3[] Corners = new Vector3[4];

    /// <summary>
    /// Highlight.Show decides the result, and Current may end up null, for instance when button is
    /// null. A remaining highlight is hovered, so its details show, and scrolled into view. When
    /// the highlight is cleared and vanilla still hovers the previously highlighted button, the
    /// hover is cleared too, so details don't linger for a piece that is no longer highlighted.
    /// </summary>
    public static void Select(BuildUi ui, BuildUiPieceButton button)
    {
        BuildUiPieceButton previous = Highlight.Current;
        Highlight.Show(button);
        if (Highlight.Current != null) { ui.OnHoverPiece(Highlight.Current); EnsureVisible(ui, Highlight.Current); }
        else if (previous != null && ui.m_currentHoveredPieceButton == previous) ui.OnHoverPiece(null);
        ReleaseUiSelection(ui);
    }
    // Select the button building `piece`, else the first on the page.
    public static void SelectPieceOrFirst(BuildUi ui, Piece piece)
    {
        var buttons = VisibleButtons(ui);
        if (buttons.Count == 0) { Select(ui, null); return; }
        // A null piece or one not on the page falls back to the first visible button.
        var button = buttons.Find(b => piece != null && b.Piece == piece) ?? buttons[0];
        Select(ui, button);
    }

    // Keep Unity's single keyboard-focus slot for our search boxes.
    public static void ReleaseUiSelection(BuildUi ui)
    {
        // A controller deliberately drives Unity's focus. Leave it alone, or we'd undo the gamepad's own highlight moves.
        if (ZInput.IsGamepadActive()) return;
        // EventSystem.current can be null. Unity's bool conversion then yields no selection and
        // nothing changes.
        var es = EventSystem.current;
        var selected = es ? es.currentSelectedGameObject : null;
        // Any other selected object, such as a category button just clicked, is deselected,
        // leaving the search field as the only thing Unity could hold selected.
        if (selected != null && selected != ui.m_searchField.gameObject)
            es.SetSelectedGameObject(null);
    }

    // Move the highlight by `delta`, stopping (with wrap = false) at the ends.
    public static void Step(BuildUi ui, int delta, bool wrap)
    {
        var buttons = VisibleButtons(ui);
        if (buttons.Count == 0) return;

        // IndexOf gives -1 when nothing on the page is highlighted. Forward steps then start at
        // the first button and backward steps at the last.
        int index = buttons.IndexOf(Highlight.Current);
        // C#'s % keeps the sign of the dividend, so Count is added before the second %. With 5
        // buttons, index 0 and delta -1: (-1 % 5 + 5) % 5 = 4, wrapping to the last button.
        // Without wrap, index 4 plus 1 clamps to 4.
        int target = index < 0
            ? (delta >= 0 ? 0 : buttons.Count - 1)
            : wrap ? ((index + delta) % buttons.Count + buttons.Count) % buttons.Count
                   : Mathf.Clamp(index + delta, 0, buttons.Count - 1);
        Select(ui, buttons[target]);
    }

    /// <summary>
    /// A highlight that is off the page, or missing, is reset to the first button. Otherwise the
    /// highlight moves to the neighbour Sections reports, and stays put when that neighbour is
    /// null.
    /// </summary>
    public static void Row(BuildUi ui, int direction)
    {
        var buttons = VisibleButtons(ui);
        if (buttons.Count == 0) return;

        var current = Highlight.Current;
        if (!buttons.Contains(current)) { Select(ui, buttons[0]); return; }

        var next = Sections.Neighbour(buttons, current, -direction, 0);
        if (next != null) Select(ui, next);
    }

    /// <summary>
    /// Returns active children carrying a BuildUiPieceButton, in sibling order. activeSelf checks
    /// only each child's own flag, not its parents'.
    /// </summary>
    public static List<BuildUiPieceButton> VisibleButtons(BuildUi ui)
    {
        Visible.Clear();
        foreach (Transform child in ui.m_pieceButtonsContainer)
        {
            if (!child.gameObject.activeSelf) continue;
            var button = child.GetComponent<BuildUiPieceButton>();
            if (button != null) Visible.Add(button);
        }
        return Visible; // Valid until the next call; callers read it, or copy it first.
    }

    // Vanilla scrolls with arrow navigation; do the same when the selection leaves the viewport.
    static void EnsureVisible(BuildUi ui, BuildUiPieceButton button)
    {
        var rect = ui.m_pieceScrollRect;
        if (rect == null || rect.viewport == null) return;

        // Layout may have changed this frame, for instance after the list was rebuilt. Forcing the
        // canvas update makes the corners read below current.
        Canvas.ForceUpdateCanvases();
        var viewport = rect.viewport;
        var buttonRect = button.GetComponent<RectTransform>();
        buttonRect.GetWorldCorners(Corners);

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. Index 0 gives the
        // bottom edge and index 1 the top edge, converted into the viewport's local space to
        // compare with its rect.
        float bottom = viewport.InverseTransformPoint(Corners[0]).y;
        float top = viewport.InverseTransformPoint(Corners[1]).y;
        var bounds = viewport.rect;
        // The list scrolls only when part of the button lies outside the viewport, so moving
        // within the visible area never jumps the scroll.
        if (top > bounds.yMax || bottom < bounds.yMin)
            BuildUi.FocusScrollingAt(buttonRect, rect);
    }
}

// An X button at the right edge of the search field, shown while there's text.
internal static class SearchClear
{
    /// <summary>
    /// Used to find a button left under the search field from an earlier instance.
    /// </summary>
    const string Name = "BetterBuildMenu_SearchClear";
    const float Size = 16f;
    const float Gap = 4f;
    static Image _image;

    /// <summary>
    /// Creates the button on first use, then shows it only while the field has text. If Create
    /// bails out because there is no text viewport, _image stays null and creation is retried on
    /// the next call.
    /// </summary>
    public static void Ensure(BuildUi ui)
    {
        if (_image == null) Create(ui);
        if (_image != null) _image.enabled = !string.IsNullOrEmpty(ui.m_searchField.text);
    }

    public static void Destroy()
    {
        if (_image == null) return;
        var ui = Hud.instance?.m_buildUi;
        var viewport = ui?.m_searchField.textViewport;
        // Returns the Size + Gap units that Create took from the viewport's right edge. This only
        // happens while the build UI is still reachable.
        if (viewport != null) viewport.offsetMax += new Vector2(Size + Gap, 0f);
        var go = _image.gameObject;
        // Object.Destroy takes effect at the end of the frame. Unparenting first keeps
        // transform.Find(Name) from seeing the dying object in the meantime.
        go.transform.SetParent(null);
        Object.Destroy(go);
        _image = null;
    }

    static void Create(BuildUi ui)
    {
        var field = ui.m_searchField;
        var viewport = field.textViewport;
        if (viewport == null) return;

        // A leftover button already made room in the viewport; replace it without shrinking the viewport again.
        var existing = field.transform.Find(Name);
        if (existing != null) { existing.SetParent(null); Object.Destroy(existing.gameObject); }
        else viewport.offsetMax -= new Vector2(Size + Gap, 0f);

        var go = new GameObject(Name, typeof(RectTransform));
        go.transform.SetParent(field.transform, false);
        var rt = (RectTransform)go.transform;
        // Pivot and anchors sit at the middle of the field's right edge, so the x position below
        // counts from that edge.
        rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(1f, 0.5f);
        rt.sizeDelta = new Vector2(Size, Size);
        // Adding Size + Gap to the already shrunk offset puts the icon's right edge where the
        // viewport's right edge was before shrinking. If the offset was -10, it becomes -30, and
        // -30 + 20 = -10. The y value is the midpoint of the viewport's vertical offsets.
        rt.anchoredPosition = new Vector2(viewport.offsetMax.x + Size + Gap, (viewport.offsetMin.y + viewport.offsetMax.y) / 2f);

        _image = go.AddComponent<Image>();
        _image.sprite = CloseIcon.Sprite;
        _image.color = Color.white;
        // Stays hidden until Ensure sees text in the field.
        _image.enabled = false;
        // The lambdas capture this local, so hover colours keep targeting this image even after
        // Destroy resets _image.
        var image = _image;

        var handler = go.AddComponent<UIInputHandler>();
        handler.m_onLeftClick = _ =>
        {
            field.text = "";
            // With a gamepad, focus is left alone, matching ReleaseUiSelection, which also stays
            // out of the controller's selection.
            if (!ZInput.IsGamepadActive()) field.ActivateInputField();
        };
        handler.m_onPointerEnter = _ => image.color = CloseIcon.HoverColor;
        handler.m_onPointerExit = _ => image.color = Color.white;
    }
}
}
