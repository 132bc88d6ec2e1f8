/*
 * Stores a medicine amount linked to a user product and an intake moment, together with a
 * week-repeat rule. ProductAmountTable holds the stored columns in the IntakeMedicine table.
 * ProductAmount adds the related objects, loads them on request once it has an Id, and copies
 * their ids back when saving. shouldScheduleInWeek reads the repeat rule to decide whether a given
 * week gets this amount.
 */
using System;
using System.Collections.Generic;
using SelmeTia.Database;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title = "IntakeMedicine")]
    public class ProductAmountTable : SynchedBase<ProductAmount, ProductAmountTable, ProductAmountTable.Child>
    {
        static ProductAmountTable()
        {
            TableName = "IntakeMedicine";
        }

        [Indexed] public string UserMedicineId { get; set; }

        [ForeignKey(typeof(IntakeMoment))]
        [Indexed]
        public string IntakeMomentId { get; set; }

        public float Amount { get; set; }
        public int WeekRepeatInterval { get; set; }
        public string _WeekRepeatWeeks { get; set; }
        public DateTime WeekRepeatStartMonday { get; set; }

        public enum Child
        {
            UserProduct,
            IntakeMoment
        }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }
    }

    public class ProductAmount : ProductAmountTable
    {

        #region DB Specifics

        [ManyToOne] public ILocalUserProduct Product { get; set; }
        [ManyToOne] public IntakeMoment IntakeMoment { get; set; }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.UserProduct:
                    LoadProduct(selfIsSaved);
                    break;
                case Child.IntakeMoment:
                    LoadIntakeMoment(selfIsSaved);
                    break;
            }
        }

        /// <summary>
        /// IntakeMoment is filled only when this row has an Id, nothing is loaded yet and the
        /// foreign id is set, so an already loaded object is never replaced; LoadProduct follows
        /// the same rule.
        /// </summary>
        private void LoadIntakeMoment(bool selfIsSaved)
        {
            if (selfIsSaved && IntakeMoment == null && IntakeMomentId != null)
            {
                IntakeMoment = IntakeMoment.Get(IntakeMomentId);
            }
        }

        private void LoadProduct(bool selfIsSaved)
        {
            if (selfIsSaved && Product == null && UserMedicineId != null)
            {
                Product = UserProduct.Get(UserMedicineId);
            }
        }

        #endregion

        #region Utility functions

        [Ignore]
        public List<int> WeekRepeatWeeks
        {
            get
            {
                // Null or empty text reads as no weeks, and any non-numeric entry makes int.Parse
                // throw.
                if (string.IsNullOrEmpty(_WeekRepeatWeeks))
                {
                    return new List<int>();
                }

                var data = _WeekRepeatWeeks.Split(',');
                var list = new List<int>();
                foreach (var s in data)
                {
                    list.Add(int.Parse(s));
                }

                return list;
            }
            set {
                var newList = new List<string>();
                foreach (var i in value)
                {
                    newList.Add(i.ToString());
                }

                _WeekRepeatWeeks = string.Join(",", newList);
            }
        }

        public bool shouldScheduleInWeek(DateTime dayInWeek)
        {
            // Interval 0 means every week, and it also keeps the modulo below from dividing by
            // zero.
            if (WeekRepeatInterval == 0)
            {
                return true;
            }

            // The day is moved back to its week's Monday, and whole weeks are counted from the
            // start Monday converted to local time. For example, with interval 2 and weeks [0], a
            // Monday 21 days after the start gives 3 weeks, and 3 % 2 = 1, so the result is false.
            dayInWeek = dayInWeek.AddDays(-dayInWeek.DayOfWeek.ToIntWithMondayAs0());
            var timeSpan = dayInWeek - WeekRepeatStartMonday.ToLocalTime();
            int daysWeek = timeSpan.Days / 7;

            // A negative count is raised by the smallest multiple of the interval that makes it
            // non-negative: -3 with interval 2 gets 4 added, giving 1.
            if (daysWeek < 0)
            {
                var divisor = (int) Math.Ceiling(Math.Abs((double)daysWeek) / WeekRepeatInterval) * WeekRepeatInterval;
                daysWeek += divisor;
            }

            daysWeek %= WeekRepeatInterval;
            return WeekRepeatWeeks.Contains(daysWeek);
        }

        #endregion

        /// <summary>
        /// Ids from loaded related objects are copied first so the stored columns match them, and
        /// future intake history is cleared after the row is written.
        /// </summary>
        public override string Save()
        {
                if (IntakeMoment != null)
                {
                    IntakeMomentId = IntakeMoment.Id;
                }
                if (Product != null)
                {
                    UserMedicineId = Product.Id;
                }
                var ret = base.Save();

                IntakeHistoryController.InvalidateFutureHistory();
                return ret;
        }
    }
}
