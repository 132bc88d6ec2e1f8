using Android.App;
using Android.OS;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.Profile.Fragments;
using SelmeTia.State.App;
using SelmeTia.ViewModels.Authentication;

namespace SelmeTia.Droid.Components.Generic.Activities
{
    /// <summary>
    /// Shown while the app is locked (the core's LockedState: the login of the account was revoked): the user logs
    /// in again. Answers Result.Ok once the app runs again, anything else when the user leaves.
    /// </summary>
    [Activity(Label = "SelmeTia", Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = Android.Views.SoftInput.AdjustResize)]
    public class AppLockedActivity : BaseActivity, IAppStateUpdateListener
    {
        private AbstractViewFragment _fragment;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.LayoutGenericFragmentHost);

            // After a recreate, the fragment manager already holds the restored fragment. It is
            // reused so that a second login fragment is not stacked on it.
            _fragment = SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) as AbstractViewFragment;
            if (_fragment == null)
            {
                _fragment = LoginOrRegisterFragment.NewInstance(AccountType.Locked);

                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.fragmentContainer, _fragment)
                    .CommitAllowingStateLoss();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            AppState.UpdateListeners += this;
            // Checks the current state at once, so the activity still finishes if the app was
            // unlocked while it was stopped.
            AppStateChanged(AppState.Current);
        }

        protected override void OnStop()
        {
            AppState.UpdateListeners -= this;

            base.OnStop();
        }

        public void AppStateChanged(AppState newState)
        {
            // logged in again: the app loads and runs again
            if (newState is RunningState)
            {
                // The state change can arrive off the main thread, so the result and Finish are
                // posted to the UI thread.
                RunOnUiThread(() =>
                {
                    SetResult(Result.Ok);
                    Finish();
                });
            }
        }

        public override void OnBackPressed()
        {
            // Back leaves only when the fragment allows it, or when there is no fragment.
            if (_fragment?.CanDismiss ?? true)
            {
                base.OnBackPressed();
            }
        }
    }
}
