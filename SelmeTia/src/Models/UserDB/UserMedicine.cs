/*
 * Defines the stored columns of a user's medicine or product, kept in the UserMedicine table and
 * serialized under that title. Several nullable properties wrap non-nullable fields, so assigning
 * null falls back to a default instead of clearing the value. ExpirationDate records in a
 * protected flag whether it was set to a different value.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title = "UserMedicine")]
    public class UserProductTable : SynchedBase<UserProduct, UserProductTable, UserProductTable.Child>
    {
        /// <summary>
        /// Defaults that StockNotificationDays and StockNotificationAmount start with and fall back
        /// to when set to null.
        /// </summary>
        public const int DefaultStockNotificationDays = 10;
        public const int DefaultStockNotificationAmount = 10;

        static UserProductTable()
        {
            TableName = "UserMedicine";
        }

        [Indexed]
        public string PKBGuid { get; set; }
        public string Color { get; set; }

        [Indexed]
        public String Ean { get; set; }


        public String Nickname { get; set; }

        // Used to store custom medicine names/strengths
        public String OwnName { get; set; }
        public String OwnStrength { get; set; }
        public String OwnBrand { get; set; }
        public String OwnForm { get; set; }
        public String OwnPackingSize { get; set; }

        public float Stock { get; set; }
        public String Note { get; set; }

        [ForeignKey(typeof(PersonalInfoPractitioner))]
        public String PractitionerId { get; set; }

        private DateTime _expirationDate;
        public DateTime ExpirationDate
        {
            get
            {
                return _expirationDate;
            }
            set
            {
                // Assigning the current value returns early, so only a real change raises the
                // flag.
                if (_expirationDate == value)
                    return;
                _expirationDate = value;
                _expirationDateChanged = true;
            }
        }

        /// <summary>
        /// Set by the ExpirationDate setter and never cleared in this class; visible to subclasses.
        /// </summary>
        protected bool _expirationDateChanged = false;

        [Obsolete("StartDate on UserProducts are obsolete, use those of the Prescriptions or the calculated one instead.")]
        public DateTime StartDate { get; set; }
        [Obsolete("EndDate on UserProducts are obsolete, use those of the Prescriptions or the calculated one instead.")]
        public DateTime EndDate { get; set; }

        public UserProductType Type { get; set; }

        [Indexed]
        public String productGuid { get; set; }

        [Indexed]
        public String articleGuid { get; set; }

        private DateTime _createdAt = DateTime.Now;
        /// <summary>
        /// The getter never returns null: a new instance starts at its creation time, and assigning
        /// null or DateTime.MinValue stores the current time instead.
        /// </summary>
        public DateTime? DateAdded { get { return _createdAt; } set { _createdAt = (value ?? DateTime.MinValue) == DateTime.MinValue ? DateTime.Now : value.Value; } }

        public String OwnUnitSingle { get; set; }
        public String OwnUnitPlural { get; set; }
        public String OwnUnitAbbreviation { get; set; }
        public Boolean OwnCountable { get; set; }
        public Boolean OwnStockable { get; set; }
        public Double OwnIncrementAmount { get; set; }
        public String OwnAction { get; set; }

        /// <summary>
        /// These nullable wrappers never return null: assigning null resets StockNotificationType
        /// to Days and the two thresholds below to their defaults of 10.
        /// </summary>
        private StockNotificationType _notificationType = Intakes.StockNotificationType.Days;
        public StockNotificationType? StockNotificationType { get { return _notificationType; } set { _notificationType = value ?? Intakes.StockNotificationType.Days; } }

        private Int32 _stockNotificationDays = UserProduct.DefaultStockNotificationDays;
        public Int32? StockNotificationDays { get { return _stockNotificationDays; } set { _stockNotificationDays = value ?? UserProduct.DefaultStockNotificationDays; } }

        private Int32 _stockNotificationAmount = UserProduct.DefaultStockNotificationAmount;
        public Int32? StockNotificationAmount { get { return _stockNotificationAmount; } set { _stockNotificationAmount = value ?? UserProduct.DefaultStockNotificationAmount; } }


        /// <summary>
        /// No child is loaded at this level, whichever Child value is passed.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
        }

        public enum Child
        {
            Practitioner,
            ProductPhotos,
            MedicineAmounts,
            Prescriptions
        }
    }
}
