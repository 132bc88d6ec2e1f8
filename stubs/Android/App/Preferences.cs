// Stands in for Android's SharedPreferences (a file per name under DataDir/shared_prefs, in Android's XML format) and Android.Preferences.PreferenceManager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Content
{
    public partial interface ISharedPreferences : IJavaObject, IDisposable
    {
        IDictionary<string, object> All { get; }

        bool Contains(string key);

        ISharedPreferencesEditor Edit();

        bool GetBoolean(string key, bool defValue);

        float GetFloat(string key, float defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        string GetString(string key, string defValue);

        ICollection<string> GetStringSet(string key, ICollection<string> defValues);

        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);

        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public partial interface ISharedPreferencesEditor : IJavaObject, IDisposable
    {
        void Apply();

        ISharedPreferencesEditor Clear();

        bool Commit();

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutFloat(string key, float value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);

        ISharedPreferencesEditor Remove(string key);
    }

    public partial interface ISharedPreferencesOnSharedPreferenceChangeListener : IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }
}

namespace Android.Preferences
{
    public partial class PreferenceManager : Java.Lang.Object
    {
        public const string KeyHasSetDefaultValues = "_has_set_default_values";

        /// <summary>
        /// The context argument is ignored and the file name comes from Host.PackageName, whereas
        /// Android takes the package name from the context it is given.
        /// </summary>
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context)
        {
            return SharedPreferencesImpl.Get(DefaultSharedPreferencesName);
        }

        /// <summary>Android's name of the default preferences file: the package name + "_preferences".</summary>
        public static string DefaultSharedPreferencesName => Host.PackageName + "_preferences";
    }
}

namespace AndroidStandIn
{
    using Android.Content;

    /// <summary>One preferences file: values in memory, written to DataDir/shared_prefs/NAME.xml on Apply/Commit.</summary>
    public sealed partial class SharedPreferencesImpl : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferencesImpl> open = new Dictionary<string, SharedPreferencesImpl>();
        static readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> fileLocks = new System.Collections.Concurrent.ConcurrentDictionary<string, object>();

        readonly string name;
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// Listeners are held by strong references here, while Android keeps them only weakly, so a
        /// listener nothing else references can still be called in this stub but may be collected
        /// on Android.
        /// </summary>
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        SharedPreferencesImpl(string name, string path)
        {
            this.name = name;
            this.path = path;
            Load();
        }

        /// <summary>The preferences of a name (one instance per name, as Android caches them).</summary>
        public static SharedPreferencesImpl Get(string name)
        {
            string dir = Path.Combine(Host.DataDir ?? Path.GetTempPath(), "shared_prefs");
            string path = Path.Combine(dir, name + ".xml");
            lock (open)
            {
                SharedPreferencesImpl prefs;
                if (!open.TryGetValue(path, out prefs))
                {
                    prefs = new SharedPreferencesImpl(name, path);
                    open[path] = prefs;
                }
                return prefs;
            }
        }

        /// <summary>Forgets the cached instances (as a new process would); the files stay.</summary>
        public static void ForgetAll()
        {
            lock (open)
            {
                open.Clear();
            }
        }

        public string Name => name;

        public string FilePath => path;

        void Load()
        {
            if (!File.Exists(path))
            {
                return;
            }
            XElement map = XDocument.Load(path).Root;
            if (map == null)
            {
                return;
            }
            foreach (XElement e in map.Elements())
            {
                string key = (string)e.Attribute("name");
                if (key == null)
                {
                    continue;
                }
                string value = (string)e.Attribute("value");
                switch (e.Name.LocalName)
                {
                    case "string": values[key] = e.Value; break;
                    case "boolean": values[key] = value == "true"; break;
                    case "int": values[key] = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "long": values[key] = long.Parse(value, CultureInfo.InvariantCulture); break;
                    case "float": values[key] = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "set": values[key] = new HashSet<string>(e.Elements("string").Select(s => s.Value)); break;
                }
            }
        }

