/*
 * Lists the kinds of dashboard retention cards, each pinned to an explicit integer from 0 to 29.
 */
namespace SelmeTia.Controllers.Dashboard
{
    public enum DashboardRetentionCardObjectId
    {
        /// <summary>
        /// The explicit values keep each name on its number, so new members belong at the end.
        /// Default is 0, which is the value of an unset field of this type.
        /// </summary>
        Default = 0,
        NoMedicine = 1,
        EmptyMoments = 2,
        NoAlarm = 3,
        NoStock = 4,
        NoPharmacy = 5,
        EmptyDossier = 6,
        NoBackup = 7,
        ShareSelmetia = 8,
        EnableAlarms = 9,
        NextMedicineHelp = 10,
        GettingStartedStock = 11,
        GettingStartedPharmacy = 12,
        AskTour = 13,
        AskReview = 14,
        KeepTrackOfIntakes = 15,
        NoOrder = 16,
        AskSuccessOnboarding = 17,
        ResponseSuccessOnboarding = 18,
        NoPrescriber = 19,
        FirstPharmacySet = 20,
        Profile = 21,
        Insights = 22,
        Newsletter = 23,
        Forum = 24,
        AskSatisfaction = 25,
        AskFeedback = 26,
        MedicineInfo = 27,
        IntakeNotTaken = 28,
        ReadyForUse = 29
    }
}
