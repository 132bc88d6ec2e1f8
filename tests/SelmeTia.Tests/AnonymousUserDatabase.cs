using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using SelmeTia.Api;
using SelmeTia.Database;
using SelmeTia.Models;
using SelmeTia.State.Account;
using SelmeTia.State.App;
using Xunit;

namespace SelmeTia.Tests
{
    /// <summary>
    /// Starts the app's database the way the app does (AppState.Initialize, UpdateApp, LoadApp) for an anonymous
    /// user whose guid is known, with the user databases in a temporary folder. The database state is static,
    /// so every test that uses it runs in this one collection. Its tests plan, take and count the moments of today
    /// (0:00 to 23:59) and of the days around it: a run close to midnight waits for the new day.
    /// </summary>
    public class AnonymousUserDatabase : IDisposable, IAppStateHelper, IAccountStateHelper, IDatabaseConnectionHelper
    {
        public AnonymousUserDatabase()
        {
            var leftToday = DateTime.Today.AddDays(1) - DateTime.Now;
            if (leftToday < TimeSpan.FromMinutes(5))
                Thread.Sleep(leftToday + TimeSpan.FromSeconds(1));

            DatabaseFolderPath = Path.Combine(Path.GetTempPath(), "selmetia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DatabaseFolderPath);
            LastUserGuid = Guid.NewGuid().ToString();

            AppState.Initialize(this, this, this);
            AppState.Current.UpdateApp().GetAwaiter().GetResult();
            AppState.Current.LoadApp().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            DatabaseManager.State.DisconnectDatabase();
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
        public void RequestUserCredentials(string host) { }
        public void StoreUserCredentials(string username, string password, string host) { }
        public void StoreRefreshToken(string refreshTokenJson) { }
        public string RequestRefreshToken() => null;
        public void SetUserCredentials(UserCredentials userCredentials, string host) { }
        public UserCredentials GetUserCredentials(string host) => default;
    }

    [CollectionDefinition(Name)]
    public class AnonymousUserDatabaseCollection : ICollectionFixture<AnonymousUserDatabase>
    {
        public const string Name = "Anonymous user database";
    }
}
