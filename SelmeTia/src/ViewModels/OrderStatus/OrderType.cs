/*
 * Order kinds: either medication or a photo, with Medication being zero.
 */
namespace SelmeTia.ViewModels.OrderStatus
{
    public enum OrderType
    {
        Medication, Photo
    }
}
