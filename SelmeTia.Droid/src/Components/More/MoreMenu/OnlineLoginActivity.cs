using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Api;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.More.MoreMenu
{
    /// <summary>
    /// Logs in on the SelmeTia website with this phone: the user enters the code the website shows (its QR code holds the same code).
    /// </summary>
    [Activity(Label = "OnlineLoginActivity")]
    public class OnlineLoginActivity : SelmeTiaSecureActivity
    {
        private EditText etOnlineLoginCode;
        private Button btnOnlineLogin;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_online_login);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Online inloggen";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            FindViewById<TextView>(Resource.Id.txtOnlineLoginExplanation).Text =
                "Ga op uw computer naar de website van SelmeTia en kies 'Inloggen met de app'. Vul hieronder de code in die de website toont.";

            etOnlineLoginCode = FindViewById<EditText>(Resource.Id.etOnlineLoginCode);
            btnOnlineLogin = FindViewById<Button>(Resource.Id.btnOnlineLogin);
            btnOnlineLogin.Text = "Inloggen";
            btnOnlineLogin.Click += (sender, args) => Login();
        }

        private void Login()
        {
            // Null text stays null and is caught by the check below, as is a code of only spaces.
            var code = etOnlineLoginCode.Text?.Trim();
            if (string.IsNullOrEmpty(code))
            {
                etOnlineLoginCode.Error = "Vul de code van de website in";
                return;
            }

            // Logged only for a non-empty code, before the request is sent.
            AnalyticsSDkHelper.Instance.LogEvent("online_login");

            var progressDialog = ProgressDialog.Show(this, null, "Bezig met inloggen", true);

            // The continuation runs on the UI thread, so it can touch views and dialogs.
            MedApi.Instance().AccountQRLogin(code).ContinueWith(t =>
            {
                // Once the activity is finishing or destroyed, nothing is shown and the progress
                // dialog is left as is.
                if (IsFinishing || IsDestroyed)
                {
                    return;
                }

                progressDialog.Dismiss();

                // Any failure gets the same invalid-or-expired message; the exception goes only to
                // the log.
                if (t.IsFaulted)
                {
                    Logger.Log(t.Exception);
                    new AlertDialog.Builder(this)
                        .SetTitle("Inloggen mislukt")
                        .SetMessage("De code is niet geldig of verlopen. Vraag op de website een nieuwe code aan en probeer het opnieuw.")
                        .SetPositiveButton(Android.Resource.String.Ok, (a, b) => { })
                        .Show();
                    return;
                }

                // Not cancelable: the only way out is OK, which closes this screen.
                new AlertDialog.Builder(this)
                    .SetTitle("Ingelogd")
                    .SetMessage("U bent nu ingelogd op de website van SelmeTia.")
                    .SetPositiveButton(Android.Resource.String.Ok, (a, b) => Finish())
                    .SetCancelable(false)
                    .Show();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
