/*
 * Order overview sections; the last three names alias ContactInfo, AddressInfo and Comment.
 */
namespace SelmeTia.ViewModels
{
    public enum OrderOverViewSection
    {
        Header, ContactInfo, AddressInfo, Medicines, Comment,
        CustomerInfo = ContactInfo, Address = AddressInfo, Comments = Comment
    }

}
