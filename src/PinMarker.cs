using UnityEngine;
using UnityEngine.UI;

namespace BetterBuildMenu;

/// <summary>
/// Draws "this piece is one of your pins" onto a menu tile, by child object rather than by
/// touching the recycled tile itself.
///
/// Pins are resolved to prefab NAMES in the menus, not to GameObject references.
/// </summary>
internal static class PinMarker
{
    /// <summary>
    /// The child is found by this name, so it must not collide with any other child of a menu
    /// button.
    /// </summary>
    private const string Name = "BetterBuildMenu_Pin";
    private const float Size = 14f;
    private const int TextureSize = 64;

    private static readonly Color Tint = new(0.55f, 0.80f, 1f);
    private static Sprite? _sprite;

    public static void RefreshAll()
    {
        BuildUi? buildUi = Hud.instance?.m_buildUi;
        if (buildUi == null) return;
        foreach (BuildUiPieceButton button in buildUi.m_pieceButtons)
            Refresh(button);
    }

    /// <summary>Safe to call on a button that has never held a piece.</summary>
    public static void Refresh(BuildUiPieceButton button)
    {
        Player? player = Player.m_localPlayer;
        bool pinned = Plugin.PinsEnabled.Value
                      && player != null
                      && button.Piece != null
                      && Pins.Names(player).Contains(Utils.GetPrefabName(button.Piece.gameObject));

        // The marker is reused: it is hidden rather than destroyed, so a recycled button never
        // gains a second one.
        Transform? existing = button.transform.Find(Name);
        if (!pinned)
        {
            if (existing != null) existing.gameObject.SetActive(false);
            return;
        }

        if (existing == null) existing = Create(button.transform);
        Image image = existing.GetComponent<Image>();
        image.sprite = Sprite();
        image.color = Tint;
        existing.gameObject.SetActive(true);

        // Top-right normally; one step further left when the favourites star already
        // holds that corner.
        bool starVisible = button.m_favoriteStar != null && button.m_favoriteStar.gameObject.activeSelf;
        ((RectTransform)existing).anchoredPosition = new Vector2(starVisible ? -18f : -2f, -2f);
    }

    private static Transform Create(Transform button)
    {
        GameObject obj = new(Name, typeof(RectTransform));
        obj.transform.SetParent(button, false);
        // Drawn above the button's existing children.
        obj.transform.SetAsLastSibling();

        RectTransform rt = (RectTransform)obj.transform;
        rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.one;
        rt.sizeDelta = new Vector2(Size, Size);

        Image image = obj.AddComponent<Image>();
        image.preserveAspect = true;
        // Clicks pass through to the button underneath.
        image.raycastTarget = false;
        return obj.transform;
    }

    /// <summary>
    /// A pushpin drawn as signed-distance geometry: a round head, a short neck and a tapered
    /// point, soft-edged so it stays readable at 14px. Generated rather than shipped as an
    /// asset so the mod remains a single DLL.
    /// </summary>
    private static Sprite Sprite()
    {
        // Unity's == null also holds after the texture is destroyed, in which case the sprite is
        // rebuilt.
        if (_sprite == null) _sprite = DrawPin();
        return _sprite;
    }

    private static Sprite DrawPin()
    {
        Texture2D tex = new(TextureSize, TextureSize, TextureFormat.RGBA32, true)
        {
            name = Name,
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };

        // Point at the lower-left, head toward the upper-right.
        Vector2 anchor = new(5f, 5f);
        Vector2 axis = new Vector2(1f, 1f).normalized;
        Vector2 normal = new(-axis.y, axis.x);

        Color32[] pixels = new Color32[TextureSize * TextureSize];
        for (int y = 0; y < TextureSize; y++)
        for (int x = 0; x < TextureSize; x++)
        {
            // Samples at pixel centres.
            Vector2 rel = new Vector2(x + 0.5f, y + 0.5f) - anchor;
            float along = Vector2.Dot(rel, axis);
            float across = Vector2.Dot(rel, normal);

            // The union of four shapes is the minimum of their distances. Along the axis they run
            // 0–33, 31–38, 37–55 and 54–66, overlapping by about one pixel so no seam opens
            // between them.
            float d = Mathf.Min(
                Mathf.Min(Part(along, across, 0.0f, 33f, 1.4f, 1.4f), Part(along, across, 31f, 38f, 17f, 2.5f)),
                Mathf.Min(Part(along, across, 37f, 55f, 6.5f, 1.0f), Part(along, across, 54f, 66f, 13f, 4f)));

            // Fully covered at d <= -0.5 and empty at d >= 0.5, giving a one-pixel soft edge.
            float coverage = Mathf.Clamp01(0.5f - d);
            // 3px border.
            float rim = Mathf.Clamp01(0.5f - (d - 3f));
            // The fill is white, so the Image's Tint sets its colour. Outside the fill, alpha
            // comes from rim over black RGB, which draws the dark border.
            pixels[y * TextureSize + x] = new Color32((byte)(255 * coverage), (byte)(255 * coverage), (byte)(255 * coverage), (byte)(255 * rim));
        }

        tex.SetPixels32(pixels);
        // Also builds mipmaps and makes the texture non-readable, so its pixels cannot be modified
        // afterwards.
        tex.Apply(true, true);
        return UnityEngine.Sprite.Create(tex, new Rect(0, 0, TextureSize, TextureSize), new Vector2(0.5f, 0.5f));
    }

    /// <summary>Signed distance to a rounded segment between two points, spread to half-width.</summary>
    private static float Part(float u, float v, float from, float to, float halfWidth, float radius)
    {
        // Worked example for the head (54–66, half-width 13, radius 4) at u=60, v=0: lengthwise
        // -2, crosswise -9, result -2-4 = -6.
        float lengthwise = Mathf.Abs(u - (from + to) / 2f) - ((to - from) / 2f - radius);
        float crosswise = Mathf.Abs(v) - (halfWidth - radius);
        Vector2 corner = new(Mathf.Max(lengthwise, 0f), Mathf.Max(crosswise, 0f));
        // Outside the shape the corner length counts. Inside it, the least-negative axis distance
        // counts.
        return corner.magnitude + Mathf.Min(Mathf.Max(lengthwise, crosswise), 0f) - radius;
    }
}
