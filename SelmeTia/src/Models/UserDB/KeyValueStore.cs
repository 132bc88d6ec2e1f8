/*
 * Stores typed settings as key and value string rows in the KeyValueStore table. Each SetValue
 * overload looks up the row for the key, updates it or creates one, and saves it. Passing null for
 * a string, date or bool deletes the row instead. The Get methods return null when the row is
 * missing or its text does not parse. Dates are written in round-trip format inside single quotes,
 * which GetDateValue strips before parsing. A few static properties wrap fixed keys.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace SelmeTia.Models.UserDB
{
    /// <summary>
    /// Defines the row shape of the store. It has no children, so Child is empty and LoadChild does
    /// nothing.
    /// </summary>
    [JsonObject(Title = Title)]
    public class KeyValueStoreTable : SynchedBase<KeyValueStore, KeyValueStoreTable, KeyValueStoreTable.Child>, IKeyValueStore
    {
        private const string Title = "KeyValueStore";

        static KeyValueStoreTable()
        {
            TableName = Title;
        }

        public enum Child { }

        protected override void LoadChild(KeyValueStoreTable.Child child, bool selfIsSaved) { }

        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class KeyValueStore : KeyValueStoreTable
    {
        private const string SerializedGeneratedNotificationsKey = "SerializedGeneratedNotificationsKey";
        private const string SerializedGeneratedNotificationsUpdatedKey = "SerializedGeneratedNotificationsUpdatedKey";
        private const string SerializedAllGeneratedNotificationsKey = "SerializedAllGeneratedNotificationsKey";
        private const string HasNotificationsEnabledKey = "HasNotificationsEnabled";

        public static KeyValueStore GetValueObject(string key)
        {
            // Returns the first matching row, so if a key has several rows only the first is read
            // or updated.
            return Query("SELECT * FROM KeyValueStore WHERE Key = ?", new object[] { key }).FirstOrDefault();
        }

        public static string GetStringValue(string key)
        {
            return GetValueObject(key)?.Value;
        }

        public static void SetValue(string key, string value)
        {
            var kStore = GetValueObject(key);
            // Null means remove: an existing row is deleted, and a missing one is left missing.
            if (value == null)
            {
                if (kStore != null)
                    kStore.Delete();
                return;
            }
            if (kStore != null)
                kStore.Value = value;
            else
                kStore = new KeyValueStore { Key = key, Value = value };
            kStore.Save();
        }

        public static DateTime? GetDateValue(string key)
        {
            var kStore = GetValueObject(key);
            if (kStore == null)
                return null;

            DateTime result = DateTime.MinValue;
            // Strips the surrounding single quotes that SetValue adds; Trim leaves unquoted text
            // as it is. A null value or unparsable text yields null.
            if (DateTime.TryParse(kStore.Value?.Trim(new char[] { '\'' }), out result))
                return result;

            return null;
        }

        public static void SetValue(string key, DateTime? value)
        {
            var kStore = GetValueObject(key);
            if (!value.HasValue)
            {
                if (kStore != null)
                    kStore.Delete();
                return;
            }
            if (kStore != null)
                kStore.Value = "'" + value.Value.ToString("O") + "'";
            else
                kStore = new KeyValueStore { Key = key, Value = "'" + value.Value.ToString("O") + "'" };
            Logger.Log("Value of date object: " + kStore.Value.ToString());
            kStore.Save();

        }

        public static bool? GetBoolValue(string key)
        {
            var storedValue = GetValueObject(key);
            if (storedValue == null)
                return null;

            bool result;
            // bool.ToString writes True or False, which TryParse reads back without regard to
            // case. Any other text gives null.
            if (bool.TryParse(storedValue.Value, out result))
                return result;

            return null;
        }

        public static void SetValue(string key, bool? value)
        {
            var bStore = GetValueObject(key);
            if (!value.HasValue)
            {
                if (bStore != null)
                    bStore.Delete();
                return;
            }
            if (bStore != null)
                bStore.Value = value.Value.ToString();
            else
                bStore = new KeyValueStore { Key = key, Value = value.Value.ToString() };
            Logger.Log("Value of bool object: " + bStore.Value.ToString());

            bStore.Save();

        }

        public static int? GetIntValue(string key)
        {
            var intStore = GetValueObject(key);
            if (intStore == null)
                return null;
            int result;
            if (int.TryParse(intStore.Value, out result))
                return result;

            return null;
        }
        /// <summary>
        /// Unlike the other overloads this one has no null path, so it never removes an int entry.
        /// </summary>
        public static void SetValue(string key, int value)
        {
            var intStore = GetValueObject(key);

            if (intStore != null)
                intStore.Value = value.ToString();
            else
                intStore = new KeyValueStore { Key = key, Value = value.ToString() };

            Logger.Log("Value of int: " + intStore.Value);

            intStore.Save();

        }

        /// <summary>
        /// Each wrapper reads and writes its own fixed key, and assigning null removes the entry.
        /// </summary>
        public static string SerializedGeneratedNotifications
        {
            get => KeyValueStore.GetStringValue(KeyValueStore.SerializedGeneratedNotificationsKey);
            set => KeyValueStore.SetValue(KeyValueStore.SerializedGeneratedNotificationsKey, value);
        }

        public static string SerializedGeneratedNotificationsUpdated
        {
            get => KeyValueStore.GetStringValue(KeyValueStore.SerializedGeneratedNotificationsUpdatedKey);
            set => KeyValueStore.SetValue(KeyValueStore.SerializedGeneratedNotificationsUpdatedKey, value);
        }

        public static string SerializedAllGeneratedNotifications
        {
            get => KeyValueStore.GetStringValue(KeyValueStore.SerializedAllGeneratedNotificationsKey);
            set => KeyValueStore.SetValue(KeyValueStore.SerializedAllGeneratedNotificationsKey, value);
        }

        /// <summary>
        /// This property is write-only; a null assignment deletes the stored flag.
        /// </summary>
        public static bool? HasNotificationsEnabled { set => KeyValueStore.SetValue(KeyValueStore.HasNotificationsEnabledKey, value); }
    }
}
