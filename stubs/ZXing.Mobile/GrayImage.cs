// Stand-in for the camera picture of ZXing.Net.Mobile (not a member of the real library): reads a PNG or binary PGM/PPM file
// into 8-bit gray pixels (transparent parts on white), the form ZXing.Net's RGBLuminanceSource takes.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ZXing.Mobile
{
    internal sealed class GrayImage
    {
        GrayImage(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new byte[width * height];
        }

        public int Width { get; }
        public int Height { get; }
        public byte[] Pixels { get; }

        public static GrayImage Read(string path)
        {
            var data = File.ReadAllBytes(path);
            if (data.Length > 8 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
                return ReadPng(data);
            if (data.Length > 2 && data[0] == (byte)'P' && (data[1] == (byte)'5' || data[1] == (byte)'6'))
                return ReadPnm(data);
            throw new FormatException("not a PNG, PGM or PPM image");
        }

        static byte Luminance(int r, int g, int b) => (byte)((r * 299 + g * 587 + b * 114) / 1000);

        // ---- binary PGM (P5) / PPM (P6), samples of one byte ----
        static GrayImage ReadPnm(byte[] data)
        {
            int pos = 2;
            int Next()
            {
                while (true)
                {
                    while (pos < data.Length && char.IsWhiteSpace((char)data[pos])) pos++;
                    if (pos < data.Length && data[pos] == (byte)'#')
                    {
                        while (pos < data.Length && data[pos] != (byte)'\n') pos++;
                        continue;
                    }
                    break;
                }
                int start = pos;
                while (pos < data.Length && char.IsDigit((char)data[pos])) pos++;
                if (start == pos) throw new FormatException("bad PNM header");
                return int.Parse(Encoding.ASCII.GetString(data, start, pos - start));
            }
            bool color = data[1] == (byte)'6';
            int width = Next(), height = Next(), max = Next();
            pos++; // the single whitespace before the samples
            if (max <= 0 || max > 255) throw new FormatException("only PNM images with one byte per sample are read");
            int channels = color ? 3 : 1;
            if (data.Length - pos < width * height * channels) throw new FormatException("PNM image is cut short");
            var image = new GrayImage(width, height);
            for (int i = 0; i < width * height; i++, pos += channels)
            {
                int v = color ? Luminance(data[pos], data[pos + 1], data[pos + 2]) : data[pos];
                image.Pixels[i] = (byte)(v * 255 / max);
            }
            return image;
        }

        // ---- PNG ----
        static GrayImage ReadPng(byte[] data)
        {
            int pos = 8, width = 0, height = 0, depth = 0, colorType = 0;
            byte[] palette = null;
            var idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int length = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
                var type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (length < 0 || body + length > data.Length) throw new FormatException("PNG chunk is cut short");
                switch (type)
                {
                    case "IHDR":
                        width = BigEndian(data, body);
                        height = BigEndian(data, body + 4);
                        depth = data[body + 8];
                        colorType = data[body + 9];
                        if (data[body + 12] != 0) throw new FormatException("interlaced PNG images are not read");
                        break;
                    case "PLTE":
                        palette = new byte[length];
                        Array.Copy(data, body, palette, 0, length);
                        break;
                    case "IDAT":
                        idat.Write(data, body, length);
                        break;
                }
                if (type == "IEND") break;
                pos = body + length + 4; // skip the CRC
            }
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => throw new FormatException("bad PNG colour type") };
            int bitsPerPixel = channels * depth;
            int stride = (width * bitsPerPixel + 7) / 8;
            int filterStep = Math.Max(1, bitsPerPixel / 8);

            var raw = new byte[(stride + 1) * height];
            idat.Position = 0;
            using (var zlib = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = zlib.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) throw new FormatException("PNG image data is cut short");
            }

            var image = new GrayImage(width, height);
            var previous = new byte[stride];
            var row = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int start = y * (stride + 1);
                byte filter = raw[start];
                Array.Copy(raw, start + 1, row, 0, stride);
                Unfilter(filter, row, previous, filterStep);
                for (int x = 0; x < width; x++)
                    image.Pixels[y * width + x] = Pixel(row, x, colorType, depth, palette);
                (previous, row) = (row, previous);
            }
            return image;
        }

        static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];

        static void Unfilter(byte filter, byte[] row, byte[] prior, int step)
        {
            for (int i = 0; i < row.Length; i++)
            {
                int a = i >= step ? row[i - step] : 0, b = prior[i], c = i >= step ? prior[i - step] : 0;
                row[i] = filter switch
                {
                    0 => row[i],
                    1 => (byte)(row[i] + a),
                    2 => (byte)(row[i] + b),
                    3 => (byte)(row[i] + (a + b) / 2),
                    4 => (byte)(row[i] + Paeth(a, b, c)),
                    _ => throw new FormatException("bad PNG filter"),
                };
            }
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        // Sample k of pixel x scaled to 0..255 (16-bit samples keep their high byte).
        static int Sample(byte[] row, int x, int k, int channels, int depth)
        {
            if (depth == 8) return row[x * channels + k];
            if (depth == 16) return row[(x * channels + k) * 2];
            int bit = (x * channels + k) * depth;
            int value = (row[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
            return value * 255 / ((1 << depth) - 1);
        }

        static byte Pixel(byte[] row, int x, int colorType, int depth, byte[] palette)
        {
            int gray, alpha = 255;
            switch (colorType)
            {
                case 0:
                    gray = Sample(row, x, 0, 1, depth);
                    break;
                case 3:
                    int bit = x * depth;
                    int index = depth == 8 ? row[x] : (row[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
                    if (palette == null || index * 3 + 2 >= palette.Length) throw new FormatException("bad PNG palette");
                    gray = Luminance(palette[index * 3], palette[index * 3 + 1], palette[index * 3 + 2]);
                    break;
                case 4:
                    gray = Sample(row, x, 0, 2, depth);
                    alpha = Sample(row, x, 1, 2, depth);
                    break;
                case 2:
                    gray = Luminance(Sample(row, x, 0, 3, depth), Sample(row, x, 1, 3, depth), Sample(row, x, 2, 3, depth));
                    break;
                default:
                    gray = Luminance(Sample(row, x, 0, 4, depth), Sample(row, x, 1, 4, depth), Sample(row, x, 2, 4, depth));
                    alpha = Sample(row, x, 3, 4, depth);
                    break;
            }
            return (byte)((gray * alpha + 255 * (255 - alpha)) / 255);
        }
    }
}
