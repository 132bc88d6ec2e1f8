/*
 * Holds the JSON shapes for token, account and pharmacy calls, some shared enums, structs and
 * interfaces, static delegate slots that other code fills in, and two Refit client classes. The
 * client classes implement IMedApi and IMedApiFirebase. Each of their methods packs its arguments
 * into an object array and asks the Refit request builder for a call function chosen by method
 * name and parameter types. It then runs that function with the held HttpClient and casts the
 * result to the declared Task type. The wire format comes from the Newtonsoft attributes, so the
 * JSON names, not the C# names, decide what is sent and read.
 */
using SelmeTia.RefitInternalGenerated;

#pragma warning disable

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Refit;
using SelmeTia.Api;
using SelmeTia.Models;
using SelmeTia.Models.Helpers;
using SelmeTia.ApiFirebase;

namespace SelmeTia.Api
{
    /// <summary>
    /// Token reply for a client-level grant. It has no refresh_token member, so that field, if the
    /// server sends it, is not kept.
    /// </summary>
    public class OAuthClient
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }
        /// <summary>
        /// If the JSON has no expires_in value, this keeps the int default of 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get; set; }
	}

    /// <summary>
    /// Body for GetOauthClient. Renaming these C# properties leaves the request unchanged, but
    /// editing a PropertyName changes what the server receives.
    /// </summary>
    public class OauthClientRequest
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "grant_type")]
        public string GrantType { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "client_id")]
        public string ClientId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "client_secret")]
        public string ClientSecret { get; set; }
	}

    /// <summary>
    /// Reply to RefreshAccessToken. Unlike OAuthClient, it has a refresh_token, so the caller can
    /// keep the value the server returns.
    /// </summary>
    public class OAuthRefresh
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
	}

    /// <summary>
    /// Body for RefreshAccessToken: the client credentials plus the refresh token being exchanged.
    /// </summary>
    public class OauthRefreshRequest
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "grant_type")]
        public string GrantType { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "client_id")]
        public string ClientId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "client_secret")]
        public string ClientSecret { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
	}

    /// <summary>
    /// Body for UpdateAccount. It uses the positional JsonProperty form, which sets the JSON name
    /// just as PropertyName does in the other classes.
    /// </summary>
    public class OAuthUpdateUserRequest
    {
        [Newtonsoft.Json.JsonProperty("current_password")]
        public string CurrentPassword { get; set; }
        [Newtonsoft.Json.JsonProperty("new_password")]
        public string NewPassword { get; set; }
        /// <summary>
        /// The C# and JSON names differ here: NewEmail is sent as "email".
        /// </summary>
        [Newtonsoft.Json.JsonProperty("email")]
        public string NewEmail { get; set; }
        [Newtonsoft.Json.JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }
        [Newtonsoft.Json.JsonProperty("otp")]
        public string Otp { get; set; }
	}

    /// <summary>
    /// Reply to GetOauthUser. It has the same fields and JSON names as OAuthRefresh but is a
    /// separate type.
    /// </summary>
    public class OauthUser
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
	}

    /// <summary>
    /// Body for GetOauthUser. It combines the client credentials with a username and password, and
    /// Scopes is one string, not a list.
    /// </summary>
    public class OauthUserRequest
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "grant_type")]
        public string GrantType { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "client_id")]
        public string ClientId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "client_secret")]
        public string ClientSecret { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "username")]
        public string Username { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "scopes")]
        public string Scopes { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "otp")]
        public string Otp { get; set; }
	}

    /// <summary>
    /// Pharmacy as returned by GetPharmacies and GetPharmacy. created_at and updated_at stay as the
    /// raw strings from the JSON and are not parsed into dates.
    /// </summary>
    public class Pharmacy
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "guid")]
        public string Guid { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "address")]
        public string Address { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "zip_code")]
        public string ZipCode { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "city")]
        public string City { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "order_email")]
        public string OrderEmail { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "organization_guid")]
        public string OrganizationGuid { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "created_at")]
        public string CreatedAt { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "updated_at")]
        public string UpdatedAt { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "unknown")]
        public string Unknown { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "telephone")]
        public string Telephone { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "dynamic_link_welcome_text")]
        public string DynamicLinkWelcomeText { get; set; }

		/// <summary>
		/// Backing list for Details. JsonIgnore keeps it out of serialization, so the JSON
		/// "details" array goes only through the Details property.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore] private List<PharmacyDetail> _details;
		/// <summary>
		/// SQLite-Net Extensions relation: reading, inserting or deleting a Pharmacy through the
		/// cascade-aware calls also reads, inserts or deletes its PharmacyDetail rows.
		/// </summary>
		[SQLiteNetExtensions.Attributes.OneToMany(CascadeOperations = SQLiteNetExtensions.Attributes.CascadeOperation.CascadeRead | SQLiteNetExtensions.Attributes.CascadeOperation.CascadeInsert | SQLiteNetExtensions.Attributes.CascadeOperation.CascadeDelete)]
        [Newtonsoft.Json.JsonProperty(PropertyName = "details")]
        public List<PharmacyDetail> Details 
        { 
            // Each read removes every detail with Type "html" and Label "Openingstijden" from the
            // backing list itself, so the change lasts for this object. Example: a list of 3 with
            // one such entry returns 2 items and still holds 2 afterwards. A null list is returned
            // as null because of the ?. operator.
            get
            {
                _details?.RemoveAll(d =>
                {
                    return d.Type == "html" && d.Label == "Openingstijden";
                });
                return _details;
            } 
            // Stores the list as given, without filtering; the filter runs on the next read.
            set { _details = value; } 
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "opening_hours")]
        public List<OpeningHours> OpeningHours { get; set; }

        /// <summary>
        /// Starts with an empty list, so Details is non-null until something assigns null. The
        /// assignment goes through the setter, so no filter runs here.
        /// </summary>
        public Pharmacy()
        {
            Details = new List<PharmacyDetail>();
        }

    }
}

