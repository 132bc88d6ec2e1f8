// Stands in for the Java code of the libraries the app binds through JNI: com.dramero.spinnerdatepicker.ICU, carried out in managed code.
using System;

namespace AndroidStandIn
{
    public static partial class JavaLibraries
    {
        internal static void Register()
        {
            var icu = new JniClass("com/dramero/spinnerdatepicker/ICU");
            icu.Constructors["()V"] = args => new JniInstance(icu.Name);
            icu.StaticMethods["getDateFormatOrder.(Ljava/lang/String;)[C"] = args => GetDateFormatOrder((string)args[0]);
            Jni.RegisterClass(icu);
        }

        /// <summary>
        /// The library's ICU.getDateFormatOrder(String): the order in which the day ('d'), month ('M', also 'L') and
        /// year ('y') fields first appear in a date pattern; quoted text, spaces, punctuation and the era ('G') are skipped.
        /// </summary>
        public static char[] GetDateFormatOrder(string pattern)
        {
            if (pattern == null)
            {
                throw new Java.Lang.RuntimeException("java.lang.NullPointerException: pattern == null");
            }
            char[] result = new char[3];
            int resultIndex = 0;
            bool sawDay = false;
            bool sawMonth = false;
            bool sawYear = false;
            for (int i = 0; i < pattern.Length; ++i)
            {
                char ch = pattern[i];
                if (ch == 'd' || ch == 'L' || ch == 'M' || ch == 'y')
                {
                    if (ch == 'd' && !sawDay)
                    {
                        result[resultIndex++] = 'd';
                        sawDay = true;
                    }
                    else if ((ch == 'L' || ch == 'M') && !sawMonth)
                    {
                        result[resultIndex++] = 'M';
                        sawMonth = true;
                    }
                    else if (ch == 'y' && !sawYear)
                    {
                        result[resultIndex++] = 'y';
                        sawYear = true;
                    }
                }
                else if (ch == 'G')
                {
                    // The era is ignored.
                }
                else if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'))
                {
                    throw new Java.Lang.IllegalArgumentException("Bad pattern character '" + ch + "' in " + pattern);
                }
                else if (ch == '\'')
                {
                    if (i < pattern.Length - 1 && pattern[i + 1] == '\'')
                    {
                        ++i;
                    }
                    else
                    {
                        i = pattern.IndexOf('\'', i + 1);
                        if (i == -1)
                        {
                            throw new Java.Lang.IllegalArgumentException("Bad quoting in " + pattern);
                        }
                    }
                }
            }
            return result;
        }
    }
}
