/*
 * Starts the app through PhoneSession and checks three start paths: the first run through getting
 * started, the upgrade step that moves a medicine's old start date into its note, and the pincode
 * lock. Every dump begins with "== " and the activity's name, so StartsWith tells which activity
 * is in front. A new PhoneSession on an existing DataFolder starts the app again on the same
 * files. The tests read that folder's SQLite files and shared preferences XML directly to see what
 * the app kept or to set up an older state.
 */
using System.IO;
using SQLite;
using Xunit;

namespace SelmeTia.Tests
{
    // The app's start on the phone: getting started for a new user, the main screen afterwards, the pincode lock.
    [Collection("Phone"), SwitchOffPhones]
    public class StartTests
    {
        /// <summary>
        /// Walks the getting-started pages, then checks the main screen, the daily alarm and the
        /// pharmacy tab, and that a second start on the same folder skips getting started.
        /// </summary>
        [Fact]
        public void FirstStartGoesThroughGettingStartedToTheMainScreenAndTheNextStartStraightThere()
        {
            var phone = new PhoneSession();
            string screen = phone.WaitFor("getStartedButton");
            Assert.StartsWith("== GettingStartedActivity", screen);
            Assert.Contains("title TextView \"Welkom bij SelmeTia\"", screen);
            Assert.Contains("getStartedButton Button \"Aan de slag\"", screen);

            phone.Do("tap getStartedButton");
            // as on a phone, "Akkoord" takes no tap until the conditions are ticked
            screen = phone.Do("tap btn_agree");
            Assert.Contains("btn_agree Button \"Akkoord\" (disabled)", screen);
            Assert.Contains("cb_policy CheckBox [ ]", screen);
            // Tapping a disabled button changes nothing and only adds an error line to the
            // returned dump.
            Assert.Contains("error: btn_agree is disabled", screen);
            phone.Do("tap cb_policy");
            screen = phone.Do("tap btn_agree");
            Assert.Contains("btn_skip Button \"Later\"", screen);
            screen = phone.Do("tap btn_skip");
            Assert.DoesNotContain("btn_skip", screen);
            Assert.StartsWith("== GettingStartedActivity", screen);
            Assert.Contains("btn_agree Button \"Herinneringen instellen\"", screen);
            // The last page reuses btn_agree with another text; tapping it ends getting started.
            screen = phone.Do("tap btn_agree");

            Assert.StartsWith("== SelmeTiaActivity", screen);
            Assert.Contains("toolbar Toolbar \"Home\"", screen);
            Assert.Contains("navView BottomNavigationView menu: action_home \"Home\" *, action_intake \"Innames\"", screen);
            Assert.Contains("RvDashboardCards RecyclerView", screen);
            Assert.DoesNotContain("crash:", screen);
            Assert.Contains("DailyAlarmSchedulerReceiver", phone.Do("alarms"));
            screen = phone.Do("menu action_pharmacy");
            Assert.Contains("btnChooseSubscribeSelmeTiaPharmacy Button \"Kies de SelmeTia Apotheek\"", screen);
            Assert.Contains("btnChooseChooseOtherSelmeTiaPharmacyFromFeatureDescription Button \"Andere apotheek kiezen\"", screen);
            using (var db = new SQLiteConnection(Path.Combine(phone.DataFolder, "Documents", "User_offline_synched.sqlite")))
            {
                Assert.Equal(4, db.ExecuteScalar<int>("select AcceptedPrivacyVersion from SyncedDefaults"));
            }

            // Screen gives the dump right after the start, with no command. Opening straight on
            // SelmeTiaActivity shows the first start's progress was kept.
            var again = new PhoneSession(phone.DataFolder);
            screen = again.Screen;
            Assert.StartsWith("== SelmeTiaActivity", screen);
            Assert.Contains("navView BottomNavigationView menu: action_home \"Home\" *", screen);
            Assert.DoesNotContain("crash:", screen);
        }

