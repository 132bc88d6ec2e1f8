namespace SelmeTia.Models.Helpers
{
    // The action after a retention trigger (post-trigger action); None (0) is what an intent without one carries.
    public enum RetentionPtad
    {
        /// <summary>
        /// None must stay first so it keeps value 0, the value an intent without an action carries.
        /// </summary>
        None,
        AppStore,
        Diary,
        MedicalRecord,
        Medicines,
        Pharmacy,
        Settings,
        IntakeOverview,
        SomeIntake,
        Dialog,
        MorePage,
        PharmacyPage,
        PillIntakeResult,
        ProfilePage
    }
}
