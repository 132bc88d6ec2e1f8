// Stands in for Android.Content.Intent, ComponentName, IntentFilter and the activity flags: what to start or send, with its action, data, categories, component and extras.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        FromBackground = 0x4,
        DebugLogResolution = 0x8,
        ExcludeStoppedPackages = 0x10,
        IncludeStoppedPackages = 0x20,
        GrantPersistableUriPermission = 0x40,
        ClearTask = 0x8000,
        NoAnimation = 0x10000,
        ReorderToFront = 0x20000,
        NoUserAction = 0x40000,
        PreviousIsTop = 0x1000000,
        LaunchAdjacent = 0x1000,
        RetainInRecents = 0x2000,
        TaskOnHome = 0x4000,
        ForwardResult = 0x2000000,
        BroughtToFront = 0x400000,
        ResetTaskIfNeeded = 0x200000,
        LaunchedFromHistory = 0x100000,
        ClearWhenTaskReset = 0x80000,
        NewDocument = 0x80000,
        ExcludeFromRecents = 0x800000,
        MultipleTask = 0x8000000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
        ReceiverRegisteredOnly = 0x40000000,
    }

    public partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context pkg, string cls) : this(pkg?.PackageName ?? Host.PackageName, cls)
        {
        }

        public ComponentName(Context pkg, Java.Lang.Class cls) : this(pkg?.PackageName ?? Host.PackageName, cls.Name)
        {
            Type = cls.Type;
        }

        public ComponentName(Context pkg, Type cls) : this(pkg, Java.Lang.Class.FromType(cls))
        {
        }

        public string PackageName { get; }

        public string ClassName { get; }

        public string ShortClassName => ClassName != null && PackageName != null && ClassName.StartsWith(PackageName + ".") ? ClassName.Substring(PackageName.Length) : ClassName;

        /// <summary>The managed type the component names (null when it is not the app's).</summary>
        public Type Type { get; private set; }

        internal Type Resolve()
        {
            if (Type == null)
            {
                Type = Components.Find(ClassName);
            }
            return Type;
        }

        public string FlattenToString()
        {
            return PackageName + "/" + ClassName;
        }

        public string FlattenToShortString()
        {
            return PackageName + "/" + ShortClassName;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ComponentName;
            return other != null && other.PackageName == PackageName && other.ClassName == ClassName;
        }

        public override int GetHashCode()
        {
            return (ClassName ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return "ComponentInfo{" + FlattenToString() + "}";
        }
    }

    public partial class Intent : Java.Lang.Object, IParcelable, ICloneable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionEdit = "android.intent.action.EDIT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionLockedBootCompleted = "android.intent.action.LOCKED_BOOT_COMPLETED";
        public const string ActionCloseSystemDialogs = "android.intent.action.CLOSE_SYSTEM_DIALOGS";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";
        public const string ActionPackageReplaced = "android.intent.action.PACKAGE_REPLACED";
        public const string ActionTimezoneChanged = "android.intent.action.TIMEZONE_CHANGED";
        public const string ActionTimeChanged = "android.intent.action.TIME_SET";
        public const string ActionDateChanged = "android.intent.action.DATE_CHANGED";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraLocalOnly = "android.intent.extra.LOCAL_ONLY";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraPhoneNumber = "android.intent.extra.PHONE_NUMBER";

        Bundle extras;
        readonly List<string> categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public Intent(Context packageContext, Java.Lang.Class cls)
        {
            Component = new ComponentName(packageContext, cls);
        }

        public Intent(string action, Android.Net.Uri uri, Context packageContext, Type type) : this(packageContext, type)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// A null source gives an empty intent here, whereas Android's copy constructor throws on
        /// null.
        /// </summary>
        public Intent(Intent o)
        {
            if (o != null)
            {
                Action = o.Action;
                Data = o.Data;
                Type = o.Type;
                Package = o.Package;
                Component = o.Component;
                Flags = o.Flags;
                categories.AddRange(o.categories);
                if (o.extras != null)
                {
                    extras = new Bundle(o.extras);
                }
            }
        }

        public Intent(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();

        public string Type { get; set; }

        public string Package { get; set; }

        public ComponentName Component { get; set; }

        public ActivityFlags Flags { get; set; }

        public ICollection<string> Categories => categories.Count == 0 ? null : categories;

        /// <summary>The extras (null when none), as Android hands out a copy.</summary>
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        Bundle ExtrasForWrite
        {
            get
            {
                if (extras == null)
                {
                    extras = new Bundle();
                }
                return extras;
            }
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
            return this;
        }

        public Intent SetClass(Context packageContext, Java.Lang.Class cls)
        {
            Component = new ComponentName(packageContext, cls);
            return this;
        }

        public Intent SetClassName(Context packageContext, string className)
        {
            Component = new ComponentName(packageContext, className);
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            Component = new ComponentName(packageName, className);
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!categories.Contains(category))
            {
                categories.Add(category);
            }
            return this;
        }

        public void RemoveCategory(string category)
        {
            categories.Remove(category);
        }

        public bool HasCategory(string category)
        {
            return categories.Contains(category);
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, bool value) { ExtrasForWrite.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, int value) { ExtrasForWrite.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { ExtrasForWrite.PutLong(name, value); return this; }
        public Intent PutExtra(string name, float value) { ExtrasForWrite.PutFloat(name, value); return this; }
        public Intent PutExtra(string name, double value) { ExtrasForWrite.PutDouble(name, value); return this; }
        public Intent PutExtra(string name, short value) { ExtrasForWrite.Put(name, value); return this; }
        public Intent PutExtra(string name, char value) { ExtrasForWrite.Put(name, value); return this; }
        public Intent PutExtra(string name, sbyte value) { ExtrasForWrite.Put(name, value); return this; }
        public Intent PutExtra(string name, string value) { ExtrasForWrite.PutString(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { ExtrasForWrite.PutStringArray(name, value); return this; }
        public Intent PutExtra(string name, int[] value) { ExtrasForWrite.PutIntArray(name, value); return this; }
        public Intent PutExtra(string name, long[] value) { ExtrasForWrite.PutLongArray(name, value); return this; }
        public Intent PutExtra(string name, float[] value) { ExtrasForWrite.PutFloatArray(name, value); return this; }
        public Intent PutExtra(string name, double[] value) { ExtrasForWrite.Put(name, value); return this; }
        public Intent PutExtra(string name, bool[] value) { ExtrasForWrite.PutBooleanArray(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { ExtrasForWrite.PutBundle(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { ExtrasForWrite.PutParcelable(name, value); return this; }
        public Intent PutExtra(string name, Android.Net.Uri value) { ExtrasForWrite.Put(name, value); return this; }
        public Intent PutExtra(string name, IParcelable[] value) { ExtrasForWrite.Put(name, value); return this; }
        /// <summary>
        /// The text is stored as a plain string, so any styling spans are dropped, unlike Android,
        /// which keeps the CharSequence itself; GetCharSequenceExtra wraps that string again.
        /// </summary>
        public Intent PutExtra(string name, Java.Lang.ICharSequence value) { ExtrasForWrite.Put(name, value?.ToString()); return this; }

        public Intent PutExtras(Intent src)
        {
            if (src?.extras != null)
            {
                ExtrasForWrite.PutAll(src.extras);
            }
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            if (extras != null)
            {
                ExtrasForWrite.PutAll(extras);
            }
            return this;
        }

        public Intent ReplaceExtras(Bundle extras)
        {
            this.extras = extras == null ? null : new Bundle(extras);
            return this;
        }

        public void RemoveExtra(string name)
        {
            extras?.Remove(name);
        }

        public bool HasExtra(string name)
        {
            return extras != null && extras.ContainsKey(name);
        }

        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
        public float GetFloatExtra(string name, float defaultValue) => extras == null ? defaultValue : extras.GetFloat(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);
        public string GetStringExtra(string name) => extras?.GetString(name);
        public string[] GetStringArrayExtra(string name) => extras?.GetStringArray(name);
        public int[] GetIntArrayExtra(string name) => extras?.GetIntArray(name);
        public long[] GetLongArrayExtra(string name) => extras?.GetLongArray(name);
        public float[] GetFloatArrayExtra(string name) => extras?.GetFloatArray(name);
        public bool[] GetBooleanArrayExtra(string name) => extras?.GetBooleanArray(name);
        public Bundle GetBundleExtra(string name) => extras?.GetBundle(name);
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);
        public Java.Lang.ICharSequence GetCharSequenceExtra(string name)
        {
            string text = extras?.GetString(name);
            return text == null ? null : new Java.Lang.String(text);
        }

        /// <summary>The component that would answer this intent: the app's own activity, or an outside app's (null when no app would).</summary>
        public ComponentName ResolveActivity(PackageManager pm)
        {
            return Components.ResolveActivityComponent(this);
        }

        /// <summary>
        /// The package manager and the flags are both ignored here; the returned ActivityInfo is
        /// built from the resolved component only.
        /// </summary>
        public ActivityInfo ResolveActivityInfo(PackageManager pm, [GeneratedEnum] PackageInfoFlags flags)
        {
            ComponentName component = Components.ResolveActivityComponent(this);
            if (component == null)
            {
                return null;
            }
            return new ActivityInfo(component);
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            if (title != null)
            {
                chooser.PutExtra(ExtraTitle, title);
            }
            return chooser;
        }

        public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title)
        {
            return CreateChooser(target, title?.ToString());
        }

        /// <summary>The intent a chooser wraps (itself when it is not a chooser).</summary>
        public Intent ChooserTarget => Action == ActionChooser && GetParcelableExtra(ExtraIntent) is Intent inner ? inner : this;

        /// <summary>Android's filterEquals: same action, data, type, package, component and categories (extras don't count).</summary>
        public bool FilterEquals(Intent other)
        {
            if (other == null)
            {
                return false;
            }
            return Action == other.Action && DataString == other.DataString && Type == other.Type && Package == other.Package && Equals(Component, other.Component) && categories.OrderBy(c => c).SequenceEqual(other.categories.OrderBy(c => c));
        }

        public object Clone()
        {
            return new Intent(this);
        }

        public Intent CloneFilter()
        {
            // The copy keeps Flags, unlike Android's cloneFilter, which copies only action, data,
            // type, package, component and categories and leaves the flags at zero.
            var copy = new Intent(this);
            copy.extras = null;
            return copy;
        }

        public int DescribeContents()
        {
            return 0;
        }

        public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
        {
            dest.WriteValue(new Intent(this));
        }

        public override string ToString()
        {
            var text = new StringBuilder("Intent {");
            if (Action != null)
            {
                text.Append(" act=").Append(Action);
            }
            if (categories.Count > 0)
            {
                text.Append(" cat=[").Append(string.Join(",", categories)).Append(']');
            }
            if (Data != null)
            {
                // The full URI is printed, while Android's toString shows the data in its safe
                // form, which hides most of it for many schemes.
                text.Append(" dat=").Append(DataString);
            }
            if (Type != null)
            {
                text.Append(" typ=").Append(Type);
            }
            if (Flags != 0)
            {
                text.Append(" flg=0x").Append(((int)Flags).ToString("x"));
            }
            if (Package != null)
            {
                text.Append(" pkg=").Append(Package);
            }
            if (Component != null)
            {
                text.Append(" cmp=").Append(Component.FlattenToShortString());
            }
            // Here the bundle's contents are printed and an empty bundle is skipped, whereas
            // Android's toString prints only "(has extras)" whenever a bundle is set.
            if (extras != null && extras.Size() > 0)
            {
                text.Append(" (has extras: ").Append(extras).Append(')');
            }
            text.Append(" }");
            return text.ToString();
        }
    }

    /// <summary>Sends a PendingIntent on behalf of the app (StartIntentSenderForResult).</summary>
    public partial class IntentSender : Java.Lang.Object
    {
        internal IntentSender(Android.App.PendingIntent pendingIntent)
        {
            PendingIntent = pendingIntent;
        }

        public Android.App.PendingIntent PendingIntent { get; }

        public string CreatorPackage => Host.PackageName;

        /// <summary>
        /// Only the fill-in intent reaches the PendingIntent; context, code, onFinished and handler
        /// are ignored, so no completion callback ever fires, unlike Android, which passes the code
        /// along and reports back through onFinished.
        /// </summary>
        public void SendIntent(Context context, int code, Intent fillIn, Java.Lang.Object onFinished, Android.OS.Handler handler)
        {
            PendingIntent.Send(fillIn);
        }
    }

    /// <summary>A run-time filter for RegisterReceiver / LocalBroadcastManager.</summary>
    public partial class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        readonly List<string> categories = new List<string>();
        readonly List<string> schemes = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public IntentFilter(string action, string dataType)
        {
            AddAction(action);
            DataType = dataType;
        }

        public int Priority { get; set; }

        public string DataType { get; private set; }

        public void AddAction(string action)
        {
            if (action != null && !actions.Contains(action))
            {
                actions.Add(action);
            }
        }

        public void AddCategory(string category)
        {
            categories.Add(category);
        }

        public void AddDataScheme(string scheme)
        {
            schemes.Add(scheme);
        }

        public void AddDataType(string type)
        {
            // Each call replaces the one stored type, so only the last type is kept; Android keeps
            // every added type and throws on a malformed MIME type.
            DataType = type;
        }

        public int CountActions()
        {
            return actions.Count;
        }

        public string GetAction(int index)
        {
            return actions[index];
        }

        public bool HasAction(string action)
        {
            return actions.Contains(action);
        }

        public bool MatchAction(string action)
        {
            return action != null && actions.Contains(action);
        }

        /// <summary>Whether a broadcast intent passes: its action listed, and its data's scheme when schemes are given.</summary>
        public bool Matches(Intent intent)
        {
            if (!MatchAction(intent.Action))
            {
                return false;
            }
            if (schemes.Count > 0)
            {
                string scheme = UriParts.Scheme(intent.DataString);
                return scheme != null && schemes.Contains(scheme);
            }
            return true;
        }
    }
}
