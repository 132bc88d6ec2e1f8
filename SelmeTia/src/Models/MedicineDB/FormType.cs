/*
 * Dosage form of a medicine; Pieces, value 0, is the default.
 */
namespace SelmeTia.Models.MedicineDB
{
    public enum FormType
    {
        Pieces,
        Injection,
        Droplet,
        Inhalation,
        Ointment,
        FTU,
        ML,
        NA
    }
}
