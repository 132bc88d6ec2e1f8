namespace SelmeTia.ViewModels
{
    public enum ViewModelOrderType
    {
        Email,
        Ezorg,
        SelmeTia
    }
}
