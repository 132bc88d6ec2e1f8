namespace SelmeTia
{
    namespace Models.Helpers
    {
        // OnlyOnce, Daily and Weekly are the Android app's names of None, Day and Week.
        public enum NotificationRepeat
        {
            None,
            Day,
            Week,
            /// <summary>
            /// The aliases share values, so ToString may give either name for 0, 1 or 2.
            /// </summary>
            OnlyOnce = None,
            Daily = Day,
            Weekly = Week
        }
    }
}
