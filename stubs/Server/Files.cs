// Stand-in for the learning-management server: files generated at run time (PNG icons, PDF certificates and files, SCORM zip packages).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace StandInServer
{
    public static class Files
    {
        // ---------- PNG: a 16x16 square whose colour comes from the name ----------
        public static byte[] Png(string name)
        {
            uint h = 2166136261;
            foreach (var ch in name ?? "") h = (h ^ ch) * 16777619;
            byte r = (byte)(60 + h % 160), g = (byte)(60 + (h >> 8) % 160), b = (byte)(60 + (h >> 16) % 160);
            const int size = 16;
            var raw = new MemoryStream();
            for (int y = 0; y < size; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < size; x++) { raw.WriteByte(r); raw.WriteByte(g); raw.WriteByte(b); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, size); WriteBE(ihdr, 4, size); ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }
        public static string PngBase64(string name) => "data:image/png;base64," + Convert.ToBase64String(Png(name));

        static void WriteBE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; WriteBE(len, 0, data.Length); s.Write(len);
            var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(td);
            var crc = new byte[4]; WriteBE(crc, 0, (int)Crc32(td)); s.Write(crc);
        }
        static uint Crc32(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (var x in data)
            {
                c ^= x;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return ~c;
        }

        // ---------- PDF: one A4 page of text lines (Helvetica, WinAnsi) ----------
        public static byte[] Pdf(string title, IEnumerable<string> lines)
        {
            var latin1 = Encoding.Latin1;
            string Esc(string t) => (t ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var content = new StringBuilder();
            content.Append("BT /F1 20 Tf 60 770 Td (").Append(Esc(title)).Append(") Tj ET\n");
            int yy = 730;
            foreach (var l in lines) { content.Append($"BT /F1 12 Tf 60 {yy} Td (").Append(Esc(l)).Append(") Tj ET\n"); yy -= 20; }
            var stream = latin1.GetBytes(content.ToString());
            var objs = new List<byte[]>
            {
                latin1.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"),
                latin1.GetBytes("<< /Type /Pages /Kids [3 0 R] /Count 1 >>"),
                latin1.GetBytes("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>"),
                latin1.GetBytes($"<< /Length {stream.Length} >>\nstream\n").Concat(stream).Concat(latin1.GetBytes("endstream")).ToArray(),
                latin1.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>")
            };
            var pdf = new MemoryStream();
            void W(string t) { var b = latin1.GetBytes(t); pdf.Write(b); }
            W("%PDF-1.4\n");
            var offsets = new List<long>();
            for (int i = 0; i < objs.Count; i++)
            {
                offsets.Add(pdf.Position);
                W($"{i + 1} 0 obj\n"); pdf.Write(objs[i]); W("\nendobj\n");
            }
            long xref = pdf.Position;
            W($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) W($"{o:D10} 00000 n \n");
            W($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return pdf.ToArray();
        }

        // ---------- zip packages ----------
        public static byte[] Zip(params (string name, string text)[] entries)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                foreach (var (name, text) in entries)
                {
                    using var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
                    w.Write(text);
                }
            return ms.ToArray();
        }

        /// <summary>A tiny SCORM package: imsmanifest.xml and an index.html that reports completion through the local player.</summary>
        public static byte[] ScormZip(CourseRec k)
        {
            string t = WebUtility.HtmlEncode(k.Description);
            string html = $"<!DOCTYPE html><html lang=\"pt-BR\"><head><meta charset=\"utf-8\"><title>{t}</title></head><body>" +
                          $"<h1>{t}</h1><p>Conteúdo do curso para uso sem conexão.</p><p>Lição 1 de 1.</p></body></html>";
            string manifest = $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><manifest identifier=\"curso-{k.Id}\" version=\"1.2\" xmlns=\"http://www.imsproject.org/xsd/imscp_rootv1p1p2\" xmlns:adlcp=\"http://www.adlnet.org/xsd/adlcp_rootv1p2\"><organizations default=\"org\"><organization identifier=\"org\"><title>{t}</title>" +
                              $"<item identifier=\"sco1\" identifierref=\"res1\"><title>{t}</title></item></organization></organizations>" +
                              "<resources><resource identifier=\"res1\" type=\"webcontent\" adlcp:scormtype=\"sco\" href=\"index.html\"><file href=\"index.html\"/></resource></resources></manifest>";
            return Zip(("index.html", html), ("imsmanifest.xml", manifest));
        }
    }
}
