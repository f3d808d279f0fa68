using UnityEngine;

namespace BetterBuildMenu;

/// <summary>
/// Moves the build HUD's piece details panel into the build menu,
/// below the piece view, while the piece selection is open.
/// </summary>
internal static class MenuDetails {
    public const float Gap = 10f;

    private const string HomeName = "BetterBuildMenu_DetailsHome";

    private static bool _warned;

    /// The height the panel takes below the piece view, gap included, zero when off.
    public static float Room(BuildUi ui) {
        if (!Plugin.DetailsInMenu.Value) {
            return 0f;
        }

        var home = Home(Hud.instance, ui);
        var panel = Panel(Hud.instance, ui);
        // For example, a height of 120 at scale 0.8 takes 96 + 10 = 106.
        return home != null && panel != null ? home.sizeDelta.y * panel.localScale.y + Gap : 0f;
    }

    /// Moves the panel into the menu, or back to its place in the build HUD.
    public static void Sync() {
        var hud = Hud.instance;
        if (hud == null) {
            return;
        }

        var ui = hud.m_buildUi;
        var panel = Panel(hud, ui);
        var home = Home(hud, ui);
        if (panel == null || home == null) {
            return;
        }

        // Only while the piece selection is open; otherwise the panel goes back.
        if (Plugin.DetailsInMenu.Value && Hud.IsPieceSelectionVisible()) {
            // Values are written only when they differ, so repeated calls leave an already placed
            // panel untouched.
            if (panel.parent != ui.m_pieceView) {
                panel.SetParent(ui.m_pieceView, false);
            }
            if (panel.anchorMin != Vector2.zero || panel.anchorMax != Vector2.right) {
                // With anchors on the view's bottom edge, a top pivot and a y of -Gap, the panel's
                // top hangs Gap below the piece view.
                panel.anchorMin = Vector2.zero;
                panel.anchorMax = Vector2.right;
            }
            if (panel.pivot != new Vector2(0.5f, 1f)) {
                panel.pivot = new Vector2(0.5f, 1f);
            }
            if (panel.anchoredPosition != new Vector2(0f, -Gap)) {
                panel.anchoredPosition = new Vector2(0f, -Gap);
            }
            // With stretched anchors this makes the scaled panel as wide as the piece view.
            var scale = panel.localScale.x;
            var width = ui.m_pieceView.rect.width;
            // sizeDelta is in the panel's unscaled units. For width 400 at scale 0.8, 500 - 400 =
            // 100 gives a rect 500 wide, drawn 400 wide.
            panel.sizeDelta = new Vector2(width / scale - width, home.sizeDelta.y);
        } else {
            Return(panel, home);
        }
    }

    /// Puts the panel back where the HUD expects it.
    public static void Destroy() {
        var hud = Hud.instance;
        if (hud == null) {
            return;
        }

        var panel = Panel(hud, hud.m_buildUi);
        // Find rather than Home, so teardown never creates a placeholder.
        var home = hud.m_buildHud.transform.Find(HomeName) as RectTransform;
        if (panel != null && home != null) {
            Return(panel, home);
        }
    }

    private static void Return(RectTransform panel, RectTransform home) {
        if (panel.parent == home.parent) {
            return;
        }
        panel.SetParent(home.parent, false);
        panel.anchorMin = home.anchorMin;
        panel.anchorMax = home.anchorMax;
        panel.pivot = home.pivot;
        panel.sizeDelta = home.sizeDelta;
        panel.anchoredPosition = home.anchoredPosition;
        // Taking the placeholder's index pushes it back to just after the panel, restoring the
        // original order.
        panel.SetSiblingIndex(home.GetSiblingIndex());
    }

    /// The ancestor of the selection text that sits directly under the build HUD or the piece view.
    private static RectTransform Panel(Hud hud, BuildUi ui) {
        if (hud == null || ui == null || hud.m_buildSelection == null) {
            return null;
        }

        var selection = hud.m_buildSelection.transform;
        // Stops under either parent, so the panel is found both at home and when moved. Reaching
        // the root gives null.
        while (selection.parent != null && selection.parent != hud.m_buildHud.transform && selection.parent != ui.m_pieceView) {
            selection = selection.parent;
        }
        return selection.parent != null ? selection as RectTransform : null;
    }

    /// A hidden placeholder that remembers the panel's original place, so it can go back.
    private static RectTransform Home(Hud hud, BuildUi ui) {
        if (hud == null) {
            return null;
        }

        var hudRoot = hud.m_buildHud.transform;
        if (hudRoot.Find(HomeName) is RectTransform remembered) {
            return remembered;
        }

        var panel = Panel(hud, ui);
        // A placeholder is only made while the panel is still in place, otherwise it would record
        // the moved layout. The warning is logged once per session.
        if (panel == null || panel.parent != hudRoot) {
            if (!_warned) {
                Plugin.Log.LogWarning("Details in menu: couldn't find the build HUD's details panel");
            }
            _warned = true;
            return null;
        }

        var home = new GameObject(HomeName, typeof(RectTransform));
        // Inactive, so it is never drawn and layout groups skip it.
        home.SetActive(false);
        var rect = (RectTransform)home.transform;
        rect.SetParent(hudRoot, false);
        rect.anchorMin = panel.anchorMin;
        rect.anchorMax = panel.anchorMax;
        rect.pivot = panel.pivot;
        rect.sizeDelta = panel.sizeDelta;
        rect.anchoredPosition = panel.anchoredPosition;
        rect.SetSiblingIndex(panel.GetSiblingIndex() + 1); // right after the panel
        return rect;
    }
}
