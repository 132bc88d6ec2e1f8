/*
 * Lays out month calendars in a sectioned grid, one section per Nef_CalendarItemHelper. Each
 * section starts with a header showing the abbreviated month and the year. After it come whole
 * Monday-first weeks of seven cells, with blank cells before the first day and after the last. A
 * day cell looks for an entry on the same date in that month's Items and shows icons sized for one
 * or more attacks and for aborted attacks. Tapping a day that has an entry opens
 * DiaryInputActivity read-only for it.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.MedicalFile.Diary.Activities;
using SelmeTia.Droid.Components.MedicalFile.Diary.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Droid.Components.More.Modules.NEF
{
    public class NefCalendarAdapter : SectionedRecyclerViewAdapter<RecyclerCalendarViewHolder>
    {
        #region Fields

        /// <summary>
        /// One element per section, read by section index through ElementAt.
        /// </summary>
        public List<Nef_CalendarItemHelper> _dataSet;

        private Activity _context;

        /// <summary>
        /// One column per weekday, Monday to Sunday.
        /// </summary>
        private const int _numbersOfColumns = 7;

        /// <summary>
        /// Captured from the list's count in the constructor, so if _dataSet is changed later this
        /// must be updated with it.
        /// </summary>
        public int _sectionCount;

        #endregion

        #region Constructor

        public NefCalendarAdapter(Activity context, List<Nef_CalendarItemHelper> data)
        {
            _context = context;
            _dataSet = data;
            _sectionCount = data.Count;
        }

        #endregion

        #region RecyclerCalendarAdapter Implementation

        public override int GetSectionCount()
        {
            return _sectionCount;
        }

        /// <summary>
        /// Returns a count padded to whole weeks, including blank leading and trailing cells, not
        /// the number of days in the month.
        /// </summary>
        public override int GetItemCount(int section)
        {
            var mainItem = GetItemBySection(section);
            if (mainItem != null)
            {
                return CalculateItemCount(mainItem.Date);
            }
            return 0;
        }

        public override void
        OnBindHeaderViewHolder(RecyclerCalendarViewHolder holder, int section)
        {
            var mainItem = GetItemBySection(section);

            if (mainItem != null)
            {
                // "MMM" gives the abbreviated month name in the current culture.
                holder.TxtMonth.Text = mainItem.Date.ToString("MMM");
                holder.TxtYear.Text = mainItem.Date.Year.ToString();
            }
        }

        public override void
        OnBindViewHolder(RecyclerCalendarViewHolder holder, int section, int relativePosition, int absolutePosition)
        {
            // Holders are recycled, so the text and both icons are cleared first. Blank padding
            // cells, which get a null date, then stay empty.
            var date = CalculateDayByPosition(section, relativePosition);
            holder.TxtDate.Text = string.Empty;
            holder.ImgAttacks.Visibility = ViewStates.Gone;
            holder.ImgIntakes.Visibility = ViewStates.Gone;

            if (date != null)
            {
                holder.TxtDate.Text = date.Value.Day.ToString();

                var entry = GetMetItemByDate(section, date.Value);
                if (entry != null)
                {

                    // NEF_Attacks is read only after LoadChildren has been called on the entry.
                    entry.LoadChildren();
                    var amountOfAttacks = entry.NEF_Attacks.Count;
                    int amountOfOlderIntakes = 0;

                    // Attacks with NEF_Attack_Aborted set are counted separately; that count
                    // drives the intake icon.
                    foreach (var attack in entry.NEF_Attacks)
                    {
                        if (attack.NEF_Attack_Aborted)
                        {
                            amountOfOlderIntakes++;
                        }
                    }

                    holder.ImgAttacks.Visibility = amountOfAttacks > 0 ? ViewStates.Visible : ViewStates.Gone;
                    holder.ImgIntakes.Visibility = amountOfOlderIntakes > 0 ? ViewStates.Visible : ViewStates.Gone;

                    // The icon only changes with the count: 0 hides the attacks icon, 1 picks the
                    // "one" drawable, and 2 or more pick the "more" drawable.
                    if (amountOfAttacks > 1)
                    {
                        holder.ImgAttacks.SetImageResource(Resource.Drawable.ic_nef_cpmption_calender_more);
                    }
                    else if (amountOfAttacks == 1)
                    {
                        holder.ImgAttacks.SetImageResource(Resource.Drawable.ic_nef_cpmption_calender_one);
                    }

                    if (amountOfOlderIntakes > 1)
                    {
                        holder.ImgIntakes.SetImageResource(Resource.Drawable.ic_nef_intake_calender_more);
                    }
                    else if (amountOfOlderIntakes == 1)
                    {
                        holder.ImgIntakes.SetImageResource(Resource.Drawable.ic_nef_intake_calender_one);
                    }
                }
            }
        }


        /// <summary>
        /// Every cell in section index 1 reports view type 0. OnCreateViewHolder's default branch
        /// inflates calendar_day for that type, the same layout as ordinary day cells.
        /// </summary>
        public override int
        GetItemViewType(int section, int relativePosition, int absolutePosition)
        {
            if (section == 1) return 0;
            return base.GetItemViewType(section, relativePosition,
                absolutePosition);
        }


        /// <summary>
        /// Headers get calendar_header and all other view types get calendar_day; every holder is
        /// wired to the same OnClick.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int layoutToUse;
            switch (viewType)
            {
                case VIEW_TYPE_HEADER:
                    layoutToUse = Resource.Layout.calendar_header;
                    break;
                case VIEW_TYPE_ITEM:
                    layoutToUse = Resource.Layout.calendar_day;
                    break;
                default:
                    layoutToUse = Resource.Layout.calendar_day;
                    break;
            }

            return new RecyclerCalendarViewHolder(
                LayoutInflater.From(parent.Context).Inflate(layoutToUse, parent, false), OnClick);
        }

        /// <summary>
        /// The position is a flat adapter position. Headers are ignored, and anything else is split
        /// into section and cell index before the date is rebuilt.
        /// </summary>
        private void OnClick(object sender, int position)
        {
            if (IsHeader(position))
            {
                return;
            }

            var relativeSectionIndex = GetSectionIndexAndRelativePosition(position);
            var date = CalculateDayByPosition(relativeSectionIndex[0], relativeSectionIndex[1]);

            // A blank padding cell yields a null date; GetValueOrDefault turns it into DateTime's
            // default value for the lookup.
            var entry = GetMetItemByDate(relativeSectionIndex[0], date.GetValueOrDefault());

            if (entry != null)
            {
                var intent = new Intent(_context, typeof(DiaryInputActivity));
                // The entry is opened read-only with the NEF input fragment type named by its full
                // type name; the result comes back to the activity with request code 1.
                intent.PutExtra("entry_id", entry.Id);
                intent.PutExtra("diary_editable", false);
                intent.PutExtra("diary_input_type", typeof(TimeLineEntryInputFragmentNEF).FullName);

                _context.StartActivityForResult(intent, 1);
            }
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// ElementAt throws ArgumentOutOfRangeException for a section index past the end of the
        /// list.
        /// </summary>
        private Nef_CalendarItemHelper GetItemBySection(int section)
        {
            return _dataSet.ElementAt(section);
        }

        /// <summary>
        /// Compares date parts only and returns the first matching entry, or null when that day has
        /// none.
        /// </summary>
        private TimeLineEntry GetMetItemByDate(int section, DateTime date)
        {
            return GetItemBySection(section)
                .Items.FirstOrDefault(x => x.DateTime.Date == date.Date);
        }

        /// <summary>
        /// Maps a cell index inside a section to a day of the month. For a 30-day month starting on
        /// a Wednesday, dayOfWeek is 2 and lastDay is 32. Cells 0 and 1 return null, cell 2 is day
        /// 1, cell 31 is day 30, and cells 32 to 34 return null.
        /// </summary>
        private DateTime? CalculateDayByPosition(int section, int position)
        {
            var mainItem = GetItemBySection(section);
            var firstDayOfMonth = GenerateFirstDayOfMonth(mainItem.Date);
            var dayOfWeek = GetDayOfWeekIndex(firstDayOfMonth);
            var lastDay = GenerateLastDayOfMonth(firstDayOfMonth).Day + dayOfWeek;
            if (position < dayOfWeek || position >= lastDay)
            {
                return null;
            }
            return
                new DateTime(mainItem.Date.Year, mainItem.Date.Month, position - dayOfWeek + 1);
        }

        /// <summary>
        /// Pads the month out to whole weeks. A 30-day month starting on a Wednesday gives 30 + 2 =
        /// 32 cells of content, which rounds up to 5 weeks, or 35 cells.
        /// </summary>
        private int CalculateItemCount(DateTime date)
        {
            var firstDayOfMonth = GenerateFirstDayOfMonth(date);
            var lastDay = GenerateLastDayOfMonth(firstDayOfMonth);
            var startIndex = GetDayOfWeekIndex(firstDayOfMonth);
            var weeksCount = GetWeeksCount(lastDay.Day, startIndex);
            return weeksCount * _numbersOfColumns;
        }

        private int GetWeeksCount(int monthLastDay, int startIndex)
        {
            // Ceiling division by seven: 31 days starting on a Sunday (index 6) give 37, which is
            // 5 full weeks plus a partial one, so 6 weeks.
            var dayCount = monthLastDay + startIndex;
            return dayCount / 7 + (dayCount % 7 > 0 ? 1 : 0);
        }

        /// <summary>
        /// .NET's DayOfWeek numbers Sunday as 0, so shifting down by one makes Monday first, and
        /// Sunday's resulting -1 wraps to 6.
        /// </summary>
        private int GetDayOfWeekIndex(DateTime firstDayOfMonth)
        {
            var index = (int)firstDayOfMonth.DayOfWeek;
            index--; // Monday - 0, ..., Sunday - 6
            index = index < 0 ? 6 : index;
            return index;
        }

        private DateTime GenerateFirstDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        /// <summary>
        /// Steps to the first of the next month and back one day, so the first of February in a
        /// leap year gives the 29th.
        /// </summary>
        private DateTime GenerateLastDayOfMonth(DateTime fistDayofMonth)
        {
            return fistDayofMonth.AddMonths(1).AddDays(-1);
        }

        #endregion
    }
}
