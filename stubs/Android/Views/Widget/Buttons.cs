// Stands in for Android.Widget buttons (Button, CompoundButton, CheckBox, RadioButton, Switch, ToggleButton, RadioGroup) and images (ImageView, ImageButton).
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    [JavaName("android.widget.Button")]
    public partial class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal override void OnStandInInit()
        {
            base.OnStandInInit();
            Clickable = true;
            Focusable = true;
        }
    }

    /// <summary>A two-state button: Checked, CheckedChange, Toggle (a click toggles it).</summary>
    [JavaName("android.widget.CompoundButton")]
    public abstract partial class CompoundButton : Button, ICheckable
    {
        bool isChecked;
        bool broadcasting;
        IOnCheckedChangeListener checkedChangeListener;
        EventHandler<CheckedChangeEventArgs> checkedChangeHandlers;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            isChecked = AttrBool(attrs as XmlAttributeSet, "checked", false);
        }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public interface IOnCheckedChangeListener : IJavaObject
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; private set; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange
        {
            add
            {
                checkedChangeListener = null;
                checkedChangeHandlers += value;
            }
            remove
            {
                checkedChangeHandlers -= value;
            }
        }

        public virtual void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
        {
            checkedChangeHandlers = null;
            checkedChangeListener = listener;
        }

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                RefreshDrawableState();
                if (broadcasting)
                {
                    return;
                }
                broadcasting = true;
                try
                {
                    if (checkedChangeListener != null)
                    {
                        checkedChangeListener.OnCheckedChanged(this, isChecked);
                    }
                    else
                    {
                        checkedChangeHandlers?.Invoke(this, new CheckedChangeEventArgs(isChecked));
                    }
                    OnStandInCheckedChanged();
                }
                finally
                {
                    broadcasting = false;
                }
            }
        }

        internal virtual void OnStandInCheckedChanged()
        {
        }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        /// <summary>A tap: toggles the state, then calls the click listener (as Android's performClick).</summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            // Always reports the click as handled, unlike Android's CompoundButton.performClick,
            // which returns whether a click listener was called.
            return true;
        }

        public Drawable ButtonDrawable { get; private set; }

        public virtual void SetButtonDrawable(Drawable drawable)
        {
            ButtonDrawable = drawable;
        }

        public virtual void SetButtonDrawable(int resId)
        {
            ButtonDrawable = StandInDrawables.FromResource(Context, resId);
        }

    }

    public partial interface ICheckable : IJavaObject
    {
        bool Checked { get; set; }

        void Toggle();
    }

    [JavaName("android.widget.CheckBox")]
    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    /// <summary>A radio button: a tap checks it (never unchecks); inside a RadioGroup the others are unchecked.</summary>
    [JavaName("android.widget.RadioButton")]
    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void Toggle()
        {
            if (!Checked)
            {
                base.Toggle();
            }
        }

        internal override void OnStandInCheckedChanged()
        {
            (Parent as RadioGroup)?.OnChildChecked(this);
        }
    }

    [JavaName("android.widget.Switch")]
    public partial class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            TextOn = AttrText(attrs as XmlAttributeSet, "textOn");
            TextOff = AttrText(attrs as XmlAttributeSet, "textOff");
        }

        /// <summary>
        /// This constructor does not read textOn or textOff from the attributes, unlike the
        /// two-argument one here and unlike Android, which reads them in every constructor.
        /// </summary>
        public Switch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected Switch(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string TextOn { get; set; }

        public string TextOff { get; set; }

        public bool ShowText { get; set; }
    }

    [JavaName("android.widget.ToggleButton")]
    public partial class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context)
        {
        }

        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            TextOn = AttrText(attrs as XmlAttributeSet, "textOn");
            TextOff = AttrText(attrs as XmlAttributeSet, "textOff");
        }

        protected ToggleButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Checking or unchecking the button leaves its Text unchanged, unlike Android's
        /// ToggleButton, which shows TextOn or TextOff to match the state.
        /// </summary>
        public string TextOn { get; set; }

        public string TextOff { get; set; }
    }

    /// <summary>A group of radio buttons: one checked at a time, CheckedChange with its id.</summary>
    [JavaName("android.widget.RadioGroup")]
    public partial class RadioGroup : LinearLayout
    {
        int checkedId = View.NoId;
        bool protect;
        IOnCheckedChangeListener checkedChangeListener;
        EventHandler<CheckedChangeEventArgs> checkedChangeHandlers;

        public RadioGroup(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Sets no orientation of its own here and keeps whatever LinearLayout reads from the
            // attributes, unlike Android's RadioGroup, which defaults to vertical when the
            // attribute is absent.
            string initial = (attrs as XmlAttributeSet)?.Get("checkedButton");
            if (!string.IsNullOrEmpty(initial))
            {
                checkedId = Res.IdOf(initial);
            }
        }

        protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public interface IOnCheckedChangeListener : IJavaObject
        {
            void OnCheckedChanged(RadioGroup group, int checkedId);
        }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; private set; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange
        {
            add
            {
                checkedChangeListener = null;
                checkedChangeHandlers += value;
            }
            remove
            {
                checkedChangeHandlers -= value;
            }
        }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
        {
            checkedChangeHandlers = null;
            checkedChangeListener = listener;
        }

        public int CheckedRadioButtonId => checkedId;

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);
            if (child is RadioButton button)
            {
                if (button.Id == View.NoId)
                {
                    button.Id = View.GenerateViewId();
                }
                if (button.Checked)
                {
                    protect = true;
                    if (checkedId != View.NoId && checkedId != button.Id)
                    {
                        SetCheckedStateForView(checkedId, false);
                    }
                    protect = false;
                    SetCheckedId(button.Id);
                }
                else if (checkedId == button.Id)
                {
                    // The group's listener is not told about this initially checked id, unlike
                    // Android, whose RadioGroup reports it through setCheckedId when inflation
                    // finishes.
                    protect = true;
                    button.Checked = true;
                    protect = false;
                }
            }
        }

        internal void OnChildChecked(RadioButton button)
        {
            if (protect)
            {
                return;
            }
            if (!button.Checked)
            {
                if (checkedId == button.Id)
                {
                    SetCheckedId(View.NoId);
                }
                return;
            }
            protect = true;
            if (checkedId != View.NoId && checkedId != button.Id)
            {
                SetCheckedStateForView(checkedId, false);
            }
            protect = false;
            SetCheckedId(button.Id);
        }

        /// <summary>Checks the radio button with this id (View.NoId or -1 clears).</summary>
        public void Check(int id)
        {
            if (id != View.NoId && id == checkedId)
            {
                return;
            }
            protect = true;
            if (checkedId != View.NoId)
            {
                SetCheckedStateForView(checkedId, false);
            }
            if (id != View.NoId)
            {
                SetCheckedStateForView(id, true);
            }
            protect = false;
            SetCheckedId(id);
        }

        public void ClearCheck()
        {
            Check(View.NoId);
        }

        void SetCheckedStateForView(int viewId, bool isChecked)
        {
            if (FindViewById(viewId) is RadioButton button)
            {
                button.Checked = isChecked;
            }
        }

        void SetCheckedId(int id)
        {
            checkedId = id;
            if (checkedChangeListener != null)
            {
                checkedChangeListener.OnCheckedChanged(this, id);
            }
            else
            {
                checkedChangeHandlers?.Invoke(this, new CheckedChangeEventArgs(id));
            }
        }
    }

    /// <summary>An image: keeps its resource id, bitmap or drawable.</summary>
    [JavaName("android.widget.ImageView")]
    public partial class ImageView : View
    {
        Drawable drawable;

        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            string src = (attrs as XmlAttributeSet)?.Get("src") ?? (attrs as XmlAttributeSet)?.Get("srcCompat");
            if (!string.IsNullOrEmpty(src))
            {
                int id = Res.IdOf(src);
                if (id != 0)
                {
                    ImageResourceId = id;
                }
            }
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The drawable resource shown (0 if the image came from a bitmap or drawable).</summary>
        public int ImageResourceId { get; private set; }

        /// <summary>The bitmap shown through SetImageBitmap (null otherwise).</summary>
        public Bitmap ImageBitmap { get; private set; }

        public Drawable Drawable
        {
            get
            {
                if (drawable == null && ImageResourceId != 0)
                {
                    drawable = StandInDrawables.FromResource(Context, ImageResourceId);
                }
                return drawable;
            }
        }

        public virtual void SetImageResource(int resId)
        {
            ImageResourceId = resId;
            ImageBitmap = null;
            drawable = null;
        }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            ImageResourceId = 0;
            ImageBitmap = bm;
            drawable = bm == null ? null : new BitmapDrawable(Context?.Resources, bm);
        }

        public virtual void SetImageDrawable(Drawable drawable)
        {
            ImageResourceId = drawable?.ResourceId ?? 0;
            ImageBitmap = null;
            this.drawable = drawable;
        }

        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(ColorFilter cf)
        {
            ColorFilter = cf;
        }

        public void SetColorFilter(Color color)
        {
            ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcAtop);
        }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            ColorFilter = new PorterDuffColorFilter(color, mode);
        }

        public void ClearColorFilter()
        {
            ColorFilter = null;
        }

        public ScaleType GetScaleType()
        {
            return scaleType;
        }

        ScaleType scaleType = ScaleType.FitCenter;

        public virtual void SetScaleType(ScaleType scaleType)
        {
            this.scaleType = scaleType;
        }

        public bool AdjustViewBounds { get; set; }

        public int ImageAlpha { get; set; } = 255;

        public void SetImageAlpha(int alpha)
        {
            ImageAlpha = alpha;
        }

        public sealed partial class ScaleType : Java.Lang.Object
        {
            readonly string name;

            ScaleType(string name)
            {
                this.name = name;
            }

            public static ScaleType Center { get; } = new ScaleType("CENTER");

            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");

            public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");

            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");

            public static ScaleType FitEnd { get; } = new ScaleType("FIT_END");

            public static ScaleType FitStart { get; } = new ScaleType("FIT_START");

            public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");

            public static ScaleType Matrix { get; } = new ScaleType("MATRIX");

            public override string ToString()
            {
                return name;
            }
        }
    }

    [JavaName("android.widget.ImageButton")]
    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal override void OnStandInInit()
        {
            base.OnStandInInit();
            Clickable = true;
            Focusable = true;
        }
    }
}
