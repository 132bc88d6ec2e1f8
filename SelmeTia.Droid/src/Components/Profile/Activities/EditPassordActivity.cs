/*
 * A dialog-styled screen, also reachable through the selmetia account changePassword link, where
 * the user changes their password. The positive button runs CheckPasswords, which validates the
 * three fields in order and stops at the first problem. Only after all checks pass does it show a
 * progress dialog and call IAuthenticationService.UpdateAccount with the current username, the new
 * password and the old password. When that call completes, one of three result dialogs is shown.
 */
using SelmeTia.Api;
using SelmeTia.Droid.Components.Generic.Activities;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Autofac;
using SelmeTia.Services.Account;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace SelmeTia.Droid.Components.Profile.Activities
{
    [Activity(
        ParentActivity = typeof(SelmeTiaActivity),
        Label = "SelmeTia",
        Theme = "@style/Theme.AppCompat.Light.Dialog",
        NoHistory = true)
    ]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
        DataScheme = "selmetia",
        DataHost = "account",
        DataPathPrefix = "/changePassword")]
    public class EditPasswordActivity : SelmeTiaSecureActivity
    {
        EditText etOldPassword, etNewPassword, etRepeatPassword;
        Button btnNegative, btnPositive;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutPopupChangePassword);

            Title = AuthenticationResources.ChangePasswordTitle;
            
            // -1 and -2 are MatchParent and WrapContent: the dialog spans the full screen width,
            // and its height fits the content.
            Window.SetLayout(-1, -2);

            etOldPassword = FindViewById<EditText>(Resource.Id.edit_password);
            etNewPassword = FindViewById<EditText>(Resource.Id.edit_current_password);
            etRepeatPassword = FindViewById<EditText>(Resource.Id.edit_current_password_again);
            btnNegative = FindViewById<Button>(Resource.Id.negative);
            btnPositive = FindViewById<Button>(Resource.Id.positive);

            btnNegative.Click += delegate
            {
                Finish();
            };
            btnPositive.Click += delegate { CheckPasswords(); };
        }

        // The checks run in a fixed order and each one returns early. First the old password is
        // rejected if it is under 8 characters, then the new password, then a mismatch between new
        // and repeat. For example, a 7-character old password stops at the first check even when
        // the other fields are fine.
        void CheckPasswords()
        {
            etRepeatPassword.Error = null;
            etNewPassword.Error = null;
            etRepeatPassword.Error = null;
            
            //Check current password.
            if (etOldPassword.Text.Length < 8)
            {
                etOldPassword.Error = AuthenticationResources.ChangePasswordErrorCurrentPasswordTooShort;
                etOldPassword.RequestFocus();
                return;
            }

            // A short new password gets an alert dialog plus an error on the repeat field, but
            // focus does not move.
            if (etNewPassword.Text.Length < 8)
            {
                new AlertDialog.Builder(this)
                    .SetMessage(AuthenticationResources.ChangePasswordErrorNewPasswordTooShort)
                    .SetPositiveButton(Resource.String.ok, delegate { })
                    .Show();

                etRepeatPassword.Error = AuthenticationResources.ChangePasswordErrorRepeatPasswordTooShort;
                return;
            }

            // The comparison is exact and case-sensitive, so "Secret12" and "secret12" count as
            // different.
            if (etNewPassword.Text != etRepeatPassword.Text)
            {
                etRepeatPassword.Error = AuthenticationResources.ChangePasswordErrorNewRepeatDifferent;
                etRepeatPassword.RequestFocus();
                return;
            }

            //No errors, update password!
            ProgressDialog dialog = new ProgressDialog(this);
            dialog.SetMessage(AuthenticationResources.ChangePasswordBusyDialog);
            dialog.Show();

            // The service is resolved from the app-wide Autofac lifetime scope rather than a scope
            // tied to this screen.
            ILifetimeScope scope = SelmeTia.DI.Container.GlobalLifetimeScope;

            IAuthenticationService authenticationService = scope.Resolve<IAuthenticationService>();
            // The continuation is scheduled on the synchronization context captured on the click
            // thread, which is the UI thread. That is why it can dismiss the progress dialog and
            // show alerts.
            authenticationService.UpdateAccount(MedApi.Username, etNewPassword.Text, etOldPassword.Text)
                .ContinueWith(
                    t =>
                    {
                        dialog.Dismiss();

                        switch (t.Result)
                        {
                            case UpdateResult.OK:
                                // Only success finishes the activity, and only after the user
                                // confirms the alert; every failure leaves the screen open for
                                // another try.
                                new AlertDialog.Builder(this)
                                    .SetMessage(AuthenticationResources.ChangePasswordSuccesMessage)
                                    .SetPositiveButton(Resource.String.ok, (sender, args) => { Finish(); })
                                    .Show();
                                break;

                            case UpdateResult.BadLoginCredentials:
                                new AlertDialog.Builder(this)
                                    .SetMessage(AuthenticationResources.ChangePasswordInvalidCredentialsMessage)
                                    .SetPositiveButton(Resource.String.ok, delegate { })
                                    .Show();
                                break;

                            case UpdateResult.CouldNotConnect:
                            case UpdateResult.Error:
                                new AlertDialog.Builder(this)
                                    .SetMessage(AuthenticationResources.ChangePasswordFailedMessage)
                                    .SetPositiveButton(Resource.String.ok, delegate { })
                                    .Show();
                                break;
                            // Any other result just dismisses the progress dialog and shows no
                            // message.
                            default:
                                break;
                        }

                    },
                    TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
