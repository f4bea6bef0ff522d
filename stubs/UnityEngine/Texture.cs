// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D (pixels in memory, real PNG encoding) and RenderTexture.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>An image: its size and its pixels, row 0 at the bottom as in Unity.</summary>
    public class Texture : Object
    {
        Color[] data;
        int w, h;

        /// <summary>Made on first use, so a texture whose pixels nothing touches costs no memory.</summary>
        internal Color[] pixels => data ??= new Color[w * h];

        public int width => w;
        public int height => h;

        internal void Resize(int newWidth, int newHeight)
        {
            w = newWidth;
            h = newHeight;
            data = null;
        }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, ARGBHalf = 2 }

    public enum RenderTextureReadWrite { Default }

    /// <summary>A render target; the stand-in draws nothing, but cameras clear it to their background colour.</summary>
    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth and format arguments are dropped and only the size is kept; Unity stores both
        /// on the texture.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default) => Resize(width, height);

        /// <summary>The target ReadPixels reads from.</summary>
        public static RenderTexture active { get; set; }

        bool created;

        /// <summary>
        /// Each call makes a new texture, already marked created; Unity hands out textures from a
        /// pool and may reuse a released one with matching settings.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
            => new RenderTexture(width, height, depthBuffer, format) { created = true };

        public bool IsCreated() => created;
        public bool Create() => created = true;

        /// <summary>
        /// The texture is destroyed outright, whereas Unity returns it to the pool of temporaries.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) => Destroy(temp);

        public void DiscardContents(bool discardColor, bool discardDepth)
        {
            if (discardColor) Array.Clear(pixels);
        }
    }

    /// <summary>A texture whose pixels scripts read and write; EncodeToPNG and LoadImage use real PNG data.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) => Resize(width, height);

        /// <summary>Copies a rectangle of RenderTexture.active into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            // With no active render texture, nothing is copied; Unity reads from the screen in
            // that case.
            if (from == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < from.width && sy < from.height && dx < width && dy < height)
                        pixels[dy * width + dx] = from.pixels[sy * from.width + sx];
                }
        }

        /// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
        public void Apply() { }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        /// <summary>An 8-bit RGBA PNG of the pixels.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    foreach (float v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f));
                }
            }
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Reads an 8-bit RGB or RGBA PNG, resizing the texture to it; false (texture unchanged) for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only data whose bytes 1 to 3 spell PNG gets past this test, so JPEG data returns
            // false here, though Unity's LoadImage decodes JPEG as well.
            if (data == null || data.Length < 8 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int w = 0, h = 0, channels = 0;
            var idat = new MemoryStream();
            for (int at = 8; at + 8 <= data.Length;)
            {
                int length = (int)ReadBigEndian(data, at);
                string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
                if (type == "IHDR")
                {
                    w = (int)ReadBigEndian(data, at + 8);
                    h = (int)ReadBigEndian(data, at + 12);
                    channels = data[at + 17] == 6 ? 4 : data[at + 17] == 2 ? 3 : 0;
                    if (data[at + 16] != 8 || data[at + 20] != 0) channels = 0;
                }
                else if (type == "IDAT") idat.Write(data, at + 8, length);
                at += length + 12;
            }
            if (channels == 0 || w <= 0 || h <= 0) return false;
            var raw = new MemoryStream();
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] bytes = raw.ToArray();
            int stride = w * channels;
            if (bytes.Length < (stride + 1) * h) return false;
            var prev = new byte[stride];
            Resize(w, h);
            for (int row = 0; row < h; row++)
            {
                var line = new byte[stride];
                int filter = bytes[row * (stride + 1)];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? line[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int predictor = filter switch
                    {
                        1 => a,
                        2 => b,
                        3 => (a + b) / 2,
                        4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c,
                        _ => 0,
                    };
                    line[i] = (byte)(bytes[row * (stride + 1) + 1 + i] + predictor);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * channels;
                    pixels[(h - 1 - row) * w + x] = new Color(line[o] / 255f, line[o + 1] / 255f, line[o + 2] / 255f, channels == 4 ? line[o + 3] / 255f : 1f);
                }
                prev = line;
            }
            return true;
        }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static uint ReadBigEndian(byte[] b, int at) => (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);

        static void Chunk(Stream png, string type, byte[] body)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)body.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            var crc = new byte[4];
            var typed = new List<byte>(head[4..]);
            typed.AddRange(body);
            BigEndian(crc, 0, Crc32.Of(typed.ToArray()));
            png.Write(head);
            png.Write(body);
            png.Write(crc);
        }
    }

    /// <summary>CRC-32 (IEEE), as PNG chunks and Animator.StringToHash use it.</summary>
    internal static class Crc32
    {
        static readonly uint[] Table = new uint[256];

        static Crc32()
        {
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                Table[n] = c;
            }
        }

        internal static uint Of(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in data) c = Table[(c ^ b) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFF;
        }
    }
}
