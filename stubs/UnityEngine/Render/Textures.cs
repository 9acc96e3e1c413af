// Stand-in for UnityEngine's textures (no GPU here): pixel buffers in memory; EncodeToPNG writes a real PNG of them.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Out-of-range coordinates are always clamped to the edge in this stub. Unity clamps or
    /// repeats them according to the texture's wrap mode, which this stub does not have.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

    public class Texture : Object
    {
        protected int w, h;
        // Pixels bottom row first, as Unity; blank (transparent black) until written.
        internal Color[] px;
        public virtual int width { get { return w; } set { throw new NotSupportedException("width is read-only here"); } }
        public virtual int height { get { return h; } set { throw new NotSupportedException("height is read-only here"); } }
        public float mipMapBias { get; set; }
        internal Color[] Pixels { get { if (px == null || px.Length != w * h) px = new Color[w * h]; return px; } }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and no mip levels ever exist in this stub, while Unity allocates
        /// them when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; format = textureFormat;
        }
        public TextureFormat format { get; private set; }

        public Color GetPixel(int x, int y) { return Pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) Pixels[y * w + x] = color; }
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        public void SetPixels(Color[] colors) { Array.Copy(colors, Pixels, Math.Min(colors.Length, w * h)); }
        /// <summary>
        /// Both Apply overloads do nothing in this stub, while Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public bool Resize(int width, int height) { w = width; h = height; px = null; return true; }

        // Copies the rectangle of the active render texture (blank screen when none) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            Color[] dst = Pixels;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    bool inside = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height;
                    dst[dy * w + dx] = inside ? rt.Pixels[sy * rt.width + sx] : new Color(0, 0, 0, 1);
                }
        }

        // Sizes the texture from a PNG header; the pixels stay blank (no decoder here).
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is accepted here, so JPEG data returns false, while Unity loads JPEG
            // too.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P') return false;
            w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            px = null;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[h * (w * 4 + 1)];
            Color[] p = Pixels;
            for (int y = 0, o = 0; y < h; y++)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color c = p[(h - 1 - y) * w + x];
                    raw[o++] = ToByte(c.r); raw[o++] = ToByte(c.g); raw[o++] = ToByte(c.b); raw[o++] = ToByte(c.a);
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] ihdr = new byte[13];
            PutBigEndian(ihdr, 0, (uint)w); PutBigEndian(ihdr, 4, (uint)h); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255); }
        static void PutBigEndian(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] b = new byte[data.Length + 12];
            PutBigEndian(b, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < b.Length - 4; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            PutBigEndian(b, b.Length - 4, ~crc);
            s.Write(b, 0, b.Length);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public override int width { get { return w; } set { w = value; px = null; } }
        public override int height { get { return h; } set { h = value; px = null; } }
        public bool Create() { created = true; return true; }
        public void Release() { created = false; px = null; }
        public bool IsCreated() { return created; }
        bool created;
    }
}
