// Stand-in for Unity's asset types: Texture/Texture2D (keeps its pixels), Sprite and Material.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Clamp = 1 }
    public enum FilterMode { Bilinear = 1 }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private readonly Color32[] m_Pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_Pixels = new Color32[width * height]; }

        public void SetPixels32(Color32[] colors) { if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must match texture size"); Array.Copy(colors, m_Pixels, colors.Length); }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Material : Object { }
}
