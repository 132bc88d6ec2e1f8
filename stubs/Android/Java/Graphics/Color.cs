// Stands in for Xamarin's Android.Graphics.Color: an ARGB colour struct with Android's component helpers and the implicit conversion to int.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public partial struct Color : IEquatable<Color>
    {
        readonly int color;

        public Color(int argb)
        {
            color = argb;
        }

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            color = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            color = ((a & 0xFF) << 24) | ((r & 0xFF) << 16) | ((g & 0xFF) << 8) | (b & 0xFF);
        }

        public byte A
        {
            get { return (byte)((color >> 24) & 0xFF); }
        }

        public byte R
        {
            get { return (byte)((color >> 16) & 0xFF); }
        }

        public byte G
        {
            get { return (byte)((color >> 8) & 0xFF); }
        }

        public byte B
        {
            get { return (byte)(color & 0xFF); }
        }

        public int ToArgb()
        {
            return color;
        }

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(red, green, blue, alpha);
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(red, green, blue, 255);
        }

        public static int GetAlphaComponent(int color)
        {
            return (color >> 24) & 0xFF;
        }

        public static int GetRedComponent(int color)
        {
            return (color >> 16) & 0xFF;
        }

        public static int GetGreenComponent(int color)
        {
            return (color >> 8) & 0xFF;
        }

        public static int GetBlueComponent(int color)
        {
            return color & 0xFF;
        }

        /// <summary>Android's Color.parseColor: "#RRGGBB", "#AARRGGBB" or a colour name (red, blue, green, black, white, gray, cyan, magenta, yellow, lightgray, darkgray, aqua, fuchsia, lime, maroon, navy, olive, purple, silver, teal).</summary>
        public static Color ParseColor(string colorString)
        {
            if (string.IsNullOrEmpty(colorString))
            {
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            }
            if (colorString[0] == '#')
            {
                string hex = colorString.Substring(1);
                // Unlike Android, which throws on any character that is not a hex digit,
                // NumberStyles.HexNumber also lets leading and trailing blanks through, so "#
                // FFFFF" parses here.
                if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                {
                    if (hex.Length == 6)
                    {
                        value |= 0xFF000000;
                    }
                    return new Color(unchecked((int)value));
                }
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            }
            // Android's name table also accepts the spellings grey, darkgrey and lightgrey; this
            // switch has no cases for them, so they throw here.
            switch (colorString.ToLowerInvariant())
            {
                case "black": return new Color(unchecked((int)0xFF000000));
                case "darkgray": return new Color(unchecked((int)0xFF444444));
                case "gray": return new Color(unchecked((int)0xFF888888));
                case "lightgray": return new Color(unchecked((int)0xFFCCCCCC));
                case "white": return new Color(unchecked((int)0xFFFFFFFF));
                case "red": return new Color(unchecked((int)0xFFFF0000));
                case "green": return new Color(unchecked((int)0xFF00FF00));
                case "blue": return new Color(unchecked((int)0xFF0000FF));
                case "yellow": return new Color(unchecked((int)0xFFFFFF00));
                case "cyan": case "aqua": return new Color(unchecked((int)0xFF00FFFF));
                case "magenta": case "fuchsia": return new Color(unchecked((int)0xFFFF00FF));
                case "lime": return new Color(unchecked((int)0xFF00FF00));
                case "maroon": return new Color(unchecked((int)0xFF800000));
                case "navy": return new Color(unchecked((int)0xFF000080));
                case "olive": return new Color(unchecked((int)0xFF808000));
                case "purple": return new Color(unchecked((int)0xFF800080));
                case "silver": return new Color(unchecked((int)0xFFC0C0C0));
                case "teal": return new Color(unchecked((int)0xFF008080));
            }
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public static readonly Color Black = new Color(unchecked((int)0xFF000000));
        public static readonly Color White = new Color(unchecked((int)0xFFFFFFFF));
        public static readonly Color Red = new Color(unchecked((int)0xFFFF0000));
        public static readonly Color Gray = new Color(unchecked((int)0xFF808080));
        public static readonly Color Teal = new Color(unchecked((int)0xFF008080));
        public static readonly Color Transparent = new Color(0);

        public static implicit operator int(Color c)
        {
            return c.color;
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.color == b.color;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.color != b.color;
        }

        public bool Equals(Color other)
        {
            return color == other.color;
        }

        public override bool Equals(object obj)
        {
            return obj is Color c && c.color == color;
        }

        public override int GetHashCode()
        {
            return color;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Color [A={0}, R={1}, G={2}, B={3}]", A, R, G, B);
        }
    }
}
