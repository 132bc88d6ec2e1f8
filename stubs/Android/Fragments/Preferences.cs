// Stands in for Android.Support.V7.Preferences (preference-v7): preferences built from Resources/xml, kept in the default shared preferences.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.Support.V7.Preferences
{
    public partial class PreferenceManager : Java.Lang.Object
    {
        private readonly Context _context;

        internal PreferenceManager(Context context)
        {
            _context = context;
        }

        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
        }

        public static string GetDefaultSharedPreferencesName(Context context)
        {
            return context.PackageName + "_preferences";
        }

        public Context Context => _context;

        public ISharedPreferences SharedPreferences => GetDefaultSharedPreferences(_context);

        public PreferenceScreen PreferenceScreen { get; internal set; }

        public Preference FindPreference(string key)
        {
            return PreferenceScreen?.FindPreference(key);
        }

        public PreferenceScreen CreatePreferenceScreen(Context context)
        {
            var screen = new PreferenceScreen(context, null);
            screen.AttachTo(this);
            return screen;
        }
    }

    public partial class Preference : Java.Lang.Object
    {
        private string _title;
        private string _summary;
        private bool _enabled = true;
        private bool _visible = true;
        internal Java.Lang.Object DefaultValue;
        internal PreferenceManager Manager;

        public Preference(Context context) : this(context, null)
        {
        }

        public Preference(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public Preference(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0)
        {
        }

        public Preference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
        {
            Context = context;
            if (attrs is XmlAttributeSet xml)
            {
                ReadAttributes(xml);
            }
        }

        protected Preference(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>Reads the XML attributes (key, title, summary, enabled, persistent, defaultValue …).</summary>
        internal virtual void ReadAttributes(XmlAttributeSet xml)
        {
            // Only these attributes are read here: fragment, selectable, icon and layout are not,
            // so an XML preference keeps Fragment null and Selectable true, where Android's
            // TypedArray sets them.
            Key = xml.Get("key");
            _title = Text(xml.Get("title"));
            _summary = Text(xml.Get("summary"));
            string enabled = xml.Get("enabled");
            if (enabled != null)
            {
                _enabled = Res.Resolve(enabled) != "false";
            }
            string persistent = xml.Get("persistent");
            if (persistent != null)
            {
                Persistent = Res.Resolve(persistent) != "false";
            }
            string visible = xml.Get("isPreferenceVisible");
            if (visible != null)
            {
                _visible = Res.Resolve(visible) != "false";
            }
            string order = xml.Get("order");
            // The order text is parsed as it stands, so an @integer reference leaves Order at
            // int.MaxValue, whereas Android resolves it.
            if (order != null && int.TryParse(order, out int o))
            {
                Order = o;
            }
            Dependency = xml.Get("dependency");
            string def = xml.Get("defaultValue");
            if (def != null)
            {
                DefaultValue = DefaultFromString(Res.Resolve(def));
            }
        }

        internal static string Text(string value)
        {
            return value == null ? null : Res.Resolve(value);
        }

        /// <summary>The typed default value of android:defaultValue (a string here; booleans and ints in the subclasses).</summary>
        internal virtual Java.Lang.Object DefaultFromString(string value)
        {
            return new Java.Lang.String(value);
        }

        public Context Context { get; }

        public string Key { get; set; }

        public virtual int Order { get; set; } = int.MaxValue;

        public bool Persistent { get; set; } = true;

        public string Dependency { get; set; }

        public PreferenceManager PreferenceManager => Manager;

        public ISharedPreferences SharedPreferences => Manager?.SharedPreferences ?? PreferenceManager.GetDefaultSharedPreferences(Context);

        public PreferenceGroup Parent { get; internal set; }

        public bool HasKey => !string.IsNullOrEmpty(Key);

        public bool ShouldPersist => Manager != null && Persistent && HasKey;

        public virtual string Title
        {
            get => _title;
            set
            {
                _title = value;
                NotifyChanged();
            }
        }

        public virtual Java.Lang.ICharSequence TitleFormatted
        {
            get => _title == null ? null : new Java.Lang.String(_title);
            set => Title = value?.ToString();
        }

        public virtual void SetTitle(int titleResId)
        {
            Title = Context.GetString(titleResId);
        }

        public virtual string Summary
        {
            get => _summary;
            set
            {
                _summary = value;
                NotifyChanged();
            }
        }

        public virtual Java.Lang.ICharSequence SummaryFormatted
        {
            get => Summary == null ? null : new Java.Lang.String(Summary);
            set => Summary = value?.ToString();
        }

        public virtual void SetSummary(int summaryResId)
        {
            Summary = Context.GetString(summaryResId);
        }

        public virtual void SetSummary(string summary)
        {
            Summary = summary;
        }

        public virtual bool Enabled
        {
            // Dependency is stored but never consulted in this stub, so a preference stays enabled
            // when the preference it depends on is off, unlike Android, which disables it.
            get => _enabled && (Parent == null || Parent.Enabled);
            set
            {
                _enabled = value;
                NotifyChanged();
            }
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                _visible = value;
                NotifyHierarchyChanged();
            }
        }

        public virtual bool Selectable { get; set; } = true;

        public virtual void SetDefaultValue(Java.Lang.Object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public Bundle Extras { get; } = new Bundle();

        public Intent Intent { get; set; }

        public string Fragment { get; set; }

        // ---- listeners ----

        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        public IOnPreferenceChangeListener OnPreferenceChangeListener { get; set; }

        public IOnPreferenceClickListener OnPreferenceClickListener { get; set; }

        /// <summary>Asks the change listeners whether the new value may be kept (Android's callChangeListener).</summary>
        public bool CallChangeListener(Java.Lang.Object newValue)
        {
            bool keep = true;
            if (OnPreferenceChangeListener != null)
            {
                keep &= OnPreferenceChangeListener.OnPreferenceChange(this, newValue);
            }
            if (PreferenceChange != null)
            {
                var args = new PreferenceChangeEventArgs(true, this, newValue);
                PreferenceChange(this, args);
                keep &= args.Handled;
            }
            return keep;
        }

        /// <summary>A tap on the preference (the device's tap on its row): OnClick, then the click listeners, then its intent.</summary>
        public virtual void PerformClick()
        {
            if (!Enabled || !Selectable)
            {
                return;
            }
            OnClick();
            if (OnPreferenceClickListener != null && OnPreferenceClickListener.OnPreferenceClick(this))
            {
                return;
            }
            if (PreferenceClick != null)
            {
                var args = new PreferenceClickEventArgs(true, this);
                PreferenceClick(this, args);
                if (args.Handled)
                {
                    return;
                }
            }
            // Android asks the fragment's onPreferenceTreeClick before the intent, and that opens
            // the fragment named by the preference; this stub skips that step, so Fragment is
            // never opened.
            if (Intent != null)
            {
                Context.StartActivity(Intent);
            }
        }

        /// <summary>What a user setting the value does: the change listeners may refuse it, else it is kept and persisted.</summary>
        public virtual bool SetValueFromUser(Java.Lang.Object newValue)
        {
            if (!CallChangeListener(newValue))
            {
                return false;
            }
            ApplyValue(newValue);
            return true;
        }

        /// <summary>Keeps a value given by the user; the subclasses holding a value override it.</summary>
        internal virtual void ApplyValue(Java.Lang.Object newValue)
        {
        }

        protected virtual void OnClick()
        {
        }

        // ---- persistence ----

        protected virtual Java.Lang.Object OnGetDefaultValue(Android.Content.Res.TypedArray a, int index)
        {
            // Never called in this stub: android:defaultValue goes through DefaultFromString, so a
            // subclass overriding OnGetDefaultValue does not supply its default, unlike Android,
            // which reads the default through this method.
            return null;
        }

        protected virtual void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
        }

        protected virtual void OnSetInitialValue(Java.Lang.Object defaultValue)
        {
            OnSetInitialValue(ShouldPersist && SharedPreferences.Contains(Key), defaultValue);
        }

        internal void DispatchSetInitialValue() => PreferenceStore.SetInitialValue(ShouldPersist && SharedPreferences.Contains(Key), DefaultValue, OnSetInitialValue);

        protected bool PersistString(string value) => PreferenceStore.Put(ShouldPersist ? SharedPreferences : null, e => e.PutString(Key, value));

        protected string GetPersistedString(string defaultReturnValue) => ShouldPersist ? SharedPreferences.GetString(Key, defaultReturnValue) : defaultReturnValue;

        protected bool PersistInt(int value) => PreferenceStore.Put(ShouldPersist ? SharedPreferences : null, e => e.PutInt(Key, value));

        protected int GetPersistedInt(int defaultReturnValue) => ShouldPersist ? SharedPreferences.GetInt(Key, defaultReturnValue) : defaultReturnValue;

        protected bool PersistBoolean(bool value) => PreferenceStore.Put(ShouldPersist ? SharedPreferences : null, e => e.PutBoolean(Key, value));

        protected bool GetPersistedBoolean(bool defaultReturnValue) => ShouldPersist ? SharedPreferences.GetBoolean(Key, defaultReturnValue) : defaultReturnValue;

        protected bool PersistFloat(float value) => PreferenceStore.Put(ShouldPersist ? SharedPreferences : null, e => e.PutFloat(Key, value));

        protected float GetPersistedFloat(float defaultReturnValue) => ShouldPersist ? SharedPreferences.GetFloat(Key, defaultReturnValue) : defaultReturnValue;

        // ---- hierarchy and views ----

        internal virtual void AttachTo(PreferenceManager manager)
        {
            Manager = manager;
            DispatchSetInitialValue();
        }

        internal event Action Changed;

        protected virtual void NotifyChanged()
        {
            Changed?.Invoke();
        }

        protected virtual void NotifyHierarchyChanged()
        {
            PreferenceScreenOf(this)?.RaiseHierarchyChanged();
        }

        private static PreferenceScreen PreferenceScreenOf(Preference p)
        {
            while (p != null && !(p is PreferenceScreen))
            {
                p = p.Parent;
            }
            return p as PreferenceScreen;
        }

        /// <summary>The row the device sees: a TextView with the title and the summary; a tap clicks the preference.</summary>
        internal virtual View CreateRow(Context context)
        {
            var text = new TextView(context);
            void Bind()
            {
                text.Text = RowText();
                text.Enabled = Enabled;
            }
            Bind();
            Changed += Bind;
            text.Click += (s, e) => PerformClick();
            return text;
        }

        internal string RowText()
        {
            string summary = SummaryFormatted?.ToString();
            return string.IsNullOrEmpty(summary) ? (Title ?? "") : (Title ?? "") + "\n" + summary;
        }

        public override string ToString()
        {
            return RowText();
        }

        public interface IOnPreferenceChangeListener : IJavaObject, IDisposable
        {
            bool OnPreferenceChange(Preference preference, Java.Lang.Object newValue);
        }

        public interface IOnPreferenceClickListener : IJavaObject, IDisposable
        {
            bool OnPreferenceClick(Preference preference);
        }

        public partial class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
            {
                Handled = handled;
                Preference = preference;
                NewValue = newValue;
            }

            public bool Handled { get; set; }

            public Preference Preference { get; }

            public Java.Lang.Object NewValue { get; }
        }

        public partial class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference)
            {
                Handled = handled;
                Preference = preference;
            }

            public bool Handled { get; set; }

            public Preference Preference { get; }
        }
    }

    public abstract partial class PreferenceGroup : Preference
    {
        private readonly List<Preference> _preferences = new List<Preference>();

        protected PreferenceGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected PreferenceGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public int PreferenceCount => _preferences.Count;

        public Preference GetPreference(int index)
        {
            return _preferences[index];
        }

        internal IEnumerable<Preference> Children => _preferences;

        public virtual bool AddPreference(Preference preference)
        {
            if (_preferences.Contains(preference))
            {
                return true;
            }
            int index = _preferences.Count;
            // Android gives each preference without an order the next number in adding order and
            // sorts by order, then title; here a preference with order 5 goes ahead of every
            // unordered one, where Android, having numbered them 0, 1, 2 and so on, puts it after
            // the first five.
            if (preference.Order != int.MaxValue)
            {
                index = _preferences.FindIndex(p => p.Order > preference.Order);
                if (index < 0)
                {
                    index = _preferences.Count;
                }
            }
            _preferences.Insert(index, preference);
            preference.Parent = this;
            if (Manager != null)
            {
                preference.AttachTo(Manager);
            }
            NotifyHierarchyChanged();
            return true;
        }

        public virtual bool RemovePreference(Preference preference)
        {
            bool removed = _preferences.Remove(preference);
            if (!removed)
            {
                // Searching nested groups when the preference is not a direct child is this stub's
                // own behavior; Android's removePreference only removes a direct child.
                foreach (var group in _preferences.OfType<PreferenceGroup>())
                {
                    if (group.RemovePreference(preference))
                    {
                        return true;
                    }
                }
                return false;
            }
            preference.Parent = null;
            NotifyHierarchyChanged();
            return true;
        }

        public virtual void RemoveAll()
        {
            foreach (var p in _preferences)
            {
                p.Parent = null;
            }
            _preferences.Clear();
            NotifyHierarchyChanged();
        }

        public Preference FindPreference(string key)
        {
            if (Key == key)
            {
                return this;
            }
            foreach (var p in _preferences)
            {
                if (p.Key == key)
                {
                    return p;
                }
                if (p is PreferenceGroup group)
                {
                    var found = group.FindPreference(key);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public Preference FindPreference(Java.Lang.ICharSequence key)
        {
            return FindPreference(key?.ToString());
        }

        internal override void AttachTo(PreferenceManager manager)
        {
            base.AttachTo(manager);
            foreach (var p in _preferences)
            {
                p.AttachTo(manager);
            }
        }
    }

    public partial class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal event Action HierarchyChanged;

        internal void RaiseHierarchyChanged()
        {
            HierarchyChanged?.Invoke();
        }
    }

    public partial class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context) : base(context, null)
        {
        }

        public PreferenceCategory(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PreferenceCategory(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public override bool Enabled
        {
            // Android's PreferenceCategory.isEnabled always returns false; here the category
            // reports its stored value, which its children's Enabled also consults.
            get => base.Enabled;
            set => base.Enabled = value;
        }

        internal override View CreateRow(Context context)
        {
            var text = new TextView(context);
            void Bind()
            {
                text.Text = Title ?? "";
            }
            Bind();
            Changed += Bind;
            return text;
        }
    }

    public abstract partial class TwoStatePreference : Preference
    {
        private bool _checked;
        private bool _checkedSet;

        protected TwoStatePreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is XmlAttributeSet xml)
            {
                SummaryOn = Text(xml.Get("summaryOn"));
                SummaryOff = Text(xml.Get("summaryOff"));
            }
        }

        public string SummaryOn { get; set; }

        public string SummaryOff { get; set; }

        public override Java.Lang.ICharSequence SummaryFormatted
        {
            get
            {
                string s = _checked && SummaryOn != null ? SummaryOn : !_checked && SummaryOff != null ? SummaryOff : Summary;
                return s == null ? null : new Java.Lang.String(s);
            }
            set => base.SummaryFormatted = value;
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                bool changed = _checked != value;
                if (changed || !_checkedSet)
                {
                    _checked = value;
                    _checkedSet = true;
                    PersistBoolean(value);
                    if (changed)
                    {
                        NotifyChanged();
                    }
                }
            }
        }

        internal override Java.Lang.Object DefaultFromString(string value)
        {
            return new Java.Lang.Boolean(value == "true");
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
            Checked = restorePersistedValue ? GetPersistedBoolean(_checked) : defaultValue != null && (bool)defaultValue;
        }

        protected override void OnClick()
        {
            bool newValue = !Checked;
            if (CallChangeListener(newValue))
            {
                Checked = newValue;
            }
        }

        internal override void ApplyValue(Java.Lang.Object newValue)
        {
            Checked = (bool)newValue;
        }

        /// <summary>The row the device sees: a CheckBox with the title (and summary); ticking it sets the preference.</summary>
        internal override View CreateRow(Context context)
        {
            var box = new CheckBox(context);
            bool binding = false;
            void Bind()
            {
                binding = true;
                box.Text = RowText();
                box.Checked = Checked;
                box.Enabled = Enabled;
                binding = false;
            }
            Bind();
            Changed += Bind;
            box.CheckedChange += (s, e) =>
            {
                if (binding || e.IsChecked == Checked)
                {
                    return;
                }
                PerformClick();
                if (box.Checked != Checked)
                {
                    Bind();
                }
            };
            return box;
        }
    }

    public partial class CheckBoxPreference : TwoStatePreference
    {
        public CheckBoxPreference(Context context) : base(context, null)
        {
        }

        public CheckBoxPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public partial class SwitchPreferenceCompat : TwoStatePreference
    {
        public SwitchPreferenceCompat(Context context) : base(context, null)
        {
        }

        public SwitchPreferenceCompat(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public abstract partial class DialogPreference : Preference
    {
        protected DialogPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is XmlAttributeSet xml)
            {
                DialogTitle = Text(xml.Get("dialogTitle"));
                DialogMessage = Text(xml.Get("dialogMessage"));
                PositiveButtonText = Text(xml.Get("positiveButtonText"));
                NegativeButtonText = Text(xml.Get("negativeButtonText"));
                string layout = xml.Get("dialogLayout");
                if (layout != null)
                {
                    DialogLayoutResource = Res.IdOf(layout);
                }
            }
        }

        protected DialogPreference(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public string DialogTitle { get; set; }

        public string DialogMessage { get; set; }

        public string PositiveButtonText { get; set; }

        public string NegativeButtonText { get; set; }

        public int DialogLayoutResource { get; set; }

        public void SetPositiveButtonText(int resId)
        {
            PositiveButtonText = Context.GetString(resId);
        }

        public void SetNegativeButtonText(int resId)
        {
            NegativeButtonText = Context.GetString(resId);
        }

        public void SetDialogTitle(int resId)
        {
            DialogTitle = Context.GetString(resId);
        }
    }

    public partial class EditTextPreference : DialogPreference
    {
        private string _text;

        public EditTextPreference(Context context) : base(context, null)
        {
        }

        public EditTextPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                PersistString(value);
                NotifyChanged();
            }
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
            Text = restorePersistedValue ? GetPersistedString(_text) : defaultValue?.ToString();
        }

        internal override void ApplyValue(Java.Lang.Object newValue)
        {
            Text = newValue?.ToString();
        }

        /// <summary>A tap opens a dialog with an EditText holding the text; OK sets it.</summary>
        protected override void OnClick()
        {
            // Android routes a DialogPreference tap through the fragment's
            // onDisplayPreferenceDialog, which shows a dialog fragment built from the dialog
            // layout or message; this stub builds an AlertDialog here and ignores DialogMessage
            // and DialogLayoutResource.
            var edit = new EditText(Context);
            edit.Text = Text ?? "";
            new Android.Support.V7.App.AlertDialog.Builder(Context)
                .SetTitle(DialogTitle ?? Title ?? "")
                .SetView(edit)
                .SetPositiveButton(PositiveButtonText ?? Res.Resolve("@android:string/ok"), (s, e) => SetValueFromUser(new Java.Lang.String(edit.Text ?? "")))
                .SetNegativeButton(NegativeButtonText ?? Res.Resolve("@android:string/cancel"), (s, e) => { })
                .Show();
        }
    }

    public partial class ListPreference : DialogPreference
    {
        private string _value;

        public ListPreference(Context context) : base(context, null)
        {
        }

        public ListPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is XmlAttributeSet xml)
            {
                Entries = Array(xml.Get("entries"));
                EntryValues = Array(xml.Get("entryValues"));
            }
        }

        private static string[] Array(string reference)
        {
            if (reference == null)
            {
                return null;
            }
            int id = Res.IdOf(reference);
            return id == 0 ? null : Res.GetStringArray(id);
        }

        public string[] Entries { get; set; }

        public string[] EntryValues { get; set; }

        public void SetEntries(int entriesResId)
        {
            Entries = Res.GetStringArray(entriesResId);
        }

        public void SetEntryValues(int entryValuesResId)
        {
            EntryValues = Res.GetStringArray(entryValuesResId);
        }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                PersistString(value);
                NotifyChanged();
            }
        }

        public int FindIndexOfValue(string value)
        {
            if (value != null && EntryValues != null)
            {
                for (int i = EntryValues.Length - 1; i >= 0; i--)
                {
                    if (EntryValues[i] == value)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public void SetValueIndex(int index)
        {
            Value = EntryValues[index];
        }

        public string Entry
        {
            get
            {
                int index = FindIndexOfValue(_value);
                return index >= 0 && Entries != null && index < Entries.Length ? Entries[index] : null;
            }
        }

        /// <summary>"%s" in the summary is the chosen entry, as Android does.</summary>
        public override Java.Lang.ICharSequence SummaryFormatted
        {
            get
            {
                string summary = Summary;
                if (summary != null && summary.Contains("%s"))
                {
                    // Only a literal %s is replaced; Android formats the summary with
                    // String.format, so other specifiers such as %% or %1$s are handled there but
                    // left as written here.
                    summary = summary.Replace("%s", Entry ?? "");
                }
                return summary == null ? null : new Java.Lang.String(summary);
            }
            set => base.SummaryFormatted = value;
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
            Value = restorePersistedValue ? GetPersistedString(_value) : defaultValue?.ToString();
        }

        internal override void ApplyValue(Java.Lang.Object newValue)
        {
            Value = newValue?.ToString();
        }

        /// <summary>A tap opens a dialog listing the entries; choosing one sets its value.</summary>
        protected override void OnClick()
        {
            // Android's list dialog throws an IllegalStateException when the entries or entry
            // values are missing; here missing entries give an empty list.
            var entries = Entries ?? new string[0];
            // SetItems shows no checked row, whereas Android's list dialog uses single-choice
            // items with the current value checked.
            new Android.Support.V7.App.AlertDialog.Builder(Context)
                .SetTitle(DialogTitle ?? Title ?? "")
                .SetItems(entries, (s, e) =>
                {
                    if (EntryValues != null && e.Which >= 0 && e.Which < EntryValues.Length)
                    {
                        SetValueFromUser(new Java.Lang.String(EntryValues[e.Which]));
                    }
                })
                .SetNegativeButton(NegativeButtonText ?? Res.Resolve("@android:string/cancel"), (s, e) => { })
                .Show();
        }
    }

    public partial class SeekBarPreference : Preference
    {
        private int _value;
        private int _max = 100;
        private int _min;

        public SeekBarPreference(Context context) : base(context, null)
        {
        }

        public SeekBarPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is XmlAttributeSet xml)
            {
                if (int.TryParse(Res.Resolve(xml.Get("max") ?? "100"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int max))
                {
                    _max = max;
                }
                if (int.TryParse(Res.Resolve(xml.Get("min") ?? "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int min))
                {
                    _min = min;
                }
            }
        }

        public int Max
        {
            get => _max;
            set
            {
                _max = Math.Max(value, _min);
                if (_value > _max)
                {
                    Value = _max;
                }
                NotifyChanged();
            }
        }

        public int Min
        {
            get => _min;
            set
            {
                _min = Math.Min(value, _max);
                if (_value < _min)
                {
                    Value = _min;
                }
                NotifyChanged();
            }
        }

        public int Value
        {
            get => _value;
            set
            {
                int v = Math.Max(_min, Math.Min(_max, value));
                _value = v;
                PersistInt(v);
                NotifyChanged();
            }
        }

        internal override Java.Lang.Object DefaultFromString(string value)
        {
            return new Java.Lang.Integer(int.TryParse(value, out int v) ? v : 0);
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
            Value = restorePersistedValue ? GetPersistedInt(_value) : defaultValue == null ? 0 : (int)defaultValue;
        }

        internal override void ApplyValue(Java.Lang.Object newValue)
        {
            Value = (int)newValue;
        }

        /// <summary>The row the device sees: a TextView "title: value" and a SeekBar; moving the bar sets the value.</summary>
        internal override View CreateRow(Context context)
        {
            var row = new LinearLayout(context);
            row.Orientation = Orientation.Vertical;
            var text = new TextView(context);
            var bar = new SeekBar(context);
            bool binding = false;
            void Bind()
            {
                binding = true;
                text.Text = (Title ?? "") + ": " + Value.ToString(CultureInfo.InvariantCulture);
                // The bar runs from 0 to Max with Progress equal to Value, whereas Android sets
                // the bar's max to Max minus Min and offsets the progress by Min; with Min 10 and
                // Max 50, dragging to 5 is clamped to 10 here.
                bar.Max = Max;
                bar.Progress = Value;
                bar.Enabled = Enabled;
                binding = false;
            }
            Bind();
            Changed += Bind;
            bar.ProgressChanged += (s, e) =>
            {
                if (binding || e.Progress == Value)
                {
                    return;
                }
                // Every progress change is set at once here, while Android by default keeps the
                // value until the touch on the bar ends.
                if (!SetValueFromUser(new Java.Lang.Integer(e.Progress)))
                {
                    Bind();
                }
            };
            row.AddView(text);
            row.AddView(bar);
            return row;
        }
    }

    /// <summary>A fragment showing a preference screen: OnCreatePreferences in OnCreate, the rows made in OnCreateView.</summary>
    public abstract partial class PreferenceFragmentCompat : Android.Support.V4.App.Fragment
    {
        public const string ArgPreferenceRoot = "android.support.v7.preference.PreferenceFragmentCompat.PREFERENCE_ROOT";

        private PreferenceManager _preferenceManager;
        private LinearLayout _list;

        protected PreferenceFragmentCompat()
        {
        }

        protected PreferenceFragmentCompat(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public PreferenceManager PreferenceManager => _preferenceManager;

        public PreferenceScreen PreferenceScreen
        {
            get => _preferenceManager?.PreferenceScreen;
            set
            {
                if (_preferenceManager.PreferenceScreen != null)
                {
                    _preferenceManager.PreferenceScreen.HierarchyChanged -= Rebuild;
                }
                _preferenceManager.PreferenceScreen = value;
                if (value != null)
                {
                    value.AttachTo(_preferenceManager);
                    value.HierarchyChanged += Rebuild;
                }
                Rebuild();
            }
        }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _preferenceManager = new PreferenceManager(Context);
            string rootKey = Arguments?.GetString(ArgPreferenceRoot);
            OnCreatePreferences(savedInstanceState, rootKey);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _list = new LinearLayout(Context);
            _list.Orientation = Orientation.Vertical;
            Rebuild();
            return _list;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _list = null;
        }

        /// <summary>Reads Resources/xml/… (a PreferenceScreen) and adds its preferences to this fragment's screen.</summary>
        public void AddPreferencesFromResource(int preferencesResId)
        {
            var screen = PreferenceXml.Inflate(Context, preferencesResId);
            if (PreferenceScreen == null)
            {
                PreferenceScreen = screen;
                return;
            }
            foreach (var p in screen.Children.ToList())
            {
                screen.RemovePreference(p);
                PreferenceScreen.AddPreference(p);
            }
        }

        public void SetPreferencesFromResource(int preferencesResId, string key)
        {
            var screen = PreferenceXml.Inflate(Context, preferencesResId);
            if (key != null)
            {
                screen = screen.FindPreference(key) as PreferenceScreen
                    ?? throw new ArgumentException("Preference object with key " + key + " is not a PreferenceScreen");
            }
            PreferenceScreen = screen;
        }

        public Preference FindPreference(string key)
        {
            return _preferenceManager?.FindPreference(key);
        }

        public Preference FindPreference(Java.Lang.ICharSequence key)
        {
            return FindPreference(key?.ToString());
        }

        /// <summary>Makes the rows again: one per visible preference (a category's title, then its children).</summary>
        private void Rebuild()
        {
            if (_list == null)
            {
                return;
            }
            _list.RemoveAllViews();
            var screen = PreferenceScreen;
            if (screen != null)
            {
                AddRows(screen);
            }
        }

        private void AddRows(PreferenceGroup group)
        {
            foreach (var p in group.Children)
            {
                if (!p.Visible)
                {
                    continue;
                }
                _list.AddView(p.CreateRow(Context));
                // A nested PreferenceScreen shows only its own row and a tap on it opens nothing
                // here, whereas Android's fragment opens the nested screen through the activity's
                // OnPreferenceStartScreenCallback.
                if (p is PreferenceGroup child && !(p is PreferenceScreen))
                {
                    AddRows(child);
                }
            }
        }
    }

    /// <summary>Builds preferences from a preference XML file (element name → preference type).</summary>
    internal static class PreferenceXml
    {
        private const string Prefix = "android.support.v7.preference.";
        private const string Prefix14 = "android.support.v14.preference.";

        public static PreferenceScreen Inflate(Context context, int xmlResId)
        {
            string path = Res.FilePath(xmlResId);
            if (path == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + xmlResId.ToString("x"));
            }
            var root = XDocument.Load(path).Root;
            var made = Make(context, root);
            if (!(made is PreferenceScreen screen))
            {
                throw new InvalidOperationException(path + ": the root must be a PreferenceScreen");
            }
            return screen;
        }

        private static Preference Make(Context context, XElement element)
        {
            var attrs = new XmlAttributeSet(element);
            string name = element.Name.LocalName;
            if (name.StartsWith(Prefix, StringComparison.Ordinal))
            {
                name = name.Substring(Prefix.Length);
            }
            else if (name.StartsWith(Prefix14, StringComparison.Ordinal))
            {
                name = name.Substring(Prefix14.Length);
            }
            Preference preference;
            switch (name)
            {
                case "PreferenceScreen":
                    preference = new PreferenceScreen(context, attrs);
                    break;
                case "PreferenceCategory":
                    preference = new PreferenceCategory(context, attrs);
                    break;
                case "Preference":
                    preference = new Preference(context, attrs);
                    break;
                case "CheckBoxPreference":
                    preference = new CheckBoxPreference(context, attrs);
                    break;
                // SwitchPreference elements become SwitchPreferenceCompat here, while Android's
                // inflater makes the separate v14 SwitchPreference class.
                case "SwitchPreference":
                case "SwitchPreferenceCompat":
                    preference = new SwitchPreferenceCompat(context, attrs);
                    break;
                case "EditTextPreference":
                    preference = new EditTextPreference(context, attrs);
                    break;
                case "ListPreference":
                    preference = new ListPreference(context, attrs);
                    break;
                case "SeekBarPreference":
                    preference = new SeekBarPreference(context, attrs);
                    break;
                default:
                    var type = FindPreferenceType(element.Name.LocalName);
                    if (type == null)
                    {
                        throw new InvalidOperationException("Unknown preference element <" + element.Name.LocalName + ">");
                    }
                    preference = (Preference)Activator.CreateInstance(type, context, (IAttributeSet)attrs);
                    break;
            }
            if (preference is PreferenceGroup group)
            {
                // Intent and extra child elements get no special handling: under a group they
                // reach the default branch and throw, and under any other preference they are not
                // read, so Intent and Extras stay unset where Android's inflater fills them.
                foreach (var child in element.Elements())
                {
                    group.AddPreference(Make(context, child));
                }
            }
            return preference;
        }

        private static Type FindPreferenceType(string name)
        {
            var assembly = Host.AppAssembly;
            var type = assembly?.GetType(name, false);
            if (type == null && assembly != null)
            {
                type = assembly.GetTypes().FirstOrDefault(t => typeof(Preference).IsAssignableFrom(t)
                    && Jni.JavaNameOf(t).Replace('/', '.') == name);
            }
            return type != null && typeof(Preference).IsAssignableFrom(type) ? type : null;
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>What the framework and the support Preference share: keeping their value under their key, their initial value.</summary>
    internal static class PreferenceStore
    {
        /// <summary>Writes a value with the editor (put); false when the preference does not persist (prefs null).</summary>
        internal static bool Put(ISharedPreferences prefs, Func<ISharedPreferencesEditor, ISharedPreferencesEditor> put)
        {
            if (prefs == null)
            {
                return false;
            }
            put(prefs.Edit()).Apply();
            return true;
        }

        /// <summary>As Android when a preference joins a screen: the persisted value if there is one, else the default.</summary>
        internal static void SetInitialValue(bool persisted, Java.Lang.Object defaultValue, Action<bool, Java.Lang.Object> onSetInitialValue)
        {
            if (persisted)
            {
                onSetInitialValue(true, null);
            }
            else if (defaultValue != null)
            {
                onSetInitialValue(false, defaultValue);
            }
        }
    }
}
