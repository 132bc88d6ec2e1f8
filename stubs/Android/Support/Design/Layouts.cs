// Stands in for the design library's layouts: CoordinatorLayout (+LayoutParams, Behavior), AppBarLayout, CollapsingToolbarLayout, TextInputLayout.
using System;
using System.Reflection;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    [AndroidStandIn.JavaName("android.support.design.widget.CoordinatorLayout")]
    [AndroidStandIn.JavaName("android.support.v4.widget.CoordinatorLayout")]
    public partial class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }

        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// defStyleAttr is dropped here, where the library passes it on to apply the style.
        /// </summary>
        public CoordinatorLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected CoordinatorLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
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
            if (p is LayoutParams lp)
            {
                return new LayoutParams(lp);
            }
            if (p is ViewGroup.MarginLayoutParams m)
            {
                return new LayoutParams(m);
            }
            return new LayoutParams(p);
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(Context, attrs);
        }

        // "android.support.design.widget.BottomSheetBehavior", "...AppBarLayout$ScrollingViewBehavior", ".MyBehavior" → the stand-in's or the app's class.
        internal static Behavior MakeBehavior(Context context, IAttributeSet attrs, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // Only a leading dot gets the app's package; a name with no dot at all is looked up as
            // is, where the library prefixes it with CoordinatorLayout's own package.
            if (name.StartsWith("."))
            {
                name = AndroidStandIn.Host.PackageName + name;
            }
            var parts = name.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length > 0)
                {
                    parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1);
                }
            }
            string csharp = string.Join(".", parts).Replace('$', '+');
            Type type = typeof(CoordinatorLayout).Assembly.GetType(csharp);
            if (type == null && AndroidStandIn.Host.AppAssembly != null)
            {
                type = AndroidStandIn.Host.AppAssembly.GetType(csharp) ?? AndroidStandIn.Host.AppAssembly.GetType(name.Replace('$', '+'));
            }
            // An unknown, abstract or non-Behavior class gives null here, where the library throws
            // a RuntimeException.
            if (type == null || !typeof(Behavior).IsAssignableFrom(type) || type.IsAbstract)
            {
                return null;
            }
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            var ctor = type.GetConstructor(flags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            if (ctor != null)
            {
                return (Behavior)ctor.Invoke(new object[] { context, attrs });
            }
            // Falling back to a parameterless constructor goes beyond the library, which needs the
            // (Context, AttributeSet) one.
            ctor = type.GetConstructor(flags, null, Type.EmptyTypes, null);
            return ctor == null ? null : (Behavior)ctor.Invoke(null);
        }

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            Behavior behavior;

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(LayoutParams source) : base((ViewGroup.MarginLayoutParams)source)
            {
                behavior = source.behavior;
                Gravity = source.Gravity;
                AnchorId = source.AnchorId;
            }

            public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                // Only layout_behavior and layout_anchor are read from XML; layout_gravity,
                // layout_anchorGravity and the inset edges keep their defaults, though the library
                // reads them too.
                if (attrs is AndroidStandIn.XmlAttributeSet xml)
                {
                    var b = xml.Get("layout_behavior");
                    if (!string.IsNullOrEmpty(b))
                    {
                        behavior = MakeBehavior(c, attrs, AndroidStandIn.Res.Resolve(b));
                    }
                    var anchor = xml.Get("layout_anchor");
                    if (!string.IsNullOrEmpty(anchor))
                    {
                        AnchorId = AndroidStandIn.Res.IdOf(anchor);
                    }
                }
            }

            public Behavior Behavior
            {
                get => behavior;
                set
                {
                    if (behavior == value)
                    {
                        return;
                    }
                    behavior?.OnDetachedFromLayoutParams();
                    behavior = value;
                    behavior?.OnAttachedToLayoutParams(this);
                }
            }

            public int Gravity { get; set; }

            public int AnchorGravity { get; set; }

            public int AnchorId { get; set; } = Android.Views.View.NoId;

            public int InsetEdge { get; set; }

            public int DodgeInsetEdges { get; set; }
        }

        public abstract partial class Behavior : Java.Lang.Object
        {
            protected Behavior()
            {
            }

            protected Behavior(Context context, IAttributeSet attrs)
            {
            }

            protected Behavior(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual void OnAttachedToLayoutParams(LayoutParams @params)
            {
            }

            public virtual void OnDetachedFromLayoutParams()
            {
            }
        }
    }

    [AndroidStandIn.JavaName("android.support.design.widget.AppBarLayout")]
    public partial class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context)
        {
        }

        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AppBarLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public bool Expanded { get; private set; } = true;

        public void SetExpanded(bool expanded)
        {
            SetExpanded(expanded, true);
        }

        public void SetExpanded(bool expanded, bool animate)
        {
            // The animate flag is ignored: listeners hear the final offset, 0 or minus the scroll
            // range, at once, where the library animates through the offsets between.
            if (Expanded == expanded)
            {
                return;
            }
            Expanded = expanded;
            int offset = expanded ? 0 : -TotalScrollRange;
            foreach (var l in offsetListeners.ToArray())
            {
                l.OnOffsetChanged(this, offset);
            }
        }

        /// <summary>
        /// The whole height counts as scroll range, where the library sums only the children that
        /// have scroll flags set.
        /// </summary>
        public int TotalScrollRange => Height;

        readonly System.Collections.Generic.List<IOnOffsetChangedListener> offsetListeners = new System.Collections.Generic.List<IOnOffsetChangedListener>();

        public void AddOnOffsetChangedListener(IOnOffsetChangedListener listener)
        {
            if (listener != null)
            {
                offsetListeners.Add(listener);
            }
        }

        public void RemoveOnOffsetChangedListener(IOnOffsetChangedListener listener)
        {
            offsetListeners.Remove(listener);
        }

        public float TargetElevation { get; set; }

        public partial interface IOnOffsetChangedListener : IJavaObject
        {
            void OnOffsetChanged(AppBarLayout appBarLayout, int verticalOffset);
        }

        public partial class ScrollingViewBehavior : CoordinatorLayout.Behavior
        {
            public ScrollingViewBehavior()
            {
            }

            public ScrollingViewBehavior(Context context, IAttributeSet attrs) : base(context, attrs)
            {
            }
        }
    }

    [AndroidStandIn.JavaName("android.support.design.widget.CollapsingToolbarLayout")]
    public partial class CollapsingToolbarLayout : FrameLayout
    {
        public CollapsingToolbarLayout(Context context) : base(context)
        {
        }

        public CollapsingToolbarLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is AndroidStandIn.XmlAttributeSet xml)
            {
                var t = xml.Get("title");
                if (!string.IsNullOrEmpty(t))
                {
                    Title = AndroidStandIn.Res.Resolve(t);
                }
            }
        }

        protected CollapsingToolbarLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Title { get; set; }

        public bool TitleEnabled { get; set; } = true;

        /// <summary>
        /// This and the two colour setters below do nothing, where the library applies the colours
        /// to the scrim and the title.
        /// </summary>
        public void SetContentScrimColor(int color)
        {
        }

        public void SetExpandedTitleColor(int color)
        {
        }

        public void SetCollapsedTitleTextColor(int color)
        {
        }
    }

    [AndroidStandIn.JavaName("android.support.design.widget.TextInputLayout")]
    public partial class TextInputLayout : LinearLayout
    {
        string hint;
        string error;
        bool errorEnabled;
        EditText editText;

        public TextInputLayout(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
            if (attrs is AndroidStandIn.XmlAttributeSet xml)
            {
                var h = xml.Get("hint");
                if (!string.IsNullOrEmpty(h))
                {
                    hint = AndroidStandIn.Res.Resolve(h);
                }
                errorEnabled = xml.Get("errorEnabled") == "true";
                PasswordVisibilityToggleEnabled = xml.Get("passwordToggleEnabled") == "true";
                HintEnabled = xml.Get("hintEnabled") != "false";
                CounterEnabled = xml.Get("counterEnabled") == "true";
            }
        }

        protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        // The EditText child of the layout becomes the field; its hint moves up to the layout, as the design library does.
        public override void AddView(Android.Views.View child, int index, ViewGroup.LayoutParams @params)
        {
            // A second EditText becomes a plain child here, where the library throws
            // IllegalArgumentException; the hint also moves up with HintEnabled false, a case the
            // library leaves alone.
            base.AddView(child, index, @params);
            if (editText == null && child is EditText et)
            {
                editText = et;
                if (string.IsNullOrEmpty(hint) && !string.IsNullOrEmpty(et.Hint))
                {
                    hint = et.Hint;
                    et.Hint = null;
                }
            }
        }

        public override void OnViewRemoved(Android.Views.View child)
        {
            base.OnViewRemoved(child);
            if (child == editText)
            {
                editText = null;
            }
        }

        public EditText EditText => editText;

        public string Hint
        {
            get => hint;
            set => hint = value;
        }

        public Java.Lang.ICharSequence HintFormatted
        {
            get => hint == null ? null : new Java.Lang.String(hint);
            set => hint = value?.ToString();
        }

        public bool HintEnabled { get; set; } = true;

        public bool HintAnimationEnabled { get; set; } = true;

        public bool ErrorEnabled
        {
            get => errorEnabled;
            set
            {
                errorEnabled = value;
                if (!value)
                {
                    error = null;
                }
            }
        }

        // Setting an error turns the error line on; null or empty clears it (the line stays enabled).
        public string Error
        {
            get => errorEnabled ? error : null;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    error = null;
                    return;
                }
                errorEnabled = true;
                error = value;
            }
        }

        public Java.Lang.ICharSequence ErrorFormatted
        {
            get => Error == null ? null : new Java.Lang.String(Error);
            set => Error = value?.ToString();
        }

        public bool PasswordVisibilityToggleEnabled { get; set; }

        public bool CounterEnabled { get; set; }

        public int CounterMaxLength { get; set; } = -1;

        public void SetErrorTextAppearance(int resId)
        {
        }

        public void SetHintTextAppearance(int resId)
        {
        }
    }
}
