/*
 * Turns account, verification and login calls against the API into result enums, reading HTTP
 * status codes and Refit exceptions so that errors come back as values instead of escaping. The
 * verification methods inspect finished tasks through ContinueWith, while the update and login
 * methods catch exceptions and read the Refit status and body. UpdateAccount stores the new email
 * as the saved credentials and sets it on the current API user. AuthenticateUser requests an OAuth
 * user with every feature name as scopes. SetAppStateHelper has to be called before UpdateAccount;
 * otherwise the update request is still sent, but the null helper throws afterwards and the method
 * reports Failed.
 */
using SelmeTia.Api;
using SelmeTia.DI;
using SelmeTia.Models;
using SelmeTia.State.App;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace SelmeTia.Services.Account
{

    /// <summary>
    /// Filled from the body of a NotAcceptable login reply in AuthenticateUser; only the
    /// phone_number JSON field is mapped.
    /// </summary>
    public class OtpSentResponse
    {
        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }
    }

    public class AuthenticationService : IAuthenticationService
    {
        readonly IMedApi _api;

        /// <summary>
        /// Not set by the constructor; it is assigned later through SetAppStateHelper.
        /// </summary>
        IAppStateHelper _appStateHelper;

        public AuthenticationService(IMedApi api)
        {
            _api = api;
        }

        public void SetAppStateHelper(IAppStateHelper appStateHelper)
        {
            _appStateHelper = appStateHelper;
        }

        /// <summary>
        /// Static, so one collection is shared by every instance of the service.
        /// </summary>
        public static WeakListenerCollection<IAuthenticationServiceListener> AuthenticationServiceListeners = new WeakListenerCollection<IAuthenticationServiceListener>();


        public async Task<VerifyEmailResult> VerifyEmail(string email)
        {
            // ContinueWith inspects the finished task instead of awaiting it, so a faulted request
            // is logged and mapped to Failed rather than thrown. The continuation runs on the
            // caller's synchronization context when there is one, else on the current scheduler.
            return await _api.RequestEmailVerification(email).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Logger.Log(t.Exception);
                    return VerifyEmailResult.Failed;
                }
                // Created maps to VerificationRequestSent, OK to Verified and NotAcceptable to
                // AlreadyTaken.
                switch (t.Result.StatusCode)
                {
                    case HttpStatusCode.Created:
                        return VerifyEmailResult.VerificationRequestSent;
                    case HttpStatusCode.OK:
                        return VerifyEmailResult.Verified;
                    case HttpStatusCode.NotAcceptable:
                        return VerifyEmailResult.AlreadyTaken;
                    default:
                        // TooManyRequests is tested inside the default branch; a 429 reply becomes
                        // TooManyAttempts, while any other status, such as 500, gives Failed.
                        if (HttpStatusCode.TooManyRequests == t.Result.StatusCode)
                        {
                            return VerifyEmailResult.TooManyAttempts;
                        }
                        return VerifyEmailResult.Failed;
                }
            }, SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current);
        }

        public async Task<OtpVerificationResult> VerifyOtp(string phoneNumber, string otp)
        {
            try
            {
                var response = await _api.VerifyPhone(phoneNumber, otp);
                // A reply that completes with a non-success status gives Failed without logging.
                return response.IsSuccessStatusCode ? OtpVerificationResult.Succeeded : OtpVerificationResult.Failed;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                // Only a Refit.ApiException with status NotAcceptable becomes InvalidOtp; every
                // other exception, Refit or not, gives Failed after logging.
                if (!(e is Refit.ApiException))
                {
                    return OtpVerificationResult.Failed;
                }
                return ((Refit.ApiException)e).StatusCode == HttpStatusCode.NotAcceptable ? OtpVerificationResult.InvalidOtp : OtpVerificationResult.Failed;
            }
        }

        public async Task<UpdateResult> UpdateAccount(string email, string newPassword, string currentPassword, string phoneNumber = null, string otp = null)
        {
            try
            {
                // The current password goes with the new email and password; phone number and OTP
                // are null unless the caller passes them.
                await _api.UpdateAccount(new OAuthUpdateUserRequest
                {
                    CurrentPassword = currentPassword,
                    NewPassword = newPassword,
                    NewEmail = email,
                    PhoneNumber = phoneNumber,
                    Otp = otp
                });

                // Checked before the credentials are overwritten: if the stored username is not
                // yet an email, this update counts as creating the account and account_created is
                // logged.
                if (!_appStateHelper.GetUserCredentials(MedApi.API_BASE_HOST).Username.IsValidEmail())
                {
                    AnalyticsLoggerDelegate.LogEvent?.Invoke("account_created");
                }

                // Only the new email is kept; the stored password is set to null.
                _appStateHelper.SetUserCredentials(new UserCredentials
                {
                    Username = email,
                    Password = null
                }, MedApi.API_BASE_HOST);

                // The current API user gets the same email and a null password, so code reading it
                // sees the new username at once.
                Container.Resolve<ICurrentApiUser>().Username = email;
                Container.Resolve<ICurrentApiUser>().Password = null;

                try
                {
                    // Any exception from the backup event is swallowed so that it cannot turn a
                    // completed update into Failed.
                    SelmeTiaEvent.DidSetupBackup();
                }
                catch
                {
                }

                return UpdateResult.Succeeded;
            }
            catch (Exception exc)
            {
                // Unauthorized is returned without logging. A body containing otp in any letter
                // case gives InvalidOtp; any other body, or a null one, gives InvalidCredentials.
                if (exc is Refit.ApiException && ((Refit.ApiException)exc).StatusCode == HttpStatusCode.Unauthorized)
                {
                    return ((Refit.ApiException)exc).Content?.ToLowerInvariant().Contains("otp") ?? false
                        ? UpdateResult.InvalidOtp
                        : UpdateResult.InvalidCredentials;
                }

                Logger.Log(exc);

                return UpdateResult.Failed;
            }
        }

        public async Task<(AccountHasBackupVerificationResult, BackupStatus)> AccountHasBackup()
        {
            try
            {
                var lastBackupStatusInfo = await _api.GetBackupStatus();
                // Only the other device's status is read. Ready returns the status object with
                // HasBackup, NonExistent and None give NoBackup, and any other value gives Error;
                // both of those return a null status.
                switch (lastBackupStatusInfo.OtherDeviceParsedStatus)
                {
                    case BackupStatusType.Ready:
                        return (AccountHasBackupVerificationResult.HasBackup, lastBackupStatusInfo);
                    case BackupStatusType.NonExistent:
                    case BackupStatusType.None:
                        return (AccountHasBackupVerificationResult.NoBackup, null);
                    default:
                        return (AccountHasBackupVerificationResult.Error, null);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return (AccountHasBackupVerificationResult.Error, null);
            }
        }

        public async Task<AuthenticationResult> AuthenticateUser(string username, string password, string otp = null)
        {

            // Built outside the try, so an exception here escapes to the caller instead of
            // becoming Failed.
            string[] allFeaturesArray = new Features().AllFeatureNames.ToArray();

            try
            {
                // For example, feature names A and B give the scope string A,B, and an empty list
                // gives an empty string.
                string allFeaturesString = allFeaturesArray.Length == 0 ? "" : string.Join(",", allFeaturesArray);

                // Password grant using the app's client id and secret; the OTP stays null unless
                // the caller supplies one.
                var user = await _api.GetOauthUser(new OauthUserRequest
                {
                    ClientId = MedApi.CLIENT_ID,
                    ClientSecret = MedApi.CLIENT_SECRET,
                    Username = username,
                    Password = password,
                    GrantType = "password",
                    Scopes = allFeaturesString,
                    Otp = otp
                });
                return new AuthenticationResult(AuthenticateResult.Succeeded, user);
            }
            catch (Exception ex)
            {
                if (ex is Refit.ApiException)
                {
                    // Unauthorized is split by whether the body mentions otp. NotAcceptable has
                    // its body parsed into OtpSentResponse and returns OtpSent, and a parse
                    // failure gives Failed. Other Refit statuses leave the switch.
                    switch (((Refit.ApiException)ex).StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            if (((Refit.ApiException)ex).Content?.ToLower(CultureInfo.InvariantCulture).Contains("otp") ?? false)
                            {
                                return new AuthenticationResult(AuthenticateResult.InvalidOtp);
                            }
                            return new AuthenticationResult(AuthenticateResult.InvalidCredentials);
                        case HttpStatusCode.NotAcceptable:
                            try
                            {
                                return new AuthenticationResult(AuthenticateResult.OtpSent, otpSentResponse: ((Refit.ApiException)ex).GetContentAs<OtpSentResponse>());
                            }
                            catch
                            {
                                return new AuthenticationResult(AuthenticateResult.Failed);
                            }
                    }
                }
                // Reached by non-Refit exceptions and by Refit statuses other than Unauthorized
                // and NotAcceptable; only these paths are logged.
                Logger.Log(ex);
                return new AuthenticationResult(AuthenticateResult.Failed);
            }
        }

        public async Task<PhoneNumberVerificationResult> VerifyPhoneNumber(string phoneNumber)
        {
            // Same continuation pattern as VerifyEmail, but here OK has no special meaning: only
            // Created and TooManyRequests are mapped, and every other status gives Failed.
            return await _api.RequestPhoneVerification(phoneNumber).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Logger.Log(t.Exception);
                        return PhoneNumberVerificationResult.Failed;
                    }
                    switch (t.Result.StatusCode)
                    {
                        case HttpStatusCode.Created:
                            return PhoneNumberVerificationResult.RequestSent;
                        case HttpStatusCode.TooManyRequests:
                            return PhoneNumberVerificationResult.TooManyAttempts;
                        default:
                            return PhoneNumberVerificationResult.Failed;
                    }
                },
                SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current);
        }

        public async Task<bool> IsEmailVerified(string email)
        {

            // Goes through the MedApi singleton rather than the injected _api. Only status OK
            // counts as verified, and a faulted call is logged and gives false.
            return await (MedApi.Instance().CheckEmailIsVerified(email).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Logger.Log(t.Exception);
                    return false;
                }
                return t.Result.StatusCode == HttpStatusCode.OK;
            }, SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current));
        }


        /// <summary>
        /// Pairs the outcome with the OAuth user on success or with the OTP-sent reply; any field
        /// not passed to the constructor stays null.
        /// </summary>
        public struct AuthenticationResult
        {
            public readonly AuthenticateResult Result;
            public readonly OauthUser User;

            public readonly OtpSentResponse OtpSentResponse;
            public AuthenticationResult(AuthenticateResult result, OauthUser user = null, OtpSentResponse otpSentResponse = null)
            {
                Result = result;
                User = user;
                OtpSentResponse = otpSentResponse;
            }
        }
    }
}
