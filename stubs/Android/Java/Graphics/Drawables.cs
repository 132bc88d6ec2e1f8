// Stands in for Android.Graphics.Drawables (Drawable, ColorDrawable, GradientDrawable, LayerDrawable, BitmapDrawable, VectorDrawable…): what a view shows, read from the drawable resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Graphics.Drawables
{
    public abstract partial class Drawable : Java.Lang.Object
    {
        int alpha = 255;
        int[] state = new int[0];

        protected Drawable()
        {
        }

        protected Drawable(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The resource this drawable was made from (0 if made in code).</summary>
        public int ResourceId { get; set; }

        public virtual int Alpha
        {
            get { return alpha; }
            set { alpha = value & 0xFF; }
        }

        public virtual void SetAlpha(int alpha)
        {
            Alpha = alpha;
        }

        /// <summary>The colour filter set (null if none) and its mode.</summary>
        public Color? ColorFilterColor { get; private set; }

        public PorterDuff.Mode ColorFilterMode { get; private set; }

        public ColorFilter ColorFilter { get; private set; }

        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            ColorFilterColor = color;
            ColorFilterMode = mode;
            ColorFilter = new PorterDuffColorFilter(color, mode);
        }

        public virtual void SetColorFilter(ColorFilter colorFilter)
        {
            ColorFilter = colorFilter;
            var pd = colorFilter as PorterDuffColorFilter;
            ColorFilterColor = pd == null ? (Color?)null : pd.Color;
            ColorFilterMode = pd == null ? null : pd.Mode;
        }

        public void ClearColorFilter()
        {
            ColorFilter = null;
            ColorFilterColor = null;
            ColorFilterMode = null;
        }

        /// <summary>The tint set through SetTint (DrawableCompat), null if none.</summary>
        public Color? Tint { get; private set; }

        public virtual void SetTint(int tintColor)
        {
            Tint = new Color(tintColor);
        }

        public virtual bool SetState(int[] stateSet)
        {
            // Unlike this stub, Android's base setState returns what onStateChange returns, and
            // that is false unless a subclass overrides it, even when the state changed.
            bool changed = !state.SequenceEqual(stateSet ?? new int[0]);
            state = (int[])(stateSet ?? new int[0]).Clone();
            return changed;
        }

        public virtual int[] GetState()
        {
            return (int[])state.Clone();
        }

        public virtual Drawable Mutate()
        {
            return this;
        }

        public Rect Bounds { get; set; } = new Rect();

        public void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds = new Rect(left, top, right, bottom);
        }

        public virtual int IntrinsicWidth
        {
            get { return -1; }
        }

        public virtual int IntrinsicHeight
        {
            get { return -1; }
        }

        /// <summary>
        /// Draws nothing in this stub; Android's drawables paint themselves onto the canvas.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
        }

        public override string ToString()
        {
            string name = ResourceId == 0 ? null : AndroidStandIn.Res.NameOf(ResourceId);
            return GetType().Name + (name == null ? string.Empty : "(@" + AndroidStandIn.Res.TypeOf(ResourceId) + "/" + name + ")");
        }
    }

    public partial class ColorDrawable : Drawable
    {
        public ColorDrawable()
        {
        }

        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public ColorDrawable(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Color Color { get; set; }

        public override int Alpha
        {
            get { return Color.A; }
            // Android scales the base colour's alpha by the new value (base 128 with setAlpha(128)
            // gives about 64); this stub replaces the alpha outright and gives 128.
            set { Color = new Color(Color.R, Color.G, Color.B, value & 0xFF); }
        }
    }

    public partial class GradientDrawable : Drawable
    {
        public GradientDrawable()
        {
        }

        public GradientDrawable(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The fill colour (null if none).</summary>
        public Color? Color { get; private set; }

        public int StrokeWidth { get; private set; }

        public Color? StrokeColor { get; private set; }

        public float CornerRadius { get; set; }

        public string Shape { get; set; } = "rectangle";

        int width = -1;
        int height = -1;

        internal void SetSize(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public override int IntrinsicWidth
        {
            get { return width; }
        }

        public override int IntrinsicHeight
        {
            get { return height; }
        }

        public void SetColor(int argb)
        {
            Color = new Color(argb);
        }

        public void SetColor(Color color)
        {
            Color = color;
        }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetStroke(int width, int color)
        {
            SetStroke(width, new Color(color));
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
        }

        bool mutated;

        /// <summary>As on Android: the first Mutate gives a drawable whose state is no longer shared with the resource's other users.</summary>
        public override Drawable Mutate()
        {
            // Android's mutate returns this same object with its own unshared state. On the first
            // call this stub returns a new GradientDrawable that carries only the fields
            // MemberwiseCloneDrawable copies, so filter, tint, bounds and state are lost, and the
            // original stays unmutated.
            if (mutated)
            {
                return this;
            }
            var copy = (GradientDrawable)MemberwiseCloneDrawable();
            copy.mutated = true;
            return copy;
        }

        Drawable MemberwiseCloneDrawable()
        {
            var copy = new GradientDrawable
            {
                ResourceId = ResourceId,
                Color = Color,
                StrokeWidth = StrokeWidth,
                StrokeColor = StrokeColor,
                CornerRadius = CornerRadius,
                Shape = Shape,
                Alpha = Alpha,
            };
            copy.SetSize(width, height);
            return copy;
        }
    }

    public partial class LayerDrawable : Drawable
    {
        readonly List<Drawable> layers;

        public LayerDrawable(Drawable[] layers)
        {
            this.layers = new List<Drawable>(layers ?? new Drawable[0]);
        }

        public LayerDrawable(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            layers = new List<Drawable>();
        }

        public int NumberOfLayers
        {
            get { return layers.Count; }
        }

        public Drawable GetDrawable(int index)
        {
            return layers[index];
        }

        public override void SetAlpha(int alpha)
        {
            base.SetAlpha(alpha);
            foreach (Drawable d in layers)
            {
                d.SetAlpha(alpha);
            }
        }
    }

    public partial class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap)
        {
            // The resources argument is ignored, and the intrinsic size is the bitmap's own pixel
            // size, where Android scales it from the bitmap's density to the target density.
            Bitmap = bitmap;
        }

        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public BitmapDrawable(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Bitmap Bitmap { get; }

        public override int IntrinsicWidth
        {
            get { return Bitmap == null ? -1 : Bitmap.Width; }
        }

        public override int IntrinsicHeight
        {
            get { return Bitmap == null ? -1 : Bitmap.Height; }
        }
    }

    /// <summary>A drawable resource that is neither a shape, layer list, colour nor bitmap (vector, selector, ripple…): it keeps its resource.</summary>
    public partial class StateListDrawable : Drawable
    {
        public StateListDrawable()
        {
        }

        public StateListDrawable(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The root element of the resource file ("selector", "vector", "ripple" …).</summary>
        public string Kind { get; set; }
    }
}

namespace AndroidStandIn
{
    using Android.Graphics;
    using Android.Graphics.Drawables;

    /// <summary>Makes drawables from drawable, mipmap and colour resources, as Resources.getDrawable does.</summary>
    public static partial class Drawables
    {
        public static Drawable Load(int id)
        {
            string type = Res.TypeOf(id);
            if (type == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
            }
            Drawable drawable = Make(id, type);
            drawable.ResourceId = id;
            return drawable;
        }

        static Drawable Make(int id, string type)
        {
            if (type == "color")
            {
                return new ColorDrawable(new Color(Res.GetColor(id)));
            }
            // Android loads the real framework drawable; this stub gives an empty placeholder.
            if (Res.IsFramework(id))
            {
                return new StateListDrawable { Kind = "framework" };
            }
            string path = Res.FilePath(id);
            if (path == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Drawable " + Res.NameOf(id) + " has no file");
            }
            if (!path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                Bitmap bitmap = BitmapFactory.DecodeFile(path);
                return new BitmapDrawable(bitmap);
            }
            return FromXml(XDocument.Load(path).Root);
        }

        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        static Drawable FromXml(XElement root)
        {
            switch (root.Name.LocalName)
            {
                case "shape":
                    var shape = new GradientDrawable { Shape = (string)root.Attribute(android + "shape") ?? "rectangle" };
                    XElement solid = root.Element("solid");
                    string fill = solid == null ? null : (string)solid.Attribute(android + "color");
                    if (fill != null)
                    {
                        shape.SetColor(ColorValue(fill));
                    }
                    XElement stroke = root.Element("stroke");
                    if (stroke != null)
                    {
                        shape.SetStroke((int)Dimension((string)stroke.Attribute(android + "width")), ColorValue((string)stroke.Attribute(android + "color") ?? "#FF000000"));
                    }
                    XElement corners = root.Element("corners");
                    if (corners != null)
                    {
                        shape.CornerRadius = Dimension((string)corners.Attribute(android + "radius"));
                    }
                    XElement size = root.Element("size");
                    if (size != null)
                    {
                        shape.SetSize((int)Dimension((string)size.Attribute(android + "width")), (int)Dimension((string)size.Attribute(android + "height")));
                    }
                    return shape;
                case "layer-list":
                    var layers = new List<Drawable>();
                    foreach (XElement item in root.Elements("item"))
                    {
                        string reference = (string)item.Attribute(android + "drawable");
                        if (reference != null)
                        {
                            int layerId = Res.IdOf(reference);
                            layers.Add(layerId != 0 ? Load(layerId) : new StateListDrawable { Kind = reference });
                        }
                        else if (item.Elements().FirstOrDefault() is XElement inner)
                        {
                            layers.Add(FromXml(inner));
                        }
                    }
                    return new LayerDrawable(layers.ToArray());
                case "color":
                    return new ColorDrawable(new Color(ColorValue((string)root.Attribute(android + "color") ?? "#00000000")));
                case "bitmap":
                    string src = (string)root.Attribute(android + "src");
                    int srcId = Res.IdOf(src);
                    string file = srcId == 0 ? null : Res.FilePath(srcId);
                    // A missing or unknown src gives a drawable with no bitmap here, where Android
                    // throws because bitmap needs a valid src.
                    return new BitmapDrawable(file == null ? null : BitmapFactory.DecodeFile(file));
                default:
                    return new StateListDrawable { Kind = root.Name.LocalName };
            }
        }

        static int ColorValue(string value)
        {
            int id = Res.IdOf(value);
            return id != 0 ? Res.GetColor(id) : Res.ParseColor(value);
        }

        static float Dimension(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            string resolved = Res.Resolve(value);
            // A reference or theme attribute that is still left after Resolve counts as 0 here,
            // where Android would resolve it.
            if (resolved.StartsWith("@", StringComparison.Ordinal) || resolved.StartsWith("?", StringComparison.Ordinal))
            {
                return 0;
            }
            return Android.Content.Res.Resources.ParseDimension(resolved, Android.Content.Res.Resources.System.DisplayMetrics);
        }
    }
}
