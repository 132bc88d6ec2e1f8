/*
 * Flattens timeline entries into one list for display, putting a "month-year" string before the
 * first entry of each new month so headers and entries share one list. Each entry also has its
 * children loaded along the way. Input order is kept, so a month that comes back after a different
 * month gets a second header.
 */
using System;
using System.Collections.Generic;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.helpers
{
    public static class DiaryDatasetCorrector
    {
        public static IList<object> CorrectDataSet(IEnumerable<TimeLineEntry> entries)
        {
            List<object> objects = new List<object>();
            TimeLineEntry lastEntry = null;
            foreach (TimeLineEntry timeLineEntry in entries)
            {
                timeLineEntry.LoadChildren();
                // The first entry always gets a header. After that, a header is added only when
                // the month or the year differs from the previous entry.
                if (lastEntry == null ||
                    (lastEntry.DateTime.Month != timeLineEntry.DateTime.Month ||
                        lastEntry.DateTime.Year != timeLineEntry.DateTime.Year))
                {
                    // The month is written without zero padding. For example, month 3 gives "3-"
                    // followed by the four-digit year.
                    objects.Add(timeLineEntry.DateTime.Month + "-" + timeLineEntry.DateTime.Year);
                }
                lastEntry = timeLineEntry;
                objects.Add(timeLineEntry);
            }

            return objects;
        }
    }
}
