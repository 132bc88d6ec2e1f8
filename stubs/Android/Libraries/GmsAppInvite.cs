// Stands in for Google Play services' app invites (Android.Gms.AppInvite): a referral is what an invitation link put in the intent.
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;

namespace Android.Gms.AppInvite
{
    public static partial class AppInviteReferral
    {
        public const string ExtraDeepLink = "com.google.android.gms.appinvite.DEEP_LINK";
        public const string ExtraInvitationId = "com.google.android.gms.appinvite.INVITATION_ID";
        public const string ExtraOpenedFromPlayStore = "com.google.android.gms.appinvite.OPENED_FROM_PLAY_STORE";

        public static bool HasReferral(Intent intent)
        {
            return intent != null && intent.HasExtra(ExtraDeepLink);
        }

        public static string GetDeepLink(Intent intent)
        {
            return intent?.GetStringExtra(ExtraDeepLink);
        }

        public static string GetInvitationId(Intent intent)
        {
            return intent?.GetStringExtra(ExtraInvitationId);
        }

        public static bool IsOpenedFromPlayStore(Intent intent)
        {
            return intent != null && intent.GetBooleanExtra(ExtraOpenedFromPlayStore, false);
        }
    }

    public partial interface IAppInviteInvitationResult : IResult
    {
        Intent InvitationIntent { get; }
    }

    public partial interface IAppInviteApi
    {
        PendingResult GetInvitation(GoogleApiClient client, Activity activity, bool autoLaunchDeepLink);
        Task<Statuses> UpdateInvitationOnInstallAsync(GoogleApiClient client, string invitationId);
        Task<Statuses> ConvertInvitationAsync(GoogleApiClient client, string invitationId);
    }

    public static partial class AppInviteClass
    {
        public static readonly Api API = new Api("AppInvite.API");
        public static readonly IAppInviteApi AppInviteApi = new InviteApi();

        class InvitationResult : Java.Lang.Object, IAppInviteInvitationResult
        {
            public Intent InvitationIntent { get; set; }
            public Statuses Status { get; set; }
        }

        // The invitation is the one the app was opened with: an intent that carries a referral.
        class InviteApi : Java.Lang.Object, IAppInviteApi
        {
            /// <summary>
            /// autoLaunchDeepLink and the client are ignored here; in Play services a true flag
            /// starts the deep link's activity when an invitation is found.
            /// </summary>
            public PendingResult GetInvitation(GoogleApiClient client, Activity activity, bool autoLaunchDeepLink)
            {
                var intent = activity?.Intent;
                bool found = AppInviteReferral.HasReferral(intent);
                return new PendingResult(new InvitationResult
                {
                    InvitationIntent = found ? intent : null,
                    Status = new Statuses(found ? CommonStatusCodes.Success : 13)
                });
            }

            /// <summary>
            /// Both calls report success at once without contacting Play services, whatever the
            /// invitation id.
            /// </summary>
            public Task<Statuses> UpdateInvitationOnInstallAsync(GoogleApiClient client, string invitationId)
            {
                return Task.FromResult(new Statuses(CommonStatusCodes.Success));
            }

            public Task<Statuses> ConvertInvitationAsync(GoogleApiClient client, string invitationId)
            {
                return Task.FromResult(new Statuses(CommonStatusCodes.Success));
            }
        }
    }
}
