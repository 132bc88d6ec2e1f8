using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.Database;
using SelmeTia.DI;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Services;
using SelmeTia.Services.Account;
using SelmeTia.State.Account;
using SelmeTia.State.Database;
using Xunit;

namespace SelmeTia.Tests
{
    /// <summary>
    /// The tests share static state (DatabaseManager.State, AccountState.Current,
    /// MedApi.CurrentApiUser), so this collection never runs alongside another.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ServerSyncCollection
    {
        public const string Name = "Server sync";
    }

    /// <summary>Two installs of the app, one after the other, with the server stand-in between them.</summary>
    [Collection(ServerSyncCollection.Name)]
    public class ServerSyncTests : IClassFixture<ServerStandIn>
    {
        private readonly ServerStandIn _server;

        public ServerSyncTests(ServerStandIn server)
        {
            _server = server;
        }

        /// <summary>
        /// Polls the static database state every 100 ms. After 60 s it fails and names the state it
        /// is stuck in.
        /// </summary>
        private static async Task WaitFor<TState>() where TState : DatabaseState
        {
            var watch = Stopwatch.StartNew();
            while (!(DatabaseManager.State is TState))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "database state " + DatabaseManager.State.GetType().Name);
                await Task.Delay(100);
            }
        }

        // The app's service as its start sets it up, with a MedApi client for the device's custom API.
        private static AuthenticationService Authentication(ServerDevice device)
        {
            var service = new AuthenticationService(MedApi.Instance());
            service.SetAppStateHelper(device);
            return service;
        }

        [Fact]
        public async Task ARegisteredUsersSyncedRowsPushedFromOneStoreArePulledIntoASecondEmptyStore()
        {
            using var first = new ServerDevice(_server);
            await first.Start();
            await WaitFor<DataPulledOfflineState>();

            // Registers: e-mail address (the mail's link), phone number (the SMS code), password.
            var auth = Authentication(first);
            // A fresh address on each run, so the shared _server fixture never finds an account
            // for it already.
            var email = "an." + Guid.NewGuid().ToString("N") + "@voorbeeld.nl";
            // Next's upper bound is exclusive, so this gives 8 digits, for example "+31612345678".
            var phone = "+316" + new Random().Next(10000000, 99999999);
            Assert.Equal(VerifyEmailResult.VerificationRequestSent, await auth.VerifyEmail(email));
            await _server.OpenVerificationLink(email);
            Assert.Equal(PhoneNumberVerificationResult.RequestSent, await auth.VerifyPhoneNumber(phone));
            Assert.Equal(OtpVerificationResult.Valid, await auth.VerifyOtp(phone, _server.TakeCode(phone)));
            // The API user's current password is read here, before the update replaces it.
            Assert.Equal(UpdateResult.Succeeded, await auth.UpdateAccount(email, "Geheim123", MedApi.CurrentApiUser.Password, phone));
            var userGuid = AccountState.Current.UserGuid;

            // Online with the user's own store, as the pushes and pulls begin.
            await DatabaseConnectionController.LoginIfNeeded();
            await WaitFor<DataPulledState>();
            // Single throws unless the search finds exactly one provider.
            var provider = (await new HealthCareProvidersService().Search("", "", "0303")).Single();
            Assert.NotNull(PersonalInfoPractitioner.FromHealthcareProvider(provider).Save());
            await DatabaseManager.PushOnce();
            // Nothing may be left unpushed, because the second install only sees what reached the
            // server.
            Assert.Equal(0, DatabaseManager.Client.SyncContext.PendingOperations);
            // DatabaseManager is static, so the first install's connection is closed before the
            // second install starts.
            DatabaseManager.State.DisconnectDatabase();

            // A new install on another phone logs in with the password and the SMS code.
            using var second = new ServerDevice(_server);
            second.PointAtServer(userGuid);
            await second.Start();
            await WaitFor<DataPulledOfflineState>();
            // The second store starts empty, so any row found later came from the pull.
            Assert.Empty(PersonalInfoPractitioner.GetAll());
            auth = Authentication(second);
            // Without a code, only the SMS is sent. The second call passes the code that was taken
            // from the server.
            Assert.Equal(AuthenticateResult.OtpSent, (await auth.AuthenticateUser(email, "Geheim123")).Result);
            var login = await auth.AuthenticateUser(email, "Geheim123", _server.TakeCode(phone));
            await Container.SetNewUser(login.User, email);
            await WaitFor<DataPulledState>();
            // The pull of the online start (PullingDataOnlineState), which the reload after the login reaches only
            // when it finds the user's stored e-mail address.
            await DatabaseManager.SyncTables();

            Assert.Equal(userGuid, AccountState.Current.UserGuid);
            Assert.Equal(new[] { provider.AgbCode }, PersonalInfoPractitioner.GetAll().Select(p => p.AgbCode));
            // Leaves no open connection for the next test in the collection.
            DatabaseManager.State.DisconnectDatabase();
        }
    }
}
