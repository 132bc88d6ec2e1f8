/*
 * Drives the app on the device through PhoneSession commands such as tap, type, item and scan,
 * each returning the printed screen that the assertions search, then checks what the app stored by
 * reading its SQLite files from the phone's data folder. Every test begins in StartMedicineSetup,
 * which passes getting started and opens the setup's first step from an empty medicine list.
 * UserDb and MedicineDb pick the user or the medicine database under Documents, and both go
 * through Scalar, which returns one value per query.
 */
using System;
using System.IO;
using SQLite;
using Xunit;

namespace SelmeTia.Tests
{
    // The medicine jobs on the phone: adding a medicine (search, barcode, own medicine) from the medicine list's add
    // button (the medicine setup), setting up its schedule, its detail and leaflet, and the search's minimum of three
    // letters. The medicines are those of Medicine-initial.sqlite (README "Medicine database").
    [Collection("Phone"), SwitchOffPhones]
    public class MedicineJobTests
    {
        [Fact]
        public void SearchingThreeLettersAddsTheChosenMedicineToMyMedicines()
        {
            // A new PhoneSession gets its own temporary data folder, so each test's user database
            // starts without medicines and the counts below start from zero.
            var phone = StartMedicineSetup();
            phone.Do("tap \"Zoeken op naam\"");
            // Three letters are enough: the screen returned by typing already holds the matching
            // group.
            string screen = phone.Do("type searchInput ibu");
            Assert.Contains("txtTitle TextView \"Ibuprofen - Brufen\"", screen);
            // Choosing the list's item at index 1 opens the choice between that group's variants.
            Assert.Contains("\"Kies de juiste variant\"", phone.Do("item list 1"));
            // Choosing a variant goes straight on to step 2, with the brand in capitals as title.
            screen = phone.Do("tap \"Brufen - Ibuprofen 400 mg tablet\"");
            Assert.Contains("app_bar_item_txtTitle TextView \"BRUFEN\"", screen);
            Assert.Contains("\"Stap 2: Momenten kiezen\"", screen);

            // The guid is read from the medicine database and compared with what the user database
            // stored, so the link between the two is by guid.
            string brufen = MedicineDb<string>(phone, "select guid from Product where Brand = 'Brufen'");
            // Exactly one row, because the user database belongs to this phone's new data folder.
            Assert.Equal(1, UserDb<int>(phone, "select count(*) from UserMedicine"));
            Assert.Equal(brufen, UserDb<string>(phone, "select productGuid from UserMedicine where Type = 'Product'"));
            // Two backs: the first returns from step 2 to step 1, the second leaves the setup for
            // the medicine list, which now names the medicine.
            phone.Do("back");
            Assert.Contains("txtMedName TextView \"Brufen\"", phone.Do("back"));

            // chosen again: the app asks whether to replace it; cancelled, the search stays and nothing is added
            phone.Do("tap fabMenu");
            phone.Do("tap \"Zoeken op naam\"");
            phone.Do("type searchInput ibu");
            phone.Do("item list 1");
            // The variant already in the list opens the replace dialog instead of step 2.
            Assert.Contains("== dialog AlertDialog \"Medicijn vervangen\"", phone.Do("tap \"Brufen - Ibuprofen 400 mg tablet\""));
            screen = phone.Do("tap \"Annuleren\"");
            Assert.StartsWith("== MediPediaActivity", screen);
            Assert.DoesNotContain("error:", screen);
            // Still one row, so cancelling added no duplicate.
            Assert.Equal(1, UserDb<int>(phone, "select count(*) from UserMedicine"));
        }

        [Fact]
        public void ScanningTheBarcodeAddsItsArticle()
        {
            var phone = StartMedicineSetup();
            // The scan option opens the scanner, and the device's scan command then hands it the
            // EAN.
            Assert.StartsWith("== BarcodeScannerActivity", phone.Do("tap \"Streepjescode scannen\""));
            // The code is matched to an Article row by its Ean column, and the setup goes to step
            // 2 with the question worded for that medicine.
            string screen = phone.Do("scan 8714200296003");
            Assert.Contains("app_bar_item_txtTitle TextView \"LOSEC\"", screen);
            Assert.Contains("\"Op welke momenten van de dag neemt u Losec?\"", screen);

            string article = MedicineDb<string>(phone, "select guid from Article where Ean = '8714200296003'");
            // A scanned medicine is stored with Type 'Article' and an articleGuid, where a search
            // stores Type 'Product' and a productGuid.
            Assert.Equal(article, UserDb<string>(phone, "select articleGuid from UserMedicine where Type = 'Article'"));
        }

