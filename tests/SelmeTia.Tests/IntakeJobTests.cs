using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using Xunit;

namespace SelmeTia.Tests
{
    // The intake jobs on the phone: taking and skipping intakes, the reminders, the stock and the history of a
    // medicine that a new user added by search and put on the moment "Opstaan" (07:00, one tablet a day).
    [Collection("Phone"), SwitchOffPhones]
    public class IntakeJobTests
    {
        // What the user database holds of one medicine intake of today's moment at this time: taken, skipped.
        private const string TodaysIntake = "select {0} from HistoryMedicine m join HistoryMoment mo on m.HistoryMomentId = mo.id " +
            "join HistoryDay d on mo.HistoryDayId = d.id where mo.Name = 'Opstaan' and mo.Hour = {1} and mo.Minute = {2} " +
            "order by d.Date limit 1";

        [Fact]
        public void TakingAndSkippingInTheIntakeOverviewFillsInTheHistory()
        {
            var phone = WithPanadolOnOpstaan();
            string screen = phone.Do("menu action_intake");
            Assert.Matches("txtTitle TextView \"Vandaag\"(.*\\n)*?.*\"Opstaan\"\\s+txtSubtitle TextView \"07:00\"(.*\\n)*?\\s+cbTaken CheckBox \\[ \\]", screen);

            // the moment's check box: all its medicines taken
            screen = phone.Do("tap cbTaken");
            Assert.Matches("\"07:00\"(.*\\n)*?\\s+cbTaken CheckBox \\[x\\](.*\\n)*?.*\"Panadol\"(.*\\n)*?\\s+btnTakenState MedicineIntakeStateButton state Taken", screen);
            Assert.Equal(1, Scalar<int>(phone, string.Format(TodaysIntake, "m.Taken", 7, 0)));
            Assert.Equal(0, Scalar<int>(phone, string.Format(TodaysIntake, "m.NotTaken", 7, 0)));

            // unchecked again: the moment's medicines skipped, shown as skipped
            screen = phone.Do("tap cbTaken");
            Assert.Matches("\"07:00\"(.*\\n)*?\\s+cbTaken CheckBox \\[ \\](.*\\n)*?.*\"Panadol\"(.*\\n)*?\\s+btnTakenState MedicineIntakeStateButton state Canceled", screen);
            Assert.Equal(0, Scalar<int>(phone, string.Format(TodaysIntake, "m.Taken", 7, 0)));
            Assert.Equal(1, Scalar<int>(phone, string.Format(TodaysIntake, "m.NotTaken", 7, 0)));

            // a one-time intake from the medicine's "Nu innemen": saved (the app doesn't hang), back on the overview, taken
            phone.Do("item pager 1");
            phone.Do("tap \"Panadol\"");
            phone.Do("tap btnIntakeNow");
            var save = Task.Run(() => phone.Do("menu action_save"));
            Assert.True(save.Wait(TimeSpan.FromMinutes(2)), "the save hangs");
            Assert.StartsWith("== SelmeTiaActivity", save.Result);
            Assert.Matches("\"Eenmalige inname\"(.*\\n)*?.*\"Panadol\"(.*\\n)*?\\s+btnTakenState MedicineIntakeStateButton state Taken", phone.Do("item pager 0"));
        }

        [Fact]
        public void AReminderOfTheScheduleSnoozesAndItsTakenActionTakesTheIntake()
        {
            var phone = WithPanadolOnOpstaan();
            DateTime at = MoveOpstaanToSoon(phone);

            // the alarm planning set an alarm clock for the moment, with the moment's reminder
            int alarm = AlarmAt(phone, at);
            phone.Do("alarm " + alarm);
            int reminder = Reminder(phone);

            // snoozed: the reminder goes and comes back ten minutes later
            phone.Do("notification " + reminder + " \"Later herinneren\"");
            Assert.DoesNotContain("Later herinneren", phone.Do("notifications"));
            int snoozed = SnoozedAlarm(phone, at, out DateTime ringsAt);
            Assert.InRange(ringsAt, DateTime.Now.AddMinutes(8), DateTime.Now.AddMinutes(10));
            Assert.Equal(0, Scalar<int>(phone, string.Format(TodaysIntake, "m.Taken", at.Hour, at.Minute)));

            // the snoozed reminder rings again; its "taken" action takes the intake
            phone.Do("alarm " + snoozed);
            phone.Do("notification " + Reminder(phone) + " Ingenomen");
            Assert.Equal(1, Scalar<int>(phone, string.Format(TodaysIntake, "m.Taken", at.Hour, at.Minute)));
            Assert.DoesNotContain("Later herinneren", phone.Do("notifications"));
        }

