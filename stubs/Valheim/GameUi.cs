// Stand-in for the game's UI scene: builds the root canvas, the event system, the HUD, the build menu, the inventory window and the other panels.
using System.Collections.Generic;
using GUIFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameUi
{
    private static readonly Dictionary<string, Sprite> s_placeholders = new Dictionary<string, Sprite>();
    private static readonly Color Panel = new Color(0.1f, 0.09f, 0.07f, 0.92f);
    private static readonly Color Well = new Color(0f, 0f, 0f, 0.35f);
    private static readonly Color ButtonColor = new Color(0.25f, 0.22f, 0.18f, 0.9f);
    private static readonly Color Grey = new Color(0.6f, 0.6f, 0.6f);

    public static Canvas Canvas { get; private set; }

    // A blank sprite named after what it stands for (missing art).
    public static Sprite Placeholder(string name)
    {
        name ??= "";
        if (s_placeholders.TryGetValue(name, out var sprite) && sprite != null) return sprite;
        var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = name };
        sprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        s_placeholders[name] = sprite;
        return sprite;
    }

    public static void ResetStatics()
    {
        s_placeholders.Clear();
        Canvas = null;
    }

    // The whole UI, laid out on a 1920 x 1080 overlay canvas. Panels that open later start hidden.
    public static Canvas Build()
    {
        var root = new GameObject("GUI", typeof(RectTransform));
        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        root.AddComponent<GraphicRaycaster>();
        var canvasRect = (RectTransform)root.transform;
        canvasRect.sizeDelta = new Vector2(1920, 1080);
        Canvas = canvas;

        var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
        if (EventSystem.current == null) EventSystem.current = eventSystem;

        var templates = new GameObject("Templates", typeof(RectTransform));
        templates.transform.SetParent(canvasRect, false);
        templates.SetActive(false);

        BuildMinimap(canvasRect);
        BuildHud(canvasRect, templates.transform);
        BuildInventoryGui(canvasRect, templates.transform);
        BuildTextViewer(canvasRect);
        BuildMessageHud(canvasRect);
        BuildMenu(canvasRect);
        templates.transform.SetAsLastSibling();
        return canvas;
    }

    // Layout helpers.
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

    private static RectTransform Stretch(string name, Transform parent, Vector2 offsetMin = default, Vector2 offsetMax = default)
    {
        var rect = Rect(name, parent, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
        rect.offsetMin = offsetMin;
        rect.offsetMax = offsetMax;
        return rect;
    }

    private static Vector2 V(float x, float y) => new Vector2(x, y);

    private static Image Img(RectTransform rect, Color color, bool raycast = false, Sprite sprite = null)
    {
        var image = rect.gameObject.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = raycast;
        if (sprite != null) image.sprite = sprite;
        return image;
    }

    private static TextMeshProUGUI Text(RectTransform rect, string text, float size, TextAlignmentOptions alignment, Color? color = null)
    {
        var label = rect.gameObject.AddComponent<TextMeshProUGUI>();
        label.fontSize = size;
        label.alignment = alignment;
        label.color = color ?? Color.white;
        label.raycastTarget = false;
        label.text = text;
        return label;
    }

    private static Button MakeButton(RectTransform rect, Color color, string label, float fontSize, string labelName = "Label")
    {
        Img(rect, color, true);
        var button = rect.gameObject.AddComponent<Button>();
        if (label != null) Text(Stretch(labelName, rect, V(4, 0), V(-4, 0)), label, fontSize, TextAlignmentOptions.Center);
        return button;
    }

    private static void BuildMinimap(Transform canvas)
    {
        var go = Stretch("Minimap", canvas);
        var small = At("small", go, V(1, 1), V(1, 1), V(-20, -20), V(220, 220));
        Img(small, new Color(0f, 0f, 0f, 0.6f));
        var map = Stretch("map", small, V(4, 4), V(-4, -4));
        var mapImage = Img(map, new Color(0.3f, 0.4f, 0.3f), false, Placeholder("minimap"));
        var large = Stretch("large", go, V(100, 60), V(-100, -60));
        Img(large, new Color(0.3f, 0.4f, 0.3f), true, Placeholder("map"));
        large.gameObject.SetActive(false);
        var minimap = go.gameObject.AddComponent<Minimap>();
        minimap.m_smallRoot = small.gameObject;
        minimap.m_largeRoot = large.gameObject;
        minimap.m_mapImageSmall = mapImage;
        Minimap.instance = minimap;
    }

    private static void BuildHud(Transform canvas, Transform templates)
    {
        var go = Stretch("Hud", canvas);
        var hudRoot = Stretch("hudroot", go);

        // The build HUD: the selected (or hovered) piece's details at the bottom of the screen.
        var buildHud = Stretch("BuildHud", hudRoot);
        var info = At("SelectedInfo", buildHud, V(0.5f, 0f), V(0.5f, 0f), V(0, 20), V(640, 140));
        Img(info, new Color(0f, 0f, 0f, 0.55f));
        var icon = Img(At("Icon", info, V(0, 1), V(0, 1), V(10, -10), V(56, 56)), Color.white);
        var name = Text(At("SelectedName", info, V(0, 1), V(0, 1), V(76, -8), V(550, 28)), "", 22, TextAlignmentOptions.MidlineLeft);
        var description = Text(At("Description", info, V(0, 1), V(0, 1), V(76, -38), V(550, 24)), "", 15, TextAlignmentOptions.TopLeft, Grey);
        var slots = new GameObject[6];
        for (int i = 0; i < slots.Length; i++)
        {
            var slot = At("Requirement" + i, info, V(0, 0), V(0, 0), V(76 + i * 68, 8), V(64, 64));
            Img(slot, new Color(0.2f, 0.2f, 0.2f, 0.8f), true);
            slot.gameObject.AddComponent<UITooltip>();
            Img(At("res_icon", slot, V(0.5f, 0.5f), V(0.5f, 0.5f), V(0, 2), V(36, 36)), Color.white);
            Text(At("res_name", slot, V(0.5f, 1), V(0.5f, 1), V(0, -1), V(64, 13)), "", 10, TextAlignmentOptions.Top);
            Text(At("res_amount", slot, V(0.5f, 0), V(0.5f, 0), V(0, 1), V(64, 16)), "", 14, TextAlignmentOptions.Bottom);
            slots[i] = slot.gameObject;
            slot.gameObject.SetActive(false);
        }
        buildHud.gameObject.SetActive(false);

        // What the player points at.
        var hover = Text(At("HoverName", hudRoot, V(0.5f, 0.5f), V(0, 1), V(30, -10), V(420, 120)), "", 20, TextAlignmentOptions.TopLeft);

        // Status effects: left of the minimap, the first at the top right.
        var effects = At("StatusEffects", hudRoot, V(1, 1), V(1, 1), V(-260, -20), V(400, 130));
        var effect = At("StatusEffect", effects, V(1, 1), V(1, 1), V(-4, 0), V(48, 48));
        Img(effect, Color.white);
        Text(At("Name", effect, V(0.5f, 0), V(0.5f, 1), V(0, -2), V(60, 14)), "", 11, TextAlignmentOptions.Top);
        effect.gameObject.SetActive(false);

        // The hotbar, top left.
        var hotkeys = At("HotkeyBar", hudRoot, V(0, 1), V(0, 1), V(20, -20), V(600, 70));
        var hotkeyElement = At("HotkeyElement", templates, V(0, 1), V(0, 1), V(0, 0), V(70, 70));
        Img(hotkeyElement, new Color(0f, 0f, 0f, 0.5f));
        Img(Stretch("icon", hotkeyElement, V(8, 8), V(-8, -8)), Color.white);
        Text(At("amount", hotkeyElement, V(1, 0), V(1, 0), V(-3, 2), V(60, 16)), "", 12, TextAlignmentOptions.BottomRight);
        Text(At("binding", hotkeyElement, V(0, 1), V(0, 1), V(3, -2), V(16, 16)), "", 12, TextAlignmentOptions.TopLeft);
        var hotkeyBar = hotkeys.gameObject.AddComponent<HotkeyBar>();
        hotkeyBar.m_elementPrefab = hotkeyElement.gameObject;
        hotkeyBar.m_elementSpace = 74f;

        // Key hints, bottom right.
        var hints = At("KeyHints", hudRoot, V(1, 0), V(1, 0), V(-20, 20), V(320, 130));
        var buildHints = Stretch("BuildHints", hints);
        HintRows(buildHints, "[LMB] Place", "[RMB] Build menu", "[Q/E] Rotate", "[F] Search");
        var combatHints = Stretch("Hints", hints);
        HintRows(combatHints, "[E] Use", "[Tab] Inventory", "[F] Forsaken power");
        buildHints.gameObject.SetActive(false);
        var keyHints = hints.gameObject.AddComponent<KeyHints>();
        keyHints.m_buildHints = buildHints.gameObject;
        keyHints.m_combatHints = combatHints.gameObject;
        KeyHints.instance = keyHints;

        var buildUi = BuildBuildUi(go, templates);

        var hud = go.gameObject.AddComponent<Hud>();
        hud.m_rootObject = hudRoot.gameObject;
        hud.m_buildHud = buildHud.gameObject;
        hud.m_buildSelection = name;
        hud.m_pieceDescription = description;
        hud.m_buildIcon = icon;
        hud.m_requirementItems = slots;
        hud.m_hoverName = hover;
        hud.m_statusEffectListRoot = effects;
        hud.m_statusEffectTemplate = effect;
        hud.m_effectsPerRow = 6;
        hud.m_statusEffectSpacing = 55f;
        hud.m_buildUi = buildUi;
        Hud.instance = hud;
    }

    private static void HintRows(RectTransform parent, params string[] rows)
    {
        for (int i = 0; i < rows.Length; i++)
        {
            var row = At("Hint" + i, parent, V(1, 0), V(1, 0), V(0, (rows.Length - 1 - i) * 28), V(260, 24));
            Img(row, new Color(0f, 0f, 0f, 0.4f));
            Text(Stretch("Text", row, V(6, 0), V(-6, 0)), rows[i], 15, TextAlignmentOptions.MidlineRight);
        }
    }

    // The build menu: a backdrop, then the window ("bar") with the tag list (search row on top) at the left and the piece grid at the right.
    private static BuildUi BuildBuildUi(Transform parent, Transform templates)
    {
        var uiRect = Stretch("BuildUi", parent);
        var close = Stretch("CloseButton", uiRect);
        Img(close, new Color(0f, 0f, 0f, 0.25f), true);
        close.gameObject.AddComponent<UIInputHandler>();

        var bar = At("bar", uiRect, V(0.5f, 0.5f), V(0.5f, 0.5f), V(0, -150), V(800, 500));
        Img(bar, Panel, true);

        // The tag list column, anchored at the window's middle so a wider window keeps it at the left edge's place.
        var tagList = Rect("TagList", bar, V(0.5f, 0), V(0.5f, 1), V(0, 0.5f), V(-390, 0), V(200, -20));
        var searchRow = Rect("SearchRow", tagList, V(0, 0.5f), V(1, 0.5f), V(0.5f, 0.5f), V(0, 222), V(0, 36));
        var rowLayout = searchRow.gameObject.AddComponent<HorizontalLayoutGroup>();
        rowLayout.spacing = 4;
        rowLayout.childControlWidth = rowLayout.childControlHeight = true;
        rowLayout.childForceExpandWidth = false;
        rowLayout.childForceExpandHeight = true;

        var fieldRect = Rect("SearchField", searchRow, V(0, 0.5f), V(0, 0.5f), V(0.5f, 0.5f), Vector2.zero, V(100, 36));
        Img(fieldRect, new Color(0f, 0f, 0f, 0.6f), true);
        var fieldSize = fieldRect.gameObject.AddComponent<LayoutElement>();
        fieldSize.flexibleWidth = 1;
        fieldSize.minWidth = 40;
        var textArea = Stretch("Text Area", fieldRect, V(8, 4), V(-8, -4));
        var placeholder = Text(Stretch("Placeholder", textArea), "Search...", 16, TextAlignmentOptions.MidlineLeft, Grey);
        var fieldText = Text(Stretch("Text", textArea), "", 16, TextAlignmentOptions.MidlineLeft);
        var field = fieldRect.gameObject.AddComponent<GuiInputField>();
        field.textViewport = textArea;
        field.textComponent = fieldText;

        var special = Rect("SpecialButtons", searchRow, V(0, 0.5f), V(0, 0.5f), V(0.5f, 0.5f), Vector2.zero, V(97, 36));
        var specialLayout = special.gameObject.AddComponent<HorizontalLayoutGroup>();
        specialLayout.spacing = 3;
        specialLayout.childControlWidth = specialLayout.childControlHeight = true;
        specialLayout.childForceExpandWidth = false;
        specialLayout.childForceExpandHeight = true;
        var specialSize = special.gameObject.AddComponent<LayoutElement>();
        specialSize.minWidth = specialSize.preferredWidth = 4 * 22 + 3 * 3;
        var listButtons = new List<Button>();
        string[] names = { "ByUsage", "ByMaterial", "Favorites", "FavoritesMenu" };
        string[] labels = { "U", "M", "F", "*" };
        for (int i = 0; i < names.Length; i++)
        {
            var rect = Rect(names[i], special, V(0, 0.5f), V(0, 0.5f), V(0.5f, 0.5f), Vector2.zero, V(22, 36));
            var size = rect.gameObject.AddComponent<LayoutElement>();
            size.minWidth = size.preferredWidth = 22;
            listButtons.Add(MakeButton(rect, ButtonColor, labels[i], 14));
        }

        var tagScroll = Stretch("TagScroll", tagList, V(0, 0), V(0, -44));
        Img(tagScroll, Well, true);
        var tagViewport = Stretch("Viewport", tagScroll);
        tagViewport.gameObject.AddComponent<RectMask2D>();
        var tagContent = Rect("Content", tagViewport, V(0, 1), V(1, 1), V(0.5f, 1), Vector2.zero, Vector2.zero);
        var tagLayout = tagContent.gameObject.AddComponent<VerticalLayoutGroup>();
        tagLayout.spacing = 2;
        tagLayout.padding = new RectOffset(4, 4, 4, 4);
        tagLayout.childControlWidth = tagLayout.childControlHeight = true;
        tagLayout.childForceExpandWidth = true;
        tagLayout.childForceExpandHeight = false;
        tagContent.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        var tagScrollRect = tagScroll.gameObject.AddComponent<ScrollRect>();
        tagScrollRect.horizontal = false;
        tagScrollRect.viewport = tagViewport;
        tagScrollRect.content = tagContent;

        var tagTemplate = At("TagButton", templates, V(0, 1), V(0.5f, 0.5f), Vector2.zero, V(190, 30));
        var tagBackground = Img(tagTemplate, ButtonColor, true);
        tagTemplate.gameObject.AddComponent<Button>();
        var tagSize = tagTemplate.gameObject.AddComponent<LayoutElement>();
        tagSize.minHeight = tagSize.preferredHeight = 30;
        var tagLabel = Text(Stretch("Label", tagTemplate, V(8, 0), V(-8, 0)), "", 16, TextAlignmentOptions.MidlineLeft);
        var newMarker = At("New", tagTemplate, V(1, 0.5f), V(1, 0.5f), V(-4, 0), V(8, 8));
        Img(newMarker, new Color(1f, 0.75f, 0.2f));
        newMarker.gameObject.SetActive(false);
        var tagButton = tagTemplate.gameObject.AddComponent<BuildUiTagButton>();
        tagButton.m_label = tagLabel;
        tagButton.m_background = tagBackground;
        tagButton.m_newMarker = newMarker.gameObject;
        tagButton.SetToggled(false);

        var showAll = Object.Instantiate(tagTemplate.gameObject, tagContent, false).GetComponent<BuildUiTagButton>();
        showAll.name = "All";
        showAll.Setup("All", -1, false);
        // The prefab itself is shrunk, tilted and lifted; the pooled tag buttons made from it keep that.
        tagTemplate.localScale = new Vector3(0.8f, 0.8f, 1f);
        tagTemplate.localRotation = Quaternion.Euler(0f, 0f, 8f);
        tagTemplate.anchoredPosition3D = new Vector3(0f, 0f, -30f);
        var separator = Rect("Separator", tagContent, V(0, 1), V(0, 1), V(0.5f, 0.5f), Vector2.zero, V(190, 3));
        Img(separator, new Color(1f, 1f, 1f, 0.2f));
        var separatorSize = separator.gameObject.AddComponent<LayoutElement>();
        separatorSize.minHeight = separatorSize.preferredHeight = 3;
        separator.gameObject.SetActive(false);

        // The piece grid: right of the tag list, up to the window's top edge.
        var pieceView = Rect("PieceView", bar, V(0, 0), V(1, 1), V(0.5f, 0.5f), Vector2.zero, Vector2.zero);
        pieceView.offsetMin = V(220, 10);
        pieceView.offsetMax = V(-10, 0);
        var pieceScroll = Stretch("PieceScroll", pieceView, V(0, 0), V(0, -10));
        Img(pieceScroll, Well, true);
        var pieceViewport = Stretch("Viewport", pieceScroll, V(0, 0), V(-14, 0));
        pieceViewport.gameObject.AddComponent<RectMask2D>();
        var pieceContent = Rect("Content", pieceViewport, V(0, 1), V(1, 1), V(0.5f, 1), Vector2.zero, Vector2.zero);
        var grid = pieceContent.gameObject.AddComponent<GridLayoutGroup>();
        grid.cellSize = V(70, 70);
        grid.spacing = V(5, 5);
        grid.padding = new RectOffset(10, 10, 10, 10);
        grid.childAlignment = TextAnchor.UpperLeft;
        pieceContent.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        var scrollbarRect = Rect("Scrollbar", pieceScroll, V(1, 0), V(1, 1), V(1, 0.5f), Vector2.zero, V(12, 0));
        Img(scrollbarRect, new Color(0.3f, 0.3f, 0.3f, 0.8f), true);
        var scrollbar = scrollbarRect.gameObject.AddComponent<Scrollbar>();
        scrollbar.direction = Scrollbar.Direction.BottomToTop;
        var pieceScrollRect = pieceScroll.gameObject.AddComponent<ScrollRect>();
        pieceScrollRect.horizontal = false;
        pieceScrollRect.viewport = pieceViewport;
        pieceScrollRect.content = pieceContent;
        pieceScrollRect.verticalScrollbar = scrollbar;

        var pieceTemplate = At("PieceButton", templates, V(0, 1), V(0.5f, 0.5f), Vector2.zero, V(70, 70));
        Img(pieceTemplate, ButtonColor, true);
        pieceTemplate.gameObject.AddComponent<Button>();
        var pieceIcon = Img(Stretch("Icon", pieceTemplate, V(6, 6), V(-6, -6)), Color.white);
        var star = Img(At("FavoriteStar", pieceTemplate, V(1, 1), V(1, 1), V(-2, -2), V(16, 16)), new Color(1f, 0.85f, 0.2f), false, Placeholder("favorite_star"));
        star.gameObject.SetActive(false);
        var pieceButton = pieceTemplate.gameObject.AddComponent<BuildUiPieceButton>();
        pieceButton.m_icon = pieceIcon;
        pieceButton.m_favoriteStar = star;

        // The favourites menu, over the tag list.
        var favorites = At("Favorites", bar, V(0, 1), V(0, 1), V(10, -50), V(200, 0));
        var favoriteList = At("List", favorites, V(0, 1), V(0, 1), Vector2.zero, V(200, 300));
        Img(favoriteList, Panel, true);
        var favoriteLayout = favoriteList.gameObject.AddComponent<VerticalLayoutGroup>();
        favoriteLayout.spacing = 2;
        favoriteLayout.padding = new RectOffset(4, 4, 4, 4);
        favoriteLayout.childControlWidth = favoriteLayout.childControlHeight = true;
        favoriteLayout.childForceExpandWidth = true;
        favoriteLayout.childForceExpandHeight = false;
        favoriteList.gameObject.SetActive(false);
        var favoriteRow = At("FavoriteRow", templates, V(0, 1), V(0.5f, 0.5f), Vector2.zero, V(190, 28));
        MakeButton(favoriteRow, ButtonColor, "", 15);
        var rowSize = favoriteRow.gameObject.AddComponent<LayoutElement>();
        rowSize.minHeight = rowSize.preferredHeight = 28;
        var dropdown = favorites.gameObject.AddComponent<FavoritesDropdown>();
        dropdown.m_list = favoriteList.gameObject;
        dropdown.m_content = favoriteList;
        dropdown.m_rowPrefab = favoriteRow.gameObject;

        // Added last, so the search field's own update runs before the menu's each frame.
        var ui = uiRect.gameObject.AddComponent<BuildUi>();
        ui.m_tagListContainer = tagList;
        ui.m_specialButtonsContainer = special;
        ui.m_searchField = field;
        ui.m_searchPlaceholder = placeholder;
        ui.m_tagListScrollRect = tagScrollRect;
        ui.m_tagListContent = tagContent;
        ui.m_showAllTagsButton = showAll;
        ui.m_materialSeparator = separator;
        ui.m_tagButtonPrefab = tagButton;
        ui.m_pieceView = pieceView;
        ui.m_tagListOpenOffset = 220f;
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

        var element = At("InventoryElement", templates, V(0, 1), V(0.5f, 0.5f), Vector2.zero, V(64, 64));
        Img(element, new Color(0.2f, 0.2f, 0.2f, 0.8f), true);
        var slot = element.gameObject.AddComponent<InventoryElement>();
        slot.m_selected = Stretch("selected", element).gameObject;
        Img((RectTransform)slot.m_selected.transform, new Color(1f, 0.75f, 0.2f, 0.3f));
        slot.m_equiped = Img(Stretch("equiped", element), new Color(0.3f, 0.6f, 1f, 0.35f));
        slot.m_queued = Img(Stretch("queued", element), new Color(1f, 1f, 1f, 0.2f));
        slot.m_icon = Img(Stretch("icon", element, V(6, 6), V(-6, -6)), Color.white);
        slot.m_amount = Text(At("amount", element, V(1, 0), V(1, 0), V(-3, 4), V(60, 16)), "", 12, TextAlignmentOptions.BottomRight);
        slot.m_quality = Text(At("quality", element, V(1, 1), V(1, 1), V(-3, -2), V(20, 16)), "", 12, TextAlignmentOptions.TopRight);
        slot.m_noteleport = Img(At("noteleport", element, V(0, 0.5f), V(0, 0.5f), V(2, 0), V(12, 12)), new Color(1f, 0.4f, 0.3f), false, Placeholder("noteleport"));
        slot.m_food = Img(At("food", element, V(0, 0), V(0, 0), V(2, 2), V(10, 10)), Color.white, false, Placeholder("food"));
        var durability = At("durability", element, V(0.5f, 0), V(0.5f, 0), V(0, 2), V(56, 4));
        var bar = Rect("bar", durability, V(0, 0), V(0, 1), V(0, 0.5f), Vector2.zero, V(56, 0));
        var guiBar = durability.gameObject.AddComponent<GuiBar>();
        guiBar.m_bar = bar;
        guiBar.m_barImage = Img(bar, new Color(0.3f, 0.85f, 0.3f));
        guiBar.m_width = 56;
        guiBar.m_originalColor = guiBar.m_barImage.color;
        slot.m_durability = guiBar;
        Text(At("binding", element, V(0, 1), V(0, 1), V(3, -2), V(16, 16)), "", 12, TextAlignmentOptions.TopLeft);

        var playerPanel = At("Player", root, V(0.5f, 0.5f), V(0.5f, 0.5f), V(-400, 170), V(600, 340));
        Img(playerPanel, Panel, true);
        Text(At("Title", playerPanel, V(0.5f, 1), V(0.5f, 1), V(0, -6), V(580, 28)), "Inventory", 20, TextAlignmentOptions.Center);
        var playerGridRect = At("PlayerGrid", playerPanel, V(0, 1), V(0, 1), V(20, -40), V(560, 280));
        var playerGrid = playerGridRect.gameObject.AddComponent<InventoryGrid>();
        playerGrid.m_elementPrefab = element.gameObject;
        playerGrid.m_gridRoot = playerGridRect;
        playerGrid.m_elementSpace = 70f;
        playerGrid.m_showBindings = true;

        var containerPanel = At("Container", root, V(0.5f, 0.5f), V(0.5f, 0.5f), V(-400, -200), V(600, 340));
        Img(containerPanel, Panel, true);
        var containerName = Text(At("Title", containerPanel, V(0.5f, 1), V(0.5f, 1), V(0, -6), V(580, 28)), "", 20, TextAlignmentOptions.Center);
        var containerGridRect = At("ContainerGrid", containerPanel, V(0, 1), V(0, 1), V(20, -40), V(560, 280));
        var containerGrid = containerGridRect.gameObject.AddComponent<InventoryGrid>();
        containerGrid.m_elementPrefab = element.gameObject;
        containerGrid.m_gridRoot = containerGridRect;
        containerGrid.m_elementSpace = 70f;
        containerPanel.gameObject.SetActive(false);

        var crafting = At("Crafting", root, V(0.5f, 0.5f), V(0.5f, 0.5f), V(390, 60), V(560, 660));
        Img(crafting, Panel, true);
        var stationName = Text(At("Station", crafting, V(0.5f, 1), V(0.5f, 1), V(0, -6), V(540, 26)), "", 20, TextAlignmentOptions.Center);
        var tabCraft = Tab(crafting, "TabCraft", "Craft", V(80, -55), "JoyTabLeft", "LB");
        var tabUpgrade = Tab(crafting, "TabUpgrade", "Upgrade", V(230, -55), "JoyTabRight", "RB");

        var recipeScroll = Stretch("RecipeList", crafting, V(10, 10), V(-10, -80));
        Img(recipeScroll, Well, true);
        var recipeViewport = Stretch("Viewport", recipeScroll);
        recipeViewport.gameObject.AddComponent<RectMask2D>();
        float baseSize = 660 - 80 - 10;
        var recipeRoot = Rect("Content", recipeViewport, V(0, 1), V(1, 1), V(0.5f, 1), Vector2.zero, V(0, baseSize));
        var recipeScrollRect = recipeScroll.gameObject.AddComponent<ScrollRect>();
        recipeScrollRect.horizontal = false;
        recipeScrollRect.viewport = recipeViewport;
        recipeScrollRect.content = recipeRoot;

        var recipeElement = Rect("RecipeElement", templates, V(0, 1), V(1, 1), V(0.5f, 1), Vector2.zero, V(-10, 30));
        Img(recipeElement, new Color(0.2f, 0.2f, 0.2f, 0.6f), true);
        recipeElement.gameObject.AddComponent<Button>();
        var selected = Stretch("selected", recipeElement);
        Img(selected, new Color(1f, 0.75f, 0.2f, 0.25f));
        selected.gameObject.SetActive(false);
        Img(At("icon", recipeElement, V(0, 0.5f), V(0, 0.5f), V(4, 0), V(26, 26)), Color.white);
        var recipeName = Rect("name", recipeElement, V(0, 0), V(1, 1), V(0.5f, 0.5f), Vector2.zero, Vector2.zero);
        recipeName.offsetMin = V(36, 0);
        recipeName.offsetMax = V(-4, 0);
        Text(recipeName, "", 16, TextAlignmentOptions.MidlineLeft);

        var groups = new[]
        {
            playerPanel.gameObject.AddComponent<UIGroup>(),
            containerPanel.gameObject.AddComponent<UIGroup>(),
            crafting.gameObject.AddComponent<UIGroup>(),
            recipeScroll.gameObject.AddComponent<UIGroup>(),
        };

        var gui = go.gameObject.AddComponent<InventoryGui>();
        gui.m_inventoryRoot = root.gameObject;
        gui.m_playerGrid = playerGrid;
        gui.m_container = containerPanel.gameObject;
        gui.m_containerGrid = containerGrid;
        gui.m_containerName = containerName;
        gui.m_crafting = crafting.gameObject;
        gui.m_craftingStationName = stationName;
        gui.m_tabCraft = tabCraft;
        gui.m_tabUpgrade = tabUpgrade;
        gui.m_recipeListRoot = recipeRoot;
        gui.m_recipeElementPrefab = recipeElement.gameObject;
        gui.m_recipeListSpace = 32f;
        gui.m_recipeListBaseSize = baseSize;
        gui.m_uiGroups = groups;
        InventoryGui.instance = gui;
        gui.Init();
        root.gameObject.SetActive(false);
    }

    private static Button Tab(Transform parent, string name, string label, Vector2 position, string key, string hint)
    {
        var rect = At(name, parent, V(0, 1), V(0.5f, 0.5f), position, V(140, 40));
        var button = MakeButton(rect, ButtonColor, label, 18, "Text");
        rect.gameObject.AddComponent<ButtonTextColor>();
        var hintRect = At("gamepad_hint", rect, V(0, 0.5f), V(0.5f, 0.5f), V(-12, 0), V(28, 20));
        Img(hintRect, new Color(0f, 0f, 0f, 0.7f));
        Text(Stretch("Text", hintRect), hint, 12, TextAlignmentOptions.Center);
        hintRect.gameObject.SetActive(false);
        var gamepad = rect.gameObject.AddComponent<UIGamePad>();
        gamepad.m_zinputKey = key;
        gamepad.m_hint = hintRect.gameObject;
        return button;
    }

    private static void BuildTextViewer(Transform canvas)
    {
        var go = Stretch("TextViewer", canvas);
        var root = At("root", go, V(0.5f, 0.5f), V(0.5f, 0.5f), Vector2.zero, V(900, 600));
        Img(root, Panel, true);
        var topic = Text(At("Topic", root, V(0.5f, 1), V(0.5f, 1), V(0, -10), V(860, 36)), "", 26, TextAlignmentOptions.Center);
        var text = Text(Stretch("Text", root, V(20, 20), V(-20, -56)), "", 18, TextAlignmentOptions.TopLeft);
        root.gameObject.SetActive(false);
        var viewer = go.gameObject.AddComponent<TextViewer>();
        viewer.m_root = root.gameObject;
        viewer.m_topic = topic;
        viewer.m_text = text;
        TextViewer.instance = viewer;
    }

    private static void BuildMessageHud(Transform canvas)
    {
        var go = Stretch("MessageHud", canvas);
        var topLeft = Text(At("TopLeftMessages", go, V(0, 1), V(0, 1), V(20, -110), V(600, 120)), "", 18, TextAlignmentOptions.TopLeft);
        var center = Text(At("CenterMessage", go, V(0.5f, 0.5f), V(0.5f, 0.5f), V(0, 200), V(1000, 60)), "", 26, TextAlignmentOptions.Center);
        var hud = go.gameObject.AddComponent<MessageHud>();
        hud.m_messageText = topLeft;
        hud.m_messageCenterText = center;
        MessageHud.instance = hud;
    }

    private static void BuildMenu(Transform canvas)
    {
        var go = Stretch("Menu", canvas);
        var root = Stretch("root", go);
        Img(root, new Color(0f, 0f, 0f, 0.7f), true);
        Text(At("Title", root, V(0.5f, 0.5f), V(0.5f, 0.5f), V(0, 100), V(400, 50)), "Menu", 36, TextAlignmentOptions.Center);
        root.gameObject.SetActive(false);
        var menu = go.gameObject.AddComponent<Menu>();
        menu.m_root = root.gameObject;
        Menu.instance = menu;
    }
}