        [Fact]
        public void AnOwnMedicineIsAddedWhenTheSearchFindsNothing()
        {
            var phone = StartMedicineSetup();
            phone.Do("tap \"Zoeken op naam\"");
            string screen = phone.Do("type searchInput Kruidenthee");
            // A name with no match shows the empty view, whose button offers an own medicine.
            Assert.Contains("tv_empty_view TextView \"Geen medicijnen gevonden.\"", screen);
            // The dialog opens with the search text already filled in as the name.
            screen = phone.Do("tap btn_emptyview");
            Assert.Contains("== dialog AlertDialog \"Eigen medicijn toevoegen\"", screen);
            Assert.Contains("EditText \"Kruidenthee\" hint \"Naam\"", screen);
            // without a name the dialog stays, with its error
            phone.Do("type Naam \"\"");
            Assert.Contains("EditText hint \"Naam\" error \"Vul de naam van het medicijn in\"", phone.Do("tap \"Opslaan\""));
            phone.Do("type Naam Kruidenthee");
            // This field has no id on the screen and is addressed by its hint.
            phone.Do("type \"Sterkte, bijvoorbeeld 500 mg\" 1 zakje");
            // Index 6 of the form spinner is the form stored as 'drank', as the query below
            // checks.
            phone.Do("item spForm 6");
            screen = phone.Do("tap \"Opslaan\"");
            Assert.Contains("app_bar_item_txtTitle TextView \"KRUIDENTHEE\"", screen);

            // The three own fields are joined with '|' so one scalar checks them all; productGuid
            // stays null because no database product is linked.
            Assert.Equal("Kruidenthee|1 zakje|drank", UserDb<string>(phone, "select OwnName || '|' || OwnStrength || '|' || OwnForm from UserMedicine where Type = 'Own' and productGuid is null"));
        }

        [Fact]
        public void TheScheduleOfMomentsDosesAndStopIsStoredAsItsPrescription()
        {
            var phone = StartMedicineSetup();
            phone.Do("tap \"Streepjescode scannen\"");
            phone.Do("scan 8714200296003");
            // moments: breakfast and dinner; at dinner two capsules; stop after 5 days
            phone.Do("item rvBody 3 CheckBox");
            // The screen after the second tap shows its box ticked.
            Assert.Contains("CheckBox CheckBox [x]", phone.Do("item rvBody 5 CheckBox"));
            phone.Do("tap \"Stap 3\"");
            // Row 3 of step 3 is dinner's dose field, set to 2, while breakfast keeps its default
            // of 1, stored as 1.0 below.
            Assert.Contains("etAmount EditText \"2\"", phone.Do("type rvBody 3 etAmount 2"));
            phone.Do("tap \"Stap 4\"");
            // Step 4 is passed with its default daily frequency; step 5 then chooses to stop after
            // a number of days.
            phone.Do("tap \"Stap 5\"");
            phone.Do("tap \"Na een aantal dagen\"");
            // Row 6 of step 5 is the days field.
            phone.Do("type rvBody 6 EditText 5");
            string screen = phone.Do("tap \"Stap 6\"");
            Assert.Contains("U neemt dit medicijn elke dag in, 2 keer per dag.", screen);
            // The lazy match runs from the dinner row to its first intake summary, so the 2
            // capsules belong to dinner and not to breakfast.
            Assert.Matches("\"Avondeten\"(.*\\n)*?\\s+txtIntakeSummary TextView \"2 capsules\"", screen);
            Assert.Contains("txtMedName TextView \"Losec\"", phone.Do("tap \"Klaar\""));
            // the frequency: every other day, in the schedule opened from the medicine's detail
            phone.Do("tap \"Losec\"");
            // The detail lists the schedule as chips; opening the first one edits the stored
            // prescription, hence delete and save instead of steps.
            screen = phone.Do("item rvChips 0");
            Assert.StartsWith("== PrescriptionSetupActivity", screen);
            Assert.Contains("btn_delete Button \"Verwijderen\"", screen);
            Assert.Contains("btn_save Button \"Opslaan\"", screen);
            // The footer follows the frequency field as it is typed, before saving.
            Assert.Contains("txtFooter TextView \"Inname vindt plaats elke 2 dagen\"", phone.Do("type etFrequency 2"));
            Assert.Contains("\"Het schema is opgeslagen\"", phone.Do("tap btn_save"));

            // One prescription, joined to the scanned article's user medicine through
            // UserProductId: saving the edit updated it instead of adding another.
            Assert.Equal(1, UserDb<int>(phone, "select count(*) from Prescription p join UserMedicine u on p.UserProductId = u.id where u.Type = 'Article'"));
            // Doses per moment are kept as a serialized list; ordering by moment name fixes the
            // order of the compared string, so dinner's 2.0 comes before breakfast's 1.0.
            Assert.Equal("Avondeten [2.0], Ontbijt [1.0]", UserDb<string>(phone, "select group_concat(name || ' ' || amounts, ', ') from (select m.Name name, " +
                "i._serializedAmounts amounts from MomentDoses i join Moment m on i.MomentId = m.id order by m.Name)"));
            // Start and end are kept as Unix milliseconds and compared as local calendar days.
            long start = UserDb<long>(phone, "select _startDateMillis from Prescription");
            long end = UserDb<long>(phone, "select _endDateMillis from Prescription");
            Assert.Equal(DateTime.Today, DateTimeOffset.FromUnixTimeMilliseconds(start).LocalDateTime.Date);
            // stopped after 5 days: the fifth day, today included, is the last
            Assert.Equal(DateTime.Today.AddDays(4), DateTimeOffset.FromUnixTimeMilliseconds(end).LocalDateTime.Date);
            // The stored calendar keeps the frequency as an iCalendar RRULE: daily with interval 2
            // is every other day.
            Assert.Contains("RRULE:FREQ=DAILY;INTERVAL=2;", UserDb<string>(phone, "select _serializedCalendar from Prescription"));
        }

