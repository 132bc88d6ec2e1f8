// Stands in for Java.Net.InetAddress, Java.Security.MessageDigest, Java.Text.DateFormat and Java.Util (Arrays, Calendar, Date) over .NET.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Android.Runtime;

namespace Java.Net
{
    public partial class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string message) : base(message)
        {
        }
    }

    public partial class InetAddress : Java.Lang.Object
    {
        readonly IPAddress address;

        InetAddress(string hostName, IPAddress address)
        {
            HostName = hostName;
            this.address = address;
        }

        public string HostName { get; }

        public string HostAddress
        {
            get { return address.ToString(); }
        }

        /// <summary>Resolves a host name through the phone's hosts file (DataDir/hosts, as Android's /system/etc/hosts: "ADDRESS NAME...")
        /// and then the system's resolver (a literal address is taken as is).</summary>
        public static InetAddress GetByName(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return new InetAddress("localhost", IPAddress.Loopback);
            }
            if (IPAddress.TryParse(host, out IPAddress literal))
            {
                return new InetAddress(host, literal);
            }
            string hosts = AndroidStandIn.Host.DataDir == null ? null : System.IO.Path.Combine(AndroidStandIn.Host.DataDir, "hosts");
            if (hosts != null && System.IO.File.Exists(hosts))
            {
                foreach (string line in System.IO.File.ReadAllLines(hosts))
                {
                    string[] fields = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length > 1 && IPAddress.TryParse(fields[0], out IPAddress listed) && fields.Skip(1).Contains(host, StringComparer.OrdinalIgnoreCase))
                    {
                        return new InetAddress(host, listed);
                    }
                }
            }
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(host);
                if (addresses.Length == 0)
                {
                    throw new UnknownHostException("Unable to resolve host \"" + host + "\": No address associated with hostname");
                }
                return new InetAddress(host, addresses.First());
            }
            catch (SocketException e)
            {
                throw new UnknownHostException("Unable to resolve host \"" + host + "\": " + e.Message);
            }
        }

        public override string ToString()
        {
            return HostName + "/" + HostAddress;
        }
    }
}

namespace Java.Security
{
    public partial class NoSuchAlgorithmException : Java.Lang.Exception
    {
        public NoSuchAlgorithmException(string message) : base(message)
        {
        }

        public NoSuchAlgorithmException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public partial class MessageDigest : Java.Lang.Object
    {
        readonly IncrementalHash hash;

        MessageDigest(string algorithm, IncrementalHash hash)
        {
            Algorithm = algorithm;
            this.hash = hash;
        }

        public string Algorithm { get; }

        public static MessageDigest GetInstance(string algorithm)
        {
            HashAlgorithmName name;
            switch ((algorithm ?? string.Empty).ToUpperInvariant().Replace("-", string.Empty))
            {
                case "MD5": name = HashAlgorithmName.MD5; break;
                case "SHA1": case "SHA": name = HashAlgorithmName.SHA1; break;
                case "SHA256": name = HashAlgorithmName.SHA256; break;
                case "SHA384": name = HashAlgorithmName.SHA384; break;
                case "SHA512": name = HashAlgorithmName.SHA512; break;
                default: throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
            }
            return new MessageDigest(algorithm, IncrementalHash.CreateHash(name));
        }

        public void Update(byte[] input)
        {
            hash.AppendData(input);
        }

        public void Update(byte[] input, int offset, int len)
        {
            hash.AppendData(input, offset, len);
        }

        public byte[] Digest()
        {
            return hash.GetHashAndReset();
        }

        public byte[] Digest(byte[] input)
        {
            Update(input);
            return Digest();
        }

        public void Reset()
        {
            hash.GetHashAndReset();
        }
    }
}

namespace Java.Text
{
    /// <summary>A date format with a pattern in .NET's notation (the stand-in's Android.Text.Format.DateFormat makes them).</summary>
    public partial class DateFormat : Java.Lang.Object
    {
        readonly string pattern;

        public DateFormat(string pattern)
        {
            this.pattern = pattern;
        }

        public string Pattern
        {
            get { return pattern; }
        }

        public string Format(Java.Util.Date date)
        {
            return date.ToDateTime().ToString(pattern, CultureInfo.CurrentCulture);
        }
    }
}

namespace Java.Util
{
    public static partial class Arrays
    {
        public static byte[] CopyOfRange(byte[] original, int from, int to)
        {
            if (from > to)
            {
                throw new Java.Lang.IllegalArgumentException(from + " > " + to);
            }
            if (from < 0 || from > original.Length)
            {
                // Throws .NET's IndexOutOfRangeException where Java throws
                // ArrayIndexOutOfBoundsException. As in Java, to may pass the end and the tail
                // stays zero: range 0 to 5 of 3 bytes copies 3 and leaves 2 zeros.
                throw new IndexOutOfRangeException();
            }
            var copy = new byte[to - from];
            Array.Copy(original, from, copy, 0, Math.Min(original.Length - from, to - from));
            return copy;
        }
    }

