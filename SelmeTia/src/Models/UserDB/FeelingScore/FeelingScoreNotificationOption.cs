/*
 * Lists when feeling-score notifications can fire and gives each choice a localized display string
 * from FeelingScoreResources. Three members are aliases that share a numeric value with another
 * member, so the display lookup covers them through their targets.
 */
using System;

namespace SelmeTia.Models.UserDB.FeelingScore
{
    public enum FeelingScoreNotificationOption
    {
        None,
        /// <summary>
        /// The obsolete members keep their places because members are numbered implicitly from
        /// zero. Removing them would shift every later value, for example EvenSpreadThree from 3 to
        /// 1.
        /// </summary>
        [Obsolete("Not relevant after changes to notification implementation.")]
        BeforeIntake,
        [Obsolete("Not relevant after changes to notification implementation.")]
        AfterIntake,
        EvenSpreadThree,
        EvenSpreadFive,
        EveryDay,
        EveryWeek,
        OnWeekday,
        OnLastAllergyAttack,
        OnAllergyAttack,
        OnMedicineUsage,
        /// <summary>
        /// Each alias has the same numeric value as its target: Off is 0, DailyAt is 5 and WeeklyAt
        /// is 6. At run time an alias cannot be told apart from its target and compares equal to
        /// it.
        /// </summary>
        Off = None,
        DailyAt = EveryDay,
        WeeklyAt = EveryWeek
    }

    public static class FeelingScoreNotificationOptionExtensions
    {
        public static string StringValue(this FeelingScoreNotificationOption value)
        {
            // Aliases have no case of their own and cannot have one, because a duplicate case
            // value does not compile. DailyAt, for example, goes through the EveryDay case.
            switch (value)
            {
                case FeelingScoreNotificationOption.None:
                    return FeelingScoreResources.FeelingScoreNotificationOptionNone;
                // The obsolete members are still mapped, so a value of 1 or 2 gets a string
                // instead of throwing.
                case FeelingScoreNotificationOption.BeforeIntake:
                    return FeelingScoreResources.FeelingScoreNotificationOptionBeforeIntake;
                case FeelingScoreNotificationOption.AfterIntake:
                    return FeelingScoreResources.FeelingScoreNotificationOptionAfterIntake;
                case FeelingScoreNotificationOption.EvenSpreadThree:
                    return FeelingScoreResources.FeelingScoreNotificationOptionEvenSpreadThree;
                case FeelingScoreNotificationOption.EvenSpreadFive:
                    return FeelingScoreResources.FeelingScoreNotificationOptionEvenSpreadFive;
                case FeelingScoreNotificationOption.EveryDay:
                    return FeelingScoreResources.FeelingScoreNotificationOptionEveryDay;
                case FeelingScoreNotificationOption.EveryWeek:
                    return FeelingScoreResources.FeelingScoreNotificationOptionEveryWeek;
                case FeelingScoreNotificationOption.OnWeekday:
                    return FeelingScoreResources.FeelingScoreNotificationOptionOnWeekday;
                case FeelingScoreNotificationOption.OnLastAllergyAttack:
                    return FeelingScoreResources.FeelingScoreNotificationOptionOnLastAllergyAttack;
                case FeelingScoreNotificationOption.OnAllergyAttack:
                    return FeelingScoreResources.FeelingScoreNotificationOptionOnAllergyAttack;
                case FeelingScoreNotificationOption.OnMedicineUsage:
                    return FeelingScoreResources.FeelingScoreNotificationOptionOnMedicineUsage;
                // This is reached only for integers cast to the enum that fall outside 0 to 10,
                // such as 11.
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }
}
