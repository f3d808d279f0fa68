/*
 * Draws a white X with a dark outline into a 64 by 64 texture the first time Sprite is read, and
 * caches the sprite for later reads. Each pixel's colour comes from its distance to two crossing
 * diagonal segments, which gives antialiased edges.
 */
using UnityEngine;

namespace BetterBuildMenu;

// The X on the close button, rasterized once.
internal static class CloseIcon
{
    public static readonly Color HoverColor = new Color(1f, 0.4f, 0.35f);

    private const int TextureSize = 64;

    private static Sprite _sprite;

    public static Sprite Sprite => _sprite != null ? _sprite : (_sprite = Draw());

    private static Sprite Draw()
    {
        var texture = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, true)
        {
            name = "BetterBuildMenu_Close",
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear,
        };

        // Two crossing capsules: distance to the nearer diagonal segment minus half the width.
        var a = new Vector2(14, 14);
        var b = new Vector2(50, 50);
        const float halfWidth = 5f;

        var pixels = new Color32[TextureSize * TextureSize];
        for (int y = 0; y < TextureSize; ++y)
            for (int x = 0; x < TextureSize; ++x)
            {
                var point = new Vector2(x + 0.5f, y + 0.5f);
                var d = Mathf.Min(
                    Segment(point, a, b),
                    Segment(point, new Vector2(a.x, b.y), new Vector2(b.x, a.y))) - halfWidth;

                // A white core with a dark outline 4 pixels wide around it.
                float inner = Mathf.Clamp01(0.5f - d);
                // Example: inner is 1 up to d = -0.5 and 0 from d = 0.5, while outer stays 1 up to
                // d = 3.5 and reaches 0 at 4.5. Brightness drops to black while alpha holds, which
                // leaves the dark outline.
                float outer = Mathf.Clamp01(0.5f - (d - 4f));
                var brightness = (byte)(255f * inner);
                pixels[y * TextureSize + x] = new Color32(
                    brightness,
                    brightness,
                    brightness,
                    (byte)(255f * outer));
            }

        texture.SetPixels32(pixels);
        // Mipmaps are built before the CPU copy is dropped, so the texture can't be read or
        // redrawn afterwards.
        texture.Apply(updateMipmaps: true, makeNoLongerReadable: true);

        return Sprite.Create(
            texture,
            new Rect(0, 0, TextureSize, TextureSize),
            new Vector2(0.5f, 0.5f));
    }

    // Distance from p to the segment ab.
    private static float Segment(Vector2 p, Vector2 a, Vector2 b)
    {
        var ab = b - a;
        // t projects p onto ab, clamped to the segment, so points past an end measure to that
        // endpoint.
        float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
        return (p - (a + (t * ab))).magnitude;
    }
}
