/*
 * Plain holder for one scheduled intake: a date, a named moment with hour and minute, and the
 * medicine's id, name, brand, strength, unit, color and amount, plus an added flag.
 */
using System;

namespace SelmeTia
{
    public class FutureIntakeCache
    {
        public DateTime Date;
        public string Name;
        public int Hour;
        public int Minute;
        public string MedicineID;
        public float Amount;
        public string MedicineName;
        public string MedicineBrand;
        public string MedicineStrength;
        public string UnitType;
        public string Color;
        public bool Added;

        /// <summary>
        /// Parameter order differs from field order: amount and the added flag come last, after
        /// color, so positional callers must follow this list.
        /// </summary>
        public FutureIntakeCache(DateTime date, string name, int hour, int minute, string medicineID, string medicineName, string medicineBrand, string medicineStrength, string unitType, string color, float amount, bool added)
        {
            Date = date;
            Hour = hour;
            Minute = minute;
            MedicineID = medicineID;
            Amount = amount;
            Added = added;
            Name = name;
            MedicineName = medicineName;
            MedicineBrand = medicineBrand;
            MedicineStrength = medicineStrength;
            UnitType = unitType;
            Color = color;
        }
    }
}
