/*
 * Builds a search results panel beside the tag list container, past its right edge, moves the
 * search field and the special buttons on top of it, and shows the visible piece buttons in a
 * fixed pool of reusable rows. One static instance is made by Apply and removed by Destroy.
 * Destroy first puts the field back and restores the stock rects that were remembered before the
 * layout changed. Show is the single render path: it sizes the row pool from the list height,
 * reads the results and highlight, clamps the scroll offset, then refills rows, scrollbar, message
 * and footer. The wheel, the scrollbar and highlight changes only move the offset and call Show
 * again, and the rows forward hover and click to the build UI.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BetterBuildMenu;

// The search results panel: a column beside the palette listing the pieces
// that match the search, one row each.
internal class SearchColumn : MonoBehaviour, IScrollHandler
{
    /// <summary>
    /// Horizontal gap between the container's right edge and the panel; also the fallback spacing
    /// between the search field and the special buttons.
    /// </summary>
    public const float Gap = 10;
    public const float MinWidth = 120; // at least one piece across

    /// <summary>
    /// Create looks up this name to find a panel left over from an earlier load.
    /// </summary>
    private const string ObjectName = "BetterBuildMenu_SearchColumn";
    /// <summary>
    /// Name of the hidden child that Remember attaches to a rect to hold its stock layout.
    /// </summary>
    private const string OriginalName = "BetterBuildMenu_Original";
    /// <summary>
    /// Trimmed search text shorter than this does not count as searching, so no "No matches"
    /// message appears.
    /// </summary>
    private const int MinChars = 2;
    /// <summary>
    /// Each row takes RowHeight plus RowSpacing, 35 units, which Show uses to work out how many
    /// rows fit.
    /// </summary>
    private const float RowHeight = 34;
    private const float RowSpacing = 1;
    private const float Padding = 4;
    private const float IconSize = 30;
    private const float FontSize = 17;        // the game's piece name size
    private const float SmallFontSize = 14;
    private const float FooterHeight = 20;

    /// <summary>
    /// Fill for rows that are not highlighted.
    /// </summary>
    private static readonly Color Clear = new(1, 1, 1, 0);
    private static readonly Color Dim = new(1, 1, 1, 0.55f);

    /// <summary>
    /// The single live panel; every static entry point checks it for null first.
    /// </summary>
    private static SearchColumn _instance;

    private BuildUi _ui;
    private RectTransform _column;
    private RectTransform _list;
    private TMP_Text _style; // the search field's, for the labels
    private TMP_Text _message;
    private TMP_Text _footer;
    private Scrollbar _scrollbar;
    private float _scrollbarWidth;
    private int _offset; // first result shown
    private string _text; // last search, to reset the offset
    /// <summary>
    /// Set by Show when the trimmed text reaches MinChars; gates IsListing and the empty message.
    /// </summary>
    private bool _searching;
    private readonly List<Row> _rows = new();
    /// <summary>
    /// Result buttons in display order; the rows show a window of this list starting at _offset.
    /// </summary>
    private readonly List<BuildUiPieceButton> _results = new();
    /// <summary>
    /// The highlight Show last reacted to, so the view only scrolls to follow it when it changes.
    /// </summary>
    private BuildUiPieceButton _lastHighlight;

    // True while the panel has matches to show.
    public static bool IsListing =>
        _instance != null && _instance._column.gameObject.activeInHierarchy &&
        _instance._searching && _instance._results.Count > 0;

    // width <= 0 removes the panel and restores the stock layout
    public static void Apply(BuildUi ui, float width)
    {
        if (width <= 0)
        {
            Destroy();
            return;
        }
        // Create assigns _instance, so the lines below work on the new panel.
        if (_instance == null) Create(ui);
        // With anchors on the container's right edge, these offsets start the column Gap units
        // past that edge and make it width wide; zero vertical offsets give it full height. A
        // width of 300 puts its right edge at 310.
        _instance._column.offsetMin = new Vector2(Gap, 0);
        _instance._column.offsetMax = new Vector2(Gap + width, 0);
        // Runs on every resize, so the special buttons are placed again against the new right
        // edge.
        _instance.TakeField();
    }

    // An enable may come after the sizing pass, so size here too.
    public static void Refresh(BuildUi ui)
    {
        if (_instance == null)
        {
            if (Plugin.ColumnEnabled.Value) MenuSize.Apply(ui);
            // If the sizing call made no panel, there is nothing to refresh.
            if (_instance == null) return;
        }
        _instance.TakeField();
        if (_instance._column.gameObject.activeInHierarchy) _instance.Show();
    }

    public static void Destroy()
    {
        if (_instance == null) return;
        // The field goes back to its stock row first; as a child of the column it would otherwise
        // be destroyed with it.
        _instance.ReturnField();
        var go = _instance._column.gameObject;
        // Object.Destroy is deferred to the end of the frame, so detaching takes the panel out of
        // the container at once and a lookup by name in the same frame no longer finds it.
        go.transform.SetParent(null);
        Destroy(go);
        _instance = null;
    }

    // true while the mouse is over the panel; button is the row under it, if any
    public static bool UnderMouse(out BuildUiPieceButton button)
    {
        button = null;
        if (_instance == null || !_instance._list.gameObject.activeInHierarchy) return false;
        var mouse = ZInput.pointerPosition;
        // A screen space overlay canvas needs a null camera for the rectangle test; other modes
        // use the canvas's world camera.
        var canvas = _instance._ui.GetComponentInParent<Canvas>()?.rootCanvas;
        var camera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay
            ? null : canvas.worldCamera;
        // Returns true once the pointer is over the panel, even between rows or over the footer,
        // where button stays null.
        if (!RectTransformUtility.RectangleContainsScreenPoint(
                (RectTransform)_instance.transform, mouse, camera)) return false;
        foreach (var row in _instance._rows)
        {
            // Hidden rows are skipped and the first row under the pointer wins.
            if (row.GameObject.activeSelf &&
                RectTransformUtility.RectangleContainsScreenPoint(
                    (RectTransform)row.GameObject.transform, mouse, camera))
            {
                button = row.Button;
                break;
            }
        }
        return true;
    }

    // the panel hangs off the right edge of the tag list container
    private static void Create(BuildUi ui)
    {
        var parent = ui.m_tagListContainer;
        // Looked up before the new object exists, so it cannot return the panel being made.
        var stale = parent.Find(ObjectName); // survived a mod reload
        var go = new GameObject(ObjectName, typeof(RectTransform));
        // The container's layout group must not place the panel; its anchors do.
        go.AddComponent<LayoutElement>().ignoreLayout = true;
        var column = (RectTransform)go.transform;
        column.SetParent(parent, false);
        column.anchorMin = new Vector2(1, 0);
        column.anchorMax = new Vector2(1, 1);
        // A left pivot with right-edge anchors makes the offsets grow the column rightward from
        // the container.
        column.pivot = new Vector2(0, 0.5f);

        // a flat backing so the panel reads as one surface
        var backing = new GameObject("Results", typeof(RectTransform));
        var backingRect = (RectTransform)backing.transform;
        backingRect.SetParent(column, false);
        // The remembered stock rect, if the layout was already changed. The palette's top inset is
        // zeroed later. The memory holds no Image, so the look is read from the palette itself.
        var original = Original((RectTransform)ui.m_tagListScrollRect.transform);
        backingRect.anchorMin = Vector2.zero;
        backingRect.anchorMax = Vector2.one;
        // The backing spans the column's width but takes the palette's stock top and bottom
        // insets. Offsets depend only on anchoredPosition, sizeDelta and pivot, so the remembered
        // copy gives the stock values.
        backingRect.offsetMin = new Vector2(0, original.offsetMin.y);
        backingRect.offsetMax = new Vector2(0, original.offsetMax.y);
        var backdrop = backing.AddComponent<Image>();
        // The backing copies the palette's sprite and tint when the palette has an Image, and
        // falls back to translucent black otherwise.
        if (ui.m_tagListScrollRect.TryGetComponent<Image>(out var source))
        {
            backdrop.sprite = source.sprite;
            backdrop.type = source.type;
            backdrop.color = source.color;
            backdrop.pixelsPerUnitMultiplier = source.pixelsPerUnitMultiplier;
        }
        else backdrop.color = new Color(0, 0, 0, 0.4f);

        // The component sits on the backing, so its rect is the one UnderMouse tests.
        _instance = backing.AddComponent<SearchColumn>();
        _instance._ui = ui;
        _instance._column = column;
        // Set before any AddLabel call, so every label copies the field's font, material and
        // colour.
        _instance._style = ui.m_searchField.textComponent;

        var content = new GameObject("List", typeof(RectTransform));
        _instance._list = (RectTransform)content.transform;
        _instance._list.SetParent(backingRect, false);
        _instance._list.anchorMin = Vector2.zero;
        _instance._list.anchorMax = Vector2.one;
        // Rows fill the backing inside Padding and leave FooterHeight free at the bottom for the
        // footer.
        _instance._list.offsetMin = new Vector2(Padding, FooterHeight);
        _instance._list.offsetMax = new Vector2(-Padding, -Padding);
        var group = content.AddComponent<VerticalLayoutGroup>();
        group.spacing = RowSpacing;
        // Each row is stretched to the full width but keeps the height its LayoutElement asks for.
        group.childControlWidth = group.childControlHeight = true;
        group.childForceExpandWidth = true;
        group.childForceExpandHeight = false;

        _instance._message = _instance.AddLabel(backingRect, "Message", SmallFontSize,
            TextAlignmentOptions.Top);
        _instance._message.textWrappingMode = TextWrappingModes.Normal;
        _instance._message.color = Dim;
        // The message covers the list area with wider side margins and wraps long text.
        Stretch(_instance._message.rectTransform, new Vector2(8, FooterHeight), new Vector2(-8, -12));

        _instance._footer = _instance.AddLabel(backingRect, "Footer", SmallFontSize,
            TextAlignmentOptions.MidlineRight);
        _instance._footer.color = Dim;
        var footerRect = _instance._footer.rectTransform;
        footerRect.anchorMin = Vector2.zero;
        // The footer is a strip FooterHeight tall along the bottom edge.
        footerRect.anchorMax = new Vector2(1, 0);
        footerRect.pivot = new Vector2(0.5f, 0);
        footerRect.offsetMin = new Vector2(Padding, 0);
        footerRect.offsetMax = new Vector2(-8, FooterHeight);

        // AddScrollbar reads _ui, so it runs after _ui is set.
        _instance.AddScrollbar(backingRect);

        if (stale != null)
        {
            // The field may still be a child of the stale panel; moving it here first keeps it
            // from being destroyed with that panel.
            _instance.TakeField(); // the new reference was gone when the old instances were destroyed
            stale.SetParent(null);
            Destroy(stale.gameObject);
        }
    }

    // a copy of the piece list's scrollbar, when it has one, for a scrollable search list
    private void AddScrollbar(RectTransform panel)
    {
        var original = _ui.m_pieceScrollRect.verticalScrollbar;
        // Falls back to any Scrollbar under the piece scroll rect, inactive ones included; without
        // one, only the wheel and highlight changes scroll.
        if (original == null) original = _ui.m_pieceScrollRect.GetComponentInChildren<Scrollbar>(true);
        if (original == null) return;

        var go = Instantiate(original.gameObject, panel, false);
        go.name = "Scrollbar";
        // Starts hidden; UpdateScrollbar shows it only when the results overflow.
        go.SetActive(false);
        _scrollbarWidth = ((RectTransform)original.transform).sizeDelta.x;
        var bar = (RectTransform)go.transform;
        bar.anchorMin = new Vector2(1, 0);
        bar.anchorMax = Vector2.one;
        bar.pivot = new Vector2(1, 0.5f);
        bar.offsetMin = new Vector2(-_scrollbarWidth, FooterHeight); // keep clear of the footer
        bar.offsetMax = new Vector2(0, -Padding);
        _scrollbar = go.GetComponent<Scrollbar>();
        // TopToBottom makes value 0 the top, which matches offset 0, the first result.
        _scrollbar.direction = Scrollbar.Direction.TopToBottom;
        _scrollbar.onValueChanged.RemoveAllListeners();
        _scrollbar.onValueChanged.AddListener(OnScrollbar);
    }

    // the bar drives the offset; re-rendering from Show redraws the rows and
    // keeps value and bar in step
    private void OnScrollbar(float value)
    {
        // With 25 results in 10 rows, max is 15, and a bar value of 0.4 sets the offset to 6.
        var max = Mathf.Max(0, _results.Count - _rows.Count);
        _offset = Mathf.RoundToInt(value * max);
        Show();
    }

    // size and position the bar for the rows on screen; it disappears when
    // everything fits and returns the panel to its full width
    private void UpdateScrollbar(int rowCount)
    {
        if (_scrollbar == null) return;
        var max = Mathf.Max(0, _results.Count - rowCount);
        var needed = max > 0;
        // The bar and the list's right inset change only when visibility flips; when the bar
        // shows, the list's right edge moves in by the bar width plus Padding.
        if (_scrollbar.gameObject.activeSelf != needed)
        {
            _scrollbar.gameObject.SetActive(needed);
            _list.offsetMax = new Vector2(needed ? -_scrollbarWidth - Padding : -Padding,
                                          _list.offsetMax.y);
        }
        // Past here max is above zero, so the division below is defined.
        if (!needed) return;
        // The thumb size is the visible share, so 10 rows of 25 results give 0.4.
        _scrollbar.size = rowCount / (float)_results.Count;
        // Without notify, so placing the bar does not call OnScrollbar and re-enter Show.
        _scrollbar.SetValueWithoutNotify((float)_offset / max);
    }

    /// <summary>
    /// Redraws everything from the current search state; Refresh, OnScroll and OnScrollbar all end
    /// here.
    /// </summary>
    private void Show()
    {
        // A 200-unit list fits (200 + 1) / 35 = 5.7 rows, floored to 5, which use 5 × 34 + 4 × 1 =
        // 174 units; at least one row is kept even with no height.
        var count = Mathf.Max(1, Mathf.FloorToInt((_list.rect.height + RowSpacing) /
                                                  (RowHeight + RowSpacing)));
        // Rows are rebuilt only when the count that fits changes, as after a resize.
        if (_rows.Count != count) BuildRows(count);

        var text = _ui.m_searchField.text ?? "";
        _searching = text.Trim().Length >= MinChars;
        _results.Clear();
        _results.AddRange(ResultNavigation.VisibleButtons(_ui));
        // New text scrolls back to the top; _text starts null, so the first Show always takes this
        // branch.
        if (text != _text)
        {
            _text = text;
            _offset = 0;
            _lastHighlight = null; // force a jump to the new first match
        }

        var highlight = Highlight.Current;
        var highlightIndex = _results.IndexOf(highlight);
        // A changed highlight moves the window only as far as needed: with 5 rows at offset 0,
        // index 7 sets offset 3, showing entries 3 to 7. Index -1, a highlight not among the
        // results, leaves it alone.
        if (highlight != _lastHighlight)
        {
            _lastHighlight = highlight;
            if (highlightIndex >= 0 && highlightIndex < _offset) _offset = highlightIndex;
            else if (highlightIndex >= _offset + count) _offset = highlightIndex - count + 1;
        }

        // Keeps the last page full: 12 results in 5 rows allow an offset of at most 7, and fewer
        // results than rows force 0.
        _offset = Mathf.Clamp(_offset, 0, Mathf.Max(0, _results.Count - count));

        var highlightColor = Plugin.HighlightColor.Value;
        highlightColor.a = 0.35f;
        for (var i = 0; i < _rows.Count; i++)
        {
            var row = _rows[i];
            var entry = _offset + i;
            // Rows past the last result are hidden.
            var active = entry < _results.Count;
            SetRowActive(row, active);
            if (!active) continue;

            var button = _results[entry];
            row.Button = button;
            // The icon and the localized name are set again only when the row shows a different
            // piece.
            if (row.Piece != button.Piece)
            {
                row.Piece = button.Piece;
                row.Icon.sprite = button.Piece.m_icon;
                row.Name.text = Localization.instance.Localize(button.Piece.m_name);
            }
            var color = entry == highlightIndex ? highlightColor : Clear;
            if (row.Background.color != color) row.Background.color = color;
        }
        UpdateScrollbar(count);

        // The message shows only while searching with no results; a null text hides a label.
        SetLabel(_message, _results.Count == 0 && _searching ? "No matches" : null);
        // An offset of 3 with 5 rows and 12 results reads "4-8 of 12"; there is no footer when
        // everything fits.
        SetLabel(_footer, _results.Count > count
            ? $"{_offset + 1}-{Mathf.Min(_offset + count, _results.Count)} of {_results.Count}"
            : null);
    }

    // rows are toggled only on a change; a hidden row drops its button
    private static void SetRowActive(Row row, bool active)
    {
        // With Button cleared, the row's hover and click handlers do nothing.
        if (!active) row.Button = null;
        if (row.GameObject.activeSelf != active) row.GameObject.SetActive(active);
    }

    /// <summary>
    /// A null text hides the label; text is written only when it differs.
    /// </summary>
    private static void SetLabel(TMP_Text label, string text)
    {
        var active = text != null;
        if (label.gameObject.activeSelf != active) label.gameObject.SetActive(active);
        if (active && label.text != text) label.text = text;
    }

    // the wheel moves the row offset; it never changes the game's search filter
    public void OnScroll(PointerEventData eventData)
    {
        if (eventData.scrollDelta.y == 0) return;
        // Any wheel-up step moves one row up and any wheel-down step one row down, whatever the
        // delta's size.
        var step = eventData.scrollDelta.y > 0 ? -1 : 1;
        // The same clamp as in Show, so the wheel cannot scroll past the last full page.
        _offset = Mathf.Clamp(_offset + step, 0, Mathf.Max(0, _results.Count - _rows.Count));
        Show();
    }

    private void BuildRows(int count)
    {
        foreach (var row in _rows)
        {
            // Detached before the deferred Destroy so the layout group stops counting the old rows
            // this frame.
            row.GameObject.transform.SetParent(null);
            Destroy(row.GameObject);
        }
        _rows.Clear();
        for (int i = 0; i < count; i++) _rows.Add(AddRow());
    }

    // one result row: a highlight backing, the icon and the name
    private Row AddRow()
    {
        var row = new Row();
        var go = new GameObject("Row", typeof(RectTransform));
        go.SetActive(false); // until Show fills it, else empty highlighted bars flash
        go.transform.SetParent(_list, false);
        row.GameObject = go;
        var rowSize = go.AddComponent<LayoutElement>();
        // Fixed at RowHeight, which the row count in Show relies on.
        rowSize.minHeight = rowSize.preferredHeight = RowHeight;

        // Image is a raycast target by default, which lets the row receive the pointer events
        // below; the icon and name opt out.
        row.Background = go.AddComponent<Image>();
        row.Background.color = Clear;

        var layout = go.AddComponent<HorizontalLayoutGroup>();
        layout.childAlignment = TextAnchor.MiddleLeft;
        layout.padding = new RectOffset(2, 4, 0, 0);
        layout.spacing = 6;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;

        var iconGo = new GameObject("Icon", typeof(RectTransform));
        iconGo.transform.SetParent(go.transform, false);
        var iconSize = iconGo.AddComponent<LayoutElement>();
        iconSize.minWidth = iconSize.preferredWidth = IconSize;
        iconSize.minHeight = iconSize.preferredHeight = IconSize;
        row.Icon = iconGo.AddComponent<Image>();
        row.Icon.preserveAspect = true;
        row.Icon.raycastTarget = false;

        row.Name = AddLabel(go.transform, "Name", FontSize, TextAlignmentOptions.MidlineLeft);
        // Long names end in an ellipsis; the flexible width gives the name whatever space the icon
        // leaves.
        row.Name.overflowMode = TextOverflowModes.Ellipsis;
        var nameSize = row.Name.gameObject.AddComponent<LayoutElement>();
        nameSize.flexibleWidth = 1;

        // rows take the pointer themselves: hover selects, click picks the piece.
        // Handlers bail if their row deactivated since the last Show.
        var ui = _ui;
        var input = go.AddComponent<UIInputHandler>();
        input.m_onPointerEnter = _ => { if (row.Button != null && row.Button.gameObject.activeInHierarchy) ResultNavigation.Select(ui, row.Button); };
        // A left click hands the row's piece to the build UI's OnSelectPiece.
        input.m_onLeftClick = _ => { if (row.Button != null && row.Button.gameObject.activeInHierarchy) ui.OnSelectPiece(row.Button.Piece); };
        return row;
    }

    private TMP_Text AddLabel(Transform parent, string name, float fontSize, TextAlignmentOptions alignment)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // Built inactive and activated only once font, size and alignment are set.
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        var label = go.AddComponent<TextMeshProUGUI>();
        // Without _style the label keeps TextMeshPro's default font and colour.
        if (_style != null)
        {
            label.font = _style.font;
            label.fontSharedMaterial = _style.fontSharedMaterial;
            label.color = _style.color;
        }
        label.fontSize = fontSize;
        label.alignment = alignment;
        label.textWrappingMode = TextWrappingModes.NoWrap;
        // Labels never take the pointer, so hover and clicks reach the row or panel beneath.
        label.raycastTarget = false;
        go.SetActive(true);
        return label;
    }

    private static void Stretch(RectTransform rect, Vector2 offsetMin, Vector2 offsetMax)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = offsetMin;
        rect.offsetMax = offsetMax;
    }

    private void TakeField()
    {
        var field = (RectTransform)_ui.m_searchField.transform;
        // Only the first move changes the field's rect; the height is read before reparenting and
        // kept.
        if (field.parent != _column)
        {
            var height = field.rect.height;
            field.SetParent(_column, false);
            field.anchorMin = new Vector2(0, 1);
            field.anchorMax = new Vector2(1, 1);
            field.pivot = new Vector2(0.5f, 0.5f);
            field.sizeDelta = new Vector2(0, height);
            // With a centre pivot, y = -height / 2 puts the field's top on the column's top; a
            // 30-unit field is centred 15 below.
            field.anchoredPosition = new Vector2(0, -height / 2);
        }
        // Placed on every call, since the column's width may have changed.
        PlaceSpecialButtons(field);
    }

    private void PlaceSpecialButtons(RectTransform field)
    {
        var specialRow = _ui.m_specialButtonsContainer;
        var searchRow = specialRow.parent as RectTransform;
        var palette = (RectTransform)_ui.m_tagListScrollRect.transform;
        // Only when the search row is a sibling of the panel.
        if (searchRow == null || searchRow.parent != _column.parent) return;

        // Both stock rects are saved before the first change so ReturnField can put them back.
        Remember(searchRow);
        Remember(palette);

        var specialWidth = LayoutUtility.GetPreferredWidth(specialRow);
        var rowHeight = specialRow.rect.height;
        var top = new Vector2(1, 1);
        // x is the column's right offset, so with a right pivot under top-right anchors the row's
        // right edge meets the column's; y centres the row on the field. A width of 300 gives x =
        // 310.
        var specialPosition = new Vector2(_column.offsetMax.x, -field.rect.height / 2);
        // Each assignment is guarded, so repeat calls with an unchanged layout write nothing.
        if (searchRow.anchorMin != top) searchRow.anchorMin = searchRow.anchorMax = top;
        if (searchRow.pivot != new Vector2(1, 0.5f)) searchRow.pivot = new Vector2(1, 0.5f);
        if (searchRow.anchoredPosition != specialPosition) searchRow.anchoredPosition = specialPosition;
        if (searchRow.sizeDelta != new Vector2(specialWidth, rowHeight)) searchRow.sizeDelta = new Vector2(specialWidth, rowHeight);

        var spacing = searchRow.GetComponent<HorizontalLayoutGroup>()
                              ?.spacing ?? Gap;
        // The field stops short of the buttons: 80 units of buttons plus 5 spacing give -85; with
        // the special row hidden the field runs full width.
        var searchMax = specialRow.gameObject.activeSelf
            ? -(specialWidth + spacing) : 0;
        if (field.offsetMax.x != searchMax) field.offsetMax = new Vector2(searchMax, field.offsetMax.y);
        if (palette.offsetMax.y != 0) palette.offsetMax = new Vector2(palette.offsetMax.x, 0);
    }

    private static void Remember(RectTransform rect)
    {
        // Only the first call records, so the memory keeps the stock values and not those set
        // later.
        if (rect.Find(OriginalName) != null) return;

        var original = new GameObject(OriginalName, typeof(RectTransform));
        original.SetActive(false);
        var memory = (RectTransform)original.transform;
        memory.SetParent(rect, false);
        Copy(rect, memory);
    }

    private static void Restore(RectTransform rect)
    {
        // Without a memory nothing changes; once used, the memory is removed so a later Remember
        // records afresh.
        if (rect.Find(OriginalName) is not RectTransform memory) return;
        Copy(memory, rect);
        memory.SetParent(null);
        Destroy(memory.gameObject);
    }

    /// <summary>
    /// Falls back to the rect itself, giving its current values when no memory exists.
    /// </summary>
    private static RectTransform Original(RectTransform rect) =>
        rect.Find(OriginalName) as RectTransform ?? rect;

    private static void Copy(RectTransform from, RectTransform to)
    {
        // These five values fix the offsets too, so copying them carries the whole rect.
        to.anchorMin = from.anchorMin;
        to.anchorMax = from.anchorMax;
        to.pivot = from.pivot;
        to.anchoredPosition = from.anchoredPosition;
        to.sizeDelta = from.sizeDelta;
    }

    private void ReturnField()
    {
        var field = (RectTransform)_ui.m_searchField.transform;
        var specialRow = _ui.m_specialButtonsContainer;
        var searchRow = specialRow.parent as RectTransform;
        // There is nothing to undo unless the field currently sits in the column.
        if (field.parent != _column || searchRow == null) return;

        Restore(searchRow);
        Restore((RectTransform)_ui.m_tagListScrollRect.transform);

        field.SetParent(searchRow, false);
        field.SetAsFirstSibling(); // stock order: the search box first
        // The search row's layout is rebuilt so it places the returned field again.
        LayoutRebuilder.MarkLayoutForRebuild(searchRow);
    }

    // one visible row, refilled by Show
    private sealed class Row
    {
        public GameObject GameObject;
        public Image Background;
        public Image Icon;
        public TMP_Text Name;
        /// <summary>
        /// The result button the row shows; null while the row is hidden.
        /// </summary>
        public BuildUiPieceButton Button;
        public Piece Piece; // the piece whose icon and name are shown
    }
}
