namespace SelmeTia.ViewModels
{
    public enum OrderOverViewSection
    {
        Header, ContactInfo, AddressInfo, Medicines, Comment
    }

}
