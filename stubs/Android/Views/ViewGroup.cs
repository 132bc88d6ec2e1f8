// Stands in for Android.Views.ViewGroup (Xamarin.Android): a view holding child views, and its layout params.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidStandIn;

namespace Android.Views
{
    [JavaName("android.view.ViewGroup")]
    public abstract partial class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        // ---- children ----

        public int ChildCount => children.Count;

        public View GetChildAt(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                return null;
            }
            return children[index];
        }

        public int IndexOfChild(View child)
        {
            return children.IndexOf(child);
        }

        /// <summary>The children in order (a copy), for the device.</summary>
        public IList<View> Children => children.ToArray();

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            ViewGroup.LayoutParams lp = child?.LayoutParameters;
            if (lp == null || !CheckLayoutParams(lp))
            {
                lp = lp == null ? GenerateDefaultLayoutParams() : GenerateLayoutParams(lp);
            }
            AddView(child, index, lp);
        }

        public virtual void AddView(View child, int width, int height)
        {
            LayoutParams lp = GenerateDefaultLayoutParams();
            lp.Width = width;
            lp.Height = height;
            AddView(child, -1, lp);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            AddView(child, -1, @params);
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null)
            {
                // A null child throws ArgumentNullException in this stub, while Android throws
                // IllegalArgumentException with this message.
                throw new ArgumentNullException(nameof(child), "Cannot add a null child view to a ViewGroup");
            }
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            if (@params != null && !CheckLayoutParams(@params))
            {
                @params = GenerateLayoutParams(@params);
            }
            child.SetLayoutParamsSilently(@params);
            if (index < 0 || index > children.Count)
            {
                children.Add(child);
            }
            else
            {
                children.Insert(index, child);
            }
            child.OnAttachedToParent(this);
            OnViewAdded(child);
            RequestLayout();
        }

        /// <summary>
        /// This stub adds through AddView and so calls RequestLayout, while Android's
        /// addViewInLayout adds the child without requesting a layout.
        /// </summary>
        protected virtual bool AddViewInLayout(View child, int index, LayoutParams @params)
        {
            AddView(child, index, @params);
            return true;
        }

        public virtual void OnViewAdded(View child)
        {
        }

        public virtual void OnViewRemoved(View child)
        {
        }

        public virtual void RemoveView(View view)
        {
            int index = children.IndexOf(view);
            if (index >= 0)
            {
                RemoveViewAt(index);
            }
        }

        public virtual void RemoveViewAt(int index)
        {
            View child = children[index];
            if (child.IsFocused || child.HasFocus)
            {
                child.RootView.FindFocus()?.SetFocused(false);
            }
            children.RemoveAt(index);
            child.OnDetachedFromParent();
            OnViewRemoved(child);
            RequestLayout();
        }

        public virtual void RemoveViews(int start, int count)
        {
            for (int i = start + count - 1; i >= start; i--)
            {
                RemoveViewAt(i);
            }
        }

        public virtual void RemoveAllViews()
        {
            for (int i = children.Count - 1; i >= 0; i--)
            {
                RemoveViewAt(i);
            }
        }

        /// <summary>
        /// This stub calls RemoveAllViews and so requests a layout, which Android's
        /// removeAllViewsInLayout avoids.
        /// </summary>
        public virtual void RemoveAllViewsInLayout()
        {
            RemoveAllViews();
        }

        // ---- layout params ----

        protected virtual bool CheckLayoutParams(LayoutParams p)
        {
            return p != null;
        }

        /// <summary>
        /// This stub gives MarginLayoutParams, while Android's ViewGroup gives a plain LayoutParams
        /// of WRAP_CONTENT by WRAP_CONTENT.
        /// </summary>
        protected virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        /// <summary>
        /// This stub always returns a new MarginLayoutParams copy, while Android's ViewGroup
        /// returns the given params unchanged.
        /// </summary>
        protected virtual LayoutParams GenerateLayoutParams(LayoutParams p)
        {
            if (p is MarginLayoutParams m)
            {
                return new MarginLayoutParams(m);
            }
            return new MarginLayoutParams(p);
        }

        /// <summary>The layout params of a child inflated inside this group from its XML attributes.</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            // This stub parses MarginLayoutParams, while Android's ViewGroup returns a plain
            // LayoutParams built from the attributes.
            return new MarginLayoutParams(Context, attrs);
        }

        // ---- tree walks ----

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (View child in children.ToArray())
            {
                View v = child.FindViewTraversal(id);
                if (v != null)
                {
                    return v;
                }
            }
            return null;
        }

        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            View self = base.FindViewWithTagTraversal(tag);
            if (self != null)
            {
                return self;
            }
            foreach (View child in children.ToArray())
            {
                View v = child.FindViewWithTagTraversal(tag);
                if (v != null)
                {
                    return v;
                }
            }
            return null;
        }

        internal override View FindFocus()
        {
            if (IsFocused)
            {
                return this;
            }
            foreach (View child in children.ToArray())
            {
                View v = child.FindFocus();
                if (v != null)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>As Android: the group or one of its descendants takes the focus, in the order its DescendantFocusability says.</summary>
        public override bool RequestFocus(FocusSearchDirection direction)
        {
            if (Visibility != ViewStates.Visible)
            {
                return false;
            }
            switch (DescendantFocusability)
            {
                case DescendantFocusability.BlockDescendants:
                    return base.RequestFocus(direction);
                case DescendantFocusability.AfterDescendants:
                    return RequestChildFocus(direction) || base.RequestFocus(direction);
                default:
                    return base.RequestFocus(direction) || RequestChildFocus(direction);
            }
        }

        bool RequestChildFocus(FocusSearchDirection direction)
        {
            foreach (View child in children.ToArray())
            {
                if (child.RequestFocus(direction))
                {
                    return true;
                }
            }
            return false;
        }

        public View FocusedChild
        {
            get
            {
                foreach (View child in children)
                {
                    if (child.FindFocus() != null)
                    {
                        return child;
                    }
                }
                return null;
            }
        }

        internal override void DispatchGlobalLayout()
        {
            base.DispatchGlobalLayout();
            foreach (View child in children.ToArray())
            {
                child.DispatchGlobalLayout();
            }
        }

        bool disallowIntercept;

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            this.disallowIntercept = disallowIntercept;
            (Parent as ViewGroup)?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public virtual DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;

        public virtual bool ClipChildren { get; set; } = true;

        public virtual bool ClipToPadding { get; set; } = true;

        // ---- layout params classes ----

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
            {
                if (source != null)
                {
                    Width = source.Width;
                    Height = source.Height;
                }
            }

            public LayoutParams(Context c, IAttributeSet attrs)
            {
                var xml = attrs as XmlAttributeSet;
                // A missing layout_width or layout_height becomes WrapContent in this stub, while
                // Android throws because both attributes are required.
                int w = LayoutSize(xml?.Get("layout_width"));
                int h = LayoutSize(xml?.Get("layout_height"));
                Width = w == int.MinValue ? WrapContent : w;
                Height = h == int.MinValue ? WrapContent : h;
            }

            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public MarginLayoutParams(MarginLayoutParams source) : base(source)
            {
                if (source != null)
                {
                    LeftMargin = source.LeftMargin;
                    TopMargin = source.TopMargin;
                    RightMargin = source.RightMargin;
                    BottomMargin = source.BottomMargin;
                }
            }

            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                var xml = attrs as XmlAttributeSet;
                // Here a side-specific margin such as layout_marginTop overrides layout_margin,
                // while in Android a layout_margin that is set applies to all four sides and the
                // side-specific ones are ignored.
                int all = Dimension(xml, "layout_margin", 0);
                LeftMargin = Dimension(xml, "layout_marginLeft", Dimension(xml, "layout_marginStart", all));
                RightMargin = Dimension(xml, "layout_marginRight", Dimension(xml, "layout_marginEnd", all));
                TopMargin = Dimension(xml, "layout_marginTop", all);
                BottomMargin = Dimension(xml, "layout_marginBottom", all);
            }

            protected MarginLayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            static int Dimension(XmlAttributeSet xml, string name, int fallback)
            {
                int v = LayoutSize(xml?.Get(name));
                return v == int.MinValue ? fallback : v;
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            /// <summary>
            /// Start and end simply alias left and right here, with no layout-direction resolution
            /// as Android does for right-to-left layouts.
            /// </summary>
            public int MarginStart
            {
                get => LeftMargin;
                set => LeftMargin = value;
            }

            public int MarginEnd
            {
                get => RightMargin;
                set => RightMargin = value;
            }

            public virtual void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public enum DescendantFocusability
    {
        BeforeDescendants = 131072,
        AfterDescendants = 262144,
        BlockDescendants = 393216,
    }
}