namespace SelmeTia
{
    /// <summary>
    /// Because ERROR has the same value as Error, both names parse to one value and compare equal.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
        Debug,
        Warning,
        Error,
        ERROR = Error
    }

    /// <summary>
    /// Default has value 0, so an ApiVersion that is never assigned reads as Default.
    /// </summary>
    public enum ApiVersion
    {
        Default,
        Alpha,
        Beta,
        Live,
    }

    /// <summary>
    /// Version kept as three integer parts; since this is a struct, a default instance is 0.0.0.
    /// </summary>
    public struct AppVersion
    {
        public int FirstDigit;
        public int SecondDigit;
        public int ThirdDigit;
    }

    public enum BackupStatusType
    {
        Enabled,
        Disabled,
        Verify,
        Unknown,
        NonExistent,
        /// <summary>
        /// None equals Disabled and Ready equals Enabled, so a check for one name also matches the
        /// other. Enabled is 0, which makes it the default value.
        /// </summary>
        None = Disabled,
        Ready = Enabled
    }

    /// <summary>
    /// Opening times for one day. Day is an int, and Open and Close are kept as the strings that
    /// were sent.
    /// </summary>
    public struct OpeningHours
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "day")]
        public int Day;
        [Newtonsoft.Json.JsonProperty(PropertyName = "open")]
        public string Open;
        [Newtonsoft.Json.JsonProperty(PropertyName = "close")]
        public string Close;

        /// <summary>
        /// Read from the JSON name "fullOpen", which differs from the field name.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "fullOpen")]
        public bool WholeDayOpen;
    }

    /// <summary>
    /// The Guid field carries the question's id under the JSON name question_guid; Answer is the
    /// answer as a string.
    /// </summary>
    public struct QuestionAnswer
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "question_guid")]
        public string Guid;
        [Newtonsoft.Json.JsonProperty(PropertyName = "answer")]
        public string Answer;
    }

    /// <summary>
    /// Per-platform pairs of client key and secret. It has no JSON attributes, and a default
    /// instance has all four fields null.
    /// </summary>
    public struct ClientKeys
    {
        public string IOSClientKey;
        public string AndroidClientKey;
        public string IOSClientSecret;
        public string AndroidClientSecret;
    }

    /// <summary>
    /// Carries a single date, read from the JSON field "date".
    /// </summary>
    public struct AdherenceData
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "date")]
        public DateTime Date;
    }

    /// <summary>
    /// Callback contract with one method, which is called to report that future intake history is
    /// no longer valid.
    /// </summary>
    public interface IIntakeHistoryUpdateListener
    {
        void InvalidatedFutureHistory();
    }

    /// <summary>
    /// Hides how an SQLite connection is obtained; each implementer decides where the database
    /// lives and whether a connection is shared.
    /// </summary>
    public interface ISQLite
    {
        SQLite.SQLiteConnection GetConnection();
    }

    /// <summary>
    /// Static slots that analytics calls go through. Each field is null until something assigns it,
    /// so calling one directly before then throws NullReferenceException. Assigning a field
    /// replaces the earlier handler for the whole process.
    /// </summary>
    public static class AnalyticsLoggerDelegate
    {
        public static LogEventDelegate LogEvent;
        public static LogPropertyDelegate LogProperty;
        public static SetUserIdDelegate SetUserId;
        public static UpdateUserPropertiesDelegate UpdateUserProperties;

        /// <summary>
        /// Because the delegate type declares optional parameters, a caller who leaves out
        /// valueToSum and logParams passes null for both.
        /// </summary>
        public delegate void LogEventDelegate(string eventName, double? valueToSum = null, Dictionary<string, string> logParams = null);
        public delegate void LogPropertyDelegate(string propertyName, string parameters = null);
        public delegate void SetUserIdDelegate(string userId);
        public delegate void UpdateUserPropertiesDelegate(Dictionary<string, string> properties);
    }

    /// <summary>
    /// Slot for a handler that opens a configuration screen for a dynamic-link view model; it is
    /// null until assigned.
    /// </summary>
    public static class DynamicLinkConfigurationOptionDelegate
    {
        public static OpenConfigurationScreenDelegate OpenConfigurationScreen;

        public delegate void OpenConfigurationScreenDelegate(ViewModels.DynamicLink.DynamicLinkConfigurationOptionViewModel viewModel);
    }

    public static class ThreadingDelegate
    {
        /// <summary>
        /// Takes a unit of work. Where and when it runs is up to the assigned handler, and the slot
        /// is null until set.
        /// </summary>
        public static Action<Action> InvokeOnMainThread;
    }
}

