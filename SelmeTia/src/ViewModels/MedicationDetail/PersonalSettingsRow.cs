/*
 * Rows of the personal settings section for a medication.
 */
namespace SelmeTia.ViewModels.MedicationDetail
{
    public enum PersonalSettingsRow
    {
        Nickname, Prescriber, Colors, ExpirationDate
    }
}