        [Fact]
        public void WithTheAlarmRepeatedOnlyTheMomentsReminderRepeats()
        {
            var phone = WithPanadolOnOpstaan();
            phone.Do("menu action_more");
            phone.Do("tap \"Meldingen\"");
            phone.Do("tap \"Alarm automatisch herhalen\"");
            Assert.Contains("\"Alarm automatisch herhalen\n10 minuten\"", phone.Do("tap \"10 minuten\""));
            phone.Do("back");
            DateTime at = MoveOpstaanToSoon(phone);

            string alarms = phone.Do("alarms");

            Assert.Matches(Regex.Escape(at.ToString("yyyy-MM-dd HH:mm")) + ":00 repeating every 10 min -> .*GeneralNotificationReceiver.*\"typeString\":\"Moment\"", alarms);
            // the day's planning and the other notifications keep to their one time
            Assert.Matches(":00 set -> .*DailyAlarmSchedulerReceiver", alarms);
            Assert.DoesNotMatch("repeating every 10 min -> (?!.*\"typeString\":\"Moment\")", alarms);
        }

        [Fact]
        public void AReminderAsAlarmOpensTheAlarmScreenThatTakesTheMomentsMedicines()
        {
            var phone = WithPanadolOnOpstaan();
            phone.Do("menu action_more");
            phone.Do("tap \"Meldingen\"");
            phone.Do("tap \"Geavanceerde instellingen\"");
            Assert.Contains("De herinnering gaat af als een wekker tot u hem bekijkt\" [x]", phone.Do("tap \"Alarm in plaats van melding\""));
            phone.Do("back");
            phone.Do("back");
            DateTime at = MoveOpstaanToSoon(phone);

            string screen = phone.Do("alarm " + AlarmAt(phone, at));
            Assert.StartsWith("== AlarmActivity \"Herinnering\"", screen);
            Assert.Contains("btnAlarmSnooze Button \"Later herinneren\"", screen);

            // the alarm seen: the moment of the schedule with its medicine, to take
            screen = phone.Do("tap btnAlarmDismiss");
            Assert.Matches("txtTitle TextView \"Opstaan\"\\s+txtSubtitle TextView \"" + at.ToString("HH:mm") + "\"(.*\\n)*?.*txtTitle TextView \"Panadol\"\\s+txtSubtitle TextView \"1 tablet\"", screen);
            screen = phone.Do("tap btn_take_medicine");
            Assert.StartsWith("== SelmeTiaActivity", screen);
            Assert.Equal(1, Scalar<int>(phone, string.Format(TodaysIntake, "m.Taken", at.Hour, at.Minute)));
            Assert.Contains("no notifications", phone.Do("notifications"));
        }

