using System;
using System.Threading;
using SelmeTia.Database;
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
    public class AnonymousUserDatabase : AppInstall, IDisposable
    {
        public AnonymousUserDatabase() : base("selmetia-tests")
        {
            // Time left until midnight. Under five minutes, the constructor sleeps until a second
            // past it: at 23:57:30 it sleeps 2 min 31 s, so every test runs within one day.
            var leftToday = DateTime.Today.AddDays(1) - DateTime.Now;
            if (leftToday < TimeSpan.FromMinutes(5))
                Thread.Sleep(leftToday + TimeSpan.FromSeconds(1));

            LastUserGuid = Guid.NewGuid().ToString();

            AppState.Initialize(this, this, this);
            AppState.Current.UpdateApp().GetAwaiter().GetResult();
            AppState.Current.LoadApp().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            // Runs once, after the last test of the collection, which shares this static database
            // state.
            DatabaseManager.State.DisconnectDatabase();
        }
    }

    [CollectionDefinition(Name)]
    public class AnonymousUserDatabaseCollection : ICollectionFixture<AnonymousUserDatabase>
    {
        public const string Name = "Anonymous user database";
    }
}
