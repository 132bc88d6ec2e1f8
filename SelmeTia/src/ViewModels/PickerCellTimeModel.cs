namespace SelmeTia.ViewModels
{
    /// <summary>
    ///     A time of day in a time picker row; two are equal when they show the same hour and minute.
    /// </summary>
    public class PickerCellTimeModel
    {
        public int Hour { get; set; }
        public int Minute { get; set; }
        public string TimeString { get; set; }

        /// <summary>
        /// TimeString plays no part in equality. Two nulls are equal, and null never equals an
        /// instance.
        /// </summary>
        public static bool operator ==(PickerCellTimeModel lhs, PickerCellTimeModel rhs)
        {
            return lhs?.Hour == rhs?.Hour && lhs?.Minute == rhs?.Minute;
        }

        public static bool operator !=(PickerCellTimeModel lhs, PickerCellTimeModel rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return obj is PickerCellTimeModel other && this == other;
        }

        public override int GetHashCode()
        {
            // Minutes since midnight, e.g. 9:30 gives 570. Times that are equal get the same hash.
            return Hour * 60 + Minute;
        }
    }
}
