using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.Database;
using SelmeTia.Models;
using SelmeTia.Models.UserDB;
using SelmeTia.State.Account;
using SelmeTia.State.App;

namespace SelmeTia.Tests
{
    /// <summary>
    /// One install of the app on a device of its own (its database folder, its stored credentials and refresh
    /// tokens), started the way the app starts, with the developer options' custom API and the sync tables
    /// pointed at the server stand-in.
    /// </summary>
    public class ServerDevice : IAppStateHelper, IAccountStateHelper, IDatabaseConnectionHelper, IDisposable
    {
        private readonly ServerStandIn _server;
        private readonly Dictionary<string, UserCredentials> _credentials = new Dictionary<string, UserCredentials>();
        private string _refreshTokens;

        public ServerDevice(ServerStandIn server)
        {
            _server = server;
            DatabaseFolderPath = Path.Combine(Path.GetTempPath(), "selmetia-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DatabaseFolderPath);
        }

        // The developer options, set on an earlier run for the user of this guid (null: no user yet): the custom
        // API lives in that user's local database.
        public void PointAtServer(string userGuid)
        {
            AppState.Initialize(this, this, this);
            LastUserGuid = userGuid;
            DatabaseConnectionController.PreConnectLocalDatabase(this);
            var defaults = LocalDefaults.Instance;
            defaults.CustomApiUrl = _server.Host;
            defaults.CustomApiId = ServerStandIn.ClientId;
            defaults.CustomApiSecret = ServerStandIn.ClientSecret;
            defaults.CustomApiEnabled = true;
            defaults.Save();
            LastUserGuid = null;
        }

        public async Task Start()
        {
            Environment.SetEnvironmentVariable("SELMETIA_SYNC_URL", _server.BaseUrl);
            PointAtServer(null);
            if (AppState.Current is LoadingState)
            {
                await AppState.Current.UpdateApp();
                await AppState.Current.LoadApp();
            }
            else
            {
                await AppState.Current.ReloadApp();
            }
        }

        // After the test disconnected the database.
        public void Dispose()
        {
            Directory.Delete(DatabaseFolderPath, true);
        }

        public string DatabaseFolderPath { get; }
        public string Pre0_31DatabaseFolderPath => DatabaseFolderPath;
        public bool DidMigrateToAzure { get; set; } = true;
        public Platform Platform => Platform.Android;
        public void InitCurrentPlatform() { }

        public string LastUserGuid { get; set; }

        public string InstalledAppVersion => "1.0.0";
        public void HandlerModifier(HttpClientHandler handler) { }
        public void CheckApiStatus(Features features) { }

        // Hands MedApi the credentials stored for the host, if any.
        public void RequestUserCredentials(string host)
        {
            if (!_credentials.TryGetValue(host, out var credentials))
                return;
            MedApi.CurrentApiUser.Username = credentials.Username;
            MedApi.CurrentApiUser.Password = credentials.Password;
        }

        public void StoreUserCredentials(string username, string password, string host)
        {
            SetUserCredentials(new UserCredentials { Username = username, Password = password }, host);
        }

        public void StoreRefreshToken(string refreshTokenJson) { _refreshTokens = refreshTokenJson; }
        public string RequestRefreshToken() => _refreshTokens;
        public void SetUserCredentials(UserCredentials userCredentials, string host) { _credentials[host] = userCredentials; }
        public UserCredentials GetUserCredentials(string host) => _credentials.TryGetValue(host, out var credentials) ? credentials : default;
    }
}
