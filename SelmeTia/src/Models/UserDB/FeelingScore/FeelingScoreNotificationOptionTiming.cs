/*
 * Lists reminder lead times and formats each as its minute count followed by the localised minutes
 * word. For example, Minutes15 gives "15 " plus that word. Any value outside the four members
 * throws ArgumentOutOfRangeException.
 */
using System;

namespace SelmeTia.Models.UserDB.FeelingScore
{
    public enum FeelingScoreNotificationOptionTiming
    {
        /// <summary>
        /// The first member is 0, so a default or unparsed timing is Minutes5.
        /// </summary>
        Minutes5,
        Minutes15,
        Minutes30,
        Minutes60
    }

    public static class FeelingScoreNotificationOptionTimingExtensions
    {
        public static string StringValue(this FeelingScoreNotificationOptionTiming optionTiming)
        {
            switch (optionTiming)
            {
                case FeelingScoreNotificationOptionTiming.Minutes5:
                    return $"5 {FeelingScoreResources.FeelingScoreNotificationOptionTimingMinutes}";
                case FeelingScoreNotificationOptionTiming.Minutes15:
                    return $"15 {FeelingScoreResources.FeelingScoreNotificationOptionTimingMinutes}";
                case FeelingScoreNotificationOptionTiming.Minutes30:
                    return $"30 {FeelingScoreResources.FeelingScoreNotificationOptionTimingMinutes}";
                case FeelingScoreNotificationOptionTiming.Minutes60:
                    return $"60 {FeelingScoreResources.FeelingScoreNotificationOptionTimingMinutes}";
                default:
                    throw new ArgumentOutOfRangeException(nameof(optionTiming), optionTiming, null);
            }
        }
    }
}
