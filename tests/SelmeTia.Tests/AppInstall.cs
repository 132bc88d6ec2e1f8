using System;
using System.IO;
using System.Net.Http;
using SelmeTia.Api;
using SelmeTia.Database;
using SelmeTia.Models;
using SelmeTia.State.Account;
using SelmeTia.State.App;

namespace SelmeTia.Tests
{
    /// <summary>
    /// One install of the app on a device of its own: its database folder and what the app's states ask the platform.
    /// It keeps no credentials or refresh tokens unless a subclass does.
    /// </summary>
    public abstract class AppInstall : IAppStateHelper, IAccountStateHelper, IDatabaseConnectionHelper
    {
        protected AppInstall(string folderName)
        {
            // A new folder under the temp path for each install, so two installs never share a
            // database. Nothing here deletes it.
            DatabaseFolderPath = Path.Combine(Path.GetTempPath(), folderName + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DatabaseFolderPath);
        }

        public string DatabaseFolderPath { get; }
        /// <summary>
        /// Points at the same folder as DatabaseFolderPath.
        /// </summary>
        public string Pre0_31DatabaseFolderPath => DatabaseFolderPath;
        public bool DidMigrateToAzure { get; set; } = true;
        public Platform Platform => Platform.Android;
        public void InitCurrentPlatform() { }

        public string LastUserGuid { get; set; }

        public string InstalledAppVersion => "1.0.0";
        public void HandlerModifier(HttpClientHandler handler) { }
        public void CheckApiStatus(Features features) { }
        public virtual void RequestUserCredentials(string host) { }
        public virtual void StoreUserCredentials(string username, string password, string host) { }
        public virtual void StoreRefreshToken(string refreshTokenJson) { }
        public virtual string RequestRefreshToken() => null;
        public virtual void SetUserCredentials(UserCredentials userCredentials, string host) { }
        public virtual UserCredentials GetUserCredentials(string host) => default;
    }
}
