/*
 * Links one moment to one prescription and holds the dose amounts, stored as a JSON float array,
 * that cycle over the prescription's intake days. MomentDosesTable declares the stored columns and
 * the table name. MomentDoses adds lazily loaded Moment and Prescription references, the parsed
 * Amounts and the amount lookup per date. It also holds a comparer for sorting, and deletion that
 * removes a prescription left without doses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelmeTia.ViewModels.Schedule;
using SelmeTia.Models.Intakes;
using SelmeTia.Util;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace SelmeTia.Models.UserDB.Schedule
{
    /// <summary>
    /// The same title is the JSON object title and, through the static constructor, the table name.
    /// </summary>
    [JsonObject(Title = Title)]
    public class MomentDosesTable : SynchedBase<MomentDoses, MomentDosesTable, MomentDosesTable.Child>, IMomentDoses
    {
        const string Title = "MomentDoses";

        static MomentDosesTable()
        {
            TableName = Title;
        }

        public enum Child
        {
            Moment,
            Prescription
        };

        public string MomentId { get; set; }
        public string PrescriptionId { get; set; }

        /// <summary>
        /// JSON form of Amounts; the Amounts setter in MomentDoses keeps it in step.
        /// </summary>
        public string _serializedAmounts { get; set; }

        /// <summary>
        /// Loads nothing here; MomentDoses overrides it.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {

        }
    }

    public class MomentDoses : MomentDosesTable
    {
        float[] _amounts;

        public MomentDoses()
        {

        }

        public Moment Moment { get; set; }
        public Prescription Prescription { get; set; }

        public float[] Amounts
        {
            // Missing or empty JSON gives an empty array. The setter updates the cache and the
            // JSON column together, so Save needs no extra step.
            get => _amounts ?? (_amounts = _serializedAmounts.IsNullOrEmpty()
                       ? new float[0]
                       : JsonConvert.DeserializeObject<float[]>(_serializedAmounts));
            set
            {
                _amounts = value;
                _serializedAmounts = value != null ? JsonConvert.SerializeObject(value) : null;
            }
        }


        /// <summary>
        /// Orders doses by prescription, with null doses or prescriptions first. When both
        /// prescriptions end today or later, or both have ended, it sorts by product title ignoring
        /// case, with null titles first. Mixed cases go to PrescriptionComparer.
        /// </summary>
        public class MomentDosesComparer : IComparer<MomentDoses>
        {
            public int Compare(MomentDoses x, MomentDoses y)
            {
                if (HasNullValues(x, y, out var value))
                {
                    return value;
                }
                x.LoadChild(Child.Prescription);
                y.LoadChild(Child.Prescription);
                var prescriptionX = x.Prescription;
                var prescriptionY = y.Prescription;
                if (HasNullValues(prescriptionX, prescriptionY, out value))
                {
                    return value;
                }

                // Sort alphabetically if both (in)active
                if ((prescriptionX.EndDate >= Date.Today && prescriptionY.EndDate >= Date.Today)
                    || (prescriptionX.EndDate < Date.Today && prescriptionY.EndDate < Date.Today))
                {
                    if (HasNullValues(prescriptionX.UserProduct?.NicknameAdaptedTitle, prescriptionY.UserProduct?.NicknameAdaptedTitle, out value))
                    {
                        return value;
                    }
                    return string.Compare(prescriptionX.UserProduct?.NicknameAdaptedTitle, prescriptionY.UserProduct?.NicknameAdaptedTitle, StringComparison.InvariantCultureIgnoreCase);
                }
                return new PrescriptionComparer().Compare(x.Prescription, y.Prescription);
            }
        }

        /// <summary>
        /// If the prescription cannot be loaded, the dangling dose is logged, removed from its
        /// moment's list and deleted, and 0 is returned. Otherwise it returns 0 on days with no
        /// intake or when there are no amounts, and the single amount when there is one. Otherwise
        /// it returns the amount at the position of date among all intake days up to it: amounts
        /// [1, 2] on the third intake day give 3 - 1 = 2, and 2 % 2 = 0, so 1.
        /// </summary>
        public float AmountOnDay(Date date)
        {
            LoadChild(Child.Prescription);
            if (Prescription == null)
            {
                Logger.Log(new CustomException("Prescription is null", Environment.StackTrace), new Dictionary<string, string>
                {
                    { "prescriptionId", PrescriptionId },
                    { "momentDosesId", Id },
                    { "momentId", MomentId }
                });
                LoadChild(Child.Moment);
                if (Moment != null && Moment.DosesOnMoment.Contains(this))
                {
                    Moment.DosesOnMoment.Remove(this);
                }

                Delete();
                return 0f;
            }

            if (!Prescription.HasOccurrencesOnDate(date)) return 0f;
            if (Amounts.Length == 0) return 0f;
            if (Amounts.Length == 1) return Amounts[0];
            return AmountOnDay(Prescription.GetOccurrences((Date)DateTime.MinValue, date) - 1);
        }

        /// <summary>
        /// Cycles through Amounts using daySinceStart modulo the length, so with three amounts day
        /// 4 uses Amounts[1].
        /// </summary>
        public float AmountOnDay(int daySinceStart)
        {
            if (Amounts.Length == 0) return 0f;
            return Amounts[daySinceStart % Amounts.Length];
        }

        public bool HasEqualAmounts()
        {
            if (Amounts.Length == 0) return true;
            var first = Amounts[0];
            // Amounts within 0.0001 of the first count as equal, and an empty array counts as
            // equal.
            return Amounts.All(m => Math.Abs(m - first) < 0.0001);
        }

        /// <summary>
        /// Fetches Moment or Prescription by its stored id only while that reference is still null.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.Moment:
                    if (Moment == null)
                        Moment = Moment.Get(MomentId);
                    break;
                case Child.Prescription:
                    if (Prescription == null)
                        Prescription = Prescription.Get(PrescriptionId);
                    break;
            }
        }

        public override string Save()
        {
            // Raised on every save, for new rows and updates alike, before the write.
            SelmeTiaEvent.AddedMedicineToIntake();
            return base.Save();
        }

        /// <summary>
        /// Null ordering shared by the comparer. Both null gives 0, a null x sorts first (-1) and a
        /// null y last (1). When neither is null it returns false with 0, so comparing goes on.
        /// </summary>
        private static bool HasNullValues(object x, object y, out int returnValue)
        {
            if (y == null && x == null)
            {
                returnValue = 0;
                return true;
            }
            if (x == null)
            {
                returnValue = -1;
                return true;
            }
            if (y == null)
            {
                returnValue = 1;
                return true;
            }
            returnValue = 0;
            return false;
        }

        /// <summary>
        /// Detaches the dose from its moment's and its prescription's lists, deletes the
        /// prescription when no doses remain, and then deletes the dose.
        /// </summary>
        public void DeleteWithChildren()
        {
            LoadChildren();

            Moment?.DosesOnMoment?.Remove(this);
            Prescription?.LoadChild(PrescriptionTable.Child.Doses);
            Prescription?.Dosages.Remove(this);
            if (Prescription?.Dosages.Count == 0)
            {
                Prescription.LoadChild(PrescriptionTable.Child.UserProduct);
                Prescription.UserProduct?.Prescriptions.Remove(Prescription);
                Prescription.Delete();
            }
            Delete();
        }

        /// <summary>
        /// Returns false if the prescription or its user product cannot be loaded, logging the
        /// second case locally. Otherwise it is true when today lies between StartDate and EndDate,
        /// both inclusive.
        /// </summary>
        public bool IsActivePrescription()
        {
            LoadChild(Child.Prescription);
            if (Prescription == null) return false;
            Prescription.LoadChild(PrescriptionTable.Child.UserProduct);
            if (Prescription.UserProduct == null)
            {
                Logger.LogLocal(LogLevel.Error, "Unable to Load UserProduct with guid " + Prescription.UserProductId);
                return false;
            }
            return Prescription.StartDate <= Date.Today
                && Prescription.EndDate >= Date.Today;
        }
    }
}
