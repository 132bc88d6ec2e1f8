/*
 * Base for activities that react to global AppState changes. Each instance checks the current
 * state when started and listens for updates only between OnStart and OnStop. A change to a locked
 * state opens AppLockedActivity for a result, and any result other than Ok closes this activity.
 * When the static DeviceShouldBeReset flag is set, the user gets a persistent prompt to restart
 * the app instead.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SelmeTia.State;
using SelmeTia.State.App;



namespace SelmeTia.Droid.Components.Generic.Activities
{
    public abstract class SelmeTiaAzureActivity : BaseActivity, IAppStateUpdateListener
    {
        public static int RequestCodeAzureLockscreen = 901;
        /// <summary>
        /// Static, so it is shared by all activities in the process; once it is true, every later
        /// state change shows the restart prompt instead of the lock screen.
        /// </summary>
        public static bool DeviceShouldBeReset = false;

        /// <summary>
        /// States are compared by type only, so two objects of the same state class count as no
        /// change; the value is kept across a stop and start of the same instance.
        /// </summary>
        private AppState _lastKnownState;


        protected override void OnStart()
        {
            base.OnStart();

            // The current state is handled before subscribing, so a change that happened while the
            // activity was stopped is acted on at once.
            AppStateChanged(AppState.Current);

            AppState.UpdateListeners += this;
        }



        protected override void OnStop()
        {
            AppState.UpdateListeners -= this;

            base.OnStop();
        }



        public virtual void AppStateChanged(AppState newState)
        {
            // Two nulls also count as unchanged.
            if (newState?.GetType() == _lastKnownState?.GetType())
            {
                return; // quit when state hasn't changed
            }

            _lastKnownState = newState;

            if (DeviceShouldBeReset)
            {
                SnackbarKillApp();
            }
            else if (newState is LockedState)
            {
                StartActivityForResult(new Intent(this, typeof(AppLockedActivity)), RequestCodeAzureLockscreen);
            }
        }



        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // if the lock screen activity is opened, and it returns anything but success, close this activity
            if (requestCode == RequestCodeAzureLockscreen)
            {
                // Any result but Ok, including the user backing out of the lock screen, closes
                // this activity.
                if (resultCode != Result.Ok)
                {
                    Finish();
                }

                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }



        private void SnackbarKillApp()
        {
            // The indefinite snackbar stays until the user acts on it. Its action opens the
            // dialog, whose only button shows the snackbar again, so the prompt keeps cycling
            // while the app stays open.
            var snackbar = Snackbar.Make(FindViewById(Android.Resource.Id.Content), "Sluit app alstublieft", Snackbar.LengthIndefinite);
            snackbar.SetAction("Hoe?", (view) => DialogKillApp());
            snackbar.Show();
        }



        private void DialogKillApp()
        {
            new Android.App.AlertDialog.Builder(this)
                .SetMessage("Om de stabiliteit van de app te kunnen garanderen vragen wij u SelmeTia nu opnieuw op te starten.\n\n" +
                            "U kunt dit doen door in de lijst met recente apps SelmeTia opzij of omhoog te vegen.")
                .SetPositiveButton("Oke", (e, args) => SnackbarKillApp())
                .SetCancelable(false)
                .Show();
        }
    }
}
