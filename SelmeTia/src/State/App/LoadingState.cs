/*
 * Drives app startup. LoadApp runs Load on a worker thread, which wires the API delegates and
 * certificate validation, loads the account, and then either locks the app or connects the
 * database. While loading is still current, a database change to pulling moves the app to
 * PullingDataState, and a change to pulled moves it to RunningState. UpdateApp compares the
 * installed version with the stored one and records the result in OldVersion and FirstInstall.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using SelmeTia.Api;
using SelmeTia.Database;
using SelmeTia.DI;
using SelmeTia.Models.UserDB;
using SelmeTia.Services.Account;
using SelmeTia.State.Account;
using SelmeTia.State.Database;

namespace SelmeTia.State.App
{
    public class LoadingState : AppState, IDatabaseStateUpdateListener
    {
        /// <summary>
        /// Set by UpdateApp to the previously stored version, or to the installed version on a
        /// first install.
        /// </summary>
        public static string OldVersion;
        public static bool FirstInstall;

        Task PullingDataTask;

        public override Task LoadApp()
        {
            return Task.Run(() =>
            {
                Load();
            });
        }

        public override Task UpdateApp()
        {
            DatabaseConnectionController.PreConnectLocalDatabase(DatabaseConnectionHelper);

            string appVersion = AppStateHelper.InstalledAppVersion;
            string dbAppVersion = LocalDefaults.Instance.AppVersion;
            // An empty stored version marks a first install. For example, empty stored and
            // installed "A" give FirstInstall true and OldVersion "A". Stored "A" and installed
            // "B" save "B" and leave OldVersion "A".
            bool appVersionIsNew = string.IsNullOrEmpty(dbAppVersion);

            dbAppVersion = appVersionIsNew ? appVersion : dbAppVersion;

            // The version and a UTC install date are saved only when the version is new or has
            // changed.
            if (appVersionIsNew || appVersion != dbAppVersion)
            {
                LocalDefaults.Instance.AppVersion = appVersion;
                LocalDefaults.Instance.VersionInstallDate = DateTime.Now.ToUniversalTime();
                LocalDefaults.Instance.Save(true);
            }

            FirstInstall = appVersionIsNew;
            OldVersion = dbAppVersion;

            return Task.CompletedTask;
        }

        protected override void Start() { }

        void IDatabaseStateUpdateListener.DatabaseUpdated(DatabaseState newState)
        {
            // Acts only while loading is still current, so later notifications to this stale
            // listener do nothing.
            if (Current is LoadingState)
            {
                if (newState is SelmeTia.State.Database.PullingDataState pullingState)
                {
                    // The new app state subscribes before it becomes current, so it can receive
                    // the later pulled notification.
                    PullingDataState pullingDataState = new PullingDataState();
                    DatabaseState.UpdateListeners += pullingDataState;
                    SetNewState(pullingDataState);
                    PullingDataTask = pullingState.PullingCompletedSource?.Task;
                }
                else if (newState is DataPulledState)
                {
                    SetNewState(new RunningState());
                }
            }
        }

        void Load()
        {
            AppVersion = AppStateHelper.InstalledAppVersion;

            SetupApis();

            // When Current is a NoAccountState, LoadUser replaces it synchronously, so the check
            // below sees the chosen state.
            AccountState.Current.LoadUser();

            if (AccountState.Current is RevokedLoginState)
            {
                SetNewState(new LockedState());

                // On Android the database is still connected while locked. This listener is not
                // registered, so no transition away from LockedState follows.
                if (DatabaseConnectionHelper.Platform == Platform.Android)
                {
                    DatabaseManager.State.ConnectDatabase();
                }
            }
            else
            {
                // Subscribing before connecting lets state changes raised during the connect reach
                // DatabaseUpdated.
                DatabaseState.UpdateListeners += this;
                DatabaseManager.State.ConnectDatabase();
            }
        }

        void SetupApis()
        {
            if (AppStateHelper.Platform == Platform.iOS)
            {
                LocalDefaults.Instance.CustomApiEnabled = false;
            }

            MedApi.baseAddress = new Uri(MedApi.API_BASE_URL);
            MedApi.HandlerModifier = new MedApi.HttpClientHandlerModifier(AppStateHelper.HandlerModifier);
            MedApi.ApiStatusChecker = new MedApi.CheckApiStatus(AppStateHelper.CheckApiStatus);
            MedApi.UserStorer = new MedApi.StoreUserCredentials(AppStateHelper.StoreUserCredentials);
            MedApi.UserGetter = new MedApi.RequestUserCredentials(AppStateHelper.RequestUserCredentials);
            MedApi.RefreshTokenStorer = new MedApi.StoreRefreshToken(AppStateHelper.StoreRefreshToken);
            MedApi.RefreshTokenGetter = new MedApi.RequestRefreshToken(AppStateHelper.RequestRefreshToken);
            MedApi.Platform = AppStateHelper.Platform;

            // Replaces the process-wide callback, so every connection made through
            // ServicePointManager is checked here.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = PinPublicKey;

            Container.GlobalLifetimeScope.Resolve<IAuthenticationService>().SetAppStateHelper(AppStateHelper);
        }

        static bool PinPublicKey(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // A WebRequest sender supplies its URI and a string sender is used as is. Any other
            // sender leaves url null.
            string url = sender is System.Net.WebRequest web ? web.RequestUri.ToString() : sender as string;

            if (certificate == null) return false;

            bool dnsMatch = false;

            var x509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate);
            var extension = x509.Extensions["2.5.29.17"];
            if (extension != null)
            {
                foreach (var entry in extension.Format(true).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var split = entry.Split('=');
                    var key = split[0];
                    var value = split.Length > 1 ? split[1] : null;

                    if (key.Contains("DNS") && value?.Contains("carevendor") == true) dnsMatch = true;
                }
            }

            // Hosts outside the three listed prefixes get ordinary validation. A null url counts
            // as a listed host and also needs the pin.
            if (url != null &&
                !url.StartsWith("https://api.carevendor.example", StringComparison.InvariantCultureIgnoreCase) &&
                !url.StartsWith("https://backend-live.example", StringComparison.InvariantCultureIgnoreCase) &&
                !url.StartsWith("https://www.zohoapis.eu/", StringComparison.InvariantCultureIgnoreCase))
            {
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            }

            if (!dnsMatch)  return false;

            var publicKey = "3082010A0282010100ABB5755A163ECAC74D6007AE36B9C7AE51F3D2F909A41A84D9EE1D009EF332876C6DC032B58BDD68AD2D99D803097269A03995103A28C34B7FF95CBC170CE91FE9B97F729E204377C3A967B6D46995C78491D4FFA2F7B4EF74E239D587C22C074D534F6CF1885B90FEE627B3273BA36C4D525EAADA8F578C52AB582382580AFAC9171DD96C12C56F22E46BFB81A8B85F466ACF24EC6945C0341F92A39FB0DE8C491FFD42DEADC7E22BA685051EFD1C4F100AF104C6AEA7CA66FDF748EEF3633BCAA37DD3FB3A64018BAB05865376EAD2643DCBF90E431EB0A2F91C080AA071DBB0C8D589F7CBA10B8942119E6EF0DEDAF887E2BB1C46AB91E60712A9AD6B7A670203010001";

            // The certificate's public key, as a hex string, must equal the pinned value exactly,
            // and there must be no policy errors.
            return certificate.GetPublicKeyString().Equals(publicKey) && sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
