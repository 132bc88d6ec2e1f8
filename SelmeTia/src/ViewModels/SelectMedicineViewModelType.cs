/*
 * Modes of a select-medicine view model; Default has value zero.
 */
namespace SelmeTia.ViewModels
{
    public enum SelectMedicineViewModelType
    {
        Default,
        Intake,
        Stock
    }
}
