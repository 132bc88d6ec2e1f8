/*
 * Drives the app's medical-file screens through PhoneSession commands and checks two things after
 * each job: the screen text that the commands return, and the rows the app wrote to the user's
 * SQLite database. Each test starts from a new user. OnProfile passes getting started and opens
 * the profile tab. OnServer gives the job a session pointed at a ServerStandIn and puts
 * SELMETIA_SYNC_URL back once the job ends. Scalar reads single values from the most recently
 * written User_*_synched.sqlite under the session's Documents folder. xUnit does not run tests of
 * the same "Phone" collection in parallel with one another.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SQLite;
using Xunit;

namespace SelmeTia.Tests
{
    // The medical file on the profile tab, as a user keeps it through the phone: the diary, its photos, the feeling
    // scores, the lab values, the personal and medical data.
    [Collection("Phone"), SwitchOffPhones]
    public class MedicalFileJobTests
    {
        /// <summary>
        /// Picks the blood-pressure type from the diary's add menu and saves it. The saved title
        /// and description must then be listed under the current month's header, and a
        /// TimeLineEntry of type BLOODPRESSURE must carry the title in its typeData JSON.
        /// </summary>
        [Fact]
        public void BloodPressureWrittenInTheDiaryIsListedUnderItsMonth()
        {
            var phone = OnProfile();
            phone.Do("tap \"Dagboek\"");
            phone.Do("tap fab");
            // The dump returned by a tap names the screen now shown, which confirms the diary
            // input form is open before the test types into its fields.
            Assert.Contains("DiaryInputActivity", phone.Do("tap \"Bloeddruk\""));
            phone.Do("type etDiaryTitle 125/82");
            phone.Do("type etDiaryDescription Na het wandelen");

            var screen = phone.Do("menu item_save");

            Assert.Contains("diary_title TextView \"125/82\"", screen);
            Assert.Contains("diary_text TextView \"Na het wandelen\"", screen);
            // The header is matched with the month formatted as "MMMM yyyy" in nl-NL: the full
            // Dutch month name, then the four-digit year, as a Dutch phone would show it.
            Assert.Contains("month_text TextView \"" + DateTime.Now.ToString("MMMM yyyy", new System.Globalization.CultureInfo("nl-NL")) + "\"", screen);
            // The select has no where clause, so ExecuteScalar takes the first row, which is the
            // entry this new user just saved.
            Assert.Equal("BLOODPRESSURE", Scalar<string>(phone, "select Type from TimeLineEntry"));
            Assert.Contains("\"title\":\"125/82\"", Scalar<string>(phone, "select typeData from TimeLineEntry"));
        }

        [Fact]
        public void PhotoTakenWithTheCameraIsKeptWithTheDiaryImages()
        {
            var phone = OnProfile();
            phone.Do("tap \"Dagboek\"");
            phone.Do("tap fab");
            phone.Do("tap \"Foto\"");
            phone.Do("item rv_main_images 0");
            // The tap leaves the app with an IMAGE_CAPTURE intent. The test plays the camera: it
            // writes a file and answers the intent with that file's path.
            Assert.Contains("outside app: Intent { act=android.media.action.IMAGE_CAPTURE", phone.Do("tap \"Foto maken\""));
            var photo = Path.Combine(phone.DataFolder, "camera.jpg");
            // The bytes matter only as content, compared with the app's stored copy below.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });

            var screen = phone.Do("answer ok " + photo);

            Assert.Contains("rv_main_images RecyclerView (2 items)", screen);
            Assert.Contains("img_item_img ImageView", screen);
            Assert.Equal("PHOTO", Scalar<string>(phone, "select TimeLineEntryMediaType from TimeLineEntryMedia"));
            // FileName holds a URI. LocalPath turns it into a path, which must lie under the
            // session's data folder and whose bytes must equal those of the answered file.
            var stored = new Uri(Scalar<string>(phone, "select FileName from TimeLineEntryMedia")).LocalPath;
            Assert.StartsWith(phone.DataFolder, stored);
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(stored));
        }

        /// <summary>
        /// Adds the complaint type "Hoofdpijn", scores it with the second smiley, then sets the
        /// daily reminder to the evening and checks the stored option and the scheduled alarm.
        /// </summary>
        [Fact]
        public void FeelingScoredAndItsDailyEveningReminderSet()
        {
            var phone = OnProfile();
            phone.Do("tap \"Klachten\"");
            phone.Do("tap btnEditFeelingScore");
            phone.Do("menu action_add");
            phone.Do("type editText Hoofdpijn");
            Assert.Contains("txtTitle TextView \"Hoofdpijn\"", phone.Do("tap \"Toevoegen\""));
            // Going back leaves the list of complaint types, so the add-score button on the
            // previous screen can be tapped.
            phone.Do("back");
            Assert.Contains("txtName TextView \"Hoofdpijn\"", phone.Do("tap btnAddFeelingsScore"));
            phone.Do("tap setSmiley2");

            Assert.Contains("wvGraphs WebView", phone.Do("menu action_save"));
            // The stored score equals the tapped setSmiley2. The subselect ties the score to the
            // type that was just added by name.
            Assert.Equal(2, Scalar<int>(phone, "select score from FeelingScoreEntry where TypeId = (select id from FeelingScoreType where name = 'Hoofdpijn')"));

            phone.Do("tap btnFeelingsSettings");
            phone.Do("tap lyt_dailyAt");
            Assert.Contains("txtDailyTiming TextView \"Avond\"", phone.Do("tap \"Avond\""));
            Assert.Equal("EveryDay", Scalar<string>(phone, "select Value from KeyValueStore where Key = 'FeelingScoreNotificationOptions_Value'"));
            // The "alarms" dump must show the evening choice as an alarm at 18:00:00 for
            // GeneralNotificationReceiver, carrying the Dutch prompt text.
            Assert.Matches("18:00:00 set -> .*GeneralNotificationReceiver.*Geef uw klachten een score", phone.Do("alarms"));
        }

        [Fact]
        public void LabMeasurementIsListedWithItsLatestValue()
        {
            var phone = OnProfile();
            phone.Do("tap \"Labwaarden\"");
            phone.Do("menu menu_add");
            phone.Do("tap \"Glucose\"");
            phone.Do("item lm_list 0");
            Assert.Contains("input_labvalue", phone.Do("menu action_add"));
            // The value is typed with a Dutch decimal comma. It is shown as "5,4 mmol/l" but kept
            // in the _results JSON as the number 5.4, because JSON numbers always use a dot.
            phone.Do("type input_labvalue 5,4");
            Assert.Contains("TxtValue TextView \"5,4 mmol/l\"", phone.Do("menu action_savedata"));

            // action_savedata stored the value on the measurement screen. This save stores the
            // measurement itself and returns to the list of lab values.
            var screen = phone.Do("menu action_save");

            Assert.Contains("TxtTitle TextView \"Glucose\"", screen);
            Assert.Contains("TxtValueUnit TextView \"5,4 mmol/l\"", screen);
            Assert.Contains("\"Value\":5.4", Scalar<string>(phone, "select _results from PersonalInfoLabResult where Name = 'Glucose'"));
        }

        [Fact]
        public void PersonalDataWithTheBirthDateFromThePickerAndTheGenderAreKeptAndExported()
        {
            var phone = OnProfile();
            phone.Do("tap \"Algemene gegevens\"");
            phone.Do("type txtGenericFirstname Anna");
            phone.Do("type txtGenericLastname Jansen");
            Assert.Contains("dialog DatePickerDialog", phone.Do("tap txtGenericDateOfBirth"));
            phone.Do("date 1970-03-15");
            // The spinner counts its hint "Geslacht" as item 0, so item 2 is "Vrouw", which the
            // database keeps as Female.
            Assert.Contains("txtGenericGender MaterialSpinner selected 2 of: Geslacht | Man | Vrouw", phone.Do("item txtGenericGender 2"));
            phone.Do("menu item_save");

            // A new PhoneSession on the same data folder starts the app again, so the checks below
            // see what was saved, not the state of the open form.
            phone = new PhoneSession(phone.DataFolder);
            phone.Do("menu action_profile");
            var screen = phone.Do("tap \"Algemene gegevens\"");

            Assert.Contains("txtGenericLastname EditText \"Jansen\"", screen);
            Assert.Contains("txtGenericDateOfBirth EditText \"15 mrt 1970\"", screen);
            Assert.Contains("selected 2 of: Geslacht | Man | Vrouw\n    android:text1 TextView \"Vrouw\"", screen);
            Assert.Equal("Anna", Scalar<string>(phone, "select FirstName from PersonalInfo"));
            // BirthDate is kept as Unix seconds of midnight UTC on the picked day: 1970-03-15 is
            // 31+28+14 = 73 days after the epoch, so 73 × 86400 = 6,307,200.
            Assert.Equal(new DateTimeOffset(1970, 3, 15, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds(), Scalar<long>(phone, "select BirthDate from PersonalInfo"));
            Assert.Equal("Female", Scalar<string>(phone, "select Gender from PersonalInfo"));

            // the PDF copy of the medical file, in Dutch as the phone is
            phone.Do("back");
            var pdf = HomeJobTests.ExportedPdf(phone);
            // The \s+ lets label and value be separated by any whitespace in the PDF text.
            Assert.Matches("Geslacht\\s+Vrouw", pdf);
            Assert.Matches("Geboortedatum\\s+15-03-1970", pdf);
            // The "D" pattern in nl-NL gives today's long date, so the PDF must carry the date of
            // this run.
            Assert.Contains("Gemaakt op " + DateTime.Now.ToString("D", new System.Globalization.CultureInfo("nl-NL")), pdf);
        }

        [Fact]
        public void BloodTypeIsShownAgainAndKeptWhenTheMedicalDataAreSavedAgain()
        {
            var phone = OnProfile();
            phone.Do("tap \"Medische gegevens\"");
            // Item 5 counts the hint "Bloedgroep" as 0 and "Onbekend" as 1, so it selects "A+".
            Assert.Contains("selected 5 of: Bloedgroep | Onbekend | O- | O+ | A- | A+ |", phone.Do("item sp_dl_blood_type 5"));
            phone.Do("menu item_save");
            Assert.Equal("A+", Scalar<string>(phone, "select BloodType from PersonalInfo"));

            // Reopening must show A+ in the spinner. Saving again without touching it must keep A+
            // rather than store the hint or an empty value.
            Assert.Contains("android:text1 TextView \"A+\"", phone.Do("tap \"Medische gegevens\""));
            phone.Do("menu item_save");

            Assert.Equal("A+", Scalar<string>(phone, "select BloodType from PersonalInfo"));
        }

        [Fact]
        public void AllergyAndIllnessAreListedInTheMedicalData()
        {
            var phone = OnProfile();
            phone.Do("tap \"Medische gegevens\"");
            phone.Do("tap btn_dl_add_allergy");
            phone.Do("type Allergie Penicilline");
            phone.Do("tap \"Voeg toe\"");
            phone.Do("tap btn_dl_add_illness");
            phone.Do("type Aandoening Astma");

            var screen = phone.Do("tap \"Voeg toe\"");

            // The lazy (.*\n)*? lets the name stand on any later line under the layout in the
            // dump, stopping at the first match.
            Assert.Matches("ll_dl_allergies LinearLayout\\s+(.*\\n)*?.*\"Penicilline\"", screen);
            Assert.Matches("ll_dl_illnesses LinearLayout\\s+(.*\\n)*?.*\"Astma\"", screen);
            Assert.Equal("Penicilline", Scalar<string>(phone, "select Description from PersonalInfoAllergy"));
            Assert.Equal("Astma", Scalar<string>(phone, "select Description from PersonalInfoIllness"));
        }

        /// <summary>
        /// Searches the providers known to ServerStandIn by name, picks the match, adds a phone
        /// number and checks the stored practitioner, including the AGB code that the test never
        /// typed.
        /// </summary>
        [Fact]
        public void PractitionerFoundAmongTheHealthcareProvidersIsAdded()
        {
            OnServer(phone =>
            {
                phone.Do("menu action_profile");
                phone.Do("tap \"Medische gegevens\"");
                phone.Do("tap btn_dl_add_practitioner");
                var found = phone.Do("type et_name Jansen");
                Assert.Contains("txtTitle TextView \"Dr. B. Jansen\"", found);
                // The search must narrow the list: the other provider in the server's list may not
                // appear.
                Assert.DoesNotContain("De Vries", found);
                Assert.Contains("dialog AlertDialog \"Behandelaar\"", phone.Do("item rv_practitioner_results 0"));
                phone.Do("type \"Tel. nummer\" 0301234567");

                var screen = phone.Do("tap \"Voeg toe\"");

                Assert.Contains("txt_de_title TextView \"Dr. B. Jansen (Huisarts)\"", screen);
                // The AgbCode can only come from the server's record of the chosen practitioner.
                Assert.Equal("01023456", Scalar<string>(phone, "select AgbCode from PersonalInfoPractitioner where Name = 'Dr. B. Jansen'"));
                Assert.Equal("0301234567", Scalar<string>(phone, "select Phonenumber from PersonalInfoPractitioner"));
            });
        }

        [Fact]
        public void EpilepsyAttackRecordedInTheDiaryOnceItsModuleIsOn()
        {
            OnServer(phone =>
            {
                // the modules come from the server after the start: the More tab shows them once they are in
                for (int i = 0; i < 20 && !phone.Do("menu action_more").Contains("\"Epilepsie\""); i++)
                {
                    // Switching to Home and back to More makes the tab show its modules again. Up
                    // to 20 tries, half a second apart, give the modules about ten seconds to
                    // arrive; if they never do, the loop just ends and the tap below fails.
                    phone.Do("menu action_home");
                    Thread.Sleep(500);
                }
                phone.Do("tap \"Epilepsie\"");
                // "[x]" in the dump shows the switch is on, which is what makes the attack entry
                // type appear in the diary.
                Assert.Contains("swModuleOn Switch \"Module gebruiken\" [x]", phone.Do("tap swModuleOn"));
                phone.Do("back");
                phone.Do("menu action_profile");
                phone.Do("tap \"Dagboek\"");
                phone.Do("tap fab");
                phone.Do("tap \"Epilepsieaanval\"");
                phone.Do("tap tvAddAttack");
                phone.Do("type durationMinuteField 2");
                phone.Do("type durationSecondField 30");
                phone.Do("tap txtAanvalsType");
                phone.Do("tap \"Absence\"");
                phone.Do("type etNote Na het opstaan");
                Assert.Contains("txtNefType TextView \"Absence\"", phone.Do("tap \"OK\""));

                var screen = phone.Do("menu item_save");

                Assert.Contains("diary_type TextView \"Aanval\"", screen);
                Assert.Matches("diary_text TextView \".* - Absence\"", screen);
                // The two duration fields are combined into seconds: 2 minutes and 30 seconds give
                // 2 × 60 + 30 = 150.
                Assert.Equal(150, Scalar<int>(phone, "select NEF_Attack_DurationSeconds from TimeLineEntryNEF_Attack where NEF_Attack_GeneralType = 'Absence'"));
                Assert.Equal("Na het opstaan", Scalar<string>(phone, "select NEF_Attack_Note from TimeLineEntryNEF_Attack"));
            });
        }

        // A job of a new user whose app points at the server stand-in (PhoneSession.PointedAt); the sync tables' address
        // is the test process's for as long as the job runs.
        private static void OnServer(Action<PhoneSession> job)
        {
            // The value is saved before PointedAt runs and is restored in the finally block, even
            // when the job throws. If the saved value is null, SetEnvironmentVariable removes the
            // variable again.
            var syncUrl = Environment.GetEnvironmentVariable("SELMETIA_SYNC_URL");
            // The finally block sits inside the using, so the variable is restored before the
            // server is disposed.
            using (var server = new ServerStandIn())
            {
                try
                {
                    job(PhoneSession.PointedAt(server));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("SELMETIA_SYNC_URL", syncUrl);
                }
            }
        }

        // A new user on the profile tab's account page, whose links open the medical file.
        private static PhoneSession OnProfile()
        {
            var phone = new PhoneSession();
            phone.PassGettingStarted();
            // The account page must show the "Medische gegevens" link before any test taps its
            // links.
            Assert.Contains("\"Medische gegevens\"", phone.Do("menu action_profile"));
            return phone;
        }

        // A value of the user's synced database, where the medical file is kept.
        private static T Scalar<T>(PhoneSession phone, string sql)
        {
            // the anonymous user's, or (with an account on the server) the one named by the user's guid
            var path = Directory.GetFiles(Path.Combine(phone.DataFolder, "Documents"), "User_*_synched.sqlite")
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            // Ordering by last write time, newest first, picks the file the app wrote most
            // recently. First throws when Documents holds no such file. Opening read-only keeps
            // the check from changing the app's data.
            using (var db = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly))
            {
                return db.ExecuteScalar<T>(sql);
            }
        }
    }
}
