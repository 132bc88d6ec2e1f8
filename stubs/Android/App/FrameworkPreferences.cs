// Stands in for Android.Preferences.Preference and DialogPreference (framework preferences; the app's WeightPreference derives from it).
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Preferences
{
    public partial class Preference : Java.Lang.Object
    {
        public Preference(Context context) : this(context, null)
        {
        }

        public Preference(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        /// <summary>
        /// Only key, title, summary and defaultValue are read here, and only from an
        /// XmlAttributeSet; any other attribute set leaves all four unset, and the defStyleAttr
        /// argument is ignored.
        /// </summary>
        public Preference(Context context, IAttributeSet attrs, int defStyleAttr)
        {
            Context = context;
            if (attrs is XmlAttributeSet xml)
            {
                Key = xml.Get("key");
                Title = xml.Get("title") == null ? null : Res.Resolve(xml.Get("title"));
                Summary = xml.Get("summary") == null ? null : Res.Resolve(xml.Get("summary"));
                // The default value is always kept as a string, and OnGetDefaultValue is never
                // called, unlike Android, which reads the default through OnGetDefaultValue so a
                // subclass can parse it into its own type.
                DefaultValue = xml.Get("defaultValue") == null ? null : new Java.Lang.String(Res.Resolve(xml.Get("defaultValue")));
            }
        }

        protected Preference(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal Java.Lang.Object DefaultValue;

        public Context Context { get; }

        public string Key { get; set; }

        public string Title { get; set; }

        public string Summary { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Persistent { get; set; } = true;

        public ISharedPreferences SharedPreferences => PreferenceManager.GetDefaultSharedPreferences(Context);

        public bool ShouldPersist => Persistent && !string.IsNullOrEmpty(Key);

        /// <summary>The view last bound (OnBindView), so NotifyChanged can bind it again.</summary>
        public View BoundView { get; private set; }

        internal event Action Changed;

        public void SetDefaultValue(Java.Lang.Object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>Sets the initial value as Android does when the preference joins a screen.</summary>
        public void DispatchSetInitialValue() => PreferenceStore.SetInitialValue(ShouldPersist && SharedPreferences.Contains(Key), DefaultValue, OnSetInitialValue);

        public void BindView(View view)
        {
            BoundView = view;
            OnBindView(view);
        }

        /// <summary>A tap on the preference.</summary>
        public virtual void PerformClick()
        {
            // A tap only runs OnClick here; unlike Android's performClick, no click listener is
            // called and no intent is started.
            if (Enabled)
            {
                OnClick();
            }
        }

        protected virtual void OnClick()
        {
        }

        protected virtual void OnBindView(View view)
        {
        }

        protected virtual void NotifyChanged()
        {
            Changed?.Invoke();
            if (BoundView != null)
            {
                OnBindView(BoundView);
            }
        }

        protected virtual Java.Lang.Object OnGetDefaultValue(Android.Content.Res.TypedArray a, int index)
        {
            return null;
        }

        protected virtual void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
        }

        protected virtual IParcelable OnSaveInstanceState()
        {
            return BaseSavedState.EmptyState;
        }

        protected virtual void OnRestoreInstanceState(IParcelable state)
        {
        }

        protected bool PersistFloat(float value) => PreferenceStore.Put(ShouldPersist ? SharedPreferences : null, e => e.PutFloat(Key, value));

        protected float GetPersistedFloat(float defaultReturnValue) => ShouldPersist ? SharedPreferences.GetFloat(Key, defaultReturnValue) : defaultReturnValue;

        protected bool PersistString(string value) => PreferenceStore.Put(ShouldPersist ? SharedPreferences : null, e => e.PutString(Key, value));

        protected string GetPersistedString(string defaultReturnValue) => ShouldPersist ? SharedPreferences.GetString(Key, defaultReturnValue) : defaultReturnValue;

        protected bool PersistInt(int value) => PreferenceStore.Put(ShouldPersist ? SharedPreferences : null, e => e.PutInt(Key, value));

        protected int GetPersistedInt(int defaultReturnValue) => ShouldPersist ? SharedPreferences.GetInt(Key, defaultReturnValue) : defaultReturnValue;

        /// <summary>A preference's saved state wrapping its parent class's.</summary>
        public partial class BaseSavedState : Java.Lang.Object, IParcelable
        {
            internal static readonly BaseSavedState EmptyState = new BaseSavedState((IParcelable)null);

            public BaseSavedState(IParcelable superState)
            {
                SuperState = superState == EmptyState ? null : superState;
            }

            /// <summary>
            /// The parcel is ignored and SuperState stays null, unlike Android, where this
            /// constructor reads the parent's saved state back from the parcel.
            /// </summary>
            public BaseSavedState(Parcel source)
            {
            }

            public IParcelable SuperState { get; }

            public virtual int DescribeContents()
            {
                return 0;
            }

            /// <summary>
            /// Nothing is written in this stub, while Android writes the wrapped parent state into
            /// the parcel.
            /// </summary>
            public virtual void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
            {
            }
        }
    }

    /// <summary>A preference edited in a dialog: a tap shows it (DialogLayoutResource inflated, OnBindDialogView), its buttons close it (OnDialogClosed).</summary>
    public abstract partial class DialogPreference : Preference
    {
        protected DialogPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected DialogPreference(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public int DialogLayoutResource { get; set; }

        public string DialogTitle { get; set; }

        public string PositiveButtonText { get; private set; }

        public string NegativeButtonText { get; private set; }

        public Dialog Dialog { get; private set; }

        public void SetPositiveButtonText(int resId)
        {
            PositiveButtonText = Context.GetString(resId);
        }

        public void SetNegativeButtonText(int resId)
        {
            NegativeButtonText = Context.GetString(resId);
        }

        protected override void OnClick()
        {
            if (Dialog != null && Dialog.IsShowing)
            {
                return;
            }
            ShowDialog();
        }

        protected virtual void ShowDialog()
        {
            bool positive = false;
            var builder = new AlertDialog.Builder(Context).SetTitle(DialogTitle ?? Title ?? "");
            builder.SetPositiveButton(PositiveButtonText ?? Res.Resolve("@android:string/ok"), (s, e) => positive = true);
            builder.SetNegativeButton(NegativeButtonText ?? Res.Resolve("@android:string/cancel"), (s, e) => positive = false);
            if (DialogLayoutResource != 0)
            {
                var view = LayoutInflater.From(Context).Inflate(DialogLayoutResource, null);
                OnBindDialogView(view);
                builder.SetView(view);
            }
            var dialog = builder.Create();
            dialog.DismissEvent += (s, e) =>
            {
                Dialog = null;
                OnDialogClosed(positive);
            };
            Dialog = dialog;
            dialog.Show();
        }

        protected virtual void OnBindDialogView(View view)
        {
        }

        protected virtual void OnDialogClosed(bool positiveResult)
        {
        }
    }
}
