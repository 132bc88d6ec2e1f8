// Stands in for Android.Widget progress and pickers: ProgressBar, SeekBar, NumberPicker, TimePicker, DatePicker.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    [JavaName("android.widget.ProgressBar")]
    public partial class ProgressBar : View
    {
        /// <summary>
        /// Keeps progress and picker values in fields and raises Android's listeners and events,
        /// with nothing drawn. SeekBar.UserSetProgress and NumberPicker.UserSetValue stand for a
        /// user's drag or turn: the first passes fromUser true, and the second fires the change
        /// callbacks that the Value setter skips. SeekBar, NumberPicker, TimePicker and DatePicker
        /// each keep either one Java listener or C# event handlers. Adding a handler drops the
        /// listener, and setting a listener drops the handlers, so only the style chosen last is
        /// called.
        /// </summary>
        int progress;
        int max = 100;
        int min;

        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            var xml = attrs as XmlAttributeSet;
            max = AttrInt(xml, "max", max);
            min = AttrInt(xml, "min", min);
            progress = Clamp(AttrInt(xml, "progress", progress));
            string style = xml?.Get("style") ?? "";
            bool horizontal = style.Contains("Horizontal") || this is AbsSeekBar;
            Indeterminate = AttrBool(xml, "indeterminate", !horizontal);
        }

        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal override void OnStandInInit()
        {
            base.OnStandInInit();
            IndeterminateDrawable = new GradientDrawable();
            ProgressDrawable = new GradientDrawable();
        }

        int Clamp(int value)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public virtual bool Indeterminate { get; set; }

        public Drawable IndeterminateDrawable { get; set; }

        public Drawable ProgressDrawable { get; set; }

        public virtual int Max
        {
            get => max;
            set
            {
                max = Math.Max(value, min);
                if (progress > max)
                {
                    SetProgressInternal(max, false);
                }
            }
        }

        public virtual int Min
        {
            get => min;
            set
            {
                min = Math.Min(value, max);
                if (progress < min)
                {
                    SetProgressInternal(min, false);
                }
            }
        }

        public virtual int Progress
        {
            get => Indeterminate ? 0 : progress;
            set => SetProgressInternal(value, false);
        }

        /// <summary>
        /// animate is ignored: the value jumps at once with fromUser false, while Android can
        /// animate the bar toward it.
        /// </summary>
        public virtual void SetProgress(int progress, bool animate)
        {
            SetProgressInternal(progress, false);
        }

        /// <summary>
        /// A plain property in this stub: unlike Android's setSecondaryProgress, it is not clamped
        /// to Min..Max, so any value is kept as given.
        /// </summary>
        public int SecondaryProgress { get; set; }

        public void IncrementProgressBy(int diff)
        {
            SetProgressInternal(progress + diff, false);
        }

        internal bool SetProgressInternal(int value, bool fromUser)
        {
            if (Indeterminate)
            {
                return false;
            }
            value = Clamp(value);
            if (value == progress)
            {
                return false;
            }
            progress = value;
            OnProgressRefresh(fromUser);
            return true;
        }

        internal virtual void OnProgressRefresh(bool fromUser)
        {
        }
    }

    public abstract partial class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context) : base(context)
        {
        }

        protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AbsSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override bool Indeterminate
        {
            get => false;
            set
            {
            }
        }

        public Drawable Thumb { get; set; }

        public int KeyProgressIncrement { get; set; } = 1;
    }

    /// <summary>A slider: Progress changes (by code or by the device's drag) reach the listener and ProgressChanged.</summary>
    [JavaName("android.widget.SeekBar")]
    public partial class SeekBar : AbsSeekBar
    {
        IOnSeekBarChangeListener listener;

        public SeekBar(Context context) : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// defStyleAttr is dropped because AbsSeekBar has no three-argument constructor here;
        /// Android passes it on to the base so that the style applies.
        /// </summary>
        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public interface IOnSeekBarChangeListener : IJavaObject
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);

            void OnStartTrackingTouch(SeekBar seekBar);

            void OnStopTrackingTouch(SeekBar seekBar);
        }

        public partial class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; private set; }

            public int Progress { get; private set; }

            public bool FromUser { get; private set; }
        }

        public partial class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; private set; }
        }

        public partial class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; private set; }
        }

        EventHandler<ProgressChangedEventArgs> progressChanged;
        EventHandler<StartTrackingTouchEventArgs> startTracking;
        EventHandler<StopTrackingTouchEventArgs> stopTracking;

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged
        {
            add
            {
                listener = null;
                progressChanged += value;
            }
            remove
            {
                progressChanged -= value;
            }
        }

        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch
        {
            add
            {
                listener = null;
                startTracking += value;
            }
            remove
            {
                startTracking -= value;
            }
        }

        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch
        {
            add
            {
                listener = null;
                stopTracking += value;
            }
            remove
            {
                stopTracking -= value;
            }
        }

        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l)
        {
            progressChanged = null;
            startTracking = null;
            stopTracking = null;
            listener = l;
        }

        internal override void OnProgressRefresh(bool fromUser)
        {
            if (listener != null)
            {
                listener.OnProgressChanged(this, Progress, fromUser);
            }
            else
            {
                progressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
            }
        }

        /// <summary>The user drags the thumb to a value: start tracking, progress changed (from user), stop tracking.</summary>
        public void UserSetProgress(int progress)
        {
            if (listener != null)
            {
                listener.OnStartTrackingTouch(this);
            }
            else
            {
                startTracking?.Invoke(this, new StartTrackingTouchEventArgs(this));
            }
            SetProgressInternal(progress, true);
            if (listener != null)
            {
                listener.OnStopTrackingTouch(this);
            }
            else
            {
                stopTracking?.Invoke(this, new StopTrackingTouchEventArgs(this));
            }
        }
    }

    /// <summary>A number wheel: Value within MinValue..MaxValue, optional displayed texts; the device's pick raises ValueChanged.</summary>
    [JavaName("android.widget.NumberPicker")]
    public partial class NumberPicker : LinearLayout
    {
        int value;
        int minValue;
        int maxValue;
        string[] displayedValues;
        IOnValueChangeListener listener;
        EventHandler<ValueChangeEventArgs> valueChanged;

        public NumberPicker(Context context) : base(context)
        {
        }

        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected NumberPicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public interface IOnValueChangeListener : IJavaObject
        {
            void OnValueChange(NumberPicker picker, int oldVal, int newVal);
        }

        public interface IFormatter : IJavaObject
        {
            string Format(int value);
        }

        public partial class ValueChangeEventArgs : EventArgs
        {
            public ValueChangeEventArgs(NumberPicker picker, int oldVal, int newVal)
            {
                Picker = picker;
                OldVal = oldVal;
                NewVal = newVal;
            }

            public NumberPicker Picker { get; private set; }

            public int OldVal { get; private set; }

            public int NewVal { get; private set; }
        }

        public event EventHandler<ValueChangeEventArgs> ValueChanged
        {
            add
            {
                listener = null;
                valueChanged += value;
            }
            remove
            {
                valueChanged -= value;
            }
        }

        public void SetOnValueChangedListener(IOnValueChangeListener onValueChangedListener)
        {
            valueChanged = null;
            listener = onValueChangedListener;
        }

        public IFormatter Formatter { get; private set; }

        public void SetFormatter(IFormatter formatter)
        {
            Formatter = formatter;
        }

        public bool WrapSelectorWheel { get; set; } = true;

        public int MinValue
        {
            get => minValue;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("minValue must be >= 0");
                }
                minValue = value;
                if (maxValue < minValue)
                {
                    maxValue = minValue;
                }
                if (this.value < minValue)
                {
                    this.value = minValue;
                }
            }
        }

        public int MaxValue
        {
            get => maxValue;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("maxValue must be >= 0");
                }
                maxValue = value;
                if (minValue > maxValue)
                {
                    minValue = maxValue;
                }
                if (this.value > maxValue)
                {
                    this.value = maxValue;
                }
            }
        }

        /// <summary>The value (set by code: no listener call, as on Android).</summary>
        public int Value
        {
            get => value;
            set => this.value = Wrap(value);
        }

        int Wrap(int v)
        {
            if (WrapSelectorWheel && maxValue > minValue)
            {
                int span = maxValue - minValue + 1;
                return ((v - minValue) % span + span) % span + minValue;
            }
            return Math.Max(minValue, Math.Min(maxValue, v));
        }

        public void SetDisplayedValues(string[] displayedValues)
        {
            this.displayedValues = displayedValues;
        }

        public string[] GetDisplayedValues()
        {
            return displayedValues;
        }

        /// <summary>The text shown for the current value (displayed values, formatter or the number).</summary>
        public string DisplayedText
        {
            get
            {
                if (displayedValues != null && value - minValue >= 0 && value - minValue < displayedValues.Length)
                {
                    return displayedValues[value - minValue];
                }
                return Formatter != null ? Formatter.Format(value) : value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The user turns the wheel to a value: ValueChanged runs if it changed.</summary>
        public void UserSetValue(int newValue)
        {
            int old = value;
            value = Wrap(newValue);
            if (old == value)
            {
                return;
            }
            if (listener != null)
            {
                listener.OnValueChange(this, old, value);
            }
            else
            {
                valueChanged?.Invoke(this, new ValueChangeEventArgs(this, old, value));
            }
        }
    }

    /// <summary>A time picker: Hour and Minute; changes reach TimeChanged and the listener.</summary>
    [JavaName("android.widget.TimePicker")]
    public partial class TimePicker : FrameLayout
    {
        int hour;
        int minute;
        IOnTimeChangedListener listener;
        EventHandler<TimeChangedEventArgs> timeChanged;

        public TimePicker(Context context) : base(context)
        {
            SetNow();
        }

        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetNow();
        }

        protected TimePicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            SetNow();
        }

        void SetNow()
        {
            DateTime now = DateTime.Now;
            hour = now.Hour;
            minute = now.Minute;
        }

        public interface IOnTimeChangedListener : IJavaObject
        {
            void OnTimeChanged(TimePicker view, int hourOfDay, int minute);
        }

        public partial class TimeChangedEventArgs : EventArgs
        {
            public TimeChangedEventArgs(TimePicker view, int hourOfDay, int minute)
            {
                View = view;
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public TimePicker View { get; private set; }

            public int HourOfDay { get; private set; }

            public int Minute { get; private set; }
        }

        public event EventHandler<TimeChangedEventArgs> TimeChanged
        {
            add
            {
                listener = null;
                timeChanged += value;
            }
            remove
            {
                timeChanged -= value;
            }
        }

        public void SetOnTimeChangedListener(IOnTimeChangedListener onTimeChangedListener)
        {
            timeChanged = null;
            listener = onTimeChangedListener;
        }

        /// <summary>
        /// Defaults to true here, whereas Android starts from the device locale's 12- or 24-hour
        /// setting.
        /// </summary>
        public bool Is24HourView { get; private set; } = true;

        public void SetIs24HourView(Java.Lang.Boolean is24HourView)
        {
            Is24HourView = is24HourView != null && (bool)is24HourView;
        }

        public int Hour
        {
            get => hour;
            set
            {
                if (value == hour)
                {
                    return;
                }
                hour = Math.Max(0, Math.Min(23, value));
                OnTimeChanged();
            }
        }

        public int Minute
        {
            get => minute;
            set
            {
                if (value == minute)
                {
                    return;
                }
                minute = Math.Max(0, Math.Min(59, value));
                OnTimeChanged();
            }
        }

        public Java.Lang.Integer CurrentHour
        {
            get => (Java.Lang.Integer)(Java.Lang.Object)hour;
            set => Hour = (int)value;
        }

        public Java.Lang.Integer CurrentMinute
        {
            get => (Java.Lang.Integer)(Java.Lang.Object)minute;
            set => Minute = (int)value;
        }

        void OnTimeChanged()
        {
            if (listener != null)
            {
                listener.OnTimeChanged(this, hour, minute);
            }
            else
            {
                timeChanged?.Invoke(this, new TimeChangedEventArgs(this, hour, minute));
            }
        }
    }

    /// <summary>A date picker: Year, Month (0-based), DayOfMonth within MinDate..MaxDate; UpdateDate reaches the listener.</summary>
    [JavaName("android.widget.DatePicker")]
    public partial class DatePicker : FrameLayout
    {
        DateTime date = DateTime.Today;
        long minDate = new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
        long maxDate = new DateTimeOffset(2100, 12, 31, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
        IOnDateChangedListener listener;
        EventHandler<DateChangedEventArgs> dateChanged;

        public DatePicker(Context context) : base(context)
        {
        }

        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected DatePicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public interface IOnDateChangedListener : IJavaObject
        {
            void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth);
        }

        public partial class DateChangedEventArgs : EventArgs
        {
            public DateChangedEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; private set; }

            public int MonthOfYear { get; private set; }

            public int DayOfMonth { get; private set; }
        }

        public event EventHandler<DateChangedEventArgs> DateChanged
        {
            add
            {
                listener = null;
                dateChanged += value;
            }
            remove
            {
                dateChanged -= value;
            }
        }

        public int Year => date.Year;

        /// <summary>The month, 0-based as in Java.</summary>
        public int Month => date.Month - 1;

        public int DayOfMonth => date.Day;

        /// <summary>The date as a .NET date (Xamarin's DateTime property).</summary>
        public DateTime DateTime
        {
            get => date;
            set => UpdateDate(value.Year, value.Month - 1, value.Day);
        }

        public bool CalendarViewShown { get; set; }

        public bool SpinnersShown { get; set; } = true;

        public long MinDate
        {
            get => minDate;
            set
            {
                minDate = value;
                date = ClampDate(date);
            }
        }

        public long MaxDate
        {
            get => maxDate;
            set
            {
                maxDate = value;
                date = ClampDate(date);
            }
        }

        DateTime ClampDate(DateTime d)
        {
            DateTime min = DateTimeOffset.FromUnixTimeMilliseconds(minDate).LocalDateTime.Date;
            DateTime max = DateTimeOffset.FromUnixTimeMilliseconds(maxDate).LocalDateTime.Date;
            if (d < min)
            {
                return min;
            }
            if (d > max)
            {
                return max;
            }
            return d;
        }

        static DateTime Make(int year, int month, int dayOfMonth)
        {
            // As java.util.Calendar (lenient): months and days roll over.
            return new DateTime(year, 1, 1).AddMonths(month).AddDays(dayOfMonth - 1);
        }

        /// <summary>Sets the date without calling the listener, then keeps the listener.</summary>
        public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
        {
            date = ClampDate(Make(year, monthOfYear, dayOfMonth));
            dateChanged = null;
            listener = onDateChangedListener;
        }

        /// <summary>Sets the date (the device's pick too); the listener runs if it changed.</summary>
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            DateTime next = ClampDate(Make(year, month, dayOfMonth));
            if (next == date)
            {
                return;
            }
            date = next;
            if (listener != null)
            {
                listener.OnDateChanged(this, date.Year, date.Month - 1, date.Day);
            }
            else
            {
                dateChanged?.Invoke(this, new DateChangedEventArgs(date.Year, date.Month - 1, date.Day));
            }
        }

        public void SetOnDateChangedListener(IOnDateChangedListener onDateChangedListener)
        {
            dateChanged = null;
            listener = onDateChangedListener;
        }
    }
}
