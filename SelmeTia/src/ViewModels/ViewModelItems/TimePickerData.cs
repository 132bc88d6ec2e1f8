/*
 * Holds a date-time for a time picker and reports changes to a callback.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class TimePicker
    {
        private DateTime _date;
        private readonly Action<DateTime> _dateChanged;

        public DateTime Date
        {
            get
            {
                return _date;
            }
            // Fires only when the value differs. The constructor sets the field directly, so the
            // initial value fires nothing.
            set
            {
                if (_date == value)
                    return;
                _date = value;
                _dateChanged?.Invoke(value);
            }
        }

        public TimePicker(DateTime initialDate, Action<DateTime> dateChanged = null)
        {
            _date = initialDate;
            _dateChanged = dateChanged;
        }
    }
}
