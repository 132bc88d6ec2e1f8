// Stands in for the design library's bottom sheets: BottomSheetDialog, BottomSheetDialogFragment and BottomSheetBehavior.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.Design.Widget
{
    /// <summary>A dialog sliding up from the bottom: for the stand-in a Dialog like any other (Show registers it with the host).</summary>
    public partial class BottomSheetDialog : Dialog
    {
        public BottomSheetDialog(Context context) : base(context)
        {
        }

        public BottomSheetDialog(Context context, int theme) : base(context, theme)
        {
        }

        protected BottomSheetDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    /// <summary>A DialogFragment whose dialog is a BottomSheetDialog.</summary>
    public partial class BottomSheetDialogFragment : Android.Support.V4.App.DialogFragment
    {
        public BottomSheetDialogFragment()
        {
        }

        protected BottomSheetDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new BottomSheetDialog(Context, Theme);
        }
    }

    /// <summary>The behaviour of a bottom sheet in a CoordinatorLayout: its state (collapsed, expanded, hidden…) and peek height, told to its callback.</summary>
    public partial class BottomSheetBehavior : CoordinatorLayout.Behavior
    {
        public const int StateDragging = 1;
        public const int StateSettling = 2;
        public const int StateExpanded = 3;
        public const int StateCollapsed = 4;
        public const int StateHidden = 5;
        public const int StateHalfExpanded = 6;
        public const int PeekHeightAuto = -1;

        private int _state = StateCollapsed;
        private BottomSheetCallback _callback;

        public BottomSheetBehavior()
        {
        }

        public BottomSheetBehavior(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Only behavior_hideable is read from the layout, whereas the design library also
            // reads the peek height, skip-collapsed and other attributes there.
            if (attrs is AndroidStandIn.XmlAttributeSet xml)
            {
                string hideable = xml.Get("behavior_hideable");
                Hideable = hideable != null && AndroidStandIn.Res.Resolve(hideable) == "true";
            }
        }

        protected BottomSheetBehavior(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The view this behaviour belongs to (known once From(view) was asked for it).</summary>
        public View BottomSheet { get; private set; }

        public int PeekHeight { get; set; } = PeekHeightAuto;

        public bool Hideable { get; set; }

        public bool SkipCollapsed { get; set; }

        public int State
        {
            get => _state;
            set
            {
                if (value == StateHidden && !Hideable)
                {
                    throw new Java.Lang.IllegalArgumentException("Illegal state argument: " + value);
                }
                if (_state == value)
                {
                    return;
                }
                // The state jumps straight to the new value and the callback hears it at once,
                // without the Settling step the design library goes through while it animates. The
                // slide offset is 1 when expanded, -1 when hidden and 0 for every other state,
                // including half-expanded.
                _state = value;
                _callback?.OnStateChanged(BottomSheet, value);
                _callback?.OnSlide(BottomSheet, value == StateExpanded ? 1f : value == StateHidden ? -1f : 0f);
            }
        }

        public void SetBottomSheetCallback(BottomSheetCallback callback)
        {
            _callback = callback;
        }

        public static BottomSheetBehavior From(View view)
        {
            if (!(view?.LayoutParameters is CoordinatorLayout.LayoutParams lp))
            {
                throw new Java.Lang.IllegalArgumentException("The view is not a child of CoordinatorLayout");
            }
            if (!(lp.Behavior is BottomSheetBehavior behavior))
            {
                throw new Java.Lang.IllegalArgumentException("The view is not associated with BottomSheetBehavior");
            }
            behavior.BottomSheet = view;
            return behavior;
        }

        public abstract partial class BottomSheetCallback : Java.Lang.Object
        {
            protected BottomSheetCallback()
            {
            }

            protected BottomSheetCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public abstract void OnSlide(View bottomSheet, float slideOffset);

            public abstract void OnStateChanged(View bottomSheet, int newState);
        }
    }
}
