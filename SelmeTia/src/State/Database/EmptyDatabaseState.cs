/*
 * Database state for a connection without initialised local data, which Start leaves at once. An
 * anonymous account is seeded locally with default intakes and dashboard cards and moves to
 * DataPulledOfflineState; any other account moves to PullingDataOnlineState to fetch its data.
 * Setting IsInitialised makes a later DisconnectedState.ConnectDatabase go to
 * DataPulledOfflineState instead of back here.
 */
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;

using SelmeTia.Api;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Controllers.Migrations;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.State.Account;

namespace SelmeTia.State.Database
{
    public class EmptyDatabaseState : DatabaseState
    {
        protected override void Start()
        {
            if (MedApi.AccountState is AnonymousState)
            {
                CreateInitialIntakes();
                DashboardCardFactory.GenerateFirstInstallCards(ConnectionHelper.Platform);
                // Saved before the state switch, so the next connect finds the database
                // initialised.
                LocalDefaults.Instance.IsInitialised  = true;
                LocalDefaults.Instance.SaveWithoutChildren();
                MigrationHelper.SetMigrationsFirstInstall();
                SetNewState(new DataPulledOfflineState());
            }
            else
            {
                SetNewState(new PullingDataOnlineState());
            }
        }

        public override void LogoutUser()
        {
            SetNewState(new OutdatedDataState());
        }

        public override void GoOffline() { }

        public override void GoOnline() { }

        public static void CreateInitialIntakes()
        {

            // Each entry holds a name, an icon and a time value; 7 * 60 gives 420 and 22 * 60
            // gives 1320.
            var zip = new[]
            {
                (AppResources.WakingUp, IconType.Rise, 7 * 60),
                (AppResources.Breakfast, IconType.Breakfast, 8 * 60),
                (AppResources.Lunch, IconType.Lunch, 12 * 60),
                (AppResources.Dinner, IconType.Dinner, 18 * 60),
                (AppResources.BeforeBed, IconType.Sleep, 22 * 60)
            };
            // One Moment is created and saved per entry, five in all, each with notifications on.
            foreach (var (name, icon, time) in zip)
            {
                var moment = new Moment();
                moment.Name                 = name;
                moment.Icon                 = icon;
                // The same value fills all seven slots, so Breakfast holds 480 in each.
                moment.TimeOfDay            = new[] { time, time, time, time, time, time, time };
                moment.NotificationsEnabled = true;
                moment.Save();
            }
        }

        public override void ConnectDatabase() { }

        public override MobileServiceSQLiteStore GetSQLiteStore()
        {
            return SQLiteStore;
        }

        public override IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return Client.GetSyncTable<T>();
        }
    }
}