        /// <summary>
        /// Adds an own medicine, rewrites the database as an older app version would have left it,
        /// and starts again so the upgrade step runs and moves the start date into the note.
        /// </summary>
        [Fact]
        public void AfterAnUpdateAMedicinesOldStartDateIsKeptInItsNote()
        {
            var phone = new PhoneSession();
            phone.PassGettingStarted();
            phone.Do("menu action_intake");
            phone.Do("item pager 1");
            phone.Do("tap fabMenu");
            phone.Do("tap \"Zoeken op naam\"");
            phone.Do("type searchInput Kruidenthee");
            // With no search result, the empty view's button takes the typed name. The saved
            // medicine is then listed in capitals.
            phone.Do("tap btn_emptyview");
            Assert.Contains("\"KRUIDENTHEE\"", phone.Do("tap \"Opslaan\""));
            // the medicine as an older version kept it, with a start date of its own; the version before this one
            var userDb = Path.Combine(phone.DataFolder, "Documents", "User_offline_synched.sqlite");
            using (var db = new SQLiteConnection(userDb))
            {
                db.Execute("update UserMedicine set StartDate = DateAdded, Note = 'Na het eten'");
                // Lowering APP_VERSION and deleting the key that records the finished step make
                // the next start run that step again.
                db.Execute("update KeyValueStore set Value = '1.0.0' where Key = 'APP_VERSION'");
                db.Execute("delete from KeyValueStore where Key = '20192903_old start and end date to notes'");
            }

            // The restart runs the upgrade; a crash there would show in the first dump.
            Assert.DoesNotContain("crash:", new PhoneSession(phone.DataFolder).Screen);

            using (var db = new SQLiteConnection(userDb))
            {
                var note = db.ExecuteScalar<string>("select Note from UserMedicine");
                Assert.Contains("Startdatum: ", note);
                // The old note must survive at the end, behind the added start-date text.
                Assert.EndsWith("Na het eten", note);
            }
        }

        /// <summary>
        /// Sets a 4-digit pincode, checks that only a hash is kept, then restarts to check the lock
        /// refuses a wrong code and opens on the right one.
        /// </summary>
        [Fact]
        public void WithAPincodeSetANewStartAsksForItAndRefusesAWrongOne()
        {
            var phone = new PhoneSession();
            phone.PassGettingStarted();
            phone.Do("menu action_more");
            string screen = phone.Do("tap \"Pincode\"");
            Assert.Contains("\"Kies een pincode van 4 cijfers\"", screen);
            // The code is entered twice, once to choose it and once to confirm it, each time
            // ending with the confirm key.
            foreach (string digits in new[] { "2580", "2580" })
            {
                foreach (char digit in digits)
                {
                    phone.Do("tap fragment_pincode_included_numpad_button_" + digit);
                }
                phone.Do("tap fragment_pincode_included_numpad_button_confirm");
            }
            Assert.Contains("toast: De pincode is ingesteld. SelmeTia vraagt voortaan om uw pincode.", phone.Screen);
            phone.Do("tap \"Nee\"");
            string prefs = File.ReadAllText(Path.Combine(phone.DataFolder, "shared_prefs", "nl.gartaNia.selmeTia_preferences.xml"));
            Assert.Contains("<boolean name=\"pref_pincode_lock\" value=\"true\" />", prefs);
            Assert.Contains("name=\"pref_pincode_hash\"", prefs);
            // The preferences keep the lock flag and a hash, never the digits themselves.
            Assert.DoesNotContain("2580", prefs);

            var locked = new PhoneSession(phone.DataFolder);
            screen = locked.Screen;
            Assert.StartsWith("== PincodeActivity", screen);
            Assert.Contains("\"Voer uw pincode in\"", screen);
            // Only the fourth digit completes a code, so the dump after it carries the refusal.
            foreach (char digit in "1111")
            {
                screen = locked.Do("tap fragment_pincode_included_numpad_button_" + digit);
            }
            Assert.StartsWith("== PincodeActivity", screen);
            Assert.Contains("\"Onjuiste pincode. Probeer het opnieuw.\"", screen);

            // the pad takes digits again 2 s after a wrong code (PincodeFragment's SetTextViewColorWithDelay)
            System.Threading.Thread.Sleep(2500);
            // This code is entered only after the wait above, once the pad accepts digits again.
            foreach (char digit in "2580")
            {
                screen = locked.Do("tap fragment_pincode_included_numpad_button_" + digit);
            }
            Assert.StartsWith("== SelmeTiaActivity", screen);
            Assert.Contains("navView BottomNavigationView", screen);
            Assert.DoesNotContain("crash:", screen);
        }
    }
}
