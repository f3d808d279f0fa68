// Stand-in for the game's UI scene: builds the root canvas, the event system, the HUD, the build menu, the inventory window and the other panels.
using System.Collections.Generic;
using GUIFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using A = TMPro.TextAlignmentOptions;

/// <summary>
/// Builds the game's whole UI in code under one screen-space overlay canvas sized 1920 x 1080.
/// Build first creates the canvas, an event system and an inactive Templates holder, then calls one
/// builder per panel, and finally moves the holder to the end of the canvas's children. Each
/// builder assembles RectTransforms through the small layout and widget helpers, adds the game
/// component that runs that panel, and points that component's fields at the objects just made; the
/// minimap, HUD, key hints, inventory, text viewer, message HUD and menu components are also stored
/// in their static instance fields. Elements that are later copied, such as hotkey slots, tag and
/// piece buttons, favourite rows, inventory slots and recipe rows, are built under the inactive
/// holder and handed to the components as prefabs. BuildUi and InventoryGui get Init only after all
/// their fields are set, and only then are their roots hidden. Placeholder sprites are cached by
/// name in a static dictionary, which ResetStatics empties.
/// </summary>
public static class GameUi
{
    private static readonly Dictionary<string, Sprite> s_placeholders = new Dictionary<string, Sprite>();
    private static readonly Color Panel = C(0.1f, 0.09f, 0.07f, 0.92f), Well = C(0, 0, 0, 0.35f), Grey = C(0.6f, 0.6f, 0.6f),
        Slot = C(0.2f, 0.2f, 0.2f, 0.8f);
    internal static readonly Color ButtonColor = C(0.25f, 0.22f, 0.18f, 0.9f);

    // A blank sprite named after what it stands for (missing art).
    public static Sprite Placeholder(string name)
    {
        if (s_placeholders.TryGetValue(name, out var sprite)) return sprite;
        sprite = Sprite.Create(new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = name }, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return s_placeholders[name] = sprite;
    }

    public static void ResetStatics() => s_placeholders.Clear();

    // The whole UI on a 1920 x 1080 overlay canvas. Panels that open later start hidden.
    public static void Build()
    {
        var root = new GameObject("GUI", typeof(RectTransform));
        root.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        root.AddComponent<GraphicRaycaster>();
        var canvas = (RectTransform)root.transform;
        canvas.sizeDelta = new Vector2(1920, 1080);

        var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
        if (EventSystem.current == null) EventSystem.current = eventSystem;

        var templates = new GameObject("Templates", typeof(RectTransform)).transform;
        templates.SetParent(canvas, false);
        templates.gameObject.SetActive(false);

        BuildMinimap(canvas);
        BuildHud(canvas, templates);
        BuildInventoryGui(canvas, templates);
        BuildTextViewer(canvas);
        BuildMessageHud(canvas);
        BuildMenu(canvas);
        templates.SetAsLastSibling();
    }

