namespace SelmeTia.Database.CloudSyncMigration.OldModels
{
    // The retention card keys as the pre-0.31 database stored them in a card's ObjectId;
    // AzureMigration turns the number into the key's name.
    public enum DashboardRetentionCardObjectId
    {
        /// <summary>
        /// The stored data fixes these numbers. A new key needs an unused number, and changing an
        /// existing one would turn old cards into a different key.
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
