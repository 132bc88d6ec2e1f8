/*
 * Implements ILocalKeyValueStore on top of the context's default shared preferences. Every setter
 * opens an editor and commits synchronously before returning. Getters return null for an absent
 * key, so the nullable bool, int and float results tell a missing key apart from a stored false or
 * zero.
 */
using System;
using Android.Content;
using Android.Preferences;
using SelmeTia.LocalCodeDelegates;

namespace SelmeTia.Droid.Components.Generic
{
    public class SharedPreferenceGetter : ILocalKeyValueStore
    {
        Context _context;
        /// <summary>
        /// Looked up again on each access instead of being cached, so every call goes through
        /// PreferenceManager with the stored context.
        /// </summary>
        ISharedPreferences _prefs => Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(_context);

        public SharedPreferenceGetter(Context context)
        {
            _context = context;
        }

        public void SetString(string key, string value)
        {
            _prefs.Edit().PutString(key, value).Commit();
        }

        /// <summary>
        /// The array is stored as a string set, so duplicate entries collapse and the order read
        /// back is not guaranteed to match the order written.
        /// </summary>
        public void SetStringArray(string key, string[] value) {
            _prefs.Edit().PutStringSet(key, value)
                .Commit();
        }
        public void SetBool(string key, bool value)
        {
            _prefs.Edit().PutBoolean(key, value).Commit();
        }

        public void SetInt(string key, int value)
        {
            _prefs.Edit().PutInt(key, value).Commit();
        }

        public void SetFloat(string key, float value)
        {
            _prefs.Edit().PutFloat(key, value).Commit();
        }

        public string GetString(string key)
        {            
            return _prefs.GetString(key, null);
        }

        public string[] GetStringArray(string key) {
            var aux = _prefs.GetStringSet(key, null);
            if (aux == null)
                return null;
            // Copies the set into a new array of exactly its size; an absent key returns null
            // rather than an empty array.
            string[] stringArray = new string[aux.Count];
            aux.CopyTo(stringArray, 0);
            return stringArray;
        }
        public bool? GetBool(string key)
        {
            // Without this check a missing key would come back as the default false instead of
            // null.
            if (!_prefs.Contains(key))
                return null;

            return _prefs.GetBoolean(key, false);
        }

        public int? GetInt(string key)
        {
            if (!_prefs.Contains(key))
                return null;

            return _prefs.GetInt(key, default(int));
        }

        public float? GetFloat(string key)
        {
            if (!_prefs.Contains(key))
                return null;

            return _prefs.GetFloat(key, default(float));
        }

        public void RemoveKey(string key)
        {
            _prefs.Edit().Remove(key).Commit();
        }
    }
}
