namespace SelmeTia.Models.UserDB
{
    // A module link as a ContentModule keeps it.
    public class ContentModuleLink : ModuleLink
    {
    }
}
