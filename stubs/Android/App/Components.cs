// Stands in for the package manager's view of the app's manifest: the activities, services and receivers declared by Xamarin attributes, their intent filters, and Android's intent resolution.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace AndroidStandIn
{
    /// <summary>The app's components found by reflection on its assembly.</summary>
    public static partial class Components
    {
        static readonly Dictionary<string, Type> byName = new Dictionary<string, Type>(StringComparer.Ordinal);
        static readonly Dictionary<string, Type> bySimpleName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public static Type ApplicationType { get; private set; }
        public static Type MainLauncher { get; private set; }
        public static List<Type> Activities { get; } = new List<Type>();
        public static List<Type> Services { get; } = new List<Type>();
        public static List<Type> Receivers { get; } = new List<Type>();

        public static void Load(Assembly app)
        {
            byName.Clear();
            bySimpleName.Clear();
            Activities.Clear();
            Services.Clear();
            Receivers.Clear();
            ApplicationType = null;
            MainLauncher = null;
            Type[] types;
            try
            {
                types = app.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in types)
            {
                if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition)
                {
                    continue;
                }
                if (typeof(Application).IsAssignableFrom(type))
                {
                    if (ApplicationType == null || type.GetCustomAttribute<ApplicationAttribute>(false) != null)
                    {
                        ApplicationType = type;
                    }
                }
                else if (typeof(Activity).IsAssignableFrom(type))
                {
                    Activities.Add(type);
                    var attribute = type.GetCustomAttribute<ActivityAttribute>(false);
                    if (attribute != null && attribute.MainLauncher && MainLauncher == null)
                    {
                        MainLauncher = type;
                    }
                }
                else if (typeof(Service).IsAssignableFrom(type))
                {
                    Services.Add(type);
                }
                else if (typeof(BroadcastReceiver).IsAssignableFrom(type))
                {
                    Receivers.Add(type);
                }
                else
                {
                    continue;
                }
                Register(type);
            }
        }

        static void Register(Type type)
        {
            byName[type.FullName] = type;
            byName[Java.Lang.Class.FromType(type).Name] = type;
            string declared = DeclaredName(type);
            if (!string.IsNullOrEmpty(declared))
            {
                byName[declared] = type;
            }
            bySimpleName[type.Name] = type;
        }

        static string DeclaredName(Type type)
        {
            return type.GetCustomAttribute<ActivityAttribute>(false)?.Name
                ?? type.GetCustomAttribute<ServiceAttribute>(false)?.Name
                ?? type.GetCustomAttribute<BroadcastReceiverAttribute>(false)?.Name;
        }

        /// <summary>The app's component class of a Java or C# class name ("nl.x.Y", "SelmeTia.Droid.Y", ".Y").</summary>
        public static Type Find(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                return null;
            }
            Type type;
            if (byName.TryGetValue(className, out type) || byName.TryGetValue(className.Replace('/', '.'), out type))
            {
                return type;
            }
            if (className.StartsWith("."))
            {
                return Find(Host.PackageName + className);
            }
            // Android resolves a component only by its exact class name; falling back to the
            // simple name, compared without case, is this class's own, and where two classes share
            // a simple name, the one registered later wins.
            string simple = className.Substring(className.LastIndexOf('.') + 1);
            return bySimpleName.TryGetValue(simple, out type) ? type : null;
        }

        /// <summary>Makes an app class: through its (IntPtr, JniHandleOwnership) constructor when it has one (as Xamarin does for Application), else its parameterless one.</summary>
        public static object Construct(Type type)
        {
            ConstructorInfo jni = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
            try
            {
                if (jni != null && typeof(Application).IsAssignableFrom(type))
                {
                    return jni.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer });
                }
                ConstructorInfo plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (plain != null)
                {
                    return plain.Invoke(null);
                }
                if (jni != null)
                {
                    return jni.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer });
                }
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            throw new MissingMethodException(type.FullName + " has no constructor the system can call");
        }

        public static ActivityAttribute ActivityInfoOf(Type type)
        {
            return type?.GetCustomAttribute<ActivityAttribute>(false);
        }

        public static string LabelOf(Type type)
        {
            string label = ActivityInfoOf(type)?.Label;
            return label == null ? null : Res.Resolve(label);
        }

        public static Type ParentOf(Type type)
        {
            return ActivityInfoOf(type)?.ParentActivity;
        }

        public static Android.Content.PM.LaunchMode LaunchModeOf(Type type)
        {
            return ActivityInfoOf(type)?.LaunchMode ?? Android.Content.PM.LaunchMode.Multiple;
        }

        public static IEnumerable<IntentFilterAttribute> FiltersOf(Type type)
        {
            return type.GetCustomAttributes<IntentFilterAttribute>(false);
        }

        /// <summary>The app's activity an intent starts: its component, or the best matching filter (null: another app's).</summary>
        public static Type ResolveActivity(Intent intent)
        {
            if (intent.Component != null)
            {
                return intent.Component.Resolve();
            }
            if (intent.Package != null && intent.Package != Host.PackageName)
            {
                return null;
            }
            // Android's resolveActivity returns a chooser when several activities match and none
            // is set as the default; here the one with the highest filter priority wins, and ties
            // go to the first activity in the order the assembly lists its types.
            return Match(Activities, intent, true).FirstOrDefault();
        }

        /// <summary>The app's activities whose filters take the intent (priority order).</summary>
        public static List<Type> QueryActivities(Intent intent)
        {
            if (intent.Component != null)
            {
                Type type = intent.Component.Resolve();
                return type == null ? new List<Type>() : new List<Type> { type };
            }
            return Match(Activities, intent, true);
        }

        /// <summary>The receivers a broadcast reaches: the one it names, else those whose filters take its action.</summary>
        public static List<Type> ResolveReceivers(Intent intent)
        {
            if (intent.Component != null)
            {
                Type type = intent.Component.Resolve();
                return type == null || !typeof(BroadcastReceiver).IsAssignableFrom(type) ? new List<Type>() : new List<Type> { type };
            }
            return Match(Receivers, intent, false);
        }

        public static Type ResolveService(Intent intent)
        {
            if (intent.Component != null)
            {
                return intent.Component.Resolve();
            }
            return Match(Services, intent, false).FirstOrDefault();
        }

        static List<Type> Match(IEnumerable<Type> types, Intent intent, bool activity)
        {
            var found = new List<KeyValuePair<int, Type>>();
            foreach (Type type in types)
            {
                foreach (IntentFilterAttribute filter in FiltersOf(type))
                {
                    if (Matches(filter, intent, activity))
                    {
                        found.Add(new KeyValuePair<int, Type>(filter.Priority, type));
                        break;
                    }
                }
            }
            return found.OrderByDescending(p => p.Key).Select(p => p.Value).ToList();
        }

        /// <summary>Android's filter test: action listed, every category listed (activities need DEFAULT), data scheme/host/path and type.</summary>
        public static bool Matches(IntentFilterAttribute filter, Intent intent, bool activity)
        {
            if (intent.Action != null ? !filter.Actions.Contains(intent.Action) : filter.Actions.Length == 0)
            {
                return false;
            }
            string[] categories = (filter.Categories ?? new string[0]).Select(c => c == "@PACKAGE_NAME@" ? Host.PackageName : c).ToArray();
            var wanted = new List<string>(intent.Categories ?? new string[0]);
            // Android treats every intent passed to startActivity as carrying CATEGORY_DEFAULT.
            // Here ActionMain is exempt, so an Intent(ActionMain) matches a MAIN and LAUNCHER
            // filter that has no DEFAULT. QueryActivities also needs DEFAULT, though Android needs
            // it there only with MATCH_DEFAULT_ONLY.
            if (activity && !wanted.Contains(Intent.CategoryDefault) && intent.Action != Intent.ActionMain)
            {
                wanted.Add(Intent.CategoryDefault);
            }
            if (wanted.Any(c => !categories.Contains(c)))
            {
                return false;
            }
            string[] schemes = Join(filter.DataScheme, filter.DataSchemes);
            string[] hosts = Join(filter.DataHost, filter.DataHosts);
            string[] paths = Join(filter.DataPath, filter.DataPaths);
            string[] prefixes = Join(filter.DataPathPrefix, filter.DataPathPrefixes);
            string[] patterns = Join(filter.DataPathPattern, filter.DataPathPatterns);
            string[] types = Join(filter.DataMimeType, filter.DataMimeTypes);
            string data = intent.DataString;
            if (schemes.Length == 0 && types.Length == 0)
            {
                return data == null && intent.Type == null;
            }
            if (types.Length > 0)
            {
                if (intent.Type == null || !types.Any(t => MimeMatches(t, intent.Type)))
                {
                    return false;
                }
            }
            else if (intent.Type != null)
            {
                return false;
            }
            if (schemes.Length == 0)
            {
                return data == null || UriParts.Scheme(data) == "content" || UriParts.Scheme(data) == "file";
            }
            if (data == null)
            {
                return false;
            }
            string scheme = UriParts.Scheme(data);
            // Schemes are compared without case here, and UriParts lower-cases the intent's
            // scheme; Android compares the filter's scheme exactly as written.
            if (scheme == null || !schemes.Any(s => string.Equals(s, scheme, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            if (hosts.Length == 0)
            {
                return true;
            }
            string host = UriParts.Host(data);
            // In Android, a host that starts with '*' matches any prefix, so "*example.com" also
            // takes "myexample.com"; here only a lone "*" or a "*." suffix such as "*.example.com"
            // acts as a wildcard, and no port is compared.
            if (host == null || !hosts.Any(h => h == "*" || string.Equals(h, host, StringComparison.OrdinalIgnoreCase) || (h.StartsWith("*.") && host.EndsWith(h.Substring(1), StringComparison.OrdinalIgnoreCase))))
            {
                return false;
            }
            if (paths.Length == 0 && prefixes.Length == 0 && patterns.Length == 0)
            {
                return true;
            }
            string path = UriParts.Path(data) ?? "";
            return paths.Contains(path) || prefixes.Any(p => path.StartsWith(p, StringComparison.Ordinal)) || patterns.Any(p => PatternMatches(p, path));
        }

        static string[] Join(string one, string[] many)
        {
            var list = new List<string>();
            if (!string.IsNullOrEmpty(one))
            {
                list.Add(one);
            }
            if (many != null)
            {
                list.AddRange(many.Where(s => !string.IsNullOrEmpty(s)));
            }
            return list.ToArray();
        }

        static bool MimeMatches(string filter, string type)
        {
            if (filter == "*/*" || filter == "*" || string.Equals(filter, type, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            string[] f = filter.Split('/');
            string[] t = type.Split('/');
            return f.Length == 2 && t.Length == 2 && (f[0] == "*" || f[0] == t[0] || t[0] == "*") && (f[1] == "*" || t[1] == "*" || f[1] == t[1]);
        }

        /// <summary>Android's simple glob: '.' any char, '*' repeats the previous, ".*" anything, '\' escapes.</summary>
        static bool PatternMatches(string pattern, string path)
        {
            var regex = new System.Text.StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '\\' && i + 1 < pattern.Length)
                {
                    regex.Append(Regex.Escape(pattern[++i].ToString()));
                }
                else if (c == '.')
                {
                    regex.Append('.');
                }
                else if (c == '*')
                {
                    regex.Append('*');
                }
                else
                {
                    regex.Append(Regex.Escape(c.ToString()));
                }
            }
            regex.Append('$');
            return Regex.IsMatch(path, regex.ToString());
        }

        /// <summary>Actions the phone's other apps answer (browser, camera, gallery, mail, dialer, share sheet, settings).</summary>
        public static bool OutsideAppHandles(Intent intent)
        {
            string action = intent.Action;
            if (action == null)
            {
                return false;
            }
            if (action == Intent.ActionView)
            {
                string scheme = UriParts.Scheme(intent.DataString);
                return scheme == null ? intent.Type != null : new[] { "http", "https", "mailto", "tel", "geo", "market", "file", "content", "sms", "smsto" }.Contains(scheme);
            }
            return action == Intent.ActionSend || action == Intent.ActionSendto || action == Intent.ActionSendMultiple || action == Intent.ActionDial
                || action == Intent.ActionCall || action == Intent.ActionGetContent || action == Intent.ActionPick || action == Intent.ActionOpenDocument
                || action == Intent.ActionChooser || action == Intent.ActionMediaScannerScanFile || action.StartsWith("android.media.action.", StringComparison.Ordinal)
                || action.StartsWith("android.settings.", StringComparison.Ordinal) || action.StartsWith("com.google.android.gms.", StringComparison.Ordinal);
        }

        /// <summary>Who answers an activity intent: the app's activity, an outside app's ("android.outside"), or none.</summary>
        public static ComponentName ResolveActivityComponent(Intent intent)
        {
            Type type = ResolveActivity(intent);
            if (type != null)
            {
                return new ComponentName(Host.Application, type);
            }
            if (intent.Component == null && OutsideAppHandles(intent.ChooserTarget))
            {
                return new ComponentName(OutsidePackage, intent.ChooserTarget.Action);
            }
            return null;
        }

        public const string OutsidePackage = "android.outside";
    }

    /// <summary>Splits a URI string into scheme, host and path (what the intent filters compare).</summary>
    public static partial class UriParts
    {
        public static string Scheme(string uri)
        {
            if (uri == null)
            {
                return null;
            }
            int colon = uri.IndexOf(':');
            if (colon <= 0)
            {
                return null;
            }
            string scheme = uri.Substring(0, colon);
            return Regex.IsMatch(scheme, "^[A-Za-z][A-Za-z0-9+.-]*$") ? scheme.ToLowerInvariant() : null;
        }

        public static string Host(string uri)
        {
            string rest = Authority(uri);
            if (rest == null)
            {
                return null;
            }
            int at = rest.LastIndexOf('@');
            if (at >= 0)
            {
                rest = rest.Substring(at + 1);
            }
            int port = rest.LastIndexOf(':');
            if (port >= 0)
            {
                rest = rest.Substring(0, port);
            }
            return rest;
        }

        static string Authority(string uri)
        {
            string scheme = Scheme(uri);
            if (scheme == null)
            {
                return null;
            }
            string rest = uri.Substring(scheme.Length + 1);
            if (!rest.StartsWith("//"))
            {
                return null;
            }
            rest = rest.Substring(2);
            int end = rest.IndexOfAny(new[] { '/', '?', '#' });
            return end < 0 ? rest : rest.Substring(0, end);
        }

        public static string Path(string uri)
        {
            string scheme = Scheme(uri);
            if (scheme == null)
            {
                return null;
            }
            string rest = uri.Substring(scheme.Length + 1);
            if (rest.StartsWith("//"))
            {
                rest = rest.Substring(2);
                int slash = rest.IndexOfAny(new[] { '/', '?', '#' });
                if (slash < 0)
                {
                    return "";
                }
                rest = rest.Substring(slash);
            }
            else if (!rest.StartsWith("/"))
            {
                return null;
            }
            int end = rest.IndexOfAny(new[] { '?', '#' });
            return Uri.UnescapeDataString(end < 0 ? rest : rest.Substring(0, end));
        }
    }

    /// <summary>The package name and version from Properties/AndroidManifest.xml.</summary>
    public static partial class AppManifest
    {
        public static List<string> Permissions { get; } = new List<string>();

        public static void Load(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            XDocument doc = XDocument.Load(path);
            XNamespace android = "http://schemas.android.com/apk/res/android";
            XElement root = doc.Root;
            if (root == null)
            {
                return;
            }
            string package = (string)root.Attribute("package");
            if (!string.IsNullOrEmpty(package))
            {
                Host.PackageName = package;
            }
            string versionName = (string)root.Attribute(android + "versionName");
            if (!string.IsNullOrEmpty(versionName))
            {
                Host.VersionName = versionName;
            }
            int code;
            if (int.TryParse((string)root.Attribute(android + "versionCode"), out code))
            {
                Host.VersionCode = code;
            }
            Permissions.Clear();
            foreach (XElement use in root.Elements("uses-permission"))
            {
                string name = (string)use.Attribute(android + "name");
                if (name != null)
                {
                    Permissions.Add(name);
                }
            }
        }
    }
}
