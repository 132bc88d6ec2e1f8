// Stands in for the view libraries the app binds: Clans' FloatingActionMenu, hdodenhof's CircleImageView, ganfra's
// MaterialSpinner, grantland's AutofitTextView, the ViewPagerIndicator's CirclePageIndicator and ShortcutBadger.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Clans.Fab
{
    [AndroidStandIn.JavaName("com.github.clans.fab.FloatingActionButton")]
    public partial class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string LabelText { get; set; }
        public int ColorNormalResId { get; private set; }
        public int ColorPressedResId { get; private set; }
        public int ColorRippleResId { get; private set; }

        public void SetColorNormalResId(int id) { ColorNormalResId = id; }
        public void SetColorPressedResId(int id) { ColorPressedResId = id; }
        public void SetColorRippleResId(int id) { ColorRippleResId = id; }
    }

    // A round button that opens a column of buttons; the buttons of the layout and those added are its children.
    [AndroidStandIn.JavaName("com.github.clans.fab.FloatingActionMenu")]
    public partial class FloatingActionMenu : FrameLayout
    {
        IOnMenuToggleListener _toggleListener;

        public FloatingActionMenu(Context context) : base(context)
        {
        }

        public FloatingActionMenu(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool IsOpened { get; private set; }
        public bool Animated { get; set; } = true;
        public bool ClosedOnTouchOutside { get; private set; }
        public int MenuButtonColorNormalResId { get; private set; }
        public bool IsMenuHidden => Visibility != ViewStates.Visible;

        /// <summary>
        /// Adds the button as a plain child with no label view made from its LabelText, where the
        /// library also adds a label beside each button.
        /// </summary>
        public void AddMenuButton(FloatingActionButton button)
        {
            AddView(button);
        }

        public void RemoveAllMenuButtons()
        {
            RemoveAllViews();
        }

        public void SetClosedOnTouchOutside(bool close)
        {
            ClosedOnTouchOutside = close;
        }

        public void SetMenuButtonColorNormalResId(int id)
        {
            MenuButtonColorNormalResId = id;
        }

        public void SetOnMenuToggleListener(IOnMenuToggleListener listener)
        {
            _toggleListener = listener;
        }

        /// <summary>
        /// The animate flag is ignored here and in Close, Toggle, ShowMenu and HideMenu: the state
        /// changes and the listener hears it at once, where the library runs an animation.
        /// </summary>
        public void Open(bool animate)
        {
            if (!IsOpened)
            {
                IsOpened = true;
                _toggleListener?.OnMenuToggle(true);
            }
        }

        public void Close(bool animate)
        {
            if (IsOpened)
            {
                IsOpened = false;
                _toggleListener?.OnMenuToggle(false);
            }
        }

        public void Toggle(bool animate)
        {
            if (IsOpened) Close(animate); else Open(animate);
        }

        public void ShowMenu(bool animate)
        {
            Visibility = ViewStates.Visible;
        }

        public void HideMenu(bool animate)
        {
            Close(animate);
            Visibility = ViewStates.Gone;
        }

        // Tapping the menu button opens or closes the menu.
        public override bool PerformClick()
        {
            Toggle(Animated);
            return base.PerformClick();
        }

        public partial interface IOnMenuToggleListener
        {
            void OnMenuToggle(bool opened);
        }
    }
}

namespace De.Hdodenhof.CircleImageView
{
    [AndroidStandIn.JavaName("de.hdodenhof.circleimageview.CircleImageView")]
    public partial class CircleImageView : ImageView
    {
        public CircleImageView(Context context) : base(context)
        {
        }

        public CircleImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace FR.Ganfra.Materialspinner
{
    // With a hint (app:ms_hint, or Hint) the spinner shows the hint at position 0 and the adapter's items from position 1,
    // as the library's HintAdapter does: SelectedItem at position p is the adapter's item p-1.
    [AndroidStandIn.JavaName("fr.ganfra.materialspinner.MaterialSpinner")]
    public partial class MaterialSpinner : Spinner
    {
        public MaterialSpinner(Context context) : base(context)
        {
        }

        public MaterialSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Hint = AttrText(attrs as AndroidStandIn.XmlAttributeSet, "ms_hint");
        }

        public string Hint { get; set; }

        public override ISpinnerAdapter Adapter
        {
            set => base.Adapter = value == null ? null : new HintAdapter(this, value);
        }

        class HintAdapter : BaseAdapter
        {
            readonly MaterialSpinner spinner;
            readonly ISpinnerAdapter items;

            public HintAdapter(MaterialSpinner spinner, ISpinnerAdapter items)
            {
                this.spinner = spinner;
                this.items = items;
            }

            int HintRows => spinner.Hint == null ? 0 : 1;

            public override int Count => items.Count + HintRows;

            public override Java.Lang.Object GetItem(int position)
            {
                return position < HintRows ? new Java.Lang.String(spinner.Hint) : items.GetItem(position - HintRows);
            }

            public override long GetItemId(int position)
            {
                return position < HintRows ? AdapterView.InvalidRowId : items.GetItemId(position - HintRows);
            }

            // the hint row: a spinner item showing the hint
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                if (position >= HintRows)
                {
                    return items.GetView(position - HintRows, convertView, parent);
                }
                var hint = (TextView)AndroidStandIn.FrameworkLayouts.Inflate(spinner.Context, Android.Resource.Layout.SimpleSpinnerItem, parent);
                hint.Text = spinner.Hint;
                return hint;
            }
        }
    }
}

namespace Grantland.Widget
{
    [AndroidStandIn.JavaName("me.grantland.widget.AutofitTextView")]
    public partial class AutofitTextView : TextView
    {
        public AutofitTextView(Context context) : base(context)
        {
        }

        public AutofitTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    // Shrinks a text view's text to fit: the size is not drawn here, so it only keeps the view it serves.
    public partial class AutofitHelper : Java.Lang.Object
    {
        AutofitHelper(TextView view)
        {
            TextView = view;
        }

        public TextView TextView { get; }

        public static AutofitHelper Create(TextView view)
        {
            return new AutofitHelper(view);
        }
    }
}

namespace Views
{
    using Android.Support.V4.View;

    // The row of dots under a pager: one per page, the current one filled.
    [AndroidStandIn.JavaName("com.viewpagerindicator.CirclePageIndicator")]
    public partial class CirclePageIndicator : View
    {
        ViewPager _pager;

        public CirclePageIndicator(Context context) : base(context)
        {
        }

        public CirclePageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int PageCount => _pager?.Adapter?.Count ?? 0;
        public int CurrentPage => _pager?.CurrentItem ?? 0;

        /// <summary>
        /// The pager is stored with no check, where the library throws IllegalStateException for a
        /// pager without an adapter; PageCount and CurrentPage read it afresh, giving 0 before any
        /// pager is set.
        /// </summary>
        public void SetViewPager(ViewPager pager)
        {
            _pager = pager;
        }
    }
}

namespace XamarinShortcutBadger
{
    // The launcher's count badge: kept per app, as the launcher would show it.
    public static partial class ShortcutBadger
    {
        public static int Count { get; private set; }

        /// <summary>
        /// Always stores the count and reports success, where the library returns false when the
        /// device's launcher has no badge support.
        /// </summary>
        public static bool ApplyCount(Context context, int count)
        {
            Count = count;
            return true;
        }

        public static bool RemoveCount(Context context)
        {
            Count = 0;
            return true;
        }
    }
}
