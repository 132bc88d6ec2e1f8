// Stands in for Firebase (Analytics, App Indexing, Instance ID, Remote Config): analytics and indexing print what they get,
// remote config answers its defaults, the instance id is a token made at first start and kept in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public partial class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics _instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context)
        {
            return _instance;
        }

        public void SetUserId(string id)
        {
            Console.Error.WriteLine("[analytics] user id " + id);
        }

        public void SetUserProperty(string name, string value)
        {
            Console.Error.WriteLine("[analytics] user property " + name + " = " + value);
        }

        public void LogEvent(string name, Bundle parameters)
        {
            Console.Error.WriteLine("[analytics] event " + name + (parameters == null ? "" : " " + parameters));
        }

        public void SetAnalyticsCollectionEnabled(bool enabled)
        {
            Console.Error.WriteLine("[analytics] collection " + (enabled ? "on" : "off"));
        }
    }
}

namespace Firebase.AppIndexing
{
    public partial interface IIndexable
    {
    }

    public partial class IndexableMetadataBuilder : Java.Lang.Object
    {
        public bool WorksOffline { get; private set; }

        public IndexableMetadataBuilder SetWorksOffline(bool worksOffline)
        {
            WorksOffline = worksOffline;
            return this;
        }
    }

    public partial class IndexableBuilder : Java.Lang.Object
    {
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public IndexableBuilder(string type)
        {
            _values["@type"] = type;
        }

        public IndexableBuilder SetName(string name) { _values["name"] = name; return this; }
        public IndexableBuilder SetDescription(string description) { _values["description"] = description; return this; }
        public IndexableBuilder SetUrl(string url) { _values["url"] = url; return this; }
        public IndexableBuilder Put(string key, params string[] values) { _values[key] = string.Join(", ", values); return this; }
        public IndexableBuilder SetMetadata(IndexableMetadataBuilder metadata) { _values["worksOffline"] = metadata.WorksOffline.ToString(); return this; }

        public IIndexable Build()
        {
            return new Indexable(new Dictionary<string, string>(_values));
        }

        class Indexable : Java.Lang.Object, IIndexable
        {
            readonly Dictionary<string, string> _values;

            public Indexable(Dictionary<string, string> values)
            {
                _values = values;
            }

            public override string ToString()
            {
                return string.Join(", ", _values);
            }
        }
    }

    public partial class FirebaseAppIndex : Java.Lang.Object
    {
        public static FirebaseAppIndex Instance { get; } = new FirebaseAppIndex();

        public Android.Gms.Tasks.Task Update(params IIndexable[] indexables)
        {
            foreach (var indexable in indexables)
            {
                Console.Error.WriteLine("[app index] update " + indexable);
            }
            return Android.Gms.Tasks.Task.FromResult(null);
        }

        public Android.Gms.Tasks.Task Remove(params string[] urls)
        {
            Console.Error.WriteLine("[app index] remove " + string.Join(", ", urls));
            return Android.Gms.Tasks.Task.FromResult(null);
        }
    }
}

namespace Firebase.Iid
{
    public partial class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        // Made at first start and kept in the data folder, as the instance id is kept on a phone.
        public string Id
        {
            get
            {
                string file = Path.Combine(AndroidStandIn.Host.DataDir, "firebase_instance_id");
                lock (this)
                {
                    if (!File.Exists(file))
                    {
                        File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                    }
                    return File.ReadAllText(file);
                }
            }
        }

        public string Token => GetToken(null, "FCM");

        public string GetToken(string authorizedEntity, string scope)
        {
            // Built on the spot from the stored id, so it is the same on every call and never
            // null; the real call asks the Firebase server for a token.
            return Id + ":" + (authorizedEntity ?? "default") + ":" + scope;
        }
    }
}

namespace Firebase.Messaging
{
    // The namespace the app imports; the app receives its pushes through its own broadcast receiver.
    public partial class FirebaseMessaging : Java.Lang.Object
    {
    }
}

namespace Firebase.RemoteConfig
{
    // No server sends values here: every key answers the defaults the app sets.
    public partial class FirebaseRemoteConfig : Java.Lang.Object
    {
        readonly Dictionary<string, string> _defaults = new Dictionary<string, string>();

        public static FirebaseRemoteConfig Instance { get; } = new FirebaseRemoteConfig();

        public void SetDefaults(IDictionary<string, Java.Lang.Object> defaults)
        {
            lock (_defaults)
            {
                foreach (var pair in defaults)
                {
                    _defaults[pair.Key] = pair.Value?.ToString();
                }
            }
        }

        public string GetString(string key)
        {
            lock (_defaults)
            {
                return _defaults.TryGetValue(key, out var value) && value != null ? value : "";
            }
        }

        public bool GetBoolean(string key)
        {
            string value = GetString(key).Trim().ToLowerInvariant();
            // Android also takes "t" and "y", in any case, as true; this stub reads them as false.
            return value == "true" || value == "1" || value == "yes" || value == "on";
        }

        public double GetDouble(string key)
        {
            return double.TryParse(GetString(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        public long GetLong(string key)
        {
            return (long)GetDouble(key);
        }

        public Android.Gms.Tasks.Task Fetch()
        {
            return Android.Gms.Tasks.Task.FromResult(null);
        }

        public Android.Gms.Tasks.Task Fetch(long cacheExpirationSeconds)
        {
            return Android.Gms.Tasks.Task.FromResult(null);
        }

        public bool ActivateFetched()
        {
            // Always true, though Fetch brings nothing; the real call returns false when there is
            // no fetched config to activate.
            return true;
        }
    }
}
