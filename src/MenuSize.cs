/*
 * Builds the window's layout from a snapshot rather than its current state. The build window's
 * first size and position are saved on an inactive child of the window, and each call rebuilds
 * from that snapshot. The width gains a search column, kept between the screen margins and left of
 * the pin panel. The height rises by the configured extra and drops by the details room, each
 * limited by the space the HUD leaves free. The grid's first layout is snapshotted the same way
 * and its bottom lifted by that room, so repeated calls never stack up.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BetterBuildMenu;

// Resizes the build window: wider for the search column, and taller within the room the hotkey
// bar and status effects leave above and below it. The original size is kept on a hidden marker
// so every call starts from the game's own layout.
internal static class MenuSize
{
    private const float TopMargin = 40f;
    private const float SideMargin = 20f;
    private const float BottomMargin = 20f;
    private const float HudGap = 10f;
    private const string OriginalName = "BetterBuildMenu_OriginalSize";
    private const string OriginalGridName = "BetterBuildMenu_OriginalGrid";

    public static void Apply(BuildUi ui)
    {
        if (ui == null) return;

        RectTransform bar = ui.transform.Find("bar") as RectTransform;
        Canvas ourCanvas = ui.GetComponentInParent<Canvas>()?.rootCanvas;
        if (bar == null || ourCanvas == null) return;

        // Created once per window and kept inactive so it never renders. Its sizeDelta and
        // anchoredPosition are the baseline every later call starts from.
        RectTransform original = bar.Find(OriginalName) as RectTransform;
        if (original == null)
        {
            GameObject marker = new(OriginalName, typeof(RectTransform));
            marker.SetActive(false);
            original = (RectTransform)marker.transform;
            original.SetParent(bar, false);
            original.sizeDelta = bar.sizeDelta;
            original.anchoredPosition = bar.anchoredPosition;
        }

        // Runs before the window is resized, so the height the previous call added is still on the
        // window and can be read as the push.
        AnchorSearchToTop(ui, bar, original);

        Vector2 screenHalf = ((RectTransform)ourCanvas.transform).rect.size / 2;
        float minX = -screenHalf.x + SideMargin;
        float maxX = screenHalf.x - SideMargin;
        if (PinPanel.Left(bar) is float panelLeft)
            maxX = Mathf.Min(maxX, panelLeft - HudGap);
        float wantedColumn = Plugin.ColumnEnabled.Value ? Plugin.ColumnWidth.Value + HudGap : 0f;
        float column = Mathf.Clamp(wantedColumn, 0f, Mathf.Max(2 * screenHalf.x - TopMargin - original.sizeDelta.x, 0));
        // A column narrower than 130 (the least width plus the gap) is dropped entirely. Otherwise
        // it is cut to the room between the margins, but never below 130. Example: width 250 + gap
        // 10 = 260 on a 1920 canvas with an 800 window: the room is 1880 - 800 = 1080, so the
        // column is 260.
        if (column < SearchColumn.MinWidth + HudGap) column = 0;
        else column = Mathf.Max(Mathf.Min(column, maxX - minX - original.sizeDelta.x), SearchColumn.MinWidth + HudGap);

        float width = original.sizeDelta.x + column;
        float minCenter = minX + width / 2;
        // The center is clamped so both edges fit between minX and maxX. If the window is wider
        // than that room, the upper bound falls to minCenter and the left edge is pinned at minX.
        // Example: on a 1920 canvas with width 1060, the center may range from -410 to 410.
        float x = Mathf.Clamp(original.anchoredPosition.x, minCenter, Mathf.Max(maxX - width / 2, minCenter));

        float gap = MenuDetails.Room(ui);
        float windowTop = original.anchoredPosition.y + original.sizeDelta.y / 2;
        float windowBottom = original.anchoredPosition.y - original.sizeDelta.y / 2;
        float topLimit = screenHalf.y - TopMargin;
        float bottomLimit = -screenHalf.y + BottomMargin;
        // Elements above the middle line lower the top limit wherever they are. Elements below
        // only raise the bottom limit when they overlap the window's new horizontal span.
        foreach ((Rect rect, bool above) in HudRects(bar, original.anchoredPosition.y))
        {
            if (above)
                topLimit = Mathf.Min(topLimit, rect.yMin - HudGap);
            else if (rect.xMax > x - width / 2 && rect.xMin < x + width / 2)
                bottomLimit = Mathf.Max(bottomLimit, rect.yMax + HudGap);
        }
        float extra = Mathf.Clamp(Plugin.MenuExtraHeight.Value, 0, Mathf.Max(topLimit - windowTop, 0));
        // Both amounts are cut to the free room on their side and become 0 when there is none.
        float grow = Mathf.Clamp(gap, 0, Mathf.Max(windowBottom - bottomLimit, 0));

        // This is the difference between the wanted column and the column already applied. A
        // second call with the same settings gives 0, which matters because MakeRoomForColumn
        // shifts the tag list incrementally.
        float widthChange = column - (bar.sizeDelta.x - original.sizeDelta.x);
        // The grid's bottom is set from its first layout plus gap, not its current one, so the
        // lift is not added again on each open.
        float gridBottom = OriginalGrid(ui.m_pieceView).offsetMin.y;
        ui.m_pieceView.offsetMax = new Vector2(ui.m_pieceView.offsetMax.x, 0);
        ui.m_pieceView.offsetMin = new Vector2(ui.m_pieceView.offsetMin.x, gridBottom + gap);

        Vector2 newSize = original.sizeDelta + new Vector2(column, extra + grow);
        // The center moves by half the difference, so the top edge rises by extra and the bottom
        // falls by grow. Example: height 600 at y 0 with extra 100 and grow 40 gives height 740 at
        // y 30, edges 400 and -340.
        Vector2 newCenter = new(x, original.anchoredPosition.y + (extra - grow) / 2);
        // This logs only when something changes, so reopening with the same layout stays quiet.
        if (newSize != bar.sizeDelta || newCenter != bar.anchoredPosition)
            Plugin.Log.LogInfo($"Build menu window {newSize.x:0} x {newSize.y:0} at {newCenter.x:0}: column {column:0} of " +
                $"{wantedColumn:0}, {extra:0} taller of {Plugin.MenuExtraHeight.Value:0}, {grow:0} lower of {gap:0}");
        bar.sizeDelta = newSize;
        bar.anchoredPosition = newCenter;

        if (widthChange != 0) MakeRoomForColumn(ui, widthChange);
        SearchColumn.Apply(ui, column > 0 ? column - HudGap : 0);
    }

    private static RectTransform OriginalGrid(RectTransform grid)
    {
        if (grid.Find(OriginalGridName) is RectTransform found) return found;
        GameObject marker = new(OriginalGridName, typeof(RectTransform));
        marker.SetActive(false);
        RectTransform rect = (RectTransform)marker.transform;
        rect.SetParent(grid, false);
        rect.anchorMin = grid.anchorMin;
        rect.anchorMax = grid.anchorMax;
        rect.pivot = grid.pivot;
        rect.anchoredPosition = grid.anchoredPosition;
        // offsetMin is computed from anchoredPosition, sizeDelta and pivot, so the copied values
        // reproduce the grid's first offsets.
        rect.sizeDelta = grid.sizeDelta;
        return rect;
    }

    // The hotkey bar and the status effects, in the window's coordinates, each tagged with whether
    // it sits above the window's middle line.
    private static List<(Rect rect, bool above)> HudRects(RectTransform window, float middle)
    {
        RectTransform parent = (RectTransform)window.parent;
        List<(Rect, bool)> rects = new();
        void add(Transform space, Vector2 min, Vector2 max)
        {
            Vector2 center = parent.rect.center;
            // Each corner goes from the element's local space through world space into the
            // window's parent, measured from the parent's center.
            Vector2 a = (Vector2)parent.InverseTransformPoint(space.TransformPoint(min)) - center;
            Vector2 b = (Vector2)parent.InverseTransformPoint(space.TransformPoint(max)) - center;
            Rect rect = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
            // A rect built from min and max of both points stays valid even if the transforms flip
            // an axis.
            rects.Add((rect, rect.center.y > middle));
        }

        foreach (HotkeyBar hotkeys in Object.FindObjectsByType<HotkeyBar>(FindObjectsSortMode.None))
        {
            if (hotkeys.m_elementPrefab == null || !hotkeys.isActiveAndEnabled || hotkeys.m_elements.Count == 0) continue;
            RectTransform prefab = (RectTransform)hotkeys.m_elementPrefab.transform;
            Rect r = prefab.rect;
            Vector2 scale = prefab.localScale;
            // The span is the first element's scaled rect stretched right by the remaining
            // elements. Example: 8 elements 70 apart add 490.
            add(hotkeys.transform, Vector2.Scale(r.min, scale), Vector2.Scale(r.max, scale) + new Vector2((hotkeys.m_elements.Count - 1) * hotkeys.m_elementSpace, 0));
        }

        Hud hud = Hud.instance;
        RectTransform icons = hud?.m_statusEffectListRoot;
        RectTransform template = hud?.m_statusEffectTemplate;
        // At least one icon is assumed, so space is kept even while no effects are shown.
        int shown = Mathf.Max(hud?.m_statusEffects.Count ?? 0, 1);
        if (icons != null && template != null && icons.gameObject.activeInHierarchy)
        {
            int perRow = Mathf.Max(hud.m_effectsPerRow, 1);
            // Rounds up. Example: 7 effects at 5 per row give 2 rows, 5 across.
            int rows = (shown + perRow - 1) / perRow;
            int across = Mathf.Min(shown, perRow);
            float spacing = hud.m_statusEffectSpacing;
            Vector2 anchor = icons.rect.min + Vector2.Scale(icons.rect.size, template.anchorMin);
            Vector2 templateSize = Vector2.Scale(template.rect.size, template.localScale);
            Vector2 lastMin = anchor + new Vector2(-4, 0) - Vector2.Scale(template.pivot, templateSize);
            Vector2 lastMax = lastMin + templateSize;
            // The last icon's box is grown left by the other icons in a row and down by the other
            // rows.
            Vector2 firstMin = new(lastMin.x - (across - 1) * spacing, Mathf.Min(lastMin.y, lastMax.y - spacing) - (rows - 1) * spacing);
            add(icons, firstMin, lastMax);
        }

        return rects;
    }

    private static void MakeRoomForColumn(BuildUi ui, float widthChange)
    {
        RectTransform tagList = ui.m_tagListContainer;
        // The tag list moves left by half the change and the open offset grows by all of it.
        tagList.anchoredPosition -= new Vector2(widthChange / 2, 0);
        ui.m_tagListOpenOffset += widthChange;

        // The grid takes the new offset now only while the tag list is shown.
        if (tagList.gameObject.activeSelf)
            ui.m_pieceView.offsetMin = new Vector2(ui.m_tagListOpenOffset, ui.m_pieceView.offsetMin.y);
    }

    // The search row is the one element anchored by its middle, so a taller window would run into
    // the tags. Move it to the top edge, where its elements are pinned whichever size the window is.
    private static void AnchorSearchToTop(BuildUi ui, RectTransform window, RectTransform original)
    {
        RectTransform search = ui.m_specialButtonsContainer;
        // Walks up from the special buttons to the ancestor that is a direct child of the tag list
        // container.
        while (search != null && search.parent != ui.m_tagListContainer)
            search = search.parent as RectTransform;
        if (search == null)
        {
            Plugin.Log.LogWarning("Taller build menu: couldn't find the search row; it may overlap the tags");
            return;
        }
        // After the first move the row is anchored at the top, so later calls return here.
        if (search.anchorMin.y != 0.5f || search.anchorMax.y != 0.5f) return;

        RectTransform parent = (RectTransform)search.parent;
        float push = window.sizeDelta.y - original.sizeDelta.y;
        float top = (parent.rect.height - push) / 2;
        float height = search.rect.height;
        float offset = top - (search.anchoredPosition.y + (1 - search.pivot.y) * height);
        search.anchorMin = new Vector2(search.anchorMin.x, 1);
        search.anchorMax = new Vector2(search.anchorMax.x, 1);
        // The row's top edge keeps its distance below the parent's unpushed top. Example: parent
        // height 500 with no push, row height 40 with pivot 0.5 at y 200. Its top is at 220,
        // offset 30, and the new y is -50.
        search.anchoredPosition = new Vector2(search.anchoredPosition.x, -offset - (1 - search.pivot.y) * height);
    }
}
