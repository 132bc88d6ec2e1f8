// Stands in for Android's resource table (what aapt compiles into resources.arsc): ids and names from the app's Resource class, values from Resources/values/*.xml, files from Resources/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace AndroidStandIn
{
    public static partial class Res
    {
        // Xamarin's nested class names of Resource -> aapt's resource types.
        static readonly Dictionary<string, string> typeNames = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "Id", "id" }, { "Layout", "layout" }, { "String", "string" }, { "Drawable", "drawable" }, { "Color", "color" },
            { "Dimension", "dimen" }, { "Menu", "menu" }, { "Mipmap", "mipmap" }, { "Style", "style" }, { "Array", "array" },
            { "Animation", "anim" }, { "Animator", "animator" }, { "Raw", "raw" }, { "Plurals", "plurals" }, { "Xml", "xml" },
            { "Attribute", "attr" }, { "Boolean", "bool" }, { "Integer", "integer" }, { "Font", "font" },
            { "Interpolator", "interpolator" }, { "Transition", "transition" },
        };

        // The texts of the framework strings the app names (android.R.string.*).
        static readonly Dictionary<string, string> frameworkStrings = new Dictionary<string, string>
        {
            { "ok", "OK" }, { "cancel", "Cancel" }, { "yes", "Yes" }, { "no", "No" },
        };

        static readonly object gate = new object();
        static Dictionary<string, Dictionary<string, int>> ids = NewIndex();
        static Dictionary<string, Dictionary<string, int>> frameworkIds = NewIndex();
        static Dictionary<int, KeyValuePair<string, string>> names = new Dictionary<int, KeyValuePair<string, string>>();
        static Dictionary<string, Dictionary<string, XElement>> values = NewValues();
        static int nextDynamicId = 0x7f7f0000;
        static string resourcesDir;
        static string frameworkDir;

        static Res()
        {
            IndexClass(typeof(Android.Resource), frameworkIds);
            AddFrameworkNames();
        }

        static void AddFrameworkNames()
        {
            foreach (var type in frameworkIds)
            {
                foreach (var entry in type.Value)
                {
                    names[entry.Value] = new KeyValuePair<string, string>(type.Key, "android:" + FrameworkResourceName(type.Key, entry.Key));
                }
            }
        }

        /// <summary>The app's package name (from Properties/AndroidManifest.xml beside the resources).</summary>
        public static string PackageName { get; private set; } = "nl.gartaNia.selmeTia";

        /// <summary>The folder the resources were loaded from.</summary>
        public static string ResourcesDir
        {
            get { return resourcesDir; }
        }

        static Dictionary<string, Dictionary<string, int>> NewIndex()
        {
            return new Dictionary<string, Dictionary<string, int>>(StringComparer.Ordinal);
        }

        static Dictionary<string, Dictionary<string, XElement>> NewValues()
        {
            return new Dictionary<string, Dictionary<string, XElement>>(StringComparer.Ordinal);
        }

        public static void Load(Assembly appAssembly, string resourcesDir)
        {
            lock (gate)
            {
                ids = NewIndex();
                names = new Dictionary<int, KeyValuePair<string, string>>();
                values = NewValues();
                Res.resourcesDir = resourcesDir;
                Type resource = FindResourceClass(appAssembly);
                if (resource != null)
                {
                    IndexClass(resource, ids);
                }
                AddFrameworkNames();
                foreach (var type in ids)
                {
                    foreach (var entry in type.Value)
                    {
                        names[entry.Value] = new KeyValuePair<string, string>(type.Key, entry.Key);
                    }
                }
                if (resourcesDir != null && Directory.Exists(resourcesDir))
                {
                    ReadValues(Path.Combine(resourcesDir, "values"));
                    // Only the default values folder and folders whose names start with values-nl
                    // are read, the latter afterwards so their entries replace same-named defaults
                    // whatever the device locale, whereas Android picks the values folder that
                    // best matches the current configuration.
                    foreach (string dir in Directory.GetDirectories(resourcesDir, "values-nl*"))
                    {
                        ReadValues(dir);
                    }
                    string manifest = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(resourcesDir)), "Properties", "AndroidManifest.xml");
                    if (File.Exists(manifest))
                    {
                        string package = (string)XDocument.Load(manifest).Root.Attribute("package");
                        if (!string.IsNullOrEmpty(package))
                        {
                            PackageName = package;
                        }
                    }
                }
            }
        }

        static Type FindResourceClass(Assembly appAssembly)
        {
            if (appAssembly == null)
            {
                return null;
            }
            Type resource = appAssembly.GetType("SelmeTia.Droid.Resource");
            if (resource != null)
            {
                return resource;
            }
            Type[] types;
            try
            {
                types = appAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("Id") != null && t.Namespace != "Android");
        }

        static void IndexClass(Type resource, Dictionary<string, Dictionary<string, int>> index)
        {
            foreach (Type nested in resource.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!typeNames.TryGetValue(nested.Name, out string type))
                {
                    continue;
                }
                if (!index.TryGetValue(type, out Dictionary<string, int> byName))
                {
                    byName = new Dictionary<string, int>(StringComparer.Ordinal);
                    index[type] = byName;
                }
                foreach (FieldInfo field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.FieldType != typeof(int))
                    {
                        continue;
                    }
                    object value = field.IsLiteral ? field.GetRawConstantValue() : field.GetValue(null);
                    byName[field.Name] = (int)value;
                }
            }
        }

        static void ReadValues(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                XDocument doc;
                try
                {
                    doc = XDocument.Load(file, LoadOptions.PreserveWhitespace);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Res: cannot read " + file + ": " + e.Message);
                    continue;
                }
                foreach (XElement element in doc.Root.Elements())
                {
                    string name = (string)element.Attribute("name");
                    if (name == null)
                    {
                        continue;
                    }
                    string type = element.Name.LocalName;
                    switch (type)
                    {
                        case "string-array":
                        case "integer-array":
                            type = "array";
                            break;
                        case "item":
                            type = (string)element.Attribute("type") ?? "item";
                            break;
                        case "public":
                        case "declare-styleable":
                        case "eat-comment":
                            continue;
                    }
                    if (!values.TryGetValue(type, out Dictionary<string, XElement> byName))
                    {
                        byName = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
                        values[type] = byName;
                    }
                    byName[NormalName(name)] = element;
                }
            }
        }

        static string NormalName(string name)
        {
            return name.Replace('.', '_');
        }

        static int Find(Dictionary<string, Dictionary<string, int>> index, string type, string name)
        {
            if (type == null || name == null || !index.TryGetValue(type, out Dictionary<string, int> byName))
            {
                return 0;
            }
            name = NormalName(name);
            if (byName.TryGetValue(name, out int id))
            {
                return id;
            }
            // This case-insensitive fallback lets a name that differs only in case still find an
            // id, and the values read from XML are keyed case-insensitively too, whereas Android's
            // resource names are case-sensitive.
            foreach (var entry in byName)
            {
                if (string.Equals(entry.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Value;
                }
            }
            return 0;
        }

        /// <summary>The id of an app resource (aapt type name, resource name), 0 if there is none.</summary>
        public static int Id(string type, string name)
        {
            lock (gate)
            {
                if (name != null && name.StartsWith("android:", StringComparison.Ordinal))
                {
                    return Find(frameworkIds, type, name.Substring(8));
                }
                return Find(ids, type, name);
            }
        }

        /// <summary>The id of a framework resource (android.R.type.name), 0 if there is none.</summary>
        public static int FrameworkId(string type, string name)
        {
            lock (gate)
            {
                return Find(frameworkIds, type, name);
            }
        }

        public static bool IsFramework(int id)
        {
            return ((uint)id >> 24) == 0x01;
        }

        /// <summary>The aapt type of an id ("id", "layout", "string" …), null if unknown.</summary>
        public static string TypeOf(int id)
        {
            lock (gate)
            {
                return names.TryGetValue(id, out KeyValuePair<string, string> entry) ? entry.Key : null;
            }
        }

        /// <summary>The resource name of an id as the code names it ("btnSave"; framework ones as Android names them: "android:text1"), null if unknown.</summary>
        public static string NameOf(int id)
        {
            lock (gate)
            {
                return names.TryGetValue(id, out KeyValuePair<string, string> entry) ? entry.Value : null;
            }
        }

        /// <summary>Android's full name of a resource: "package:type/name".</summary>
        public static string FullNameOf(int id)
        {
            string type = TypeOf(id);
            string name = NameOf(id);
            if (type == null || name == null)
            {
                return null;
            }
            if (name.StartsWith("android:", StringComparison.Ordinal))
            {
                return "android:" + type + "/" + name.Substring(8);
            }
            return PackageName + ":" + type + "/" + name;
        }

        // Xamarin's framework names are PascalCase (SimpleListItem1); Android's are snake case (simple_list_item_1).
        static string FrameworkResourceName(string type, string name)
        {
            if (name == "SimpleSpinnerDropDownItem")
            {
                return "simple_spinner_dropdown_item";
            }
            if (name.Contains('_') || name.Length == 0 || char.IsLower(name[0]))
            {
                return name;
            }
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i > 0 && (char.IsUpper(c) || (type == "layout" && char.IsDigit(c) && !char.IsDigit(name[i - 1]))))
                {
                    sb.Append('_');
                }
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        static int FrameworkIdBySnakeName(string type, string name)
        {
            if (!frameworkIds.TryGetValue(type, out Dictionary<string, int> byName))
            {
                return 0;
            }
            foreach (var entry in byName)
            {
                if (FrameworkResourceName(type, entry.Key) == name || string.Equals(entry.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Value;
                }
            }
            return 0;
        }

        /// <summary>The file of a file-based resource (layout, menu, xml, drawable, raw …), null if none.</summary>
        public static string FilePath(int id)
        {
            string type = TypeOf(id);
            string name = NameOf(id);
            if (type == null || name == null)
            {
                return null;
            }
            if (name.StartsWith("android:", StringComparison.Ordinal))
            {
                return FrameworkFile(type, name.Substring(8));
            }
            return FindFile(type, name);
        }

        static string FindFile(string type, string name)
        {
            if (resourcesDir == null || !Directory.Exists(resourcesDir))
            {
                return null;
            }
            string found = null;
            // Qualifiers such as -land or -v21 are not weighed against a device configuration as
            // Android does: the folders of the type are tried shortest name first, so a bare
            // folder comes first, and a case-insensitive match in an earlier folder beats an exact
            // one in a later folder.
            foreach (string dir in Directory.GetDirectories(resourcesDir).OrderBy(d => d.Length))
            {
                string folder = Path.GetFileName(dir);
                string folderType = folder.Split('-')[0];
                if (!string.Equals(folderType, type, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (string file in Directory.GetFiles(dir))
                {
                    string fileName = Path.GetFileName(file);
                    int dot = fileName.IndexOf('.');
                    string baseName = dot < 0 ? fileName : fileName.Substring(0, dot);
                    if (baseName == name)
                    {
                        return file;
                    }
                    if (found == null && string.Equals(baseName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        found = file;
                    }
                }
                if (found != null)
                {
                    return found;
                }
            }
            return found;
        }

        // The framework layouts the app inflates, written out once as plain layout XML.
        static string FrameworkFile(string type, string name)
        {
            string xml = null;
            if (type == "layout")
            {
                // Only these framework layouts exist here, each a single TextView or two TextViews
                // in a LinearLayout; any other framework layout or type gives null, whereas
                // Android supplies every one.
                switch (name)
                {
                    case "simple_list_item_1":
                    case "simple_spinner_item":
                    case "simple_spinner_dropdown_item":
                    case "simple_dropdown_item_1line":
                        xml = "<TextView xmlns:android=\"http://schemas.android.com/apk/res/android\" android:id=\"@android:id/text1\" android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\" />";
                        break;
                    case "simple_list_item_2":
                        xml = "<LinearLayout xmlns:android=\"http://schemas.android.com/apk/res/android\" android:orientation=\"vertical\" android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\"><TextView android:id=\"@android:id/text1\" android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\" /><TextView android:id=\"@android:id/text2\" android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\" /></LinearLayout>";
                        break;
                }
            }
            if (xml == null)
            {
                return null;
            }
            lock (gate)
            {
                if (frameworkDir == null)
                {
                    frameworkDir = Path.Combine(Path.GetTempPath(), "selmetia-android-framework-res");
                }
                string dir = Path.Combine(frameworkDir, type);
                Directory.CreateDirectory(dir);
                string path = Path.Combine(dir, name + ".xml");
                string content = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + xml + "\n";
                if (!File.Exists(path) || File.ReadAllText(path) != content)
                {
                    // Written aside under a name of its own and moved, so that processes and phones reading or writing it at the same time see a whole file.
                    string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
                    File.WriteAllText(temp, content);
                    File.Move(temp, path, true);
                }
                return path;
            }
        }

        static XElement Value(string type, string name)
        {
            lock (gate)
            {
                if (name != null && values.TryGetValue(type, out Dictionary<string, XElement> byName) && byName.TryGetValue(NormalName(name), out XElement e))
                {
                    return e;
                }
            }
            return null;
        }

        static XElement ValueOf(int id, string type)
        {
            string name = NameOf(id);
            string actual = TypeOf(id);
            if (name == null || (type != null && actual != type))
            {
                return null;
            }
            return Value(actual, name);
        }

        /// <summary>The text of a string resource, with Android's escapes undone.</summary>
        public static string GetString(int id)
        {
            string name = NameOf(id);
            if (name == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            }
            if (name.StartsWith("android:", StringComparison.Ordinal))
            {
                string snake = name.Substring(8);
                // A framework string missing from the small table comes back as its own snake-case
                // name, whereas Android returns the system's text for it.
                return frameworkStrings.TryGetValue(snake, out string text) ? text : snake;
            }
            XElement e = Value("string", name);
            if (e == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x") + " (" + name + ")");
            }
            return ItemText(e);
        }

        // The text of a <string> or <item>: a reference is followed, else the escapes are undone.
        static string ItemText(XElement e)
        {
            string raw = e.Value;
            string trimmed = raw.Trim();
            if (trimmed.StartsWith("@", StringComparison.Ordinal) && !trimmed.Contains(' '))
            {
                return Resolve(trimmed);
            }
            return Unescape(raw);
        }

        /// <summary>Undoes aapt's string processing: quotes keep white space, otherwise runs collapse; \n, \t, \', \", \\, \@, \uXXXX.</summary>
        public static string Unescape(string raw)
        {
            if (raw == null)
            {
                return null;
            }
            var sb = new StringBuilder();
            bool quoted = false;
            bool space = false;
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c == '\\' && i + 1 < raw.Length)
                {
                    char n = raw[++i];
                    space = false;
                    switch (n)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            if (i + 4 < raw.Length && int.TryParse(raw.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code))
                            {
                                sb.Append((char)code);
                                i += 4;
                            }
                            else
                            {
                                sb.Append('u');
                            }
                            break;
                        default: sb.Append(n); break;
                    }
                    continue;
                }
                if (c == '"')
                {
                    quoted = !quoted;
                    space = false;
                    continue;
                }
                if (!quoted && char.IsWhiteSpace(c))
                {
                    if (!space)
                    {
                        sb.Append(' ');
                        space = true;
                    }
                    continue;
                }
                space = false;
                sb.Append(c);
            }
            string text = sb.ToString();
            return raw.Contains('"') ? text.Trim(' ') : text.Trim();
        }

        /// <summary>The items of a string-array (or array) resource, references followed.</summary>
        public static string[] GetStringArray(int id)
        {
            XElement e = ValueOf(id, "array");
            if (e == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Array resource ID #0x" + id.ToString("x"));
            }
            return e.Elements("item").Select(ItemText).ToArray();
        }

        /// <summary>The raw items of an array resource (references such as "@drawable/x" kept), for TypedArray.</summary>
        public static string[] GetArrayItems(int id)
        {
            XElement e = ValueOf(id, "array");
            if (e == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Array resource ID #0x" + id.ToString("x"));
            }
            return e.Elements("item").Select(i => i.Value.Trim()).ToArray();
        }

        /// <summary>The plural form for a count, as Dutch and English choose it ("one" for 1, "other" else).</summary>
        public static string GetQuantityString(int id, int quantity)
        {
            XElement e = ValueOf(id, "plurals");
            if (e == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Plural resource ID #0x" + id.ToString("x"));
            }
            // A count of 0 asks for a zero item here, while Android's plural rules for English and
            // Dutch put 0 in the other category and ignore a zero item; when none matches, the
            // search falls back to other and then to the first item.
            string wanted = quantity == 1 ? "one" : quantity == 0 ? "zero" : "other";
            XElement item = e.Elements("item").FirstOrDefault(i => (string)i.Attribute("quantity") == wanted)
                ?? e.Elements("item").FirstOrDefault(i => (string)i.Attribute("quantity") == "other")
                ?? e.Elements("item").FirstOrDefault();
            return item == null ? string.Empty : ItemText(item);
        }

        /// <summary>A colour resource as ARGB (a colour state list gives its default colour).</summary>
        public static int GetColor(int id)
        {
            string name = NameOf(id);
            if (name == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Color resource ID #0x" + id.ToString("x"));
            }
            if (name.StartsWith("android:", StringComparison.Ordinal))
            {
                string snake = name.Substring(8);
                switch (snake)
                {
                    case "transparent": return 0;
                    case "black": return unchecked((int)0xFF000000);
                    case "white": return unchecked((int)0xFFFFFFFF);
                    // Only transparent, black and white have their real values; every other
                    // framework colour comes out opaque black here, unlike Android, which gives
                    // each its own value.
                    default: return unchecked((int)0xFF000000);
                }
            }
            XElement e = Value("color", name);
            if (e != null)
            {
                return ParseColorValue(e.Value.Trim());
            }
            string file = FindFile("color", name);
            if (file != null)
            {
                XNamespace android = "http://schemas.android.com/apk/res/android";
                XElement root = XDocument.Load(file).Root;
                XElement item = root.Elements("item").LastOrDefault(i => !i.Attributes().Any(a => a.Name.LocalName.StartsWith("state_", StringComparison.Ordinal)))
                    ?? root.Elements("item").LastOrDefault();
                string color = item == null ? null : (string)item.Attribute(android + "color");
                if (color != null)
                {
                    return ParseColorValue(color);
                }
            }
            throw new Android.Content.Res.Resources.NotFoundException("Color resource ID #0x" + id.ToString("x") + " (" + name + ")");
        }

        static int ParseColorValue(string value)
        {
            if (value.StartsWith("@", StringComparison.Ordinal) || value.StartsWith("?", StringComparison.Ordinal))
            {
                int referenced = IdOf(value);
                return referenced == 0 ? unchecked((int)0xFF000000) : GetColor(referenced);
            }
            return ParseColor(value);
        }

        /// <summary>Parses "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" into ARGB.</summary>
        public static int ParseColor(string value)
        {
            string hex = value.Trim().TrimStart('#');
            uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            switch (hex.Length)
            {
                case 3:
                    return unchecked((int)(0xFF000000 | Expand(v >> 8) << 16 | Expand((v >> 4) & 0xF) << 8 | Expand(v & 0xF)));
                case 4:
                    return unchecked((int)(Expand(v >> 12) << 24 | Expand((v >> 8) & 0xF) << 16 | Expand((v >> 4) & 0xF) << 8 | Expand(v & 0xF)));
                case 6:
                    return unchecked((int)(0xFF000000 | v));
                case 8:
                    return unchecked((int)v);
            }
            throw new ArgumentException("Unknown color: " + value);
        }

        static uint Expand(uint nibble)
        {
            return nibble << 4 | nibble;
        }

        /// <summary>The raw text of a simple value resource (dimen, integer, bool, color), null if none.</summary>
        public static string GetValue(int id)
        {
            string type = TypeOf(id);
            string name = NameOf(id);
            if (type == null || name == null)
            {
                return null;
            }
            XElement e = Value(type, name);
            return e == null ? null : e.Value.Trim();
        }

        /// <summary>"@string/x" → its text, "@android:string/ok" → "OK", "@color/x" or "@dimen/x" → its value; a literal stays as is.</summary>
        public static string Resolve(string value)
        {
            if (string.IsNullOrEmpty(value) || value[0] != '@' || value.StartsWith("@+", StringComparison.Ordinal))
            {
                return value;
            }
            int id = IdOf(value);
            if (id == 0)
            {
                return value;
            }
            string type = TypeOf(id);
            switch (type)
            {
                case "string":
                    return GetString(id);
                case "color":
                case "dimen":
                case "integer":
                case "bool":
                    return GetValue(id) ?? value;
            }
            return value;
        }

        /// <summary>"@+id/x", "@id/x", "@android:id/text1", "@menu/x", "@layout/x" … → the int id (0 if unknown; a new "@+id/x" gets one).</summary>
        public static int IdOf(string reference)
        {
            if (string.IsNullOrEmpty(reference))
            {
                return 0;
            }
            string r = reference.Trim();
            // A ? theme reference is parsed like an @ reference and gives the id of the named
            // resource itself, not the value the current theme sets for that attribute as Android
            // would.
            if (r[0] != '@' && r[0] != '?')
            {
                return 0;
            }
            bool create = r.StartsWith("@+", StringComparison.Ordinal);
            r = r.Substring(create ? 2 : 1);
            bool framework = false;
            int colon = r.IndexOf(':');
            int slash = r.IndexOf('/');
            if (colon >= 0 && (slash < 0 || colon < slash))
            {
                framework = r.Substring(0, colon) == "android";
                r = r.Substring(colon + 1);
                slash = r.IndexOf('/');
            }
            if (slash < 0)
            {
                return 0;
            }
            string type = r.Substring(0, slash);
            string name = r.Substring(slash + 1);
            lock (gate)
            {
                if (framework)
                {
                    int f = Find(frameworkIds, type, name);
                    return f != 0 ? f : FrameworkIdBySnakeName(type, name);
                }
                int id = Find(ids, type, name);
                if (id == 0 && create && type == "id")
                {
                    // An @+id name missing from the Resource class gets a new id at lookup time,
                    // counting up from 0x7f7f0000, and is kept for later lookups, so its value
                    // depends on the order of lookups, whereas aapt assigns every such id when the
                    // app is built.
                    id = nextDynamicId++;
                    if (!ids.TryGetValue("id", out Dictionary<string, int> byName))
                    {
                        byName = new Dictionary<string, int>(StringComparer.Ordinal);
                        ids["id"] = byName;
                    }
                    byName[name] = id;
                    names[id] = new KeyValuePair<string, string>("id", name);
                }
                return id;
            }
        }

        /// <summary>Formats a resource string's Java format (%s, %d, %1$s, %.2f, %%, %n) with the arguments.</summary>
        public static string Format(string format, params object[] args)
        {
            return JavaFormat.Format(format, args);
        }
    }
}
