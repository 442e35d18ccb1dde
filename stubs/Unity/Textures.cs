// Stand-in for Unity's textures, sprites, fonts and graphics device: pixels kept in memory, Blit and
// ReadPixels as plain CPU copies. Nothing reaches a GPU.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Holds each texture's pixels as a row-major Color array, row 0 at the bottom, which SetPixel,
    /// GetPixels, ReadPixels and Blit index directly.
    /// </summary>
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpritePackingRotation { None = 0 }

    public class Texture : Object
    {
        internal Color[] pixels;
        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : base(width, height) { }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, pixels.Length);
        /// <summary>
        /// Apply does nothing in this stub; in Unity it uploads changed pixels to the GPU, while
        /// here SetPixel already writes the array that GetPixels reads.
        /// </summary>
        public void Apply() { }
        /// <summary>Copies from RenderTexture.active, row 0 at the bottom.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height) { }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// This stub ignores depth, format and read-write mode and makes a new texture on each
        /// call, where Unity may hand back a pooled one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new(width, height);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>Fills dest by sampling source at uv = offset + scale * (dest position), nearest pixel.</summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = Math.Clamp((int)((offset.x + scale.x * (x + 0.5f) / dest.width) * source.width), 0, source.width - 1);
                    int sy = Math.Clamp((int)((offset.y + scale.y * (y + 0.5f) / dest.height) * source.height), 0, source.height - 1);
                    dest.pixels[y * dest.width + x] = source.pixels[sy * source.width + sx];
                }
        }
    }

    /// <summary>A sprite as plain data: its part of a texture, border, uvs and a quad mesh covering its rect.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public bool packed => false;
        public SpritePackingRotation packingRotation => SpritePackingRotation.None;
        public Vector2[] uv { get; private set; }
        public Vector2[] vertices { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, Vector4 border)
        {
            Vector2 Uv(float x, float y) => new(x / texture.width, y / texture.height);
            Vector2 Vertex(float x, float y) => new((x - pivot.x * rect.width) / pixelsPerUnit, (y - pivot.y * rect.height) / pixelsPerUnit);
            return new Sprite
            {
                texture = texture, rect = rect, border = border, pixelsPerUnit = pixelsPerUnit,
                uv = new[] { Uv(rect.x, rect.y), Uv(rect.xMax, rect.y), Uv(rect.x, rect.yMax), Uv(rect.xMax, rect.yMax) },
                vertices = new[] { Vertex(0, 0), Vertex(rect.width, 0), Vertex(0, rect.height), Vertex(rect.width, rect.height) },
            };
        }
    }

    public class Font : Object
    {
        public Font(string name) => this.name = name;
    }

    public static class SystemInfo
    {
        // A host sets Null to run as a dedicated server does.
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.Vulkan;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, Vulkan = 21 }
}
