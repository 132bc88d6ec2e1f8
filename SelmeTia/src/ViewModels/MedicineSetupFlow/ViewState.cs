/*
 * Steps of the medicine setup flow. NotSet comes first, so it is the default value of any
 * unassigned field.
 */
namespace SelmeTia.ViewModels.MedicineSetupFlow
{
    public enum ViewState
    {
        NotSet,
        SelectMedicine,
        SelectMoment,
        SelectAmounts,
        SelectFrequency,
        SelectPeriod,
        MomentAmountFrequencyPeriodSummary,
        NotificationPermissions,
        Completed,
        RequestNotificationPermissionsExplanation,
        DeniedNotificationPermissions,
    }
}
