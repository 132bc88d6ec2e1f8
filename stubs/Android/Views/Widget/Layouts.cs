// Stands in for Android.Widget layouts: FrameLayout, LinearLayout, RelativeLayout, ScrollView, TableLayout, ViewSwitcher/TextSwitcher, Space.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    [JavaName("android.widget.FrameLayout")]
    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public bool MeasureAllChildren { get; set; }

        public Android.Graphics.Drawables.Drawable Foreground { get; set; }

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is ViewGroup.MarginLayoutParams m ? new LayoutParams(m) : new LayoutParams(p);
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(Context, attrs);
        }

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, [GeneratedEnum] GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                Gravity = GravityParser.Parse((attrs as XmlAttributeSet)?.Get("layout_gravity"), Gravity);
            }

            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    [JavaName("android.widget.LinearLayout")]
    public partial class LinearLayout : ViewGroup
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            var xml = attrs as XmlAttributeSet;
            if (xml?.Get("orientation") == "vertical")
            {
                Orientation = Orientation.Vertical;
            }
            string weightSum = xml?.Get("weightSum");
            if (!string.IsNullOrEmpty(weightSum) && float.TryParse(weightSum, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float ws))
            {
                WeightSum = ws;
            }
            Gravity = GravityParser.Parse(xml?.Get("gravity"), Gravity);
        }

        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Orientation Orientation { get; set; } = Orientation.Horizontal;

        public float WeightSum { get; set; } = -1f;

        public GravityFlags Gravity { get; set; } = GravityFlags.Start | GravityFlags.Top;

        public void SetGravity([GeneratedEnum] GravityFlags gravity)
        {
            Gravity = gravity;
        }

        public bool BaselineAligned { get; set; } = true;

        public Android.Graphics.Drawables.Drawable DividerDrawable { get; set; }

        public ShowDividers ShowDividers { get; set; }

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return Orientation == Orientation.Horizontal
                ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is ViewGroup.MarginLayoutParams m ? new LayoutParams(m) : new LayoutParams(p);
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(Context, attrs);
        }

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams p) : base(p)
            {
            }

            public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
            {
            }

            public LayoutParams(LayoutParams source) : base(source)
            {
                if (source != null)
                {
                    Weight = source.Weight;
                    Gravity = source.Gravity;
                }
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                var xml = attrs as XmlAttributeSet;
                string weight = xml?.Get("layout_weight");
                if (!string.IsNullOrEmpty(weight) && float.TryParse(weight, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float w))
                {
                    Weight = w;
                }
                Gravity = GravityParser.Parse(xml?.Get("layout_gravity"), Gravity);
            }

            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    [Flags]
    public enum ShowDividers
    {
        None = 0,
        Beginning = 1,
        Middle = 2,
        End = 4,
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignBaseline = 4,
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignBottom = 8,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
        StartOf = 16,
        EndOf = 17,
        AlignStart = 18,
        AlignEnd = 19,
        AlignParentStart = 20,
        AlignParentEnd = 21,
    }

    [JavaName("android.widget.RelativeLayout")]
    public partial class RelativeLayout : ViewGroup
    {
        public const int True = -1;

        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Gravity starts at NoGravity (0), and no constructor reads a "gravity" attribute, whereas
        /// Android's RelativeLayout starts with start|top and takes gravity from XML.
        /// </summary>
        public GravityFlags Gravity { get; set; }

        public void SetGravity([GeneratedEnum] GravityFlags gravity)
        {
            Gravity = gravity;
        }

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is ViewGroup.MarginLayoutParams m ? new LayoutParams(m) : new LayoutParams(p);
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(Context, attrs);
        }

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            readonly int[] rules = new int[22];

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
            {
            }

            public LayoutParams(LayoutParams source) : base(source)
            {
                if (source != null)
                {
                    Array.Copy(source.rules, rules, rules.Length);
                }
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                var xml = attrs as XmlAttributeSet;
                if (xml == null)
                {
                    return;
                }
                foreach (LayoutRules rule in Enum.GetValues(typeof(LayoutRules)))
                {
                    string name = "layout_" + char.ToLowerInvariant(rule.ToString()[0]) + rule.ToString().Substring(1);
                    name = name.Replace("layout_leftOf", "layout_toLeftOf").Replace("layout_rightOf", "layout_toRightOf")
                        .Replace("layout_startOf", "layout_toStartOf").Replace("layout_endOf", "layout_toEndOf");
                    string value = xml.Get(name);
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    if (value == "true")
                    {
                        rules[(int)rule] = True;
                    }
                    else if (value.StartsWith("@", StringComparison.Ordinal))
                    {
                        rules[(int)rule] = Res.IdOf(value);
                    }
                }
            }

            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public void AddRule([GeneratedEnum] LayoutRules verb)
            {
                rules[(int)verb] = True;
            }

            public void AddRule([GeneratedEnum] LayoutRules verb, int subject)
            {
                rules[(int)verb] = subject;
            }

            public void RemoveRule([GeneratedEnum] LayoutRules verb)
            {
                rules[(int)verb] = 0;
            }

            public int GetRule([GeneratedEnum] LayoutRules verb)
            {
                return rules[(int)verb];
            }

            public int[] GetRules()
            {
                return (int[])rules.Clone();
            }

            public bool AlignWithParent { get; set; }
        }
    }

    /// <summary>A vertically scrolling frame: its scroll position is kept.</summary>
    [JavaName("android.widget.ScrollView")]
    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            FillViewport = AttrBool(attrs as XmlAttributeSet, "fillViewport", false);
        }

        /// <summary>
        /// This overload skips the fillViewport attribute that the two-argument one reads, while
        /// Android's ScrollView reads it in every constructor that takes attributes.
        /// </summary>
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public bool FillViewport { get; set; }

        public bool SmoothScrollingEnabled { get; set; } = true;

        /// <summary>
        /// Jumps straight to the position with no animation, whatever SmoothScrollingEnabled holds,
        /// where Android animates the scroll; SmoothScrollBy below does the same.
        /// </summary>
        public void SmoothScrollTo(int x, int y)
        {
            ScrollTo(x, y);
        }

        public void SmoothScrollBy(int dx, int dy)
        {
            ScrollBy(dx, dy);
        }

        /// <summary>Scrolls to the top (FocusSearchDirection.Up) or the bottom (Down) of the child.</summary>
        public bool FullScroll([GeneratedEnum] FocusSearchDirection direction)
        {
            // Only scrolls and always returns true; Android's FullScroll also moves focus to the
            // topmost or bottommost focusable view in the newly visible area.
            View child = GetChildAt(0);
            if (direction == FocusSearchDirection.Up)
            {
                ScrollTo(ScrollX, 0);
            }
            else if (direction == FocusSearchDirection.Down)
            {
                ScrollTo(ScrollX, Math.Max(0, (child?.Height ?? 0) - Height));
            }
            return true;
        }

        public bool PageScroll([GeneratedEnum] FocusSearchDirection direction)
        {
            // Android scrolls by one page (the view's height), but here the call goes all the way
            // to the top or bottom, exactly as FullScroll does.
            return FullScroll(direction);
        }
    }

    [JavaName("android.widget.HorizontalScrollView")]
    public partial class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Jumps at once with no animation, unlike Android's HorizontalScrollView.
        /// </summary>
        public void SmoothScrollTo(int x, int y)
        {
            ScrollTo(x, y);
        }

        public bool FullScroll([GeneratedEnum] FocusSearchDirection direction)
        {
            View child = GetChildAt(0);
            if (direction == FocusSearchDirection.Left)
            {
                ScrollTo(0, ScrollY);
            }
            else if (direction == FocusSearchDirection.Right)
            {
                ScrollTo(Math.Max(0, (child?.Width ?? 0) - Width), ScrollY);
            }
            return true;
        }
    }

    [JavaName("android.widget.TableLayout")]
    public partial class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
        }

        protected TableLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public bool StretchAllColumns { get; set; }

        public bool ShrinkAllColumns { get; set; }

        /// <summary>
        /// The body is empty and nothing is stored, while Android marks the column so it stretches
        /// to take spare width.
        /// </summary>
        public void SetColumnStretchable(int columnIndex, bool isStretchable)
        {
        }
    }

    [JavaName("android.widget.TableRow")]
    public partial class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context)
        {
        }

        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected TableRow(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Returns the plain child at that index, while Android's TableRow maps a column index to a
        /// child through layout_span; with spanning cells the two differ, and VirtualChildCount
        /// likewise counts children here, not columns.
        /// </summary>
        public View GetVirtualChildAt(int i)
        {
            return GetChildAt(i);
        }

        public int VirtualChildCount => ChildCount;
    }

    /// <summary>Shows one of its children at a time (the displayed child is visible, the others gone).</summary>
    [JavaName("android.widget.ViewAnimator")]
    public partial class ViewAnimator : FrameLayout
    {
        int displayed;

        public ViewAnimator(Context context) : base(context)
        {
        }

        public ViewAnimator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewAnimator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Android.Views.Animations.Animation InAnimation { get; set; }

        public Android.Views.Animations.Animation OutAnimation { get; set; }

        public void SetInAnimation(Context context, int resourceID)
        {
            InAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(context, resourceID);
        }

        public void SetOutAnimation(Context context, int resourceID)
        {
            OutAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(context, resourceID);
        }

        public int DisplayedChild
        {
            get => displayed;
            set
            {
                int count = ChildCount;
                if (count == 0)
                {
                    displayed = 0;
                    return;
                }
                // Wraps by modulo: with 3 children, 4 gives 1 and -2 gives 1 here, while Android
                // sends any value past the end to 0 and any negative value to the last child (4
                // gives 0, -2 gives 2). Only visibility changes; InAnimation and OutAnimation are
                // never played.
                displayed = ((value % count) + count) % count;
                for (int i = 0; i < count; i++)
                {
                    GetChildAt(i).Visibility = i == displayed ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        public View CurrentView => GetChildAt(displayed);

        public void ShowNext()
        {
            DisplayedChild = displayed + 1;
        }

        public void ShowPrevious()
        {
            DisplayedChild = displayed - 1;
        }

        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            // Unlike Android, inserting a child at or before the displayed index does not shift
            // DisplayedChild, so afterwards CurrentView names the view now at the old index rather
            // than the one still visible.
            base.AddView(child, index, @params);
            if (ChildCount == 1)
            {
                child.Visibility = ViewStates.Visible;
            }
            else
            {
                child.Visibility = ViewStates.Gone;
            }
        }
    }

    [JavaName("android.widget.ViewSwitcher")]
    public partial class ViewSwitcher : ViewAnimator
    {
        IViewFactory factory;

        public ViewSwitcher(Context context) : base(context)
        {
        }

        public ViewSwitcher(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewSwitcher(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public interface IViewFactory : IJavaObject
        {
            View MakeView();
        }

        /// <summary>Makes the two views switched between.</summary>
        public void SetFactory(IViewFactory factory)
        {
            // There is no limit on children, so a second call adds four views, whereas Android's
            // ViewSwitcher throws when a third child is added.
            this.factory = factory;
            AddView(factory.MakeView());
            AddView(factory.MakeView());
        }

        public View NextView => GetChildAt(DisplayedChild == 0 ? 1 : 0);

        public void Reset()
        {
            for (int i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).Visibility = ViewStates.Gone;
            }
        }
    }

    /// <summary>Switches between two text views: SetText shows the next one with the new text.</summary>
    [JavaName("android.widget.TextSwitcher")]
    public partial class TextSwitcher : ViewSwitcher
    {
        public TextSwitcher(Context context) : base(context)
        {
        }

        public TextSwitcher(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected TextSwitcher(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            if (!(child is TextView))
            {
                throw new ArgumentException("TextSwitcher children must be instances of TextView");
            }
            base.AddView(child, index, @params);
        }

        public void SetText(string text)
        {
            if (NextView is TextView next)
            {
                next.Text = text;
                ShowNext();
            }
        }

        public void SetText(Java.Lang.ICharSequence text)
        {
            SetText(text?.ToString());
        }

        public void SetCurrentText(string text)
        {
            if (CurrentView is TextView current)
            {
                current.Text = text;
            }
        }

        /// <summary>The text shown now (for the device).</summary>
        public string Text => (CurrentView as TextView)?.Text;
    }

    [JavaName("android.widget.Space")]
    public sealed partial class Space : View
    {
        public Space(Context context) : base(context)
        {
        }

        public Space(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace AndroidStandIn
{
    using Android.Views;

    /// <summary>Parses gravity attribute values ("center_vertical|end").</summary>
    static partial class GravityParser
    {
        /// <summary>
        /// Tokens not listed here, such as clip_vertical, which Android's gravity attribute
        /// accepts, add nothing, and a value made only of such tokens yields NoGravity rather than
        /// the fallback.
        /// </summary>
        internal static GravityFlags Parse(string value, GravityFlags fallback)
        {
            if (string.IsNullOrEmpty(value))
            {
                return fallback;
            }
            GravityFlags result = GravityFlags.NoGravity;
            foreach (string part in value.Split('|'))
            {
                switch (part.Trim())
                {
                    case "center":
                        result |= GravityFlags.Center;
                        break;
                    case "center_vertical":
                        result |= GravityFlags.CenterVertical;
                        break;
                    case "center_horizontal":
                        result |= GravityFlags.CenterHorizontal;
                        break;
                    case "top":
                        result |= GravityFlags.Top;
                        break;
                    case "bottom":
                        result |= GravityFlags.Bottom;
                        break;
                    case "left":
                        result |= GravityFlags.Left;
                        break;
                    case "right":
                        result |= GravityFlags.Right;
                        break;
                    case "start":
                        result |= GravityFlags.Start;
                        break;
                    case "end":
                        result |= GravityFlags.End;
                        break;
                    case "fill":
                        result |= GravityFlags.Fill;
                        break;
                    case "fill_vertical":
                        result |= GravityFlags.FillVertical;
                        break;
                    case "fill_horizontal":
                        result |= GravityFlags.FillHorizontal;
                        break;
                }
            }
            return result;
        }
    }
}
