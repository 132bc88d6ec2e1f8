/*
 * Picks up deep links that arrive through app invites, either directly from an incoming intent or
 * by querying the AppInvite API through a lazily built GoogleApiClient. Each link found sets the
 * static IsDeepLinkAvailable flag and is handed to DynamicLinkHandler, with a delegate that can
 * open DynamicLinkLandingActivity from the stored activity. If the client is not connected yet,
 * the invitation request is deferred through NeedToGetInvitation until OnConnected. A successful
 * result whose status cannot be updated right away is cached and completed on the next connect.
 * FetchAndHandleFirebaseDynamicLink does nothing until an activity has been stored by
 * RegisterInviteReceiver or PostInstallDynamicLinkFetch.
 */
using Android.App;
using Android.Content;
using Android.Gms.AppInvite;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using SelmeTia.Api;
using SelmeTia.Droid.BroadcastReceivers;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Util;
using SelmeTia.ViewModels.DynamicLink;
using System;
using System.Threading.Tasks;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Derives from Java.Lang.Object so the instance itself can be passed to the Java-side
    /// connection callback, failure listener and auto-manage registration.
    /// </summary>
    public class InviteHelper : Java.Lang.Object,
        GoogleApiClient.IConnectionCallbacks,
    GoogleApiClient.IOnConnectionFailedListener
    {
        private static object instanceLock = new object();
        private static InviteHelper _instance;

        private InviteReceiver receiver;
        /// <summary>
        /// Reset to false at the start of every link handling and every fetch, so it reflects only
        /// the most recent attempt.
        /// </summary>
        public static bool IsDeepLinkAvailable;
        /// <summary>
        /// Set by StartDynamicLinkLandingPage just before the landing activity starts; it is static
        /// so it outlives that call.
        /// </summary>
        public static DynamicLinkConfigurationOptionViewModel ViewModel;
        /// <summary>
        /// Holds an invitation intent whose status update is still pending because the client was
        /// not connected; it is cleared once the update begins.
        /// </summary>
        private Intent cachedInvitationIntent;
        private GoogleApiClient googleApiClient;
        /// <summary>
        /// Serves as the context for the client builder, auto-management and launching the landing
        /// activity.
        /// </summary>
        private AppCompatActivity _activity;

        /// <summary>
        /// Tells OnConnected that a Connect call was made in order to request the invitation.
        /// </summary>
        private bool NeedToGetInvitation = false;

        public static InviteHelper GetInstance()
        {
            lock (instanceLock)
            {
                if (_instance == null)
                {
                    _instance = new InviteHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Handle the intent in onCreate and onNewIntent 
        /// </summary>
        public bool HandleIntent(Intent referralIntent)
        {
            // Without a referral the method returns false and leaves IsDeepLinkAvailable
            // untouched.
            if (AppInviteReferral.HasReferral(referralIntent))
            {
                Logger.Log("InviteHelper.HandleIntent has referral");

                // This makes the io cache expire.
                AppInviteReferral.GetInvitationId(referralIntent);
                var url = AppInviteReferral.GetDeepLink(referralIntent);

                HandleDeeplink(url);
                // Returns the flag HandleDeeplink has just set, so a null or empty link gives
                // false.
                return IsDeepLinkAvailable;
            }
            return false;
        }

        private void HandleDeeplink(string deepLink)
        {
            IsDeepLinkAvailable = false;

            if (deepLink != null && !deepLink.Equals(""))
            {
                IsDeepLinkAvailable = true;
                Logger.Log("DEEPLINK: " + deepLink);

                // Start dynamic link landing page.
                DynamicLinkConfigurationOptionDelegate.OpenConfigurationScreen = StartDynamicLinkLandingPage;
                DynamicLinkHandler.HandleLink(deepLink, DynamicLinkMatchConfidence.Soft);
            }
        }

        private void StartDynamicLinkLandingPage(DynamicLinkConfigurationOptionViewModel viewModel)
        {
            ViewModel = viewModel;

            Intent dynamicLandingLink = new Intent(_activity, typeof(DynamicLinkLandingActivity));
            var b = new Bundle();
            // The launch carries a nested bundle under "BUNDLE_KEY" whose landing key tells the
            // activity which screen to show.
            b.PutString("DL_LANDING_KEY", "PHARMACY_CONFIG_OPTION");
            dynamicLandingLink.PutExtra("BUNDLE_KEY", b);

            // The result returns to _activity under the SplashActivity.DL_LANDING_RCODE request
            // code.
            _activity.StartActivityForResult(dynamicLandingLink, SplashActivity.DL_LANDING_RCODE);
        }

        public void RegisterInviteReceiver(AppCompatActivity activity)
        {
            Logger.Log("InviteHelper.RegisterInviteHelper");

            _activity = activity;

            // Register receiver for invites
            receiver = new InviteReceiver();
            IntentFilter filter = new IntentFilter("nl.gartaNia.selmeTia.InviteReceiver");
            // A local broadcast manager delivers only broadcasts sent inside this app process with
            // the matching action.
            LocalBroadcastManager.GetInstance(activity).RegisterReceiver(receiver, filter);
        }

        public void UnregisterInviteReceiver(AppCompatActivity activity)
        {
            // A null receiver means registration never ran, so the call does nothing.
            if (receiver != null)
            {
                Logger.Log("InviteHelper.UnregisterInviteHelper");

                LocalBroadcastManager.GetInstance(activity).UnregisterReceiver(receiver);
            }
        }

        /**
         * Manual code path for apps that dont use the google bundled installer
         */
        public async Task PostInstallDynamicLinkFetch(AppCompatActivity activity)
        {
            _activity = activity;
            await FetchAndHandleFirebaseDynamicLink();
        }

        public async Task FetchAndHandleFirebaseDynamicLink()
        {
            // Override the default because the callback method is also called while the app is already open.
            IsDeepLinkAvailable = false;

            // Without a live activity no client can be built, and the flag stays false.
            if (_activity == null || _activity.IsDestroyed)
            {
                return;
            }

            if (googleApiClient == null)
            {
                // EnableAutoManage ties the client's connection to the activity's lifecycle and
                // routes failures to OnConnectionFailed.
                googleApiClient = new GoogleApiClient.Builder(_activity)
                        .AddConnectionCallbacks(this)
                        .AddApi(AppInviteClass.API)
                        .EnableAutoManage(_activity, this)
                        .Build();

                // Set before Connect so that OnConnected sees it when the connection completes.
                NeedToGetInvitation = true;

                googleApiClient.Connect();

            }
            else if (googleApiClient.IsConnected)
            {
                GetInvitation();
            }
            else
            {
                NeedToGetInvitation = true;
                // An existing but disconnected client is reconnected, and the request waits for
                // OnConnected.
                googleApiClient.Connect();

            }
        }

        private async void GetInvitation()
        {
            // Passing false keeps the API from launching the link itself, so the link goes through
            // HandleDeeplink only.
            bool autoLaunchDeepLink = false;

            // The result arrives later, on GetInviteResult.
            AppInviteClass.AppInviteApi.GetInvitation(googleApiClient, _activity, autoLaunchDeepLink)
                .SetResultCallback<IAppInviteInvitationResult>(GetInviteResult);
        }

        private async void GetInviteResult(IAppInviteInvitationResult result)
        {
            try
            {
                if (result.Status.IsSuccess)
                {
                    // Cached first so that, if the client is not connected, OnConnected can still
                    // update the invitation status.
                    cachedInvitationIntent = result.InvitationIntent;
                    var url = AppInviteReferral.GetDeepLink(cachedInvitationIntent);
                    HandleDeeplink(url);

                    // When connected, the cache is cleared and the status update happens
                    // immediately.
                    if (googleApiClient != null && googleApiClient.IsConnected)
                    {
                        cachedInvitationIntent = null;
                        await UpdateInvitationStatus(result.InvitationIntent);
                    }
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(_activity, e);
            }
        }

        private async Task UpdateInvitationStatus(Intent intent)
        {
            var invitationId = AppInviteReferral.GetInvitationId(intent);
            // Without an invitation id there is nothing to mark installed or converted.
            if (invitationId.IsNullOrEmpty())
            {
                return;
            }

            // An install that came from the Play Store is marked as installed before the
            // invitation is converted.
            if (AppInviteReferral.IsOpenedFromPlayStore(intent))
            {
                await AppInviteClass.AppInviteApi.UpdateInvitationOnInstallAsync(googleApiClient, invitationId);
            }

            await AppInviteClass.AppInviteApi.ConvertInvitationAsync(googleApiClient, invitationId);
        }

        public async void OnConnected(Bundle connectionHint)
        {
            Logger.Log("googleApiClient:onConnected");

            if (NeedToGetInvitation)
            {
                // Cleared before the request so a later reconnect does not ask for the invitation
                // again.
                NeedToGetInvitation = false;
                GetInvitation();
            }

            // Completes an update from a result that arrived while the client was disconnected.
            if (cachedInvitationIntent != null)
            {
                await UpdateInvitationStatus(cachedInvitationIntent);
                cachedInvitationIntent = null;
            }
        }

        public void OnConnectionSuspended(int cause)
        {
            Logger.Log("googleApiClient:onConnectionSuspended");
        }

        public void Dispose()
        {
        }

        public void OnConnectionFailed(ConnectionResult result)
        {
            Logger.Log("googleApiClient:onConnectionFailed:" + result.ErrorCode);

            // An unavailable API is only logged, and no retry follows.
            if (result.ErrorCode == ConnectionResult.ApiUnavailable)
            {
                Logger.Log("onConnectionFailed because an API was unavailable");
            }
        }

    }
}
