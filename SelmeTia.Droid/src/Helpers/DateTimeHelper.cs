/*
 * Holds a lazily created singleton that relabels DateTime values as UTC, plus a static clock
 * giving milliseconds since the Unix epoch.
 */
using System;

namespace SelmeTia.Droid.Helpers
{
    public class DateTimeHelper
    {
        private static DateTimeHelper _dtc;
        private static readonly object SyncObj = new object();
        static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTimeHelper GetInstance
        {
            get
            {
                // Double-checked lock: the outer test skips locking once the instance exists, and
                // the inner one stops two threads that both saw null from creating two instances.
                if (_dtc == null)
                {
                    lock (SyncObj)
                    {
                        if (_dtc == null)
                        {
                            _dtc = CreateDateTimeConvertToUTCHelper();
                        }
                    }
                }

                return _dtc;
            }
        }

        private DateTimeHelper()
        {
        }

        private static DateTimeHelper CreateDateTimeConvertToUTCHelper()
        {
            return new DateTimeHelper();
        }

        public DateTime ConvertToUTC(DateTime dateTime)
        {
            // Only the Kind flag changes and the clock value is not shifted, so 14:00 local
            // becomes 14:00 UTC.
            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return dateTime;
        }

        public static long CurrentTimeMillis()
        {
            // Elapsed time since the epoch held in Jan1st1970, with the fraction dropped by the
            // cast to long.
            return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
        }
    }
}
