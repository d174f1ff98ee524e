// Stand-in for Mono.Android's Android.Graphics (Color, Canvas, Paint, Path, Rect, RectF, PorterDuff, color filters): plain
// objects holding what is set; the canvas has no pixels.
namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color Transparent => new Color(0);
        public static Color White => new Color(255, 255, 255);

        public static int Argb(int alpha, int red, int green, int blue) => (alpha << 24) | (red << 16) | (green << 8) | blue;

        public int ToArgb() => Argb(A, R, G, B);

        public static explicit operator int(Color color) => color.ToArgb();

        public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width() => Right - Left;
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(Rect r)
        {
            Left = r.Left;
            Top = r.Top;
            Right = r.Right;
            Bottom = r.Bottom;
        }

        public float Left;
        public float Top;
        public float Right;
        public float Bottom;
    }

    public class Path : Java.Lang.Object
    {
        public enum Direction
        {
            Cw = 0,
            Ccw = 1,
        }

        /// <summary>
        /// Records nothing in this stub, so a path given to DrawPath or ClipPath stays empty,
        /// unlike Android, which adds a closed circle contour to the path.
        /// </summary>
        public void AddCircle(float x, float y, float radius, Direction dir) { }
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill = 0,
            Stroke = 1,
            FillAndStroke = 2,
        }

        public bool AntiAlias { get; set; }

        public float StrokeWidth { get; set; }

        public Color Color { get; set; }

        /// <summary>
        /// The style is ignored and cannot be read back here; on Android it decides whether shapes
        /// are filled, stroked or both.
        /// </summary>
        public void SetStyle(Style style) { }
    }

    public class Canvas : Java.Lang.Object
    {
        int saveCount = 1;

        public int Save() => saveCount++;

        /// <summary>
        /// This stub has no underflow check, so the count can drop below 1; Android reports an
        /// error when restore is called more times than save.
        /// </summary>
        public void Restore() => saveCount--;

        /// <summary>
        /// Always true here; Android returns whether the clip left after intersecting with the path
        /// is non-empty.
        /// </summary>
        public bool ClipPath(Path path) => true;

        public void DrawPath(Path path, Paint paint) { }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            Screen = 14,
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { }
    }
}
