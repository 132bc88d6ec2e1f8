/*
 * Kinds of local notification, numbered by position from Moment as 0, so inserting a member
 * renumbers all later ones. MorningSummary and GeneralRetention share the numbers of DailySummary
 * (5) and Retention (8), so parsing either name gives the same value.
 */
namespace SelmeTia
{
    namespace Models.Helpers
    {
        // MorningSummary and GeneralRetention are the Android app's names of DailySummary and Retention.
        public enum NotificationType
        {
            Moment,
            MomentSnooze,
            History,
            InitialStart,
            MaxWarning,
            DailySummary,
            WeeklySummary,
            Feeling,
            Retention,
            MijnOmgevingSyncWakeUp,
            MedicationBefore,
            MedicationWith,
            MedicationAfter,
            PrescriptionIncrease,
            AdherencePrompt,
            ConditionPrompt,
            EducationProgress_1,
            EducationProgress_2,
            EndOfEducation,
            TestNotification,
            MorningSummary = DailySummary,
            GeneralRetention = Retention
        }
    }
}
