using System;
using System.IO;
using System.Net.Http;
using System.Text;
using SQLite;
using Xunit;

namespace SelmeTia.Tests
{
    // The account on the phone against the server stand-in: registering (the mailed link, the SMS code), the backup
    // the synced store makes of it and its restore on another phone, the password.
    [Collection("Phone"), SwitchOffPhones]
    // A server of its own for each test: an earlier test's phones, switched off, may still have background work that
    // talks to theirs.
    public class AccountJobTests : IDisposable
    {
        private readonly ServerStandIn _server = new ServerStandIn();

        public AccountJobTests()
        {
            Environment.SetEnvironmentVariable("SELMETIA_SYNC_URL", _server.BaseUrl);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private static string NewEmail() => "an." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@voorbeeld.nl";

        // A mobile number of the user's own, as typed ("06…"); the stand-in texts it as "+316…".
        private static string NewMobile() => "06" + new Random().Next(10000000, 99999999);

        private static string Texted(string mobile) => "+31" + mobile.Substring(1);

        // The account screen's login, as far as the e-mail address: the field first offers the phone's addresses (declined).
        private static string EnterEmail(PhoneSession phone, string email)
        {
            phone.Do("menu action_profile");
            phone.Do("tap accountProfile_picture_item_btnDynamicLink");
            phone.Do("tap input_text");
            phone.Do("answer cancel");
            phone.Do("type input_text " + email);
            return phone.Do("tap \"Doorgaan\"");
        }

        // The SMS the stand-in sent to the number, as the phone receives it.
        private string Sms(string mobile) => "sms uw SelmeTia-code is " + _server.TakeCode(Texted(mobile));

        private void Register(PhoneSession phone, string email, string mobile, string password, bool mailAgain = false)
        {
            Assert.Contains("\"Bevestig uw e-mailadres\"", EnterEmail(phone, email));
            if (mailAgain)
            {
                // the mail can be sent again ten seconds after each mail, also after one sent again
                System.Threading.Thread.Sleep(11000);
                Assert.Contains("\"Opnieuw versturen\" (disabled)", phone.Do("tap \"Opnieuw versturen\""));
                System.Threading.Thread.Sleep(11000);
                Assert.Contains("\"Opnieuw versturen\"\n", phone.Do("screen").Replace("\r", ""));
            }
            _server.OpenVerificationLink(email).Wait();
            Assert.Contains("\"Uw telefoonnummer\"", phone.WaitFor("\"Uw telefoonnummer\""));
            phone.Do("tap input_text");
            phone.Do("answer cancel");
            phone.Do("type input_text " + mobile);
            Assert.Contains("\"Bevestig uw nummer\"", phone.Do("tap \"Volgende\""));
            Assert.Contains("\"Kies een wachtwoord\"", phone.Do(Sms(mobile)));
            phone.Do("type \"Wachtwoord\" " + password);
            phone.Do("type \"Herhaal wachtwoord\" " + password);
            string screen = phone.Do("tap \"Account aanmaken\"");
            Assert.True(screen.Contains("account_profile_picture_item_txtSubtitle TextView \"" + email + "\""), screen);
        }

        private static string LoginPassword(PhoneSession phone, string email, string password)
        {
            Assert.Contains("\"In gebruik op een ander toestel\"", EnterEmail(phone, email));
            phone.Do("tap \"Op dit toestel inloggen\"");
            phone.Do("type input_text selmetia");
            Assert.Contains("\"Vul het wachtwoord van uw account in.\"", phone.Do("tap \"Doorgaan\""));
            phone.Do("type input_text " + password);
            return phone.Do("tap \"Inloggen\"");
        }

        [Fact]
        public void ARegisteredPhonesMedicineIsBackedUpAndRestoredOnANewPhoneWithPasswordAndSmsCode()
        {
            var first = PhoneSession.PointedAt(_server);
            first.Do("menu action_intake");
            first.Do("tap \"Medicijnen\"");
            first.Do("tap fabMenu");
            first.Do("tap \"Zoeken op naam\"");
            first.Do("type searchInput paracetamol");
            first.Do("item list 1");
            first.Do("tap \"Panadol - Paracetamol 500 mg tablet\"");
            first.Do("back");
            Assert.Contains("txtMedName TextView \"Panadol\"", first.Do("back"));

            var email = NewEmail();
            var mobile = NewMobile();
            // the password of the account the server gave the phone is kept, but not in the app's plain preferences
            Assert.DoesNotContain("ApiPassword_", File.ReadAllText(Path.Combine(first.DataFolder, "shared_prefs", "MyApp.xml")));
            Register(first, email, mobile, "Geheim123", mailAgain: true);
            // the synced store goes online and pushes: the profile, opened again, shows when the backup was made
            string screen = first.Screen;
            for (int i = 0; i < 20 && !screen.Contains("tv_subtitle TextView \"Vandaag"); i++)
            {
                System.Threading.Thread.Sleep(1000);
                first.Do("menu action_home");
                screen = first.Do("menu action_profile");
            }
            Assert.Matches("tv_title TextView \"Back-up\"\\s+tv_subtitle TextView \"Vandaag \\d\\d:\\d\\d\"", screen);

            // the first phone is put away: the login on the new phone logs it out, and its app would do that in HOME,
            // which is then the new phone's data folder
            PhoneSession.SwitchOffAll();
            var second = PhoneSession.PointedAt(_server);
            Assert.Contains("\"Bevestig uw nummer\"", LoginPassword(second, email, "Geheim123"));
            second.Do(Sms(mobile));
            screen = second.WaitFor("navView BottomNavigationView");
            Assert.True(screen.StartsWith("== SelmeTiaActivity", StringComparison.Ordinal), screen);
            second.Do("menu action_intake");
            Assert.Contains("txtMedName TextView \"Panadol\"", second.Do("tap \"Medicijnen\""));
            // the account's synced database on the new phone holds the medicine
            var synched = Directory.GetFiles(Path.Combine(second.DataFolder, "Documents"), "User_*_synched.sqlite");
            int restored = 0;
            foreach (var path in synched)
            {
                using (var db = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly))
                {
                    restored += db.ExecuteScalar<int>("select count(*) from UserMedicine where productGuid = 'a9279637-9d37-3839-461c-5929a91fd841'");
                }
            }
            Assert.Equal(1, restored);
        }

