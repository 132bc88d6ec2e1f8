using System.Threading.Tasks;
using Android.OS;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.ViewModels.GettingStarted;
using SelmeTia.ViewModels.Interfaces;

namespace SelmeTia.Droid.Components.GettingStarted
{
    /// <summary>
    /// Shown over the timeline while new users are blocked (remote config onboarding_blocked): the app is only for
    /// existing users; they can switch to the new app or log in after all.
    /// </summary>
    public class GettingStartedBlockedFragment : AbstractRecyclerViewWithHeaderFragment
    {
        private const string KeyRemoveWhenLoggedIn = "removeWhenLoggedIn";

        private readonly GSNewOrExistingUserViewModel _viewModel = new GSNewOrExistingUserViewModel();

        protected override IHeaderViewModel ViewModel => _viewModel;

        /// <param name="removeWhenLoggedIn">Whether the fragment removes itself once the user logged in (else its activity finishes).</param>
        public static GettingStartedBlockedFragment NewInstance(bool removeWhenLoggedIn)
        {
            var fragment = new GettingStartedBlockedFragment { Arguments = new Bundle() };
            fragment.Arguments.PutBoolean(KeyRemoveWhenLoggedIn, removeWhenLoggedIn);
            return fragment;
        }

        protected override void OnDatabaseConnected()
        {
            // A pending completion source is kept on reconnect, so LoggedIn is hooked up once per
            // login.
            if (_viewModel.CompletionSource == null || _viewModel.CompletionSource.Task.IsCompleted)
            {
                _viewModel.CompletionSource = new TaskCompletionSource<string>();
                // The continuation may run off the UI thread. A detached fragment has no activity,
                // so nothing happens. Faulted or cancelled tasks do not count as a login.
                _viewModel.CompletionSource.Task.ContinueWith(t => Activity?.RunOnUiThread(LoggedIn), TaskContinuationOptions.OnlyOnRanToCompletion);
            }

            base.OnDatabaseConnected();
        }

        private void LoggedIn()
        {
            // The login can complete after the fragment was removed.
            if (!IsAdded)
            {
                return;
            }

            // Without arguments the fragment removes itself.
            if (Arguments?.GetBoolean(KeyRemoveWhenLoggedIn, true) ?? true)
            {
                FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
            }
            else
            {
                Activity.SetResult(Android.App.Result.Ok);
                Activity.Finish();
            }
        }
    }
}
