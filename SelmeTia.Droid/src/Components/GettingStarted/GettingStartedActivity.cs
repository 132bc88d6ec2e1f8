/*
 * Runs getting started as a small state machine over Step: each step replaces the one fragment in
 * the container, and the current step survives recreation through the saved state. The first step
 * follows the intent and the stored privacy version. An account-only start shows the account step,
 * a user who accepted any version before sees the conditions again, and anyone else starts at the
 * welcome page. The step fragments call back through their interfaces to move forward, and login
 * or registration runs as an activity for result. An accepted privacy version that cannot be saved
 * yet is kept pending and saved on resume or when the database connects. The flow ends by opening
 * the main screen and finishing this activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Profile.Activities;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.Util;
using SelmeTia.ViewModels.Authentication;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.GettingStarted
{
    /// <summary>
    /// Getting started: the welcome pages, the privacy conditions, (when new users are blocked) new or existing user,
    /// setting up an account and the alarms; ends on the main screen.
    /// Started with "privacyPolicyKey" by the main screen while the current privacy version is not accepted (a user
    /// who accepted an older version only accepts the new one), with "accountKey" by the timeline's account wall.
    /// </summary>
    [Activity(Label = "SelmeTia", Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class GettingStartedActivity : BaseActivity,
        GettingStartedWelcomeFragment.IFragmentInterface,
        GettingstartedGDPRAgreeFragment.IFragmentInterface,
        GettingStartedNewOrExistingUserFragment.IFragmentInterface,
        GettingStartedSetupAccount.IFragmentInterface,
        GettingStartedSetupAlarms.IFragmentInterface
    {
        /// <summary>
        /// The privacy version this version of the app asks the user to accept.
        /// </summary>
        public const int CurrentPrivacyVersion = 4;

        private const string KeyPrivacyPolicy = "privacyPolicyKey";
        private const string KeyAccount = "accountKey";
        private const string KeyStep = "step";
        /// <summary>
        /// The request code for the login or register activity; OnActivityResult handles only this
        /// code and passes all others on.
        /// </summary>
        private const int RequestAccount = 1;

        /// <summary>
        /// The step is saved as the enum's int value, so that value is what comes back after
        /// recreation.
        /// </summary>
        private enum Step
        {
            Welcome,
            Conditions,
            NewOrExistingUser,
            Account,
            Alarms
        }

        /// <summary>
        /// The step currently on screen. Back navigation and AccountDone decide on it.
        /// </summary>
        private Step _step;
        /// <summary>
        /// True only with the account extra and without the privacy extra; with both extras the
        /// full flow runs.
        /// </summary>
        private bool _accountOnly;
        /// <summary>
        /// Any accepted privacy version above 0 counts as an existing user. Missing synced defaults
        /// read as 0, so the user counts as new.
        /// </summary>
        private bool _existingUser;
        /// <summary>
        /// Set when the conditions are accepted before synced defaults exist, so the acceptance is
        /// still saved later.
        /// </summary>
        private bool _conditionsAcceptedUnsaved;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_getting_started);

            _accountOnly = Intent.GetBooleanExtra(KeyAccount, false) && !Intent.GetBooleanExtra(KeyPrivacyPolicy, false);
            _existingUser = (SyncedDefaults.Instance?.AcceptedPrivacyVersion ?? 0) > 0;

            // After recreation the fragment manager restores the fragment that was shown, so only
            // the step is read back and no fragment is replaced. The two flags are worked out
            // again from the intent and the defaults.
            if (savedInstanceState != null)
            {
                _step = (Step)savedInstanceState.GetInt(KeyStep);
                return;
            }

            if (_accountOnly)
            {
                ShowStep(Step.Account);
            }
            else if (_existingUser)
            {
                ShowStep(Step.Conditions);
            }
            else
            {
                ShowStep(Step.Welcome);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Subscribed only while resumed; OnPause removes the handler again.
            DatabaseConnectionChanged += OnDatabaseConnectionChanged;
            // Retries a pending acceptance, since the database may have connected while the
            // activity was not resumed.
            SaveAcceptedConditions();
        }

        protected override void OnPause()
        {
            DatabaseConnectionChanged -= OnDatabaseConnectionChanged;
            base.OnPause();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt(KeyStep, (int)_step);
        }

        private void OnDatabaseConnectionChanged(bool connected)
        {
            if (connected)
            {
                SaveAcceptedConditions();
            }
        }

        private void ShowStep(Step step)
        {
            _step = step;
            Fragment fragment;
            switch (step)
            {
                case Step.Welcome:
                    fragment = new GettingStartedWelcomeFragment();
                    break;
                case Step.Conditions:
                    // The conditions fragment is told whether the user is only accepting a new
                    // version.
                    fragment = GettingstartedGDPRAgreeFragment.NewInstance(_existingUser);
                    break;
                case Step.NewOrExistingUser:
                    fragment = new GettingStartedNewOrExistingUserFragment();
                    break;
                case Step.Account:
                    fragment = new GettingStartedSetupAccount();
                    break;
                // Step.Alarms falls through to this branch.
                default:
                    fragment = new GettingStartedSetupAlarms();
                    break;
            }

            // CommitAllowingStateLoss lets a step change go through even after the activity's
            // state was saved, where a plain Commit would throw.
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.container, fragment)
                .CommitAllowingStateLoss();
        }

        public void GoNext()
        {
            // Always moves to the conditions, whatever the current step is.
            ShowStep(Step.Conditions);
        }

        public void ConditionsAccepted()
        {
            // The flag is set before the save attempt, so the acceptance stays pending if synced
            // defaults are not there yet.
            _conditionsAcceptedUnsaved = true;
            SaveAcceptedConditions();

            // A returning user who only accepted the new version goes straight to the main screen.
            // New users go through the block check.
            if (_existingUser)
            {
                Done();
            }
            else if (SharedFirebaseConfigService.Instance.OnboardingBlocked)
            {
                ShowStep(Step.NewOrExistingUser);
            }
            else
            {
                ShowStep(Step.Account);
            }
        }

        // The accepted privacy version lives in the user's synced defaults: saved as soon as the database is connected.
        private void SaveAcceptedConditions()
        {
            if (!_conditionsAcceptedUnsaved)
            {
                return;
            }

            var defaults = SyncedDefaults.Instance;
            if (defaults == null)
            {
                return;
            }

            defaults.AcceptedPrivacyVersion = CurrentPrivacyVersion;
            defaults.Save();
            _conditionsAcceptedUnsaved = false;
        }

        public void NewUser()
        {
            ShowStep(Step.Account);
        }

        public void ExistingUser()
        {
            StartActivityForResult(LoginOrRegisterActivity.NewIntent(this, AccountType.Login), RequestAccount);
        }

        public void SetupAccount()
        {
            StartActivityForResult(LoginOrRegisterActivity.NewIntent(this, AccountType.New), RequestAccount);
        }

        public void SkipAccountSetup()
        {
            AccountDone();
        }

        private void AccountDone()
        {
            // The account step is also the last one when it came from the new-or-existing choice,
            // where ExistingUser leaves _step unchanged. NewUser moves to Account first, so that
            // path continues to the alarms.
            if (_accountOnly || _step == Step.NewOrExistingUser)
            {
                Done();
            }
            else
            {
                ShowStep(Step.Alarms);
            }
        }

        public void SetupAlarms()
        {
            AnalyticsLogger.Log("onboarding_setup_alarms");
            // Schedules the daily alarm worker before leaving; skipping the alarms has no path
            // here.
            DailyAlarmSchedulerWorker.Schedule(this);
            Done();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == RequestAccount)
            {
                // When login or registration is cancelled, the current step stays on screen.
                if (resultCode == Result.Ok)
                {
                    AccountDone();
                }

                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnBackPressed()
        {
            switch (_step)
            {
                // Only a new user in the full flow can go back from the conditions to the welcome
                // page.
                case Step.Conditions when !_existingUser && !_accountOnly:
                    ShowStep(Step.Welcome);
                    break;
                case Step.Account when !_accountOnly:
                    // Goes back to the step that led to the account: the new-or-existing choice
                    // when new users are blocked, otherwise the conditions.
                    ShowStep(SharedFirebaseConfigService.Instance.OnboardingBlocked ? Step.NewOrExistingUser : Step.Conditions);
                    break;
                case Step.NewOrExistingUser:
                    ShowStep(Step.Conditions);
                    break;
                case Step.Alarms:
                    ShowStep(Step.Account);
                    break;
                default:
                    // Reached from the welcome page, from the conditions of a returning user, and
                    // from the account step of an account-only start. The account-only case just
                    // closes this screen.
                    if (_accountOnly)
                    {
                        Finish();
                    }
                    else
                    {
                        // without accepting the conditions the app cannot be used: leave it
                        FinishAffinity();
                    }
                    break;
            }
        }

        // Getting started is done: the main screen with its bottom navigation.
        private void Done()
        {
            var intent = new Intent(this, typeof(SelmeTiaActivity));
            // ClearTop with SingleTop reuses a main screen already in the task instead of stacking
            // a new one on top.
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(intent);
            Finish();
        }
    }
}
