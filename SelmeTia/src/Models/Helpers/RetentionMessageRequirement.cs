/*
 * Condition a retention message needs; Always (0) places no condition.
 */
namespace SelmeTia.Models.Helpers
{
    public enum RetentionMessageRequirement
    {
        Always,
        NoMedication,
        LessThan60pTaken,
        NoAccount,
        NoOrders,
        NoStock,
        NoPharmacy
    }
}
