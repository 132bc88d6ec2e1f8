/*
 * Sections of medication detail. The aliases share values with existing members, so UserProduct
 * and AddMedication both equal AddUserProduct.
 */
namespace SelmeTia.ViewModels.MedicationDetail
{
    public enum MedicationDetailSectionType
    {
        Stock,
        Moments,
        MedicineInfo,
        AddUserProduct,
        PersonalSettings,
        Notes,
        InfoItems,
        MedicationInfo = MedicineInfo,
        AddMedication = AddUserProduct,
        UserProduct = AddUserProduct,
        Information = InfoItems,
    }

}
