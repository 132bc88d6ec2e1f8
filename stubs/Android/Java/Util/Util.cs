// Stands in for Android.Util: AndroidException, Log (to stderr), Base64 (over System.Convert), DisplayMetrics, TypedValue and Property.
using System;
using System.Text;
using Android.Runtime;

namespace Android.Util
{
    public static partial class Log
    {
        static int Write(string level, string tag, string msg, object tr = null)
        {
            string line = level + "/" + tag + ": " + msg + (tr == null ? string.Empty : Environment.NewLine + tr);
            Console.Error.WriteLine(line);
            return line.Length;
        }

        static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        public static int Verbose(string tag, string msg)
        {
            return Write("V", tag, msg);
        }

        public static int Debug(string tag, string msg)
        {
            return Write("D", tag, msg);
        }

        public static int Debug(string tag, string format, params object[] args)
        {
            return Write("D", tag, Format(format, args));
        }

        public static int Info(string tag, string msg)
        {
            return Write("I", tag, msg);
        }

        public static int Info(string tag, string format, params object[] args)
        {
            return Write("I", tag, Format(format, args));
        }

        public static int Warn(string tag, string msg)
        {
            return Write("W", tag, msg);
        }

        public static int Warn(string tag, string msg, Java.Lang.Throwable tr)
        {
            return Write("W", tag, msg, tr);
        }

        public static int Warn(string tag, string format, params object[] args)
        {
            return Write("W", tag, Format(format, args));
        }

        public static int Error(string tag, string msg)
        {
            return Write("E", tag, msg);
        }

        public static int Error(string tag, string msg, Java.Lang.Throwable tr)
        {
            return Write("E", tag, msg, tr);
        }

        public static int Error(string tag, string format, params object[] args)
        {
            // Xamarin's (tag, format, args): an exception passed as the only argument is printed after the message.
            if (args != null && args.Length == 1 && args[0] is System.Exception e && !format.Contains("{0"))
            {
                return Write("E", tag, format, e);
            }
            return Write("E", tag, Format(format, args));
        }
    }

    /// <summary>The base of the platform's checked exceptions (PackageManager.NameNotFoundException …).</summary>
    public partial class AndroidException : Java.Lang.Exception
    {
        public AndroidException()
        {
        }

        public AndroidException(string name) : base(name)
        {
        }

        public AndroidException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    [Flags]
    public enum Base64Flags
    {
        Default = 0,
        NoPadding = 1,
        NoWrap = 2,
        Crlf = 4,
        UrlSafe = 8,
        NoClose = 16,
    }

    public static partial class Base64
    {
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            return EncodeToString(input, 0, input.Length, flags);
        }

        public static string EncodeToString(byte[] input, int offset, int len, Base64Flags flags)
        {
            string s = Convert.ToBase64String(input, offset, len);
            if ((flags & Base64Flags.NoPadding) != 0)
            {
                s = s.TrimEnd('=');
            }
            if ((flags & Base64Flags.UrlSafe) != 0)
            {
                s = s.Replace('+', '-').Replace('/', '_');
            }
            if ((flags & Base64Flags.NoWrap) == 0)
            {
                // Android wraps at 76 characters and ends with a line break.
                string newline = (flags & Base64Flags.Crlf) != 0 ? "\r\n" : "\n";
                var sb = new StringBuilder();
                for (int i = 0; i < s.Length; i += 76)
                {
                    sb.Append(s, i, Math.Min(76, s.Length - i)).Append(newline);
                }
                s = sb.ToString();
            }
            return s;
        }

        public static byte[] Encode(byte[] input, Base64Flags flags)
        {
            return Encoding.ASCII.GetBytes(EncodeToString(input, flags));
        }

        public static byte[] Decode(string str, Base64Flags flags)
        {
            if (str == null)
            {
                throw new ArgumentNullException(nameof(str));
            }
            var sb = new StringBuilder(str.Length);
            foreach (char c in str)
            {
                if (c == '-')
                {
                    sb.Append('+');
                }
                else if (c == '_')
                {
                    sb.Append('/');
                }
                else if (!char.IsWhiteSpace(c))
                {
                    sb.Append(c);
                }
            }
            // The flags argument is never read: '-' and '_' are always taken as the URL-safe
            // letters, where Android treats them so only with UrlSafe.
            string s = sb.ToString().TrimEnd('=');
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            try
            {
                return Convert.FromBase64String(s);
            }
            catch (FormatException e)
            {
                throw new Java.Lang.IllegalArgumentException("bad base-64: " + e.Message);
            }
        }

        public static byte[] Decode(byte[] input, Base64Flags flags)
        {
            return Decode(Encoding.ASCII.GetString(input), flags);
        }
    }

    public partial class DisplayMetrics : Java.Lang.Object
    {
        public const int DensityDefault = 160;

        public DisplayMetrics()
        {
            SetToDefaults();
        }

        public DisplayMetrics(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            SetToDefaults();
        }

        /// <summary>The stand-in phone: 720 × 1280 pixels at xhdpi (density 2, 320 dpi).</summary>
        public void SetToDefaults()
        {
            // Fixed numbers for every instance; Android's setToDefaults leaves the width and
            // height at 0 and takes the density from the device.
            Density = 2f;
            ScaledDensity = 2f;
            DensityDpi = 320;
            WidthPixels = 720;
            HeightPixels = 1280;
            Xdpi = 320f;
            Ydpi = 320f;
        }

        public float Density { get; set; }

        public float ScaledDensity { get; set; }

        public int DensityDpi { get; set; }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Xdpi { get; set; }

        public float Ydpi { get; set; }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5,
    }

    public partial class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Px:
                    return value;
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt:
                    return value * metrics.Xdpi * (1.0f / 72);
                case ComplexUnitType.In:
                    return value * metrics.Xdpi;
                case ComplexUnitType.Mm:
                    return value * metrics.Xdpi * (1.0f / 25.4f);
            }
            return 0;
        }
    }

    /// <summary>A named property of a Java object that animators can read and write.</summary>
    public abstract partial class Property : Java.Lang.Object
    {
        protected Property(Java.Lang.Class type, string name)
        {
            Type = type;
            Name = name;
        }

        protected Property(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Name { get; }

        public Java.Lang.Class Type { get; }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        public abstract Java.Lang.Object Get(Java.Lang.Object @object);

        public virtual void Set(Java.Lang.Object @object, Java.Lang.Object value)
        {
            // Android throws UnsupportedOperationException with this message, which a catch for
            // that type would not catch here.
            throw new Java.Lang.RuntimeException("Property " + Name + " is read-only");
        }
    }
}
