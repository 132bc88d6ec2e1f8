using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;

namespace SelmeTia.Droid.Components.Generic.Activities
{
    /// <summary>
    /// The launcher: opens the main screen, which sends a user who has not accepted the privacy policy to getting started.
    /// </summary>
    [Activity(Label = "SelmeTia", MainLauncher = true, NoHistory = true, Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SplashActivity : AppCompatActivity
    {
        /// <summary>
        /// Request code of the dynamic link landing page (InviteHelper).
        /// </summary>
        public const int DL_LANDING_RCODE = 902;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            StartActivity(new Intent(this, typeof(SelmeTiaActivity)));
            // Finishing at once, together with NoHistory, keeps this screen off the back stack, so
            // Back on the main screen leaves the app.
            Finish();
        }
    }
}
