/*
 * View helpers: temporary disabling, margins and padding from dp-valued Margin models, image
 * loading, and decimal input for EditTexts. The decimal watcher allows a single separator, comma
 * or dot. TryGetDoubleValue then reads either one as a decimal point.
 */
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.ViewModelItems;
using static Android.Text.SpanTypes;
using static Android.Util.ComplexUnitType;
using static SelmeTia.ViewModels.SelmeTiaTextStyle.StyleType;
using static SelmeTia.ViewModels.SelmeTiaTextStyle.TextAlignment;
using View = Android.Views.View;

namespace SelmeTia.Droid.Components.Generic.Abstracts
{
    public static class SelmeTiaViewExtensions
    {
        public static void DisableTemporarily(this View view, Handler handler, int seconds = 3)
        {
            view.Enabled = false;
            // Re-enabled after seconds × 1000 ms (3000 ms by default), but only if the view is
            // still attached to a window.
            handler.PostDelayed(() =>
            {
                if (ViewCompat.IsAttachedToWindow(view))
                {
                    view.Enabled = true;
                }
            }, seconds * 1000);
        }

        public static void SetMargins(this View v, ViewModels.ViewModelItems.Margin margin)
        {
            var context = v.Context;
            // Margin values are in dp and are converted to pixels side by side.
            SetMargins(v,
                ToPx(margin.Left, context),
                ToPx(margin.Top, context),
                ToPx(margin.Right, context),
                ToPx(margin.Bottom, context));
        }

        public static void SetPadding(this View v, ViewModels.ViewModelItems.Margin margin)
        {
            var context = v.Context;
            v.SetPadding(
                ToPx(margin.Left, context),
                ToPx(margin.Top, context),
                ToPx(margin.Right, context),
                ToPx(margin.Bottom, context));
        }

        public static void SetMargins(this View v, int left, int top, int right, int bottom)
        {
            // Views whose layout parameters do not support margins are left unchanged.
            if (!(v.LayoutParameters is ViewGroup.MarginLayoutParams layoutParams)) return;
            layoutParams.SetMargins(left, top, right, bottom);
            v.RequestLayout();
        }

        public static int ToPx(this int dp, Context context)
        {
            return BitmapHelpers.dpToPx(context, dp);
        }

        public static void LoadOrShowLocal(this ImageView imageView, string resource)
        {
            ImageHelper.LoadOrShowLocal(resource, imageView);
        }

        public static void AddDecimalTextWatcher(this EditText editText)
        {
            editText.AfterTextChanged += CheckDecimalInputVariable;
        }

        public static bool TryGetDoubleValue(this EditText editText, out double value)
        {
            // Blank input counts as a successful parse of zero.
            if (editText.Text.IsNullOrWhiteSpace())
            {
                value = 0.0;
                return true;
            }

            // A comma is turned into a dot before the invariant parse, so "2,5" gives 2.5.
            return double.TryParse(editText.Text.Replace(",", "."), NumberStyles.Any,
                CultureInfo.InvariantCulture, out value);
        }

        private static void CheckDecimalInputVariable(object sender, AfterTextChangedEventArgs e)
        {
            if (!(sender is EditText editText)) return;

            // Once a separator is present, only digits may be typed, so a second separator cannot
            // be entered. Deleting the separator allows ",." again.
            if (e.Editable.ToString().Contains(".") || e.Editable.ToString().Contains(","))
            {
                editText.KeyListener = DigitsKeyListener.GetInstance("0123456789");
            }
            else
            {
                editText.KeyListener = DigitsKeyListener.GetInstance("0123456789,.");
            }
        }
    }
}