        [Fact]
        public void TheSetupFlowAddsANewMomentAndAScheduleOfEveryTwoWeeks()
        {
            var phone = StartMedicineSetup();
            phone.Do("tap \"Streepjescode scannen\"");
            phone.Do("scan 8714200296003");
            // step 2: a new moment "Koffie" at 15:30, chosen
            Assert.Contains("== dialog AlertDialog \"Nieuw innamemoment\"", phone.Do("tap \"Nieuw moment\""));
            phone.Do("type etIntakeName Koffie");
            phone.Do("tap txtIntakeTime");
            // The device's time command answers the picker that tapping the time opened.
            phone.Do("time 15:30");
            Assert.Matches("\"Koffie\"\\s+TimeTextView LinearLayout\\s+textview TextView \"15:30 uur\"", phone.Do("tap \"Opslaan\""));
            // Only row 5 is ticked, and the single MomentDoses row checked below is the new
            // moment's.
            phone.Do("item rvBody 5 CheckBox");
            phone.Do("tap \"Stap 3\"");
            // step 4: every 2 weeks, on the wheels of "Hoe vaak"
            Assert.Contains("NumberPicker \"dag\" of: dag | week | maand", phone.Do("tap \"Stap 4\""));
            // Index 1 of the unit wheel is week; the next command sets the other wheel, after
            // which the summary reads every 2 weeks.
            phone.Do("item dag 1");
            Assert.Contains("\"Losec is ingesteld voor gebruik elke 2 weken", phone.Do("item 1 1"));
            phone.Do("tap \"Stap 5\"");
            phone.Do("tap \"Stap 6\"");
            Assert.Contains("txtMedName TextView \"Losec\"", phone.Do("tap \"Klaar\""));

            // Weekly with interval 2 is every two weeks.
            Assert.Contains("RRULE:FREQ=WEEKLY;INTERVAL=2;", UserDb<string>(phone, "select _serializedCalendar from Prescription"));
            // The time is kept as minutes after midnight, once per weekday: 15:30 is 15 × 60 + 30
            // = 930, seven times; the dose stays at its default 1.0.
            Assert.Equal("Koffie [1.0] [930,930,930,930,930,930,930]", UserDb<string>(phone, "select m.Name || ' ' || i._serializedAmounts || ' ' || " +
                "m._serializedTimeOfDayInMinutes from MomentDoses i join Moment m on i.MomentId = m.id"));
        }

