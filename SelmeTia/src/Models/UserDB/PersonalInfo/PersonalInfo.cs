/*
 * Holds the app's single stored personal-info record. Its child lists (practitioners, allergies,
 * illnesses, emergency contacts, lab results) are filled through LoadChild. Many properties are
 * views over JSON strings, kept either in backing fields or in KeyValueStore. Most getters
 * deserialize a new object on each call, so a caller must assign the changed collection back for
 * the change to be kept. SelectedPharmacy and AllGeneratedNotifications instead cache their
 * object, and SerializeIfNeeded writes those caches back at save time. Every save path runs
 * SaveActions before the base save, and Instance keeps exactly one row in the table.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.Models.Helpers;

namespace SelmeTia.Models.UserDB.PersonalInfo
{
    public class PersonalInfo : PersonalInfoTable
    {
        #region Serialized Values
        /// <summary>
        /// Cache for SelectedPharmacy. Null means the value has not been read yet or was cleared,
        /// so the getter retries deserialization from _serializedSelectedPharmacy.
        /// </summary>
        private Pharmacy _selectedPharmacy;
        /// <summary>
        /// Cache for AllGeneratedNotifications. It is dropped after a set or a save, so the next
        /// get reloads from KeyValueStore.
        /// </summary>
        private Dictionary<DateTime, List<SelmeTia.Models.Helpers.Notification>> _allGeneratedNotifications;
        #endregion

        /// <summary>
        /// Starts every child list empty, so callers can add items before any LoadChild call.
        /// </summary>
        public PersonalInfo() : base()
        {
            Practitioners = new List<PersonalInfoPractitioner>();
            Allergies = new List<PersonalInfoAllergy>();
            Illnesses = new List<PersonalInfoIllness>();
            EmergencyContacts = new List<PersonalInfoEmergencyContact>();
            LabResults = new List<PersonalInfoLabResult>();
        }


        /// <summary>
        /// Fills only the serialized backing strings. Unlike the parameterless constructor, this
        /// one leaves every child list null.
        /// </summary>
        public PersonalInfo(string _serializedSelectedPharmacy,
            string _serializedPharmacyServicesEnabled, string _serializedConfigurationOptionsSettings,
            string _serializedPharmacyServicesNotSeenYet, string _serializedPharmacySelectedDates)
        {
            this._serializedSelectedPharmacy = _serializedSelectedPharmacy;
            this._serializedPharmacyServicesEnabled = _serializedPharmacyServicesEnabled;
            this._serializedConfigurationOptionsSettings = _serializedConfigurationOptionsSettings;
            this._serializedPharmacyServicesNotSeenYet = _serializedPharmacyServicesNotSeenYet;
            this._serializedPharmacySelectedDates = _serializedPharmacySelectedDates;
        }

        /// <summary>
        /// Replaces the chosen list with whatever that type's parameterless GetAll returns. Unknown
        /// Child values leave the object untouched, and selfIsSaved plays no part.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.Allergies:
                    Allergies = PersonalInfoAllergy.GetAll();
                    break;
                case Child.EmergencyContacts:
                    EmergencyContacts = PersonalInfoEmergencyContact.GetAll();
                    break;
                case Child.Illnesses:
                    Illnesses = PersonalInfoIllness.GetAll();
                    break;
                case Child.LabResults:
                    LabResults = PersonalInfoLabResult.GetAll();
                    break;
                case Child.Practitioners:
                    Practitioners = PersonalInfoPractitioner.GetAll();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Puts one space after a non-empty first or middle name and appends null parts as empty.
        /// For example, "Ana", null, "Ruiz" gives "Ana Ruiz"; all-null parts give "" rather than
        /// null.
        /// </summary>
        public string FullName
        {
            get
            {
                var ret = FirstName;
                if (FirstName != null && FirstName.Length > 0)
                {
                    ret += " ";
                }
                ret += MiddleName;
                if (MiddleName != null && MiddleName.Length > 0)
                {
                    ret += " ";
                }
                ret += LastName;
                return ret;
            }
        }

        [OneToMany]
        public List<PersonalInfoPractitioner> Practitioners { get; set; }

        [OneToMany]
        public List<PersonalInfoAllergy> Allergies { get; set; }

        [OneToMany]
        public List<PersonalInfoIllness> Illnesses { get; set; }

        /// <summary>
        /// When the backing string is null, the getter first stores "[]" through the setter and so
        /// returns an empty list. Each get returns a new list, so edits must be assigned back.
        /// </summary>
        [Ignore]
        public List<string> NEF_Attack_UserTypes
        {
            get
            {
                if (this._serializedNEF_Attack_UserTypes == null)
                {
                    this.NEF_Attack_UserTypes = new List<string>();
                }

                return JsonConvert.DeserializeObject<List<string>>(this._serializedNEF_Attack_UserTypes);
            }

            set { this._serializedNEF_Attack_UserTypes = JsonConvert.SerializeObject(value); }
        }

        [OneToMany]
        public List<PersonalInfoEmergencyContact> EmergencyContacts { get; set; }

        /// <summary>
        /// Same pattern as NEF_Attack_UserTypes, backed by _userTags. A null string is replaced by
        /// "[]", and changes to the returned list are lost unless the list is reassigned.
        /// </summary>
        [Ignore]
        public List<string> UserTags
        {
            get
            {
                if (this._userTags == null)
                {
                    this.UserTags = new List<string>();
                }

                return JsonConvert.DeserializeObject<List<string>>(this._userTags);
            }

            set { this._userTags = JsonConvert.SerializeObject(value); }
        }

        [OneToMany]
        public List<PersonalInfoLabResult> LabResults { get; set; }

        [Ignore]
        public Pharmacy SelectedPharmacy
        {
            // A null or empty string returns null without caching. A parse failure is swallowed
            // and leaves the cache null, so every later get tries to deserialize again.
            get
            {
                if (this._selectedPharmacy == null)
                {
                    if (string.IsNullOrEmpty(this._serializedSelectedPharmacy))
                    {
                        return null;
                    }

                    try
                    {
                        this._selectedPharmacy = JsonConvert.DeserializeObject<Pharmacy>(this._serializedSelectedPharmacy);
                    }
                    catch (Exception ex)
                    {
                        this._selectedPharmacy = null;
                    }
                }

                return this._selectedPharmacy;
            }

            // Raises the change flags before the new value is stored, because the comparison must
            // read the old pharmacy through the getter. Assigning null clears the stored JSON
            // first, but the flags still compare against any pharmacy that is already cached.
            set
            {
                if (value == null)
                {
                    this._serializedSelectedPharmacy = null;
                }

                // Comparison is by Guid only. For example, null→A sets both flags, A→B sets only
                // NewPharmacySet, and A→A with a different object sets neither.
                if (this.SelectedPharmacy?.Guid != value?.Guid)
                {
                    if (this.SelectedPharmacy == null)
                    {
                        this.FirstPharmacySet = true;
                    }
                    
                    this.NewPharmacySet = true;
                }
                
                this._selectedPharmacy = value;
            }
        }

        /// <summary>
        /// Set by the SelectedPharmacy setter. SaveActions reads it and resets it, but only once a
        /// non-null pharmacy is present.
        /// </summary>
        [JsonIgnore]
        private bool NewPharmacySet;

        /// <summary>
        /// Marks that the pharmacy changed from none to one. SaveActions uses it to choose the
        /// "pharmacy_added" key and to fire DidSetFirstPharmacy.
        /// </summary>
        private bool FirstPharmacySet;

        [JsonIgnore]
        private DateTime LastLoggedDate = DateTime.MinValue;

        [Ignore]
        public Dictionary<string, Dictionary<string, bool>> PharmacyServicesEnabled
        {
            get
            {
                if (string.IsNullOrEmpty(this._serializedPharmacyServicesEnabled))
                {
                    return new Dictionary<string, Dictionary<string, bool>>();
                }

                return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, bool>>>(this._serializedPharmacyServicesEnabled);
            }

            set
            {
                if (value == null)
                {
                    this._serializedPharmacyServicesEnabled = null;
                    return;
                }

                this._serializedPharmacyServicesEnabled = JsonConvert.SerializeObject(value);
            }
        }
        
        [Ignore]
        public Dictionary<string, Dictionary<string, string>> ConfigurationOptionsSettings
        {
            get
            {
                if (string.IsNullOrEmpty(this._serializedConfigurationOptionsSettings))
                {
                    return new Dictionary<string, Dictionary<string, string>>();
                }

                return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(this._serializedConfigurationOptionsSettings);
            }

            set
            {
                if (value == null)
                {
                    this._serializedConfigurationOptionsSettings = null;
                    return;
                }

                this._serializedConfigurationOptionsSettings = JsonConvert.SerializeObject(value);
            }
        }

        [Ignore]
        public Dictionary<string, List<string>> PharmacyServicesNotSeenYet
        {
            get
            {
                if (string.IsNullOrEmpty(this._serializedPharmacyServicesNotSeenYet))
                {
                    return new Dictionary<string, List<string>>();
                }

                return JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(this._serializedPharmacyServicesNotSeenYet);
            }

            set
            {
                if (value == null)
                {
                    this._serializedPharmacyServicesNotSeenYet = null;
                    return;
                }

                this._serializedPharmacyServicesNotSeenYet = JsonConvert.SerializeObject(value);
            }
        }

        [Ignore]
        public Dictionary<string, DateTime> PharmacySelectedDates
        {
            get
            {
                if (string.IsNullOrEmpty(this._serializedPharmacySelectedDates))
                {
                    return new Dictionary<string, DateTime>();
                }

                return JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(this._serializedPharmacySelectedDates);
            }

            set
            {
                if (value == null)
                {
                    this._serializedPharmacySelectedDates = null;
                    return;
                }

                this._serializedPharmacySelectedDates = JsonConvert.SerializeObject(value);
            }
        }

        [Ignore]
        public List<Notification> GeneratedNotifications
        {
            get
            {
                var serializedGeneratedNotifications = KeyValueStore.SerializedGeneratedNotifications;
                if (string.IsNullOrEmpty(serializedGeneratedNotifications))
                {
                    this.GeneratedNotifications = new List<Notification>();
                    serializedGeneratedNotifications = KeyValueStore.SerializedGeneratedNotifications;
                }

                return JsonConvert.DeserializeObject<List<Notification>>(serializedGeneratedNotifications);
            }
            set
            {
                KeyValueStore.SerializedGeneratedNotifications = JsonConvert.SerializeObject(value);
                // Records the update time as an ISO 8601 round-trip string wrapped in single
                // quotes.
                KeyValueStore.SerializedGeneratedNotificationsUpdated = "'" + DateTime.Now.ToString("o") + "'";
            }
        }
        [Ignore]
        public Dictionary<DateTime, List<Notification>> AllGeneratedNotifications
        {
            get
            {
                if (this._allGeneratedNotifications == null)
                {

                    var serializedAllGeneratedNotifications = KeyValueStore.SerializedAllGeneratedNotifications;
                    if (string.IsNullOrEmpty(serializedAllGeneratedNotifications))
                    {
                        this._allGeneratedNotifications = new Dictionary<DateTime, List<Notification>>();
                    }
                    else
                    {
                        this._allGeneratedNotifications = JsonConvert.DeserializeObject<Dictionary<DateTime, List<Notification>>>(serializedAllGeneratedNotifications);
                    }
                   
                }

                return this._allGeneratedNotifications;
            }
            set
            {
                KeyValueStore.SerializedAllGeneratedNotifications = JsonConvert.SerializeObject(value);
                this._allGeneratedNotifications = null;
            }
        }

        /// <summary>
        /// Singleton backing field, filled lazily by Instance and reset by Clear.
        /// </summary>
        private static PersonalInfo _instance;

        /// <summary>
        /// Keeps the first row GetAll returns and deletes every other row, starting from the end.
        /// If no row exists, it creates and saves one with preventLog true; otherwise it loads all
        /// children.
        /// </summary>
        public static PersonalInfo Instance
        {
            get
            {
                if (_instance == null)
                {
                    var allPersonalInfos = PersonalInfo.GetAll();
                    while (allPersonalInfos.Count > 1)
                    {
                        var deleteMe = allPersonalInfos[allPersonalInfos.Count - 1];
                        allPersonalInfos.RemoveAt(allPersonalInfos.Count - 1);
                        deleteMe.Delete();
                    }

                    _instance = allPersonalInfos.FirstOrDefault();
                    if (_instance == null)
                    {
                        _instance = new PersonalInfo();
                        _instance.Save(true);
                    }
                    else
                    {
                        _instance.LoadChildren();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Forgets the cached object only; the stored row remains. The next Instance call reloads
        /// it from the database.
        /// </summary>
        public static void Clear()
        {
            _instance = null;
        }

        /// <summary>
        /// Routes the base override through Save(false), so SaveActions runs.
        /// </summary>
        public override string Save()
        {
            return this.Save(false);
        }

        /// <summary>
        /// Writes the cached objects back into their JSON stores so the save sees current data. The
        /// pharmacy goes into the row's backing field, and the notifications go to KeyValueStore.
        /// </summary>
        private void SerializeIfNeeded()
        {
            if (this._selectedPharmacy != null)
            {
                this._serializedSelectedPharmacy = JsonConvert.SerializeObject(this._selectedPharmacy);
            }
            
            if (this._allGeneratedNotifications != null)
            {
                var timer = Stopwatch.StartNew();
                // create a copy so we aren't trying to serialize a collection being modified
                var tmpGeneratedNotification = new Dictionary<DateTime, List<Notification>>(this._allGeneratedNotifications);
                timer.Restart();
                
                // Serializes on a pool thread but blocks with Wait, so the store is updated before
                // the save continues. A failure surfaces here as an AggregateException.
                Task.Run(() =>
                {
                    var serialized = JsonConvert.SerializeObject(tmpGeneratedNotification);

                    SelmeTia.Models.UserDB.KeyValueStore.SerializedAllGeneratedNotifications = serialized;

                    return serialized;
                }).Wait();
                timer.Restart();
                
                // Drops the cache so the next get reloads the just-written JSON.
                this._allGeneratedNotifications = null;
            }
            
            
        }

        /// <summary>
        /// Runs on every save path. Pharmacy analytics fire only when a new non-null pharmacy was
        /// set; if the pharmacy was cleared, the flags stay raised.
        /// </summary>
        private void SaveActions(bool preventLog)
        {
            SerializeIfNeeded();
            
            if (this.NewPharmacySet && this.SelectedPharmacy != null)
            {
                string key = "pharmacy_changed";
                if (this.FirstPharmacySet)
                {
                    key = "pharmacy_added";
                    // When the current managed thread ID is 1, the event runs on a new thread and
                    // this save does not wait for it. On any other thread it runs before the
                    // analytics call.
                    if (Thread.CurrentThread.ManagedThreadId == 1)
                    {
                        var t = new Thread(SelmeTiaEvent.DidSetFirstPharmacy);
                        t.Start();
                    }
                    else
                    {
                        SelmeTiaEvent.DidSetFirstPharmacy();
                    }
                }
                var analyticsDict = new Dictionary<string, string>
                {
                    {"pharmacy_name", this.SelectedPharmacy.Name}
                };

                // If LogEvent is null, no event is logged, but the flags below are still reset.
                AnalyticsLoggerDelegate.LogEvent?.Invoke(key, null, analyticsDict);
                this.NewPharmacySet = false;
                this.FirstPharmacySet = false;
            }
        }

        /// <summary>
        /// Hides the base Save(bool). It runs SaveActions and then the parameterless base save.
        /// </summary>
        public new string Save(bool preventLog)
        {
            this.SaveActions(preventLog);
            return base.Save();
        }

        /// <summary>
        /// SaveActions runs synchronously, including the blocking notification serialization,
        /// before the base save is awaited.
        /// </summary>
        public override async Task<string> SaveAsync()
        {
            this.SaveActions(false);
            return await base.SaveAsync();
        }

        /// <summary>
        /// Performs the same steps as SaveAsync(), passing false to SaveActions.
        /// </summary>
        public async Task<string> SaveAsync(bool preventLog)
        {
            this.SaveActions(false);
            return await base.SaveAsync();
        }

        /// <summary>
        /// Hides the base lookup and returns the singleton, with the cleanup and creation that
        /// Instance performs.
        /// </summary>
        public new static PersonalInfo GetObject()
        {
            return PersonalInfo.Instance;
        }
    }
}
