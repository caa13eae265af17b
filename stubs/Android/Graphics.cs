// Stand-in for Android's Android.Graphics and Android.Graphics.Drawables namespaces (Mono.Android),
// which can't run here: there is no rendering, so a Bitmap is a blank (white) picture of its size
// that Compress writes out as a real PNG file, and drawing on a Canvas changes nothing.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(byte r, byte g, byte b) : this(255 << 24 | r << 16 | g << 8 | b)
        {
        }

        public Color(byte r, byte g, byte b, byte a) : this(a << 24 | r << 16 | g << 8 | b)
        {
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static Color Transparent => new Color(0);

        /// <summary>#RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            // Only the two hex forms parse here. A color name such as "red" or "gray" throws
            // IllegalArgumentException in this stub, while Android's parseColor also accepts a
            // fixed set of names.
            if (colorString == null || colorString.Length < 7 || colorString[0] != '#'
                || !uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            }

            switch (colorString.Length)
            {
                case 7:
                    return new Color(unchecked((int)(0xFF000000 | value)));
                case 9:
                    return new Color(unchecked((int)value));
                default:
                    throw new Java.Lang.IllegalArgumentException("Unknown color");
            }
        }

        public int ToArgb() => argb;

        public bool Equals(Color other) => other.argb == argb;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => argb;
        public override string ToString() => "#" + unchecked((uint)argb).ToString("X8");

        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// The config is neither checked nor stored, and no pixel memory is kept, so the bitmap has
        /// only a size. Android allocates pixels in the chosen format.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            }

            return new Bitmap(width, height);
        }

        /// <summary>Writes the (blank, white) picture; only PNG is supported by the stand-in.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Any format but PNG, JPEG included, throws NotSupportedException here, where Android
            // encodes it. Quality is never read; for PNG this matches Android, which ignores
            // quality because PNG is lossless.
            if (format != CompressFormat.Png)
            {
                throw new NotSupportedException("The Android stand-in writes PNG only.");
            }

            WritePng(stream);
            return true;
        }

        private void WritePng(Stream stream)
        {
            stream.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)Width);
            WriteBigEndian(header, 4, (uint)Height);
            header[8] = 8;  // bit depth
            header[9] = 2;  // RGB
            WriteChunk(stream, "IHDR", header);

            using (var raw = new MemoryStream())
            {
                using (var zlib = new ZLibStream(raw, CompressionLevel.Optimal, true))
                {
                    var row = new byte[1 + Width * 3];
                    for (var i = 1; i < row.Length; i++)
                    {
                        row[i] = 0xFF;
                    }

                    for (var y = 0; y < Height; y++)
                    {
                        zlib.Write(row, 0, row.Length);
                    }
                }

                WriteChunk(stream, "IDAT", raw.ToArray());
            }

            WriteChunk(stream, "IEND", new byte[0]);
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var buffer = new byte[4];
            WriteBigEndian(buffer, 0, (uint)data.Length);
            stream.Write(buffer, 0, 4);
            var typeAndData = new byte[4 + data.Length];
            for (var i = 0; i < 4; i++)
            {
                typeAndData[i] = (byte)type[i];
            }

            Array.Copy(data, 0, typeAndData, 4, data.Length);
            stream.Write(typeAndData, 0, typeAndData.Length);
            WriteBigEndian(buffer, 0, PngCrc.Compute(typeAndData));
            stream.Write(buffer, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        public sealed class Config : Java.Lang.Object
        {
            private readonly string name;

            private Config(string name)
            {
                this.name = name;
            }

            public static Config Argb8888 { get; } = new Config("ARGB_8888");
            public static Config Rgb565 { get; } = new Config("RGB_565");

            public override string ToString() => name;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private readonly string name;

            private CompressFormat(string name)
            {
                this.name = name;
            }

            public static CompressFormat Png { get; } = new CompressFormat("PNG");
            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");

            public override string ToString() => name;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        internal Bitmap Bitmap { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}

namespace Android.Graphics
{
    /// <summary>The CRC-32 that PNG chunks carry.</summary>
    internal static class PngCrc
    {
        private static readonly uint[] Table = BuildTable();

        public static uint Compute(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }

            return crc ^ 0xFFFFFFFFu;
        }

        private static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }
    }
}
