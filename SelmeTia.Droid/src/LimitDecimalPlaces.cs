/*
 * Filters each edit to a decimal input so it takes only digits and one '.', keeps leading zeros
 * from piling up, and caps the digits after the point at the constructor's count, two by default.
 * FilterFormatted follows the Android input filter rule: returning the source keeps the edit, an
 * empty string drops it, and other text replaces it.
 */
using System;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Java.Lang;
using System.Linq;

namespace SelmeTia.Droid
{
    public class LimitDecimalPlaces : DigitsKeyListener
    {
        int _numDigits { get; set; }

        /// <summary>
        /// No sign, decimal point allowed.
        /// </summary>
        public LimitDecimalPlaces(int numDigits = 2) : base(false, true)
        {
            _numDigits = numDigits;
        }
        public override bool OnKeyDown(View view, IEditable content, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            return base.OnKeyDown(view, content, keyCode, e);
        }
        public override ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            // When the base digit filter rewrites the text, the checks below run on its result
            // across its whole length.
            ICharSequence keyFiltered = base.FilterFormatted(source, start, end, dest, dstart, dend);
            if (keyFiltered != null)
            {
                source = keyFiltered;
                start = 0;
                end = keyFiltered.Length();
            }

            int sourceLength = end - start;
            // An empty source is a deletion, which passes unchanged.
            if(sourceLength == 0)
            {
                return source;
            }
            // get the length of the string we are changing
            int destLength = dest.Length();
            ICharSequence emptyString = new Java.Lang.String();

            Logger.Log("dstart = " + dstart.ToString() +
                        " dend = " + dend.ToString() +
                        " start = " + start.ToString() +
                        " end = " + end.ToString() +
                        " source = " + source?.ToString() +
                        " dest = " + dest?.ToString());

            // A '.' typed at the very start becomes "0.", and a '0' typed in front of existing
            // text is dropped.
            if (start == 0 && end == 1 && source.CharAt(0) == '.' && 
                dstart == 0 && dend == 0)
            {
                return new Java.Lang.String("0.");
            }
            else if (start == 0 && end == 1 && source.ToString() == "0" && 
                dest.ToString().Length > 0 && dstart == 0 && dend == 0)
            {
                return emptyString;
            }

            string destString = dest.ToString();
            if(destString.Length > 0)
            {
                //the string starts with 0's
                if(destString[0] == '0')
                {
                    // Index of the first character that is not '0'; it stays 0 when the text is
                    // all zeros, so then only an insert at index 0 is blocked. For "007" it is 2,
                    // and a '0' typed at 0, 1 or 2 is dropped.
                    int nonZeroIndex = 0;
                    for (int i = 0; i < destString.Length; i++)
                    {
                        if(destString[i] != '0')
                        {
                            nonZeroIndex = i;
                            break;
                        }
                    }

                    if (dstart <= nonZeroIndex && dend <= nonZeroIndex && 
                         source.ToString() == "0")
                    {
                        //not allowing to add 0's here
                        return emptyString;
                    }
                }

                //the string starts with 0. so do not add 0 after the "."
                if (dstart == 1 && dend == 1  && source.ToString() == "0" && destString[0] == '0')
                {
                    // Reached when the text is "0", since no non-zero index lets the check above
                    // pass: a second 0 typed after it becomes ".", giving "0.".
                    return new Java.Lang.String(".");
                }
            }
            
            if (dest.ToString().Contains("."))
            {
                int decimalIndex = dest.ToString().IndexOf(".", StringComparison.Ordinal);
                if (decimalIndex > 0)
                {
                    //only check edits made before the decimal point
                    if(dstart < decimalIndex && dend < decimalIndex)
                    {
                        // Integer part plus the point; an edit there is dropped when that part
                        // starts with '0' and holds more than one '0', as in "00.5".
                        string prefix = dest.ToString().Substring(0, decimalIndex + 1);   
                        //find a case where only count of "0" is greater than 1
                        if(prefix[0] == '0' && prefix.Count(x => x == '0') > 1)
                        {
                            return emptyString;
                        }
                    }
                }
            }

            for (int i = 0; i < dstart; i++)
            {
                if (dest.CharAt(i) == '.')
                {
                    // A point already lies before the insert, so the digits after it plus the new
                    // ones must fit. With two places, "3.4" plus "5" gives 1+1=2 and is kept, but
                    // "3.45" plus "6" gives 3 and is dropped.
                    if((destLength - (i + 1)) + sourceLength <= _numDigits)
                    {
                        return new SpannableStringBuilder(source, start, end);
                    }
                    return emptyString;
                }
            }

            for (int i = start; i < end; i++)
            {
                if (source.CharAt(i) == '.')
                {
                    // For an incoming '.', the text after dend plus the source after the point
                    // must fit. Putting '.' into "1234" at 2 leaves 2 digits and is kept; at 1 it
                    // leaves 3 and is dropped.
                    if(destLength - dend + (end - (i + 1)) <= _numDigits)
                    {
                        break;
                    }
                    return emptyString;
                }
            }

            return new SpannableStringBuilder(source, start, end);
        }
    }
}
