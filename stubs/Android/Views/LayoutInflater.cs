// Stands in for Android.Views.LayoutInflater (Xamarin.Android): builds the view tree of a Resources/layout XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidStandIn;

namespace Android.Views
{
    [JavaName("android.view.LayoutInflater")]
    public partial class LayoutInflater : Java.Lang.Object
    {
        /// <summary>
        /// Builds view trees from layout XML files read from disk, parsing each file once and
        /// keeping it per resource ID. Inflate loads the root element and creates its view.
        /// InflateChildren then walks the child elements: it handles requestFocus, tag, include,
        /// merge and fragment elements itself, and otherwise creates one view per element, fills in
        /// its children and adds it to the parent. CreateView resolves an element name to a type
        /// through ViewTypes. ViewTypes tries the framework namespaces, then JavaName and Register
        /// names from this assembly and the app's, then the app's C# full names, and caches the
        /// results, misses included.
        /// </summary>
        const string AndroidNs = "http://schemas.android.com/apk/res/android";

        readonly Context context;

        public LayoutInflater(Context context)
        {
            this.context = context;
        }

        protected LayoutInflater(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public static LayoutInflater From(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            return new LayoutInflater(context);
        }

        public Context Context => context;

        public virtual LayoutInflater CloneInContext(Context newContext)
        {
            return new LayoutInflater(newContext);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>Builds the tree of layout <paramref name="resource"/>; with a root, the top view gets the root's layout params, and is added to it if attachToRoot (then the root is returned).</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            XmlElement top = LoadLayout(resource);
            if (top.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                // Passing false leaves the merge's direct children without DispatchFinishInflate,
                // though their own descendants still get it through the recursion. On Android,
                // every view inflated under a merge root still gets onFinishInflate after its
                // children; only the root is skipped.
                InflateChildren(top, root, false);
                root.ScheduleGlobalLayout();
                return root;
            }
            View view = CreateView(top, root);
            XmlAttributeSet attrs = AttributesOf(top);
            ViewGroup.LayoutParams lp = null;
            if (root != null)
            {
                lp = root.GenerateLayoutParams(attrs);
                if (!attachToRoot)
                {
                    view.SetLayoutParamsSilently(lp);
                }
            }
            if (view is ViewGroup group)
            {
                InflateChildren(top, group, true);
            }
            view.DispatchFinishInflate();
            if (root != null && attachToRoot)
            {
                root.AddView(view, lp);
                return root;
            }
            view.ScheduleGlobalLayout();
            return view;
        }

        static readonly Dictionary<int, XmlDocument> parsed = new Dictionary<int, XmlDocument>();

        /// <summary>The root element of a layout file (found through the resource index; parsed once).</summary>
        static XmlElement LoadLayout(int resource)
        {
            lock (parsed)
            {
                if (parsed.TryGetValue(resource, out XmlDocument cached))
                {
                    return cached.DocumentElement;
                }
            }
            // Reads a plain XML file on disk named by the resource index; Android reads the
            // compiled layout XML from the app's resources instead.
            string path = Res.FilePath(resource);
            if (path == null || !File.Exists(path))
            {
                throw new InvalidOperationException("Layout resource ID #0x" + resource.ToString("x") + " (" + Res.NameOf(resource) + ") has no file");
            }
            var doc = new XmlDocument();
            doc.Load(path);
            lock (parsed)
            {
                parsed[resource] = doc;
            }
            return doc.DocumentElement;
        }

        void InflateChildren(XmlElement parentElement, ViewGroup parent, bool finishInflate)
        {
            foreach (XmlNode node in parentElement.ChildNodes)
            {
                if (!(node is XmlElement element))
                {
                    continue;
                }
                switch (element.LocalName)
                {
                    case "requestFocus":
                        parent.RequestFocus();
                        continue;
                    case "tag":
                        {
                            string key = element.GetAttribute("id", AndroidNs);
                            string value = element.GetAttribute("value", AndroidNs);
                            parent.SetTag(Res.IdOf(key), new Java.Lang.String(Res.Resolve(value)));
                            continue;
                        }
                    case "include":
                        InflateInclude(element, parent);
                        continue;
                    case "merge":
                        throw new InvalidOperationException("<merge /> must be the root element");
                    case "fragment":
                        {
                            XmlAttributeSet fattrs = AttributesOf(element);
                            View fview = FragmentInflation.Inflate(context, fattrs, parent);
                            if (fview != null)
                            {
                                if (fview.Parent == null)
                                {
                                    parent.AddView(fview, parent.GenerateLayoutParams(fattrs));
                                }
                                string idRef = fattrs.Get("id");
                                if (!string.IsNullOrEmpty(idRef) && fview.Id == View.NoId)
                                {
                                    fview.Id = Res.IdOf(idRef);
                                }
                            }
                            continue;
                        }
                }
                View view = CreateView(element, parent);
                XmlAttributeSet attrs = AttributesOf(element);
                ViewGroup.LayoutParams lp = parent.GenerateLayoutParams(attrs);
                if (view is ViewGroup group)
                {
                    InflateChildren(element, group, true);
                }
                if (finishInflate)
                {
                    view.DispatchFinishInflate();
                }
                parent.AddView(view, lp);
            }
        }

        void InflateInclude(XmlElement element, ViewGroup parent)
        {
            string layoutRef = element.GetAttribute("layout");
            if (string.IsNullOrEmpty(layoutRef))
            {
                layoutRef = element.GetAttribute("layout", AndroidNs);
            }
            int layoutId = Res.IdOf(layoutRef);
            if (layoutId == 0)
            {
                throw new InvalidOperationException("<include> with an unknown layout: " + layoutRef);
            }
            XmlElement top = LoadLayout(layoutId);
            if (top.LocalName == "merge")
            {
                InflateChildren(top, parent, true);
                return;
            }
            View view = CreateView(top, parent);
            XmlAttributeSet includeAttrs = AttributesOf(element);
            XmlAttributeSet topAttrs = AttributesOf(top);
            ViewGroup.LayoutParams lp;
            // The include's layout_* attributes win only if it gives both sizes, as on Android.
            if (!string.IsNullOrEmpty(includeAttrs.Get("layout_width")) && !string.IsNullOrEmpty(includeAttrs.Get("layout_height")))
            {
                lp = parent.GenerateLayoutParams(includeAttrs);
            }
            else
            {
                lp = parent.GenerateLayoutParams(topAttrs);
            }
            if (view is ViewGroup group)
            {
                InflateChildren(top, group, true);
            }
            string id = includeAttrs.Get("id");
            if (!string.IsNullOrEmpty(id))
            {
                view.Id = Res.IdOf(id);
            }
            string visibility = includeAttrs.Get("visibility");
            if (!string.IsNullOrEmpty(visibility))
            {
                switch (visibility.Trim())
                {
                    case "gone":
                        view.Visibility = ViewStates.Gone;
                        break;
                    case "invisible":
                        view.Visibility = ViewStates.Invisible;
                        break;
                    default:
                        view.Visibility = ViewStates.Visible;
                        break;
                }
            }
            // Here the included view's finish-inflate call comes after its id and visibility are
            // set. Android calls onFinishInflate on it while inflating its children, before the
            // include's id and visibility are applied.
            view.DispatchFinishInflate();
            parent.AddView(view, lp);
        }

        /// <summary>The attributes of an element by local name (prefixes dropped; android: wins over app: on a clash).</summary>
        internal static XmlAttributeSet AttributesOf(XmlElement element)
        {
            var values = new List<KeyValuePair<string, string>>();
            var seen = new Dictionary<string, int>();
            foreach (XmlAttribute a in element.Attributes)
            {
                if (a.Prefix == "xmlns" || a.LocalName == "xmlns")
                {
                    continue;
                }
                string name = a.LocalName;
                if (seen.TryGetValue(name, out int index))
                {
                    if (a.NamespaceURI == AndroidNs)
                    {
                        values[index] = new KeyValuePair<string, string>(name, a.Value);
                    }
                    continue;
                }
                seen[name] = values.Count;
                values.Add(new KeyValuePair<string, string>(name, a.Value));
            }
            return StandInAttributes.Create(element.LocalName, values);
        }

        /// <summary>Makes the view of one element through its (Context, IAttributeSet) constructor.</summary>
        View CreateView(XmlElement element, ViewGroup parent)
        {
            string name = element.LocalName;
            if (name == "view")
            {
                name = element.GetAttribute("class");
            }
            XmlAttributeSet attrs = AttributesOf(element);
            Type type = ViewTypes.Find(name);
            if (type == null)
            {
                throw new InvalidOperationException("Binary XML file: Error inflating class " + name + " (no such view class in the stand-in or the app)");
            }
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(Context), typeof(IAttributeSet) }, null);
            object view;
            try
            {
                if (ctor != null)
                {
                    view = ctor.Invoke(new object[] { context, attrs });
                }
                else
                {
                    // Falling back to a (Context) constructor drops the element's attributes.
                    // Android requires the (Context, AttributeSet) constructor and fails the
                    // inflation without it.
                    ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                        new[] { typeof(Context) }, null);
                    if (ctor == null)
                    {
                        throw new InvalidOperationException("Error inflating class " + name + ": " + type.FullName + " has no (Context, IAttributeSet) constructor");
                    }
                    view = ctor.Invoke(new object[] { context });
                }
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new InvalidOperationException("Binary XML file: Error inflating class " + name, e.InnerException);
            }
            return (View)view;
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>Finds the view class of a layout element name.</summary>
    static partial class ViewTypes
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
        static Dictionary<string, Type> javaNames;
        static readonly string[] frameworkNamespaces = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (gate)
            {
                if (cache.TryGetValue(name, out Type cached))
                {
                    return cached;
                }
                Type type = Lookup(name);
                cache[name] = type;
                return type;
            }
        }

        static Type Lookup(string name)
        {
            Assembly stubs = typeof(ViewTypes).Assembly;
            if (name.IndexOf('.') < 0)
            {
                foreach (string ns in frameworkNamespaces)
                {
                    Type t = stubs.GetType(ns + name);
                    if (t != null && typeof(Android.Views.View).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
            }
            if (javaNames == null)
            {
                javaNames = new Dictionary<string, Type>(StringComparer.Ordinal);
                IndexJavaNames(stubs);
                if (Host.AppAssembly != null && Host.AppAssembly != stubs)
                {
                    IndexJavaNames(Host.AppAssembly);
                }
            }
            if (javaNames.TryGetValue(name, out Type byJava))
            {
                return byJava;
            }
            // The app's own views: by C# full name (the Java name is the namespace lowercased, then the class name).
            Assembly app = Host.AppAssembly;
            if (app != null)
            {
                Type t = app.GetType(name);
                if (t != null)
                {
                    return t;
                }
                foreach (Type candidate in SafeTypes(app))
                {
                    if (candidate.FullName != null && string.Equals(candidate.FullName.Replace('+', '$'), name, StringComparison.OrdinalIgnoreCase)
                        && typeof(Android.Views.View).IsAssignableFrom(candidate))
                    {
                        return candidate;
                    }
                }
            }
            // Plain full names of the stand-in's classes (android.widget.TextView written in full).
            foreach (string prefix in new[] { "android.widget.", "android.view.", "android.webkit." })
            {
                if (name.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return Lookup(name.Substring(prefix.Length));
                }
            }
            return null;
        }

        static void IndexJavaNames(Assembly assembly)
        {
            foreach (Type t in SafeTypes(assembly))
            {
                if (!typeof(Android.Views.View).IsAssignableFrom(t))
                {
                    continue;
                }
                foreach (JavaNameAttribute a in t.GetCustomAttributes<JavaNameAttribute>(false))
                {
                    if (!javaNames.ContainsKey(a.Name))
                    {
                        javaNames[a.Name] = t;
                    }
                }
                foreach (Android.Runtime.RegisterAttribute r in t.GetCustomAttributes<Android.Runtime.RegisterAttribute>(false))
                {
                    string javaName = r.Name?.Replace('/', '.');
                    if (!string.IsNullOrEmpty(javaName) && !javaNames.ContainsKey(javaName))
                    {
                        javaNames[javaName] = t;
                    }
                }
            }
        }

        static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
