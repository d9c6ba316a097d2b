// Stand-ins for the engine's art assets. Art is not rebuilt: each is a blank placeholder with a
// name and the values the code gives it. A texture holds pixels (blank ones are white); a
// material holds its named properties; PNG encoding is real.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    /// <summary>Art is not rebuilt: a sprite is a blank placeholder with a name.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        /// <summary>
        /// The pivot and pixels per unit are ignored, unlike Unity, which stores them in the
        /// sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mip chain arguments are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>The pixels, row by row from the bottom, made blank (white) when the size changed.</summary>
        private Color[] Pixels
        {
            get
            {
                int n = Math.Max(0, width) * Math.Max(0, height);
                if (_pixels == null || _pixels.Length != n)
                {
                    _pixels = new Color[n];
                    for (int i = 0; i < n; i++) _pixels[i] = Color.white;
                }
                return _pixels;
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0) return Color.white;
            return Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = color;
        }

        /// <summary>Copies from the screen, where nothing is drawn: the area turns black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var px = Pixels;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x < width && destY + y < height && destX + x >= 0 && destY + y >= 0) px[(destY + y) * width + destX + x] = Color.black;
        }

        public void Apply() { }

        internal byte[] EncodePng()
        {
            if (width <= 0 || height <= 0) return new byte[0];
            var px = Pixels;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = px[y * width + x];
                        z.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4);
                    }
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new List<byte>();
            header.AddRange(BigEndian(width));
            header.AddRange(BigEndian(height));
            header.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var t = Encoding.ASCII.GetBytes(type);
            s.Write(BigEndian(data.Length), 0, 4);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var part in new[] { t, data })
                foreach (var b in part)
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            s.Write(BigEndian((int)~crc), 0, 4);
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        ETC_RGB4 = 34
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) { return tex.EncodePng(); }
    }

    public class Font : Object
    {
        public Material material { get; set; } = new Material();
    }

    /// <summary>A material: a shader name and the named properties set on it.</summary>
    public class Material : Object
    {
        private Dictionary<string, object> _values;
        private int _valuesOwner;

        public Material() { }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source.Values) Values[pair.Key] = pair.Value;
        }

        /// <summary>The properties; a copy made by Instantiate gets its own on first use.</summary>
        private Dictionary<string, object> Values
        {
            get
            {
                if (_valuesOwner != GetInstanceID())
                {
                    _values = _values == null ? new Dictionary<string, object>() : new Dictionary<string, object>(_values);
                    _valuesOwner = GetInstanceID();
                }
                return _values;
            }
        }

        public Shader shader { get; set; } = new Shader { name = "Standard" };

        public Color color
        {
            get { return Values.ContainsKey("_Color") ? GetColor("_Color") : Color.white; }
            set { SetColor("_Color", value); }
        }

        public Color GetColor(string name) { object v; return Values.TryGetValue(name, out v) && v is Color ? (Color)v : default(Color); }
        public void SetColor(string name, Color value) { Values[name] = value; }
        public void SetFloat(string name, float value) { Values[name] = value; }
        public void SetTexture(string name, Texture value) { Values[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { Values[name + "_ST.offset"] = value; }
        public Vector2 GetTextureOffset(string name) { object v; return Values.TryGetValue(name + "_ST.offset", out v) ? (Vector2)v : Vector2.zero; }
    }
}
