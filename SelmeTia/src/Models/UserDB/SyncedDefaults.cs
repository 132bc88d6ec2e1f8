/*
 * Holds two singleton settings rows: SyncedDefaults, a SynchedBase row, and LocalDefaults, stored
 * in the Defaults table. Several LocalDefaults properties (rate-card version, viewed info bubbles,
 * events and date events) keep their JSON in SyncedDefaults string columns. Reading or writing
 * those needs SyncedDefaults.Instance, which stays null until the database state is pulled or
 * empty. Events and DateEvents are deserialized once and cached. LocalDefaults.Save without
 * localOnly writes the loaded caches back into SyncedDefaults and saves that row before saving its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLiteNetExtensions.Attributes;
using SQLite;

namespace SelmeTia.Models.UserDB
{
    public class SyncedDefaults : SynchedBase<SyncedDefaults, SyncedDefaults, SyncedDefaults.Child>, ISyncedDefaults
    {
        private static SyncedDefaults _instance;
        public enum Child { }
        protected override void LoadChild(Child child, bool selfIsSaved)
        {

        }

        [JsonIgnore]
        public static SyncedDefaults Instance
        {
            get
            {
                if (_instance == null)
                {
                    // In any other state the getter returns null without caching, so a later call
                    // tries again.
                    if (!(SelmeTia.Database.DatabaseManager.State is State.Database.DataPulledState)
                        && !(SelmeTia.Database.DatabaseManager.State is State.Database.EmptyDatabaseState))
                        return null;
                    // Keeps only the first row: extra rows are taken off the end of the list and
                    // deleted from the database. A fresh row is created and saved when none
                    // exists.
                    List<SyncedDefaults> instances = GetAll();
                    while (instances.Count > 1)
                    {
                        var last = instances[instances.Count - 1];
                        instances.RemoveAt(instances.Count - 1);
                        last.Delete();
                    }
                    _instance = instances.FirstOrDefault();
                    if (_instance == null)
                    {
                        _instance = new SyncedDefaults();
                        _instance.Save();
                    }
                }
                return _instance;
            }
        }

        public static void Clear()
        {
            _instance = null;
        }
        public string _serializedEvents { get; set; }
        public string _serializedDateEvents { get; set; }
        public string LastNotificationGuid { get; set; }
        public string _serializedViewedInfoBubbleTypes { get; set; }
        public string _serializedRateCardLastShownVersion { get; set; }
        public int AcceptedPrivacyVersion { get; set; }
        public System.DateTime HistoryUpdatedToDate { get; set; }
        public double AppInUseSeconds { get; set; }
    }

    [Table("Defaults")]
    public class LocalDefaults : Base<LocalDefaults>
    {
        #region Singleton
        private static LocalDefaults _instance;

        public LocalDefaults() { }

        public static void ClearCache()
        {
            _instance = null;
        }

        [Ignore]
        public static LocalDefaults Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Without an open database the getter returns null and caches nothing.
                    if (db == null)
                        return null;
                    // Takes the first row of the Defaults table. A new row is saved with
                    // localOnly, which skips the write-back to SyncedDefaults.
                    _instance = TableQuery.FirstOrDefault();
                    if (_instance == null)
                    {
                        _instance = new LocalDefaults();
                        _instance.Save(true);
                    }
                    CheckForDefaultValues();
                }

                return _instance;
            }
        }

        public static void Clear()
        {
            _instance = null;
        }

        static void CheckForDefaultValues()
        {
            // Sets FirstInstallDate in memory to the current UTC time when it was never set; this
            // getter does not save it.
            if (_instance.FirstInstallDate == DateTime.MinValue)
                _instance.FirstInstallDate = DateTime.Now.ToUniversalTime();
        }
        #endregion

        public string AppVersion { get; set; }
        public int AppVersionCode { get; set; }
        public int DataBaseVersion { get; set; }
        public string CustomApiUrl { get; set; }
        public string CustomApiId { get; set; }
        public string CustomApiSecret { get; set; }
        public bool CustomApiEnabled { get; set; }
        public bool IsInitialised { get; set; }
        public bool IsLocked { get; set; }
        public bool SynchedDatabaseNeedsDeletion { get; set; }
        public DateTime FirstInstallDate { get; protected set; }
        public DateTime VersionInstallDate { get; set; }
        public bool HasSentModulesOnce { get; set; }
        public bool BackupEnabled { get; set; }
        public string NEF_FollowMeUrl { get; set; }
        public DateTime NEF_FollowMeStartedDate { get; set; }
        public DateTime NEF_FollowMeUpdatedDate { get; set; }
        public RateCardState RateCardState { get; set; }
        [Ignore]
        public AppVersion RateCardLastShownVersion
        {
            // Backed by SyncedDefaults, so it needs SyncedDefaults.Instance to be available. An
            // empty string gives the default AppVersion.
            get => string.IsNullOrEmpty(SyncedDefaults.Instance._serializedRateCardLastShownVersion)
                ? default(AppVersion)
                : JsonConvert.DeserializeObject<AppVersion>(SyncedDefaults.Instance._serializedRateCardLastShownVersion);
            set => SyncedDefaults.Instance._serializedRateCardLastShownVersion = JsonConvert.SerializeObject(value);
        }


        [Ignore]
        public HashSet<string> ViewedInfoBubbleTypes
        {
            // Each get deserializes a new set, so adding to the returned set changes nothing until
            // the set is assigned back. Assigning null clears the stored JSON.
            get => string.IsNullOrEmpty(SyncedDefaults.Instance._serializedViewedInfoBubbleTypes) ? new HashSet<string>() : JsonConvert.DeserializeObject<HashSet<string>>(SyncedDefaults.Instance._serializedViewedInfoBubbleTypes);
            set
            {
                if (value != null)
                {
                    SyncedDefaults.Instance._serializedViewedInfoBubbleTypes = JsonConvert.SerializeObject(value);
                }
                else
                {
                    SyncedDefaults.Instance._serializedViewedInfoBubbleTypes = null;
                }
            }
        }
        #region DrivingAbility

        /// <summary>
        /// Holds the JSON text of the cache in this row itself, unlike the properties backed by
        /// SyncedDefaults.
        /// </summary>
        public string _serializedDrivingAbilityCache { get; set; }

        [Ignore]
        public SelmeTia.ViewModels.Dashboard.DrivingAbilityCache DrivingAbilityCache
        {
            get
            {
                try
                {
                    // Any failure, including a null string, yields null.
                    return JObject.Parse(this._serializedDrivingAbilityCache).ToObject<SelmeTia.ViewModels.Dashboard.DrivingAbilityCache>();
                }
                catch
                {
                    return null;
                }
            }
            set => _serializedDrivingAbilityCache = value == null ? null : JsonConvert.SerializeObject(value);
        }
        #endregion

        private Dictionary<string, long> _dateEvents;

        /// <summary>
        /// Deserialized once per instance. Later changes to the dictionary are stored only when
        /// Save runs without localOnly.
        /// </summary>
        public Dictionary<string, long> DateEvents
        {
            get
            {
                if (_dateEvents == null)
                {
                    if (SyncedDefaults.Instance._serializedDateEvents.IsNullOrEmpty())
                        _dateEvents = new Dictionary<string, long>();
                    else
                        _dateEvents = JsonConvert.DeserializeObject<Dictionary<string, long>>(SyncedDefaults.Instance._serializedDateEvents);
                }
                return _dateEvents;
            }
        }


        private HashSet<string> _events;
        /// <summary>
        /// Follows the same caching rule as DateEvents.
        /// </summary>
        public HashSet<string> Events
        {
            get
            {
                if (_events == null)
                {
                    if (SyncedDefaults.Instance._serializedEvents.IsNullOrEmpty())
                        _events = new HashSet<string>();
                    else
                        _events = JsonConvert.DeserializeObject<HashSet<string>>(SyncedDefaults.Instance._serializedEvents);
                }
                return _events;
            }
        }

        /// <summary>
        /// Copies back into SyncedDefaults only the caches that were read, then saves that row. It
        /// is skipped when SyncedUserDb is null. The checkpoint counter numbers the timestamp log
        /// lines.
        /// </summary>
        void SerializeIfNeeded()
        {
            int checkpoint = 1;
            Statics.LogTimeStamp($"SerializeIfNeeded {checkpoint++}");
            if (SelmeTia.Database.DatabaseManager.SyncedUserDb != null)
            {
                Statics.LogTimeStamp($"SerializeIfNeeded {checkpoint++}");
                // A null cache was never loaded, so its stored JSON is left as it is.
                if (_events != null)
                {
                    Statics.LogTimeStamp($"SerializeIfNeeded {checkpoint++}");
                    SyncedDefaults.Instance._serializedEvents = JsonConvert.SerializeObject(_events);
                }
                if (_dateEvents != null)
                {
                    Statics.LogTimeStamp($"SerializeIfNeeded {checkpoint++}");
                    SyncedDefaults.Instance._serializedDateEvents = JsonConvert.SerializeObject(_dateEvents);
                }
                Statics.LogTimeStamp($"SerializeIfNeeded {checkpoint++}");
                SyncedDefaults.Instance.Save();
                Statics.LogTimeStamp($"SerializeIfNeeded {checkpoint++}");
            }
        }

        /// <summary>
        /// localOnly skips the synced write-back, as the Instance getter does when it first creates
        /// the row. The returned int comes from the base save.
        /// </summary>
        public int Save(bool localOnly = false)
        {
            if (!localOnly)
                SerializeIfNeeded();

            return base.Save();
        }

        /// <summary>
        /// Delegates unchanged and does not serialize the caches; only Save with localOnly false
        /// writes them to SyncedDefaults.
        /// </summary>
        public override int SaveWithoutChildren()
        {
            return base.SaveWithoutChildren();
        }

    }

}
