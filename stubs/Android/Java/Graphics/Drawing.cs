// Stands in for Android.Graphics' drawing types (Canvas, Paint, Path, Matrix, Rect, PorterDuff, Typeface): a canvas keeps what is drawn on it as a list of operations.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Graphics
{
    public partial class Canvas : Java.Lang.Object
    {
        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Canvas(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Bitmap Bitmap { get; private set; }

        /// <summary>What was drawn, in order ("circle 10,10 r5", "text \"12\" at 4,8" …).</summary>
        public List<string> Operations { get; } = new List<string>();

        /// <summary>The texts drawn with DrawText, in order.</summary>
        public List<string> Texts { get; } = new List<string>();

        public int Width
        {
            get { return Bitmap == null ? 0 : Bitmap.Width; }
        }

        public int Height
        {
            get { return Bitmap == null ? 0 : Bitmap.Height; }
        }

        public void SetBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
            // Only records the call as text; unlike Android, which paints the circle into the
            // canvas's bitmap, no pixel of Bitmap changes here, and the same holds for the other
            // Draw methods except DrawColor.
            Operations.Add(FormattableString.Invariant($"circle {cx},{cy} r{radius} color #{paint.Color.ToArgb():X8}"));
        }

        public void DrawPath(Path path, Paint paint)
        {
            Operations.Add("path " + path + FormattableString.Invariant($" color #{paint.Color.ToArgb():X8}"));
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            Texts.Add(text);
            Operations.Add(FormattableString.Invariant($"text \"{text}\" at {x},{y} size {paint.TextSize}"));
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
            Operations.Add(FormattableString.Invariant($"rect {left},{top},{right},{bottom} color #{paint.Color.ToArgb():X8}"));
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            Operations.Add(FormattableString.Invariant($"line {startX},{startY} {stopX},{stopY}"));
        }

        public void DrawColor(Color color)
        {
            // Unlike Android, where DrawColor blends the colour over the pixels (source over)
            // within the clip, this overwrites every pixel of the bitmap through EraseColor, so a
            // translucent colour replaces what was there instead of tinting it.
            Operations.Add(FormattableString.Invariant($"color #{color.ToArgb():X8}"));
            if (Bitmap != null)
            {
                Bitmap.EraseColor(color);
            }
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            Operations.Add(FormattableString.Invariant($"bitmap {bitmap.Width}x{bitmap.Height} at {left},{top}"));
        }
    }

    public partial class Paint : Java.Lang.Object
    {
        public Paint()
        {
            Color = Color.Black;
            TextSize = 12;
            StrokeWidth = 0;
        }

        public Paint(PaintFlags flags) : this()
        {
            // Only the anti-alias flag is kept; FilterBitmap and Dither are dropped, whereas
            // Android's Paint stores every flag it is given.
            AntiAlias = (flags & PaintFlags.AntiAlias) != 0;
        }

        public Paint(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Color Color { get; set; }

        public bool AntiAlias { get; set; }

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; }

        public Align TextAlign { get; set; } = Align.Left;

        public Typeface Typeface { get; set; }

        public Style PaintStyle { get; private set; } = Style.Fill;

        public int Alpha
        {
            get { return Color.A; }
            set { Color = new Color(Color.R, Color.G, Color.B, value); }
        }

        public void SetARGB(int a, int r, int g, int b)
        {
            Color = new Color(r, g, b, a);
        }

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            Typeface = typeface;
            return typeface;
        }

        /// <summary>Bounds of the text at this size, as a plain sans-serif font gives them (advance ≈ 0.55 em, cap height ≈ 0.72 em).</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            // Estimates from the count and size alone, ignoring the characters and typeface, and
            // skips Android's IndexOutOfBoundsException for a bad range: 4 characters at size 12
            // give Right = round(26.4) = 26 and Top = -round(8.64) = -9, with Bottom 0 even for
            // descenders.
            int count = Math.Max(0, end - start);
            bounds.Left = 0;
            bounds.Right = (int)Math.Round(count * TextSize * 0.55f);
            bounds.Top = -(int)Math.Round(TextSize * 0.72f);
            bounds.Bottom = 0;
        }

        public float MeasureText(string text)
        {
            // A null text gives 0 here, where Android's Paint throws IllegalArgumentException.
            return text == null ? 0 : text.Length * TextSize * 0.55f;
        }

        public sealed partial class Align : Java.Lang.Object
        {
            Align(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public static readonly Align Left = new Align("LEFT");
            public static readonly Align Center = new Align("CENTER");
            public static readonly Align Right = new Align("RIGHT");

            public override string ToString()
            {
                return Name;
            }
        }

        public sealed partial class Style : Java.Lang.Object
        {
            Style(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public static readonly Style Fill = new Style("FILL");
            public static readonly Style Stroke = new Style("STROKE");
            public static readonly Style FillAndStroke = new Style("FILL_AND_STROKE");

            public override string ToString()
            {
                return Name;
            }
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        FilterBitmap = 2,
        Dither = 4,
    }

    public partial class Path : Java.Lang.Object
    {
        readonly List<string> segments = new List<string>();

        public Path()
        {
        }

        public Path(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public IList<string> Segments
        {
            get { return segments; }
        }

        public void MoveTo(float x, float y)
        {
            segments.Add(FormattableString.Invariant($"M{x},{y}"));
        }

        public void LineTo(float x, float y)
        {
            segments.Add(FormattableString.Invariant($"L{x},{y}"));
        }

        public void QuadTo(float x1, float y1, float x2, float y2)
        {
            segments.Add(FormattableString.Invariant($"Q{x1},{y1} {x2},{y2}"));
        }

        public void Close()
        {
            segments.Add("Z");
        }

        public void Reset()
        {
            segments.Clear();
        }

        public override string ToString()
        {
            // Gives the segments as text, such as "M0,0 L10,0 Z", for Canvas.Operations; Android's
            // Path keeps no segment list and its ToString is the default object one.
            return string.Join(" ", segments);
        }
    }

    public partial class Matrix : Java.Lang.Object
    {
        float rotation;

        public Matrix()
        {
        }

        public Matrix(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The rotation in degrees, normalised to [0, 360).</summary>
        public float Rotation
        {
            get { return rotation; }
        }

        public bool IsIdentity
        {
            get { return rotation == 0; }
        }

        internal bool SwapsAxes
        {
            get { return rotation == 90 || rotation == 270; }
        }

        public bool PostRotate(float degrees)
        {
            // Only the summed angle is kept: 300 then PostRotate(120) gives (420 % 360 + 360) %
            // 360 = 60. Android's Matrix keeps a full 3×3 transform, so scales, translations and
            // other operations are not held here.
            rotation = ((rotation + degrees) % 360 + 360) % 360;
            return true;
        }

        public void Reset()
        {
            rotation = 0;
        }

        // Where a pixel (x, y) of a width × height image lands after a rotation by a multiple of 90°.
        internal void MapPoint(int x, int y, int width, int height, out int tx, out int ty)
        {
            switch ((int)rotation)
            {
                case 90:
                    tx = height - 1 - y;
                    ty = x;
                    break;
                case 180:
                    tx = width - 1 - x;
                    ty = height - 1 - y;
                    break;
                case 270:
                    tx = y;
                    ty = width - 1 - x;
                    break;
                default:
                    tx = x;
                    ty = y;
                    break;
            }
        }
    }

    public sealed partial class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }

        public override string ToString()
        {
            return "Rect(" + Left + ", " + Top + " - " + Right + ", " + Bottom + ")";
        }
    }

    public partial class PorterDuff : Java.Lang.Object
    {
        public sealed partial class Mode : Java.Lang.Object
        {
            Mode(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public static readonly Mode Clear = new Mode("CLEAR");
            public static readonly Mode Multiply = new Mode("MULTIPLY");
            public static readonly Mode SrcAtop = new Mode("SRC_ATOP");
            public static readonly Mode SrcIn = new Mode("SRC_IN");
            public static readonly Mode SrcOver = new Mode("SRC_OVER");

            public override string ToString()
            {
                return Name;
            }
        }
    }

    public partial class ColorFilter : Java.Lang.Object
    {
    }

    public partial class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }

        public PorterDuff.Mode Mode { get; }
    }

    [Flags]
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public partial class Typeface : Java.Lang.Object
    {
        Typeface(string source, TypefaceStyle style)
        {
            Source = source;
            Style = style;
        }

        /// <summary>Where the font came from ("sans-serif", "asset:fonts/x.ttf").</summary>
        public string Source { get; }

        public TypefaceStyle Style { get; }

        public bool IsBold
        {
            get { return (Style & TypefaceStyle.Bold) != 0; }
        }

        public bool IsItalic
        {
            get { return (Style & TypefaceStyle.Italic) != 0; }
        }

        public static readonly Typeface Default = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static readonly Typeface DefaultBold = new Typeface("sans-serif", TypefaceStyle.Bold);
        public static readonly Typeface SansSerif = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static readonly Typeface Monospace = new Typeface("monospace", TypefaceStyle.Normal);

        public static Typeface Create(Typeface family, TypefaceStyle style)
        {
            return new Typeface(family == null ? "sans-serif" : family.Source, style);
        }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            return new Typeface(familyName ?? "sans-serif", style);
        }

        /// <summary>A font from the app's assets; the file must exist, as on Android.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            using (mgr.Open(path))
            {
            }
            return new Typeface("asset:" + path, TypefaceStyle.Normal);
        }
    }
}