        void Save()
        {
            // one save of a file at a time (Apply and Commit come from the main thread and from workers), each through a temp file of its own
            lock (fileLocks.GetOrAdd(path, p => new object()))
            {
                var map = new XElement("map");
                lock (values)
                {
                    foreach (var pair in values.OrderBy(p => p.Key, StringComparer.Ordinal))
                    {
                        switch (pair.Value)
                        {
                            case string s: map.Add(new XElement("string", new XAttribute("name", pair.Key), s)); break;
                            case bool b: map.Add(new XElement("boolean", new XAttribute("name", pair.Key), new XAttribute("value", b ? "true" : "false"))); break;
                            case int i: map.Add(new XElement("int", new XAttribute("name", pair.Key), new XAttribute("value", i.ToString(CultureInfo.InvariantCulture)))); break;
                            case long l: map.Add(new XElement("long", new XAttribute("name", pair.Key), new XAttribute("value", l.ToString(CultureInfo.InvariantCulture)))); break;
                            case float f: map.Add(new XElement("float", new XAttribute("name", pair.Key), new XAttribute("value", f.ToString("R", CultureInfo.InvariantCulture)))); break;
                            case HashSet<string> set: map.Add(new XElement("set", new XAttribute("name", pair.Key), set.Select(v => new XElement("string", v)))); break;
                        }
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(temp);
                File.Move(temp, path, true);
            }
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (values)
                {
                    return values.ToDictionary(p => p.Key, p => p.Value is HashSet<string> set ? (object)new HashSet<string>(set) : p.Value);
                }
            }
        }

        public bool Contains(string key)
        {
            lock (values)
            {
                return key != null && values.ContainsKey(key);
            }
        }

        T Read<T>(string key, T defValue)
        {
            lock (values)
            {
                object value;
                if (key == null || !values.TryGetValue(key, out value) || value == null)
                {
                    return defValue;
                }
                if (value is T typed)
                {
                    return typed;
                }
                throw new InvalidCastException(value.GetType().Name + " cannot be cast to " + typeof(T).Name + " (preference " + key + ")");
            }
        }

        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);

        public float GetFloat(string key, float defValue) => Read(key, defValue);

        public int GetInt(string key, int defValue) => Read(key, defValue);

        public long GetLong(string key, long defValue) => Read(key, defValue);

        public string GetString(string key, string defValue) => Read(key, defValue);

        public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
        {
            HashSet<string> set = Read<HashSet<string>>(key, null);
            // Returns a copy of the stored set, whereas Android hands back its own stored instance
            // and asks callers not to modify it.
            return set == null ? defValues : new HashSet<string>(set);
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (listeners)
            {
                if (!listeners.Contains(listener))
                {
                    listeners.Add(listener);
                }
            }
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }

        /// <summary>Applies an editor's changes; returns the keys that changed.</summary>
        List<string> Apply(bool clear, Dictionary<string, object> changes)
        {
            var changed = new List<string>();
            lock (values)
            {
                if (clear && values.Count > 0)
                {
                    values.Clear();
                }
                foreach (var pair in changes)
                {
                    object old;
                    bool had = values.TryGetValue(pair.Key, out old);
                    if (pair.Value == null)
                    {
                        if (had)
                        {
                            values.Remove(pair.Key);
                            changed.Add(pair.Key);
                        }
                        continue;
                    }
                    if (!had || !Same(old, pair.Value))
                    {
                        values[pair.Key] = pair.Value;
                        changed.Add(pair.Key);
                    }
                }
            }
            Save();
            return changed;
        }

        static bool Same(object a, object b)
        {
            if (a is HashSet<string> x && b is HashSet<string> y)
            {
                return x.SetEquals(y);
            }
            return Equals(a, b);
        }

        void Notify(List<string> changed)
        {
            ISharedPreferencesOnSharedPreferenceChangeListener[] targets;
            lock (listeners)
            {
                targets = listeners.ToArray();
            }
            if (targets.Length == 0 || changed.Count == 0)
            {
                return;
            }
            Action call = () =>
            {
                foreach (string key in changed)
                {
                    foreach (var listener in targets)
                    {
                        listener.OnSharedPreferenceChanged(this, key);
                    }
                }
            };
            // Android calls listeners directly when on the main thread and otherwise posts them to
            // it; this stub also calls them on the calling thread when Host.MainThread is null.
            if (Host.IsMainThread || Host.MainThread == null)
            {
                call();
            }
            else
            {
                Host.Post(call);
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferencesImpl prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;

            internal Editor(SharedPreferencesImpl prefs)
            {
                this.prefs = prefs;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                lock (changes)
                {
                    changes[key] = value;
                }
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values == null ? null : new HashSet<string>(values));

            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            public bool Commit()
            {
                Dictionary<string, object> copy;
                lock (changes)
                {
                    copy = new Dictionary<string, object>(changes);
                    changes.Clear();
                }
                List<string> changed = prefs.Apply(clear, copy);
                clear = false;
                prefs.Notify(changed);
                // Always returns true; a failed write comes out as an exception from Save, whereas
                // Android's commit returns false when writing the file fails.
                return true;
            }

            /// <summary>
            /// Writes to disk synchronously through Commit, whereas Android's apply updates memory
            /// at once and writes the file in the background.
            /// </summary>
            public void Apply()
            {
                Commit();
            }
        }
    }
}
