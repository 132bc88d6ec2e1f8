/*
 * Converts text with line breaks into a styled span by turning every kind of newline into a <br>
 * tag and then parsing the result as HTML.
 */
using System;
using Android.OS;
using Android.Text;
using SelmeTia.Api;

namespace SelmeTia.Droid.Helpers
{
    public class HtmlCompat
    {
        public static ISpanned FromHtml(string source)
        {
            // Real newlines are replaced first, then the literal backslash sequences. The
            // two-character "\r\n" text is replaced before "\n", so it becomes a single <br>. A
            // null source throws.
            source = source.Replace(System.Environment.NewLine, "<br>").Replace(@"\r\n", "<br>").Replace(@"\n", "<br>");

            // From API 24, the flags overload is used with legacy mode. Earlier versions only have
            // the one-argument form.
            if (Build.VERSION.SdkInt >= Build.VERSION_CODES.N)
                return Html.FromHtml(source, FromHtmlOptions.ModeLegacy);
            else
                return Html.FromHtml(source);
        }
    }
}
