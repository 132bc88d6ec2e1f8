/*
 * Names the app destinations a router path can open, passed as the PathOptions argument of
 * IRouter.OpenPath. Unknown comes first, so it is the default value.
 */
namespace SelmeTia.Util
{
    public enum PathOptions
    {
        Unknown,

        IntakeHistoryMoment,
        IntakeMoments,
        MomentEdit,
        SetAllTakenOfHistoryMoment,
        SetAllNotTakenOfHistoryMoment,
        IntakeTimePopup,
        IntakeHistoryWeekSchedule,

        GettingStartedWelcome,

        PharmacyHome,
        PharmacyOrder,
        PharmacyNewOrder,

        PushResponse,

        MedicineStock,

        DashboardMessage,

        MedicineDetail,
        ProductDetail,
        AddMedicine,
        MedicineSearch,
        MedicineSearchAddManual,
        MedicineScan,
        AppStore,

        Diary,
        Insights,

        MedicineOverview,
        Settings,
        Backup,
        ShareSelmeTia,
        MedicineMomentSelectSetup,
        ExampleNotification,

        MedicalRecord,

        AccountLogin,
        AccountRegister,
        AccountRegisterOrLogin,
        AccountGenericData,
        AccountMedicalData,
        AccountLabResults,
        AccountMedicalComplaints,
        AccountChangePassword,

        PicturesTakePicture,
        PicturesGetPicture,
        PicturesRemovePicture,

        Profile,

        DashboardRetentionAction,

        ShopWebview,

        /// <summary>
        /// The members below are aliases. Each shares the value of the member it names, so the two
        /// compare equal and one switch cannot have a case label for both. Members get sequential
        /// values from zero, so inserting a member above would shift every later value and alias.
        /// </summary>
        CameraPicture = PicturesTakePicture,
        LocalPicture = PicturesGetPicture,
        Pharmacy = PharmacyHome,
        EditAlarm = MomentEdit,
        MedicalComplaints = AccountMedicalComplaints,
        MedicineMoment = MomentEdit,
        open = DashboardMessage,
    }
}
