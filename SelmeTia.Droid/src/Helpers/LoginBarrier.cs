using Android.App;
using Android.Content;
using SelmeTia.Droid.Components.Profile.Activities;
using SelmeTia.Services.Account;
using SelmeTia.ViewModels.Authentication;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Keeps a screen that needs an account from users who are not logged in: they are asked to log in or register, or leave the screen.
    /// </summary>
    public static class LoginBarrier
    {
        /// <summary>
        /// Resolved from the container on every read, so it reflects the account state at the
        /// moment of the call.
        /// </summary>
        public static bool IsLoggedIn
        {
            get { return SelmeTia.DI.Container.Resolve<IAccountService>().IsLoggedIn(); }
        }

        /// <summary>
        /// Shows, when the user is not logged in, a dialog with the title and message; "Inloggen" opens logging in or registering,
        /// "Annuleren" closes the activity. Returns whether the user is logged in.
        /// </summary>
        public static bool ShowLoginBarrier(Activity activity, string title, string message)
        {
            if (IsLoggedIn)
                return true;

            // The dialog does not block the caller. This method returns false at once, so the
            // caller has to stop its own screen setup. The dialog is not cancelable: back and
            // outside taps cannot dismiss it, and the user must pick one of the two buttons.
            new AlertDialog.Builder(activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton("Inloggen", (sender, args) =>
                {
                    // AccountType.Both lets the user either log in or create an account.
                    activity.StartActivity(LoginOrRegisterActivity.NewIntent(activity, AccountType.Both));
                })
                .SetNegativeButton("Annuleren", (sender, args) => activity.Finish())
                .SetCancelable(false)
                .Show();

            return false;
        }
    }
}
