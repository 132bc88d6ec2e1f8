/*
 * Calls MedApi and the authentication, backup and care provider services in this process against
 * ServerStandIn, one instance shared by the class as a fixture. The constructor switches the
 * developer options' custom API on and Dispose switches it off, each saving LocalDefaults and
 * resetting MedApi.baseAddress, so the shared static user of MedApi is forgotten around every
 * test. Most tests first call GetUserToken, which creates and logs in the anonymous account the
 * later calls need.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SelmeTia.Api;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.Services.Account;
using SelmeTia.State.Account;
using SelmeTia.Utils;
using Xunit;

namespace SelmeTia.Tests
{
    /// <summary>
    /// The app's MedApi facade and services against the server stand-in, reached through the developer options'
    /// custom API (LocalDefaults), as a fresh install: every test starts without a user.
    /// </summary>
    [Collection(AnonymousUserDatabaseCollection.Name)]
    public class ServerApiTests : IClassFixture<ServerStandIn>, IDisposable
    {
        private readonly ServerStandIn _server;

        public ServerApiTests(ServerStandIn server)
        {
            _server = server;
            // xUnit makes a new instance for each test, so this runs before every test.
            UseCustomApi(true);
        }

        public void Dispose()
        {
            // Switched off again so that later code in the collection reaches the default address.
            UseCustomApi(false);
        }

        private void UseCustomApi(bool enabled)
        {
            var defaults = LocalDefaults.Instance;
            defaults.CustomApiEnabled = enabled;
            // Host, id and secret are written on both calls; only the enabled flag differs.
            defaults.CustomApiUrl = _server.Host;
            defaults.CustomApiId = ServerStandIn.ClientId;
            defaults.CustomApiSecret = ServerStandIn.ClientSecret;
            defaults.Save();
            // As the app's start does (LoadingState.SetupApis); it forgets the current user and its tokens.
            MedApi.baseAddress = new Uri(MedApi.API_BASE_URL);
        }

        [Fact]
        public async Task AFreshInstallGetsAClientTokenCreatesItsAnonymousAccountAndLogsIn()
        {
            // Without a user this first takes a client token, creates an anonymous account and
            // logs it in; the returned string is the user access token.
            var token = await MedApi.GetUserToken();

            var user = MedApi.CurrentApiUser;
            Assert.NotNull(user.ClientAccessToken);
            Assert.Equal(token, user.UserAccessToken.Token);
            Assert.False(string.IsNullOrEmpty(user.Username) || string.IsNullOrEmpty(user.Password));
            var (info, payload) = await MedApi.GetAccountInfo();
            // The token payload's sub claim is the account guid, and AccountState takes the same
            // guid.
            Assert.Equal(info.Guid, payload["sub"].Value<string>());
            Assert.Equal(info.Guid, AccountState.Current.UserGuid);
        }

        [Fact]
        public async Task AnExpiredAccessTokenIsRenewedWithTheRefreshTokenWhichIsThenUsedUp()
        {
            var first = await MedApi.GetUserToken();
            var user = MedApi.CurrentApiUser;
            var refreshToken = user.RefreshToken;
            // A lifetime of 0 makes the held token expired, so the next call has to renew it.
            user.UserAccessToken = new MedApi.OauthTokenInfo(first, 0);

            // The renewal also replaces the refresh token.
            var renewed = await MedApi.GetUserToken();

            Assert.NotEqual(first, renewed);
            Assert.NotEqual(refreshToken, user.RefreshToken);
            // Sending the old refresh token straight to the API gets 401, so a refresh token works
            // once.
            var reused = await Assert.ThrowsAsync<Refit.ApiException>(() => MedApi.Instance().RefreshAccessToken(new OauthRefreshRequest
            {
                GrantType = "refresh_token", ClientId = MedApi.CLIENT_ID, ClientSecret = MedApi.CLIENT_SECRET, RefreshToken = refreshToken
            }));
            Assert.Equal(HttpStatusCode.Unauthorized, reused.StatusCode);
        }

        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            await MedApi.GetUserToken();
            var user = MedApi.CurrentApiUser;
            var service = new AuthenticationService(MedApi.Instance());

            // A wrong password gives InvalidCredentials, and the right one still succeeds after
            // that failure.
            Assert.Equal(AuthenticateResult.InvalidCredentials, (await service.AuthenticateUser(user.Username, user.Password + "x")).Result);
            Assert.Equal(AuthenticateResult.Succeeded, (await service.AuthenticateUser(user.Username, user.Password)).Result);
        }

        [Fact]
        public async Task AnEmailAddressIsVerifiedThroughTheMailedLinkAndNotWithAnotherCode()
        {
            await MedApi.GetUserToken();
            var service = new AuthenticationService(MedApi.Instance());
            var email = "jan." + Guid.NewGuid().ToString("N") + "@voorbeeld.nl";

            // A request sends the mailed code; the address stays unverified until its link is
            // opened.
            Assert.Equal(VerifyEmailResult.VerificationRequestSent, await service.VerifyEmail(email));
            Assert.False(await service.IsEmailVerified(email));

            var code = _server.TakeCode(email);
            // Of 000000 and 000001 the one that differs from the real code is surely wrong, and
            // its link must not answer OK.
            Assert.NotEqual(HttpStatusCode.OK, await _server.OpenVerificationLink(email, code == "000000" ? "000001" : "000000"));
            Assert.False(await service.IsEmailVerified(email));

            Assert.Equal(HttpStatusCode.OK, await _server.OpenVerificationLink(email, code));
            Assert.True(await service.IsEmailVerified(email));
            // Once verified, asking again reports Verified instead of sending another request.
            Assert.Equal(VerifyEmailResult.Verified, await service.VerifyEmail(email));
        }

        [Fact]
        public async Task ABackupMadeIsRestoredWithTheOneTimePasswordToTheSameBytes()
        {
            await MedApi.GetUserToken();
            var api = MedApi.Instance();
            // A random number gives each run its own backup phone number on the server.
            var phone = "+316" + new Random().Next(10000000, 99999999);
            const string password = "Geheim123";

            await api.RequestBackupOTP(new BackupInformation { PhoneNumber = phone });
            // Backup is enabled with the one-time code the server made for that phone and the
            // hashed password.
            await api.EnableBackup(new BackupInformationOTP { PhoneNumber = phone, Password = Backup.GenerateHashedPassword(password), OneTimePassword = _server.TakeCode(phone) });
            // More than two of the encryption's 16 kB blocks, the last one partly filled.
            var database = Enumerable.Range(0, 40000).Select(i => (byte)(i * 7 % 251)).ToArray();
            // The key is derived from phone and password; RestoreBackup gets both and derives the
            // same key.
            await Backup.MakeBackup(new MemoryStream(database), database.Length, Backup.GenerateHashedKey(phone, password), p => { });

            // Restoring asks for a new one-time code.
            await api.RequestBackupOTP(new BackupInformation { PhoneNumber = phone });
            var otp = _server.TakeCode(phone);
            // A wrong code is refused with 406 Not Acceptable.
            var wrong = await Assert.ThrowsAsync<Refit.ApiException>(() => Backup.RestoreBackup(new MemoryStream(), phone, password, otp == "000000" ? "000001" : "000000", p => { }));
            Assert.Equal(HttpStatusCode.NotAcceptable, wrong.StatusCode);
            var restored = new MemoryStream();
            await Backup.RestoreBackup(restored, phone, password, otp, p => { });
            // Equality over all 40000 bytes covers the full blocks and the partly filled last one.
            Assert.Equal(database, restored.ToArray());
        }

        [Fact]
        public async Task ThePharmacyListAndAHealthcareProviderSearchComeBackFiltered()
        {
            await MedApi.GetUserToken();

            var pharmacies = await MedApi.Instance().GetPharmacies();
            var linde = pharmacies.Single(p => p.Name == "Apotheek De Linde");
            // The opening hours come as OpeningHours; the app drops their html detail.
            Assert.Equal(new[] { "Herhaalrecepten" }, linde.Details.Select(d => d.Label));
            Assert.Equal(5, linde.OpeningHours.Count);

            // Searching by name and city returns just the one provider, compared by its AGB code.
            var found = await new HealthCareProvidersService().Search("vries", "utrecht", "");
            Assert.Equal(new[] { "01012345" }, found.Select(p => p.AgbCode));
            // A one-letter name with empty city and third argument returns nothing.
            Assert.Empty(await new HealthCareProvidersService().Search("v", "", ""));
        }
    }
}
