/*
 * Models a scheduled intake moment, that is a day, hour and minute belonging to an Intake,
 * together with per-product amounts and the history moments tied to it. Each child list is loaded
 * lazily and queried at most once per instance, guarded by flags. Saving and deleting both
 * invalidate future history through IntakeHistoryController, and deleting removes the amounts
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Controllers;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB
{
    public class IntakeMoment : IntakeMomentTable
    {
        /// <summary>
        /// These flags make each list load only once. Later loads keep the in-memory list even if
        /// the database has changed.
        /// </summary>
        private bool DidLoadMedicineAmounts;
        private bool DidLoadIntakeHistoryMoments;

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ProductAmount> MedicineAmounts { get; set; }

        [Ignore]
        public List<IntakeHistoryMoment> IntakeHistoryMoments { get; set; }

        [ManyToOne]
        public Intake Intake { get; set; }

        public IntakeMoment()
        {
            MedicineAmounts = new List<ProductAmount>();
            IntakeHistoryMoments = new List<IntakeHistoryMoment>();
        }

        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.MedicineAmounts:
                    LoadMedicineAmounts(selfIsSaved);
                    break;
                case Child.IntakeHistoryMoments:
                    LoadIntakeHistoryMoments(selfIsSaved);
                    break;
                case Child.Intake:
                    LoadIntake(selfIsSaved);
                    break;
            }
        }

        void LoadIntake(bool selfIsSaved)
        {
            if (selfIsSaved && Intake == null && IntakeId != null)
                Intake = SynchedBase<Intake, IntakeTable, IntakeTable.Child>.Get(IntakeId);
        }

        void LoadMedicineAmounts(bool selfIsSaved)
        {
            if (selfIsSaved && !DidLoadMedicineAmounts)
            {
                // Queries by this moment's Id and sets each amount's back-reference to this
                // instance.
                MedicineAmounts = ProductAmount.Where("IntakeMomentId = ?", new object[] { Id }).ToList();
                foreach (var amount in MedicineAmounts)
                    amount.IntakeMoment = this;

                DidLoadMedicineAmounts = true;
            }
        }

        void LoadIntakeHistoryMoments(bool selfIsSaved)
        {
            if (selfIsSaved && !DidLoadIntakeHistoryMoments)
            {
                IntakeHistoryMoments = IntakeHistoryMoment.Where("IntakeMomentId = ?", new object[] { Id }).ToList();
                foreach (var historyMoment in IntakeHistoryMoments)
                    historyMoment.IntakeMoment = this;

                DidLoadIntakeHistoryMoments = true;
            }
        }

        public bool IsOnDayOfWeek(DayOfWeek dayOfWeek)
        {
            // Compares the integer value of the stored Day with the index that ToIntWithMondayAs0
            // gives for dayOfWeek.
            return (int)Day == dayOfWeek.ToIntWithMondayAs0();
        }

        /// <summary>
        /// Returns the largest WeekRepeatInterval among the amounts, never below 1. Example:
        /// intervals 1, 2 and 4 give 4; no amounts give 1.
        /// </summary>
        public int MaxNrOfWeeks()
        {
            int max = 1;
            LoadChild(Child.MedicineAmounts);
            foreach (var amounts in MedicineAmounts)
            {
                if (amounts.WeekRepeatInterval > max)
                    max = amounts.WeekRepeatInterval;
            }

            return max;
        }

        /// <summary>
        /// Amounts are deleted one by one before the moment itself, and future history is
        /// invalidated before the base delete.
        /// </summary>
        public override void Delete()
        {
            LoadChild(Child.MedicineAmounts);
            foreach (var amount in MedicineAmounts)
                amount.Delete();
            IntakeHistoryController.InvalidateFutureHistory();
            base.Delete();
        }



        /// <summary>
        /// Copies the parent's Id into IntakeId first. For an existing row the children are loaded
        /// before base.Save; a new row has no Id to query them by.
        /// </summary>
        public override string Save()
        {
            if (Intake != null)
                IntakeId = Intake.Id;
            if (Id != null)
            {
                LoadChildren();
            }
            var id = base.Save();
            IntakeHistoryController.InvalidateFutureHistory();
            return id;
        }
    }
}
