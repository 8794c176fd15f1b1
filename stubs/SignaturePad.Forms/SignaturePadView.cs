// Stands in for the SignaturePad.Forms package: a pad that holds the drawn strokes (set by whoever
// draws on it) and renders them as a PNG image on a white background.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    /// <summary>
    /// Only Png is offered here, while the package's SignatureImageFormat also has Jpeg.
    /// </summary>
    public enum SignatureImageFormat { Png }

    /// <summary>
    /// A bare View that shows nothing and takes no touch input, so Strokes holds only what code
    /// assigns. The package's pad draws the signature on screen and collects the strokes from the
    /// user's touches.
    /// </summary>
    public class SignaturePadView : View
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);
        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }

        // Each stroke is the line through its points, in view units.
        public IEnumerable<IEnumerable<Point>> Strokes { get; set; } = new List<IEnumerable<Point>>();

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat imageFormat)
        {
            int w = (int)(Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : 300), h = (int)(Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : 150);
            var raw = new byte[h * (w * 3 + 1)];
            for (int i = 0; i < raw.Length; i++) raw[i] = (byte)(i % (w * 3 + 1) == 0 ? 0 : 255);
            foreach (var stroke in Strokes)
            {
                Point? last = null;
                foreach (var p in stroke)
                {
                    var a = last ?? p;
                    int n = (int)Math.Max(1, Math.Max(Math.Abs(p.X - a.X), Math.Abs(p.Y - a.Y)));
                    for (int t = 0; t <= n; t++)
                        for (int dy = 0; dy < 2; dy++)
                            for (int dx = 0; dx < 2; dx++)
                            {
                                int x = (int)(a.X + (p.X - a.X) * t / n) + dx, y = (int)(a.Y + (p.Y - a.Y) * t / n) + dy;
                                if (x < 0 || y < 0 || x >= w || y >= h) continue;
                                int o = y * (w * 3 + 1) + 1 + x * 3;
                                raw[o] = (byte)(StrokeColor.R * 255); raw[o + 1] = (byte)(StrokeColor.G * 255); raw[o + 2] = (byte)(StrokeColor.B * 255);
                            }
                    last = p;
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, w); BigEndian(header, 4, h); header[8] = 8; header[9] = 2;
            Chunk(png, "IHDR", header);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            png.Position = 0;
            return Task.FromResult<Stream>(png);
        }

        static void BigEndian(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var c = new byte[data.Length + 8];
            BigEndian(c, 0, data.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(c, 4);
            data.CopyTo(c, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < c.Length; i++)
            {
                crc ^= c[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            s.Write(c);
            var end = new byte[4];
            BigEndian(end, 0, (int)~crc);
            s.Write(end);
        }
    }
}