        // The stand-in's password grant (what the app's login sends first): 406 and a code sent for a right password, 401 for a wrong one.
        private int PasswordLogin(string email, string password)
        {
            var body = "{\"grant_type\":\"password\",\"client_id\":\"" + ServerStandIn.ClientId + "\",\"client_secret\":\"" + ServerStandIn.ClientSecret
                + "\",\"username\":\"" + email + "\",\"password\":\"" + password + "\"}";
            using (var client = new HttpClient())
            {
                return (int)client.PostAsync(_server.BaseUrl + "oauth/credentials", new StringContent(body, Encoding.UTF8, "application/json")).Result.StatusCode;
            }
        }

        [Fact]
        public void ChangingThePasswordOnThePhoneChangesItOnTheServer()
        {
            var phone = PhoneSession.PointedAt(_server);
            var email = NewEmail();
            Register(phone, email, NewMobile(), "Geheim123");

            Assert.StartsWith("== EditPasswordActivity \"Wachtwoord wijzigen\"", phone.Do("tap \"Wachtwoord wijzigen\""));
            phone.Do("type edit_password Geheim123");
            phone.Do("type edit_current_password Geheim456");
            phone.Do("type edit_current_password_again Geheim456");
            Assert.Contains("TextView \"Uw wachtwoord is gewijzigd.\"", phone.Do("tap positive"));
            Assert.StartsWith("== SelmeTiaActivity", phone.Do("tap \"OK\""));

            Assert.Equal(401, PasswordLogin(email, "Geheim123"));
            Assert.Equal(406, PasswordLogin(email, "Geheim456"));
        }

        [Fact]
        public void LoggingInWithAWrongPasswordIsRefusedWithTheAppsMessage()
        {
            var email = NewEmail();
            var mobile = NewMobile();
            Register(PhoneSession.PointedAt(_server), email, mobile, "Geheim123");

            var second = PhoneSession.PointedAt(_server);
            string screen = LoginPassword(second, email, "Geheim124");
            Assert.Contains("text_input_layout TextInputLayout error \"Onjuist wachtwoord.\"", screen);
            Assert.Contains("\"Vul het wachtwoord van uw account in.\"", screen);
            Assert.Null(_server.TakeCode(Texted(mobile)));
        }

        [Fact]
        public void LoggingInOnAnotherPhoneLogsTheFirstPhoneOut()
        {
            var first = PhoneSession.PointedAt(_server);
            var email = NewEmail();
            var mobile = NewMobile();
            Register(first, email, mobile, "Geheim123");

            var second = PhoneSession.PointedAt(_server);
            Assert.Contains("\"Bevestig uw nummer\"", LoginPassword(second, email, "Geheim123"));
            second.Do(Sms(mobile));
            second.WaitFor("navView BottomNavigationView");

            // the first phone, started again, is refused by the server: it shows it is logged out
            first = new PhoneSession(first.DataFolder);
            string screen = first.WaitFor("U bent uitgelogd");
            Assert.True(screen.StartsWith("== AppLockedActivity", StringComparison.Ordinal), screen);
            Assert.Contains("\"App leegmaken?\"", first.Do("tap \"Verder zonder account\""));
            // the app is emptied and starts anew, without the account
            Assert.Contains("getStartedButton", first.Do("tap \"Leegmaken\""));
            screen = first.PassGettingStarted();
            Assert.True(screen.StartsWith("== SelmeTiaActivity", StringComparison.Ordinal), screen);
            Assert.DoesNotContain(email, first.Do("menu action_profile"));
        }
    }
}