        [Fact]
        public void TakingAnIntakeLowersTheStockAndALowStockWarns()
        {
            var phone = WithPanadolOnOpstaan();
            phone.Do("menu action_intake");
            Assert.Contains("txt_product_pieces AutofitTextView \"-\"", phone.Do("item pager 1"));
            phone.Do("tap \"Panadol\"");
            Assert.Contains("\"Er is nog geen voorraad ingevuld.\"", phone.Do("tap \"Voorraad aanpassen\""));
            // one tablet more than ten days of intakes (today's 07:00 counted while it is still ahead)
            int stock = DateTime.Now.Hour < 7 ? 12 : 11;
            phone.Do("type etStockAmount " + stock);
            Assert.Contains("txtSectionContent TextView \"" + stock + " tabletten over\"", phone.Do("tap btnStockSave"));
            Assert.Equal(stock, Scalar<double>(phone, "select Stock from UserMedicine"));

            // today's intake taken: the stock crossed the ten days the app warns at
            phone.Do("back");
            phone.Do("item pager 0");
            string screen = phone.Do("tap cbTaken");
            Assert.Contains("== dialog AlertDialog \"Panadol raakt op\"", screen);
            Assert.Contains("TextView \"U heeft nog Panadol voor 10 dagen.\"", screen);
            Assert.Equal(stock - 1, Scalar<double>(phone, "select Stock from UserMedicine"));
            Assert.StartsWith("== ProductStockActivity \"Voorraad\"", phone.Do("tap \"Naar voorraad\""));
        }

        [Fact]
        public void TheWeekScheduleAndTheDaysSummaryShowTheIntakesTakenAndMissed()
        {
            // the summary of the day comes a quarter of an hour after the day's last moment, and stays on today
            var phone = WithPanadolOnOpstaan(minutesBeforeMidnight: 22);
            // this morning's intake stays in the history, missed (before 07:00 the moment first moves to midnight, so
            // that it is past); the moment's intake later today is taken with its card's "Ingenomen" on the feed (the
            // newest card, on top), and the card shows it
            string missed = "07:00";
            if (DateTime.Now.Hour < 7)
            {
                missed = "00:00";
                MoveOpstaan(phone, missed);
            }
            DateTime at = MoveOpstaanToSoon(phone);
            phone.Do("menu action_home");
            Assert.Matches("\"" + at.ToString("HH:mm") + "\"(.*\\n)*?\\s+btnTakenState MedicineIntakeStateButton state Taken", phone.Do("tap \"Ingenomen\""));
            string screen = phone.Do("menu action_intake");
            Assert.Matches("txtTitle TextView \"Vandaag\"(.*\\n)*?.*\"" + missed + "\"(.*\\n)*?\\s+cbTaken CheckBox \\[ \\](.*\\n)*?.*\"Panadol\"(.*\\n)*?\\s+btnTakenState MedicineIntakeStateButton state Default" +
                "(.*\\n)*?.*\"" + at.ToString("HH:mm") + "\"(.*\\n)*?\\s+cbTaken CheckBox \\[x\\](.*\\n)*?.*\"Panadol\"(.*\\n)*?\\s+btnTakenState MedicineIntakeStateButton state Taken(.*\\n)*?.*\"Morgen\"", screen);
            Assert.Equal(0, Scalar<int>(phone, string.Format(TodaysIntake, "m.Taken + m.NotTaken", missed == "07:00" ? 7 : 0, 0)));
            Assert.Equal(1, Scalar<int>(phone, string.Format(TodaysIntake, "m.Taken", at.Hour, at.Minute)));

            // the evening's summary of the day: the share of today's intakes taken
            var summary = Regex.Match(phone.Do("alarms"), "^(\\d+): .*\"title\":\"Uw dag in het kort\"", RegexOptions.Multiline);
            Assert.True(summary.Success, "no summary of the day planned");
            phone.Do("alarm " + summary.Groups[1].Value);
            Assert.Matches("\\[selmetia_messages\\] Uw dag in het kort: .*50%", phone.Do("notifications"));

            // the missed intake skipped with its card's "Overslaan"
            phone.Do("menu action_home");
            phone.Do("tap \"Overslaan\"");
            Assert.Equal(1, Scalar<int>(phone, string.Format(TodaysIntake, "m.NotTaken", missed == "07:00" ? 7 : 0, 0)));
        }

        // Moves the moment "Opstaan" in its intake details (opened from the intake overview) to a few minutes from now,
        // so that its reminder is today's; the time it now has.
        private static DateTime MoveOpstaanToSoon(PhoneSession phone)
        {
            DateTime at = DateTime.Now.AddMinutes(5);
            MoveOpstaan(phone, at.ToString("HH:mm"));
            return new DateTime(at.Year, at.Month, at.Day, at.Hour, at.Minute, 0);
        }

