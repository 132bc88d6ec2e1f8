using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.ViewModels.Schedule;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title = "HistoryDay")]
    public class IntakeHistoryDay : IntakeHistoryDayTable
    {
        private List<IntakeHistoryMoment> _intakeHistoryMoments;
        /// <summary>
        /// Kept apart from the list, so that a list set from outside, even null, is never replaced
        /// by a database load.
        /// </summary>
        private bool _didLoadIntakeHistoryMoments;

        /// <summary>
        /// Loads the moments of a saved day on first use
        /// </summary>
        [OneToMany, JsonIgnore]
        public List<IntakeHistoryMoment> IntakeHistoryMoments
        {
            get
            {
                if (!_didLoadIntakeHistoryMoments)
                    LoadIntakeHistoryMoments(false);
                return _intakeHistoryMoments;
            }
            set
            {
                _intakeHistoryMoments = value;
                _didLoadIntakeHistoryMoments = true;
            }
        }

        private IEnumerable<IntakeHistoryProduct> Medicines => IntakeHistoryMoments.SelectMany(m => m.IntakeHistoryMedicines);

        [JsonIgnore]
        public bool AllMedicineFilledIn => IntakeHistoryMoments.All(m => m.AllMedicineFilledIn);

        [JsonIgnore]
        public bool AllMedicineTaken => IntakeHistoryMoments.All(m => m.AllMedicineTaken());

        [JsonIgnore]
        public bool AnyHistory => Medicines.Any();

        [JsonIgnore]
        public int NumMedicineTaken => Medicines.Count(m => m.Taken);

        [JsonIgnore]
        public int NumMedicineNotTaken => Medicines.Count(m => m.NotTaken);

        /// <summary>
        /// Percentage (0-100) of the medicines of this day that are taken
        /// </summary>
        [JsonIgnore]
        public int PercentageMedicineTaken
        {
            get
            {
                var total = Medicines.Count();
                // 2 of 3 taken gives 67.
                return total == 0 ? 0 : (int)Math.Round(NumMedicineTaken * 100.0 / total);
            }
        }

        /// <summary>
        /// The day as a list header: "Vandaag", "Gisteren", "Morgen" or the date (with its weekday when asked), in the history
        /// followed by the percentage of its medicines taken, rounded to the given decimals
        /// </summary>
        public string DateString(bool withPercentageTaken, bool withWeekday, int decimals)
        {
            var date = withWeekday ? Date.ToReadableLongString() : Date.ToReadableString();
            // Without history there are no medicines, and the division below would be by zero.
            if (!withPercentageTaken || !AnyHistory)
                return date;
            // 2 of 3 taken with 1 decimal gives "(66.7%)".
            return $"{date} ({Math.Round(NumMedicineTaken * 100.0 / Medicines.Count(), decimals)}%)";
        }

        /// <summary>
        /// The day, a moment or a medicine at the given place of the list of this day (<see cref="IntakeHistoryDayTable.ElementCount"/>
        /// places: the day, then each moment followed by its medicines). A saved day is loaded with its medicines first when asked.
        /// </summary>
        public object GetElementAt(int index, bool loadMedicines)
        {
            if (index == 0)
                return this;
            if (loadMedicines)
                LoadIntakeHistoryMoments(true);
            // The moment at place 1 of the day's list becomes 0 here. Each moment takes 1 + its
            // medicines places. With 2 and 1 medicines: 1 is the first moment, 2-3 its medicines,
            // 4 the second moment, 5 its medicine, and past that null.
            index--;
            foreach (var moment in IntakeHistoryMoments)
            {
                if (index == 0)
                    return moment;
                if (index <= moment.IntakeHistoryMedicines.Count)
                    return moment.IntakeHistoryMedicines[index - 1];
                index -= 1 + moment.IntakeHistoryMedicines.Count;
            }
            return null;
        }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            if (child == Child.IntakeHistoryMoments)
                LoadIntakeHistoryMoments(false);
        }

        public void LoadChildren(bool recursive, bool forceReload)
        {
            // Clearing the flag makes a saved day read its moments from the database again.
            if (forceReload)
                _didLoadIntakeHistoryMoments = false;
            LoadIntakeHistoryMoments(recursive);
        }

        public void LoadIntakeHistoryMoments(bool withMedicines)
        {
            if (!_didLoadIntakeHistoryMoments)
            {
                // An unsaved day has nothing to read, so it keeps the list set in memory, or gets
                // an empty one. A saved day's moments are ordered by minutes since midnight.
                _intakeHistoryMoments = Id == null
                    ? _intakeHistoryMoments ?? new List<IntakeHistoryMoment>()
                    : IntakeHistoryMoment.Where("HistoryDayId = ?", Id).OrderBy(m => m.Hour * 60 + m.Minute).ToList();
                // Each moment gets a link back to this day.
                foreach (var moment in _intakeHistoryMoments)
                    moment.IntakeHistoryDay = this;
                _didLoadIntakeHistoryMoments = true;
            }

            // Medicines are loaded on every call that asks for them, even when the moments were
            // already loaded.
            if (withMedicines)
            {
                foreach (var moment in _intakeHistoryMoments)
                    moment.LoadIntakeHistoryMedicines();
            }
        }

        /// <summary>
        /// The saved day of the given date, or null
        /// </summary>
        public static IntakeHistoryDay GetHistoryDay(Date date)
        {
            var start = date.ToDateTime();
            // The half-open range in seconds since 1970 covers the whole day.
            return FirstOrDefault("Date >= ? and Date < ?", start.SecondsSince1970(), start.AddDays(1).SecondsSince1970());
        }

        public static IntakeHistoryDay GetHistoryDayForToday()
        {
            return GetHistoryDay(DateTime.Today);
        }

        public static bool AllMedicineOfDayFilledIn(string historyDayId)
        {
            // Counts medicines marked neither taken nor not taken. A day without medicines also
            // counts as all filled in.
            return ExecuteScalar<int>("SELECT COUNT(*) FROM HistoryMedicine m " +
                "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                "WHERE mo.HistoryDayId = ? AND m.Taken = 0 AND m.NotTaken = 0", historyDayId) == 0;
        }

        /// <summary>
        /// Percentage (0-100) of the medicines taken on the days from start up to and including end.
        /// Returns false when no medicine was planned on those days.
        /// </summary>
        public static bool PercentageMedicineOfDaysTaken(DateTime start, DateTime end, out int percentage)
        {
            var from = ((Date)start).ToDateTime().SecondsSince1970();
            // One day past end makes end itself included.
            var until = ((Date)end).ToDateTime().AddDays(1).SecondsSince1970();
            const string query = "SELECT COUNT(*) FROM HistoryMedicine m " +
                "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayId = d.ID " +
                "WHERE d.Date >= ? AND d.Date < ?";
            var total = ExecuteScalar<int>(query, from, until);
            var taken = ExecuteScalar<int>(query + " AND m.Taken = 1", from, until);

            percentage = total == 0 ? 0 : (int)Math.Round(taken * 100.0 / total);
            return total > 0;
        }
    }
}
