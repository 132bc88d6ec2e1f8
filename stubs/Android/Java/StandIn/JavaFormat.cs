// Stands in for java.util.Formatter (String.format) as Android's getString(id, args) uses it: %s, %d, %f with flags, width, precision and argument indexes.
using System;
using System.Globalization;
using System.Text;

namespace AndroidStandIn
{
    public static partial class JavaFormat
    {
        public static string Format(string format, params object[] args)
        {
            // A null format gives null here, whereas java.util.Formatter throws
            // NullPointerException.
            if (format == null)
            {
                return null;
            }
            // With no arguments, any %s or %d stays in the text as written and only %% and %n are
            // turned into text, whereas java.util.Formatter throws MissingFormatArgumentException.
            if (args == null || args.Length == 0)
            {
                return format.Replace("%%", "%").Replace("%n", "\n");
            }
            var sb = new StringBuilder();
            int next = 0;
            int i = 0;
            while (i < format.Length)
            {
                char c = format[i];
                if (c != '%' || i + 1 >= format.Length)
                {
                    sb.Append(c);
                    i++;
                    continue;
                }
                int start = i;
                i++;
                // %[argument_index$][flags][width][.precision]conversion
                int argIndex = -1;
                int j = i;
                while (j < format.Length && char.IsDigit(format[j]))
                {
                    j++;
                }
                if (j < format.Length && j > i && format[j] == '$')
                {
                    argIndex = int.Parse(format.Substring(i, j - i), CultureInfo.InvariantCulture) - 1;
                    i = j + 1;
                }
                string flags = string.Empty;
                while (i < format.Length && "-#+ 0,(".IndexOf(format[i]) >= 0)
                {
                    flags += format[i];
                    i++;
                }
                int width = -1;
                j = i;
                while (j < format.Length && char.IsDigit(format[j]))
                {
                    j++;
                }
                if (j > i)
                {
                    width = int.Parse(format.Substring(i, j - i), CultureInfo.InvariantCulture);
                    i = j;
                }
                int precision = -1;
                if (i < format.Length && format[i] == '.')
                {
                    j = i + 1;
                    while (j < format.Length && char.IsDigit(format[j]))
                    {
                        j++;
                    }
                    precision = j > i + 1 ? int.Parse(format.Substring(i + 1, j - i - 1), CultureInfo.InvariantCulture) : 0;
                    i = j;
                }
                // An unfinished specifier at the end, such as a trailing "%5" or "%.2", is copied
                // through as written, whereas java.util.Formatter throws
                // UnknownFormatConversionException.
                if (i >= format.Length)
                {
                    sb.Append(format, start, format.Length - start);
                    break;
                }
                char conversion = format[i++];
                if (conversion == '%')
                {
                    sb.Append('%');
                    continue;
                }
                if (conversion == 'n')
                {
                    sb.Append('\n');
                    continue;
                }
                object arg = null;
                int index = argIndex >= 0 ? argIndex : next++;
                // An argument index past the end gives the text "null" here, where
                // java.util.Formatter throws MissingFormatArgumentException.
                if (index < args.Length)
                {
                    arg = Unbox(args[index]);
                }
                string text = Convert(conversion, flags, precision, arg);
                if (width > text.Length)
                {
                    bool left = flags.Contains('-');
                    char pad = flags.Contains('0') && !left ? '0' : ' ';
                    text = left ? text.PadRight(width) : text.PadLeft(width, pad);
                }
                sb.Append(text);
            }
            return sb.ToString();
        }

        static object Unbox(object o)
        {
            switch (o)
            {
                case Java.Lang.Integer i: return i.IntValue();
                case Java.Lang.Long l: return l.LongValue();
                case Java.Lang.Float f: return f.FloatValue();
                case Java.Lang.Double d: return d.DoubleValue();
                case Java.Lang.Boolean b: return b.BooleanValue();
                case Java.Lang.String s: return s.ToString();
                default: return o;
            }
        }

        static string Convert(char conversion, string flags, int precision, object arg)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            bool grouping = flags.Contains(',');
            switch (char.ToLowerInvariant(conversion))
            {
                case 'd':
                    if (arg == null)
                    {
                        return "null";
                    }
                    long l = System.Convert.ToInt64(arg, CultureInfo.InvariantCulture);
                    string d = grouping ? l.ToString("N0", culture) : l.ToString(CultureInfo.InvariantCulture);
                    return flags.Contains('+') && l >= 0 ? "+" + d : d;
                case 'f':
                    if (arg == null)
                    {
                        return "null";
                    }
                    double f = System.Convert.ToDouble(arg, CultureInfo.InvariantCulture);
                    return f.ToString((grouping ? "N" : "F") + (precision < 0 ? 6 : precision), culture);
                case 'x':
                    string x = System.Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString("x", CultureInfo.InvariantCulture);
                    return conversion == 'X' ? x.ToUpperInvariant() : x;
                case 'c':
                    return arg == null ? "null" : System.Convert.ToChar(arg, CultureInfo.InvariantCulture).ToString();
                case 'b':
                    return arg == null ? "false" : (arg is bool b ? (b ? "true" : "false") : "true");
                default:
                    string s = arg == null ? "null" : (arg is bool bb ? (bb ? "true" : "false") : System.Convert.ToString(arg, culture));
                    if (precision >= 0 && s.Length > precision)
                    {
                        s = s.Substring(0, precision);
                    }
                    return conversion == 'S' ? s.ToUpperInvariant() : s;
            }
        }
    }
}
