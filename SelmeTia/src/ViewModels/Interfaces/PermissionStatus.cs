/*
 * Permission states; NotSet is an alias of Unknown, the default value.
 */
namespace SelmeTia.ViewModels.Interfaces
{
    public enum PermissionStatus
    {
        Unknown,
        NotRequested,
        Granted,
        Denied,
        NotSet = Unknown,
    }
}
