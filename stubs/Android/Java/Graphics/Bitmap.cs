// Stands in for Android.Graphics.Bitmap and BitmapFactory: a bitmap keeps its size, its pixels and, when decoded from a file, the encoded bytes; sizes are read from PNG, JPEG, GIF and BMP headers.
using System;
using System.IO;
using System.IO.Compression;
using Android.Runtime;

namespace Android.Graphics
{
    public sealed partial class Bitmap : Java.Lang.Object
    {
        int[] pixels;

        public Bitmap(int width, int height, Config config)
        {
            Width = width;
            Height = height;
            BitmapConfig = config ?? Config.Argb8888;
        }

        public Bitmap(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public Config BitmapConfig { get; private set; }

        public bool IsRecycled { get; private set; }

        /// <summary>The encoded file this bitmap was decoded from (null when drawn or changed).</summary>
        public byte[] EncodedBytes { get; private set; }

        /// <summary>"png", "jpeg", "gif", "bmp" or null: the format of <see cref="EncodedBytes"/>.</summary>
        public string EncodedFormat { get; private set; }

        internal static Bitmap FromEncoded(byte[] bytes, string format, int width, int height)
        {
            return new Bitmap(width, height, Config.Argb8888) { EncodedBytes = bytes, EncodedFormat = format };
        }

        /// <summary>ARGB pixels, row by row (transparent until drawn; decoded files keep their bytes instead).</summary>
        public int[] Pixels
        {
            // Decoded bitmaps keep no pixels here, so they read as all transparent (0) until drawn
            // over, while Android returns the decoded colours.
            get { return pixels ?? (pixels = new int[Math.Max(0, Width * Height)]); }
        }

        public int GetPixel(int x, int y)
        {
            // There is no bounds or recycle check. Android throws IllegalArgumentException for
            // coordinates outside the bitmap and IllegalStateException once recycled; here an x
            // past the row end reads the next row.
            return Pixels[y * Width + x];
        }

        public void SetPixel(int x, int y, int color)
        {
            // Any bitmap can be changed here; Android throws IllegalStateException on immutable
            // ones, which by default include decoded bitmaps.
            Pixels[y * Width + x] = color;
            EncodedBytes = null;
        }

        public void EraseColor(int color)
        {
            Array.Fill(Pixels, color);
            EncodedBytes = null;
        }

        public int ByteCount
        {
            // This always counts 4 bytes a pixel; Android counts 2 for RGB_565 and 1 for ALPHA_8.
            get { return Width * Height * 4; }
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            }
            return new Bitmap(width, height, config);
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (source == null)
            {
                throw new Java.Lang.RuntimeException("java.lang.NullPointerException: source is null");
            }
            if (x < 0 || y < 0 || x + width > source.Width || y + height > source.Height)
            {
                throw new Java.Lang.IllegalArgumentException("x + width must be <= bitmap.width() and y + height must be <= bitmap.height()");
            }
            bool swaps = m != null && m.SwapsAxes;
            bool identity = (m == null || m.IsIdentity) && x == 0 && y == 0 && width == source.Width && height == source.Height;
            // A new bitmap is made every time; Android returns the source itself when it is
            // immutable and the region and matrix leave it unchanged.
            var result = new Bitmap(swaps ? height : width, swaps ? width : height, source.BitmapConfig);
            if (identity)
            {
                result.EncodedBytes = source.EncodedBytes;
                result.EncodedFormat = source.EncodedFormat;
            }
            if (source.pixels != null)
            {
                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        int value = source.pixels[(y + row) * source.Width + x + col];
                        int tx = col;
                        int ty = row;
                        if (m != null)
                        {
                            m.MapPoint(col, row, width, height, out tx, out ty);
                        }
                        result.Pixels[ty * result.Width + tx] = value;
                    }
                }
            }
            return result;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
            {
                throw new Java.Lang.RuntimeException("java.lang.NullPointerException: src is null");
            }
            var result = new Bitmap(dstWidth, dstHeight, src.BitmapConfig);
            if (dstWidth == src.Width && dstHeight == src.Height)
            {
                result.EncodedBytes = src.EncodedBytes;
                result.EncodedFormat = src.EncodedFormat;
            }
            if (src.pixels != null)
            {
                for (int row = 0; row < dstHeight; row++)
                {
                    for (int col = 0; col < dstWidth; col++)
                    {
                        // Sampling is nearest-neighbour whatever filter says; Android blends
                        // neighbouring pixels when filter is true.
                        result.Pixels[row * dstWidth + col] = src.pixels[(row * src.Height / dstHeight) * src.Width + col * src.Width / dstWidth];
                    }
                }
            }
            return result;
        }

        /// <summary>Writes the bitmap: the bytes it was decoded from when unchanged and of that format, else a PNG of its pixels.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (IsRecycled)
            {
                throw new Java.Lang.IllegalStateException("Can't compress a recycled bitmap");
            }
            // Quality is ignored and never range-checked, where Android throws
            // IllegalArgumentException outside 0..100. Kept PNG bytes or a fresh PNG are written
            // even when JPEG or WEBP is asked for, where Android encodes the requested format.
            byte[] bytes = EncodedBytes != null && (EncodedFormat == format.Name || EncodedFormat == "png")
                ? EncodedBytes
                : EncodePng();
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
            return true;
        }

        byte[] EncodePng()
        {
            using (var output = new MemoryStream())
            {
                output.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                var header = new byte[13];
                WriteInt(header, 0, Width);
                WriteInt(header, 4, Height);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(output, "IHDR", header);
                using (var raw = new MemoryStream())
                {
                    using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                    {
                        var row = new byte[1 + Width * 4];
                        for (int y = 0; y < Height; y++)
                        {
                            row[0] = 0;
                            for (int x = 0; x < Width; x++)
                            {
                                int p = pixels == null ? 0 : pixels[y * Width + x];
                                row[1 + x * 4] = (byte)(p >> 16);
                                row[2 + x * 4] = (byte)(p >> 8);
                                row[3 + x * 4] = (byte)p;
                                row[4 + x * 4] = (byte)(p >> 24);
                            }
                            z.Write(row, 0, row.Length);
                        }
                    }
                    WriteChunk(output, "IDAT", raw.ToArray());
                }
                WriteChunk(output, "IEND", new byte[0]);
                return output.ToArray();
            }
        }

        static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream output, string type, byte[] data)
        {
            var length = new byte[4];
            WriteInt(length, 0, data.Length);
            output.Write(length, 0, 4);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            output.Write(typeBytes, 0, 4);
            output.Write(data, 0, data.Length);
            uint crc = Crc(typeBytes, 0xFFFFFFFF);
            crc = Crc(data, crc) ^ 0xFFFFFFFF;
            var crcBytes = new byte[4];
            WriteInt(crcBytes, 0, unchecked((int)crc));
            output.Write(crcBytes, 0, 4);
        }

        static uint Crc(byte[] data, uint crc)
        {
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc;
        }

        public void Recycle()
        {
            IsRecycled = true;
        }

        public sealed partial class CompressFormat : Java.Lang.Object
        {
            CompressFormat(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public static readonly CompressFormat Jpeg = new CompressFormat("jpeg");
            public static readonly CompressFormat Png = new CompressFormat("png");
            public static readonly CompressFormat Webp = new CompressFormat("webp");

            public override string ToString()
            {
                return Name.ToUpperInvariant();
            }
        }

        public sealed partial class Config : Java.Lang.Object
        {
            Config(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public static readonly Config Argb8888 = new Config("ARGB_8888");
            public static readonly Config Rgb565 = new Config("RGB_565");
            public static readonly Config Alpha8 = new Config("ALPHA_8");

            public override string ToString()
            {
                return Name;
            }
        }
    }

    public partial class BitmapFactory : Java.Lang.Object
    {
        public partial class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public Bitmap.Config InPreferredConfig { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }

            public string OutMimeType { get; set; }
        }

        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (pathName == null || !File.Exists(pathName))
            {
                Android.Util.Log.Error("BitmapFactory", "Unable to decode stream: java.io.FileNotFoundException: " + pathName + " (No such file or directory)");
                return null;
            }
            byte[] bytes = File.ReadAllBytes(pathName);
            return Decode(bytes, opts);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            return DecodeByteArray(data, offset, length, null);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Decode(bytes, opts);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return Decode(ms.ToArray(), null);
            }
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            return DecodeResource(res, id, null);
        }

        /// <summary>Decodes an image resource (a PNG/JPEG file in drawable or mipmap); XML drawables give null, as on Android.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
        {
            string path = AndroidStandIn.Res.FilePath(id);
            if (path == null || path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // There is no density scaling here; Android scales a decoded resource from its
            // folder's density to the screen's.
            return Decode(File.ReadAllBytes(path), opts);
        }

        static Bitmap Decode(byte[] bytes, Options opts)
        {
            if (!ReadSize(bytes, out int width, out int height, out string format))
            {
                if (opts != null)
                {
                    opts.OutWidth = -1;
                    opts.OutHeight = -1;
                }
                return null;
            }
            int sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
            // Android rounds the sample size down to a power of two.
            int power = 1;
            while (power * 2 <= sample)
            {
                power *= 2;
            }
            int outWidth = Math.Max(1, width / power);
            int outHeight = Math.Max(1, height / power);
            if (opts != null)
            {
                opts.OutWidth = outWidth;
                opts.OutHeight = outHeight;
                opts.OutMimeType = "image/" + format;
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
            }
            if (power == 1)
            {
                // InPreferredConfig is not read; Android tries to decode into the requested
                // config, such as RGB_565.
                return Bitmap.FromEncoded(bytes, format, width, height);
            }
            // Android decodes the image scaled down; here a sampled decode gives a blank bitmap of
            // the reduced size with no encoded bytes.
            return Bitmap.CreateBitmap(outWidth, outHeight, Bitmap.Config.Argb8888);
        }

        /// <summary>The size of a PNG, JPEG, GIF or BMP image from its header.</summary>
        public static bool ReadSize(byte[] b, out int width, out int height, out string format)
        {
            width = 0;
            height = 0;
            format = null;
            if (b == null)
            {
                return false;
            }
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                format = "png";
                return width > 0 && height > 0;
            }
            if (b.Length >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                width = b[6] | (b[7] << 8);
                height = b[8] | (b[9] << 8);
                format = "gif";
                return width > 0 && height > 0;
            }
            if (b.Length >= 26 && b[0] == 'B' && b[1] == 'M')
            {
                width = BitConverter.ToInt32(b, 18);
                height = Math.Abs(BitConverter.ToInt32(b, 22));
                format = "bmp";
                return width > 0 && height > 0;
            }
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < b.Length)
                {
                    if (b[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }
                    byte marker = b[i + 1];
                    if (marker == 0xFF)
                    {
                        i++;
                        continue;
                    }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                    {
                        i += 2;
                        continue;
                    }
                    int length = (b[i + 2] << 8) | b[i + 3];
                    bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (sof)
                    {
                        height = (b[i + 5] << 8) | b[i + 6];
                        width = (b[i + 7] << 8) | b[i + 8];
                        format = "jpeg";
                        return width > 0 && height > 0;
                    }
                    i += 2 + length;
                }
            }
            // WEBP is not recognised, so Decode returns null for it, while Android decodes it.
            return false;
        }
    }
}