        private static void MoveOpstaan(PhoneSession phone, string time)
        {
            phone.Do("menu action_intake");
            Assert.Contains("\"Innamemoment\"", phone.Do("item recyclerView 1"));
            phone.Do("tap txt_Time");
            Assert.Contains("txt_Time TextView \"" + time + "\"", phone.Do("time " + time));
            phone.Do("menu menu_Save");
        }

        // A new user past getting started who added Panadol (search "par") to take on "Opstaan" every day, back on the main screen.
        private static PhoneSession WithPanadolOnOpstaan(int minutesBeforeMidnight = 7)
        {
            // a moment moved to five minutes from now stays on today: close to midnight, the test waits for the new day
            TimeSpan toMidnight = DateTime.Today.AddDays(1) - DateTime.Now;
            if (toMidnight < TimeSpan.FromMinutes(minutesBeforeMidnight))
            {
                Thread.Sleep(toMidnight + TimeSpan.FromMinutes(1));
            }
            var phone = new PhoneSession();
            phone.PassGettingStarted();
            phone.Do("tap \"Medicijn toevoegen\"");
            phone.Do("type searchInput par");
            Assert.Contains("\"Kies de juiste variant\"", phone.Do("item list 1"));
            phone.Do("item 0");
            Assert.Contains("\"Nieuwe toevoegen\"", phone.Do("tap \"Toevoegen aan mijn medicijnen\""));
            phone.Do("tap btnChangeMoments");
            Assert.Contains("CheckBox CheckBox [x]", phone.Do("tap CheckBox"));
            foreach (string step in new[] { "Stap 3", "Stap 4", "Stap 5", "Stap 6" })
            {
                phone.Do("tap \"" + step + "\"");
            }
            Assert.Contains("txtAmount TextView \"Opstaan: 1 tablet\"", phone.Do("tap \"Klaar\""));
            // back through the search to the main screen
            phone.Do("back");
            Assert.StartsWith("== SelmeTiaActivity", phone.Do("back"));
            return phone;
        }

        // The index of the moment's alarm clock at this time in the alarm manager.
        private static int AlarmAt(PhoneSession phone, DateTime at)
        {
            var match = Regex.Match(phone.Do("alarms"), "^(\\d+): " + Regex.Escape(at.ToString("yyyy-MM-dd HH:mm")) + ":00 alarm-clock .*GeneralNotificationReceiver.*\"typeString\":\"Moment\"", RegexOptions.Multiline);
            Assert.True(match.Success, "no alarm at " + at);
            return int.Parse(match.Groups[1].Value);
        }

        // The index of the intake reminder among the notifications: the one with the actions taken and snooze.
        private static int Reminder(PhoneSession phone)
        {
            var match = Regex.Match(phone.Do("notifications"), "^(\\d+): #\\d+ \\[medicine_alarms_normal\\] .* actions: Ingenomen, Later herinneren$", RegexOptions.Multiline);
            Assert.True(match.Success, "no intake reminder");
            return int.Parse(match.Groups[1].Value);
        }

        // The index of the reminder of the moment at this time, snoozed, and when it rings again.
        private static int SnoozedAlarm(PhoneSession phone, DateTime at, out DateTime ringsAt)
        {
            var match = Regex.Match(phone.Do("alarms"), "^(\\d+): (\\S+ \\S+) .*GeneralNotificationReceiver.*\"OriginalDate\":\"" + Regex.Escape(at.ToString("yyyy-MM-ddTHH:mm")), RegexOptions.Multiline);
            Assert.True(match.Success, "no snoozed reminder");
            ringsAt = DateTime.ParseExact(match.Groups[2].Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return int.Parse(match.Groups[1].Value);
        }

        private static T Scalar<T>(PhoneSession phone, string sql)
        {
            var path = Path.Combine(phone.DataFolder, "Documents", "User_offline_synched.sqlite");
            using (var db = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly))
            {
                return db.ExecuteScalar<T>(sql);
            }
        }
    }
}
