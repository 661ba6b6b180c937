// Stand-in for UnityEngine (engine not on this machine): textures as pixel holders (atlas packing, PNG encode/decode).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Every texture here is a plain array of Color kept in memory, whatever format is passed in.
    /// Unity stores pixels in that format and keeps a GPU copy. So in this stub, Apply uploads
    /// nothing and only marks the texture unreadable when asked. ReadPixels writes opaque black
    /// rather than copying from the active RenderTexture.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;
        public float mipMapBias;
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        /// <summary>
        /// The depth argument is ignored and no pixel storage is made. Unity would allocate a GPU
        /// render target with a depth buffer of that many bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        bool m_MipChain;
        bool m_Readable = true;

        public int mipmapCount
        {
            get { return m_MipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(Math.Max(m_Width, m_Height), 1), 2)) : 1; }
        }

        internal Texture2D() : this(2, 2, TextureFormat.RGBA32, false)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            m_MipChain = mipChain;
            Resize(width, height);
        }

        public bool Resize(int width, int height)
        {
            m_Width = Math.Max(width, 0);
            m_Height = Math.Max(height, 0);
            m_Pixels = new Color[m_Width * m_Height];
            return true;
        }

        void CheckReadable()
        {
            if (!m_Readable)
            {
                throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            }
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Math.Clamp(x, 0, m_Width - 1);
                y = Math.Clamp(y, 0, m_Height - 1);
            }
            else
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            return m_Pixels.Length == 0 ? new Color() : m_Pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
            {
                m_Pixels[y * m_Width + x] = color;
            }
        }

        public void Apply()
        {
            Apply(true, false);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            CheckReadable();
            if (makeNoLongerReadable)
            {
                m_Readable = false;
            }
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            CheckReadable();
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
                }
            }
        }

        public Rect[] PackTextures(Texture2D[] textures, int padding)
        {
            return PackTextures(textures, padding, 2048);
        }

        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            int count = textures.Length;
            int[] order = new int[count];
            for (int i = 0; i < count; i++)
            {
                order[i] = i;
            }
            Array.Sort(order, (a, b) => textures[b].m_Height != textures[a].m_Height ? textures[b].m_Height.CompareTo(textures[a].m_Height) : a.CompareTo(b));
            int size = 1;
            RectInt[] places;
            float scale = 1f;
            while ((places = Shelf(textures, order, padding, size, scale)) == null)
            {
                if (size < maximumAtlasSize)
                {
                    size *= 2;
                }
                else if (scale > 1e-3f)
                {
                    scale *= 0.5f;
                }
                else
                {
                    throw new ArgumentException("PackTextures: textures do not fit");
                }
            }
            int w = 1, h = 1;
            foreach (RectInt p in places)
            {
                while (w < p.x + p.w) w *= 2;
                while (h < p.y + p.h) h *= 2;
            }
            Resize(w, h);
            Rect[] rects = new Rect[count];
            for (int i = 0; i < count; i++)
            {
                RectInt p = places[i];
                Texture2D t = textures[i];
                for (int y = 0; y < p.h; y++)
                {
                    for (int x = 0; x < p.w; x++)
                    {
                        int sx = Math.Min((int)(x / scale), t.m_Width - 1), sy = Math.Min((int)(y / scale), t.m_Height - 1);
                        m_Pixels[(p.y + y) * w + p.x + x] = t.m_Pixels[sy * t.m_Width + sx];
                    }
                }
                rects[i] = new Rect((float)p.x / w, (float)p.y / h, (float)p.w / w, (float)p.h / h);
            }
            return rects;
        }

        struct RectInt
        {
            public int x, y, w, h;
        }

        static RectInt[] Shelf(Texture2D[] textures, int[] order, int padding, int size, float scale)
        {
            RectInt[] places = new RectInt[textures.Length];
            int x = 0, y = 0, rowHeight = 0;
            foreach (int i in order)
            {
                int w = Math.Max(1, (int)(textures[i].m_Width * scale)), h = Math.Max(1, (int)(textures[i].m_Height * scale));
                if (w > size || h > size)
                {
                    return null;
                }
                if (x + w > size)
                {
                    x = 0;
                    y += rowHeight + padding;
                    rowHeight = 0;
                }
                if (y + h > size)
                {
                    return null;
                }
                places[i] = new RectInt { x = x, y = y, w = w, h = h };
                x += w + padding;
                rowHeight = Math.Max(rowHeight, h);
            }
            return places;
        }

        public byte[] EncodeToPNG()
        {
            CheckReadable();
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + m_Width * 4];
                for (int y = m_Height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < m_Width; x++)
                    {
                        Color32 c = m_Pixels[y * m_Width + x];
                        row[1 + x * 4] = c.r;
                        row[2 + x * 4] = c.g;
                        row[3 + x * 4] = c.b;
                        row[4 + x * 4] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            BigEndian(header, 0, m_Width);
            BigEndian(header, 4, m_Height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Only non-interlaced 8-bit PNG data decodes here, and chunk CRCs are not checked.
        /// Anything else returns false, while Unity's LoadImage also loads JPG data.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            CheckReadable();
            if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71)
            {
                return false;
            }
            int w = 0, h = 0, depth = 0, type = 0, interlace = 0;
            byte[] palette = null, alpha = null;
            MemoryStream idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = ReadBigEndian(data, p);
                string kind = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                int at = p + 8;
                if (kind == "IHDR")
                {
                    w = ReadBigEndian(data, at);
                    h = ReadBigEndian(data, at + 4);
                    depth = data[at + 8];
                    type = data[at + 9];
                    interlace = data[at + 12];
                }
                else if (kind == "PLTE")
                {
                    palette = new byte[len];
                    Array.Copy(data, at, palette, 0, len);
                }
                else if (kind == "tRNS")
                {
                    alpha = new byte[len];
                    Array.Copy(data, at, alpha, 0, len);
                }
                else if (kind == "IDAT")
                {
                    idat.Write(data, at, len);
                }
                p = at + len + 4;
            }
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
            if (depth != 8 || interlace != 0 || channels == 0 || w <= 0 || h <= 0)
            {
                return false;
            }
            int stride = w * channels;
            byte[] image = new byte[stride * h];
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                byte[] prev = new byte[stride], cur = new byte[stride];
                for (int y = 0; y < h; y++)
                {
                    int filter = z.ReadByte();
                    z.ReadExactly(cur, 0, stride);
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                        int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                        cur[i] = (byte)(cur[i] + add);
                    }
                    Array.Copy(cur, 0, image, y * stride, stride);
                    byte[] swap = prev;
                    prev = cur;
                    cur = swap;
                }
            }
            Resize(w, h);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = y * stride + x * channels;
                    byte r, g, b, a = 255;
                    if (type == 3)
                    {
                        int k = image[i];
                        r = palette[k * 3];
                        g = palette[k * 3 + 1];
                        b = palette[k * 3 + 2];
                        a = alpha != null && k < alpha.Length ? alpha[k] : (byte)255;
                    }
                    else if (channels <= 2)
                    {
                        r = g = b = image[i];
                        a = channels == 2 ? image[i + 1] : (byte)255;
                    }
                    else
                    {
                        r = image[i];
                        g = image[i + 1];
                        b = image[i + 2];
                        a = channels == 4 ? image[i + 3] : (byte)255;
                    }
                    m_Pixels[(h - 1 - y) * w + x] = new Color32(r, g, b, a);
                }
            }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static void BigEndian(byte[] buffer, int at, int value)
        {
            buffer[at] = (byte)(value >> 24);
            buffer[at + 1] = (byte)(value >> 16);
            buffer[at + 2] = (byte)(value >> 8);
            buffer[at + 3] = (byte)value;
        }

        static int ReadBigEndian(byte[] buffer, int at)
        {
            return (buffer[at] << 24) | (buffer[at + 1] << 16) | (buffer[at + 2] << 8) | buffer[at + 3];
        }

        static void Chunk(Stream s, string kind, byte[] body)
        {
            byte[] head = new byte[8];
            BigEndian(head, 0, body.Length);
            System.Text.Encoding.ASCII.GetBytes(kind, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + body.Length; i++)
            {
                crc ^= i < 8 ? head[i] : body[i - 8];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            byte[] tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }
}