    private static RectTransform Rect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 position, Vector2 size)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.pivot = pivot;
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
        return rect;
    }

    private static RectTransform At(string name, Transform parent, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size)
        => Rect(name, parent, anchor, anchor, pivot, position, size);

    // Anchor and pivot at the same point.
    private static RectTransform At(string name, Transform parent, Vector2 anchor, Vector2 position, Vector2 size) => At(name, parent, anchor, anchor, position, size);

    // Anchored at the top left, pivot in the middle (templates and layout children).
    private static RectTransform Item(string name, Transform parent, Vector2 size) => At(name, parent, V(0, 1), V(0.5f, 0.5f), Vector2.zero, size);

    private static RectTransform Stretch(string name, Transform parent, Vector2 offsetMin = default, Vector2 offsetMax = default)
    {
        var rect = Rect(name, parent, Vector2.zero, Vector2.one, V(0.5f, 0.5f), Vector2.zero, Vector2.zero);
        rect.offsetMin = offsetMin;
        rect.offsetMax = offsetMax;
        return rect;
    }

    private static Vector2 V(float x, float y) => new Vector2(x, y);
    private static Color C(float r, float g, float b, float a = 1) => new Color(r, g, b, a);

    private static Image Img(RectTransform rect, Color color, bool raycast = false, string sprite = null)
    {
        var image = rect.gameObject.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = raycast;
        if (sprite != null) image.sprite = Placeholder(sprite);
        return image;
    }

    private static RectTransform Box(RectTransform rect, Color color, bool raycast = false, string sprite = null)
    {
        Img(rect, color, raycast, sprite);
        return rect;
    }

    private static TextMeshProUGUI Text(RectTransform rect, string text, float size, A alignment, Color? color = null)
    {
        var label = rect.gameObject.AddComponent<TextMeshProUGUI>();
        label.fontSize = size;
        label.alignment = alignment;
        label.color = color ?? Color.white;
        label.raycastTarget = false;
        label.text = text;
        return label;
    }

    private static Button MakeButton(RectTransform rect, string label, float fontSize, string labelName = "Label")
    {
        Img(rect, ButtonColor, true);
        var button = rect.gameObject.AddComponent<Button>();
        Text(Stretch(labelName, rect, V(4, 0), V(-4, 0)), label, fontSize, A.Center);
        return button;
    }

    // A row (or a column) whose children fill its height (or width).
    private static void Group<T>(RectTransform rect, float spacing, int padding = 0) where T : HorizontalOrVerticalLayoutGroup
    {
        var group = rect.gameObject.AddComponent<T>();
        group.spacing = spacing;
        group.padding = new RectOffset(padding, padding, padding, padding);
        group.childControlWidth = group.childControlHeight = true;
        group.childForceExpandWidth = group is VerticalLayoutGroup;
        group.childForceExpandHeight = !group.childForceExpandWidth;
    }

    // A layout size: min and preferred width and/or height.
    private static LayoutElement Fix(RectTransform rect, float width = -1, float height = -1)
    {
        var size = rect.gameObject.AddComponent<LayoutElement>();
        if (width >= 0) size.minWidth = size.preferredWidth = width;
        if (height >= 0) size.minHeight = size.preferredHeight = height;
        return size;
    }

    private static ScrollRect Scroll(RectTransform rect, RectTransform viewport, RectTransform content)
    {
        var scroll = rect.gameObject.AddComponent<ScrollRect>();
        scroll.horizontal = false;
        scroll.viewport = viewport;
        scroll.content = content;
        return scroll;
    }

    private static void BuildMinimap(Transform canvas)
    {
        var go = Stretch("Minimap", canvas);
        var small = Box(At("small", go, V(1, 1), V(-20, -20), V(220, 220)), C(0, 0, 0, 0.6f));
        var mapImage = Img(Stretch("map", small, V(4, 4), V(-4, -4)), C(0.3f, 0.4f, 0.3f), false, "minimap");
        var large = Box(Stretch("large", go, V(100, 60), V(-100, -60)), C(0.3f, 0.4f, 0.3f), true, "map");
        large.gameObject.SetActive(false);
        var minimap = Minimap.instance = go.gameObject.AddComponent<Minimap>();
        minimap.m_smallRoot = small.gameObject;
        minimap.m_largeRoot = large.gameObject;
        minimap.m_mapImageSmall = mapImage;
    }

    private static void BuildHud(Transform canvas, Transform templates)
    {
        var go = Stretch("Hud", canvas);
        var hudRoot = Stretch("hudroot", go);

        // The build HUD: the selected (or hovered) piece's details at the bottom of the screen.
        var buildHud = Stretch("BuildHud", hudRoot);
        var info = Box(At("SelectedInfo", buildHud, V(0.5f, 0f), V(0, 20), V(640, 140)), C(0, 0, 0, 0.55f));
        var icon = Img(At("Icon", info, V(0, 1), V(10, -10), V(56, 56)), Color.white);
        var name = Text(At("SelectedName", info, V(0, 1), V(76, -8), V(550, 28)), "", 22, A.MidlineLeft);
        var description = Text(At("Description", info, V(0, 1), V(76, -38), V(550, 24)), "", 15, A.TopLeft, Grey);
        var slots = new GameObject[6];
        for (int i = 0; i < slots.Length; i++)
        {
            var slot = Box(At("Requirement" + i, info, V(0, 0), V(76 + i * 68, 8), V(64, 64)), Slot, true);
            slot.gameObject.AddComponent<UITooltip>();
            Img(At("res_icon", slot, V(0.5f, 0.5f), V(0, 2), V(36, 36)), Color.white);
            Text(At("res_name", slot, V(0.5f, 1), V(0, -1), V(64, 13)), "", 10, A.Top);
            Text(At("res_amount", slot, V(0.5f, 0), V(0, 1), V(64, 16)), "", 14, A.Bottom);
            slots[i] = slot.gameObject;
            slot.gameObject.SetActive(false);
        }
        buildHud.gameObject.SetActive(false);

        var hover = Text(At("HoverName", hudRoot, V(0.5f, 0.5f), V(0, 1), V(30, -10), V(420, 120)), "", 20, A.TopLeft);

        // Status effects: left of the minimap, the first at the top right.
        var effects = At("StatusEffects", hudRoot, V(1, 1), V(-260, -20), V(400, 130));
        var effect = Box(At("StatusEffect", effects, V(1, 1), V(-4, 0), V(48, 48)), Color.white);
        Text(At("Name", effect, V(0.5f, 0), V(0.5f, 1), V(0, -2), V(60, 14)), "", 11, A.Top);
        effect.gameObject.SetActive(false);

        var hotkeys = At("HotkeyBar", hudRoot, V(0, 1), V(20, -20), V(600, 70));
        var hotkey = Box(At("HotkeyElement", templates, V(0, 1), V(0, 0), V(70, 70)), C(0, 0, 0, 0.5f));
        Img(Stretch("icon", hotkey, V(8, 8), V(-8, -8)), Color.white);
        Text(At("amount", hotkey, V(1, 0), V(-3, 2), V(60, 16)), "", 12, A.BottomRight);
        Text(At("binding", hotkey, V(0, 1), V(3, -2), V(16, 16)), "", 12, A.TopLeft);
        hotkeys.gameObject.AddComponent<HotkeyBar>().m_elementPrefab = hotkey.gameObject;

        var hints = At("KeyHints", hudRoot, V(1, 0), V(-20, 20), V(320, 130));
        var buildHints = HintRows(hints, "BuildHints", "[LMB] Place", "[RMB] Build menu", "[Q/E] Rotate", "[F] Search");
        var combatHints = HintRows(hints, "Hints", "[E] Use", "[Tab] Inventory", "[F] Forsaken power");
        buildHints.SetActive(false);
        var keyHints = KeyHints.instance = hints.gameObject.AddComponent<KeyHints>();
        keyHints.m_buildHints = buildHints;
        keyHints.m_combatHints = combatHints;

        var buildUi = BuildBuildUi(go, templates);

        var hud = Hud.instance = go.gameObject.AddComponent<Hud>();
        hud.m_rootObject = hudRoot.gameObject;
        hud.m_buildHud = buildHud.gameObject;
        hud.m_buildSelection = name;
        hud.m_pieceDescription = description;
        hud.m_buildIcon = icon;
        hud.m_requirementItems = slots;
        hud.m_hoverName = hover;
        hud.m_statusEffectListRoot = effects;
        hud.m_statusEffectTemplate = effect;
        hud.m_buildUi = buildUi;
    }

    private static GameObject HintRows(RectTransform parent, string name, params string[] rows)
    {
        var hints = Stretch(name, parent);
        for (int i = 0; i < rows.Length; i++)
        {
            var row = Box(At("Hint" + i, hints, V(1, 0), V(0, (rows.Length - 1 - i) * 28), V(260, 24)), C(0, 0, 0, 0.4f));
            Text(Stretch("Text", row, V(6, 0), V(-6, 0)), rows[i], 15, A.MidlineRight);
        }
        return hints.gameObject;
    }

    // The build menu: a backdrop, then the window ("bar"): the tag list (search row on top) left, the piece grid right.
    private static BuildUi BuildBuildUi(Transform parent, Transform templates)
    {
        var uiRect = Stretch("BuildUi", parent);
        Box(Stretch("CloseButton", uiRect), C(0, 0, 0, 0.25f), true).gameObject.AddComponent<UIInputHandler>();

        var bar = Box(At("bar", uiRect, V(0.5f, 0.5f), V(0, -150), V(800, 500)), Panel, true);

        // The tag list column, anchored at the window's middle so a wider window keeps it at the left edge's place.
        var tagList = Rect("TagList", bar, V(0.5f, 0), V(0.5f, 1), V(0, 0.5f), V(-390, 0), V(200, -20));
        var searchRow = Rect("SearchRow", tagList, V(0, 0.5f), V(1, 0.5f), V(0.5f, 0.5f), V(0, 222), V(0, 36));
        Group<HorizontalLayoutGroup>(searchRow, 4);

        var fieldRect = Box(At("SearchField", searchRow, V(0, 0.5f), V(0.5f, 0.5f), Vector2.zero, V(100, 36)), C(0, 0, 0, 0.6f), true);
        var fieldSize = fieldRect.gameObject.AddComponent<LayoutElement>();
        fieldSize.flexibleWidth = 1;
        fieldSize.minWidth = 40;
        var textArea = Stretch("Text Area", fieldRect, V(8, 4), V(-8, -4));
        var placeholder = Text(Stretch("Placeholder", textArea), "Search...", 16, A.MidlineLeft, Grey);
        var fieldText = Text(Stretch("Text", textArea), "", 16, A.MidlineLeft);
        var field = fieldRect.gameObject.AddComponent<GuiInputField>();
        field.textViewport = textArea;
        field.textComponent = fieldText;

        var special = At("SpecialButtons", searchRow, V(0, 0.5f), V(0.5f, 0.5f), Vector2.zero, V(97, 36));
        Group<HorizontalLayoutGroup>(special, 3);
        Fix(special, 4 * 22 + 3 * 3);
        var listButtons = new List<Button>();
        string[] names = { "ByUsage", "ByMaterial", "Favorites", "FavoritesMenu" }, labels = { "U", "M", "F", "*" };
        for (int i = 0; i < names.Length; i++)
        {
            var rect = At(names[i], special, V(0, 0.5f), V(0.5f, 0.5f), Vector2.zero, V(22, 36));
            Fix(rect, 22);
            listButtons.Add(MakeButton(rect, labels[i], 14));
        }

        var tagScroll = Box(Stretch("TagScroll", tagList, V(0, 0), V(0, -44)), Well, true);
        var tagViewport = Stretch("Viewport", tagScroll);
        tagViewport.gameObject.AddComponent<RectMask2D>();
        var tagContent = Rect("Content", tagViewport, V(0, 1), V(1, 1), V(0.5f, 1), Vector2.zero, Vector2.zero);
        Group<VerticalLayoutGroup>(tagContent, 2, 4);
        tagContent.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        var tagScrollRect = Scroll(tagScroll, tagViewport, tagContent);

        var tagTemplate = Box(Item("TagButton", templates, V(190, 30)), ButtonColor, true);
        tagTemplate.gameObject.AddComponent<Button>();
        Fix(tagTemplate, -1, 30);
        var tagLabel = Text(Stretch("Label", tagTemplate, V(8, 0), V(-8, 0)), "", 16, A.MidlineLeft);
        var tagButton = tagTemplate.gameObject.AddComponent<BuildUiTagButton>();
        tagButton.m_label = tagLabel;
        tagButton.SetToggled(false);

        var showAll = Object.Instantiate(tagTemplate.gameObject, tagContent, false).GetComponent<BuildUiTagButton>();
        showAll.name = "All";
        showAll.Setup("All", -1, false);
        // The prefab itself is shrunk, tilted and lifted; the pooled tag buttons made from it keep that.
        tagTemplate.localScale = new Vector3(0.8f, 0.8f, 1f);
        tagTemplate.localRotation = Quaternion.Euler(0f, 0f, 8f);
        tagTemplate.anchoredPosition3D = new Vector3(0f, 0f, -30f);
        var separator = Box(Item("Separator", tagContent, V(190, 3)), C(1, 1, 1, 0.2f));
        Fix(separator, -1, 3);
        separator.gameObject.SetActive(false);

        // The piece grid: right of the tag list, up to the window's top edge.
        var pieceView = Stretch("PieceView", bar, V(220, 10), V(-10, 0));
        var pieceScroll = Box(Stretch("PieceScroll", pieceView, V(0, 0), V(0, -10)), Well, true);
        var pieceViewport = Stretch("Viewport", pieceScroll, V(0, 0), V(-14, 0));
        pieceViewport.gameObject.AddComponent<RectMask2D>();
        var pieceContent = Rect("Content", pieceViewport, V(0, 1), V(1, 1), V(0.5f, 1), Vector2.zero, Vector2.zero);
        var grid = pieceContent.gameObject.AddComponent<GridLayoutGroup>();
        grid.cellSize = V(70, 70);
        grid.spacing = V(5, 5);
        grid.padding = new RectOffset(10, 10, 10, 10);
        grid.childAlignment = TextAnchor.UpperLeft;
        pieceContent.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        var scrollbarRect = Box(Rect("Scrollbar", pieceScroll, V(1, 0), V(1, 1), V(1, 0.5f), Vector2.zero, V(12, 0)), C(0.3f, 0.3f, 0.3f, 0.8f), true);
        var scrollbar = scrollbarRect.gameObject.AddComponent<Scrollbar>();
        scrollbar.direction = Scrollbar.Direction.BottomToTop;
        var pieceScrollRect = Scroll(pieceScroll, pieceViewport, pieceContent);
        pieceScrollRect.verticalScrollbar = scrollbar;

        var pieceTemplate = Box(Item("PieceButton", templates, V(70, 70)), ButtonColor, true);
        pieceTemplate.gameObject.AddComponent<Button>();
        var pieceIcon = Img(Stretch("Icon", pieceTemplate, V(6, 6), V(-6, -6)), Color.white);
        var star = Img(At("FavoriteStar", pieceTemplate, V(1, 1), V(-2, -2), V(16, 16)), C(1, 0.85f, 0.2f), false, "favorite_star");
        star.gameObject.SetActive(false);
        var pieceButton = pieceTemplate.gameObject.AddComponent<BuildUiPieceButton>();
        pieceButton.m_icon = pieceIcon;
        pieceButton.m_favoriteStar = star;

        // The favourites menu, over the tag list.
        var favorites = At("Favorites", bar, V(0, 1), V(10, -50), V(200, 0));
        var favoriteList = Box(At("List", favorites, V(0, 1), Vector2.zero, V(200, 300)), Panel, true);
        Group<VerticalLayoutGroup>(favoriteList, 2, 4);
        favoriteList.gameObject.SetActive(false);
        var favoriteRow = Item("FavoriteRow", templates, V(190, 28));
        MakeButton(favoriteRow, "", 15);
        Fix(favoriteRow, -1, 28);
        var dropdown = favorites.gameObject.AddComponent<FavoritesDropdown>();
        dropdown.m_list = favoriteList.gameObject;
        dropdown.m_rowPrefab = favoriteRow.gameObject;

        // Added last, so the search field's own update runs before the menu's each frame.
        var ui = uiRect.gameObject.AddComponent<BuildUi>();
        ui.m_tagListContainer = tagList;
        ui.m_specialButtonsContainer = special;
        ui.m_searchField = field;
        ui.m_searchPlaceholder = placeholder;
        ui.m_tagListScrollRect = tagScrollRect;
        ui.m_showAllTagsButton = showAll;
        ui.m_materialSeparator = separator;
        ui.m_tagButtonPrefab = tagButton;
        ui.m_pieceView = pieceView;
        ui.m_pieceScrollRect = pieceScrollRect;
        ui.m_pieceButtonsContainer = pieceContent;
        ui.m_pieceButtonPrefab = pieceButton;
        ui.m_favoritesDropdown = dropdown;
        ui.m_pieceListButtons = listButtons.GetRange(0, 3);
        dropdown.m_buildUi = ui;
        for (int i = 0; i < 3; i++)
        {
            int index = i;
            listButtons[i].onClick.AddListener(() => ui.SetPieceList(index));
        }
        listButtons[3].onClick.AddListener(dropdown.Toggle);
        ui.Init();
        uiRect.gameObject.SetActive(false);
        return ui;
    }

    private static void BuildInventoryGui(Transform canvas, Transform templates)
    {
        var go = Stretch("InventoryGui", canvas);
        var root = Stretch("root", go);

        var element = Box(Item("InventoryElement", templates, V(64, 64)), Slot, true);
        var slot = element.gameObject.AddComponent<InventoryElement>();
        slot.m_selected = Box(Stretch("selected", element), C(1, 0.75f, 0.2f, 0.3f)).gameObject;
        slot.m_equiped = Img(Stretch("equiped", element), C(0.3f, 0.6f, 1, 0.35f));
        slot.m_queued = Img(Stretch("queued", element), C(1, 1, 1, 0.2f));
        slot.m_icon = Img(Stretch("icon", element, V(6, 6), V(-6, -6)), Color.white);
        slot.m_amount = Text(At("amount", element, V(1, 0), V(-3, 4), V(60, 16)), "", 12, A.BottomRight);
        slot.m_quality = Text(At("quality", element, V(1, 1), V(-3, -2), V(20, 16)), "", 12, A.TopRight);
        slot.m_noteleport = Img(At("noteleport", element, V(0, 0.5f), V(2, 0), V(12, 12)), C(1, 0.4f, 0.3f), false, "noteleport");
        slot.m_food = Img(At("food", element, V(0, 0), V(2, 2), V(10, 10)), Color.white, false, "food");
        var durability = At("durability", element, V(0.5f, 0), V(0, 2), V(56, 4));
        var bar = Rect("bar", durability, V(0, 0), V(0, 1), V(0, 0.5f), Vector2.zero, V(56, 0));
        var guiBar = slot.m_durability = durability.gameObject.AddComponent<GuiBar>();
        guiBar.m_bar = bar;
        guiBar.m_barImage = Img(bar, C(0.3f, 0.85f, 0.3f));
        guiBar.m_width = 56;
        guiBar.m_originalColor = guiBar.m_barImage.color;
        Text(At("binding", element, V(0, 1), V(3, -2), V(16, 16)), "", 12, A.TopLeft);

        var (playerPanel, playerGrid, _) = GridPanel("Player", root, V(-400, 170), element, "Inventory");
        playerGrid.m_showBindings = true;
        var (containerPanel, containerGrid, containerName) = GridPanel("Container", root, V(-400, -200), element, "");
        containerPanel.gameObject.SetActive(false);

        var crafting = Box(At("Crafting", root, V(0.5f, 0.5f), V(390, 60), V(560, 660)), Panel, true);
        var stationName = Text(At("Station", crafting, V(0.5f, 1), V(0, -6), V(540, 26)), "", 20, A.Center);
        var tabCraft = Tab(crafting, "TabCraft", "Craft", V(80, -55), "LB");
        var tabUpgrade = Tab(crafting, "TabUpgrade", "Upgrade", V(230, -55), "RB");

        var recipeScroll = Box(Stretch("RecipeList", crafting, V(10, 10), V(-10, -80)), Well, true);
        var recipeViewport = Stretch("Viewport", recipeScroll);
        recipeViewport.gameObject.AddComponent<RectMask2D>();
        float baseSize = 660 - 80 - 10;
        var recipeRoot = Rect("Content", recipeViewport, V(0, 1), V(1, 1), V(0.5f, 1), Vector2.zero, V(0, baseSize));
        Scroll(recipeScroll, recipeViewport, recipeRoot);

        var recipeElement = Box(Rect("RecipeElement", templates, V(0, 1), V(1, 1), V(0.5f, 1), Vector2.zero, V(-10, 30)), C(0.2f, 0.2f, 0.2f, 0.6f), true);
        recipeElement.gameObject.AddComponent<Button>();
        Box(Stretch("selected", recipeElement), C(1, 0.75f, 0.2f, 0.25f)).gameObject.SetActive(false);
        Img(At("icon", recipeElement, V(0, 0.5f), V(4, 0), V(26, 26)), Color.white);
        Text(Stretch("name", recipeElement, V(36, 0), V(-4, 0)), "", 16, A.MidlineLeft);

        var groups = System.Array.ConvertAll(new[] { playerPanel, containerPanel, crafting, recipeScroll }, r => r.gameObject.AddComponent<UIGroup>());

        var gui = InventoryGui.instance = go.gameObject.AddComponent<InventoryGui>();
        gui.m_inventoryRoot = root.gameObject;
        gui.m_playerGrid = playerGrid;
        gui.m_container = containerPanel.gameObject;
        gui.m_containerGrid = containerGrid;
        gui.m_containerName = containerName;
        gui.m_craftingStationName = stationName;
        gui.m_tabCraft = tabCraft;
        gui.m_tabUpgrade = tabUpgrade;
        gui.m_recipeListRoot = recipeRoot;
        gui.m_recipeElementPrefab = recipeElement.gameObject;
        gui.m_recipeListBaseSize = baseSize;
        gui.m_uiGroups = groups;
        gui.Init();
        root.gameObject.SetActive(false);
    }

    private static (RectTransform, InventoryGrid, TMP_Text) GridPanel(string name, Transform root, Vector2 position, RectTransform element, string title)
    {
        var panel = Box(At(name, root, V(0.5f, 0.5f), position, V(600, 340)), Panel, true);
        var label = Text(At("Title", panel, V(0.5f, 1), V(0, -6), V(580, 28)), title, 20, A.Center);
        var grid = At(name + "Grid", panel, V(0, 1), V(20, -40), V(560, 280)).gameObject.AddComponent<InventoryGrid>();
        grid.m_elementPrefab = element.gameObject;
        return (panel, grid, label);
    }

    private static Button Tab(Transform parent, string name, string label, Vector2 position, string hint)
    {
        var rect = At(name, parent, V(0, 1), V(0.5f, 0.5f), position, V(140, 40));
        var button = MakeButton(rect, label, 18, "Text");
        rect.gameObject.AddComponent<ButtonTextColor>();
        var hintRect = Box(At("gamepad_hint", rect, V(0, 0.5f), V(0.5f, 0.5f), V(-12, 0), V(28, 20)), C(0, 0, 0, 0.7f));
        Text(Stretch("Text", hintRect), hint, 12, A.Center);
        hintRect.gameObject.SetActive(false);
        rect.gameObject.AddComponent<UIGamePad>().m_hint = hintRect.gameObject;
        return button;
    }

    private static void BuildTextViewer(Transform canvas)
    {
        var go = Stretch("TextViewer", canvas);
        var root = Box(At("root", go, V(0.5f, 0.5f), Vector2.zero, V(900, 600)), Panel, true);
        var topic = Text(At("Topic", root, V(0.5f, 1), V(0, -10), V(860, 36)), "", 26, A.Center);
        var text = Text(Stretch("Text", root, V(20, 20), V(-20, -56)), "", 18, A.TopLeft);
        root.gameObject.SetActive(false);
        var viewer = TextViewer.instance = go.gameObject.AddComponent<TextViewer>();
        viewer.m_root = root.gameObject;
        viewer.m_topic = topic;
        viewer.m_text = text;
    }

    private static void BuildMessageHud(Transform canvas)
    {
        var go = Stretch("MessageHud", canvas);
        var topLeft = Text(At("TopLeftMessages", go, V(0, 1), V(20, -110), V(600, 120)), "", 18, A.TopLeft);
        var center = Text(At("CenterMessage", go, V(0.5f, 0.5f), V(0, 200), V(1000, 60)), "", 26, A.Center);
        var hud = MessageHud.instance = go.gameObject.AddComponent<MessageHud>();
        hud.m_messageText = topLeft;
        hud.m_messageCenterText = center;
        hud.m_messageIcon = Img(At("TopLeftIcon", go, V(0, 1), V(20, -80), V(28, 28)), Color.white);
        hud.m_messageIcon.enabled = false;
    }

    private static void BuildMenu(Transform canvas)
    {
        var go = Stretch("Menu", canvas);
        var root = Box(Stretch("root", go), C(0, 0, 0, 0.7f), true);
        Text(At("Title", root, V(0.5f, 0.5f), V(0, 100), V(400, 50)), "Menu", 36, A.Center);
        root.gameObject.SetActive(false);
        (Menu.instance = go.gameObject.AddComponent<Menu>()).m_root = root.gameObject;
    }
}
