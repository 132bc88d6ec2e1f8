/*
 * Defines flat record classes that inherit an integer ID from Base and refer to one another
 * through id or guid fields instead of object references. Lists and settings are kept as strings
 * in underscore-prefixed properties; TimeLineEntry and DashboardCard turn some of these back into
 * lists with Newtonsoft.Json when they are read. DashboardCardButton, SelmeTiaTextStyle,
 * DashboardCardContentMedicine and DashboardCardContent do not inherit Base, and here they are
 * reached only through the JSON that DashboardCard decodes.
 */
using System;
using SQLite;
using Newtonsoft.Json;
using SelmeTia.Database.CloudSyncMigration.OldModels;
using SelmeTia.Models;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.FeelingScore;
using SelmeTia.Models.UserDB.PersonalInfo;
using System.Collections.Generic;

#region Legacy models

namespace SelmeTia.Database.CloudSyncMigration.OldModels
{
    public abstract class Base
    {
        public int ID { get; set; }
    }

    public class Intake : Base
    {
        public string Name { get; set; }
        public IconType IconType { get; set; }
        public bool NotificationsEnabled { get; set; }
        public DateTime CreatedAt { get; set; }
        public bool IsAskedForAlarms { get; set; }
        /// <summary>
        /// Nullable, so a missing count stays distinct from a stored 0.
        /// </summary>
        public int? SavedMedicineCount { get; set; }
    }

    public class IntakeMoment : Base
    {
        public int IntakeId { get; set; }
        public Day Day { get; set; }
        /// <summary>
        /// The time of day is kept as separate Hour and Minute integers next to Day. No range is
        /// enforced in this class.
        /// </summary>
        public int Hour { get; set; }
        public int Minute { get; set; }

    }

    public class ProductAmount : Base
    {
        public int ProductId { get; set; }
        public int IntakeMomentId { get; set; }
        /// <summary>
        /// A float, so fractional amounts such as 0.5 can be stored.
        /// </summary>
        public float Amount { get; set; }
        public int WeekRepeatInterval { get; set; } //e.g. every 2 weeks, every 3 weeks or... 

        /// <summary>
        /// Raw string. Nothing in this class decodes it.
        /// </summary>
        public string _WeekRepeatWeeks { get; set; }

        public DateTime WeekRepeatStartMonday { get; set; }

        public ProductAmount() { }
    }

    public class UserProduct : Base
    {
        public string PKBGuid { get; set; }
        public string Color { get; set; }
        public string Ean { get; set; }
        public string Nickname { get; set; }
        public string OwnName { get; set; }
        public string OwnStrength { get; set; }
        public string OwnBrand { get; set; }
        public string OwnForm { get; set; }
        public string OwnPackingSize { get; set; }
        /// <summary>
        /// A float, so partial stock such as 12.5 can be stored.
        /// </summary>
        public float Stock { get; set; }
        public string Note { get; set; }
        public int PractitionerId { get; set; }
        /// <summary>
        /// These dates are not nullable, so an unset one reads as DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public UserProductType Type { get; set; } //Unknown is not known when downloaded
        public string productGuid { get; set; }
        public string articleGuid { get; set; }
    }

    public class IntakeHistoryDay : Base
    {
        public DateTime Date { get; set; }
        /// <summary>
        /// A stored number, not computed from IntakeHistoryMoment rows in this class, so it changes
        /// only when written.
        /// </summary>
        public int ElementCount { get; set; }
    }

    public class IntakeHistoryMoment : Base
    {
        public int IntakeHistoryDayId { get; set; }
        public string Name { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }

        /// <summary>
        /// Nullable, so a moment can have no icon.
        /// </summary>
        public IconType? Icon { get; set; }

        /// <summary>
        /// Holds both its day link (IntakeHistoryDayId) and a link to the scheduled moment it came
        /// from.
        /// </summary>
        public int IntakeMomentId { get; set; }
        public int ElementCount { get; set; }
    }

    public class IntakeHistoryProduct : Base
    {
        public int IntakeHistoryMomentId { get; set; }
        public int ProductId { get; set; }
        public float Amount { get; set; }
        /// <summary>
        /// Taken and NotTaken are separate flags, so a row with both false is possible and is
        /// distinct from either answer.
        /// </summary>
        public bool Taken { get; set; }
        public bool NotTaken { get; set; }
        public DateTime FilledInDate { get; set; }
        public DateTime FilledInRegisterationDate { get; set; }
        /// <summary>
        /// Name, brand, color, unit and strength are copied as plain strings next to ProductId, so
        /// a history row carries its own display text.
        /// </summary>
        public string Name { get; set; }
        public string Brand { get; set; }
        public string Color { get; set; }
        public string UnitType { get; set; }
        public string Strength { get; set; }
        public bool IsOwnProduct { get; set; }
    }

