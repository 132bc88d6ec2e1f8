/*
 * Account kinds for authentication; Login is an alias sharing Existing's value.
 */
namespace SelmeTia.ViewModels.Authentication
{
    public enum AccountType
    {
        Both, New, Existing, Locked,
        Login = Existing
    }
}