namespace SelmeTia.Api
{
    /// <summary>
    /// Refit client for IMedApi. Every method packs its arguments into an object array in parameter
    /// order and looks up the request function by method name and parameter types. It then invokes
    /// that function with Client and casts the object result to the declared Task type. The methods
    /// are explicit interface implementations, so code can reach them only through an IMedApi
    /// reference.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::SelmeTia.RefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    internal class AutoGeneratedIMedApi : IMedApi
    {
        /// <summary>
        /// For each interface method, builds the function that turns arguments into an HTTP request
        /// and reads the response.
        /// </summary>
        readonly Refit.IRequestBuilder requestBuilder;

        /// <summary>
        /// Every request goes through this HttpClient. Its base address and handlers come from
        /// whoever constructs this class.
        /// </summary>
        public System.Net.Http.HttpClient Client { get; protected set; }
        /// <summary>
        /// Stores both dependencies without checking them. A null requestBuilder throws
        /// NullReferenceException on the first API call.
        /// </summary>
        public AutoGeneratedIMedApi(System.Net.Http.HttpClient client, Refit.IRequestBuilder requestBuilder)
        {
            Client = client;
            this.requestBuilder = requestBuilder;
        }

        /// <summary>
        /// The method name and the type array are what select the request description. They must
        /// match the IMedApi declaration exactly and change along with it, or the lookup fails.
        /// </summary>
        Task<SelmeTia.Api.OAuthClient> IMedApi.GetOauthClient(SelmeTia.Api.OauthClientRequest request)
        {

            var arguments = new object[] { request };
            // The builder returns an untyped delegate, so this cast works only while the interface
            // method declares Task<OAuthClient> as its return type.
            return (Task<SelmeTia.Api.OAuthClient>)requestBuilder.BuildRestResultFuncForMethod("GetOauthClient", new Type[] { typeof(SelmeTia.Api.OauthClientRequest), }).Invoke(Client, arguments);
        }

        Task<SelmeTia.Api.OauthUser> IMedApi.GetOauthUser(SelmeTia.Api.OauthUserRequest request)
        {

            var arguments = new object[] { request };
            return (Task<SelmeTia.Api.OauthUser>)requestBuilder.BuildRestResultFuncForMethod("GetOauthUser", new Type[] { typeof(SelmeTia.Api.OauthUserRequest), }).Invoke(Client, arguments);
        }

        Task<SelmeTia.Api.OAuthRefresh> IMedApi.RefreshAccessToken(SelmeTia.Api.OauthRefreshRequest request)
        {

            var arguments = new object[] { request };
            return (Task<SelmeTia.Api.OAuthRefresh>)requestBuilder.BuildRestResultFuncForMethod("RefreshAccessToken", new Type[] { typeof(SelmeTia.Api.OauthRefreshRequest), }).Invoke(Client, arguments);
        }

        /// <summary>
        /// Methods without parameters pass an empty argument array and an empty type array.
        /// </summary>
        Task<Account> IMedApi.PutAccount()
        {

            var arguments = new object[] {  };
            return (Task<Account>)requestBuilder.BuildRestResultFuncForMethod("PutAccount", new Type[] {  }).Invoke(Client, arguments);
        }

        Task IMedApi.UpdateUserInfo(SelmeTia.Models.UserInfo userInfo)
        {

            var arguments = new object[] { userInfo };
            // Returns a non-generic Task, so the caller learns only whether the call completed or
            // failed, not a body.
            return (Task)requestBuilder.BuildRestResultFuncForMethod("UpdateUserInfo", new Type[] { typeof(SelmeTia.Models.UserInfo), }).Invoke(Client, arguments);
        }

        Task IMedApi.PostDynamicLink(JToken data)
        {

            var arguments = new object[] { data };
            return (Task)requestBuilder.BuildRestResultFuncForMethod("PostDynamicLink", new Type[] { typeof(JToken), }).Invoke(Client, arguments);
        }

        Task IMedApi.RegisterDevice(DeviceRegistration deviceRegistration)
        {

            var arguments = new object[] { deviceRegistration };
            return (Task)requestBuilder.BuildRestResultFuncForMethod("RegisterDevice", new Type[] { typeof(DeviceRegistration), }).Invoke(Client, arguments);
        }

        Task<SelmeTia.Models.Features> IMedApi.GetFeatures()
        {

            var arguments = new object[] {  };
            return (Task<SelmeTia.Models.Features>)requestBuilder.BuildRestResultFuncForMethod("GetFeatures", new Type[] {  }).Invoke(Client, arguments);
        }

        /// <summary>
        /// start_guid is passed as given. The IMedApi declaration decides how it is put into the
        /// request.
        /// </summary>
        Task<List<SelmeTia.Models.Helpers.Message>> IMedApi.GetNewNotifications(string start_guid)
        {

            var arguments = new object[] { start_guid };
            return (Task<List<SelmeTia.Models.Helpers.Message>>)requestBuilder.BuildRestResultFuncForMethod("GetNewNotifications", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }

        Task<List<string>> IMedApi.GetDeletedNotificationGuids(string start_guid)
        {

            var arguments = new object[] { start_guid };
            return (Task<List<string>>)requestBuilder.BuildRestResultFuncForMethod("GetDeletedNotificationGuids", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }

        Task<List<Pharmacy>> IMedApi.GetPharmacies()
        {

            var arguments = new object[] {  };
            return (Task<List<Pharmacy>>)requestBuilder.BuildRestResultFuncForMethod("GetPharmacies", new Type[] {  }).Invoke(Client, arguments);
        }

        Task<OrderResponse> IMedApi.PlaceOrder(Order order)
        {

            var arguments = new object[] { order };
            return (Task<OrderResponse>)requestBuilder.BuildRestResultFuncForMethod("PlaceOrder", new Type[] { typeof(Order), }).Invoke(Client, arguments);
        }

        Task<OrderInfoList> IMedApi.GetOrders()
        {

            var arguments = new object[] {  };
            return (Task<OrderInfoList>)requestBuilder.BuildRestResultFuncForMethod("GetOrders", new Type[] {  }).Invoke(Client, arguments);
        }

        Task<Pharmacy> IMedApi.GetPharmacy(string guid)
        {

            var arguments = new object[] { guid };
            return (Task<Pharmacy>)requestBuilder.BuildRestResultFuncForMethod("GetPharmacy", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }

        Task<List<PharmacyService>> IMedApi.GetPharmacyServices(string guid)
        {

            var arguments = new object[] { guid };
            return (Task<List<PharmacyService>>)requestBuilder.BuildRestResultFuncForMethod("GetPharmacyServices", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }

        Task IMedApi.PutEnabledModules(RequestModules modules)
        {

            var arguments = new object[] { modules };
            return (Task)requestBuilder.BuildRestResultFuncForMethod("PutEnabledModules", new Type[] { typeof(RequestModules), }).Invoke(Client, arguments);
        }

        Task IMedApi.RequestBackupOTP(BackupInformation backupInformation)
        {

            var arguments = new object[] { backupInformation };
            return (Task)requestBuilder.BuildRestResultFuncForMethod("RequestBackupOTP", new Type[] { typeof(BackupInformation), }).Invoke(Client, arguments);
        }

        Task IMedApi.EnableBackup(BackupInformationOTP backupInformationOTP)
        {

            var arguments = new object[] { backupInformationOTP };
            return (Task)requestBuilder.BuildRestResultFuncForMethod("EnableBackup", new Type[] { typeof(BackupInformationOTP), }).Invoke(Client, arguments);
        }

        Task IMedApi.VerifyBackup(BackupVerify backupVerify)
        {

            var arguments = new object[] { backupVerify };
            return (Task)requestBuilder.BuildRestResultFuncForMethod("VerifyBackup", new Type[] { typeof(BackupVerify), }).Invoke(Client, arguments);
        }

        /// <summary>
        /// The three strings go in this order: one-time password, password, phone number. Swapping
        /// them in either array would send values under the wrong parameters. The result is raw
        /// HttpContent, so the caller reads and parses the body itself.
        /// </summary>
        Task<HttpContent> IMedApi.GetBackup(string oneTimePassword, string password, string phoneNumber)
        {

            var arguments = new object[] { oneTimePassword, password, phoneNumber };
            return (Task<HttpContent>)requestBuilder.BuildRestResultFuncForMethod("GetBackup", new Type[] { typeof(string), typeof(string), typeof(string), }).Invoke(Client, arguments);
        }

        /// <summary>
        /// Like GetBackup, this returns the raw HttpContent body and does not map it to a model.
        /// </summary>
        Task<HttpContent> IMedApi.MoveBackup(BackupInformationOTP backupInformationOTP)
        {

            var arguments = new object[] { backupInformationOTP };
            return (Task<HttpContent>)requestBuilder.BuildRestResultFuncForMethod("MoveBackup", new Type[] { typeof(BackupInformationOTP), }).Invoke(Client, arguments);
        }

        /// <summary>
        /// Sends HttpContent built by the caller as given, with no serialization step here.
        /// </summary>
        Task IMedApi.PutBackup(HttpContent backupContent)
        {

            var arguments = new object[] { backupContent };
            return (Task)requestBuilder.BuildRestResultFuncForMethod("PutBackup", new Type[] { typeof(HttpContent), }).Invoke(Client, arguments);
        }

        Task<BackupStatus> IMedApi.GetBackupStatus()
        {

            var arguments = new object[] {  };
            return (Task<BackupStatus>)requestBuilder.BuildRestResultFuncForMethod("GetBackupStatus", new Type[] {  }).Invoke(Client, arguments);
        }

        Task IMedApi.DisableBackup()
        {

            var arguments = new object[] {  };
            return (Task)requestBuilder.BuildRestResultFuncForMethod("DisableBackup", new Type[] {  }).Invoke(Client, arguments);
        }

        Task IMedApi.AccountQRLogin(string secret)
        {

            var arguments = new object[] { secret };
            return (Task)requestBuilder.BuildRestResultFuncForMethod("AccountQRLogin", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }

        Task<LegacyArticleProductResponse> IMedApi.GetNewProductForLegacyProduct(string guid)
        {

            var arguments = new object[] { guid };
            return (Task<LegacyArticleProductResponse>)requestBuilder.BuildRestResultFuncForMethod("GetNewProductForLegacyProduct", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }

        Task<LegacyArticleProductResponse> IMedApi.GetNewArticleForLegacyArticle(string guid)
        {

            var arguments = new object[] { guid };
            return (Task<LegacyArticleProductResponse>)requestBuilder.BuildRestResultFuncForMethod("GetNewArticleForLegacyArticle", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }

        /// <summary>
        /// Returns the whole HttpResponseMessage, so the caller reads the status and body itself
        /// instead of getting a parsed model.
        /// </summary>
        Task<HttpResponseMessage> IMedApi.RequestEmailVerification(string email)
        {

            var arguments = new object[] { email };
            return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("RequestEmailVerification", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }

        Task<HttpResponseMessage> IMedApi.RequestPhoneVerification(string phone_number)
        {

            var arguments = new object[] { phone_number };
            return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("RequestPhoneVerification", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }

        Task<HttpResponseMessage> IMedApi.VerifyPhone(string phone_number, string otp)
        {

            var arguments = new object[] { phone_number, otp };
            return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("VerifyPhone", new Type[] { typeof(string), typeof(string), }).Invoke(Client, arguments);
        }

        Task<HttpResponseMessage> IMedApi.CheckEmailIsVerified(string email)
        {

            var arguments = new object[] { email };
            return (Task<HttpResponseMessage>)requestBuilder.BuildRestResultFuncForMethod("CheckEmailIsVerified", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }

        Task IMedApi.UpdateAccount(OAuthUpdateUserRequest request)
        {

            var arguments = new object[] { request };
            return (Task)requestBuilder.BuildRestResultFuncForMethod("UpdateAccount", new Type[] { typeof(OAuthUpdateUserRequest), }).Invoke(Client, arguments);
        }

        Task<AccountInfo> IMedApi.GetAccountInfo()
        {

            var arguments = new object[] {  };
            return (Task<AccountInfo>)requestBuilder.BuildRestResultFuncForMethod("GetAccountInfo", new Type[] {  }).Invoke(Client, arguments);
        }

        /// <summary>
        /// The order name, city, agbcode must match in the argument array, the type array and the
        /// interface declaration.
        /// </summary>
        Task<List<HealthcareProvider>> IMedApi.GetHealthcareProviders(string name, string city, string agbcode)
        {

            var arguments = new object[] { name, city, agbcode };
            return (Task<List<HealthcareProvider>>)requestBuilder.BuildRestResultFuncForMethod("GetHealthcareProviders", new Type[] { typeof(string), typeof(string), typeof(string), }).Invoke(Client, arguments);
        }
    }
}

namespace SelmeTia.Api
{
    /// <summary>
    /// Same call pattern as the IMedApi client, for the one IMedApiFirebase method. It holds its
    /// own HttpClient, which lets the two interfaces target different servers.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::SelmeTia.RefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    internal class AutoGeneratedIMedApiFirebase : IMedApiFirebase
    {
        readonly Refit.IRequestBuilder requestBuilder;

        public System.Net.Http.HttpClient Client { get; protected set; }
        public AutoGeneratedIMedApiFirebase(System.Net.Http.HttpClient client, Refit.IRequestBuilder requestBuilder)
        {
            Client = client;
            this.requestBuilder = requestBuilder;
        }

        /// <summary>
        /// userId is the only argument, and the reply is cast to Task&lt;CustomerStatus&gt;.
        /// </summary>
        Task<CustomerStatus> IMedApiFirebase.GetCustomerStatus(string userId)
        {

            var arguments = new object[] { userId };
            return (Task<CustomerStatus>)requestBuilder.BuildRestResultFuncForMethod("GetCustomerStatus", new Type[] { typeof(string), }).Invoke(Client, arguments);
        }
    }
}
#pragma warning restore
