/*
 * Order channels. EzOrg aliases Ezorg, which is 1, so SelmeTia gets value 2.
 */
namespace SelmeTia.ViewModels
{
    public enum ViewModelOrderType
    {
        Email,
        Ezorg,
        EzOrg = Ezorg,
        SelmeTia
    }
}