    /// <summary>java.util.Date: milliseconds since 1970 (UTC).</summary>
    public partial class Date : Java.Lang.Object
    {
        public Date()
        {
            Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public Date(long date)
        {
            Time = date;
        }

        /// <summary>The deprecated local-time constructor: year since 1900, month from 0.</summary>
        public Date(int year, int month, int date, int hrs, int min) : this(year, month, date, hrs, min, 0)
        {
        }

        public Date(int year, int month, int date, int hrs, int min, int sec)
        {
            var local = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Local).AddYears(year).AddMonths(month).AddDays(date - 1).AddHours(hrs).AddMinutes(min).AddSeconds(sec);
            Time = new DateTimeOffset(local).ToUnixTimeMilliseconds();
        }

        public long Time { get; set; }

        internal DateTime ToDateTime()
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(Time).LocalDateTime;
        }

        public override string ToString()
        {
            // Java's Date.ToString also prints the time zone between the time and the year; this
            // format leaves it out.
            return ToDateTime().ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is Date d && d.Time == Time;
        }

        public override int GetHashCode()
        {
            return Time.GetHashCode();
        }
    }

    public enum CalendarField
    {
        Era = 0,
        Year = 1,
        Month = 2,
        WeekOfYear = 3,
        WeekOfMonth = 4,
        Date = 5,
        DayOfMonth = 5,
        DayOfYear = 6,
        DayOfWeek = 7,
        DayOfWeekInMonth = 8,
        AmPm = 9,
        Hour = 10,
        HourOfDay = 11,
        Minute = 12,
        Second = 13,
        Millisecond = 14,
    }

    /// <summary>java.util.Calendar (Gregorian, local time zone): fields read and set over a local DateTime.</summary>
    public partial class Calendar : Java.Lang.Object
    {
        DateTime local;

        protected Calendar()
        {
            local = DateTime.Now;
        }

        public static Calendar Instance
        {
            get { return new Calendar(); }
        }

        public long TimeInMillis
        {
            get { return new DateTimeOffset(DateTime.SpecifyKind(local, DateTimeKind.Local)).ToUnixTimeMilliseconds(); }
            set { local = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime; }
        }

        public Date Time
        {
            get { return new Date(TimeInMillis); }
            set { TimeInMillis = value.Time; }
        }

        public int Get(CalendarField field)
        {
            switch (field)
            {
                case CalendarField.Era: return 1;
                case CalendarField.Year: return local.Year;
                case CalendarField.Month: return local.Month - 1;
                // Always takes Monday as the first day and a four-day first week, whereas Java's
                // Calendar takes both from the locale.
                case CalendarField.WeekOfYear: return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(local, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                // Counts 7-day blocks from the 1st (the 15th gives 3), ignoring the first day of
                // the week and minimal days that Java uses for WeekOfMonth; for DayOfWeekInMonth
                // the same sum matches Java.
                case CalendarField.WeekOfMonth: return (local.Day - 1) / 7 + 1;
                case CalendarField.DayOfMonth: return local.Day;
                case CalendarField.DayOfYear: return local.DayOfYear;
                case CalendarField.DayOfWeek: return (int)local.DayOfWeek + 1;
                case CalendarField.DayOfWeekInMonth: return (local.Day - 1) / 7 + 1;
                case CalendarField.AmPm: return local.Hour < 12 ? 0 : 1;
                case CalendarField.Hour: return local.Hour % 12;
                case CalendarField.HourOfDay: return local.Hour;
                case CalendarField.Minute: return local.Minute;
                case CalendarField.Second: return local.Second;
                case CalendarField.Millisecond: return local.Millisecond;
            }
            throw new Java.Lang.IllegalArgumentException("field " + field);
        }

        /// <summary>Sets a field; as a lenient Calendar, values out of range roll into the next field.</summary>
        public void Set(CalendarField field, int value)
        {
            switch (field)
            {
                case CalendarField.Year: local = local.AddYears(value - local.Year); break;
                // AddMonths clamps the day, so 31 January set to month 1 gives 28 February
                // (non-leap), where a lenient Java Calendar rolls over to 3 March.
                case CalendarField.Month: local = local.AddMonths(value - (local.Month - 1)); break;
                case CalendarField.DayOfMonth: local = local.AddDays(value - local.Day); break;
                case CalendarField.DayOfYear: local = local.AddDays(value - local.DayOfYear); break;
                case CalendarField.DayOfWeek: local = local.AddDays(value - ((int)local.DayOfWeek + 1)); break;
                case CalendarField.Hour: local = local.AddHours(value - local.Hour % 12); break;
                case CalendarField.HourOfDay: local = local.AddHours(value - local.Hour); break;
                case CalendarField.Minute: local = local.AddMinutes(value - local.Minute); break;
                case CalendarField.Second: local = local.AddSeconds(value - local.Second); break;
                case CalendarField.Millisecond: local = local.AddMilliseconds(value - local.Millisecond); break;
                // Era, WeekOfYear, WeekOfMonth, DayOfWeekInMonth and AmPm throw here, and so does
                // Add on them, though Java's Calendar accepts all of them.
                default: throw new Java.Lang.IllegalArgumentException("field " + field);
            }
        }

        public void Set(int year, int month, int date)
        {
            Set(CalendarField.Year, year);
            Set(CalendarField.Month, month);
            Set(CalendarField.DayOfMonth, date);
        }

        public void Set(int year, int month, int date, int hourOfDay, int minute)
        {
            Set(year, month, date);
            Set(CalendarField.HourOfDay, hourOfDay);
            Set(CalendarField.Minute, minute);
        }

        public void Add(CalendarField field, int amount)
        {
            Set(field, Get(field) + amount);
        }
    }
}
