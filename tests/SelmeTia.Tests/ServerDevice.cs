using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.Database;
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
    public class ServerDevice : AppInstall, IDisposable
    {
        private readonly ServerStandIn _server;
        private readonly Dictionary<string, UserCredentials> _credentials = new Dictionary<string, UserCredentials>();
        /// <summary>
        /// The refresh token JSON is kept in memory only, so a new ServerDevice starts without one.
        /// </summary>
        private string _refreshTokens;

        public ServerDevice(ServerStandIn server) : base("selmetia-device")
        {
            _server = server;
        }

        // The developer options, set on an earlier run for the user of this guid (null: no user yet): the custom
        // API lives in that user's local database.
        public void PointAtServer(string userGuid)
        {
            // This install serves all three roles AppState takes.
            AppState.Initialize(this, this, this);
            // Set only while the defaults are written, so they go into that user's local database.
            // It is cleared again before the app starts.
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
            // A first start runs update then load. A later start, once the state has left
            // LoadingState, reloads instead.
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

        // Hands MedApi the credentials stored for the host, if any.
        public override void RequestUserCredentials(string host)
        {
            // With nothing stored for the host, MedApi's current user is left as it is.
            if (!_credentials.TryGetValue(host, out var credentials))
                return;
            MedApi.CurrentApiUser.Username = credentials.Username;
            MedApi.CurrentApiUser.Password = credentials.Password;
        }

        public override void StoreUserCredentials(string username, string password, string host)
        {
            SetUserCredentials(new UserCredentials { Username = username, Password = password }, host);
        }

        public override void StoreRefreshToken(string refreshTokenJson) { _refreshTokens = refreshTokenJson; }
        public override string RequestRefreshToken() => _refreshTokens;
        public override void SetUserCredentials(UserCredentials userCredentials, string host) { _credentials[host] = userCredentials; }
        /// <summary>
        /// default when nothing is stored for the host.
        /// </summary>
        public override UserCredentials GetUserCredentials(string host) => _credentials.TryGetValue(host, out var credentials) ? credentials : default;
    }
}
