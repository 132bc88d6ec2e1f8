using SelmeTia.Api;
using SelmeTia.State.Account;
using SelmeTia.Util;
using SelmeTia.ViewModels.Schedule;
using System.Net.Http;
using System.Threading.Tasks;
using SelmeTia.State.App;

namespace SelmeTia.Services.Account
{
    /// <summary>
    /// Account sign-in, verification and update operations. Outcomes come back as the result enums
    /// declared in this file, so callers branch on enum values.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Needs to be set manually. The state helper can only be set once the login service is created
        /// </summary>
        /// <param name="appStateHelper"></param>
        void SetAppStateHelper(IAppStateHelper appStateHelper);

        /// <summary>
        /// Verifies that a given email address is a valid address -> sends a verification code to the given email address
        /// i.e. checks if the user with the given email exists without making any user-visible changes
        /// </summary>
        /// <param name="email">The email to verify</param>
        Task<VerifyEmailResult> VerifyEmail(string email);

        /// <summary>
        /// Verifies that a given otp matches the otp of the given username.
        /// i.e. checks if the user with the otp exists without making any user-visible changes
        /// </summary>
        /// <param name="phoneNumber">The phone number to verify</param>
        /// <param name="otp">The otp to verify</param>
        Task<OtpVerificationResult> VerifyOtp(string phoneNumber, string otp);

        /// <summary>
        /// Updates a user's email and/or password.
        /// </summary>
        /// <param name="email">The user's new email.<para></para>Can be null if password should be updated</param>
        /// <param name="newPassword">The user's new password.<para></para>Can be null if email should be updated</param>
        /// <param name="currentPassword">The user's current password.<para></para><b>Mandatory to include in all calls</b></param>
        /// <param name="otp">The user's otp (if MFA is active)</param>
        Task<UpdateResult> UpdateAccount(string email, string newPassword, string currentPassword, string phoneNumber = null, string otp = null);

        /// <summary>
        /// Checks if the user has a medicine backup stored in the Blob storage server-side.
        /// </summary>
        Task<(AccountHasBackupVerificationResult authResult, BackupStatus status)> AccountHasBackup();

        /// <summary>
        /// Tries to authenticate a user with the given credentials.
        /// </summary>
        /// <param name="username">The username of the user to authenticate</param>
        /// <param name="password">The password of the user to authenticate</param>
        Task<AuthenticationService.AuthenticationResult> AuthenticateUser(string username, string password, string otp = null);

        /// <summary>
        /// Sends an OTP to the given phone number
        /// </summary>
        Task<PhoneNumberVerificationResult> VerifyPhoneNumber(string phoneNumber);

        /// <summary>
        /// Checks if a given email address has been verified
        /// </summary>
        /// <param name="email">The email to verify</param>
        Task<bool> IsEmailVerified(string email);
    }

    /// <summary>
    /// Callback for objects that react when the user signs in or out.
    /// </summary>
    public interface IAuthenticationServiceListener
    {
        /// <summary>
        /// Called after the user has been logged out.
        /// </summary>
        void DidLogout();
        /// <summary>
        /// Called after the user has logged in.
        /// </summary>
        void DidLogin();
    }

    /// <summary>
    /// Result status that comes describing re-authentication a user
    /// </summary>
    public enum AuthenticateResult
    {
        /// <summary>
        /// User was re-authenticated successfuly
        /// </summary>
        Succeeded,
        /// <summary>
        /// New OTP needed to be sent to the user
        /// </summary>
        OtpSent,
        /// <summary>
        /// Login request was denied because of invalid credentials
        /// </summary>
        InvalidCredentials,
        /// <summary>
        /// The OTP provided was invalid when updating the account
        /// </summary>
        InvalidOtp,
        /// <summary>
        /// Re-authentication of a user lead to an unhandled result
        /// </summary>
        Failed
    }

    /// <summary>
    /// Result status that comes describing account verification of a user
    /// </summary>
    public enum UpdateResult
    {
        /// <summary>
        /// User was verified successfuly
        /// </summary>
        Succeeded,
        /// <summary>
        /// Verification request was denied because of invalid credentials
        /// </summary>
        InvalidCredentials,
        /// <summary>
        /// The OTP provided was invalid
        /// </summary>
        InvalidOtp,
        /// <summary>
        /// Verification of a user lead to an unhandled result
        /// </summary>
        Failed,
        /// <summary>
        /// The server could not be reached
        /// </summary>
        CouldNotConnect,

        /// <summary>
        /// These aliases share the numeric value of the member they name. Success, OK and Succeeded
        /// are equal, so a switch cannot list two of them as separate cases. ToString on a shared
        /// value may return any one of the names.
        /// </summary>
        Success = Succeeded,
        OK = Succeeded,
        /// <summary>
        /// BadLoginCredentials compares equal to InvalidCredentials, and Error compares equal to
        /// Failed.
        /// </summary>
        BadLoginCredentials = InvalidCredentials,
        Error = Failed
    }

    /// <summary>
    /// Result status that comes describing phone number verification of a user
    /// </summary>
    public enum PhoneNumberVerificationResult
    {
        /// <summary>
        /// OTP was sent successfully
        /// </summary>
        RequestSent,
        /// <summary>
        /// Verification request failed. This can be caused by requesting it too many times. Please check your internet connection.
        /// </summary>
        Failed,
        /// <summary>
        /// Too many OTP requests has been sent lately
        /// </summary>
        TooManyAttempts
    }

    /// <summary>
    /// Result status that comes describing email verification of a user
    /// </summary>
    public enum VerifyEmailResult
    {
        /// <summary>
        /// Verification request failed. Please check your internet connection
        /// </summary>
        Failed,
        /// <summary>
        /// Email is already taken
        /// </summary>
        AlreadyTaken,
        /// <summary>
        /// Verification email sent
        /// </summary>
        VerificationRequestSent,
        /// <summary>
        /// Email is verified
        /// </summary>
        Verified,
        /// <summary>
        /// Too many requests
        /// </summary>
        TooManyAttempts
    }

    /// <summary>
    /// Result status that comes describing otp verification of a user
    /// </summary>
    public enum OtpVerificationResult
    {
        /// <summary>
        /// Verification request failed. Please check your internet connection or try again later
        /// </summary>
        Failed,
        /// <summary>
        /// The OTP provided is not valid
        /// </summary>
        Invalid,
        /// <summary>
        /// The OTP provided is valid
        /// </summary>
        Valid,
        /// <summary>
        /// Alias members: InvalidOtp equals Invalid and Succeeded equals Valid. Code testing either
        /// name gets the same result.
        /// </summary>
        InvalidOtp = Invalid,
        Succeeded = Valid
    }

    /// <summary>
    /// Result status that states if a backup is verified for the account
    /// </summary>
    public enum AccountHasBackupVerificationResult
    {
        /// <summary>
        /// The blob account information could not be fetched from our Azure servers
        /// </summary>
        Error,
        /// <summary>
        /// The user has a backup stored in its Blob
        /// </summary>
        HasBackup,
        /// <summary>
        /// The user doesn't have a backup stored in its Blob
        /// </summary>
        NoBackup
    }
}