    #region PersonalInfo and subclasses
    public class PersonalInfo : Base
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public Gender Gender { get; set; }
        public DateTime BirthDate { get; set; }
        public string Email { get; set; }
        public string Street { get; set; }
        /// <summary>
        /// HouseNumber, Length and Weight are nullable so that "not filled in" is not confused with
        /// 0.
        /// </summary>
        public int? HouseNumber { get; set; }
        public string HouseNumberAddition { get; set; }
        public string Zipcode { get; set; }
        public string City { get; set; }
        public string InsuranceName { get; set; }
        public string InsuranceNumber { get; set; }
        public string SentianceId { get; set; }
        public string SentianceUserToken { get; set; }
        public string BloodType { get; set; }
        public int? Length { get; set; }
        public double? Weight { get; set; }
        public bool Pregnant { get; set; }
        /// <summary>
        /// Serialized text is kept as a single string column. This class offers no accessor that
        /// decodes it.
        /// </summary>
        public string _serializedNEF_Attack_UserTypes { get; set; }
        public string Notes { get; set; }
        public string _userTags { get; set; }

        //new options of dashboard
        public string _serializedSelectedPharmacy { get; protected set; }
        /// <summary>
        /// These setters are protected, so code outside this class and its subclasses can read the
        /// strings but not assign them.
        /// </summary>
        public string _serializedPharmacyServicesEnabled { get; protected set; }
        public string _serializedConfigurationOptionsSettings { get; protected set; }

        public string _serializedPharmacyServicesNotSeenYet { get; protected set; }
        public string _serializedPharmacySelectedDates { get; protected set; }

