// A stand-in for RhinoCommon's Rhino.Display, written for Caddis: not Rhino's code. Views have a
// name, a size and a display mode; nothing is drawn on a screen. A capture of a view is a PNG of its
// size with a plain background and the document's object count written on it.
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Rhino.Display
{
    public enum ViewportType { StandardModelingViewport, PageViewMainViewport, DetailViewport }

    public class DisplayModeDescription
    {
        static readonly DisplayModeDescription[] modes =
            new[] { "Wireframe", "Shaded", "Rendered", "Ghosted" }.Select(n => new DisplayModeDescription(n)).ToArray();

        DisplayModeDescription(string name)
        {
            EnglishName = name;
        }

        public string EnglishName { get; }

        public static DisplayModeDescription FindByName(string englishName) =>
            modes.FirstOrDefault(m => string.Equals(m.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));

        internal static DisplayModeDescription Default => modes[0];
    }

    public class DisplayPipeline
    {
        /// <summary>
        /// These are fixed values. IsInViewCapture stays false even while ViewCaptureToFile writes,
        /// unlike Rhino, where it is true during a capture, and DpiScale is always 1.
        /// </summary>
        public bool IsInViewCapture => false;
        public bool IsPrinting => false;
        public double DpiScale => 1.0;

        /// <summary>
        /// The body is empty, so nothing is drawn, unlike Rhino, which draws the rectangle in the
        /// viewport.
        /// </summary>
        public void Draw2dRectangle(Rectangle rectangle, Color strokeColor, int thickness, Color fillColor) { }
    }

    public class RhinoViewport
    {
        internal RhinoViewport(RhinoView parent, string name)
        {
            ParentView = parent;
            Name = name;
        }

        public string Name { get; }
        /// <summary>
        /// Always 800 by 600, where Rhino gives the viewport's actual pixel size.
        /// </summary>
        public Size Size => new Size(800, 600);
        public ViewportType ViewportType => ViewportType.StandardModelingViewport;
        public RhinoView ParentView { get; }
        public DisplayModeDescription DisplayMode { get; set; } = DisplayModeDescription.Default;
    }

    public class RhinoView
    {
        internal RhinoView(string name)
        {
            ActiveViewport = new RhinoViewport(this, name);
        }

        public RhinoViewport ActiveViewport { get; }
        public DisplayPipeline DisplayPipeline { get; } = new DisplayPipeline();
    }

    public class DrawEventArgs : EventArgs
    {
        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport { get; }
    }

    public class DisplayConduit
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Never called here, whatever Enabled holds. Rhino calls it on each redraw of an enabled
        /// conduit.
        /// </summary>
        protected virtual void DrawForeground(DrawEventArgs e) { }
    }

    /// A PNG writer: grey background, the object count in dark digits in the middle.
    internal static class Png
    {
        // 3x5 pixel digits, a row of 3 bits each.
        static readonly int[][] digits =
        {
            new[] { 7, 5, 5, 5, 7 }, new[] { 2, 6, 2, 2, 7 }, new[] { 7, 1, 7, 4, 7 }, new[] { 7, 1, 7, 1, 7 }, new[] { 5, 5, 7, 1, 1 },
            new[] { 7, 4, 7, 1, 7 }, new[] { 7, 4, 7, 5, 7 }, new[] { 7, 1, 1, 1, 1 }, new[] { 7, 5, 7, 5, 7 }, new[] { 7, 5, 7, 1, 7 }
        };

        internal static void WriteView(string path, int width, int height, int count)
        {
            string text = count.ToString();
            int scale = Math.Max(1, Math.Min(width / (text.Length * 4 + 1), height / 7) / 2);
            int left = (width - (text.Length * 4 - 1) * scale) / 2, top = (height - 5 * scale) / 2;
            var raw = new byte[(width * 3 + 1) * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int cx = (x - left) / scale, cy = (y - top) / scale, i = cx / 4;
                    bool ink = x >= left && y >= top && cy < 5 && i < text.Length && cx % 4 < 3 && ((digits[text[i] - '0'][cy] >> (2 - cx % 4)) & 1) == 1;
                    int at = y * (width * 3 + 1) + 1 + x * 3;
                    raw[at] = raw[at + 1] = raw[at + 2] = ink ? (byte)40 : (byte)200;
                }
            using var file = File.Create(path);
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            put(header, 0, (uint)width);
            put(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 2;
            chunk(file, "IHDR", header);
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                z.Write(raw);
            chunk(file, "IDAT", packed.ToArray());
            chunk(file, "IEND", Array.Empty<byte>());
        }

        static void put(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[data.Length + 12];
            put(b, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
                b[4 + i] = (byte)type[i];
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < b.Length - 4; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            put(b, b.Length - 4, ~crc);
            s.Write(b);
        }
    }
}
