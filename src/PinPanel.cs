/*
 * Keeps a column of pinned building pieces on screen, in step with the local player's saved pin
 * list and inventory. Ensure creates the host object once the hud has a requirement slot, and that
 * first slot becomes the template for every cell. Each frame, Update rebuilds the rows whenever
 * the player or the raw pin string from Pins changes, then places and scales the column and
 * rereads item counts every quarter second. The build menu reads the column through Left and
 * HoveredPin, and KeepMenuClear calls MenuSize.Apply when the column's left edge changes. Clicks
 * on a row go to Pins, and the next Update notices the changed string.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BetterBuildMenu;

/// <summary>
/// Pinned pieces, stacked in a fixed column. Lives on its own canvas, independent of the
/// build menu's refresh cycle.
///
/// Each pin is built from the hud's requirement slot: a header with a hover-revealed close
/// button and the localized name, and a row of requirement slots with live inventory counts
/// followed by the piece's own icon.
///
/// The column hangs below the small minimap's bottom-right corner and shrinks, down to a
/// minimum scale, so that it stays above the key hints.
/// </summary>
internal class PinPanel : MonoBehaviour
{
    /// <summary>
    /// Seconds of unscaled time between count refreshes, so counts keep updating while game time is
    /// slowed or stopped.
    /// </summary>
    private const float RefreshInterval = 0.25f;
    private const float CloseSize = 18f;
    private const float BottomMargin = 10f;
    /// <summary>
    /// Floor for the fitted scale: fitting never shrinks the column below this, though a configured
    /// scale under it is kept.
    /// </summary>
    private const float MinScale = 0.3f;

    private static readonly Color Background = new(0f, 0f, 0f, 0.45f);
    private static readonly Color BackgroundHover = new(0.35f, 0.1f, 0.1f, 0.6f);
    /// <summary>
    /// Tint for an amount whose inventory count is below what the piece needs.
    /// </summary>
    private static readonly Color Short = new(1f, 0.4f, 0.35f);

    /// <summary>
    /// The pin under the pointer, so the build menu leaves a right click on it alone.
    /// </summary>
    public static string? HoveredPin { get; private set; }

    /// <summary>
    /// The one live panel; Ensure returns early while it is set, and Destroy clears it before Unity
    /// actually removes the object.
    /// </summary>
    private static PinPanel? _instance;

    /// <summary>
    /// Builds the panel once the hud is up.
    /// </summary>
    public static void Ensure()
    {
        // Calling again after the panel exists, or while pins are disabled, does nothing.
        if (_instance != null || !Plugin.PinsEnabled.Value)
        {
            return;
        }

        var hud = Hud.instance;
        // Every cell is cloned from the first requirement slot, so a hud without one cannot host
        // the panel.
        if (hud == null || hud.m_requirementItems.Length == 0)
        {
            return;
        }

        // Hosting on the root canvas lets the full-stretch host cover the whole screen, so Place
        // can map other canvases' points into it.
        var canvas = hud.m_rootObject.GetComponentInParent<Canvas>()?.rootCanvas;
        if (canvas == null)
        {
            return;
        }

        var host = new GameObject("BetterBuildMenu_Pins", typeof(RectTransform));
        host.transform.SetParent(canvas.transform, false);
        // Last sibling, so the panel draws over the canvas's other children.
        host.transform.SetAsLastSibling();
        var rect = (RectTransform)host.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        // A separate Canvas with a GraphicRaycaster makes the row and close graphics receive
        // pointer events for their input handlers.
        host.AddComponent<Canvas>();
        host.AddComponent<GraphicRaycaster>();

        // AddComponent runs Awake at once on this active object, so _content exists here; template
        // and canvas are set before the first Update.
        _instance = host.AddComponent<PinPanel>();
        _instance._template = hud.m_requirementItems[0];
        _instance._canvas = canvas;
    }

    /// <summary>
    /// The pins column's left edge in the frame of the window's parent, relative to its
    /// center; there only while the column is shown.
    /// </summary>
    public static float? Left(RectTransform window)
    {
        if (_instance == null || !_instance._content.gameObject.activeInHierarchy)
        {
            return null;
        }

        // Corner 0 of GetWorldCorners is bottom-left; its x, mapped into the parent and offset by
        // the parent rect's center, is the left edge measured from that center.
        var windowRoot = (RectTransform)window.parent;
        _instance._content.GetWorldCorners(_instance._corners);
        return windowRoot.InverseTransformPoint(_instance._corners[0]).x - windowRoot.rect.center.x;
    }

    public static void Destroy()
    {
        if (_instance != null)
        {
            // Unity defers the destroy; the old panel's extra Update bails out because _instance
            // is nulled below.
            Destroy(_instance.gameObject);
        }

        _instance = null;
    }

    /// <summary>
    /// Each shown requirement paired with the amount label that Refresh rewrites; filled by AddPin
    /// and cleared on Rebuild.
    /// </summary>
    private readonly List<(Piece.Requirement Requirement, TMP_Text Amount)> _amounts = [];

    /// <summary>
    /// Scratch buffer for GetWorldCorners, shared by Left, Place and UpdateHintsTop.
    /// </summary>
    private readonly Vector3[] _corners = new Vector3[4];
    private readonly List<Graphic> _hintGraphics = [];
    private RectTransform _content = null!;
    private Canvas _canvas = null!;
    /// <summary>
    /// Last mapped bottom-right corner of the small minimap; kept while the minimap is hidden, and
    /// null until it has been seen.
    /// </summary>
    private Vector2? _mapCorner;
    /// <summary>
    /// Highest key-hint top found so far, in panel coordinates; UpdateHintsTop only raises it and
    /// nothing resets it.
    /// </summary>
    private float? _hintsTop;
    /// <summary>
    /// True after the piece selection has been open for a frame, so the first open frame only
    /// records _left without reapplying the menu size.
    /// </summary>
    private bool _menuOpen;
    private float? _left;
    private GameObject _template = null!;
    /// <summary>
    /// Together with _builtFrom, records which player and raw pin string the current rows came
    /// from; a mismatch in Update triggers Rebuild.
    /// </summary>
    private Player? _builtFor;
    private string? _builtFrom;
    private float _nextRefresh;

    private void Awake()
    {
        var column = new GameObject("Content", typeof(RectTransform));
        column.transform.SetParent(transform, false);
        _content = (RectTransform)column.transform;
        _content.anchorMin = _content.anchorMax = new Vector2(0.5f, 0.5f);
        // Top-right pivot: Place's anchored position is where the column's top-right corner hangs,
        // and the column grows left and down from it.
        _content.pivot = new Vector2(1f, 1f);

        var layout = column.AddComponent<VerticalLayoutGroup>();
        layout.childAlignment = TextAnchor.UpperRight;
        layout.spacing = 3f;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;

        var sizeFitter = column.AddComponent<ContentSizeFitter>();
        // Preferred-size fitting gives the column a real rect height, which Place divides by when
        // fitting the scale.
        sizeFitter.horizontalFit = sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    private void Update()
    {
        // A destroyed panel gets one more Update before it goes; it must not rebuild the column.
        if (_instance != this)
        {
            return;
        }

        if (!Plugin.PinsEnabled.Value)
        {
            Destroy();
            return;
        }

        var player = Player.m_localPlayer;
        var shown = player != null
                    && Hud.instance != null
                    && Hud.instance.m_rootObject.activeInHierarchy;

        if (shown)
        {
            // Comparing the raw string catches pins changed by Pins.Toggle or Unpin, or another
            // character, without any event.
            if (player != _builtFor || Pins.Raw(player!) != _builtFrom)
            {
                Rebuild(player!);
            }
        }

        // An empty pin list hides the column even with the hud up.
        shown &= _content.childCount > 0;

        if (_content.gameObject.activeSelf != shown)
        {
            _content.gameObject.SetActive(shown);
        }

        if (shown)
        {
            Place();
        }

        // Runs while hidden too, so the column disappearing also counts as a change of its left
        // edge.
        KeepMenuClear();

        if (!shown)
        {
            return;
        }

        // Refresh pushes _nextRefresh ahead, and the hint limit is re-measured on the same
        // quarter-second cycle.
        if (Time.unscaledTime >= _nextRefresh)
        {
            Refresh(player!);
            UpdateHintsTop();
        }
    }

    private void Place()
    {
        var panel = (RectTransform)transform;
        var map = Minimap.instance;

        // Only a visible small minimap gives a corner; corner 3 is bottom-right, taken through
        // screen space because the two canvases may use different cameras.
        if (map != null && map.m_smallRoot.activeInHierarchy)
        {
            var mapRect = map.m_mapImageSmall.rectTransform;
            mapRect.GetWorldCorners(_corners);
            var bottomRight = RectTransformUtility.WorldToScreenPoint(
                EventCamera(mapRect.GetComponentInParent<Canvas>()?.rootCanvas), _corners[3]);

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    panel, bottomRight, EventCamera(_canvas), out var cornerInPanel))
            {
                _mapCorner = cornerInPanel;
            }
        }

        // Without a known minimap corner the column hangs from the panel's top-right; the
        // configured offset then shifts it either way.
        var corner = (_mapCorner ?? new Vector2(panel.rect.xMax, panel.rect.yMax))
                     + Plugin.PinsOffset.Value;
        _content.anchoredPosition = corner;

        var scale = Mathf.Clamp(Plugin.PinsScale.Value, 0.2f, 3f);
        // The lower limit is the higher of the panel's bottom and the key hints' top, raised by
        // the margin.
        var limit = Mathf.Max(panel.rect.yMin, _hintsTop ?? float.NegativeInfinity) + BottomMargin;
        var height = _content.rect.height;

        if (height > 0f)
        {
            // Height is the unscaled rect height. Example: corner.y 400, limit -300, height 1000
            // gives 0.7, so a configured 1 becomes 0.7; height 3000 gives 0.23, raised to 0.3.
            scale = Mathf.Min(scale, Mathf.Max((corner.y - limit) / height, MinScale));
        }

        _content.localScale = new Vector3(scale, scale, 1f);
    }

    /// <summary>
    /// Re-applies the build menu's size whenever the column's left edge appears, disappears
    /// or moves while the piece selection stays open.
    /// </summary>
    private void KeepMenuClear()
    {
        var buildUi = Hud.instance?.m_buildUi;
        // Cleared as soon as the selection closes, so each reopening starts with a fresh first
        // frame.
        _menuOpen &= Hud.IsPieceSelectionVisible();

        if (buildUi == null || !Hud.IsPieceSelectionVisible()
                            || buildUi.transform.Find("bar") is not RectTransform barRect)
        {
            return;
        }

        var left = Left(barRect);
        // Moves under one unit are ignored, so small layout jitter does not reapply the size every
        // frame.
        var dirty = left.HasValue != _left.HasValue
                    || (left.HasValue && Mathf.Abs(left.Value - _left!.Value) >= 1f);
        _left = left;

        if (_menuOpen && dirty)
        {
            MenuSize.Apply(buildUi);
        }

        _menuOpen = true;
    }

    /// <summary>
    /// Raises the bottom limit of the pins column to the highest top edge among the visible
    /// key hint graphics that reach into the column's horizontal span.
    /// </summary>
    private void UpdateHintsTop()
    {
        if (KeyHints.instance is not { } hints)
        {
            return;
        }

        var panel = (RectTransform)transform;
        var camera = EventCamera(hints.GetComponentInParent<Canvas>()?.rootCanvas);
        // With the top-right pivot the column spans width times scale to the left of its anchored
        // position; the scale is the configured one, clamped as in Place.
        var left = _content.anchoredPosition.x
                   - _content.rect.width * Mathf.Clamp(Plugin.PinsScale.Value, 0.2f, 3f);
        // Gathers only active children into the reused list.
        hints.GetComponentsInChildren(false, _hintGraphics);

        foreach (var graphic in _hintGraphics)
        {
            // Disabled or fully transparent graphics don't count.
            if (!graphic.enabled || graphic.color.a <= 0f)
            {
                continue;
            }

            graphic.rectTransform.GetWorldCorners(_corners);
            // Corners 1 and 2 are the top-left and top-right.
            var topLeft = RectTransformUtility.WorldToScreenPoint(camera, _corners[1]);
            var topRight = RectTransformUtility.WorldToScreenPoint(camera, _corners[2]);

            // A hint counts only if both top corners map into the panel and its right end reaches
            // the column; with the column's left at -200, a hint ending at -250 is skipped.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    panel, topLeft, EventCamera(_canvas), out var inPanel)
                || !RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    panel, topRight, EventCamera(_canvas), out var inPanelRight)
                || inPanelRight.x < left)
            {
                continue;
            }

            if (_hintsTop.HasValue && inPanel.y <= _hintsTop)
            {
                continue;
            }

            _hintsTop = inPanel.y;
        }
    }

    private static Camera? EventCamera(Canvas? canvas) =>
        canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

    private void Rebuild(Player player)
    {
        _builtFor = player;
        _builtFrom = Pins.Raw(player);
        _amounts.Clear();
        // The hovered row is about to be destroyed and may never send its pointer-exit.
        HoveredPin = null;

        foreach (Transform child in _content)
        {
            Destroy(child.gameObject);
        }

        // Destroy is deferred to the end of the frame, so the old rows are detached now
        // to keep them out of the new layout.
        _content.DetachChildren();

        foreach (var name in Pins.Names(player))
        {
            // Names without a prefab or a Piece component get no row but stay in the saved list.
            var piece = ZNetScene.instance?.GetPrefab(name)?.GetComponent<Piece>();

            if (piece != null)
            {
                AddPin(name, piece);
            }
        }

        // Fills the new labels at once instead of waiting up to a refresh interval.
        Refresh(player);
    }

    private void AddPin(string name, Piece piece)
    {
        var row = new GameObject(name, typeof(RectTransform));
        row.transform.SetParent(_content, false);
        row.AddComponent<LayoutElement>().flexibleWidth = 0f;
        var background = row.AddComponent<Image>();
        background.color = Background;

        var rows = row.AddComponent<VerticalLayoutGroup>();
        rows.childAlignment = TextAnchor.UpperRight;
        rows.padding = new RectOffset(4, 4, 2, 4);
        rows.spacing = 1f;
        rows.childControlWidth = rows.childControlHeight = true;
        rows.childForceExpandWidth = rows.childForceExpandHeight = false;

        // The header sits above the slots and holds the close button and the name.
        var header = new GameObject("Header", typeof(RectTransform));
        header.transform.SetParent(row.transform, false);
        header.AddComponent<LayoutElement>().flexibleWidth = 1f;
        var headerLayout = header.AddComponent<HorizontalLayoutGroup>();
        headerLayout.childAlignment = TextAnchor.MiddleRight;
        headerLayout.spacing = 8f;
        headerLayout.childControlWidth = headerLayout.childControlHeight = true;
        headerLayout.childForceExpandWidth = headerLayout.childForceExpandHeight = false;

        var close = AddClose(header.transform, name);

        var input = row.AddComponent<UIInputHandler>();
        // Right click unpins, which changes the raw string, so the next Update rebuilds the
        // column.
        input.m_onLeftClick = _ => Pins.Select(name);
        input.m_onRightClick = _ => Pins.Unpin(name);
        input.m_onPointerEnter = _ =>
        {
            background.color = BackgroundHover;
            close.enabled = true;
            HoveredPin = name;
        };
        input.m_onPointerExit = _ =>
        {
            background.color = Background;
            close.enabled = false;

            // Cleared only if this row still owns it, since another row's enter may have run
            // first.
            if (HoveredPin == name)
            {
                HoveredPin = null;
            }
        };

        AddLabel(header.transform, Localization.instance.Localize(piece.m_name));

        var segments = new GameObject("Row", typeof(RectTransform));
        segments.transform.SetParent(row.transform, false);
        var layout = segments.AddComponent<HorizontalLayoutGroup>();
        layout.childAlignment = TextAnchor.MiddleRight;
        layout.spacing = 2f;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;

        foreach (var requirement in piece.m_resources)
        {
            // Requirements with no item or a level-0 amount of zero get no slot; the same
            // GetAmount(0) is what Refresh shows.
            if (requirement.m_resItem == null || requirement.GetAmount(0) <= 0)
            {
                continue;
            }

            var item = requirement.m_resItem.m_itemData;
            var slot = AddSlot(segments.transform, item.GetIcon(),
                               Localization.instance.Localize(item.m_shared.m_name));

            // AddSlot hid the amount label; it is turned back on only for requirement slots and
            // kept unwrapped so "have/need" stays on one line.
            if (slot.Find("res_amount")?.GetComponent<TMP_Text>() is { } amount)
            {
                amount.gameObject.SetActive(true);
                amount.textWrappingMode = TextWrappingModes.NoWrap;
                _amounts.Add((requirement, amount));
            }
        }

        // The last slot shows the piece itself and keeps its amount label hidden.
        AddSlot(segments.transform, piece.m_icon, Localization.instance.Localize(piece.m_name));
    }

    /// <summary>
    /// The close cross, shown on hover, darker under the pointer. Either click unpins.
    /// </summary>
    private static Image AddClose(Transform header, string name)
    {
        var go = new GameObject("Close", typeof(RectTransform));
        go.transform.SetParent(header, false);
        var size = go.AddComponent<LayoutElement>();
        size.minWidth = size.preferredWidth = CloseSize;
        size.minHeight = size.preferredHeight = CloseSize;

        // Hidden until the pin is hovered.
        var image = go.AddComponent<Image>();
        image.sprite = CloseIcon.Sprite;
        image.color = Color.white;
        image.enabled = false;

        var input = go.AddComponent<UIInputHandler>();
        input.m_onLeftClick = _ => Pins.Unpin(name);
        input.m_onRightClick = _ => Pins.Unpin(name);
        input.m_onPointerEnter = _ => image.color = CloseIcon.HoverColor;
        input.m_onPointerExit = _ => image.color = Color.white;
        return image;
    }

    /// <summary>
    /// The pin's name, in the font and material of the slot's amount label, without wrapping.
    /// </summary>
    private void AddLabel(Transform parent, string text)
    {
        var go = new GameObject("Name", typeof(RectTransform));
        // Built inactive and enabled after setup, so the text appears fully configured.
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        var label = go.AddComponent<TextMeshProUGUI>();

        // Without the template's amount label the text keeps TextMeshPro's default font.
        if (_template.transform.Find("res_amount")?.GetComponent<TMP_Text>() is { } template)
        {
            label.font = template.font;
            label.fontSharedMaterial = template.fontSharedMaterial;
        }

        label.fontSize = 20f;
        label.alignment = TextAlignmentOptions.Right;
        label.textWrappingMode = TextWrappingModes.NoWrap;
        label.raycastTarget = false;
        label.text = text;

        // Flexible, so the name takes up the header's remaining width.
        go.AddComponent<LayoutElement>().flexibleWidth = 1f;
        go.SetActive(true);
    }

    private Transform AddSlot(Transform parent, Sprite? icon, string tooltip)
    {
        // The template's size is read before cloning, and the LayoutElement holds each clone to it
        // inside the layout groups.
        var size = ((RectTransform)_template.transform).rect.size;
        var slot = Instantiate(_template, parent, false);
        slot.name = "Slot";
        slot.SetActive(true);

        var layout = slot.AddComponent<LayoutElement>();
        layout.preferredWidth = layout.minWidth = size.x;
        layout.preferredHeight = layout.minHeight = size.y;

        var iconImage = slot.transform.Find("res_icon")?.GetComponent<Image>();
        if (iconImage != null)
        {
            iconImage.gameObject.SetActive(true);
            iconImage.sprite = icon;
            iconImage.color = Color.white;
        }

        // Name and amount labels from the template are hidden by default.
        slot.transform.Find("res_name")?.gameObject.SetActive(false);
        slot.transform.Find("res_amount")?.gameObject.SetActive(false);

        if (slot.GetComponent<UITooltip>() is { } tip)
        {
            tip.m_text = tooltip;
        }

        return slot.transform;
    }

    private void Refresh(Player player)
    {
        _nextRefresh = Time.unscaledTime + RefreshInterval;
        var inventory = player.GetInventory();

        foreach (var (requirement, text) in _amounts)
        {
            // Unity's equality treats a destroyed label as null, so labels already destroyed are
            // skipped.
            if (text == null)
            {
                continue;
            }

            // Counts match by the item's shared name, so every stack of that item is included.
            var have = inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name);
            var need = requirement.GetAmount(0);
            text.text = $"{have}/{need}";
            // Example: 3 held of 5 needed shows "3/5" in the short tint, while 5 of 5 shows white.
            text.color = have >= need ? Color.white : Short;
        }
    }
}
