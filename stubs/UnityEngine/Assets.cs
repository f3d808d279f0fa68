// Stand-in for Unity's asset types: Texture/Texture2D (keeps its pixels), Sprite, Material, Shader, Font.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private Color32[] m_Pixels;
        public TextureFormat format { get; }
        public bool isReadable { get; private set; } = true;
        public int mipmapCount { get; private set; } = 1;
        private readonly bool m_Mips;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width; m_Height = height; format = textureFormat; m_Mips = mipChain;
            m_Pixels = new Color32[width * height];
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(255, 255, 255, 255);
        }
        private Texture2D() : this(1, 1) { }

        public void SetPixels32(Color32[] colors) { if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must match texture size"); Array.Copy(colors, m_Pixels, colors.Length); }
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public void SetPixels(Color[] colors) { for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i]; }
        public Color[] GetPixels() { var r = new Color[m_Pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i]; return r; }
        public void SetPixel(int x, int y, Color c) => m_Pixels[y * m_Width + x] = c;
        public Color GetPixel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)];
        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (updateMipmaps && m_Mips) { int n = 1, s = Math.Max(m_Width, m_Height); while (s > 1) { s /= 2; n++; } mipmapCount = n; }
            if (makeNoLongerReadable) isReadable = false;
        }
        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "UnityWhite" };
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, 0, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, int meshType, Vector4 border)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border };
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source?.shader; color = source?.color ?? Color.white; mainTexture = source?.mainTexture; m_Name = source?.name ?? ""; }
        private Material() { }
    }

    public class Font : Object { }
}
