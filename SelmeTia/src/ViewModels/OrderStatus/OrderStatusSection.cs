/*
 * Sections of the order status view, valued in declaration order.
 */
namespace SelmeTia.ViewModels.OrderStatus
{
    public enum OrderStatusSection
    {
        Header, ContactInfo, OrderStates, Photo, Medicines
    }
}
