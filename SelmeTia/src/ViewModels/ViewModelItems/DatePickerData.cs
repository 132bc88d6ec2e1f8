/*
 * Holds a selected date with optional bounds and reports changes to a callback.
 */
using Schedule = SelmeTia.ViewModels.Schedule;
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class DatePicker
    {
        private Schedule.Date _date;
        /// <summary>
        /// MinDate and MaxDate are only stored here; nothing in this class checks Date against
        /// them.
        /// </summary>
        public readonly Schedule.Date? MinDate;
        public readonly Schedule.Date? MaxDate;
        private readonly Action<Schedule.Date> _dateChanged;

        /// <summary>
        /// The setter calls the callback only when the value differs. The constructor sets the
        /// field directly, so the initial date fires no callback.
        /// </summary>
        public Schedule.Date Date
        {
            get
            {
                return _date;
            }
            set
            {
                if (_date == value)
                    return;
                _date = value;
                _dateChanged?.Invoke(value);
            }
        }

        public DatePicker(Schedule.Date initialDate, Action<Schedule.Date> dateChanged = null, Schedule.Date? minDate = null, Schedule.Date? maxDate = null)
        {
            _date = initialDate;
            MinDate = minDate;
            MaxDate = maxDate;
            _dateChanged = dateChanged;
        }
    }
}
