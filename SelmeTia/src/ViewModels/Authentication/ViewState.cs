/*
 * Steps of the authentication screen. NotSet comes first, so it is the default value of any
 * unassigned ViewState field.
 */
namespace SelmeTia.ViewModels.Authentication
{
    public enum ViewState
    {
        NotSet,
        Locked,
        LoginOrRegister,
        VerifyEmail,
        EnterPhoneNumber,
        VerifyPhoneNumber,
        CreatePassword,
        ThereCanBeOnlyOne,
        ConfirmOverwrite,
        Login,
        PullBackup,
        Summary,
        Completed,
    };
}
