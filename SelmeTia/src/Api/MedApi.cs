/*
 * Builds and hands out Refit clients for the medication API, and manages the OAuth tokens those
 * clients need. The host and OAuth client credentials are picked from the build's API version and
 * the platform, unless custom settings override them. Each HttpClient gets a handler that calls
 * back here for a user token, a client token, or to report an expired token. A user token is found
 * by trying, in order, the cached access token, a stored refresh token kept per user guid, a
 * password login tried up to three times, and finally a new anonymous account. Token work is
 * serialized by a semaphore, and credentials are persisted through delegates the app must assign
 * first. The class also syncs feature modules with the server and moves legacy product guids to
 * the new data set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Reflection;
using System.Net;
using System.Threading;
using SelmeTia.Models;
using SelmeTia.Models.Helpers;
using static SelmeTia.State.Account.AccountState;
using SelmeTia.State.Account;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.Dashboard;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Database;
using Refit;
using Newtonsoft.Json;
using SelmeTia.State.App;
using SelmeTia.DI;
using Newtonsoft.Json.Linq;

namespace SelmeTia.Api
{
    public class MedApi
    {

        /// <summary>
        /// Callback types for the static fields below. UserGetter, UserStorer and ApiStatusChecker
        /// are invoked without a null check on some paths, so they must be assigned before any
        /// token or feature call.
        /// </summary>
        public delegate void HttpClientHandlerModifier(HttpClientHandler handler);
        public delegate string RequestRefreshToken();
        public delegate void RequestUserCredentials(string host);
        public delegate void StoreRefreshToken(String refreshToken);
        public delegate void StoreUserCredentials(String username, String password, string host);
        public delegate void UpdateGuidsProgressDelegate(float progress);
        public delegate void CheckApiStatus(Features features);


        /// <summary>
        /// Cached server feature list; null means it has not been fetched yet. GetFeatures or
        /// LoginUser fill it lazily, and the baseAddress setter clears it so that a new host
        /// fetches its own list.
        /// </summary>
        private static Features Features = null;

        public const string UrlLive  = "api.service.example/";
        private const string UrlAlpha = "alpha.service.example/";
        private const string UrlBeta = "beta.service.example/";

        /// <summary>
        /// Guards GetModules so that two syncs cannot interleave their deletes and saves of
        /// ContentModule rows.
        /// </summary>
        private static object LoadingModulesLocker = new object();

        /// <summary>
        /// Per-environment OAuth client credentials, filled only when Platform is set to Android or
        /// iOS. Until then they are null, and CLIENT_ID and CLIENT_SECRET return null unless a
        /// custom API is configured.
        /// </summary>
        private static string clientAlphaId;
        private static string clientAlphaSecret;
        private static string clientBetaId;
        private static string clientBetaSecret;
        private static string clientLiveId;
        private static string clientLiveSecret;

        private static Platform _platform;

        private static Uri _baseAddress;

        /// <summary>
        /// Serializes GetUserToken and AccessTokenExpired so that only one login or refresh runs at
        /// a time. SemaphoreSlim is not reentrant, so code holding it must not call GetUserToken
        /// again.
        /// </summary>
        private static SemaphoreSlim TokenMutex = new SemaphoreSlim(1);

        /// <summary>
        /// Optional hook applied to each new handler before the HttpClient that wraps it is built.
        /// </summary>
        public static HttpClientHandlerModifier HandlerModifier;

        public static StoreUserCredentials UserStorer;
        public static RequestUserCredentials UserGetter;
        public static StoreRefreshToken RefreshTokenStorer;
        public static RequestRefreshToken RefreshTokenGetter;
        public static CheckApiStatus ApiStatusChecker;


        private static ICurrentApiUser _currentApiUser;

        /// <summary>
        /// Applied to every HttpClient made by httpClientInstance; changing it affects only clients
        /// created afterwards.
        /// </summary>
        public static TimeSpan timeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Kept separate from TokenMutex because GetClientToken is reached from
        /// GetAndStoreUserToken while TokenMutex is held. Waiting on that same semaphore there
        /// would deadlock.
        /// </summary>
        private static SemaphoreSlim ClientTokenSempaphore = new SemaphoreSlim(1);

        public static State.Account.AccountState AccountState => SelmeTia.State.Account.AccountState.Current;

        /// <summary>
        /// Fetches the features once and caches them in the static field. ApiStatusChecker is
        /// called only on the call that actually fetched the list.
        /// </summary>
        public static async Task<Features> GetFeatures()
        {
            if (Features == null)
            {
                Features = await Instance().GetFeatures();
                ApiStatusChecker(Features);
            }
            return Features;
        }

        /// <summary>
        /// Syncs modules, then reports the enabled module names to the server once per install,
        /// tracked by a flag in LocalDefaults. An exception from GetModules propagates and skips
        /// the callback. A failed upload is only logged and the flag stays false, so the next
        /// startup tries again.
        /// </summary>
        public static async Task GetModulesOnStartup(Action ProcessRetrievedModules, Action<string> DeleteFile)
        {
            await GetModules(DeleteFile);
            if (!LocalDefaults.Instance.HasSentModulesOnce)
            {
                try
                {
                    var enabledModules = new List<string>();
                    var modules = ContentModule.GetAll();
                    foreach (var module in modules)
                        if (module.IsOn)
                            enabledModules.Add(module.Name);
                    // The flag is set only after the upload succeeds.
                    await Instance().PutEnabledModules(new RequestModules { Modules = enabledModules.ToArray() });
                    LocalDefaults.Instance.HasSentModulesOnce = true;
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
            if (ProcessRetrievedModules != null)
                ProcessRetrievedModules();
        }

        /// <summary>
        /// Reconciles local ContentModule rows with the server's module features. Local modules the
        /// server no longer offers are deleted together with their logo file. Duplicate rows for a
        /// name are trimmed to one. Each server module is then updated or created and saved, and
        /// the returned list follows the server's order.
        /// </summary>
        public static async Task<List<ContentModule>> GetModules(Action<string> DeleteFile)
        {
            await GetFeatures();

            // The await on GetFeatures happens before this lock because an await cannot appear
            // inside a lock block; the work inside the lock is synchronous database access.
            lock (LoadingModulesLocker)
            {
                var featureModules = new List<Feature>();
                foreach (var feature in Features.AllFeatures)
                    if (feature.Type == FeatureType.Module)
                        featureModules.Add(feature);

                var oldPDL = ContentModule.GetAll();


                var currentPDL = new List<ContentModule>();
                // Example: local rows A, A, B with server modules A, C. B's rows and logo are
                // deleted, A's extra row is removed, A is updated and C is created.
                foreach (var module in oldPDL)
                {
                    if (featureModules.Find(m => m.Name == module.Name) == null)
                    {
                        if (module.LogoFileName != null && DeleteFile != null)
                            DeleteFile(module.LogoFileName);
                        // Deletes every row with this name, one query per deleted row.
                        while (ContentModule.Where(c => c.Name == module.Name).Count() > 0)
                            ContentModule.Where(c => c.Name == module.Name).First().Delete();
                    }
                    else
                    {
                        // Removes rows from the end until exactly one row with this name remains.
                        while (ContentModule.Where(c => c.Name == module.Name).Count() > 1)
                            ContentModule.Where(c => c.Name == module.Name).Last().Delete();
                        currentPDL.Add(module);
                    }
                }

                var retVal = new List<ContentModule>();
                foreach (var featureModule in featureModules)
                {
                    var module = currentPDL.Find(m => m.Name == featureModule.Name);
                    if (module == null)
                        module = new ContentModule();
                    module.Name = featureModule.Name;
                    module.Title = featureModule.Title;
                    module.DescriptionGeneral = featureModule.Text;
                    module.DescriptionAndroid = featureModule.TextAndroid;
                    module.DescriptionIOS = featureModule.TextIOS;
                    module.Acknowledgement = featureModule.Acknowledgement;
                    module.PrivacyStatement = featureModule.PrivacyStatement;
                    module.PrivacyAnchor = featureModule.PrivacyAnchor;
                    // IsOn is forced on only when the stored OnByDefault is false and the server's
                    // is true. So a module whose server default just turned on is switched on,
                    // while a module that was already on by default keeps the user's choice.
                    if (!module.OnByDefault  && featureModule.OnByDefault)
                        module.IsOn = true;
                    module.OnByDefault = featureModule.OnByDefault;
                    // Logo fields are overwritten only when the server sends a non-empty logo;
                    // otherwise the earlier values stay. The file name is derived from the name,
                    // so a module named "diary" gets "diarylogo.png".
                    if (featureModule.Logo != null && featureModule.Logo != "")
                    {
                        module.LogoFileName = featureModule.Name + "logo.png";
                        module.LogoUrl = featureModule.Logo;
                    }
                    // Links are replaced as a whole on every sync, and the server's Links
                    // collection must be non-null for this loop.
                    List<ContentModuleLink> links = new List<ContentModuleLink>();
                    foreach (var link in featureModule.Links)
                        links.Add(new ContentModuleLink { Name = link.Name, Url = link.Url });
                    module.Links = links;
                    module.MedicineIDs = featureModule.ActivationGuids;
                    module.Save();
                    retVal.Add(module);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Setting the platform loads the matching client key pairs for all three environments. Any
        /// other value leaves the previously loaded keys unchanged.
        /// </summary>
        public static Platform Platform
        {
            get => _platform;
            set
            {
                _platform = value;
                if (value == Platform.Android)
                    SetAndroidClientKeys();
                else if (value == Platform.iOS)
                    SetIOSClientKeys();
            }
        }

        private static void SetAndroidClientKeys()
        {
            clientAlphaId = AppVersionConstants.CurrentAppAlphaClientKeys.AndroidClientKey;
            clientAlphaSecret = AppVersionConstants.CurrentAppAlphaClientKeys.AndroidClientSecret;
            clientBetaId = AppVersionConstants.CurrentAppBetaClientKeys.AndroidClientKey;
            clientBetaSecret = AppVersionConstants.CurrentAppBetaClientKeys.AndroidClientSecret;
            clientLiveId = AppVersionConstants.CurrentAppLiveClientKeys.AndroidClientKey;
            clientLiveSecret = AppVersionConstants.CurrentAppLiveClientKeys.AndroidClientSecret;
        }

        private static void SetIOSClientKeys()
        {
            clientAlphaId = AppVersionConstants.CurrentAppAlphaClientKeys.IOSClientKey;
            clientAlphaSecret = AppVersionConstants.CurrentAppAlphaClientKeys.IOSClientSecret;
            clientBetaId = AppVersionConstants.CurrentAppBetaClientKeys.IOSClientKey;
            clientBetaSecret = AppVersionConstants.CurrentAppBetaClientKeys.IOSClientSecret;
            clientLiveId = AppVersionConstants.CurrentAppLiveClientKeys.IOSClientKey;
            clientLiveSecret = AppVersionConstants.CurrentAppLiveClientKeys.IOSClientSecret;
        }

        public static ApiVersion ApiVersion => AppVersionConstants.CurrentAppApiVersion;

        /// <summary>
        /// A custom URL wins only when the custom API is enabled and the URL is non-null. Otherwise
        /// Alpha and Beta map to their constants and every other version falls to the live host.
        /// </summary>
        public static string API_BASE_HOST {
            get
            {
                if (LocalDefaults.Instance?.CustomApiEnabled ?? false)
                    if (LocalDefaults.Instance?.CustomApiUrl != null) return LocalDefaults.Instance.CustomApiUrl;

                switch (ApiVersion)
                {
                    case ApiVersion.Alpha:
                        return UrlAlpha;
                    case ApiVersion.Beta:
                        return UrlBeta;
                    default:
                        return UrlLive;
                }
            }
        }

        public static string API_BASE_URL
        {
            get
            {
                return "https://" + API_BASE_HOST;
            }
        }


        /// <summary>
        /// A custom id is used only when the custom API is enabled and the id is set. This check is
        /// separate from the URL check, so a custom URL can be combined with the built-in id.
        /// </summary>
        public static string CLIENT_ID
        {
            get
            {
                if (LocalDefaults.Instance != null && LocalDefaults.Instance.CustomApiEnabled && LocalDefaults.Instance.CustomApiId != null)
                    return LocalDefaults.Instance.CustomApiId;
                switch (ApiVersion)
                {
                    case ApiVersion.Alpha:
                        return clientAlphaId;
                    case ApiVersion.Beta:
                        return clientBetaId;
                    default:
                        return clientLiveId;
                }
            }
       }

        /// <summary>
        /// Resolved the same way as CLIENT_ID, with the custom secret checked on its own.
        /// </summary>
        public static string CLIENT_SECRET
        {
            get
            {
                if (LocalDefaults.Instance != null && LocalDefaults.Instance.CustomApiEnabled && LocalDefaults.Instance.CustomApiSecret != null)
                    return LocalDefaults.Instance.CustomApiSecret;
                switch (ApiVersion)
                {
                    case ApiVersion.Alpha:
                        return clientAlphaSecret;
                    case ApiVersion.Beta:
                        return clientBetaSecret;
                    default:
                        return clientLiveSecret;
                }
            }
          
        }

        /// <summary>
        /// Changing the address wipes all cached credentials, both tokens and the feature cache, so
        /// nothing obtained from the old host is reused. Only HttpClients created after the change
        /// use the new address.
        /// </summary>
        public static Uri baseAddress
        {
            get => _baseAddress;
            set
            {
                var currentUser = CurrentApiUser;
                _baseAddress = value;
                currentUser.Username = null;
                currentUser.Password = null;
                currentUser.UserAccessToken = null;
                currentUser.RefreshToken = null;
                currentUser.ClientAccessToken = null;
                MedApi.Features = null;
            }
        }

        /// <summary>
        /// Every acquisition through MutexLocker must be matched by exactly one MutexUnlocker on
        /// every path, including failures.
        /// </summary>
        private static async Task MutexLocker()
        {
            await TokenMutex.WaitAsync();
        }

        private static void MutexUnlocker()
        {
            TokenMutex.Release();
        }

        /// <summary>
        /// Wraps an access token with a local expiry time. The expiry is set 10 seconds early:
        /// expiresIn 3600 issued at 12:00:00 gives ExpiresAt 12:59:50, so the token counts as
        /// expired shortly before the server's own expiry.
        /// </summary>
        public class OauthTokenInfo
        {
            public String Token { get; private set; }
            public DateTime ExpiresAt { get; private set; }
            private DateTime RefreshedAt { get; set; }

            public OauthTokenInfo(String token, int expiresIn)
            {
                Token = token;
                ExpiresAt = DateTime.UtcNow.AddSeconds(expiresIn - 10);
                RefreshedAt = DateTime.UtcNow;
            }

            /// <summary>
            /// A request sent with the old token can fail after a refresh has already happened.
            /// Ignoring calls within 5 seconds of creation keeps such a late 401 from voiding the
            /// new token. Otherwise the expiry is moved 1 second into the past.
            /// </summary>
            public void Expired()
            {
                if (DateTime.UtcNow - RefreshedAt < TimeSpan.FromSeconds(5))
                    return;
                ExpiresAt = DateTime.UtcNow.AddSeconds(-1);
            }

            public bool IsExpired => ExpiresAt < DateTime.UtcNow;
        }

        /// <summary>
        /// Holds a JSON object mapping user guid to refresh token and is parsed fresh on every
        /// read. A missing getter, a null value or invalid JSON all give an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> RefreshTokenDictionary
        {
            get
            {
                try
                {
                    return JObject.Parse(RefreshTokenGetter?.Invoke()).ToObject<Dictionary<string, string>>();
                }
                catch
                {
                    return new Dictionary<string, string>();
                }
            }
        }

        /// <summary>
        /// Resolved from the DI container on first access unless a value was assigned earlier.
        /// </summary>
        public static ICurrentApiUser CurrentApiUser {
            get
            {
                if (_currentApiUser == null)
                    _currentApiUser = Container.Resolve<ICurrentApiUser>();
                return _currentApiUser;
            }

            set
            {
                _currentApiUser = value;
            }
        }

        public static String Username => CurrentApiUser.Username;

        /// <summary>
        /// Runs GetAndStoreUserToken under TokenMutex and releases the semaphore on both the
        /// success and the failure path before returning or rethrowing.
        /// </summary>
        public static async Task<String> GetUserToken()
        {
            string retVal = null;
            try { 
                await MutexLocker();
                retVal = await GetAndStoreUserToken();
                MutexUnlocker();
            } catch(Exception e)
            {
                MutexUnlocker();
                throw e;
            }
            return retVal;

        }

        /// <summary>
        /// Must run while TokenMutex is held. When no credentials are in memory, UserGetter is
        /// asked to load the saved ones for the current host. It is expected to write them into
        /// CurrentApiUser, which is why the username and password are read again after the refresh
        /// attempt.
        /// </summary>
        private static async Task<String> GetAndStoreUserToken()
        {
            var currentUser = CurrentApiUser;

            // current access token is ok, so jus return that
            if (currentUser.UserAccessToken != null && currentUser.UserAccessToken.ExpiresAt > DateTime.UtcNow)
                return currentUser.UserAccessToken.Token;

            var username = currentUser.Username;
            var password = currentUser.Password;
            // get user from settings
            if (username.IsNullOrEmpty() || password.IsNullOrEmpty())
                UserGetter(API_BASE_HOST);

            // try refreshtoken first
            if (currentUser.RefreshToken.IsNullOrEmpty())
            {
                // The refresh token is looked up by the current user guid. A null guid becomes the
                // empty key, which SaveRefreshToken never writes, so that lookup finds nothing.
                var refreshTokens = RefreshTokenDictionary;
                var userGuid = AccountState.Current.UserGuid ?? "";
                currentUser.RefreshToken = refreshTokens.ContainsKey(userGuid) ? refreshTokens[userGuid] : null;
            }
            if (currentUser.RefreshToken != null)
            {
                try
                {
                    // On success, GetUserByRefreshing has already stored the new access token and
                    // refresh token.
                    var (accessToken, _) = await GetUserByRefreshing().ConfigureAwait(false);
                    return accessToken;
                }
                catch (Exception ex)
                {
                    // Only a 401 from the refresh falls through to the password login; any other
                    // failure propagates to the caller.
                    if (!(ex is ApiException apiEx) || apiEx.StatusCode != HttpStatusCode.Unauthorized)
                        throw ex;
                    Logger.Log(LogLevel.Error, ex,
                        new Dictionary<string, string> {{"username", username}, {"description", "refresh Unauthorized"} });
                }
            }

            username = currentUser.Username;
            password = currentUser.Password;

            // Up to three attempts, with a 1-second pause after each failure. Timeouts or
            // cancellations, network errors, 5xx and 429 responses are rethrown at once; other
            // failures are logged and retried. Three 401s therefore take about 3 seconds before
            // falling through.
            int tries = 0;
            if(!username.IsNullOrEmpty() && !password.IsNullOrEmpty())
                do
                {
                    tries++;
                    try
                    {
                        var newUser = await LoginUser(username, password).ConfigureAwait(false);
                        currentUser.UserAccessToken = new OauthTokenInfo(newUser.AccessToken, newUser.ExpiresIn);
                        currentUser.RefreshToken = newUser.RefreshToken;
                        SaveRefreshToken(AccountState.Current.UserGuid, newUser.RefreshToken);
                        return currentUser.UserAccessToken.Token;
                    }
                    catch (TaskCanceledException e)
                    {
                        Logger.Log(e);
                        throw;
                    }
                    catch (HttpRequestException e)
                    {
                        Logger.Log(e);
                        throw;
                    }
                    catch (ApiException e)
                    {
                        Logger.Log(e);
                        int status = (int)e.StatusCode;
                        if ((500 <= status && status < 600) || status == (int)HttpStatusCode.TooManyRequests) // Server errors or throttle
                            throw;
                    }
                    // exception, but not those we will throw
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }

                    await Task.Delay(1000);
                } while (tries < 3);

            // A username without a working login is an error. If the password is missing, the
            // login loop was skipped entirely and the user is logged out before the exception is
            // thrown.
            if (!username.IsNullOrEmpty())
            {
                // username was set, so we should know it works
                if (password.IsNullOrEmpty())
                    AccountState.LogoutUser();
                throw new Exception("Login failed!");
            }

            // No username at all means an anonymous account is created. A client-credentials token
            // is obtained and cached first.
            await GetClientToken();
            var newAccount = await CreateAccount();
            // The guid is stored before the credentials are checked, so it stays set even when the
            // account comes back without credentials and null is returned.
            AccountState.Current.UserGuid = newAccount.Guid;
            if (newAccount?.UserName == null || newAccount?.Password == null)
                return null;
            currentUser.Username = newAccount.UserName;
            currentUser.Password = newAccount.Password;
            // The credentials are persisted before logging in. If this login fails, a later call
            // finds them and takes the password path.
            UserStorer(currentUser.Username, currentUser.Password, API_BASE_HOST);
            var newUserTwo = await LoginUser(newAccount.UserName, newAccount.Password);
            currentUser.UserAccessToken = new OauthTokenInfo(newUserTwo.AccessToken, newUserTwo.ExpiresIn);
            currentUser.RefreshToken = newUserTwo.RefreshToken;
            SaveRefreshToken(AccountState.Current.UserGuid, newUserTwo.RefreshToken);
            return currentUser.UserAccessToken.Token;
        }

        /// <summary>
        /// Returns the user access token when a valid one exists; otherwise it returns the client
        /// token, fetching it only if none is cached. Once cached, the client token is reused until
        /// it is cleared, for example by the baseAddress setter.
        /// </summary>
        private static async Task<string> GetClientToken()
        {
            await ClientTokenSempaphore.WaitAsync().ConfigureAwait(false);
            var currentUser = CurrentApiUser;
            try
            {
                if (currentUser.UserAccessToken != null && !currentUser.UserAccessToken.IsExpired)
                    return currentUser.UserAccessToken.Token;
                if (currentUser.ClientAccessToken == null)
                {
                    OAuthClient clientToken = await Instance().GetOauthClient(new OauthClientRequest {GrantType = "client_credentials", ClientId = CLIENT_ID, ClientSecret = CLIENT_SECRET });
                    currentUser.ClientAccessToken = new OauthTokenInfo(clientToken.AccessToken, clientToken.ExpiresIn);
                }
            }
            finally
            {
                ClientTokenSempaphore.Release();
            }

            return currentUser.ClientAccessToken.Token;
        }

        /// <summary>
        /// Exchanges the current refresh token for a new token pair. The new refresh token replaces
        /// the old one both in memory and in the per-guid store. The caller must hold TokenMutex.
        /// </summary>
        private static async Task<(String, String)> GetUserByRefreshing()
        {
            var currentUser = CurrentApiUser;
            OAuthRefresh tokens = await Instance().RefreshAccessToken(new OauthRefreshRequest { GrantType = "refresh_token", ClientId = CLIENT_ID, ClientSecret = CLIENT_SECRET, RefreshToken = currentUser.RefreshToken });
            currentUser.UserAccessToken = new OauthTokenInfo(tokens.AccessToken, tokens.ExpiresIn);
            currentUser.RefreshToken = tokens.RefreshToken;
            SaveRefreshToken(AccountState.Current.UserGuid, tokens.RefreshToken);
            return (currentUser.UserAccessToken.Token, tokens.RefreshToken);
        }

        /// <summary>
        /// Reads the whole stored map, inserts or updates one entry and writes it all back.
        /// Example: a stored {"u1":"r1"} plus guid u2 with token r2 becomes {"u1":"r1","u2":"r2"}.
        /// Nothing is saved for a null or empty guid.
        /// </summary>
        private static void SaveRefreshToken(String userGuid, String refreshToken)
        {
            if (userGuid.IsNullOrEmpty())
                return;

            var dic = RefreshTokenDictionary;
            if (dic.ContainsKey(userGuid))
                dic[userGuid] = refreshToken;
            else
                dic.Add(userGuid, refreshToken);

            RefreshTokenStorer?.Invoke(JsonConvert.SerializeObject(dic));
        }

        /// <summary>
        /// Passed to each handler as its expiry callback. It takes TokenMutex so that a token
        /// cannot be marked expired while a login or refresh is in progress.
        /// </summary>
        private static async Task AccessTokenExpired()
        {
            try {
                await MutexLocker();
                CurrentApiUser.AccessTokenExpired();
                MutexUnlocker();
            } catch(Exception e)
            {
                MutexUnlocker();
                throw e;
            }
        }

        /// <summary>
        /// Uses the password grant, with scopes set to all feature names joined by commas: features
        /// "a" and "b" give "a,b". If the features cannot be fetched, the failure is logged and the
        /// scopes are an empty string.
        /// </summary>
        private static async Task<OauthUser> LoginUser(String username, String password)
        {
            if(Features == null)
            {
                try
                {
                    Features = await Instance().GetFeatures();
                    ApiStatusChecker(Features);
                }
                catch (Exception e)
                {
                    Logger.Log("no features :(" + e);
                }
            }
            string scopes = Features == null ? "" : String.Join(",", Features.AllFeatureNames.ToArray());
            return await Instance().GetOauthUser(new OauthUserRequest { GrantType = "password", ClientId = CLIENT_ID, ClientSecret = CLIENT_SECRET, Username = username, Password = password, Scopes = scopes });
        }

        /// <summary>
        /// Creates an account on the server. When the account has an onboarding deck guid,
        /// analytics gets a new random user id and the guid as a user property.
        /// </summary>
        private static async Task<Account> CreateAccount()
        {
            Account account = await Instance().PutAccount();
            var code = account?.OnboardingDeckGuid;
            if (code != null)
            {
                AnalyticsLoggerDelegate.SetUserId(Guid.NewGuid().ToString());
                AnalyticsLoggerDelegate.UpdateUserProperties(new Dictionary<string, string>
                {
                    {"onboarding_deck_guid", code},
                });
            }
            return account;
        }

        /// <summary>
        /// Each call builds a new handler and HttpClient, wired to this class's token callbacks.
        /// With app version 1.0 on Android, the User-Agent header is "SelmeTia/1.0 (Android)".
        /// </summary>
        public static HttpClient httpClientInstance(Func<List<MethodBase>> stackTraceGetter)
        {
            var handler = new MedApiHttpClientHandler(GetUserToken, GetClientToken, AccessTokenExpired);
            if (HandlerModifier != null)
                HandlerModifier(handler);
            var retVal = new HttpClient(handler) {BaseAddress = baseAddress, Timeout = timeout};
            string userAgent = "SelmeTia/" + AppState.Current.AppVersion + " (" + Platform.ToString() + ")";
            retVal.DefaultRequestHeaders.Add("User-Agent", userAgent);
            return retVal;
        }

        /// <summary>
        /// Throws when no shared stack-trace getter has been stored in Statics.
        /// </summary>
        public static HttpClient httpClientInstanceReusingStackTraceGetter()
        {
            if (Statics._stackTraceGetter == null)
                throw new ArgumentNullException("stackTraceGetter");
            return httpClientInstance(Statics._stackTraceGetter);
        }

        /// <summary>
        /// Every call creates a new HttpClient and Refit implementation. Null properties are left
        /// out of serialized request bodies.
        /// </summary>
        public static IMedApi Instance(Func<List<MethodBase>> stackTraceGetter)
        {
            return RestServiceFor<IMedApi>(httpClientInstance(stackTraceGetter), new RefitSettings(new NewtonsoftJsonContentSerializer(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })));
        }

        public static IMedApi Instance()
        {
            return Instance(Statics._stackTraceGetter);
        }

        private static T RestServiceFor<T>(HttpClient client, RefitSettings settings)
        {
            var implType = "AutoGenerated" + typeof(T).Name;
            var ctor = RequestBuilder.ForType<T>(settings);
            var generatedType = Type.GetType(typeof(T).AssemblyQualifiedName.Replace(typeof(T).Name, implType));
            if (generatedType == null)
                throw new InvalidOperationException($"{typeof(T).Name} doesn't look like a Refit interface. Make sure it has at least one method with a Refit HTTP method attribute and Refit is installed in the project.");
            return (T)Activator.CreateInstance(generatedType, new object[] { client, ctor });
        }

        /// <summary>
        /// Moves each pending user product to the new data set, using its legacy article guid first
        /// and its product guid otherwise. If the server's match is from the new data set and its
        /// parents exist locally or can be saved, the guids are updated; otherwise the product
        /// becomes a user-defined one. Returns true if any product failed with an error other than
        /// 406.
        /// </summary>
        public static async Task<bool> UpdateGuidsIfNeeded(UpdateGuidsProgressDelegate progressHandler)
        {
            var userProducts = UserProduct.GetAll();
            float completedProducts = 0;
            bool anyFailed = false;
            bool anyProductsToOwnProduct = false;
            foreach (var userProduct in userProducts)
            {
                if (!userProduct.ShouldUpdateGuid())
                {
                    // completedProducts is a float, so the progress is a true fraction: four
                    // products report 0.25, 0.5, 0.75 and 1.0. An empty list reports no progress
                    // at all.
                    progressHandler?.Invoke((++completedProducts) / userProducts.Count);
                    continue;
                }
                try
                {
                    if (userProduct.articleGuid != null)
                    {
                        var response = await Instance().GetNewArticleForLegacyArticle(userProduct.articleGuid);
                        if (response.FromNewDataSet && HasValidParents(response.Article))
                        {
                            userProduct.productGuid = response.Article.productGuid;
                            userProduct.articleGuid = response.Article.guid;
                            userProduct.Save();
                        }
                        else
                        {
                            ConvertUserProductToOwnProduct(userProduct, response);
                            anyProductsToOwnProduct = true;
                        }
                    }
                    else if (userProduct.productGuid != null)
                    {
                        var response = await Instance().GetNewProductForLegacyProduct(userProduct.productGuid);
                        if (response.FromNewDataSet && HasValidParents(response.Product))
                        {
                            userProduct.productGuid = response.Product.guid;
                            userProduct.Save();
                        }
                        else
                        {
                            ConvertUserProductToOwnProduct(userProduct, response);
                            anyProductsToOwnProduct = true;
                        }
                    }
                }
                catch (ApiException e)
                {
                    // A 406 converts the product using its intake history, but only if it still
                    // needs a guid update. Other API errors are logged and leave the product
                    // unchanged.
                    if (e.StatusCode == HttpStatusCode.NotAcceptable)
                    {
                        if (userProduct.ShouldUpdateGuid())
                        {
                            ConvertNotFoundUserProductToOwnProduct(userProduct);
                            anyProductsToOwnProduct = true;
                        }
                    }
                    else
                    {
                        LogFailedMedicine(e, userProduct);
                        anyFailed = true;
                    }
                }
                catch (Exception e)
                {
                    LogFailedMedicine(e, userProduct);
                    Logger.Log(e);
                    anyFailed = true;
                }
                progressHandler?.Invoke((++completedProducts) / userProducts.Count);
            }
            // At most one warning card is created per run, however many products were converted.
            if(anyProductsToOwnProduct)
                DashboardCardFactory.GenerateBasicCard(DashboardCardType.Warning, AppResources.MedicinesReplacedToUserProductTitle, "SelmeTia", 
                    AppResources.MedicinesReplacedToUserProductMessage, null, null, 0, 
                    new DashboardCardButton("Contact", "mailto:helpdesk@support.example"));
            return anyFailed;
        }

        /// <summary>
        /// Logs the failure with the product's article and product guids, and adds the HTTP status
        /// when the exception is an ApiException.
        /// </summary>
        private static void LogFailedMedicine(Exception e, UserProduct userProduct)
        {
            var extra = new Dictionary<string, string>
            {
                {"article", userProduct.articleGuid},
                {"product", userProduct.productGuid}
            };
            if (e is ApiException apiE)
                extra.Add("statusCode", apiE.StatusCode.ToString()); 
            Logger.Log(LogLevel.Error, e, extra);
        }

        /// <summary>
        /// An article counts as valid only if its product already exists locally and passes the
        /// product check. As a side effect, the article is saved when it is missing locally or when
        /// its stored product guid differs.
        /// </summary>
        private static bool HasValidParents(Models.MedicineDB.Article article)
        {
            if (article == null)
                return false;
            if (!Models.MedicineDB.Product.Where(p => p.guid == article.productGuid).Any())
                return false;
            if (!HasValidParents(Models.MedicineDB.Product.Get(article.productGuid)))
                return false;
            if (Models.MedicineDB.Article.Where(a => a.guid == article.guid).Any())
            {
                if (Models.MedicineDB.Article.Get(article.guid).productGuid != article.productGuid)
                    article.Save();
            }
            else
                article.Save();
            return true;
        }

        /// <summary>
        /// Returns true for a product that is already stored. Otherwise the product is saved and
        /// accepted only if its medicine exists locally.
        /// </summary>
        private static bool HasValidParents(Models.MedicineDB.Product product)
        {
            if (product == null)
                return false;
            if (Models.MedicineDB.Product.Where(p => p.guid == product.guid).Any())
                return true;
            if (Models.MedicineDB.Medicine.Where(m => m.guid == product.medicineGuid).Any())
            {
                product.Save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Falls back to the history-based conversion when the response lacks a medicine or a
        /// product. Otherwise the product becomes a user-defined one with both guids cleared. Name,
        /// strength and form come from the medicine, and the brand from the product.
        /// </summary>
        private static void ConvertUserProductToOwnProduct(UserProduct userProduct, LegacyArticleProductResponse legacyResponse)
        {
            if(legacyResponse.Medicine == null || legacyResponse.Product == null)
            {
                ConvertNotFoundUserProductToOwnProduct(userProduct);
                return;
            }
            var current = userProduct;
            current.LoadChildren();
            current.Type = UserProductType.Own;
            current.productGuid = null;
            current.articleGuid = null;
            if (legacyResponse.Medicine != null)
            {
                current.OwnName = legacyResponse.Medicine.Name;
                current.OwnStrength = legacyResponse.Medicine.Strength;
                current.OwnForm = legacyResponse.Medicine.Form;
                // Without a unit name from the server, the form type is derived from the legacy
                // form string; otherwise all unit fields are copied from the response.
                if(legacyResponse.Medicine.UnitSingle == null)
                    current.SetFormType(Util.MedicineFormUnitType.OldFormToNewType(legacyResponse.Medicine.Form));
                else
                {
                    current.OwnUnitSingle = legacyResponse.Medicine.UnitSingle;
                    current.OwnUnitPlural = legacyResponse.Medicine.UnitPlural;
                    current.OwnUnitAbbreviation = legacyResponse.Medicine.UnitAbbreviation;
                    current.OwnCountable = legacyResponse.Medicine.UnitCountable;
                    current.OwnStockable = legacyResponse.Medicine.UnitStockable;
                    current.OwnIncrementAmount = legacyResponse.Medicine.IncrementAmount;
                    current.OwnAction = legacyResponse.Medicine.UnitVerb;
                }
            }
            if (legacyResponse.Product != null)
            {
                current.OwnBrand = legacyResponse.Product.BrandLabelText;
            }
            if (legacyResponse.Article != null)
            {
                // The packing size is copied from the article only when the response includes an
                // article.
                current.OwnPackingSize = legacyResponse.Article.Amount.ToString();
            }

            current.Save();
        }

        /// <summary>
        /// Uses the earliest intake-history entry, ordered by FilledInDate, to supply the name,
        /// strength, form and brand. A product with no history is deleted instead.
        /// </summary>
        private static void ConvertNotFoundUserProductToOwnProduct(UserProduct userProduct)
        {
            var upToConvert = IntakeHistoryProduct.Where(p => p.UserMedicineId == userProduct.Id);
            if (upToConvert.Count() > 0)
            {
                upToConvert = upToConvert.OrderBy(p => p.FilledInDate).ToList();
                var withName = upToConvert.First();
                var current = userProduct;
                current.LoadChildren();
                current.Type = UserProductType.Own;
                current.productGuid = null;
                current.articleGuid = null;
                current.OwnName = withName.Name;
                current.OwnStrength = withName.Strength;
                current.SetFormType(Util.MedicineFormUnitType.OldFormToNewType(withName.UnitType));
                current.OwnBrand = withName.Brand;
                current.Save();
            }
            else
            {
                userProduct.LoadChildren();
                userProduct.Delete();
            }
        }

        /// <summary>
        /// Decodes the middle segment of the user access token as base64url and pads it with "=" to
        /// a multiple of 4; a 10-character segment gets two. This throws when there is no user
        /// token or the token has fewer than two segments.
        /// </summary>
        public static JObject GetPayloadFromAccessToken()
        {
            string[] parts = CurrentApiUser.UserAccessToken.Token.Split('.');
            string s = parts[1].Replace('-', '+').Replace('_', '/');
            while (s.Length % 4 != 0)
                s += "=";
            return JObject.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(s)));
        }
        public static string GetUserGuidFromAccessToken()
        {
            // Reads the "sub" claim from the payload.
            return GetPayloadFromAccessToken()["sub"].Value<string>();
        }
        /// <summary>
        /// A failure of the account-info request propagates. If the returned email differs from the
        /// stored username, the email becomes the username and the password is cleared and
        /// persisted. Any later error is logged, and an empty payload is returned with the info.
        /// </summary>
        public static async Task<(AccountInfo, JObject)> GetAccountInfo()
        {
            var currentUser = CurrentApiUser;
            AccountInfo info = await Instance().GetAccountInfo();
            try
            {
                var email = info.Email;
                if (email != null && email != currentUser.Username)
                {
                    currentUser.Username = email;
                    currentUser.Password = null;
                    UserStorer?.Invoke(email, null, API_BASE_HOST);
                }

                return (info, GetPayloadFromAccessToken());
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return (info, new JObject());
            }
        }

        /// <summary>
        /// First resets the initialised and locked flags. A null user means logout: credentials and
        /// guid are cleared, the synced database is flagged for deletion, and caches and the
        /// connection are dropped. Otherwise the tokens are stored and the guid is read from the
        /// token's "sub" claim. The refresh token is saved under that guid, the username is kept
        /// and the password cleared. Any exception returns null.
        /// </summary>
        public static ICurrentApiUser SetNewUser(OauthUser user, string username)
        {
            ICurrentApiUser currentUser = CurrentApiUser;

            try
            {
                Models.UserDB.LocalDefaults.Instance.IsInitialised = false;
                Models.UserDB.LocalDefaults.Instance.IsLocked = false;
                Models.UserDB.LocalDefaults.Instance.Save(true);
                if (user == null)
                {
                    currentUser.UserAccessToken = null;
                    currentUser.RefreshToken = null;
                    currentUser.Username = null;
                    currentUser.Password = null;
                    UserStorer(null, null, API_BASE_HOST);
                    AccountState.Current.UserGuid = null;
                    LocalDefaults.Instance.SynchedDatabaseNeedsDeletion = true;
                    LocalDefaults.Instance.Save(true);
                    DatabaseManager.ClearAllCaches();
                    DatabaseManager.State.DisconnectDatabase();
                    return null;
                }

                DatabaseManager.ClearAllCaches();
                DatabaseManager.State.DisconnectDatabase();
                OauthTokenInfo tokenInfo = new OauthTokenInfo(user.AccessToken, user.ExpiresIn);
                string[] parts = user.AccessToken.Split('.');
                string s = parts[1].Replace('-', '+').Replace('_', '/');
                while (s.Length % 4 != 0)
                    s += "=";
                var data = Convert.FromBase64String(s);
                string userGuid = JObject.Parse(System.Text.Encoding.UTF8.GetString(data))["sub"].Value<string>();

                SaveRefreshToken(userGuid, user.RefreshToken);
                currentUser.UserAccessToken = tokenInfo;
                currentUser.RefreshToken = user.RefreshToken;
                currentUser.Username = username;
                currentUser.Password = null;
                UserStorer(currentUser.Username, currentUser.Password, API_BASE_HOST);

                // The connection state is set before the guid is reset and then assigned.
                DatabaseConnectionController.CurrentUserState = DatabaseConnectionController.UserState.OfflineWithGuid;

                AccountState.Current.ResetUserGuid();
                AccountState.Current.UserGuid = userGuid;
                return currentUser;
            }
            catch
            {
                return null;
            }
      }

        /// <summary>
        /// Returns true only for a 200 response; any other status or any exception gives false.
        /// </summary>
        public static async Task<bool> CheckEmailIsVerified(string email)
        {
            try
            {
                var response = await Instance().CheckEmailIsVerified(email);
                if (response.StatusCode == HttpStatusCode.OK)
                    return true;
            }
            catch (Exception){ }
            return false;
        }

        /// <summary>
        /// Maps the JSON "phone_number" field.
        /// </summary>
        public class OTPSentResponse
        {
            [JsonProperty("phone_number")]
            public string PhoneNumber { get; set; }
        }
    }
}
