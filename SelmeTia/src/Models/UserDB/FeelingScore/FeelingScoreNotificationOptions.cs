/*
 * Persists the feeling-score reminder settings as three enum-name strings in KeyValueStore. Save
 * writes the names, and GetSavedSettings parses them back into a new instance.
 */
using System;

namespace SelmeTia.Models.UserDB.FeelingScore
{
    public class FeelingScoreNotificationOptions
    {
        private const string ValueKey = "FeelingScoreNotificationOptions_Value";
        private const string TimingKey = "FeelingScoreNotificationOptions_Timing";
        private const string DayKey = "FeelingScoreNotificationOptions_Day";

        public FeelingScoreNotificationOption Value { get; set; }
        public FeelingScoreNotificationOptionTiming Timing { get; set; }
        public Day Day { get; set; }


        public static FeelingScoreNotificationOptions GetSavedSettings()
        {
            // Both value and timing must parse, or else a default instance is returned: None,
            // Minutes5 and Day's default.
            if (Enum.TryParse(KeyValueStore.GetStringValue(ValueKey), out FeelingScoreNotificationOption option)
                && Enum.TryParse(KeyValueStore.GetStringValue(TimingKey), out FeelingScoreNotificationOptionTiming timing)
            )
            {
                // A failed Day parse is ignored and leaves Day at its default, while the other two
                // values are kept.
                Enum.TryParse(KeyValueStore.GetStringValue(DayKey), out Day day);
                return new FeelingScoreNotificationOptions { Value = option, Timing = timing, Day = day };
            }
            return new FeelingScoreNotificationOptions();
        }

        public void Save()
        {
            // Stores enum names from ToString. For an aliased value, whichever name .NET prints
            // still parses back to the same value.
            KeyValueStore.SetValue(ValueKey, Value.ToString());
            KeyValueStore.SetValue(TimingKey, Timing.ToString());
            KeyValueStore.SetValue(DayKey, Day.ToString());
        }
    }
}
