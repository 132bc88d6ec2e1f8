// Stands in for the <fragment android:name=…> element of layouts (FragmentManager's onCreateView for inflated fragments).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidStandIn
{
    public static partial class FragmentInflation
    {
        private static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();

        /// <summary>The fragments whose OnCreateView is running (innermost last): a nested &lt;fragment&gt; goes to its child manager.</summary>
        [ThreadStatic]
        private static List<IHostedFragment> _creating;

        internal static void PushCreating(IHostedFragment fragment)
        {
            (_creating ??= new List<IHostedFragment>()).Add(fragment);
        }

        internal static void PopCreating()
        {
            _creating.RemoveAt(_creating.Count - 1);
        }

        /// <summary>
        /// Makes the fragment a &lt;fragment&gt; element names (android:name or class: app type by C# or Java name),
        /// adds it to the manager of the activity (or of the fragment whose view is being made) and returns its view.
        /// </summary>
        public static View Inflate(Context context, IAttributeSet attrs, ViewGroup parent)
        {
            var xml = attrs as XmlAttributeSet;
            // android:name is read before class here; Android's FragmentManager reads the class
            // attribute first and uses android:name only when class is missing, so the two differ
            // when an element has both.
            string name = xml?.Get("name");
            if (string.IsNullOrEmpty(name))
            {
                name = xml?.Get("class");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new InvalidOperationException("<fragment> without android:name or class");
            }
            string idRef = xml.Get("id");
            int id = string.IsNullOrEmpty(idRef) ? 0 : Res.IdOf(idRef);
            string tag = xml.Get("tag");
            int containerId = parent?.Id ?? 0;
            if (containerId == View.NoId)
            {
                containerId = 0;
            }
            if (id == 0 && tag == null && containerId == 0)
            {
                throw new ArgumentException("Must specify unique android:id, android:tag, or have a parent with an id for " + name);
            }

            Type type = FindType(name);
            if (type == null)
            {
                throw new InvalidOperationException("Unable to instantiate fragment " + name + ": class not found");
            }
            var activity = ActivityOf(context);
            if (activity == null)
            {
                throw new InvalidOperationException("<fragment> " + name + " inflated outside an activity");
            }

            bool support = typeof(Android.Support.V4.App.Fragment).IsAssignableFrom(type);
            FragmentManagerCore core = null;
            var creating = _creating != null && _creating.Count > 0 ? _creating[_creating.Count - 1] : null;
            if (creating != null && (creating is Android.Support.V4.App.Fragment) == support)
            {
                core = creating.Record.GetChildCore();
            }
            else if (support)
            {
                var fa = activity as Android.Support.V4.App.FragmentActivity;
                if (fa == null)
                {
                    throw new InvalidOperationException("Support fragment " + name + " needs a FragmentActivity");
                }
                core = fa.SupportFragmentManager.StandInCore;
            }
            else
            {
                core = activity.FragmentManager.StandInCore;
            }

            IHostedFragment fragment = null;
            if (id != 0)
            {
                fragment = core.FindById(id);
            }
            if (fragment == null && tag != null)
            {
                fragment = core.FindByTag(tag);
            }
            if (fragment == null && containerId != 0)
            {
                fragment = core.FindById(containerId);
            }
            // A fragment that already has a view is refused here; Android refuses a found fragment
            // only when it was already inflated in this layout, and otherwise reuses it, for
            // example one restored from saved state.
            if (fragment != null && fragment.Record.View != null)
            {
                // already inflated once (a second <fragment> with the same id, as Android refuses)
                throw new ArgumentException("Duplicate id 0x" + id.ToString("x") + ", tag " + tag + ", or parent id with another fragment for " + name);
            }
            if (fragment == null)
            {
                fragment = (IHostedFragment)Activator.CreateInstance(type);
            }
            var r = fragment.Record;
            r.FromLayout = true;
            r.Id = id != 0 ? id : containerId;
            r.ContainerId = containerId;
            r.ExplicitContainer = parent;
            if (tag != null)
            {
                r.Tag = tag;
            }
            core.AddFragment(fragment);
            if (r.State < FragState.Created)
            {
                core.MoveToState(fragment, FragState.Created);
            }
            if (r.View == null)
            {
                core.MakeView(fragment);
            }
            if (r.View == null)
            {
                throw new InvalidOperationException("Fragment " + name + " did not create a view.");
            }
            // The view keeps an id of its own, and the tag is never put on the view; Android sets
            // android:id on the fragment's view whenever it is given, and sets the tag when the
            // view has none.
            if (!string.IsNullOrEmpty(idRef) && r.View.Id == View.NoId)
            {
                r.View.Id = id;
            }
            return r.View;
        }

        private static Activity ActivityOf(Context context)
        {
            while (context != null)
            {
                if (context is Activity activity)
                {
                    return activity;
                }
                if (context is ContextWrapper wrapper && wrapper.BaseContext != null && wrapper.BaseContext != context)
                {
                    context = wrapper.BaseContext;
                }
                else
                {
                    break;
                }
            }
            return Host.TopActivity;
        }

        /// <summary>A fragment class by C# full name or Java name (the [Register]/lower-cased-namespace form), in the app or the stand-in.</summary>
        internal static Type FindType(string name)
        {
            return Types.GetOrAdd(name, n =>
            {
                var assemblies = new List<Assembly>();
                if (Host.AppAssembly != null)
                {
                    assemblies.Add(Host.AppAssembly);
                }
                assemblies.Add(typeof(FragmentInflation).Assembly);
                foreach (var assembly in assemblies)
                {
                    var t = assembly.GetType(n, false);
                    if (t != null)
                    {
                        return t;
                    }
                }
                string javaName = n.Replace('.', '/');
                foreach (var assembly in assemblies)
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }
                    foreach (var t in types)
                    {
                        if (!t.IsClass || t.IsAbstract)
                        {
                            continue;
                        }
                        if (!typeof(IHostedFragment).IsAssignableFrom(t))
                        {
                            continue;
                        }
                        if (string.Equals(Jni.JavaNameOf(t), javaName, StringComparison.Ordinal)
                            || string.Equals(t.FullName, n, StringComparison.OrdinalIgnoreCase))
                        {
                            return t;
                        }
                    }
                }
                return null;
            });
        }
    }
}