        [Fact]
        public void TheMedicineListOpensTheDetailAndItsLeaflet()
        {
            var phone = StartMedicineSetup();
            phone.Do("tap \"Streepjescode scannen\"");
            phone.Do("scan 8714200296003");
            // back to the setup's first step, and out of it
            phone.Do("back");
            Assert.Contains("txtMedName TextView \"Losec\"", phone.Do("back"));

            // Tapping the medicine in the list opens its detail.
            string screen = phone.Do("tap \"Losec\"");
            Assert.StartsWith("== MedicationDetailActivity", screen);
            Assert.Contains("txtTitle TextView \"Losec\"", screen);
            Assert.Contains("txtSubtitle TextView \"Omeprazol\"", screen);
            // The screen text may end lines with \r\n; dropping \r lets the two-line form and
            // strength match with \n.
            Assert.Contains("Vorm: capsule\nSterkte: 20 mg\"", screen.Replace("\r", ""));
            // The leaflet row under "Meer informatie" is subtitled with the generic name, strength
            // and form.
            Assert.Matches("txtSectionTitle TextView \"Meer informatie\"(.*\\n)*?.*title TextView \"Bijsluiter\"\\s+subTitle TextView \"Omeprazol 20 mg capsule\"", screen);

            screen = phone.Do("tap \"Bijsluiter\"");
            Assert.StartsWith("== WebActivity", screen);
            Assert.Contains("toolbar Toolbar \"Bijsluiter\"", screen);
            // The leaflet PDF is not opened directly: the WebView loads a viewer address that
            // carries the PDF's address as its url parameter.
            Assert.Contains("webview WebView url https://docs.google.com/gview?embedded=true&url=https://leaflets.example/bijsluiter/omeprazol-20-mg-capsule.pdf", screen);
        }

        [Fact]
        public void ASearchOfTwoLettersListsNothing()
        {
            var phone = StartMedicineSetup();
            phone.Do("tap \"Zoeken op naam\"");
            // With two letters only the hint shows, and no list is on the screen at all.
            string screen = phone.Do("type searchInput pa");
            Assert.Contains("txtNoInput TextView \"Typ minstens drie letters", screen);
            Assert.DoesNotContain("Paracetamol", screen);
            Assert.DoesNotContain("list ListView", screen);
            // A third letter in the same field starts the search.
            Assert.Contains("\"Paracetamol - Panadol\"", phone.Do("type searchInput par"));
        }

        // A new user past getting started, in the medicine list (Innames, tab Medicijnen), who taps its add button:
        // the medicine setup's first step.
        private static PhoneSession StartMedicineSetup()
        {
            var phone = new PhoneSession();
            phone.PassGettingStarted();
            // Opens the intake tab from the bottom navigation.
            phone.Do("menu action_intake");
            // Page 1 of the pager is the medicines tab; a new user's list is empty and points to
            // the plus button.
            Assert.Contains("\"Voeg een medicijn toe met de plusknop.\"", phone.Do("item pager 1"));
            string screen = phone.Do("tap fabMenu");
            Assert.StartsWith("== MedicineSetupActivity", screen);
            Assert.Contains("\"Stap 1: Medicijn kiezen\"", screen);
            return phone;
        }

        /// <summary>
        /// Reads one value from the user database under the data folder's Documents.
        /// </summary>
        private static T UserDb<T>(PhoneSession phone, string sql)
        {
            return Scalar<T>(Path.Combine(phone.DataFolder, "Documents", "User_offline_synched.sqlite"), sql);
        }

        /// <summary>
        /// The same for the medicine database.
        /// </summary>
        private static T MedicineDb<T>(PhoneSession phone, string sql)
        {
            return Scalar<T>(Path.Combine(phone.DataFolder, "Documents", "Medicine.sqlite"), sql);
        }

        private static T Scalar<T>(string path, string sql)
        {
            // Read-only and opened per query, so the test never writes to the app's files and the
            // connection is closed at once.
            using (var db = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly))
            {
                // ExecuteScalar returns the first column of the first row, converted to T.
                return db.ExecuteScalar<T>(sql);
            }
        }
    }
}
