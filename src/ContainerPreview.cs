/*
 * Shows a non-interactive panel of a hovered container's inventory above the HUD's hover name.
 * Ensure creates one full-screen overlay on the HUD's root canvas that carries this component.
 * Each frame, Update asks Hovered for the container, refreshes the panel when the container
 * changes or every quarter second, then scales and positions it. HandleInput runs from the
 * Player.Update prefix and flips a static toggle, and the hover-text postfix advertises the key.
 * Both go through CanPreview to decide which containers qualify. Turning the setting off makes the
 * instance destroy itself on its next Update.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BetterBuildMenu;

// Shows the hovered container's contents as a panel by the hover prompt, with the container's
// name and fill count as its title. The items - icons, durability, quality, stack size - are
// drawn into the panel's own throwaway slots.
internal class ContainerPreview : MonoBehaviour
{
    private static readonly Color Background = new Color(0f, 0f, 0f, 0.6f);

    private const float RefreshInterval = 0.25f;
    private const float Margin = 8f;

    /// <summary>
    /// _instance is the single overlay. _on is the user's toggle and survives the overlay being
    /// destroyed and rebuilt; only disabling the setting resets it.
    /// </summary>
    private static ContainerPreview _instance;
    private static bool _on;

    private RectTransform _panel;
    private RectTransform _grid;
    private TMP_Text _title;
    /// <summary>
    /// The game's container grid supplies the slot prefab, slot spacing, title font and food
    /// colours.
    /// </summary>
    private InventoryGrid _vanillaGrid;
    private Canvas _canvas;
    /// <summary>
    /// _shown is the container last refreshed.
    /// </summary>
    private Container _shown;
    /// <summary>
    /// _width and _height are the size the slots were built for. They start at 0, so the first
    /// Refresh of any non-empty inventory rebuilds.
    /// </summary>
    private int _width;
    private int _height;
    private float _nextRefresh;

    // Toggled by the key, not held.
    public static bool On => _on && Plugin.PreviewEnabled.Value;

    public static void Ensure()
    {
        // Returns without creating anything while the setting is off or the HUD, the grid or its
        // slot prefab isn't ready, so a later call can try again.
        if (_instance != null || !Plugin.PreviewEnabled.Value) return;

        var hud = Hud.instance;
        var gridPrefab = InventoryGui.instance?.ContainerGrid;
        if (hud == null || gridPrefab == null || gridPrefab.m_elementPrefab == null) return;

        var canvas = hud.m_rootObject.GetComponentInParent<Canvas>()?.rootCanvas;
        if (canvas == null) return;

        // Full-screen overlay on the HUD's root canvas, drawn above its other children.
        var go = new GameObject("BetterBuildMenu_ContainerPreview", typeof(RectTransform));
        // Created inactive so that Awake, which reads _vanillaGrid in AddTitle, runs only when
        // go.SetActive(true) below is called, after the fields are set.
        go.SetActive(false);
        go.transform.SetParent(canvas.transform, false);
        go.transform.SetAsLastSibling();

        var container = (RectTransform)go.transform;
        container.anchorMin = Vector2.zero;
        container.anchorMax = Vector2.one;
        container.offsetMin = container.offsetMax = Vector2.zero;

        var group = go.AddComponent<CanvasGroup>();
        // The overlay spans the whole screen, so it must not catch clicks or take focus from what
        // lies beneath.
        group.blocksRaycasts = false;
        group.interactable = false;

        _instance = go.AddComponent<ContainerPreview>();
        _instance._vanillaGrid = gridPrefab;
        _instance._canvas = canvas;

        go.SetActive(true);
    }

    public static void Destroy()
    {
        if (_instance != null) Destroy(_instance.gameObject);
        _instance = null;
    }

    // Flips the toggle on a keypress; hovering is what decides whether anything is shown.
    public static void HandleInput(Player player)
    {
        // Keyboard only: with a gamepad active the key is ignored, and the hover-text line is not
        // added either.
        if (!Plugin.PreviewEnabled.Value || ZInput.IsGamepadActive()) return;
        if (!ZInput.GetKeyDown(Plugin.PreviewKey.Value)) return;

        if (!player.TakeInput() || Hud.InRadial() || Hud.IsPieceSelectionVisible()) return;

        // Only spend the key where it does something.
        if (Hovered(player) == null) return;

        _on = !_on;

        ZInput.ResetButtonStatus("GP");
    }

    // The container under the cursor that may be previewed, or null.
    public static Container Hovered(Player player)
    {
        var go = player.GetHoverObject();
        if (go == null) return null;

        // Nearest Hoverable above the collider; the container is that component or sits beside it.
        var hoverable = go.GetComponentInParent<Hoverable>() as Component;

        // Uses the hoverable itself when it is a Container, else a Container on the same
        // GameObject. Anything else yields null, which CanPreview rejects.
        var container = hoverable as Container ?? (hoverable != null ? hoverable.GetComponent<Container>() : null);
        if (!CanPreview(container)) return null;

        return container;
    }

    // Valid container, guard stone access where it's checked, and the container's own access.
    public static bool CanPreview(Container container)
    {
        // Rejects a missing container, one without an inventory, or one whose m_nview isn't valid.
        if (container == null || container.GetInventory() == null || !container.m_nview.IsValid()) return false;
        if (container.m_checkGuardStone
            && !PrivateArea.CheckAccess(container.transform.position, 0f, false, false)) return false;
        // The final say goes to the container's own access check for the local profile's player
        // id.
        return container.CheckAccess(Game.instance.GetPlayerProfile().GetPlayerID());
    }

    /// <summary>
    /// Holds one slot per grid cell in row-major order, at index y * width + x.
    /// </summary>
    private readonly List<InventoryElement> _elements = new List<InventoryElement>();

    private void Awake()
    {
        // Builds the panel once: a dark background with a vertical layout holding the title and
        // the slot grid, sized to its content by the fitter.
        var panel = new GameObject("Panel", typeof(RectTransform));
        panel.transform.SetParent(transform, false);

        _panel = (RectTransform)panel.transform;
        _panel.anchorMin = _panel.anchorMax = new Vector2(0.5f, 0.5f);
        // With the pivot at the bottom-left, the anchoredPosition set in Place is the panel's
        // lower-left corner, and the panel grows up and to the right from there.
        _panel.pivot = new Vector2(0f, 0f);

        var image = panel.AddComponent<Image>();
        image.color = Background;

        var layout = panel.AddComponent<VerticalLayoutGroup>();
        layout.childAlignment = TextAnchor.UpperCenter;
        layout.padding = new RectOffset(8, 8, 4, 8);
        layout.spacing = 4f;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;

        var fitter = panel.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        _title = AddTitle(panel.transform);

        var grid = new GameObject("Grid", typeof(RectTransform));
        grid.transform.SetParent(panel.transform, false);
        // The grid has no layout group. Rebuild sets this LayoutElement's sizes so the panel
        // reserves room for the slots it positions by hand.
        grid.AddComponent<LayoutElement>();
        _grid = (RectTransform)grid.transform;

        // Stays hidden until Update finds a hovered container.
        panel.SetActive(false);
    }

    private TMP_Text AddTitle(Transform parent)
    {
        var title = new GameObject("Name", typeof(RectTransform));

        // Inactive while the text component is set up.
        title.SetActive(false);
        title.transform.SetParent(parent, false);

        var text = title.AddComponent<TextMeshProUGUI>();

        // Same font as the inventory slots' amount text.
        var reference = _vanillaGrid.m_elementPrefab.GetComponent<InventoryElement>()?.m_amount;
        // If the prefab has no InventoryElement or amount text, the text keeps TextMeshPro's
        // default font.
        if (reference != null)
        {
            text.font = reference.font;
            text.fontSharedMaterial = reference.fontSharedMaterial;
        }

        text.fontSize = 22f;
        text.alignment = TextAlignmentOptions.Left;
        text.textWrappingMode = TextWrappingModes.NoWrap;
        text.raycastTarget = false;

        title.SetActive(true);
        return text;
    }

    private void Update()
    {
        if (!Plugin.PreviewEnabled.Value)
        {
            _on = false;
            Destroy();
            return;
        }

        // Hover is the only trigger - the toggle decides whether show-on-hover applies at all.
        var container = Visible() ? Hovered(Player.m_localPlayer) : null;

        // Changes activation only when the state differs, instead of calling SetActive every
        // frame.
        if (_panel.gameObject.activeSelf != (container != null))
            _panel.gameObject.SetActive(container != null);

        if (container == null)
        {
            // Forgetting _shown makes the next hovered container refresh at once, even when it is
            // the same one.
            _shown = null;
            return;
        }

        // Reshow immediately when the hovered container changes, otherwise on a budget.
        if (container != _shown || Time.unscaledTime >= _nextRefresh)
        {
            _shown = container;
            Refresh(container);
        }

        // The scale is clamped, so a setting of 5 becomes 3. It is applied every frame, so changes
        // to the setting show up live.
        var scale = Mathf.Clamp(Plugin.PreviewScale.Value, 0.2f, 3f);
        _panel.localScale = new Vector3(scale, scale, 1f);

        Place();
    }

    // Hidden while a menu, map, text viewer or the piece selection is open.
    private static bool Visible()
    {
        var player = Player.m_localPlayer;
        var hud = Hud.instance;
        return On
            && player != null
            && !player.IsDead()
            && hud != null
            && hud.m_rootObject.activeInHierarchy
            && !InventoryGui.IsVisible()
            && !Hud.IsPieceSelectionVisible()
            && !Menu.IsVisible()
            && !Minimap.IsOpen()
            && !(TextViewer.instance && TextViewer.instance.IsVisible());
    }

    // Above the hover prompt with a small gap, its left edge on the name's. Runs every frame.
    private void Place()
    {
        var parent = (RectTransform)transform;

        var name = Hud.instance.m_hoverName;
        var bounds = name.textBounds;

        // textBounds is in the text's own space; with no text the transform's position stands in.
        var topLeft = bounds.size.y > 0f
            ? name.rectTransform.TransformPoint(new Vector3(bounds.min.x, bounds.max.y, 0f))
            : name.rectTransform.position;

        // Converts through screen space because the hover name and the overlay may sit on canvases
        // with different cameras.
        var screen = RectTransformUtility.WorldToScreenPoint(
            EventCamera(name.canvas?.rootCanvas), topLeft);

        // If the point can't be mapped, the panel keeps its last position. Otherwise Margin lifts
        // it 8 units above the name's top edge.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            parent, screen, EventCamera(_canvas), out var local))
            _panel.anchoredPosition = local + new Vector2(0f, Margin);
    }

    private static Camera EventCamera(Canvas canvas)
    {
        // Screen-space overlay canvases render without a camera, and null is what the
        // RectTransformUtility conversions take for that case.
        return canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay
            ? null : canvas.worldCamera;
    }

    private void Refresh(Container container)
    {
        // The budget is reset here, so an immediate refresh caused by a container change also
        // restarts the quarter-second wait.
        _nextRefresh = Time.unscaledTime + RefreshInterval;

        var inventory = container.GetInventory();
        int width = inventory.GetWidth();
        int height = inventory.GetHeight();

        // Slots are rebuilt only on a size change. Otherwise the existing slots are cleared and
        // refilled.
        if (width != _width || height != _height) Rebuild(width, height);

        var localized = Localization.instance.Localize(container.GetHoverName());
        // Example: a 5 by 4 inventory where NrOfItems returns 7 shows its localized name followed
        // by 7/20 in grey.
        _title.text = $"{localized}  <color=#B0B0B0>{inventory.NrOfItems()}/{width * height}</color>";

        foreach (var element in _elements) Clear(element);

        foreach (var item in inventory.GetAllItems())
        {
            var pos = item.m_gridPos;
            // Items whose grid position lies outside the current size are skipped rather than
            // indexing past the slot list.
            if (pos.x < 0 || pos.x >= width || pos.y < 0 || pos.y >= height) continue;

            Show(_elements[pos.y * width + pos.x], item);
        }
    }

    // The grid is a fixed-size block of throwaway slots, rebuilt when the inventory size changes.
    private void Rebuild(int width, int height)
    {
        _width = width;
        _height = height;

        foreach (var element in _elements) Destroy(element.gameObject);
        _elements.Clear();

        var space = _vanillaGrid.m_elementSpace;

        var sizing = _grid.GetComponent<LayoutElement>();
        // Example: with an element space of 70, a 5 by 4 inventory reserves 350 by 280 units.
        sizing.minWidth = sizing.preferredWidth = width * space;
        sizing.minHeight = sizing.preferredHeight = height * space;

        for (int y = 0; y < height; ++y)
        {
            for (int x = 0; x < width; ++x)
            {
                var slot = Instantiate(_vanillaGrid.m_elementPrefab, _grid, false);
                slot.name = $"Slot {x},{y}";

                var rect = (RectTransform)slot.transform;
                rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                // Slots are anchored at the grid's top-left with their centres half a space in.
                // With a space of 70, slot (1,0) lands at (105, -35).
                rect.anchoredPosition = new Vector2((x + 0.5f) * space, -(y + 0.5f) * space);

                var binding = slot.transform.Find("binding")?.GetComponent<TMP_Text>();
                if (binding != null) binding.enabled = false;

                var element = slot.GetComponent<InventoryElement>();
                element.Initialize(x, y);
                element.m_selected.SetActive(false);
                _elements.Add(element);
            }
        }
    }

    private static void Clear(InventoryElement element)
    {
        // Hides every marker a slot can show. m_equiped and m_queued are only ever hidden, since
        // Show never turns them on.
        element.m_icon.enabled = false;
        element.m_amount.enabled = false;
        element.m_quality.enabled = false;
        element.m_durability.gameObject.SetActive(false);
        element.m_equiped.enabled = false;
        element.m_queued.enabled = false;
        element.m_noteleport.enabled = false;
        element.m_food.enabled = false;
    }

    private void Show(InventoryElement element, ItemDrop.ItemData item)
    {
        var shared = item.m_shared;

        element.m_icon.enabled = true;
        element.m_icon.sprite = item.GetIcon();
        element.m_icon.color = Color.white;

        // The bar appears only for worn items; a durable item at full durability shows none.
        bool durable = shared.m_useDurability && item.m_durability < item.GetMaxDurability();
        element.m_durability.gameObject.SetActive(durable);
        if (durable)
        {
            // A fully depleted item shows a full red bar instead of an empty one.
            element.m_durability.SetValue(item.m_durability <= 0f ? 1f : item.GetDurabilityPercentage());
            if (item.m_durability <= 0f) element.m_durability.SetColor(Color.red);
            else element.m_durability.ResetColor();
        }

        // Non-teleportable items get the mark unless the TeleportAll global key is set. With no
        // ZoneSystem instance, the mark shows.
        element.m_noteleport.enabled = !shared.m_teleportable
            && (!ZoneSystem.instance || !ZoneSystem.instance.GetGlobalKey(GlobalKeys.TeleportAll));

        bool foodful = shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable
            && (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f);
        element.m_food.enabled = foodful;
        if (foodful)
        {
            // Picks the dominant stat. Eitr colour applies when health and stamina are both under
            // half of eitr, health colour when stamina is under half of health, and stamina colour
            // when health is under half of stamina; otherwise white. Example: food 30, stamina 10,
            // eitr 0 gives the health colour.
            element.m_food.color =
                shared.m_food < shared.m_foodEitr / 2f && shared.m_foodStamina < shared.m_foodEitr / 2f
                    ? _vanillaGrid.m_foodEitrColor
                : shared.m_foodStamina < shared.m_food / 2f ? _vanillaGrid.m_foodHealthColor
                : shared.m_food < shared.m_foodStamina / 2f ? _vanillaGrid.m_foodStaminaColor
                : Color.white;
        }

        element.m_quality.enabled = shared.m_maxQuality > 1;
        // A quality number appears only when the item's max quality is above 1.
        if (shared.m_maxQuality > 1) element.m_quality.text = item.m_quality.ToString();

        element.m_amount.enabled = shared.m_maxStackSize > 1;
        if (shared.m_maxStackSize > 1)
            element.m_amount.text = $"{item.m_stack}/{shared.m_maxStackSize}";
    }
}

[HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.Update))]
internal static class PlayerUpdatePreviewPatch
{
    // Handles the preview key for the local player before its own update runs.
    private static void Prefix(Player __instance)
    {
        // Only the local player's update reads the key, so other players' updates never flip the
        // shared toggle.
        if (__instance == Player.m_localPlayer) ContainerPreview.HandleInput(__instance);
    }
}

// Appends a "[Key] Preview contents" / "Hide contents" line to the container's hover text.
[HarmonyLib.HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
internal static class ContainerGetHoverTextPatch
{
    private static void Postfix(Container __instance, ref string __result)
    {
        // Applies the same setting, gamepad and CanPreview checks as the key handling, so the line
        // appears only on containers the key can act on. The label follows the current toggle.
        if (!Plugin.PreviewEnabled.Value || ZInput.IsGamepadActive()
            || !ContainerPreview.CanPreview(__instance)) return;

        var state = ContainerPreview.On ? "Hide contents" : "Preview contents";
        __result += $"\n[<color=yellow><b>{Plugin.PreviewKey.Value}</b></color>] {state}";
    }
}
