/*
 * Maps the shared text style model onto Android TextViews. SetStyle applies weight, size, colour
 * and alignment in turn, optionally autofit, and a bullet span last. A null style leaves the view
 * unchanged. The file also converts model colours and formats times according to the device's
 * 24-hour setting.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using Grantland.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels;
using static Android.Graphics.Typeface;
using static Android.Text.SpanTypes;
using static Android.Util.ComplexUnitType;
using static SelmeTia.ViewModels.SelmeTiaTextStyle.FontWeight;
using static SelmeTia.ViewModels.SelmeTiaTextStyle.StyleType;
using static SelmeTia.ViewModels.SelmeTiaTextStyle.TextAlignment;

namespace SelmeTia.Droid.Components.Generic.Abstracts
{
    public static class SelmeTiaStyleExtensions
    {
        public static void SetStyle(this TextView txtView, SelmeTiaTextStyle style)
        {
            if (style == null) return;

            SetFontWeight(txtView, style);
            SetTextSize(txtView, style);
            SetTextColor(txtView, style);
            SetTextAlignment(txtView, style);
            if (style.AutoFit)
            {
                // Autofit is attached to the view; the returned helper is not kept.
                AutofitHelper
                    .Create(txtView);
            }
            // Runs last because it wraps the view's current text. Text set after SetStyle replaces
            // the spanned text and drops the bullet.
            SetBulletPoint(txtView, style);
        }

        public static void SetFontWeight(this TextView txtView, SelmeTiaTextStyle style)
        {
            // Demi_Bold and unmatched weights both give regular sans-serif. Bold uses the bold
            // style, and Medium and Light switch the font family. The 0 passed to Create is the
            // normal style.
            switch (style.Weight)
            {
                case Demi_Bold:
                    txtView.SetTypeface(Create("sans-serif", 0), TypefaceStyle.Normal);
                    break;

                case Bold:
                    txtView.SetTypeface(Create("sans-serif", 0), TypefaceStyle.Bold);
                    break;

                case Medium:
                    txtView.SetTypeface(Create("sans-serif-medium", 0), TypefaceStyle.Normal);
                    break;

                case Light:
                    txtView.SetTypeface(Create("sans-serif-light", 0), TypefaceStyle.Normal);
                    break;

                default:
                    txtView.SetTypeface(Create("sans-serif", 0), TypefaceStyle.Normal);
                    break;
            }
        }

        public static void SetTextSize(this TextView textView, SelmeTiaTextStyle style)
        {
            // Sizes are given in dp, not sp, so they do not follow the user's font scale. For
            // example, Headline gives 20 dp. H3 and unmatched types give 16 dp, and the default
            // label placed before Sublabel does not affect Sublabel's 12 dp.
            switch (style.Type)
            {
                case H1:
                    textView.SetTextSize(Dip, 55);
                    break;
                case Quote:
                    textView.SetTextSize(Dip, 30);
                    break;
                case Headline:
                    textView.SetTextSize(Dip, 20);
                    break;
                case Subhead:
                    textView.SetTextSize(Dip, 18);
                    break;
                case H3:
                default:
                    textView.SetTextSize(Dip, 16);
                    break;
                case Sublabel:
                    textView.SetTextSize(Dip, 12);
                    break;
            }
        }

        public static void SetTextAlignment(this TextView textView, SelmeTiaTextStyle style)
        {
            // Left and Right map to Start and End, so they mirror in right-to-left layouts.
            switch (style.Alignment)
            {
                case Left:
                    textView.Gravity = global::Android.Views.GravityFlags.Start;
                    break;
                case Center:
                    textView.Gravity = global::Android.Views.GravityFlags.Center;
                    break;
                case Right:
                    textView.Gravity = global::Android.Views.GravityFlags.End;
                    break;
                default:
                    textView.Gravity = global::Android.Views.GravityFlags.Start;
                    break;
            }
        }

        public static global::Android.Graphics.Color ToColor(this SelmeTiaColor color)
        {
            // ParseColor accepts forms such as "#RRGGBB" or "#AARRGGBB" and throws for any other
            // string, so ToHex must produce one of them.
            return Android.Graphics.Color.ParseColor(color.ToHex());
        }

        public static void SetTextColor(this TextView textView, SelmeTiaTextStyle style)
        {
            textView.SetTextColor(Android.Graphics.Color.ParseColor(style.Color.ToHex()));
        }

        public static void SetBulletPoint(this TextView txtView, SelmeTiaTextStyle style)
        {
            // Without a bullet the text is left untouched.
            if(!style.HasBulletPoint) return;
            var text = txtView.Text;
            var spannableString = new SpannableString(text);
            // A bullet with a 40 px gap in the primary colour. The span runs from 0 to Length - 1;
            // for "Take pill" (9 characters) that is 0 to 8.
            spannableString.SetSpan(new BulletSpan(40, ResourceHelper.GetInstance.GetColor(txtView.Context, Resource.Color.colorPrimary)), 0,
                text.Length - 1, SpanTypes.InclusiveExclusive);
            txtView.TextFormatted = spannableString;
        }

        public static string ToContextBasedShortTimeString(this DateTime dateTime, Context context)
        {
            // 14:05 becomes "14:05" on a 24-hour device and "2:05 PM" otherwise, with the AM/PM
            // designator taken from the current culture.
            var format = Android.Text.Format.DateFormat.Is24HourFormat(context) ? "HH:mm" : "h:mm tt";
            return dateTime.ToString(format);
        }
    }
}
