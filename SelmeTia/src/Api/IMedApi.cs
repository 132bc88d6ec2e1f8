/*
 * Declares the Refit HTTP contracts the app uses to reach its medication back end and a separate
 * Firebase function, plus the Platform enum. Refit builds each implementation from the attributes.
 * The verb and path pick the endpoint, {guid} segments are filled from the parameter of that name,
 * a [Body] parameter becomes the request body, and other simple parameters become query-string
 * values. Each Headers attribute sets Authorization to the word Client, User or None, naming the
 * credential the call expects. Every method carries an AuditLogAttribute, and only four use a type
 * other than None.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using SelmeTia.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Refit;

namespace SelmeTia.Api
{
    /// <summary>
    /// Members take implicit values Android 0, iOS 1, Unknown 2 and Windows 3, so inserting a
    /// member before Windows would renumber it.
    /// </summary>
    public enum Platform
    {
        Android,
        iOS,
        Unknown,
        Windows,
        /// <summary>
        /// IOS is an alias for value 1, so parsing either spelling gives the same value and the two
        /// compare equal.
        /// </summary>
        IOS = iOS
    }

    public interface IMedApi
    {
        /// <summary>
        /// The three OAuth calls have no Headers attribute, so they are sent without the Client or
        /// User marker and all their input travels in the body object.
        /// </summary>
        [Post("/oauth/client"), AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<OAuthClient> GetOauthClient([Body] OauthClientRequest request);

        [Post("/oauth/credentials"), AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<OauthUser> GetOauthUser([Body] OauthUserRequest request);

        [Post("/oauth/refresh"), AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<OAuthRefresh> RefreshAccessToken([Body] OauthRefreshRequest request);

        //Account
        [Put("/account/create")]
        [Headers("Authorization: Client")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<Account> PutAccount();

        [Put("/users/me")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task UpdateUserInfo([Body] UserInfo userInfo);

        [Post("/users/me/dynamiclink")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task PostDynamicLink([Body] JToken data);

        [Post("/deviceregistration")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task RegisterDevice([Body] DeviceRegistration deviceRegistration);

        [Get("/features")]
        [Headers("Authorization: Client")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<Features> GetFeatures();

        /// <summary>
        /// start_guid is not in the path, so Refit sends it as a query value and leaves it out of
        /// the URL when it is null.
        /// </summary>
        [Get("/message-center/new")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<List<Models.Helpers.Message>> GetNewNotifications(string start_guid = null);

        [Get("/message-center/deleted")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<List<string>> GetDeletedNotificationGuids(string start_guid = null);

        [Get("/pharmacy")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<List<Pharmacy>> GetPharmacies();

        /// <summary>
        /// PlaceOrder is audited as MedicinesOrder with an extra string argument, unlike the
        /// pharmacy and order queries around it, which use None.
        /// </summary>
        [Post("/order")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.MedicinesOrder, "Apotheek")]
        Task<Models.Helpers.OrderResponse> PlaceOrder([Body] Models.Helpers.Order order);

        [Get("/order")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<Models.Helpers.OrderInfoList> GetOrders();

        [Get("/pharmacy/{guid}")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<Pharmacy> GetPharmacy(string guid);

        [Get("/pharmacy/{guid}/services")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<List<PharmacyService>> GetPharmacyServices(string guid);

        [Put("/users/me/enabled-modules")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task PutEnabledModules([Body] Models.Helpers.RequestModules modules);

        [Post("/backup/request"), AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        [Headers("Authorization: User")]
        Task RequestBackupOTP(BackupInformation backupInformation);

        /// <summary>
        /// EnableBackup, PutBackup and DisableBackup are audited as BackupEnabled, BackupCreated
        /// and BackupDisabled with the same second argument, while the other backup calls use None.
        /// </summary>
        [Post("/backup/enable"), AuditLogAttribute(Models.UserDB.AuditLogType.BackupEnabled, "GartaNia")]
        [Headers("Authorization: User")]
        Task EnableBackup([Body] BackupInformationOTP backupInformationOTP);

        [Post("/backup/verify"), AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        [Headers("Authorization: User")]
        Task VerifyBackup([Body] BackupVerify backupVerify);

        /// <summary>
        /// Because the return type is HttpContent, Refit hands back the raw response content
        /// unparsed and the caller reads the backup itself. The three arguments become query
        /// values.
        /// </summary>
        [Get("/backup")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<HttpContent> GetBackup(string oneTimePassword, string password, string phoneNumber);

        [Post("/backup/move")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<HttpContent> MoveBackup([Body] BackupInformationOTP backupInformationOTP);

        [Put("/backup")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.BackupCreated, "GartaNia")]
        Task PutBackup([Body] HttpContent backupContent);

        [Get("/backup/status")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<BackupStatus> GetBackupStatus();

        [Delete("/backup"), AuditLogAttribute(Models.UserDB.AuditLogType.BackupDisabled, "GartaNia")]
        [Headers("Authorization: User")]
        Task DisableBackup();

        // Login QR code feature

        [Post("/account/qrlogin")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task AccountQRLogin(string secret);

        // App update

        [Get("/updates/legacy/product/{guid}")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<LegacyArticleProductResponse> GetNewProductForLegacyProduct(string guid);

        [Get("/updates/legacy/article/{guid}")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<LegacyArticleProductResponse> GetNewArticleForLegacyArticle(string guid);

        // Email verification

        [Post("/account/verify/email")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<HttpResponseMessage> RequestEmailVerification(string email);

        // Phone verification

        [Post("/account/verify/phone")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<HttpResponseMessage> RequestPhoneVerification(string phone_number);

        /// <summary>
        /// Because the return type is HttpResponseMessage, Refit does not throw on a non-success
        /// status, so callers must check StatusCode. phone_number and otp go in the query string.
        /// </summary>
        [Put("/account/verify/phone")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<HttpResponseMessage> VerifyPhone(string phone_number, string otp);

        [Get("/account/verify/email")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<HttpResponseMessage> CheckEmailIsVerified(string email);

        [Put("/account/update")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task UpdateAccount([Body] OAuthUpdateUserRequest request);

        [Get("/account")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<AccountInfo> GetAccountInfo();

        /// <summary>
        /// Any of name, city or agbcode left null is dropped from the query string, so a caller can
        /// filter by any subset.
        /// </summary>
        [Get("/healthcare-providers")]
        [Headers("Authorization: User")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<List<HealthcareProvider>> GetHealthcareProviders(string name, string city, string agbcode);
    }

    /// <summary>
    /// This is a separate Refit interface, so it gets its own client and base address, apart from
    /// IMedApi.
    /// </summary>
    public interface IMedApiFirebase
    {
        /// <summary>
        /// The query is written into the path template, so userId is substituted there rather than
        /// appended. Authorization: None marks the call as needing no credential.
        /// </summary>
        [Get("/Maintenance-httpsGetCustomerStatus?userId={userId}")]
        [Headers("Authorization: None")]
        [AuditLogAttribute(Models.UserDB.AuditLogType.None)]
        Task<ApiFirebase.CustomerStatus> GetCustomerStatus(string userId);
    }
}
