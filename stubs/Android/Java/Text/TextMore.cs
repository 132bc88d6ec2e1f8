// Stands in for Android.Text.Format.DateFormat, Android.Text.Method (key listeners, movement methods) and Android.Text.Util, plus the stand-in's helper that runs input filters as a TextView does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Text;
using Java.Lang;

namespace Android.Text.Format
{
    public partial class DateFormat : Java.Lang.Object
    {
        /// <summary>The device's clock setting: a Dutch phone shows 24-hour time.</summary>
        public static bool Is24HourFormat(Android.Content.Context context)
        {
            // A fixed true, so the 12-hour pattern in GetTimeFormat is never chosen; Android
            // answers from the device's 12/24-hour setting and locale.
            return true;
        }

        public static Java.Text.DateFormat GetTimeFormat(Android.Content.Context context)
        {
            return new Java.Text.DateFormat(Is24HourFormat(context) ? "HH:mm" : "h:mm tt");
        }

        public static Java.Text.DateFormat GetDateFormat(Android.Content.Context context)
        {
            // One fixed day-month-year pattern whatever the context, where Android builds the date
            // format from the user's locale and settings.
            return new Java.Text.DateFormat("d-M-yyyy");
        }
    }
}

namespace Android.Text.Method
{
    public partial interface IKeyListener : IJavaObject
    {
        InputTypes InputType { get; }

        bool OnKeyDown(Android.Views.View view, IEditable text, [GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e);
    }

    public partial interface IMovementMethod : IJavaObject
    {
    }

    /// <summary>Android's DigitsKeyListener: accepts digits, and a sign and decimal point where allowed.</summary>
    public partial class DigitsKeyListener : Java.Lang.Object, IKeyListener, IInputFilter
    {
        readonly bool sign;
        readonly bool @decimal;
        readonly string accepted;

        public DigitsKeyListener() : this(false, false)
        {
        }

        public DigitsKeyListener(bool sign, bool @decimal)
        {
            this.sign = sign;
            this.@decimal = @decimal;
            accepted = "0123456789" + (sign ? "-+" : string.Empty) + (@decimal ? "." : string.Empty);
        }

        DigitsKeyListener(string accepted)
        {
            this.accepted = accepted;
        }

        public static DigitsKeyListener GetInstance(bool sign, bool @decimal)
        {
            return new DigitsKeyListener(sign, @decimal);
        }

        public static DigitsKeyListener GetInstance(string accepted)
        {
            return new DigitsKeyListener(accepted);
        }

        public virtual InputTypes InputType
        {
            get
            {
                InputTypes type = InputTypes.ClassNumber;
                if (sign)
                {
                    type |= InputTypes.NumberFlagSigned;
                }
                if (@decimal)
                {
                    type |= InputTypes.NumberFlagDecimal;
                }
                return type;
            }
        }

        /// <summary>A key typed into the view: an accepted character is put in place of the selection (the end here).</summary>
        public virtual bool OnKeyDown(Android.Views.View view, IEditable content, [GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            // Does nothing and reports the key as unhandled, so only FilterFormatted limits the
            // characters; Android's listener inserts an accepted character in place of the
            // selection and returns true.
            return false;
        }

        static bool IsSign(char c)
        {
            return c == '-' || c == '+';
        }

        public virtual ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            // NumberKeyListener: drop the characters that are not accepted.
            ICharSequence output = null;
            string src = source.ToString();
            for (int i = start; i < end; i++)
            {
                if (accepted.IndexOf(src[i]) < 0)
                {
                    string kept = new string(src.Substring(start, end - start).Where(c => accepted.IndexOf(c) >= 0).ToArray());
                    output = new SpannableStringBuilder(kept);
                    break;
                }
            }
            if (!sign && !@decimal)
            {
                return output;
            }
            if (output != null)
            {
                source = output;
                start = 0;
                end = output.Length();
            }
            int signIndex = -1;
            int decimalIndex = -1;
            int dlen = dest.Length();
            for (int i = 0; i < dstart; i++)
            {
                char c = dest.CharAt(i);
                if (IsSign(c))
                {
                    signIndex = i;
                }
                else if (c == '.')
                {
                    decimalIndex = i;
                }
            }
            for (int i = dend; i < dlen; i++)
            {
                char c = dest.CharAt(i);
                if (IsSign(c))
                {
                    // Nothing can be inserted in front of a sign character.
                    return new Java.Lang.String(string.Empty);
                }
                if (c == '.')
                {
                    decimalIndex = i;
                }
            }
            SpannableStringBuilder stripped = null;
            for (int i = end - 1; i >= start; i--)
            {
                char c = source.CharAt(i);
                bool strip = false;
                if (IsSign(c))
                {
                    if (i != start || dstart != 0 || signIndex >= 0)
                    {
                        strip = true;
                    }
                    else
                    {
                        signIndex = i;
                    }
                }
                else if (c == '.')
                {
                    if (decimalIndex >= 0)
                    {
                        strip = true;
                    }
                    else
                    {
                        decimalIndex = i;
                    }
                }
                if (strip)
                {
                    if (end == start + 1)
                    {
                        return new Java.Lang.String(string.Empty);
                    }
                    if (stripped == null)
                    {
                        stripped = new SpannableStringBuilder(source, start, end);
                    }
                    stripped.Delete(i - start, i + 1 - start);
                }
            }
            if (stripped != null)
            {
                return stripped;
            }
            return output;
        }
    }

    public partial class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        static LinkMovementMethod instance;

        public LinkMovementMethod()
        {
        }

        public static IMovementMethod Instance
        {
            get { return instance ?? (instance = new LinkMovementMethod()); }
        }
    }
}

namespace Android.Text.Util
{
    /// <summary>Makes the namespace exist (the app imports it); Linkify's mask values.</summary>
    internal static class LinkifyMask
    {
        internal const int WebUrls = 1;
    }
}

namespace AndroidStandIn
{
    public static partial class TextFilters
    {
        /// <summary>Runs input filters as TextView does on a replacement of dest[dstart, dend) by source; returns what ends up inserted.</summary>
        public static string Apply(IEnumerable<IInputFilter> filters, string source, string dest, int dstart, int dend)
        {
            ICharSequence current = new Java.Lang.String(source ?? string.Empty);
            var spanned = new SpannableString(dest ?? string.Empty);
            foreach (IInputFilter filter in filters ?? Enumerable.Empty<IInputFilter>())
            {
                ICharSequence filtered = filter.FilterFormatted(current, 0, current.Length(), spanned, dstart, dend);
                if (filtered != null)
                {
                    current = filtered;
                }
            }
            return current.ToString();
        }
    }
}
