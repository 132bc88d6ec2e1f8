/*
 * Drives a scripted phone session (PhoneSession) through the home tab's jobs. Each test checks the
 * text dump that every command returns, and also reads values straight from the app's SQLite files
 * under the session's data folder. Each test starts a new session and passes the getting-started
 * flow first; starting another session on the same DataFolder is how the tests check that a
 * setting was kept. The helpers at the end read single values read-only, poll a query until it
 * reaches an expected value, find a feed card's index in a dump, and capture console output to
 * learn which PDF path was shared. MedicalFileJobTests reuses that last helper.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using SQLite;
using Xunit;

namespace SelmeTia.Tests
{
    // The home tab's jobs on the phone: the dashboard feed, the deep links into the tabs, the settings (with the developer
    // options' custom API) and the medical file exported as PDF to the share sheet.
    [Collection("Phone"), SwitchOffPhones]
    public class HomeJobTests
    {
        [Fact]
        public void TheFeedShowsTheIntakeCardOfTheScheduleAndASwipeOrDeleteAllRemovesCards()
        {
            var phone = new PhoneSession();
            phone.PassGettingStarted();
            // at is the time given to the moment. It is compared below in the same HH:mm format
            // the card shows.
            DateTime at = AddPanadolOnOpstaanSoon(phone);

            // the moment's intake card: its time, its medicine, the take and skip buttons
            string screen = phone.Do("menu action_home");
            // The lazy (.*\n)*? groups let other lines sit between the pieces but keep this order:
            // the moment's title, its time, the medicine's title, then Overslaan directly followed
            // by Ingenomen.
            Assert.Matches("txtTitle TextView \"Opstaan\"(.*\\n)*?\\s+txtTime TextView \"" + at.ToString("HH:mm") + "\"(.*\\n)*?\\s+txtTitle TextView \"Panadol\"(.*\\n)*?\\s+Button \"Overslaan\"\\s+Button \"Ingenomen\"", screen);

            // the welcome card swiped away: off the feed and out of the database
            screen = phone.Do("swipe RvDashboardCards " + CardIndex(screen, "Welkom bij SelmeTia"));
            // The card index was taken from the dump before the swipe. The swipe returns the new
            // dump, in which the welcome title must be gone.
            Assert.DoesNotContain("\"Welkom bij SelmeTia\"", screen);
            // The undo snackbar is part of the same dump. This is why the row count below is
            // polled rather than read once.
            Assert.Contains("snackbar: Kaart verwijderd", screen);
            // the card is deleted once the snackbar's undo has gone
            Assert.Equal(0, ScalarOnceSettled<int>(phone, "select count(*) from DashboardCard where Title = 'Welkom bij SelmeTia'", 0));

            // the options menu's "delete all": an empty feed, no intake card left
            Assert.Contains("btnDeleteAllCards", phone.Do("menu action_remove_all"));
            // Delete-all takes two steps: the options menu only reveals btnDeleteAllCards, which
            // the assert above checks before it is tapped.
            phone.Do("tap btnDeleteAllCards");
            // The tap's own dump is not checked; the screen asserted on is the one WaitFor returns
            // once the empty-feed footer shows.
            screen = phone.WaitFor("txtFooter TextView \"Geen berichten\"");
            Assert.Contains("txtFooter TextView \"Geen berichten\"", screen);
            Assert.DoesNotContain("\"Opstaan\"", screen);
            // With 0 as the expected value, this returns as soon as no intake card row is left.
            // Otherwise it returns the last count after 10 s, which then fails the assert.
            Assert.Equal(0, ScalarOnceSettled<int>(phone, "select count(*) from DashboardCard where CardType = 'Intake'", 0));
        }

        [Fact]
        public void DeepLinksOpenTheTabAndPageTheyName()
        {
            var phone = new PhoneSession();
            phone.PassGettingStarted();

            // Each open returns the screen after the link. The asterisk is expected on the tab
            // item the link should land on, and the pager line names the visible page of two.
            string screen = phone.Do("open selmetia://medication/overview");
            Assert.Contains("action_intake \"Innames\" *", screen);
            Assert.Contains("pager ViewPager page 1 of 2", screen);
            Assert.Contains("\"Mijn producten\"", screen);

            screen = phone.Do("open selmetia://diary");
            Assert.Contains("action_profile \"Profiel\" *", screen);
            Assert.Contains("pager ViewPager page 1 of 2", screen);
            Assert.Contains("\"U heeft nog niets in uw dagboek geschreven.", screen);

            screen = phone.Do("open selmetia://pharmacy/home");
            Assert.Contains("action_pharmacy \"Apotheek\" *", screen);
            Assert.Contains("\"Bestel uw medicijnen via de SelmeTia Apotheek\"", screen);

            // An https link, not the app's own scheme, must also reach the intake tab, this time
            // on page 0 rather than page 1.
            screen = phone.Do("open https://open.pillbox.example/history/week");
            Assert.Contains("action_intake \"Innames\" *", screen);
            Assert.Contains("pager ViewPager page 0 of 2", screen);
            Assert.Contains("\"Uw schema is nog leeg", screen);
        }

        [Fact]
        public void DeveloperOptionsPointMedApiAtTheServerAndTheNotificationAndFeelingSettingsAreKept()
        {
            // The server lives for the whole test, including the restarts below, and is disposed
            // at the end of the using block.
            using (var server = new ServerStandIn())
            {
                var phone = new PhoneSession();
                phone.PassGettingStarted();
                phone.Do("menu action_more");
                string screen = null;
                // Versie is tapped 16 times in a row. Only the dump after the last tap is kept,
                // and it must offer to activate the developer options.
                for (int tap = 0; tap < 16; tap++)
                {
                    screen = phone.Do("tap \"Versie\"");
                }
                Assert.Contains("\"Developer options activeren\"", screen);
                Assert.Contains("txtTitle TextView \"Server wisselen\"", phone.Do("tap Ja"));
                phone.Do("tap \"Server wisselen\"");
                phone.Do("type devOpOnlineApi " + server.Host);
                phone.Do("type devOpOnlineId " + ServerStandIn.ClientId);
                phone.Do("type devOpOnlieSecret " + ServerStandIn.ClientSecret);
                // The saved values go to the offline local database, not the synced one that
                // Scalar reads by default, so the database is named explicitly below.
                Assert.Contains("TextView \"kill it\"", phone.Do("tap OK"));
                // SQL joins the four columns with | so a single string compares them all; the
                // trailing 1 is CustomApiEnabled.
                Assert.Equal(server.Host + "|" + ServerStandIn.ClientId + "|" + ServerStandIn.ClientSecret + "|1",
                    Scalar<string>(phone, "select CustomApiUrl || '|' || CustomApiId || '|' || CustomApiSecret || '|' || CustomApiEnabled from Defaults", "User_offline_local.sqlite"));

                // started again: MedApi asks the server stand-in for the modules, as the user of this phone
                phone = new PhoneSession(phone.DataFolder);
                // New session on the same DataFolder. The module rows may not be there at once, so
                // the count is polled for up to 10 s until it reaches 2.
                Assert.Equal(2, ScalarOnceSettled<int>(phone, "select count(*) from ContentModule", 2));
                screen = phone.Do("menu action_more");
                Assert.Contains("txtTitle TextView \"Epilepsie\"", screen);
                Assert.Contains("txtTitle TextView \"Hoe voelt u zich?\"", screen);
                // The user's guid is read from the app's shared-preferences XML by regex; group 1
                // is the text up to the next <.
                string user = Regex.Match(File.ReadAllText(Path.Combine(phone.DataFolder, "shared_prefs", "MyApp.xml")), "name=\"LastUserGuid\">([^<]+)<").Groups[1].Value;
                // The server's state.json keeps accounts under Accounts, keyed by that guid. This
                // ties the server-side account to this phone's user.
                var account = JsonNode.Parse(File.ReadAllText(Path.Combine(server.DataFolder, "state.json")))["Accounts"][user];
                // The username must be the anoniem- prefix followed by the same guid.
                Assert.Equal("anoniem-" + user, (string)account["Username"]);
                // EnabledModules is a JSON array of strings, and feeling must be one of them.
                Assert.Contains("feeling", account["EnabledModules"].AsArray().Select(m => (string)m));

                // the snooze time and the feeling reminder, set and kept over a new start
                phone.Do("tap Meldingen");
                phone.Do("tap \"Later herinneren na\"");
                // The preference's dump shows its title and summary as one quoted text split by a
                // newline.
                Assert.Contains("\"Later herinneren na\n15 minuten\"", phone.Do("tap \"15 minuten\""));
                phone.Do("back");
                phone.Do("menu action_profile");
                phone.Do("tap Klachten");
                phone.Do("tap btnFeelingsSettings");
                phone.Do("tap lyt_dailyAt");
                Assert.Contains("txtDailyTiming TextView \"Avond\"", phone.Do("tap Avond"));

                // A third session on the same folder: both settings must now come back from
                // storage, not from the previous session.
                phone = new PhoneSession(phone.DataFolder);
                phone.Do("menu action_more");
                Assert.Contains("\"Later herinneren na\n15 minuten\"", phone.Do("tap Meldingen"));
                phone.Do("back");
                phone.Do("menu action_profile");
                phone.Do("tap Klachten");
                Assert.Contains("txtDailyTiming TextView \"Avond\"", phone.Do("tap btnFeelingsSettings"));
            }
        }

        [Fact]
        public void TheMedicalFileExportedAsPdfHoldsTheDiaryEntryAndGoesToTheShareSheet()
        {
            var phone = new PhoneSession();
            phone.PassGettingStarted();
            // The deep link opens the diary directly, without going through the profile tab.
            phone.Do("open selmetia://diary");
            phone.Do("tap fab");
            phone.Do("tap Bloeddruk");
            phone.Do("type etDiaryTitle 125/82");
            phone.Do("type etDiaryDescription \"Na het wandelen\"");
            // Saving returns to the diary list, where the entry's title must appear.
            Assert.Contains("diary_title TextView \"125/82\"", phone.Do("menu item_save"));
            // Account leads to the page holding the PDF link that ExportedPdf taps.
            phone.Do("tap Account");

            // the diary section holds the entry (the exporter writes its type, date and description)
            string text = ExportedPdf(phone);
            Assert.Contains("Dagboek", text);
            Assert.DoesNotContain("Er zijn geen geregistreerde dagboekitems", text);
            // \s+ allows the label and the description to come out of the PDF on separate lines.
            Assert.Matches("Beschrijving\\s+Na het wandelen", text);
        }

        // The text of the medical file's PDF copy made on the account page, as the share sheet got it.
        internal static string ExportedPdf(PhoneSession phone)
        {
            // the share sheet's stand-in prints what it was handed
            var console = Console.Out;
            var printed = new StringWriter();
            // Console output is redirected only around the tap, so the buffer captures just what
            // the tap prints.
            Console.SetOut(printed);
            try
            {
                phone.Do("tap \"Maak PDF kopie van uw dossier\"");
            }
            finally
            {
                // Restored in finally, so a failing tap does not leave Console.Out pointing at the
                // buffer for later tests.
                Console.SetOut(console);
            }
            // .+ does not cross a newline, so group 1 is the path on the share line, up to its
            // last .pdf.
            var shared = Regex.Match(printed.ToString(), "Share: Verstuur kopie van SelmeTia medisch dossier: (.+\\.pdf)");
            // The captured output is passed as the assert's message, so a failure shows what was
            // printed instead of a share.
            Assert.True(shared.Success, printed.ToString());
            string pdf = shared.Groups[1].Value;
            // The shared file must lie inside this session's data folder.
            Assert.StartsWith(phone.DataFolder, pdf);
            // The text is read with the operator-based reader in MedicalFileExporterTests.
            return MedicalFileExporterTests.TextOf(pdf);
        }

        // Panadol (search "par") on the moment "Opstaan" every day, the moment then moved to five minutes from now.
        private static DateTime AddPanadolOnOpstaanSoon(PhoneSession phone)
        {
            phone.Do("tap \"Medicijn toevoegen\"");
            phone.Do("type searchInput par");
            phone.Do("item list 1");
            phone.Do("item 0");
            phone.Do("tap \"Toevoegen aan mijn medicijnen\"");
            phone.Do("tap btnChangeMoments");
            // One CheckBox tap picks the moment. The wizard is then walked through its named
            // steps, in order, up to Klaar.
            phone.Do("tap CheckBox");
            foreach (string step in new[] { "Stap 3", "Stap 4", "Stap 5", "Stap 6", "Klaar" })
            {
                phone.Do("tap \"" + step + "\"");
            }
            // Two backs leave the medicine pages before the intake tab is opened.
            phone.Do("back");
            phone.Do("back");
            // Computed before the time is set, so the returned value is exactly the time typed;
            // for example, at 13:58 the moment becomes 14:03.
            DateTime at = DateTime.Now.AddMinutes(5);
            phone.Do("menu action_intake");
            // Row 1 of the intake tab's recyclerView is the moment edited here.
            phone.Do("item recyclerView 1");
            phone.Do("tap txt_Time");
            phone.Do("time " + at.ToString("HH:mm"));
            // Saving through the menu stores the new time, which the feed's intake card then
            // shows.
            phone.Do("menu menu_Save");
            return at;
        }

        // The position in the feed of the card that shows title.
        private static int CardIndex(string screen, string title)
        {
            // Stays -1 until a card header line has been seen, so a title that comes before any
            // header returns -1.
            int index = -1;
            foreach (string line in screen.Split('\n'))
            {
                // A header is a line with exactly eight leading spaces and then [n]; lines
                // indented differently do not match.
                var card = Regex.Match(line, "^        \\[(\\d+)\\] ");
                if (card.Success)
                {
                    // Keeps the latest header, so the result is the index of the nearest header
                    // above the title. For example, headers [0] and [1] with the title after [1]
                    // give 1.
                    index = int.Parse(card.Groups[1].Value);
                }
                // The title must appear in quotes, so it is not matched as part of a longer text.
                if (line.Contains("\"" + title + "\""))
                {
                    return index;
                }
            }
            // A title that is nowhere in the dump fails the test here.
            throw new InvalidOperationException("no card " + title);
        }

        // The query's value once it is expected (what the app does when a snackbar times out), or after 10 s.
        private static T ScalarOnceSettled<T>(PhoneSession phone, string query, T expected)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            T value = Scalar<T>(phone, query);
            // Polls every 200 ms. Equals compares the boxed values, so an int 0 read back equals
            // the expected 0. After 10 s the last value is returned as it is, so the caller's
            // assert reports it.
            while (!Equals(value, expected) && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                System.Threading.Thread.Sleep(200);
                value = Scalar<T>(phone, query);
            }
            return value;
        }

        /// <summary>
        /// Opens the file under Documents read-only for each query and closes it right away, so the
        /// app can keep writing between reads. The default is the synced user database.
        /// </summary>
        private static T Scalar<T>(PhoneSession phone, string query, string database = "User_offline_synched.sqlite")
        {
            using (var db = new SQLiteConnection(Path.Combine(phone.DataFolder, "Documents", database), SQLiteOpenFlags.ReadOnly))
            {
                // ExecuteScalar returns the first column of the first row.
                return db.ExecuteScalar<T>(query);
            }
        }
    }
}