        public string _serializedGeneratedNotifications { get; set; }
        public string _serializedAllGeneratedNotifications { get; set; }

    }

    public class PersonalInfoPractitioner : Base
    {
        /// <summary>
        /// Each of the four following classes is a child row that points to its parent through
        /// PersonalInfoId, so one parent can have many practitioners, contacts, allergies or
        /// illnesses.
        /// </summary>
        public int PersonalInfoId { get; set; }
        public string Name { get; set; }
        public string Specialism { get; set; }
        public string Organisation { get; set; }
    }

    public class PersonalInfoEmergencyContact : Base
    {
        public int PersonalInfoId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class PersonalInfoAllergy : Base
    {
        public int PersonalInfoId { get; set; }
        public string Description { get; set; }
    }

    public class PersonalInfoIllness : Base
    {
        public int PersonalInfoId { get; set; }
        public string Description { get; set; }
    }

    public class PersonalInfoLabResult : Base
    {
        public int PersonalInfoId { get; set; }

        public ResultType ResultType { get; set; }
        // if the resulttype is 'other', custom data is saved here:
        public string CustomName { get; set; }
        /// <summary>
        /// Filled only for the custom result type, per the note above. Other rows may leave both
        /// fields null.
        /// </summary>
        public string CustomUnit { get; set; }

        // additional data
        public string _results { get; set; }
    }
    #endregion

    public class TimeLineEntry : Base
    {
        public TimeLineEntryType Type { get; set; }
        public DateTime DateTime { get; set; }
        public int Feeling { get; set; }
        public string _tags { get; set; }

        // store SelmeTiaTimeline data
        public string typeData { get; set; }
        public string PKBGuid { get; set; }

        /// <summary>
        /// Kept beside Type, so a row carries both enum values.
        /// </summary>
        public LegacyTimeLineEntryType LegacyType { get; set; }

        public string _serializedMediaIds { get; set; }

        /// <summary>
        /// The SQLite Ignore attribute keeps this out of the table, and the string below is what
        /// gets stored.
        /// </summary>
        [Ignore]
        public List<int> MediaIDs
        {
            get
            {
                // Each read deserializes a fresh list. Changing the returned list changes nothing
                // stored; the list must be assigned back through the setter. A null string yields
                // an empty list.
                if (_serializedMediaIds != null)
                    return JsonConvert.DeserializeObject<List<int>>(_serializedMediaIds);
                else
                    return new List<int>();
            }
            set
            {
                // Writes the JSON form, e.g. a list of 3 and 7 becomes "[3,7]".
                _serializedMediaIds = JsonConvert.SerializeObject(value);
            }
        }
    }

    public class TimeLineEntryMedia : Base
    {
        /// <summary>
        /// Child row of TimeLineEntry, so one entry can own several media rows.
        /// </summary>
        public int TimeLineEntryId { get; set; }
        public TimeLineEntryMediaType TimeLineEntryMediaType { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
    }

    public class TimeLineEntryNEF_Attack : Base
    {
        /// <summary>
        /// Extra data for one timeline entry, joined through TimeLineEntryId.
        /// </summary>
        public int TimeLineEntryId { get; set; }
        public NEF_Attack_MainType NEF_Attack_MainType { get; set; }
        public NEF_Attack_PartialType NEF_Attack_PartialType { get; set; }
        public NEF_Attack_GeneralType NEF_Attack_GeneralType { get; set; }
        public string NEF_Attack_CustomType { get; set; }
        public int NEF_Attack_Intensity { get; set; }
        public int NEF_Attack_TimeMinutes { get; set; }
        public bool NEF_Attack_Aborted { get; set; }
        public bool NEF_Attack_FeltIt { get; set; }
        public int NEF_Attack_DurationSeconds { get; set; }
        public string NEF_Attack_RecoveryPeriod { get; set; }
        public string NEF_Attack_Note { get; set; }
    }

    public class NEF_AttackMedicineIntake : Base
    {
        public DateTime Date { get; set; }
        /// <summary>
        /// Holds only a date and an id, with no link to a timeline entry.
        /// </summary>
        public int MedicineId { get; set; }
    }

    public class DashboardCardButton
    {
        /// <summary>
        /// Element of the JSON held in DashboardCard._serializedButtons. It has no ID, because it
        /// is not stored as its own row.
        /// </summary>
        public string Title { get; set; }
        public string ClickURI { get; set; }
    }

    public class SelmeTiaTextStyle
    {
        /// <summary>
        /// Newtonsoft.Json writes enums as numbers by default. Reordering the members of these
        /// enums would change how stored text styles read back.
        /// </summary>
        public enum StyleType { Body, Title3, Footer }
        public StyleType Type { get; set; }

        public enum TextAlignment { Left, Right, Center }
        public TextAlignment Alignment { get; set; }

        public enum FontWeight { Regular, Medium, Bold, Light }
        public FontWeight Weight { get; set; }

        public enum TextColor { DarkGray, Black, SelmeTiaTeal, Gray }
        public TextColor Color { get; set; }
    }

    public class DashboardCardContentMedicine
    {
        /// <summary>
        /// Carries an id plus display text, so a card can show the medicine without loading its
        /// row.
        /// </summary>
        public int IntakeHistoryProductId { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Color { get; set; }
    }

    public class DashboardCardContent
    {
        public DashboardCardContentType ContentType { get; set; }
        public string Text { get; set; }
        public string Image { get; set; }
        public DashboardCardContentMedicine Medicine { get; set; }
        public bool Hidden { get; set; }

        /// <summary>
        /// Maps this property to the JSON key "TextStyle" in place of its own name.
        /// </summary>
        [JsonProperty(PropertyName = "TextStyle")]
        public SelmeTiaTextStyle _textStyle { get; set; }
    }

    public class DashboardCard : Base
    {
        /// <summary>
        /// A long, so positions are not limited to the int range.
        /// </summary>
        public long Position { get; set; }  //The Position within the Array _cardOrder.
        public string Title { get; set; }
        public string Origin { get; set; }
        public string Icon { get; set; }
        public bool Seen { get; set; }
        public DashboardCardType CardType { get; set; }

        /// <summary>
        /// Protected setters: only this class or subclasses can replace the stored JSON.
        /// </summary>
        public string _serializedButtons { get; protected set; }  //These are saved in the database
        public string _serializedContent { get; protected set; }  //These are saved in the database

        /// <summary>
        /// Nullable, so a card may have no show time.
        /// </summary>
        public DateTime? ShowAt { get; set; }
        public DateTime Timestamp { get; set; }
        public int? ObjectId { get; set; }
        public string ObjectGuid { get; set; }
        public DateTime RelevantUntil { get; set; }
        public bool ButtonsHidden { get; set; }

        List<DashboardCardButton> _buttons;
        public List<DashboardCardButton> Buttons
        {
            get
            {
                if (_buttons == null)
                {
                    // Decoded once on first read and then cached. Edits to the returned list are
                    // not written back to _serializedButtons, and a later change to the string is
                    // not seen.
                    _buttons = (_serializedButtons == null) ? (new List<DashboardCardButton>()) : JsonConvert.DeserializeObject<List<DashboardCardButton>>(_serializedButtons);
                }

                return _buttons;
            }
        }

        List<DashboardCardContent> _content;
        public List<DashboardCardContent> Content
        {
            get
            {
                if (_content == null)
                {
                    // Same lazy decode as Buttons. A null string gives an empty list, not null.
                    _content = (_serializedContent == null) ? (new List<DashboardCardContent>()) : JsonConvert.DeserializeObject<List<DashboardCardContent>>(_serializedContent);
                }

                return _content;
            }
        }
    }

    public class FeelingScoreNotificationOptions : Base
    {
        //This class is a many-to-many link between _settings and FeelingScoreType to enable multiple entries in the dashboard. 
        public FeelingScoreNotificationOption Value { get; set; }
        
        public FeelingScoreNotificationOptionTiming Timing { get; set; }
        /// <summary>
        /// Day comes with both the option and its timing, so each row holds one full notification
        /// choice.
        /// </summary>
        public Day Day { get; set; }
    }

    public class KeyValueStore : Base
    {
        /// <summary>
        /// This class declares no uniqueness on Key, so duplicates are possible at this level.
        /// </summary>
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class OrderHistoryItem : Base
    {
        public string Guid { get; set; }
        public DateTime Date { get; set; }
        public string Comment { get; set; }
        public string UserinfoName { get; set; }
        public string UserinfoEmail { get; set; }
        /// <summary>
        /// The birthdate is a string here, not a DateTime, so no date parsing happens on load.
        /// </summary>
        public string UserinfoBirthdate { get; set; }
        public string UserinfoPatientNumber { get; set; }
        public string _serializedPossibleStatuses { get; set; }
        public string PatientNumber { get; set; }
        public string Email { get; set; }
        public bool SendCopy { get; set; }
        public string StreetName { get; set; }
        public int? HouseNumber { get; set; }
        public string HouseNumberAddition { get; set; }
        public string ZipCode { get; set; }
        public string CityName { get; set; }
        public string Gender { get; set; }
        public string Photo { get; set; }
        /// <summary>
        /// The photo can be held both as Photo and as a Base64 string, in separate columns.
        /// </summary>
        public string PhotoBase64 { get; set; }
        public string PharmacyGuid { get; set; }
        public string PharmacyName { get; set; }
        public OrderType TypeOfOrder { get; set; }
    }

    public class OrderProduct : Base
    {
        public int UserProductGuid { get; set; }
        public string Name { get; set; }
        public string Brand { get; set; }
        public string Strength { get; set; }
        public string Color { get; set; }
        public string Form { get; set; }
        public ProductUnitType UnitType { get; set; }
        public string productGuid { get; set; }
        public string articleGuid { get; set; }
        /// <summary>
        /// Points to the order history row through HistoryId, like OrderStatus below, so one order
        /// can own many products and statuses.
        /// </summary>
        public int HistoryId { get; set; }
    }

    public class OrderStatus : Base
    {
        public string Guid { get; set; }
        public string StatusId { get; set; }
        public string Status { get; set; }
        public string State { get; set; }
        public DateTime Date { get; set; }
        public int HistoryId { get; set; }
    }

    public class Defaults : Base
    {
        //These are serialized as string so they can be returned TimeSpans
        public string _serializedEvents { get; set; }
        /// <summary>
        /// Both event sets are JSON strings. This class does not decode them.
        /// </summary>
        public string _serializedDateEvents { get; set; }

        public string LastNotificationGuid { get; set; }

        //Now available on cloud:
        public string _serializedViewedInfoBubbleTypes { get; set; }
        public string _serializedRateCardLastShownVersion { get; set; }
        public int AcceptedPrivacyVersion { get; set; }
        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime HistoryUpdatedToDate { get; set; }
        public double AppInUseSeconds { get; set; }
    }

    public class ContentModule : Base
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public bool OnByDefault { get; set; }
        public string DescriptionGeneral { get; set; }
        /// <summary>
        /// Separate description strings are kept per platform.
        /// </summary>
        public string DescriptionAndroid { get; set; }
        public string DescriptionIOS { get; set; }
        public string Acknowledgement { get; set; }
        public string PrivacyStatement { get; set; }
        public string PrivacyAnchor { get; set; }
        public string NEF_Attack_MedicineID { get; set; }

        public bool IsOn { get; set; }
        public bool ShareCmlResearchData { get; set; }
        public bool IsAlarmOn { get; set; }
        public bool IsAlarmSoundOn { get; set; }
        public bool UseSmartAlarms { get; set; }
        /// <summary>
        /// Links and activation guids are kept as serialized strings. Nothing here decodes them.
        /// </summary>
        public string _serializedLinks { get; set; }
        public string _serializedActivationGuids { get; set; }
        public string LogoUrl { get; set; }
        public string AlarmText { get; set; }
        public string AlarmVolume { get; set; }
        public string LogoFileName { get; set; }
    }

    public class FeelingScoreType : Base
    {
        public string Name { get; set; }
        /// <summary>
        /// A double, so an order value can fall between integers, e.g. 1.5 sorts between 1 and 2.
        /// </summary>
        public double OrderInTable { get; set; }
    }

    public class FeelingScoreEntry : Base
    {
        public int TypeId { get; set; }
        /// <summary>
        /// The JSON names differ from the property names: Amount is read and written as "score",
        /// and Date as "date".
        /// </summary>
        [JsonProperty(PropertyName = "score")]
        public int Amount { get; set; }
        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }
        public string PKBGuid { get; set; }
    }

}

#endregion //Legacy models
