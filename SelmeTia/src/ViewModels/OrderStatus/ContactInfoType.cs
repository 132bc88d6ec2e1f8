/*
 * Contact info kinds for order status: a person or an address.
 */
namespace SelmeTia.ViewModels.OrderStatus
{
    public enum ContactInfoType
    {
        Person, Address
    }
}
