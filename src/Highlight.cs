/*
 * Keeps one frame object, created on first use, and reparents it under the current piece button so
 * it draws over that cell. Show records the button and its piece and activates the frame. Hide
 * only deactivates it. Destroy deletes it, so the next Show rebuilds it and reads the configured
 * colour again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BetterBuildMenu;

/// <summary>The outline around the current piece's cell</summary>
internal static class Highlight {
    private const float Thickness = 3f;
    private const float Padding = 2f;

    private static GameObject _frame;

    /// The button the frame is around, and its piece.
    public static BuildUiPieceButton Current { get; private set; }

    /// <summary>
    /// Hide and Destroy leave this set, so it keeps the last shown piece after Current becomes
    /// null.
    /// </summary>
    public static Piece CurrentPiece { get; private set; }

    public static void Show(BuildUiPieceButton button) {
        if (button == null) {
            Hide();
            return;
        }

        // Also true once the frame was destroyed along with an earlier parent button, which
        // rebuilds it.
        if (_frame == null) {
            _frame = Create();
        }

        Current = button;
        CurrentPiece = button.Piece;
        // Keeping local values lets the stretched anchors fit the new button.
        _frame.transform.SetParent(button.transform, false);
        _frame.transform.SetAsLastSibling(); // drawn over the button
        _frame.SetActive(true);
    }

    public static void Hide() {
        Current = null;
        if (_frame != null) {
            _frame.SetActive(false);
        }
    }

    public static void Destroy() {
        Current = null;
        if (_frame != null) {
            Object.Destroy(_frame);
        }
        _frame = null;
    }

    private static GameObject Create() {
        var frame = new GameObject(nameof(BetterBuildMenu) + "_Highlight", typeof(RectTransform), typeof(LayoutElement));
        frame.GetComponent<LayoutElement>().ignoreLayout = true; // kept out of the grid's layout
        var rect = (RectTransform)frame.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        // Pushes the frame 2 units outside the button on every side.
        rect.offsetMin = new Vector2(-Padding, -Padding);
        rect.offsetMax = new Vector2(Padding, Padding);

        // Read only at creation, so a changed colour appears after Destroy.
        var color = Plugin.HighlightColor.Value; // one colour, four sides
        Side(frame, "Top", new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, Thickness), color);
        Side(frame, "Bottom", new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, Thickness), color);
        Side(frame, "Left", new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(Thickness, 0f), color);
        Side(frame, "Right", new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(Thickness, 0f), color);

        return frame;
    }

    private static void Side(GameObject frame, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 size, Color color) {
        var side = new GameObject(name, typeof(RectTransform), typeof(Image));
        var rect = (RectTransform)side.transform;
        rect.SetParent(frame.transform, false);
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        // The pivot sits on the anchored edge, so the bar grows inward: Top gets pivot (0.5, 1)
        // and a size of (0, 3), a full-width bar 3 tall hanging down from the top edge.
        rect.pivot = new Vector2(anchorMin.x == anchorMax.x ? anchorMin.x : 0.5f, anchorMin.y == anchorMax.y ? anchorMin.y : 0.5f);
        rect.sizeDelta = size;
        rect.anchoredPosition = Vector2.zero;

        var image = side.GetComponent<Image>();
        image.color = color;
        image.raycastTarget = false; // hover and clicks still go to the button
    }
}
