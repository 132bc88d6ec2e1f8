/*
 * Unit a product's quantity is measured in; Piece is value 0.
 */
namespace SelmeTia.Models.MedicineDB
{
    public enum ProductUnitType
    {
        Piece,
        Other,
        Liter,
        MilliLiter,
        Gram,
        MilliGram
    }
}
