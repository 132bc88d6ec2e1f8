// Stands in for java.lang.System (Xamarin's Java.Lang.JavaSystem) and java.lang.Math as the app calls them.
using System;

namespace Java.Lang
{
    public sealed partial class JavaSystem : Object
    {
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static long NanoTime()
        {
            return System.Diagnostics.Stopwatch.GetTimestamp() * (1000000000L / System.Diagnostics.Stopwatch.Frequency);
        }

        public static string GetProperty(string name)
        {
            switch (name)
            {
                case "line.separator": return "\n";
                case "file.separator": return "/";
                case "java.io.tmpdir": return System.IO.Path.GetTempPath();
                case "user.home": return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
            // Any other property name gives null in this stub, while Java defines many more system
            // properties.
            return null;
        }
    }

    public sealed partial class Math : Object
    {
        public static int Abs(int a)
        {
            return a < 0 ? -a : a;
        }

        public static long Abs(long a)
        {
            return a < 0 ? -a : a;
        }

        public static float Abs(float a)
        {
            return System.Math.Abs(a);
        }

        public static double Abs(double a)
        {
            return System.Math.Abs(a);
        }
    }
}
